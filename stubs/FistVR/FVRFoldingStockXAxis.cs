// Stand-in for FistVR.FVRFoldingStockXAxis (the host game cannot be had here): a part hinged on its local X axis; held, it
// turns to point at the hand between MinRot and MaxRot degrees; m_curPos says Closed (at MinRot), Open (at MaxRot) or Mid.
using UnityEngine;

namespace FistVR
{
	public class FVRFoldingStockXAxis : FVRInteractiveObject
	{
		public float MinRot;
		public float MaxRot = 90f;
		public enum StockPos { Closed, Mid, Open }

		public FVRFoldingStockXAxis.StockPos m_curPos
		{
			get
			{
				float angle = Mathf.DeltaAngle(0f, transform.localEulerAngles.x);
				if (Mathf.Abs(angle - MinRot) < 1f)
					return StockPos.Closed;
				return Mathf.Abs(angle - MaxRot) < 1f ? StockPos.Open : StockPos.Mid;
			}
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			Vector3 toHand = transform.parent != null ? transform.parent.InverseTransformPoint(hand.Input.Pos) - transform.localPosition : hand.Input.Pos - transform.position;
			float angle = Mathf.Atan2(-toHand.y, toHand.z) * Mathf.Rad2Deg;
			transform.localEulerAngles = new Vector3(Mathf.Clamp(angle, Mathf.Min(MinRot, MaxRot), Mathf.Max(MinRot, MaxRot)), 0f, 0f);
		}
	}
}
