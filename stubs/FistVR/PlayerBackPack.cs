// Stand-in for FistVR.PlayerBackPack (the host game cannot be had here): a wearable pack; ForceObjectIntoInventorySlot puts it straight into a slot (even from the hand that is letting it go).

namespace FistVR
{
	public class PlayerBackPack : FVRPhysicalObject
	{
		public void ForceObjectIntoInventorySlot(FVRQuickBeltSlot slot) { SetQuickBeltSlot(slot); }
	}
}
