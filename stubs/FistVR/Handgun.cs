// Stand-in for FistVR.Handgun (the host game cannot be had here): a gun with a slide.

namespace FistVR
{
	public class Handgun : FVRFireArm
	{
		public HandgunSlide_X Slide;
	}
}
