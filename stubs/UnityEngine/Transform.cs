// Stand-in for UnityEngine.Transform (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Transform : Component
	{
		public Quaternion localRotation { get; set; }
		public Quaternion rotation { get; set; }
		public Transform parent { get; set; }
		public Vector3 forward { get; set; }
		public Vector3 localEulerAngles { get; set; }
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; }
		public Vector3 lossyScale { get; set; }
		public Vector3 position { get; set; }
		public Vector3 right { get; set; }
		public Vector3 up { get; set; }
		public int childCount { get; set; }
		public Transform GetChild(int a0) { return default(Transform); }
		public Vector3 InverseTransformDirection(Vector3 a0) { return default(Vector3); }
		public Vector3 InverseTransformPoint(Vector3 a0) { return default(Vector3); }
		public Vector3 TransformDirection(Vector3 a0) { return default(Vector3); }
		public Vector3 TransformPoint(Vector3 a0) { return default(Vector3); }
		public bool IsChildOf(Transform a0) { return default(bool); }
		public void Rotate(Vector3 a0) { }
		public void Rotate(Vector3 a0, Space a1) { }
		public void Rotate(float a0, float a1, float a2, Space a3) { }
		public void SetAsLastSibling() { }
		public void SetParent(Transform a0) { }
		public void SetParent(Transform a0, bool a1) { }
	}
}
