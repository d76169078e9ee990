// Stand-in for FistVR.PlayerBackPack (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class PlayerBackPack : FVRPhysicalObject
	{
		public void ForceObjectIntoInventorySlot(FVRQuickBeltSlot a0) { }
	}
}
