// Stand-in for FistVR.PowerUpDuration (the host game cannot be had here): how long a power-up lasts (FVRPlayerBody: Blip 1 s, Short 5 s, Duration10 10 s).
namespace FistVR
{
	public enum PowerUpDuration { Blip, Short, Duration10 }
}
