// Stand-in for UnityEngine.Debug (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Debug
	{
		public static void Log(object a0) { }
		public static void Log(object a0, Object a1) { }
		public static void LogError(object a0) { }
		public static void LogFormat(string a0, params object[] a1) { }
		public static void LogWarning(object a0) { }
		public static void LogWarning(object a0, Object a1) { }
	}
}
