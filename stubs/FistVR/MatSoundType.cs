// Stand-in for FistVR.MatSoundType (skeleton: the real one cannot be had here).

namespace FistVR
{
	public enum MatSoundType { Metal }
}
