// Stand-in for FistVR.FVRFirearmMovingProxyRound (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFirearmMovingProxyRound : MonoBehaviour
	{
		public FVRFireArmRound Round;
		public Transform ProxyRound;
		public bool IsFull;
		public void ClearProxy() { }
		public void Init(Transform a0) { }
		public void SetFromPrefabReference(GameObject a0) { }
	}
}
