// Stand-in for UnityEngine.Physics (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Physics
	{
		public static Vector3 gravity { get; set; }
		public static Collider[] OverlapSphere(Vector3 a0, float a1) { return default(Collider[]); }
		public static Collider[] OverlapSphere(Vector3 a0, float a1, int a2) { return default(Collider[]); }
		public static Collider[] OverlapSphere(Vector3 a0, float a1, int a2, QueryTriggerInteraction a3) { return default(Collider[]); }
		public static RaycastHit[] RaycastAll(Ray a0, float a1, int a2, QueryTriggerInteraction a3) { return default(RaycastHit[]); }
		public static bool CapsuleCast(Vector3 a0, Vector3 a1, float a2, Vector3 a3, out RaycastHit a4, float a5, int a6, QueryTriggerInteraction a7) { a4 = default(RaycastHit); return default(bool); }
		public static bool Linecast(Vector3 a0, Vector3 a1, out RaycastHit a2, int a3, QueryTriggerInteraction a4) { a2 = default(RaycastHit); return default(bool); }
		public static bool Raycast(Vector3 a0, Vector3 a1, out RaycastHit a2, float a3) { a2 = default(RaycastHit); return default(bool); }
		public static bool Raycast(Vector3 a0, Vector3 a1, out RaycastHit a2, float a3, int a4) { a2 = default(RaycastHit); return default(bool); }
		public static bool Raycast(Vector3 a0, Vector3 a1, out RaycastHit a2, float a3, int a4, QueryTriggerInteraction a5) { a2 = default(RaycastHit); return default(bool); }
		public static int OverlapBoxNonAlloc(Vector3 a0, Vector3 a1, Collider[] a2, Quaternion a3, int a4, QueryTriggerInteraction a5) { return default(int); }
		public static void IgnoreCollision(Collider a0, Collider a1, bool a2) { }
	}
}
