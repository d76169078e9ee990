// Stand-in for FistVR.BoltActionRifle_Handle (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class BoltActionRifle_Handle : FVRInteractiveObject
	{
		public enum BoltActionHandleState { Forward }
	}
}
