// Stand-in for UnityEngine.PlayerPrefs (the engine cannot be had here): in-memory float preferences, cleared by StandIn.Host.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, float> s_Floats = new Dictionary<string, float>();

		public static bool HasKey(string key) { return s_Floats.ContainsKey(key); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }

		public static float GetFloat(string key, float defaultValue)
		{
			float v;
			return s_Floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetFloat(string key, float value) { s_Floats[key] = value; }
		public static void Save() { }
	}
}
