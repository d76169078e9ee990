// Stand-in for UnityEngine.GameObject (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class GameObject : Object
	{
		public GameObject(string a0) { }
		public Scene scene { get; set; }
		public Transform transform { get; set; }
		public bool activeInHierarchy { get; set; }
		public bool activeSelf { get; set; }
		public int layer { get; set; }
		public string tag { get; set; }
		public T AddComponent<T>() { return default(T); }
		public T GetComponent<T>() { return default(T); }
		public T[] GetComponentsInChildren<T>() { return default(T[]); }
		public T[] GetComponentsInChildren<T>(bool a0) { return default(T[]); }
		public bool CompareTag(string a0) { return default(bool); }
		public void SetActive(bool a0) { }
		public GameObject() { }
	}
}
