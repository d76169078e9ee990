// Stand-in for UnityEngine.PlayerPrefs (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		public static bool HasKey(string a0) { return default(bool); }
		public static float GetFloat(string a0) { return default(float); }
		public static float GetFloat(string a0, float a1) { return default(float); }
		public static void Save() { }
		public static void SetFloat(string a0, float a1) { }
	}
}
