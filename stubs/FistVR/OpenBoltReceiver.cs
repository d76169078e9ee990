// Stand-in for FistVR.OpenBoltReceiver (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class OpenBoltReceiver : FVRFireArm
	{
		public OpenBoltReceiverBolt_X Bolt;
	}
}
