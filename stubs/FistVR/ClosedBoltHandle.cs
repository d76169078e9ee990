// Stand-in for FistVR.ClosedBoltHandle (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class ClosedBoltHandle : FVRInteractiveObject
	{
		public ClosedBoltWeapon Weapon;
		public float Speed_Forward;
		public float SpringStiffness;
	}
}
