// Stand-in for FistVR.AttachableClosedBoltWeapon (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class AttachableClosedBoltWeapon : AttachableFirearm
	{
		public AttachableClosedBolt Bolt;
		public ClosedBoltHandle Handle;
		public bool HasBoltCatchButton;
		public bool IsBoltCatchButtonHeld;
		public float m_timeSinceFiredShot;
		public void ReleaseMag() { }
	}
}
