// The host's item registries, filled the way the game's item database would be (Host.Reset empties them):
//   FVRObject o = StandIn.Items.Register("Cigar", prefab);            // IM.OD["Cigar"]; prefab becomes an asset (Host.AsPrefab)
//   StandIn.Items.RegisterRound(type, cls, prefab, "Full name");      // AM.GetRoundSelfPrefab(type, cls), AM.GetFullRoundName
using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace StandIn
{
	public static class Items
	{
		public static FVRObject Register(string itemID, GameObject prefab)
		{
			var o = new FVRObject { ItemID = itemID, Prefab = Host.AsPrefab(prefab), name = itemID };
			IM.OD[itemID] = o;
			return o;
		}

		public static FVRObject RegisterRound(FireArmRoundType type, FireArmRoundClass cls, GameObject prefab, string fullName)
		{
			var key = new KeyValuePair<FireArmRoundType, FireArmRoundClass>(type, cls);
			var o = new FVRObject { ItemID = fullName, Prefab = Host.AsPrefab(prefab), name = fullName };
			AM.Rounds[key] = o;
			AM.Names[key] = fullName;
			return o;
		}
	}
}
