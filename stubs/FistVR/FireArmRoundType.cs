// Stand-in for FistVR.FireArmRoundType (skeleton: the real one cannot be had here).

namespace FistVR
{
	public enum FireArmRoundType { None }
}
