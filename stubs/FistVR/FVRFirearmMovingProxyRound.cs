// Stand-in for FistVR.FVRFirearmMovingProxyRound (the host game cannot be had here): the round a bolt carries from the
// magazine to the chamber. Its object (ProxyRound, put under the gun by Init) shows while it is full; Round is its own
// inactive copy of the round it was set from.
using UnityEngine;

namespace FistVR
{
	public class FVRFirearmMovingProxyRound : MonoBehaviour
	{
		public FVRFireArmRound Round;
		public Transform ProxyRound;
		public bool IsFull;

		public void Init(Transform gun)
		{
			transform.SetParent(gun, false);
			ProxyRound = transform;
			gameObject.SetActive(false);
		}

		public void SetFromPrefabReference(GameObject prefab)
		{
			FVRFireArmRound from = prefab.GetComponent<FVRFireArmRound>();
			if (Round == null)
			{
				GameObject go = new GameObject("Round");
				go.SetActive(false);
				go.transform.SetParent(transform, false);
				Round = go.AddComponent<FVRFireArmRound>();
			}
			Round.RoundType = from.RoundType;
			Round.RoundClass = from.RoundClass;
			Round.IsSpent = from.IsSpent;
			IsFull = true;
			gameObject.SetActive(true);
		}

		public void ClearProxy()
		{
			IsFull = false;
			gameObject.SetActive(false);
		}
	}
}
