// Stand-in for UnityEngine.RaycastHit (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get { return default(Collider); } set { } }
		public Vector3 normal { get { return default(Vector3); } set { } }
		public Vector3 point { get { return default(Vector3); } set { } }
		public float distance { get { return default(float); } set { } }
	}
}
