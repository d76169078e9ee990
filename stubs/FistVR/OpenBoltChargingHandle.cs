// Stand-in for FistVR.OpenBoltChargingHandle (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class OpenBoltChargingHandle : FVRInteractiveObject
	{
		public float ForwardSpeed;
	}
}
