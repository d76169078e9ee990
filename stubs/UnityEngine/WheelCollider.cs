// Stand-in for UnityEngine.WheelCollider (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class WheelCollider : Collider
	{
		public void GetWorldPose(out Vector3 a0, out Quaternion a1) { a0 = default(Vector3); a1 = default(Quaternion); }
	}
}
