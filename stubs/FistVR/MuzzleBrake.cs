// Stand-in for FistVR.MuzzleBrake (the host game cannot be had here): a muzzle device the gun counts as its muzzle
// brake.

namespace FistVR
{
	public class MuzzleBrake : MuzzleDevice
	{
	}
}
