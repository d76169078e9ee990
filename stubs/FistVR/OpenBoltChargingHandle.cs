// Stand-in for FistVR.OpenBoltChargingHandle (the host game cannot be had here): its forward speed, which
// BoltSpeedSwitch sets.

namespace FistVR
{
	public class OpenBoltChargingHandle : FVRInteractiveObject
	{
		public float ForwardSpeed;
	}
}
