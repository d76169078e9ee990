// Stand-in for UnityEngine.Collider (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Collider : Component
	{
		public Bounds bounds { get; set; }
		public Rigidbody attachedRigidbody { get; set; }
		public bool enabled { get; set; }
		public bool isTrigger { get; set; }
		public Vector3 ClosestPoint(Vector3 a0) { return default(Vector3); }
	}
}
