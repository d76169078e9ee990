// Stand-in for FistVR.AudioImpactIntensity (skeleton: the real one cannot be had here).

namespace FistVR
{
	public enum AudioImpactIntensity { Hard, Medium }
}
