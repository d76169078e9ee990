// Stand-in for FistVR.FVRMovementManager_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRMovementManager_X : MonoBehaviour
	{
		public FVRViveHand[] Hands;
		public Transform Head;
		public Vector3 GetFilteredVel() { return default(Vector3); }
	}
}
