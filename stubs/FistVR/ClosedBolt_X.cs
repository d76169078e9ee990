// Stand-in for the closed-bolt gun's bolt (the host game cannot be had here; the name is a placeholder): its speeds and
// spring, which BoltSpeedSwitch sets.

namespace FistVR
{
	public class ClosedBolt_X : FVRInteractiveObject
	{
		public float Speed_Forward;
		public float Speed_Rearward;
		public float SpringStiffness;
	}
}
