// Stand-in for FistVR.PowerupType (the host game cannot be had here): the power-ups src names; InfiniteAmmo is 2 (src passes 2 by reflection).
namespace FistVR
{
	public enum PowerupType { Regen = 0, Invisibility = 1, InfiniteAmmo = 2 }
}
