// Stand-in for UnityEngine.Collision (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; }
		public GameObject gameObject { get; set; }
		public Transform transform { get; set; }
		public Vector3 relativeVelocity { get; set; }
	}
}
