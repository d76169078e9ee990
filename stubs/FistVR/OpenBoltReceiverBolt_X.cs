// Stand-in for the open-bolt gun's bolt (the host game cannot be had here; the name is a placeholder): its speeds and
// spring, which BoltSpeedSwitch sets.

namespace FistVR
{
	public class OpenBoltReceiverBolt_X : FVRInteractiveObject
	{
		public float BoltSpeed_Forward;
		public float BoltSpeed_Rearward;
		public float BoltSpringStiffness;
	}
}
