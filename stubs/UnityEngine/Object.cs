// Stand-in for UnityEngine.Object (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
		public static T FindObjectOfType<T>() { return default(T); }
		public static T Instantiate<T>(T a0) { return default(T); }
		public static T Instantiate<T>(T a0, Transform a1) { return default(T); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) { return default(T); }
		public static T[] FindObjectsOfType<T>() { return default(T[]); }
		public static void Destroy(Object a0) { }
		public static void Destroy(Object a0, float a1) { }
		public static implicit operator bool(Object a) { return default(bool); }
		public static bool operator !=(Object a0, Object a1) { return default(bool); }
		public static bool operator ==(Object a0, Object a1) { return default(bool); }
	}
}
