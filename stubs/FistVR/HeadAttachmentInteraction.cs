// Stand-in for FistVR.HeadAttachmentInteraction (the host game cannot be had here): a grab point on a worn HeadAttachment; Remove takes the attachment off into the hand (letting go of this grab point).

namespace FistVR
{
	public class HeadAttachmentInteraction : FVRInteractiveObject
	{
		public HeadAttachment Attachment;

		public void Remove(FVRViveHand hand)
		{
			if (Attachment == null) return;
			hand.RetrieveObject(Attachment);
			StandIn.Host.Print("Player: " + Attachment.name + " taken off into the " + hand.Side + " hand");
		}
	}
}
