// Stand-in for FistVR.RevolvingShotgunTrigger (the host game cannot be had here): a part of a revolving shotgun (such as
// its reload well) that names the gun it belongs to.
namespace FistVR
{
	public class RevolvingShotgunTrigger : FVRInteractiveObject
	{
		public RevolvingShotgun Shotgun;
	}
}
