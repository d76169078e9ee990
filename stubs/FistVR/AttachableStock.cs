// Stand-in for FistVR.AttachableStock (the host game cannot be had here): the stock part of a stock attachment. Mounted
// on a gun it becomes the gun's shoulder stock (StockPoint, else its own transform); taken off, the gun has none.
using UnityEngine;

namespace FistVR
{
	public class AttachableStock : MonoBehaviour
	{
		public FVRFireArmAttachment Attachment;
		public Transform StockPoint;

		public void OnAttach(FVRFireArm fa)
		{
			fa.HasActiveShoulderStock = true;
			fa.StockPos = StockPoint != null ? StockPoint : transform;
		}

		public void OnDetach(FVRFireArm fa)
		{
			fa.HasActiveShoulderStock = false;
			fa.StockPos = null;
		}
	}
}
