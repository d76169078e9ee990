// Stand-in for FistVR.Handgun (the host game cannot be had here): a gun with a slide.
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
