// Stand-in for FistVR.PIPScope (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class PIPScope : MonoBehaviour
	{
		public NVDef_X nvDef;
		public bool enableNightvision;
		public bool enableThermal;
		public float nightVisionManualGainFactor;
		public void UpdateParameters() { }
	}
}
