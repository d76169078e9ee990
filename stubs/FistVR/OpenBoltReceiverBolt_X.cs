// Stand-in for FistVR.OpenBoltReceiverBolt_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class OpenBoltReceiverBolt_X : FVRInteractiveObject
	{
		public float BoltSpeed_Forward;
		public float BoltSpeed_Rearward;
		public float BoltSpringStiffness;
	}
}
