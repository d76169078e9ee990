// Stand-in for FistVR.RevolvingShotgun (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class RevolvingShotgun : FVRFireArm
	{
		public FVRFireArmChamber[] Chambers;
		public List<Transform> Muzzles;
		public RevolvingShotgun.FireSelectorMode[] FireSelector_Modes;
		public Speedloader.SpeedLoaderType_X SLType;
		public Transform ProxyCylinder;
		public Transform Trigger;
		public bool CylinderLoaded;
		public bool DoesCylinderRotate;
		public bool DoesFiringRecock;
		public bool IsCylinderRotClockwise;
		public bool UsesMultipleMuzzles;
		public bool m_isHammerLocked;
		public bool m_shouldRecock;
		public float EjectDelay;
		public float Trigger_ForwardValue;
		public float Trigger_RearwardValue;
		public int CurChamber;
		public int NumChambers;
		public int m_fireSelectorMode;
		public Quaternion GetLocalRotationFromCylinder(int a0) { return default(Quaternion); }
		public Speedloader EjectCylinder() { return default(Speedloader); }
		public void LoadCylinder(Speedloader a0) { }
		public class FireSelectorMode
		{
			public RevolvingShotgun.FireSelectorModeType ModeType;
			public float SelectorPosition;
			public FireSelectorMode() { }
		}
		public enum FireSelectorModeType { Safe }
	}
}
