// Stand-in for FistVR.AM (the host game cannot be had here): the ammo manager; rounds by type and class as StandIn.Items.RegisterRound filled them (null when not there).
using System.Collections.Generic;

namespace FistVR
{
	public class AM : ManagerSingleton<AM>
	{
		internal static readonly Dictionary<KeyValuePair<FireArmRoundType, FireArmRoundClass>, FVRObject> Rounds = new Dictionary<KeyValuePair<FireArmRoundType, FireArmRoundClass>, FVRObject>();
		internal static readonly Dictionary<KeyValuePair<FireArmRoundType, FireArmRoundClass>, string> Names = new Dictionary<KeyValuePair<FireArmRoundType, FireArmRoundClass>, string>();

		static AM() { StandIn.Host.ResetHooks.Add(() => { Rounds.Clear(); Names.Clear(); }); }

		public static FVRObject GetRoundSelfPrefab(FireArmRoundType type, FireArmRoundClass cls)
		{
			FVRObject o;
			return Rounds.TryGetValue(new KeyValuePair<FireArmRoundType, FireArmRoundClass>(type, cls), out o) ? o : null;
		}

		public static string GetFullRoundName(FireArmRoundType type, FireArmRoundClass cls)
		{
			string n;
			return Names.TryGetValue(new KeyValuePair<FireArmRoundType, FireArmRoundClass>(type, cls), out n) ? n : type + " " + cls;
		}
	}
}
