// Stand-in for FistVR.PowerUp_Cloud (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class PowerUp_Cloud : MonoBehaviour
	{
		public float CloudRadius;
		public void SetParams(PowerupType a0, PowerUpIntensity a1, PowerUpDuration a2, bool a3, bool a4) { }
	}
}
