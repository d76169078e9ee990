// Stand-in for FistVR.OpenBoltReceiver (the host game cannot be had here): a gun with an open bolt.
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
