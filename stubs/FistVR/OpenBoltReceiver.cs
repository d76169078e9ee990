// Stand-in for FistVR.OpenBoltReceiver (the host game cannot be had here): a gun with an open bolt.

namespace FistVR
{
	public class OpenBoltReceiver : FVRFireArm
	{
		public OpenBoltReceiverBolt_X Bolt;
	}
}
