// Stand-in for FistVR.FXM (the host game cannot be had here): the effects manager; Ignite sets an ignitable on fire and prints it.
namespace FistVR
{
	public class FXM : ManagerSingleton<FXM>
	{
		public static void Ignite(FVRIgnitable ignitable, float amount)
		{
			if (ignitable == null) return;
			bool was = ignitable.IsOnFire;
			ignitable.IsOnFire = true;
			if (!was) StandIn.Host.Print("FX: " + ignitable.name + " catches fire");
		}
	}
}
