// Stand-in for FistVR.AttachableClosedBolt (the host game cannot be had here): the bolt of an attachable closed-bolt
// gun, sliding on its local Z from Point_Bolt_Forward back to Point_Bolt_Rear (else 0.1 m behind its start). Its handle
// holds it at a fraction of that travel (UpdateHandleHeldState); a shot sends it back; otherwise it rides home at
// Speed_Forward m/s. At the rear it throws out the chambered round and locks back at Point_Bolt_LockPoint (else a fifth
// of the way home) when the magazine's follower stops it or the bolt-catch button is held, until ReleaseBolt. Home
// again from the rear, it chambers the magazine's top round.
using UnityEngine;

namespace FistVR
{
	public class AttachableClosedBolt : FVRInteractiveObject
	{
		public AttachableClosedBoltWeapon Weapon;
		public Transform Point_Bolt_Forward;
		public Transform Point_Bolt_LockPoint;
		public Transform Point_Bolt_Rear;
		public float Speed_Forward = 5f;
		public AttachableClosedBolt.BoltPos CurPos;
		public AttachableClosedBolt.BoltPos LastPos;
		private float m_z, m_fore, m_lock, m_rear, m_handleLerp;
		private bool m_locked, m_handleHeld, m_goingBack, m_fromRear;

		public override void Awake()
		{
			base.Awake();
			if (Weapon == null) Weapon = GetComponentInParent<AttachableClosedBoltWeapon>();
			m_fore = Point_Bolt_Forward != null ? Point_Bolt_Forward.localPosition.z : transform.localPosition.z;
			m_rear = Point_Bolt_Rear != null ? Point_Bolt_Rear.localPosition.z : m_fore - 0.1f;
			m_lock = Point_Bolt_LockPoint != null ? Point_Bolt_LockPoint.localPosition.z : Mathf.Lerp(m_rear, m_fore, 0.2f);
			m_z = m_fore;
		}

		public bool IsBoltLocked() { return m_locked; }

		public void ReleaseBolt()
		{
			if (!m_locked) return;
			m_locked = false;
			if (Weapon != null) Weapon.PlayAudioEvent(FirearmAudioEventType.BoltRelease);
		}

		public void UpdateHandleHeldState(bool held, float lerp)
		{
			m_handleHeld = held;
			m_handleLerp = lerp;
		}

		public void ImpartFiringImpulse() { m_goingBack = true; }

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			if (m_handleHeld)
				m_z = Mathf.Lerp(m_fore, m_rear, m_handleLerp);
			else
				m_z = Mathf.MoveTowards(m_z, m_goingBack ? m_rear : m_fore, Speed_Forward * Time.deltaTime);
			if (m_locked) m_z = Mathf.Min(m_z, m_lock);
			Vector3 p = transform.localPosition;
			p.z = m_z;
			transform.localPosition = p;

			if (Mathf.Abs(m_z - m_fore) < 0.002f) CurPos = BoltPos.Forward;
			else if (Mathf.Abs(m_z - m_rear) < 0.002f) CurPos = BoltPos.Rear;
			else if (Mathf.Abs(m_z - m_lock) < 0.002f) CurPos = BoltPos.Locked;
			else CurPos = m_z > m_lock ? BoltPos.ForwardToMid : BoltPos.LockedToRear;
			if (CurPos == BoltPos.Rear && LastPos != BoltPos.Rear) AtRear();
			if (CurPos == BoltPos.Forward && LastPos != BoltPos.Forward) AtFore();
			LastPos = CurPos;
		}

		private void AtRear()
		{
			m_goingBack = false;
			m_fromRear = true;
			if (Weapon == null) return;
			Weapon.PlayAudioEvent(FirearmAudioEventType.BoltSlideBack);
			FVRFireArmChamber c = Weapon.Chamber;
			if (c != null && c.IsFull) c.EjectRound(c.transform.position, Weapon.transform.right * 2f, Vector3.zero, false);
			FVRFireArmMagazine mag = Weapon.Magazine;
			if (!m_locked && (Weapon.IsBoltCatchButtonHeld || (mag != null && !mag.HasARound() && mag.DoesFollowerStopBolt)))
			{
				m_locked = true;
				Weapon.PlayAudioEvent(FirearmAudioEventType.CatchOnSmack);
			}
		}

		private void AtFore()
		{
			if (Weapon == null) return;
			Weapon.PlayAudioEvent(FirearmAudioEventType.BoltSlideForward);
			if (m_fromRear && Weapon.Chamber != null) Weapon.Chamber.FeedFrom(Weapon.Magazine);
			m_fromRear = false;
		}

		public enum BoltPos { Forward, ForwardToMid, Locked, LockedToRear, Rear }
	}
}
