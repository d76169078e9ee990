// Stand-in for FistVR.FVRObject (the host game cannot be had here): an item database entry holding its id and prefab.
using UnityEngine;

namespace FistVR
{
	public class FVRObject : ScriptableObject
	{
		public string ItemID;
		public GameObject Prefab;
		public AnvilCallback<GameObject> GetGameObjectAsync() { return new AnvilCallback<GameObject>(GetGameObject); }
		public GameObject GetGameObject() { return Prefab; }
	}
}
