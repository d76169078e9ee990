// Stand-in for FistVR.IM (the host game cannot be had here): the item manager; OD maps item ids to their FVRObject (StandIn.Items.Register fills it, Host.Reset empties it).
using System.Collections.Generic;

namespace FistVR
{
	public class IM : ManagerSingleton<IM>
	{
		public static Dictionary<string, FVRObject> OD = new Dictionary<string, FVRObject>();

		static IM() { StandIn.Host.ResetHooks.Add(() => OD.Clear()); }
	}
}
