// Stand-in for FistVR.AttachableClosedBolt (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class AttachableClosedBolt : FVRInteractiveObject
	{
		public AttachableClosedBolt.BoltPos CurPos;
		public bool IsBoltLocked() { return default(bool); }
		public void ReleaseBolt() { }
		public void UpdateHandleHeldState(bool a0, float a1) { }
		public enum BoltPos { Forward }
	}
}
