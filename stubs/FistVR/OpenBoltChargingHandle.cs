// Stand-in for FistVR.OpenBoltChargingHandle (the host game cannot be had here): its forward speed, which
// BoltSpeedSwitch sets.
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
