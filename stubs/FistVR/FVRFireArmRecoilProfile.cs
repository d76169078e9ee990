// Stand-in for FistVR.FVRFireArmRecoilProfile (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRFireArmRecoilProfile : ScriptableObject
	{
		public float HorizontalRotPerShot;
		public float MaxHorizontalRot;
		public float MaxVerticalRot;
		public float VerticalRotPerShot;
		public float ZLinearMax;
		public float ZLinearPerShot;
	}
}
