// Stand-in for FistVR.AttachableForegrip (the host game cannot be had here): an alternate grip that sits on an
// attachment (Attachment).
namespace FistVR
{
	public class AttachableForegrip : FVRAlternateGrip
	{
		public FVRFireArmAttachment Attachment;
	}
}
