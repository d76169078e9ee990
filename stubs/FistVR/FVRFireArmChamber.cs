// Stand-in for FistVR.FVRFireArmChamber (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArmChamber : FVRInteractiveObject
	{
		public GameObject ShowOnSpent;
		public GameObject ShowOnUnspent;
		public Transform ProxyRound;
		public bool IsAccessible;
		public bool IsFull;
		public bool IsSpent;
		public FVRFireArmRound GetRound() { return default(FVRFireArmRound); }
		public bool Fire() { return default(bool); }
		public void Autochamber(FireArmRoundClass a0) { }
		public void EjectRound(Vector3 a0, Vector3 a1, Vector3 a2, Vector3 a3, Quaternion a4, bool a5) { }
		public void EjectRound(Vector3 a0, Vector3 a1, Vector3 a2, bool a3) { }
		public void SetRound(FVRFireArmRound a0, bool a1) { }
		public void Unload() { }
		public void UpdateProxyDisplay() { }
	}
}
