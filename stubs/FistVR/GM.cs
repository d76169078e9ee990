// Stand-in for FistVR.GM (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class GM : ManagerSingleton<GM>
	{
		public static AIManager_X CurrentAIManager { get; set; }
		public static FVRMovementManager_X CurrentMovementManager { get; set; }
		public static FVRPlayerBody CurrentPlayerBody { get; set; }
		public static FVRSceneSettings_X CurrentSceneSettings { get; set; }
	}
}
