// Stand-in for FistVR.FXM (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FXM : ManagerSingleton<FXM>
	{
		public static void Ignite(FVRIgnitable a0, float a1) { }
	}
}
