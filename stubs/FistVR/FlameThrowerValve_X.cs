// Stand-in for FistVR.FlameThrowerValve_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FlameThrowerValve_X : FVRInteractiveObject
	{
		public float Lerp;
		public float ValvePos;
	}
}
