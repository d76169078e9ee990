// Stand-in for FistVR.GM (the host game cannot be had here): the game manager's statics; each one not set (or destroyed) is the scene's live one, found by type.
using UnityEngine;

namespace FistVR
{
	public class GM : ManagerSingleton<GM>
	{
		private static AIManager_X s_ai;
		private static FVRMovementManager_X s_movement;
		private static FVRPlayerBody s_body;
		private static FVRSceneSettings_X s_settings;

		public static AIManager_X CurrentAIManager { get { return Find(ref s_ai); } set { s_ai = value; } }
		public static FVRMovementManager_X CurrentMovementManager { get { return Find(ref s_movement); } set { s_movement = value; } }
		public static FVRPlayerBody CurrentPlayerBody { get { return Find(ref s_body); } set { s_body = value; } }
		public static FVRSceneSettings_X CurrentSceneSettings { get { return Find(ref s_settings); } set { s_settings = value; } }

		private static T Find<T>(ref T field) where T : Object
		{
			if (field == null) field = Object.FindObjectOfType<T>();
			return field;
		}
	}
}
