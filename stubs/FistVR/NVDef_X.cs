// Stand-in for the host game's night-vision settings held by PIPScope.nvDef (the host game cannot be had here; callers never name the type).
namespace FistVR
{
	public class NVDef_X
	{
		public float nightVisionTargetBrightness;
	}
}
