// Stand-in for FistVR.HandgunSlide_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class HandgunSlide_X : FVRInteractiveObject
	{
		public float Speed_Forward;
		public float Speed_Rearward;
		public float SpringStiffness;
	}
}
