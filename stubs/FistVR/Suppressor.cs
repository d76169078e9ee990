// Stand-in for FistVR.Suppressor (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class Suppressor : MuzzleBrake
	{
		public virtual void OnShot(FVRFireArm a0, FVRTailSoundClass a1) { }
	}
}
