// Stand-in for FistVR.ClosedBoltWeapon (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class ClosedBoltWeapon : FVRFireArm
	{
		public ClosedBolt_X Bolt;
		public void EjectMag(bool a0 = default(bool)) { }
	}
}
