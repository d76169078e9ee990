// Stand-in for FistVR.FireArmRoundClass (skeleton: the real one cannot be had here).

namespace FistVR
{
	public enum FireArmRoundClass { None }
}
