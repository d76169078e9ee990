// Stand-in for FistVR.FVRObject (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRObject : ScriptableObject
	{
		public string ItemID;
		public AnvilCallback<GameObject> GetGameObjectAsync() { return default(AnvilCallback<GameObject>); }
		public GameObject GetGameObject() { return default(GameObject); }
	}
}
