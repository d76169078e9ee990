// Stand-in for FistVR.MeleeParams_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class MeleeParams_X
	{
		public Transform EndPoint;
		public bool IsJointedToObject;
		public bool IsMeleeWeapon;
		public float BladeLength;
	}
}
