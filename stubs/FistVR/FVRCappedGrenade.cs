// Stand-in for FistVR.FVRCappedGrenade (the host game cannot be had here): a grenade with a primary (and maybe a secondary) cap; arming it to go off on impact is printed.
namespace FistVR
{
	public class FVRCappedGrenade : FVRPhysicalObject
	{
		public bool IsPrimaryCapRemoved;
		public bool IsSecondaryCapRemoved;
		public bool UsesSecondaryCap;
		public void AutoSplode() { StandIn.Host.Print("Grenade: " + name + " set to go off on impact"); }
	}
}
