// Stand-in for FistVR.SosigWeapon (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class SosigWeapon : MonoBehaviour
	{
		public FVRPhysicalObject O;
		public bool IsHeldByBot;
		public bool TakesDamage;
		public int SourceIFF;
		public SosigWeapon.SosigWeaponType GetMyType() { return default(SosigWeapon.SosigWeaponType); }
		public void Damage(Damage a0) { }
		public enum SosigWeaponType { Grenade }
	}
}
