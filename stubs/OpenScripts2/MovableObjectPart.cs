// Stand-in for OpenScripts2.MovableObjectPart (the library cannot be had here): a part that slides along the line from its
// local ClosedPosition to OpenPosition; held, it follows the hand along that line; IsClosed/IsOpen at the ends.
using UnityEngine;
using FistVR;

namespace OpenScripts2
{
	public class MovableObjectPart : FVRInteractiveObject
	{
		public Vector3 ClosedPosition;
		public Vector3 OpenPosition;
		public bool IsClosed { get { return State == State_X.Closed; } }
		public bool IsOpen { get { return State == State_X.Open; } }

		public MovableObjectPart.State_X State
		{
			get
			{
				if (Vector3.Distance(transform.localPosition, ClosedPosition) < 0.001f)
					return State_X.Closed;
				return Vector3.Distance(transform.localPosition, OpenPosition) < 0.001f ? State_X.Open : State_X.Mid;
			}
		}

		public enum State_X { Closed, Mid, Open }
		private Vector3 m_grabOffset;

		public override void BeginInteraction(FVRViveHand hand)
		{
			base.BeginInteraction(hand);
			m_grabOffset = transform.position - hand.Input.Pos;
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			Vector3 target = hand.Input.Pos + m_grabOffset;
			Vector3 local = transform.parent != null ? transform.parent.InverseTransformPoint(target) : target;
			Vector3 axis = OpenPosition - ClosedPosition;
			float t = axis.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(local - ClosedPosition, axis) / axis.sqrMagnitude) : 0f;
			transform.localPosition = ClosedPosition + axis * t;
		}
	}
}
