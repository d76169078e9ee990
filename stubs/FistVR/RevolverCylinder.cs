// Stand-in for FistVR.RevolverCylinder (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class RevolverCylinder : FVRInteractiveObject
	{
		public Revolver Revolver;
		public bool HasSpeedLoadedIn;
		public float CartridgeLength;
		public string SpeedLoaderID;
		public void LoadFromSpeedLoader(Speedloader a0) { }
	}
}
