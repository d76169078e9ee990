// Stand-in for FistVR.FVRAlternateGrip (the host game cannot be had here): a second grip. Taken in hand, it steadies
// its PrimaryObject, which takes it as its AltGrip (so that object is alt-held, foregrip-stabilized, while the grip is
// held).
namespace FistVR
{
	public class FVRAlternateGrip : FVRInteractiveObject
	{
		public FVRAlternateGrip LastGrabbedInGrip;
		public FVRPhysicalObject PrimaryObject;

		public override void BeginInteraction(FVRViveHand hand)
		{
			base.BeginInteraction(hand);
			if (PrimaryObject != null) PrimaryObject.AltGrip = this;
		}
	}
}
