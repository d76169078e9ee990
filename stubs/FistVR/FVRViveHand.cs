// Stand-in for FistVR.FVRViveHand (the host game cannot be had here): a player hand. Each frame it fills Input's pose and velocities from its transform,
// hovers (and pokes, on touching) what its small sphere touches and hovers the nearest quickbelt slot, calls UpdateInteraction on what it holds and moves a held physical object with it.
using UnityEngine;

namespace FistVR
{
	public class FVRViveHand : MonoBehaviour
	{
		public FVRInteractiveObject CurrentInteractable;
		public FVRQuickBeltSlot CurrentHoveredQuickbeltSlotDirty;
		public FVRViveHand OtherHand;
		public GameObject Display_Controller;
		public GameObject Display_Controller_Cosmos;
		public GameObject Display_Controller_HPR2;
		public GameObject Display_Controller_Index;
		public GameObject Display_Controller_Quest2;
		public GameObject Display_Controller_Quest3;
		public GameObject Display_Controller_RiftS;
		public GameObject Display_Controller_Touch;
		public GameObject Display_Controller_Vive;
		public GameObject Display_Controller_WMR;
		public HandBuzzer_X Buzzer = new HandBuzzer_X();
		public HandInput Input = new HandInput();
		public HandSource_X HandSource;
		public HandVibration_X Vibration = new HandVibration_X();
		public Transform PalmTransform;
		public Transform PoseOverride;
		public bool IsInStreamlinedMode;
		public bool IsThisTheRightHand;

		// How near the hand must be to hover an object's collider, or a quickbelt slot.
		public const float HoverRadius = 0.05f;
		public const float SlotHoverRadius = 0.15f;
		// What the hand hovers now (not while it holds something).
		public FVRInteractiveObject HoveredInteractable;
		private Vector3 m_lastPos;
		private Quaternion m_lastRot = Quaternion.identity;
		private bool m_wasTrigger, m_wasAX, m_wasBY, m_wasTouchpad, m_wasTouched;

		private void Awake()
		{
			if (PalmTransform == null) PalmTransform = transform;
			if (PoseOverride == null) PoseOverride = transform;
			SyncPose(0f);
		}

		public string Side { get { return IsThisTheRightHand ? "right" : "left"; } }

		public void Buzz(BuzzProfile_X profile) { StandIn.Host.Print("Haptics: " + Side + " hand buzz"); }

		// Hands the hand another object (or nothing): what it held before, if it held it, is let go.
		public void ForceSetInteractable(FVRInteractiveObject obj)
		{
			FVRInteractiveObject old = CurrentInteractable;
			CurrentInteractable = obj;
			if (old != null && old != obj && old.m_hand == this) old.EndInteraction(this);
		}

		// Takes obj into this hand from wherever it is (other hand, slot, world), held at its grab pose.
		public void RetrieveObject(FVRPhysicalObject obj)
		{
			if (obj.m_hand != null && obj.m_hand != this) obj.m_hand.CurrentInteractable = null;
			obj.transform.position = transform.position;
			ForceSetInteractable(obj);
			obj.BeginInteraction(this);
		}

		public void UpdateControllerDefinition() { }

		// Input's pose and velocities from the transform; dt 0 keeps the velocities at zero.
		internal void SyncPose(float dt)
		{
			Vector3 pos = transform.position;
			Quaternion rot = transform.rotation;
			if (dt > 0f)
			{
				Input.VelLinearWorld = (pos - m_lastPos) / dt;
				Quaternion d = Quaternion.Inverse(m_lastRot) * rot;
				if (d.w < 0f) d = new Quaternion(-d.x, -d.y, -d.z, -d.w);
				Vector3 v = new Vector3(d.x, d.y, d.z);
				float s = v.magnitude;
				Input.VelAngularLocal = s < 1e-6f ? Vector3.zero : v * (2f * Mathf.Atan2(s, d.w) / (s * dt));
			}
			else
			{
				Input.VelLinearWorld = Vector3.zero;
				Input.VelAngularLocal = Vector3.zero;
			}
			Input.Pos = pos;
			Input.FilteredPos = pos;
			Input.Rot = rot;
			Input.Forward = rot * Vector3.forward;
			m_lastPos = pos;
			m_lastRot = rot;
		}

		private void FixedUpdate()
		{
			FVRPhysicalObject held = CurrentInteractable as FVRPhysicalObject;
			if (held != null && held.m_hand == this && held.QuickbeltSlot == null) held.FollowHand(this);
		}

		private void Update()
		{
			SyncPose(Time.deltaTime);
			// A press or release set since the last frame is also that frame's edge.
			Input.TriggerDown |= Input.TriggerPressed && !m_wasTrigger;
			Input.AXButtonDown |= Input.AXButtonPressed && !m_wasAX;
			Input.BYButtonDown |= Input.BYButtonPressed && !m_wasBY;
			Input.TouchpadDown |= Input.TouchpadPressed && !m_wasTouchpad;
			Input.TouchpadTouchUp |= !Input.TouchpadTouched && m_wasTouched;
			UpdateHover();
			FVRInteractiveObject obj = CurrentInteractable;
			if (obj == null) return;
			obj.m_handPos = transform.position;
			if (Input.TriggerFloat < 0.15f) obj.m_hasTriggeredUpSinceBegin = true;
			obj.UpdateInteraction(this);
			if (CurrentInteractable == obj) obj.TestHandDistance();
		}

		// The one-frame edges last for the frame they were set (or made) in.
		private void LateUpdate()
		{
			m_wasTrigger = Input.TriggerPressed;
			m_wasAX = Input.AXButtonPressed;
			m_wasBY = Input.BYButtonPressed;
			m_wasTouchpad = Input.TouchpadPressed;
			m_wasTouched = Input.TouchpadTouched;
			Input.TriggerDown = false;
			Input.AXButtonDown = false;
			Input.BYButtonDown = false;
			Input.TouchpadDown = false;
			Input.TouchpadTouchUp = false;
		}

		private void UpdateHover()
		{
			FVRInteractiveObject hovered = null;
			if (CurrentInteractable == null)
			{
				foreach (Collider c in Physics.OverlapSphere(transform.position, HoverRadius, ~0, QueryTriggerInteraction.Collide))
				{
					FVRInteractiveObject o = c.GetComponentInParent<FVRInteractiveObject>();
					if (o != null && o.IsInteractable()) { hovered = o; break; }
				}
			}
			if (hovered != HoveredInteractable)
			{
				FVRInteractiveObject old = HoveredInteractable;
				HoveredInteractable = hovered;
				if (old != null) { old.m_hoverCount--; old.OnHoverEnd(); }
				if (hovered != null) { hovered.m_hoverCount++; hovered.OnHoverStart(); hovered.Poke(this); }
			}
			FVRQuickBeltSlot best = null;
			float bestDist = SlotHoverRadius;
			foreach (FVRQuickBeltSlot slot in FindObjectsOfType<FVRQuickBeltSlot>())
			{
				float d = Vector3.Distance(slot.transform.position, transform.position);
				if (d <= bestDist) { best = slot; bestDist = d; }
			}
			CurrentHoveredQuickbeltSlotDirty = best;
		}
	}
}
