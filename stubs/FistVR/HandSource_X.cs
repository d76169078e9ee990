// Stand-in for the host game's hand source (the host game cannot be had here; callers never name the type): which controller a vibration goes to.

namespace FistVR
{
	public enum HandSource_X { None }
}
