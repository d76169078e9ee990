// Stand-in for FistVR.AM (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class AM : ManagerSingleton<AM>
	{
		public static FVRObject GetRoundSelfPrefab(FireArmRoundType a0, FireArmRoundClass a1) { return default(FVRObject); }
		public static string GetFullRoundName(FireArmRoundType a0, FireArmRoundClass a1) { return default(string); }
	}
}
