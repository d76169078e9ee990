// Stand-in for UnityEngine.CapsuleCollider (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float height { get; set; }
	}
}
