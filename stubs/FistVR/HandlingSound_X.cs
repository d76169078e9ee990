// Stand-in for the host game's handling sound (the host game cannot be had here; callers never name the type): an opaque sound set.

namespace FistVR
{
	public class HandlingSound_X
	{
	}
}
