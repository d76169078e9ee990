// Stand-in for UnityEngine.Gizmos (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 a0, Vector3 a1) { }
		public static void DrawRay(Vector3 a0, Vector3 a1) { }
		public static void DrawSphere(Vector3 a0, float a1) { }
		public static void DrawWireSphere(Vector3 a0, float a1) { }
	}
}
