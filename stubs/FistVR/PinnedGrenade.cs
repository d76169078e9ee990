// Stand-in for FistVR.PinnedGrenade (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class PinnedGrenade : FVRPhysicalObject
	{
		public void AutoSplode() { }
		public void ReleaseLever() { }
	}
}
