// Stand-in for FistVR.RW_Powerup (the host game cannot be had here): a power-up item (a physical object); only found by type.
namespace FistVR
{
	public class RW_Powerup : FVRPhysicalObject
	{
	}
}
