// Stand-in for FistVR.M203_Fore (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class M203_Fore : FVRAlternateGrip
	{
		public M203_Fore.ForePos CurPos;
		public M203_Fore.ForePos LastPos;
		public Transform Point_Forward;
		public Transform Point_Rearward;
		public enum ForePos { Forward, Mid, Rear }
	}
}
