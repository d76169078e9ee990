// Stand-in for FistVR.FVRQuickBeltSlot (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class FVRQuickBeltSlot : MonoBehaviour
	{
		public FVRPhysicalObject CurObject;
		public FVRPhysicalObject HeldObject;
		public FVRQuickBeltSlot.QuickbeltSlotShape Shape;
		public FVRQuickBeltSlot.QuickbeltSlotType Type;
		public GameObject HoverGeo;
		public Transform PoseOverride;
		public Transform RectBounds;
		public bool IsPlayer;
		public bool IsSelectable;
		public void SetAffixedTo(FVRPhysicalObject a0) { }
		public enum QuickbeltSlotShape { Rectalinear }
		public enum QuickbeltSlotType { BackPack }
	}
}
