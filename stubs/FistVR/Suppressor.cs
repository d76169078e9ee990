// Stand-in for FistVR.Suppressor (the host game cannot be had here): a muzzle device the gun counts as its suppressor
// (its report is then the suppressed one, and AI hears it less far).

namespace FistVR
{
	public class Suppressor : MuzzleBrake
	{
	}
}
