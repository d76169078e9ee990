// Stand-in for FistVR.PowerUpIntensity (the host game cannot be had here): how strong a power-up is.
namespace FistVR
{
	public enum PowerUpIntensity { Light, Medium, High }
}
