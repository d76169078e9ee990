// Stand-in for FistVR.FVRAlternateGrip (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRAlternateGrip : FVRInteractiveObject
	{
		public FVRAlternateGrip LastGrabbedInGrip;
		public FVRPhysicalObject PrimaryObject;
	}
}
