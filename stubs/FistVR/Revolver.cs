// Stand-in for FistVR.Revolver (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class Revolver : FVRFireArm
	{
		public FVRFireArmChamber[] Chambers;
		public RevolverCylinder Cylinder;
		public Transform CylinderArm;
		public bool IsDoubleActionTrigger;
		public void EjectChambers() { }
	}
}
