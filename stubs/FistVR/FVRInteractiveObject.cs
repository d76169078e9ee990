// Stand-in for FistVR.FVRInteractiveObject (the host game cannot be had here): what a hand can hover, grab, press or poke; m_hand is the holding hand (not copied by Instantiate), and the hooks are empty virtuals for subclasses.
using UnityEngine;

namespace FistVR
{
	public class FVRInteractiveObject : MonoBehaviour
	{
		public Collider[] m_colliders;
		public InterfaceControlType_X ControlType;
		[System.NonSerialized] public FVRViveHand m_hand;
		public GameObject UXGeo_Held;
		public GameObject UXGeo_Hover;
		public HandlingSound_X HandlingGrabSound;
		public HandlingSound_X HandlingReleaseSound;
		public Transform PoseOverride;
		public Transform PoseOverride_Touch;
		public Transform QBPoseOverride;
		public Vector3 m_handPos;
		public bool EndInteractionIfDistant;
		public bool IsSimpleInteract;
		public bool UseFilteredHandPosition;
		public bool UseFilteredHandRotation;
		public bool UseFilteredHandTransform;
		public bool UseGrabPointChild;
		public bool UseGripRotInterp;
		public bool UseSecondStepRotationFiltering;
		public bool m_hasTriggeredUpSinceBegin;
		public float EndInteractionDistance = 0.25f;
		public float PositionInterpSpeed = 1f;
		public float RotationInterpSpeed = 1f;
		internal int m_hoverCount;

		public Transform Transform { get { return transform; } }
		public bool IsHeld { get { return m_hand != null; } }
		public bool IsHovered { get { return m_hoverCount > 0; } }

		// The point of the segment a-b nearest to p.
		public Vector3 GetClosestValidPoint(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 <= 0f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
		}

		public virtual bool IsInteractable() { return true; }
		public virtual void Awake() { }
		public virtual void Start() { }
		public virtual void FVRUpdate() { }
		public virtual void FVRFixedUpdate() { }
		public virtual void OnHoverStart() { }
		public virtual void OnHoverEnd() { }
		public virtual void Poke(FVRViveHand hand) { }
		public virtual void SimpleInteraction(FVRViveHand hand) { }
		public virtual void UpdateInteraction(FVRViveHand hand) { }

		public virtual void BeginInteraction(FVRViveHand hand)
		{
			// A hand taking it from the other hand makes that one let go.
			if (m_hand != null && m_hand != hand && m_hand.CurrentInteractable == this) m_hand.CurrentInteractable = null;
			m_hand = hand;
			m_handPos = hand.transform.position;
			m_hasTriggeredUpSinceBegin = false;
		}

		public virtual void EndInteraction(FVRViveHand hand)
		{
			if (hand != null && hand.CurrentInteractable == this) hand.CurrentInteractable = null;
			m_hand = null;
		}

		// Ends the hold when the hand has wandered EndInteractionDistance away.
		public virtual void TestHandDistance()
		{
			if (EndInteractionIfDistant && m_hand != null && Vector3.Distance(m_handPos, transform.position) >= EndInteractionDistance)
				ForceBreakInteraction();
		}

		public void ForceBreakInteraction()
		{
			if (m_hand == null) return;
			FVRViveHand hand = m_hand;
			if (hand.CurrentInteractable == this) hand.CurrentInteractable = null;
			EndInteraction(hand);
		}

		public enum InterfaceControlType_X { None }
	}
}
