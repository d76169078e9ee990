// The player as a loaded scene has it, and what a run does with the hands.
//   FVRPlayerBody body = StandIn.Player.Create();     // rig at the origin: head 1.7 m up (camera tagged MainCamera), torso,
//                                                     // hands 0.45 m in front at 1.2 m (each a 0.05 m trigger sphere on a kinematic body), quickbelt slots (body.QBSlots_Internal:
//                                                     // 0 head/mouth, 1 chest, 2 left hip, 3 right hip, 4 backpack on the
//                                                     // shoulders, Type BackPack, with a HoverGeo); fills GM.Current*
//   FVRViveHand hand = StandIn.Player.Right;          // or Player.Left; move it with hand.transform.position = ...
//   StandIn.Player.Grab(hand, obj);                   // hand moves to obj; BeginInteraction (false if !IsInteractable())
//   StandIn.Player.Release(hand);                     // EndInteraction: a physical object flies on with the hand's velocity
//   StandIn.Player.PutInSlot(hand, slot);             // hand moves to the slot and lets go into it (EndInteractionIntoInventorySlot)
//   StandIn.Player.Press(hand, obj);                  // a press on a simple-interact object: SimpleInteraction
//   hand.Input.TriggerFloat = 1f; hand.Input.TriggerPressed = true;   // held inputs stay as set
//   hand.Input.BYButtonDown = true;                   // edges (…Down, TouchpadTouchUp) last one Step, then clear; setting
//                                                     // …Pressed (or clearing TouchpadTouched) makes that Step's edge too
//   StandIn.Player.Swipe(hand, from, to);             // touch the touchpad at from, slide to to, lift: three Steps
// Each Step the hand fills Input.Pos/Rot/Forward/VelLinearWorld/VelAngularLocal from its transform; an empty hand hovers
// (OnHoverStart, then Poke; OnHoverEnd when it leaves) the interactive object whose collider is within 0.05 m; the hand
// calls UpdateInteraction (then TestHandDistance) on what it holds. A held physical object follows the hand (turned, and
// moved by its velocity, each fixed step) at the pose it was grabbed in, or with its PoseOverride on the hand.
// obj.SetQuickBeltSlot(slot) puts a physical object in a slot (kinematic, parented), null takes it out.
// An FVRPhysicalObject adds its Rigidbody in Awake when it has none: add a Rigidbody before it, or use obj.RootRigidbody.
using FistVR;
using UnityEngine;

namespace StandIn
{
	public static class Player
	{
		public static FVRViveHand Left { get { return Hand(false); } }
		public static FVRViveHand Right { get { return Hand(true); } }

		public static FVRPlayerBody Create()
		{
			var root = new GameObject("Player");
			FVRPlayerBody body = root.AddComponent<FVRPlayerBody>();
			body.Head = Part("Head", root.transform, new Vector3(0f, 1.7f, 0f));
			body.Head.gameObject.tag = "MainCamera";
			body.Head.gameObject.AddComponent<Camera>();
			body.PlayerEntities.Add(body.Head.gameObject.AddComponent<AIEntity>());
			body.Torso = Part("Torso", root.transform, new Vector3(0f, 1.3f, 0f));
			body.LeftHand = Part("LeftHand", root.transform, new Vector3(-0.25f, 1.2f, 0.45f));
			body.RightHand = Part("RightHand", root.transform, new Vector3(0.25f, 1.2f, 0.45f));
			FVRViveHand left = body.LeftHand.gameObject.AddComponent<FVRViveHand>();
			FVRViveHand right = body.RightHand.gameObject.AddComponent<FVRViveHand>();
			foreach (FVRViveHand h in new[] { left, right })
			{
				// The hand's touch: a small trigger sphere on a kinematic body, so the hand enters triggers.
				SphereCollider touch = h.gameObject.AddComponent<SphereCollider>();
				touch.radius = 0.05f;
				touch.isTrigger = true;
				h.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			}
			right.IsThisTheRightHand = true;
			right.Vibration.Side = "right";
			left.OtherHand = right;
			right.OtherHand = left;
			body.QBSlots_Internal.Add(Slot("QB Head", body.Head, new Vector3(0f, -0.1f, 0.1f)));
			body.QBSlots_Internal.Add(Slot("QB Chest", body.Torso, new Vector3(0f, 0.05f, 0.15f)));
			body.QBSlots_Internal.Add(Slot("QB Left Hip", body.Torso, new Vector3(-0.2f, -0.35f, 0.1f)));
			body.QBSlots_Internal.Add(Slot("QB Right Hip", body.Torso, new Vector3(0.2f, -0.35f, 0.1f)));
			FVRQuickBeltSlot back = Slot("QB Backpack", body.Torso, new Vector3(0f, 0.1f, -0.2f));
			back.Type = FVRQuickBeltSlot.QuickbeltSlotType.BackPack;
			back.HoverGeo = Part("HoverGeo", back.transform, Vector3.zero).gameObject;
			body.QBSlots_Internal.Add(back);
			FVRMovementManager_X movement = root.AddComponent<FVRMovementManager_X>();
			movement.Hands = new[] { left, right };
			movement.Head = body.Head;
			GM.CurrentPlayerBody = body;
			GM.CurrentMovementManager = movement;
			GM.CurrentSceneSettings = root.AddComponent<FVRSceneSettings_X>();
			GM.CurrentAIManager = root.AddComponent<AIManager_X>();
			return body;
		}

		// Moves the hand onto obj and grabs it; a hand already holding something lets that go first.
		public static bool Grab(FVRViveHand hand, FVRInteractiveObject obj)
		{
			if (hand.CurrentInteractable != null) Release(hand);
			if (!obj.IsInteractable()) return false;
			hand.transform.position = obj.transform.position;
			hand.SyncPose(0f);
			hand.CurrentInteractable = obj;
			obj.BeginInteraction(hand);
			return true;
		}

		public static void Release(FVRViveHand hand)
		{
			FVRInteractiveObject obj = hand.CurrentInteractable;
			if (obj == null) return;
			hand.CurrentInteractable = null;
			obj.EndInteraction(hand);
		}

		// False when the hand holds no physical object or the slot is taken.
		public static bool PutInSlot(FVRViveHand hand, FVRQuickBeltSlot slot)
		{
			FVRPhysicalObject obj = hand.CurrentInteractable as FVRPhysicalObject;
			if (obj == null || slot.CurObject != null) return false;
			hand.transform.position = slot.transform.position;
			hand.SyncPose(0f);
			hand.CurrentInteractable = null;
			obj.EndInteractionIntoInventorySlot(hand, slot);
			return true;
		}

		public static bool Press(FVRViveHand hand, FVRInteractiveObject obj)
		{
			if (!obj.IsInteractable()) return false;
			obj.SimpleInteraction(hand);
			return true;
		}

		public static void Swipe(FVRViveHand hand, Vector2 from, Vector2 to)
		{
			hand.Input.TouchpadTouched = true;
			hand.Input.TouchpadAxes = from;
			Host.Step();
			hand.Input.TouchpadAxes = to;
			Host.Step();
			hand.Input.TouchpadTouched = false;
			hand.Input.TouchpadTouchUp = true;
			hand.Input.TouchpadAxes = Vector2.zero;
			Host.Step();
		}

		static FVRViveHand Hand(bool right)
		{
			FVRPlayerBody body = GM.CurrentPlayerBody;
			if (body == null) return null;
			return (right ? body.RightHand : body.LeftHand).GetComponent<FVRViveHand>();
		}

		static Transform Part(string name, Transform parent, Vector3 localPos)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = localPos;
			return go.transform;
		}

		static FVRQuickBeltSlot Slot(string name, Transform parent, Vector3 localPos)
		{
			FVRQuickBeltSlot slot = Part(name, parent, localPos).gameObject.AddComponent<FVRQuickBeltSlot>();
			slot.IsPlayer = true;
			return slot;
		}
	}
}
