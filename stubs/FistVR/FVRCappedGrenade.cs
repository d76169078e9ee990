// Stand-in for FistVR.FVRCappedGrenade (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRCappedGrenade : FVRPhysicalObject
	{
		public bool IsPrimaryCapRemoved;
		public bool IsSecondaryCapRemoved;
		public bool UsesSecondaryCap;
		public void AutoSplode() { }
	}
}
