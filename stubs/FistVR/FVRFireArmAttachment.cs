// Stand-in for FistVR.FVRFireArmAttachment (the host game cannot be had here): let go within MountReach of a free mount
// it snaps onto it (parented, rigidbody stored); grabbing it takes it off again, unless StaysMountedWhenHeld. Stocks on
// it hand their stock point to the gun.
using UnityEngine;

namespace FistVR
{
	public class FVRFireArmAttachment : FVRPhysicalObject
	{
		public FVRFireArmAttachmentMount curMount;
		public float MountReach = 0.1f;

		public FVRPhysicalObject GetRootObject()
		{
			if (curMount == null) return this;
			FVRFireArmAttachmentMount root = curMount.GetRootMount();
			return root.Parent != null ? root.Parent : root.MyObject;
		}

		public virtual void AttachToMount(FVRFireArmAttachmentMount m, bool playSound)
		{
			curMount = m;
			m.AttachmentsList.Add(this);
			m.AttachmentsHash.Add(this);
			StoreAndDestroyRigidbody();
			transform.SetParent(m.transform);
			transform.position = m.transform.position;
			transform.rotation = m.transform.rotation;
			FVRFireArm fa = GetRootObject() as FVRFireArm;
			foreach (AttachableStock s in GetComponentsInChildren<AttachableStock>(true))
				if (s.Attachment == this && fa != null) s.OnAttach(fa);
			if (playSound) StandIn.Host.Print("Sound: " + name + " clicks onto " + m.name + " at " + transform.position);
		}

		public virtual void DetachFromMount()
		{
			FVRFireArm fa = GetRootObject() as FVRFireArm;
			foreach (AttachableStock s in GetComponentsInChildren<AttachableStock>(true))
				if (s.Attachment == this && fa != null) s.OnDetach(fa);
			curMount.AttachmentsList.Remove(this);
			curMount.AttachmentsHash.Remove(this);
			curMount = null;
			transform.SetParent(null);
			RecoverRigidbody();
		}

		// One worked where it sits (an underbarrel gun) stays on its mount while held.
		protected virtual bool StaysMountedWhenHeld { get { return false; } }

		public override void BeginInteraction(FVRViveHand hand)
		{
			if (curMount != null && !StaysMountedWhenHeld) DetachFromMount();
			base.BeginInteraction(hand);
		}

		public override void EndInteraction(FVRViveHand hand)
		{
			base.EndInteraction(hand);
			if (curMount != null) return;
			FVRFireArmAttachmentMount best = null;
			float bestDist = MountReach;
			foreach (FVRFireArmAttachmentMount m in FindObjectsOfType<FVRFireArmAttachmentMount>())
			{
				float d = Vector3.Distance(transform.position, m.transform.position);
				if (d <= bestDist && !m.transform.IsChildOf(transform))
				{
					best = m;
					bestDist = d;
				}
			}
			if (best != null) AttachToMount(best, true);
		}
	}
}
