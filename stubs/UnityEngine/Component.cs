// Stand-in for UnityEngine.Component (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; set; }
		public Transform transform { get; set; }
		public string tag { get; set; }
		public T GetComponent<T>() { return default(T); }
		public T GetComponentInChildren<T>() { return default(T); }
		public T GetComponentInChildren<T>(bool a0) { return default(T); }
		public T GetComponentInParent<T>() { return default(T); }
		public T[] GetComponents<T>() { return default(T[]); }
		public T[] GetComponentsInChildren<T>() { return default(T[]); }
		public T[] GetComponentsInChildren<T>(bool a0) { return default(T[]); }
		public T[] GetComponentsInParent<T>(bool a0) { return default(T[]); }
		public bool CompareTag(string a0) { return default(bool); }
	}
}
