// Stand-in for FistVR.AttachableFirearmPhysicalObject (the host game cannot be had here): the physical part of an
// underbarrel gun (FA). The hand holding it works the gun (ProcessInput each frame). Grabbed on a mount it stays there,
// held at the mount's pose, until the hand pulls more than MountReach away from where it took hold: then it comes off
// into the hand.
using UnityEngine;

namespace FistVR
{
	public class AttachableFirearmPhysicalObject : FVRFireArmAttachment
	{
		public AttachableFirearm FA;
		private Vector3 m_holdOnMount;

		protected override bool StaysMountedWhenHeld { get { return true; } }

		public override void BeginInteraction(FVRViveHand hand)
		{
			base.BeginInteraction(hand);
			if (curMount != null) m_holdOnMount = curMount.transform.InverseTransformPoint(hand.transform.position);
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			if (curMount != null && Vector3.Distance(hand.Input.Pos, curMount.transform.TransformPoint(m_holdOnMount)) > MountReach)
			{
				DetachFromMount();
				RootRigidbody.useGravity = false;
			}
			if (FA != null) FA.ProcessInput(hand, false, this);
		}

		// After the hand's pull of this fixed step: on a mount it sits at the mount.
		public override void FVRFixedUpdate()
		{
			base.FVRFixedUpdate();
			if (curMount == null) return;
			transform.position = curMount.transform.position;
			transform.rotation = curMount.transform.rotation;
		}
	}
}
