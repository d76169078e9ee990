// Stand-in for FistVR.FVRQuickBeltSlot (the host game cannot be had here): an inventory slot; CurObject is what sits in it (FVRPhysicalObject.SetQuickBeltSlot puts it there), at PoseOverride or the slot's own pose.
using UnityEngine;

namespace FistVR
{
	public class FVRQuickBeltSlot : MonoBehaviour
	{
		public FVRPhysicalObject CurObject;
		public FVRPhysicalObject HeldObject;
		public QuickbeltSlotShape Shape;
		public QuickbeltSlotType Type;
		public GameObject HoverGeo;
		public Transform PoseOverride;
		public Transform RectBounds;
		public bool IsPlayer;
		public bool IsSelectable = true;
		// The object this slot is fixed to (a slot on a carried item).
		public FVRPhysicalObject AffixedTo;
		public void SetAffixedTo(FVRPhysicalObject obj) { AffixedTo = obj; }
		public enum QuickbeltSlotShape { Rectalinear }
		public enum QuickbeltSlotType { Standard, BackPack }
	}
}
