// Stand-in for FistVR.ClosedBoltHandle (the host game cannot be had here): a closed-bolt gun's charging handle. Held,
// it slides after the hand from Point_Forward to Point_Rear (else 0.1 m behind its start, on its parent's Z) and takes
// its Weapon's bolt back as far; let go, it rides home at Speed_Forward m/s. At the rear the gun throws out its
// chambered round; home again, it chambers its magazine's top round.
using UnityEngine;

namespace FistVR
{
	public class ClosedBoltHandle : FVRInteractiveObject
	{
		public ClosedBoltWeapon Weapon;
		public Transform Point_Forward;
		public Transform Point_Rear;
		public float Speed_Forward = 2f;
		public float SpringStiffness;
		private Vector3 m_restPos;
		private float m_pull;
		private bool m_atRear;
		private ClosedBolt_X m_bolt;
		private Vector3 m_boltRestPos;

		public override void Awake()
		{
			base.Awake();
			m_restPos = transform.localPosition;
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			Vector3 fore = Point_Forward != null ? Point_Forward.localPosition : m_restPos;
			Vector3 rear = Point_Rear != null ? Point_Rear.localPosition : fore - new Vector3(0f, 0f, 0.1f);
			float length = Vector3.Distance(fore, rear);
			if (IsHeld)
			{
				Vector3 hand = transform.parent != null ? transform.parent.InverseTransformPoint(m_hand.Input.Pos) : m_hand.Input.Pos;
				m_pull = Mathf.Clamp01(Vector3.Dot(hand - fore, rear - fore) / (length * length));
			}
			else
				m_pull = Mathf.MoveTowards(m_pull, 0f, Speed_Forward * Time.deltaTime / length);
			transform.localPosition = Vector3.Lerp(fore, rear, m_pull);
			if (Weapon == null || Weapon.Bolt == null) return;
			if (m_bolt != Weapon.Bolt)
			{
				m_bolt = Weapon.Bolt;
				m_boltRestPos = m_bolt.transform.localPosition;
			}
			m_bolt.transform.localPosition = m_boltRestPos + (rear - fore) * m_pull;
			FVRFireArmChamber chamber = Weapon.FChambers.Count > 0 ? Weapon.FChambers[0] : null;
			if (m_pull > 0.999f && !m_atRear)
			{
				m_atRear = true;
				Weapon.PlayAudioEvent(FirearmAudioEventType.BoltSlideBack);
				if (chamber != null && chamber.IsFull) chamber.EjectRound(chamber.transform.position, Weapon.transform.right * 2f, Vector3.zero, false);
			}
			else if (m_pull < 0.001f && m_atRear)
			{
				m_atRear = false;
				Weapon.PlayAudioEvent(FirearmAudioEventType.BoltSlideForward);
				if (chamber != null) chamber.FeedFrom(Weapon.Magazine);
			}
		}
	}
}
