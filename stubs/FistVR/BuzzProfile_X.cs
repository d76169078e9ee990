// Stand-in for the host game's haptic buzz profile (the host game cannot be had here; callers never name the type): an opaque profile.
namespace FistVR
{
	public class BuzzProfile_X
	{
	}
}
