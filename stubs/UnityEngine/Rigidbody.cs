// Stand-in for UnityEngine.Rigidbody (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public Quaternion rotation { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }
		public Vector3 angularVelocity { get; set; }
		public Vector3 centerOfMass { get; set; }
		public Vector3 position { get; set; }
		public Vector3 velocity { get; set; }
		public bool detectCollisions { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; }
		public float angularDrag { get; set; }
		public float drag { get; set; }
		public float maxAngularVelocity { get; set; }
		public Vector3 GetPointVelocity(Vector3 a0) { return default(Vector3); }
		public void AddForce(Vector3 a0, ForceMode a1) { }
		public void AddRelativeTorque(Vector3 a0, ForceMode a1) { }
		public void AddTorque(Vector3 a0, ForceMode a1) { }
		public void MovePosition(Vector3 a0) { }
		public void MoveRotation(Quaternion a0) { }
		public void WakeUp() { }
	}
}
