// Stand-in for FistVR.ClosedBoltWeapon (the host game cannot be had here): a gun with a closed bolt (its speeds);
// magazines as any FVRFireArm.

namespace FistVR
{
	public class ClosedBoltWeapon : FVRFireArm
	{
		public ClosedBolt_X Bolt;
	}
}
