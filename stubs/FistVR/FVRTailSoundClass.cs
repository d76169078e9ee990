// Stand-in for FistVR.FVRTailSoundClass (skeleton: the real one cannot be had here).

namespace FistVR
{
	public enum FVRTailSoundClass { None }
}
