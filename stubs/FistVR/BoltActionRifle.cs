// Stand-in for FistVR.BoltActionRifle (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class BoltActionRifle : FVRFireArm
	{
		public BoltActionRifle.HammerCockType CockType;
		public BoltActionRifle_Handle.BoltActionHandleState CurBoltHandleState;
		public Transform Hammer;
		public bool HasVisualHammer;
		public bool IsHammerCocked;
		public float BoltLerp;
		public float HammerCocked;
		public float HammerUncocked;
		public void CockHammer() { }
		public enum HammerCockType { None }
	}
}
