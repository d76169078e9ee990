// Stand-in for FistVR.BoltActionRifle_Handle (the host game cannot be had here): the bolt handle. Grabbing it lifts it
// (Mid); the hand drags the bolt between Point_Forward (lerp 0) and Point_Rear (lerp 1, Rear); let go within 0.05 of
// the front it turns down and the bolt is closed (Forward).
using UnityEngine;

namespace FistVR
{
	public class BoltActionRifle_Handle : FVRInteractiveObject
	{
		public BoltActionRifle Rifle;
		public Transform Point_Forward;
		public Transform Point_Rear;

		public enum BoltActionHandleState { Forward, Mid, Rear }

		public override void BeginInteraction(FVRViveHand hand)
		{
			base.BeginInteraction(hand);
			Rifle.SetBolt(BoltActionHandleState.Mid, Rifle.BoltLerp);
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			Vector3 a = Point_Forward.position;
			Vector3 b = Point_Rear.position;
			float lerp = Mathf.Clamp01(Vector3.Dot(hand.transform.position - a, b - a) / (b - a).sqrMagnitude);
			Rifle.SetBolt(lerp >= 0.95f ? BoltActionHandleState.Rear : BoltActionHandleState.Mid, lerp);
			transform.position = Vector3.Lerp(a, b, lerp);
		}

		public override void EndInteraction(FVRViveHand hand)
		{
			base.EndInteraction(hand);
			if (Rifle.BoltLerp <= 0.05f)
			{
				transform.position = Point_Forward.position;
				Rifle.SetBolt(BoltActionHandleState.Forward, 0f);
			}
		}
	}
}
