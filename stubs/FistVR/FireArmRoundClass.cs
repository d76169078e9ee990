// Stand-in for FistVR.FireArmRoundClass (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public enum FireArmRoundClass { None }
}
