// Stand-in for FistVR.FVRPlayerBody (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRPlayerBody : MonoBehaviour
	{
		public List<AIEntity> PlayerEntities;
		public List<FVRQuickBeltSlot> QBSlots_Added;
		public List<FVRQuickBeltSlot> QBSlots_Internal;
		public Transform Head;
		public Transform Torso;
		public bool IsInfiniteAmmo;
		public FVRSoundEnvironment GetCurrentSoundEnvironment() { return default(FVRSoundEnvironment); }
		public int GetPlayerIFF() { return default(int); }
		public void ActivatePower(PowerupType a0, PowerUpIntensity a1, PowerUpDuration a2, bool a3, bool a4, float a5 = default(float)) { }
		public void HealPercent(float a0) { }
		public void RegisterPlayerHit(float a0, bool a1, int a2) { }
	}
}
