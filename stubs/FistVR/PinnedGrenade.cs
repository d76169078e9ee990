// Stand-in for FistVR.PinnedGrenade (the host game cannot be had here): a pinned grenade; arming it to go off on impact and letting its lever fly are printed.
namespace FistVR
{
	public class PinnedGrenade : FVRPhysicalObject
	{
		public void AutoSplode() { StandIn.Host.Print("Grenade: " + name + " set to go off on impact"); }
		public void ReleaseLever() { StandIn.Host.Print("Grenade: " + name + " lever released, fuse burning"); }
	}
}
