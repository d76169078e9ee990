// Stand-in for FistVR.Handgun (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class Handgun : FVRFireArm
	{
		public HandgunSlide_X Slide;
	}
}
