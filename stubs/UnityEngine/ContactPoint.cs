// Stand-in for UnityEngine.ContactPoint (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public struct ContactPoint
	{
		public Collider otherCollider { get { return default(Collider); } set { } }
		public Collider thisCollider { get { return default(Collider); } set { } }
		public Vector3 normal { get { return default(Vector3); } set { } }
		public Vector3 point { get { return default(Vector3); } set { } }
	}
}
