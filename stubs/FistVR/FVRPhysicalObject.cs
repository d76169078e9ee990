// Stand-in for FistVR.FVRPhysicalObject (the host game cannot be had here): a grabbable rigidbody object; held, it follows its hand (driven by velocity); in a quickbelt slot it sits kinematic at the slot; released, it flies with the hand's velocity; pivot-locked, it stays at its pivot-lock pose.
using UnityEngine;

namespace FistVR
{
	public class FVRPhysicalObject : FVRInteractiveObject
	{
		public CollisionSound_X CollisionSound;
		public FVRAlternateGrip AltGrip;
		public FVRObject ObjectWrapper;
		public FVRPhysicalObjectSize Size;
		public QBSlotType_X QBSlotType;
		[System.NonSerialized] public FVRQuickBeltSlot QuickbeltSlot;
		public FVRQuickBeltSlot[] Slots;
		public HandlingSound_X HandlingReleaseIntoSlotSound;
		public MeleeParams_X MP = new MeleeParams_X();
		public Quaternion PivotLockRot = Quaternion.identity;
		public Rigidbody RootRigidbody;
		public Rigidbody[] DependantRBs;
		public Vector3 PivotLockPos;
		public bool DistantGrabbable = true;
		public bool DoesQuickbeltSlotFollowHead;
		public bool DoesReleaseAddVelocity;
		public bool DoesReleaseOverrideVelocity;
		public bool Harnessable;
		public bool IsDebug;
		public bool IsInWater;
		public bool IsKinematicLocked;
		public bool IsPickUpLocked;
		public bool IsPivotLocked;
		public bool OverridesObjectToHand;
		public bool SpawnLockable;
		public bool UsesGravity = true;
		public bool m_isHardnessed;
		public bool m_isSpawnLock;
		public float MoveIntensity = 1f;
		public float RotIntensity = 1f;
		public float ThrowAngMultiplier = 1f;
		public float ThrowVelMultiplier = 1f;

		// The object's pose in the holding hand's space, taken at grab time.
		private Vector3 m_grabPos;
		private Quaternion m_grabRot = Quaternion.identity;
		// Rigidbody settings kept by StoreAndDestroyRigidbody, and drag kept for RecoverDrag.
		private float m_storedDrag;
		private float m_storedAngularDrag = 0.05f;
		private bool m_storedGravity = true;

		public bool IsAltHeld { get { return AltGrip != null && AltGrip.m_hand != null; } }

		// A physical object always has its rigidbody; one is added when the object has none yet.
		public override void Awake()
		{
			base.Awake();
			if (RootRigidbody == null) RootRigidbody = GetComponent<Rigidbody>();
			if (RootRigidbody == null) RootRigidbody = gameObject.AddComponent<Rigidbody>();
			m_storedDrag = RootRigidbody.drag;
			m_storedAngularDrag = RootRigidbody.angularDrag;
			m_storedGravity = RootRigidbody.useGravity;
		}

		public override bool IsInteractable() { return !IsPickUpLocked && base.IsInteractable(); }
		public virtual bool IsDistantGrabbable() { return DistantGrabbable; }
		public virtual void OnCollisionEnter(Collision col) { if (MP != null) MP.OnCollision(this, col); }

		// A destroyed object leaves its slot and its hand.
		public virtual void OnDestroy()
		{
			if (QuickbeltSlot != null && QuickbeltSlot.CurObject == this) QuickbeltSlot.CurObject = null;
			if (m_hand != null && m_hand.CurrentInteractable == this) m_hand.CurrentInteractable = null;
		}

		// A pivot-locked object is held kinematic at its PivotLockPos/PivotLockRot, held or not.
		public override void FVRFixedUpdate()
		{
			if (!IsPivotLocked || RootRigidbody == null) return;
			RootRigidbody.isKinematic = true;
			transform.position = PivotLockPos;
			transform.rotation = PivotLockRot;
		}

		public Vector3 GetHandPosWorld() { return m_hand != null ? m_hand.transform.position : m_handPos; }

		public override void BeginInteraction(FVRViveHand hand)
		{
			if (QuickbeltSlot != null) SetQuickBeltSlot(null);
			base.BeginInteraction(hand);
			Transform h = hand.transform;
			if (PoseOverride != null)
			{
				// Held by its grab point: PoseOverride lands on the hand.
				m_grabRot = Quaternion.Inverse(Quaternion.Inverse(transform.rotation) * PoseOverride.rotation);
				m_grabPos = -(m_grabRot * transform.InverseTransformPoint(PoseOverride.position));
			}
			else
			{
				m_grabRot = Quaternion.Inverse(h.rotation) * transform.rotation;
				m_grabPos = Quaternion.Inverse(h.rotation) * (transform.position - h.position);
			}
		}

		// Dropped: it flies on with the hand's velocity.
		public override void EndInteraction(FVRViveHand hand)
		{
			LetGo(hand);
			if (hand == null || RootRigidbody == null || QuickbeltSlot != null || RootRigidbody.isKinematic) return;
			RootRigidbody.velocity = hand.Input.VelLinearWorld * ThrowVelMultiplier;
			RootRigidbody.angularVelocity = hand.transform.TransformDirection(hand.Input.VelAngularLocal) * ThrowAngMultiplier;
		}

		public virtual void EndInteractionIntoInventorySlot(FVRViveHand hand, FVRQuickBeltSlot slot)
		{
			LetGo(hand);
			SetQuickBeltSlot(slot);
		}

		private void LetGo(FVRViveHand hand)
		{
			base.EndInteraction(hand);
		}

		// Brings the object to where the holding hand wants it this fixed step; called by the hand.
		internal void FollowHand(FVRViveHand hand)
		{
			Transform h = hand.transform;
			Quaternion rot = h.rotation * m_grabRot;
			Vector3 pos = h.position + h.rotation * m_grabPos;
			Rigidbody rb = RootRigidbody;
			if (rb == null || rb.isKinematic)
			{
				transform.position = pos;
				transform.rotation = rot;
				return;
			}
			// Turned at once; moved by a velocity that lands it on the hand in this step (drag and gravity made up for).
			float dt = Time.fixedDeltaTime;
			transform.rotation = rot;
			rb.angularVelocity = Vector3.zero;
			rb.velocity = (pos - transform.position) / dt * (1f + rb.drag * dt);
			if (rb.useGravity) rb.AddForce(-Physics.gravity, ForceMode.Acceleration);
		}

		// Into a slot: kinematic, parented to the slot at its pose (QBPoseOverride landing on it). Null takes it out.
		public virtual void SetQuickBeltSlot(FVRQuickBeltSlot slot)
		{
			FVRQuickBeltSlot old = QuickbeltSlot;
			if (old == slot) return;
			if (old != null)
			{
				if (old.CurObject == this) old.CurObject = null;
				transform.SetParent(null);
			}
			QuickbeltSlot = slot;
			if (slot == null)
			{
				if (RootRigidbody != null) RootRigidbody.isKinematic = IsKinematicLocked;
				return;
			}
			slot.CurObject = this;
			Transform pose = slot.PoseOverride != null ? slot.PoseOverride : slot.transform;
			if (QBPoseOverride != null)
			{
				Quaternion r = pose.rotation * Quaternion.Inverse(Quaternion.Inverse(transform.rotation) * QBPoseOverride.rotation);
				Vector3 local = transform.InverseTransformPoint(QBPoseOverride.position);
				transform.rotation = r;
				transform.position = pose.position - r * local;
			}
			else
			{
				transform.rotation = pose.rotation;
				transform.position = pose.position;
			}
			transform.SetParent(pose, true);
			if (RootRigidbody != null)
			{
				RootRigidbody.velocity = Vector3.zero;
				RootRigidbody.angularVelocity = Vector3.zero;
				RootRigidbody.isKinematic = true;
			}
		}

		public void ClearQuickbeltState() { if (QuickbeltSlot != null) SetQuickBeltSlot(null); }

		public void SetIsKinematicLocked(bool locked)
		{
			IsKinematicLocked = locked;
			if (RootRigidbody != null && QuickbeltSlot == null) RootRigidbody.isKinematic = locked;
		}

		public void SetAllCollidersToLayer(bool triggersToo, string layerName)
		{
			int layer = LayerMask.NameToLayer(layerName);
			foreach (Collider c in GetComponentsInChildren<Collider>(true))
				if (triggersToo || !c.isTrigger) c.gameObject.layer = layer;
		}

		// Writes one local position or Euler component of t.
		public void SetAnimatedComponent(Transform t, float val, InterpStyle interp, Axis axis)
		{
			Vector3 v = interp == InterpStyle.Translate ? t.localPosition : t.localEulerAngles;
			if (axis == Axis.X) v.x = val;
			else if (axis == Axis.Y) v.y = val;
			else v.z = val;
			if (interp == InterpStyle.Translate) t.localPosition = v;
			else t.localEulerAngles = v;
		}

		public void StoreAndDestroyRigidbody()
		{
			if (RootRigidbody == null) return;
			m_storedDrag = RootRigidbody.drag;
			m_storedAngularDrag = RootRigidbody.angularDrag;
			m_storedGravity = RootRigidbody.useGravity;
			RootRigidbody.isKinematic = true; // it goes at the end of the frame and must not move the object before then
			Destroy(RootRigidbody);
			RootRigidbody = null;
		}

		public void RecoverRigidbody()
		{
			if (RootRigidbody != null) return;
			RootRigidbody = gameObject.AddComponent<Rigidbody>();
			RootRigidbody.useGravity = m_storedGravity;
			RecoverDrag();
		}

		public void RecoverDrag()
		{
			if (RootRigidbody == null) return;
			RootRigidbody.drag = m_storedDrag;
			RootRigidbody.angularDrag = m_storedAngularDrag;
		}

		public enum Axis { X, Y, Z }
		public enum FVRPhysicalObjectSize { Medium, CantCarryBig }
		public enum InterpStyle { Rotation, Translate }
		public enum QBSlotType_X { None }
	}
}
