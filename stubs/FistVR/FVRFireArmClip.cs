// Stand-in for FistVR.FVRFireArmClip (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArmClip : FVRPhysicalObject
	{
		public FireArmRoundType RoundType;
		public Transform RoundEjectionPos;
	}
}
