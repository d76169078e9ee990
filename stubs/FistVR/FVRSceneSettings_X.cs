// Stand-in for FistVR.FVRSceneSettings_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRSceneSettings_X : MonoBehaviour
	{
		public bool IsAmmoInfinite;
		public void OnPerceiveableSound(float a0, float a1, Vector3 a2, int a3, AIEntity a4) { }
		public void OnPowerupUse(PowerupType a0) { }
		public void OnShotFired(FVRFireArm a0) { }
	}
}
