// Stand-in for FistVR.HandVibration_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class HandVibration_X
	{
		public void Execute(float a0, float a1, float a2, float a3, HandSource_X a4) { }
	}
}
