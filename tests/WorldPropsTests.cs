// Issue 12's jobs: the cart with its handles and tripod mount, wheel visuals, the eater volume, the facing prop, flying
// hotdogs, the dancer, the arm poser and the soda can.
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test below opens with Host.Reset, and all but the wheel-mesh test then call Player.Create.
/// The props are built from the static helpers, and time runs only through Host.Step and
/// Host.RunSeconds. The checks read transforms, component state and the lines gathered in
/// Host.Lines.
/// </summary>
public class WorldPropsTests
{
	static void Near(Vector3 want, Vector3 got, float tol = 0.01f)
	{
		// Compares by the distance between the two points rather than per axis, so one tolerance
		// covers all three components. The message shows both vectors when it fails.
		Assert.True((want - got).magnitude <= tol, "expected " + want + ", got " + got);
	}

	static float Yaw(Transform t)
	{
		// Heading about world up, in degrees from -180 to 180. It is 0 when the forward vector
		// points along +z and positive as it swings toward +x, so a right turn reads positive.
		return Mathf.Atan2(t.forward.x, t.forward.z) * Mathf.Rad2Deg;
	}

	static int Count(string prefix)
	{
		// Counts log lines by prefix only, so "Sound: Generic at" matches every generic sound
		// whatever position follows.
		return Host.Lines.FindAll(l => l.StartsWith(prefix)).Count;
	}

	static Transform Child(string name, Transform parent, Vector3 localPos)
	{
		var go = new GameObject(name);
		// Passing false keeps the local values, so localPosition below is measured in the parent's
		// frame whatever the parent's pose.
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPos;
		return go.transform;
	}

	// Moves the hand there in even steps, one frame each.
	static void MoveHand(FVRViveHand hand, Vector3 to, int steps = 10)
	{
		// The start is captured once, so each step is an even fraction of one straight path. When
		// i reaches steps the lerp factor is exactly 1, so the hand ends exactly on the target;
		// with zero steps it does not move.
		Vector3 from = hand.transform.position;
		for (int i = 1; i <= steps; i++)
		{
			hand.transform.position = Vector3.Lerp(from, to, i / (float)steps);
			Host.Step();
		}
	}

	// A trigger sphere on a kinematic body, as the hands have, so that the part touches triggers.
	static void GiveTouchCollider(Component part)
	{
		SphereCollider c = part.gameObject.AddComponent<SphereCollider>();
		c.radius = 0.05f;
		c.isTrigger = true;
		// The kinematic body lets the trigger register contacts without the part being pushed by
		// physics.
		part.gameObject.AddComponent<Rigidbody>().isKinematic = true;
	}

	// A cart 1.5 m in front of the player, facing away; it stands on its wheels (no fall); handles 0 (left) and 1 (right).
	static SimpleCart MakeCart(bool withMount = false)
	{
		// The box is lifted by its 0.5 m centre, so the body sits between 0.25 and 0.75 m above
		// the root.
		var go = new GameObject("Cart");
		go.transform.position = new Vector3(0f, 0f, 1.5f);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 0.5f, 0f);
		box.size = new Vector3(0.6f, 0.5f, 1f);
		// With gravity off the cart holds its height, so the tests see only the motion the cart's
		// own code gives it.
		go.AddComponent<Rigidbody>().useGravity = false;
		if (withMount)
			MakeMount(go.transform);
		SimpleCart cart = go.AddComponent<SimpleCart>();
		cart.RollingAudioEvent = new AudioEvent();
		// The two casters swivel at the front (z 0.4), and the fixed wheels sit at the rear (z
		// -0.4). The rear wheels' height of 0.08 is the radius the rolling test uses for the wheel
		// spin.
		cart.SwivelCasters = new[] { Caster(go.transform, -0.25f), Caster(go.transform, 0.25f) };
		cart.FixedRollingWheels = new[] { Child("RearWheel", go.transform, new Vector3(-0.25f, 0.08f, -0.4f)), Child("RearWheel", go.transform, new Vector3(0.25f, 0.08f, -0.4f)) };
		// Handles are created left (x -0.25) then right. GetComponentsInChildren returns them in
		// hierarchy order, so index 0 is the left handle and 1 the right. They sit 1 m up and 0.6
		// m behind the root.
		foreach (float x in new[] { -0.25f, 0.25f })
		{
			Transform h = Child("Handle", go.transform, new Vector3(x, 1f, -0.6f));
			h.gameObject.AddComponent<SphereCollider>().radius = 0.03f;
			h.gameObject.AddComponent<SimpleCartHandle>();
		}
		return cart;
	}

	static SimpleCart.SwivelCaster Caster(Transform cart, float x)
	{
		Transform pivot = Child("Caster", cart, new Vector3(x, 0.1f, 0.4f));
		// The wheel hangs 0.02 m below its pivot, so it is carried round when the pivot swivels.
		return new SimpleCart.SwivelCaster { SwivelPivot = pivot, RollingWheel = Child("Wheel", pivot, new Vector3(0f, -0.02f, 0f)) };
	}

	// Both hands on the handles, each leading its handle by so much along the cart, frame by frame.
	static void Push(SimpleCart cart, float leftLead, float rightLead, float seconds)
	{
		SimpleCartHandle[] handles = cart.GetComponentsInChildren<SimpleCartHandle>();
		// Frames are seconds over the step, rounded up. With a 0.02 s step, one second is 50
		// frames. The 1e-3 is subtracted so that float error such as 50.00001 does not round up to
		// 51.
		for (int i = 0; i < Mathf.CeilToInt(seconds / Host.DeltaTime - 1e-3f); i++)
		{
			// The lead is re-applied each frame from where the handle now is. As the cart rolls
			// the hands stay ahead by the same amount, as if walking with it, instead of stopping
			// at a fixed point.
			Player.Left.transform.position = handles[0].transform.position + cart.transform.forward * leftLead;
			Player.Right.transform.position = handles[1].transform.position + cart.transform.forward * rightLead;
			Host.Step();
		}
	}

	static void GrabHandles(SimpleCart cart)
	{
		SimpleCartHandle[] handles = cart.GetComponentsInChildren<SimpleCartHandle>();
		// Both grabs are asserted, so a failed grab fails the test here rather than as a puzzling
		// drive result later.
		Assert.True(Player.Grab(Player.Left, handles[0]));
		Assert.True(Player.Grab(Player.Right, handles[1]));
	}

	[Fact]
	public void PushingTheHandles_RollsAndSteersTheCart_TurningItsWheels_WithRollingSound()
	{
		Host.Reset();
		Player.Create();
		SimpleCart cart = MakeCart();
		GrabHandles(cart);

		Push(cart, 0.1f, 0.1f, 1f);
		// A lead x PushResponsiveness 10, the lead as the hands were seen a frame ago (0.1 m less 0.02 s of rolling): 0.83 m/s.
		float rolled = cart.transform.position.z - 1.5f;
		Assert.InRange(rolled, 0.78f, 0.83f);
		// Equal leads must not drift the cart sideways or turn it.
		Assert.Equal(0f, cart.transform.position.x, 3);
		Assert.Equal(0f, Yaw(cart.transform), 2);
		// The rear wheels turned by the distance over their 0.08 m radius' circumference.
		Quaternion spun = Quaternion.Euler(rolled / (2f * Mathf.PI * 0.08f) * 360f, 0f, 0f);
		Assert.InRange(Quaternion.Angle(spun, cart.FixedRollingWheels[0].localRotation), 0f, 0.5f);
		// The range allows for the rolling sound to fire a few times over the second.
		Assert.InRange(Count("Sound: Generic at"), 2, 4);

		// The left hand leading by 0.1 m more steers right at 0.1 x 60 x 3.5 = 21 degrees a second.
		Push(cart, 0.15f, 0.05f, 1f);
		// The lower bound allows for the turn building up from a standstill during the first
		// frames.
		Assert.InRange(Yaw(cart.transform), 17f, 21f);
		// The front casters swing toward where they roll, outward of the turn.
		Assert.InRange(Yaw(cart.SwivelCasters[0].SwivelPivot) - Yaw(cart.transform), 3f, 15f);
	}

	[Theory]
	[InlineData(0.6f, true)]
	[InlineData(0.7f, false)]
	public void HandleLetsGoOfAHandPast65cm(float away, bool held)
	{
		Host.Reset();
		Player.Create();
		SimpleCartHandle handle = MakeCart().GetComponentsInChildren<SimpleCartHandle>()[1];
		Player.Grab(Player.Right, handle);
		// The hand is moved straight up from the handle, so the distance is exactly away. 0.6 m
		// lies inside 65 cm and 0.7 m outside.
		Player.Right.transform.position = handle.transform.position + Vector3.up * away;
		Host.Step();
		Assert.Equal(held, handle.IsHeld);
		// Letting go must also clear the hand's side, not only the handle's flag.
		Assert.Equal(held, Player.Right.CurrentInteractable == handle);
	}

	[Theory]
	[InlineData(40f, false)]
	[InlineData(50f, true)]
	public void CartBodyIsGrabbableOnlyTippedPast45Degrees_AndThenGoesWhereTheHandTakesIt(float tilt, bool grabbable)
	{
		Host.Reset();
		Player.Create();
		SimpleCart cart = MakeCart();
		// A roll about the cart's forward axis. 40 and 50 degrees sit either side of the 45-degree
		// limit.
		cart.transform.rotation = Quaternion.Euler(0f, 0f, tilt);
		Assert.Equal(grabbable, Player.Grab(Player.Right, cart));
		if (!grabbable)
			return;
		Host.RunSeconds(0.2f);
		// Held, it is not righted or driven: it keeps the pose it was grabbed in.
		Assert.Equal(tilt, Vector3.Angle(Vector3.up, cart.transform.up), 1);
	}

	[Theory]
	[InlineData(0f, false)]
	[InlineData(12f, true)]
	public void Wheelbarrow_RestingOnItsLegsBrakes_LiftedItRolls(float lift, bool rolls)
	{
		Host.Reset();
		Player.Create();
		SimpleCart cart = MakeCart();
		cart.IsWheelbarrow = true;
		// Pitches the cart about its side axis by lift degrees. 0 leaves it resting level, while
		// 12 lifts one end as a wheelbarrow is lifted to roll.
		cart.transform.rotation = Quaternion.Euler(lift, 0f, 0f);
		GrabHandles(cart);
		Push(cart, 0.1f, 0.1f, 0.5f);
		// At about 0.8 m/s for 0.5 s a rolling cart covers roughly 0.4 m, so 0.3 m separates
		// rolling from braking.
		Assert.Equal(rolls, cart.transform.position.z - 1.5f > 0.3f);
		// The drag is the brake: 20 while resting on its legs, 0 once lifted.
		Assert.Equal(rolls ? 0f : 20f, cart.RootRigidbody.drag);
	}

	[Fact]
	public void LooseCart_StopsSlidingSideways_AndRightsItself()
	{
		Host.Reset();
		Player.Create();
		SimpleCart cart = MakeCart();
		// A purely sideways speed on an unheld cart, with nothing driving it.
		cart.RootRigidbody.velocity = new Vector3(2f, 0f, 0f);
		Host.RunSeconds(0.2f);
		// 40% of the sideways speed goes each step.
		Assert.InRange(cart.RootRigidbody.velocity.x, 0f, 0.02f);

		cart.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
		Host.RunSeconds(0.3f);
		// Torqued back toward upright; at the host's 0.02 s step its strong gain leaves it rocking a few degrees about it.
		float worst = 0f;
		// The sample is taken before each step, so the worst angle over the next second of 50
		// frames is recorded, starting from the pose after the 0.3 s already run.
		for (int i = 0; i < 50; i++, Host.Step())
			worst = Mathf.Max(worst, Vector3.Angle(Vector3.up, cart.transform.up));
		Assert.InRange(worst, 0f, 15f);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void WheelMesh_TakesItsWheelColliderPose_WithItsOffset(bool localPose)
	{
		Host.Reset();
		var car = new GameObject("Car");
		car.transform.position = new Vector3(1f, 0f, 2f);
		// The car is turned 30 degrees so that world and local poses differ, which lets both
		// useLocalPose settings be checked against the world result.
		car.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
		Transform wheel = Child("WheelCollider", car.transform, new Vector3(0.8f, 0.3f, 1.2f));
		WheelCollider collider = wheel.gameObject.AddComponent<WheelCollider>();
		// The mesh is a sibling of the collider at the car's origin, so it only matches if the
		// sync moves it.
		Transform mesh = Child("WheelMesh", car.transform, Vector3.zero);
		WheelVisualSync sync = mesh.gameObject.AddComponent<WheelVisualSync>();
		sync.wheelCollider = collider;
		sync.visualRotationOffset = new Vector3(0f, 0f, 90f);
		sync.useLocalPose = localPose;
		// The first pass checks the pose after the first step. The second checks that the mesh
		// follows after the car moved a metre and the wheel was steered and rolled.
		for (int i = 0; i < 2; i++)
		{
			Host.Step();
			Near(wheel.position, mesh.position, 1e-4f);
			// The offset is applied after the wheel's rotation, that is, about the wheel's own
			// axes.
			Assert.InRange(Quaternion.Angle(wheel.rotation * Quaternion.Euler(0f, 0f, 90f), mesh.rotation), 0f, 0.1f);
			// The car drives on and the wheel steers and rolls.
			car.transform.position += car.transform.forward;
			wheel.localRotation = Quaternion.Euler(40f, 15f, 0f);
		}
	}

	// The tripod mount 1 m up near the cart's front, its gimbals (yaw, then pitch) and the release lever beside it.
	static CartTripodMount MakeMount(Transform cart)
	{
		// A 10 cm box at the mount is what the gun has to touch. The test expects it to be
		// disabled while a gun is mounted.
		Transform root = Child("TripodMount", cart, new Vector3(0f, 1f, 0.2f));
		BoxCollider col = root.gameObject.AddComponent<BoxCollider>();
		col.size = new Vector3(0.1f, 0.1f, 0.1f);
		Transform yaw = Child("GimbalY", root, new Vector3(0f, 0.05f, 0f));
		// Pitch is a child of yaw, so pitching happens in the yawed frame, and the lock target
		// under it follows both.
		Transform pitch = Child("GimbalX", yaw, Vector3.zero);
		CartTripodMount mount = root.gameObject.AddComponent<CartTripodMount>();
		mount.MountCollider = col;
		mount.GimbalT_YAxis = yaw;
		mount.GimbalT_XAxis = pitch;
		mount.PivotLockTarget = Child("PivotLock", pitch, Vector3.zero);
		mount.AudEvent_Mount = new AudioEvent();
		mount.AudEvent_Unmount = new AudioEvent();
		// The lever is 12 cm to the side, outside the mount's box, so grabbing it does not touch
		// the mount.
		Transform lever = Child("ReleaseLever", root, new Vector3(0.12f, -0.05f, 0f));
		lever.gameObject.AddComponent<SphereCollider>().radius = 0.02f;
		lever.gameObject.AddComponent<CartMountDetachHandle>();
		return mount;
	}

	static FVRFireArm MakeGun(Vector3 at)
	{
		var go = new GameObject("Gun");
		go.transform.position = at;
		// A thin box roughly the shape of a pistol, longest along z.
		go.AddComponent<BoxCollider>().size = new Vector3(0.04f, 0.1f, 0.3f);
		return go.AddComponent<FVRFireArm>();
	}

	[Fact]
	public void GunPushedIntoTheMount_LocksThere_AimsWithTheHand_AndTheLeverLetsItGo()
	{
		Host.Reset();
		Player.Create();
		CartTripodMount mount = MakeCart(true).TripodMount;
		FVRFireArm gun = MakeGun(Player.Right.transform.position);
		Player.Grab(Player.Right, gun);
		// The gun is carried from the hand's start to the mount's centre over 10 frames, so it
		// touches the mount box while held.
		MoveHand(Player.Right, mount.transform.position);
		Assert.True(mount.HasMountedObject);
		Assert.True(gun.IsPivotLocked);
		// Mounting takes it out of the hand.
		Assert.False(gun.IsHeld);
		Assert.False(mount.MountCollider.enabled);
		Assert.Equal(1, Count("Sound: GenericClose"));
		Vector3 locked = gun.transform.position;
		Host.RunSeconds(0.5f);
		// Half a second later it has not moved, so it is locked rather than resting on something.
		Near(locked, gun.transform.position, 1e-4f);

		// Taken in hand, moving the hand 10 cm right and up yaws it 12 degrees left and pitches it 12 degrees.
		Player.Grab(Player.Right, gun);
		Host.Step();
		// Two steps, then one more step below, so the aim can settle on the final hand position.
		MoveHand(Player.Right, Player.Right.transform.position + new Vector3(0.1f, 0.1f, 0f), 2);
		Host.Step();
		Near(Quaternion.Euler(12f, -12f, 0f) * Vector3.forward, gun.transform.forward, 1e-3f);

		CartMountDetachHandle lever = mount.GetComponentInChildren<CartMountDetachHandle>();
		// The grab is accepted, yet the hand holds nothing afterwards: the lever acts on the grab
		// and does not stay in hand.
		Assert.True(Player.Grab(Player.Left, lever));
		Assert.Null(Player.Left.CurrentInteractable);
		Assert.False(mount.HasMountedObject);
		Assert.False(gun.IsPivotLocked);
		Assert.Equal(2, Count("Sound: GenericClose"));
		Player.Release(Player.Right);
		float y = gun.transform.position.y;
		Host.RunSeconds(0.3f);
		// Once unmounted and let go it falls freely. A free fall covers about 0.44 m in 0.3 s,
		// more than the 0.3 m asked.
		Assert.True(gun.transform.position.y < y - 0.3f);
	}

	[Fact]
	public void EmptyMountHasNoLever_LooseGunDoesNotMount_NorDoesOneWithinASecondOfRelease_ADestroyedOneFreesIt()
	{
		Host.Reset();
		Player.Create();
		CartTripodMount mount = MakeCart(true).TripodMount;
		// With no gun mounted the lever refuses the grab.
		Assert.False(Player.Grab(Player.Left, mount.GetComponentInChildren<CartMountDetachHandle>()));
		// Placed 30 cm above the mount and never held, the gun passes the mount without locking.
		FVRFireArm gun = MakeGun(mount.transform.position + Vector3.up * 0.3f);
		Host.RunSeconds(0.5f);
		Assert.False(mount.HasMountedObject);

		Player.Grab(Player.Right, gun);
		MoveHand(Player.Right, mount.transform.position);
		Assert.True(mount.HasMountedObject);
		// Taking the mounted gun back in hand before pulling the lever, so the release leaves it
		// held by the right hand.
		Player.Grab(Player.Right, gun);
		Player.Grab(Player.Left, mount.GetComponentInChildren<CartMountDetachHandle>());
		Host.RunSeconds(0.5f);
		Assert.False(mount.HasMountedObject);
		// Time since the lever freed it: 0.5 s, then 5 frames back, 0.2 s and 5 frames in make 0.9
		// s on the first return, still under a second, so it must not mount. The second return is
		// at 1.3 s, so it must.
		for (int i = 0; i < 2; i++)
		{
			MoveHand(Player.Right, mount.transform.position + Vector3.back * 0.4f, 5);
			Host.RunSeconds(0.2f);
			MoveHand(Player.Right, mount.transform.position, 5);
			Assert.Equal(i == 1, mount.HasMountedObject);
		}
		// A gun destroyed where it sits frees the mount for the next one.
		Object.Destroy(gun.gameObject);
		// The hand backs off first, so the new gun is made away from the mount and is carried in.
		MoveHand(Player.Right, mount.transform.position + Vector3.back * 0.4f, 5);
		Player.Grab(Player.Right, MakeGun(Player.Right.transform.position));
		MoveHand(Player.Right, mount.transform.position, 5);
		Assert.True(mount.HasMountedObject);
	}

	static DestroyThenScale MakeEater(Vector3 at, out Transform belly)
	{
		var go = new GameObject("Eater");
		go.transform.position = at;
		BoxCollider zone = go.AddComponent<BoxCollider>();
		// The zone is a trigger, so items pass into it rather than bouncing off it.
		zone.isTrigger = true;
		zone.size = new Vector3(0.5f, 0.5f, 0.5f);
		DestroyThenScale eater = go.AddComponent<DestroyThenScale>();
		eater.destroyAudioEvent = new AudioEvent();
		// Growth is held 0.5 s, then undone over 1 s.
		eater.shrinkDelay = 0.5f;
		eater.shrinkBackDuration = 1f;
		// The target is not a child of the eater, so its scale is measured on its own.
		belly = new GameObject("Belly").transform;
		eater.target = belly.gameObject;
		return eater;
	}

	static FVRPhysicalObject MakeItem(string name, Vector3 at)
	{
		var go = new GameObject(name);
		go.transform.position = at;
		go.AddComponent<SphereCollider>().radius = 0.04f;
		return go.AddComponent<FVRPhysicalObject>();
	}

	[Fact]
	public void HeldItemPushedIntoTheEater_IsLetGoAndEaten_TheTargetGrowsThenShrinksBack()
	{
		Host.Reset();
		Player.Create();
		Transform belly;
		MakeEater(new Vector3(0f, 1.2f, 1.2f), out belly);
		FVRPhysicalObject apple = MakeItem("Apple", Player.Right.transform.position);
		Player.Grab(Player.Right, apple);
		MoveHand(Player.Right, new Vector3(0f, 1.2f, 1.2f), 5);
		// Unity's overloaded == reports a destroyed object as null.
		Assert.True(apple == null);
		Assert.Null(Player.Right.CurrentInteractable);
		Assert.Equal(1, Count("Sound: Generic at"));
		// One item makes the target 1.1 times its size at once.
		Near(Vector3.one * 1.1f, belly.localScale, 1e-5f);
		Host.RunSeconds(0.3f);
		// At 0.3 s it is still within the 0.5 s hold.
		Near(Vector3.one * 1.1f, belly.localScale, 1e-5f);
		Host.RunSeconds(1.3f);
		// By 1.6 s the 0.5 s hold and the 1 s shrink are both over, leaving the original scale.
		Near(Vector3.one, belly.localScale, 1e-5f);
	}

	[Fact]
	public void PlainBodyDroppedIn_IsEatenToo_UniformGrowthStaysWithoutShrinkBack()
	{
		Host.Reset();
		Player.Create();
		Transform belly;
		DestroyThenScale eater = MakeEater(new Vector3(0f, 0.5f, 3f), out belly);
		eater.useUniformScale = true;
		eater.uniformScaleAmount = 0.25f;
		eater.shrinkBack = false;
		// With no audio event, the eater has to fall back on the clip, which the log names as
		// "gulp".
		eater.destroyAudioEvent = null;
		eater.destroyClip = new AudioClip { name = "gulp" };
		var rock = new GameObject("Rock");
		rock.transform.position = new Vector3(0f, 1.5f, 3f);
		rock.AddComponent<SphereCollider>().radius = 0.05f;
		// A plain body with gravity, with no FVR component. It falls about 0.75 m to the top of
		// the zone, which takes roughly 0.4 s.
		rock.AddComponent<Rigidbody>();
		Host.RunSeconds(1f);
		Assert.True(rock == null);
		Assert.Equal(1, Count("Sound: Eater plays gulp"));
		// The eater must not be moved by what falls into it.
		Assert.Equal(new Vector3(0f, 0.5f, 3f), eater.transform.position);
		Host.RunSeconds(3f);
		// With shrinkBack off, the growth of 1 + 0.25 is still there 3 s later.
		Near(Vector3.one * 1.25f, belly.localScale, 1e-5f);
	}

	[Theory]
	[InlineData("harnessed")]
	[InlineData("agent")]
	[InlineData("player")]
	public void Eater_LeavesThePlayerHarnessedItemsAndAgents(string what)
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		Transform belly;
		DestroyThenScale eater = MakeEater(new Vector3(3f, 1f, 3f), out belly);
		Component thing;
		if (what == "player")
		{
			thing = player.Torso;
			// The torso has no collider of its own here, so it is given a touch trigger to make it
			// able to reach the eater at all.
			GiveTouchCollider(thing);
		}
		else
		{
			// Made 6 m from the eater's start, so nothing touches until the eater is moved onto
			// it.
			FVRPhysicalObject item = MakeItem(what, new Vector3(-3f, 1f, 3f));
			if (what == "harnessed") item.m_isHardnessed = true;
			if (what == "agent") item.gameObject.AddComponent<SosigLink>();
			thing = item;
		}
		eater.transform.position = thing.transform.position;
		// Two steps give the trigger time to report the contact.
		Host.Step(2);
		// Both survival and staying active are checked, since hiding would fail the second test
		// even if nothing were destroyed.
		Assert.True(thing != null && thing.gameObject.activeSelf);
		Assert.Equal(Vector3.one, belly.localScale);
	}

	[Theory]
	[InlineData(FacePlayerObject.LookAtAxisMode.YawOnly)]
	[InlineData(FacePlayerObject.LookAtAxisMode.Full3D)]
	public void FacingProp_TurnsAt90DegreesASecond_ToFaceThePlayersHead(FacePlayerObject.LookAtAxisMode mode)
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		var go = new GameObject("Statue");
		// The statue faces +z from 5 m away while the player stands near the origin, so facing the
		// head needs close to a half turn.
		go.transform.position = new Vector3(0f, 0f, 5f);
		go.AddComponent<FacePlayerObject>().AxisMode = mode;
		Host.RunSeconds(1f);
		// 90 degrees after one second is the turn rate.
		Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, go.transform.rotation), 0);
		// Half a turn takes 2 s at 90 degrees a second, and 2.2 s in total leaves margin to
		// settle.
		Host.RunSeconds(1.2f);
		Vector3 toHead = player.Head.position - go.transform.position;
		if (mode == FacePlayerObject.LookAtAxisMode.YawOnly)
			toHead.y = 0f;
		Near(toHead.normalized, go.transform.forward, 1e-3f);
	}

	[Fact]
	public void FacingProp_WithTimedTurns_WaitsThenTurnsUntilAligned_ThenWaitsAgain()
	{
		Host.Reset();
		Player.Create();
		var go = new GameObject("Statue");
		go.transform.position = new Vector3(0f, 0f, 5f);
		FacePlayerObject face = go.AddComponent<FacePlayerObject>();
		face.UseIntervalTurns = true;
		// Fixing both bounds at 1 s makes the random wait exactly 1 s.
		face.MinWaitTime = face.MaxWaitTime = 1f;
		Host.RunSeconds(0.9f);
		// At 0.9 s the wait is not over, so it has not moved at all.
		Assert.Equal(Quaternion.identity, go.transform.rotation);
		Host.RunSeconds(1.1f);
		// At 2.0 s it has turned for one second after the 1 s wait, giving 90 degrees.
		Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, go.transform.rotation), 0);
		Host.RunSeconds(1.1f);
		Quaternion aligned = go.transform.rotation;
		// By 3.1 s a second of turning has finished the half turn, so it faces back toward the
		// player.
		Assert.InRange(Vector3.Angle(Vector3.back, go.transform.forward), 0f, 3f);
		Host.RunSeconds(0.5f);
		// After aligning it waits again, so 0.5 s later, inside the next 1 s wait, the rotation is
		// unchanged.
		Assert.Equal(aligned, go.transform.rotation);
	}

	[Fact]
	public void HeldFacingProp_IsLeftToTheHand()
	{
		Host.Reset();
		Player.Create();
		FVRPhysicalObject bust = MakeItem("Bust", new Vector3(1f, 1f, 1f));
		bust.gameObject.AddComponent<FacePlayerObject>();
		Player.Grab(Player.Right, bust);
		Host.RunSeconds(0.5f);
		// While held, its rotation stays where the hand keeps it and the facing code does not turn
		// it.
		Assert.Equal(Quaternion.identity, bust.transform.rotation);
	}

	static FlyingHotdog MakeHotdog(GameObject go)
	{
		// The wings sit 10 cm either side, so their local rotation shows the flapping.
		Transform left = Child("LeftWing", go.transform, new Vector3(-0.1f, 0f, 0f));
		Transform right = Child("RightWing", go.transform, new Vector3(0.1f, 0f, 0f));
		FlyingHotdog dog = go.AddComponent<FlyingHotdog>();
		dog.leftWing = left;
		dog.rightWing = right;
		return dog;
	}

	static void Slab(string name, float y)
	{
		var go = new GameObject(name);
		go.transform.position = new Vector3(0f, y, 0f);
		// 1 m thick, so its top face is at y + 0.5 and its bottom at y - 0.5.
		go.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
	}

	[Fact]
	public void Spawner_LetsOutAFlock_ThatClimbsToItsHeight_ThenWandersFlappingItsWings()
	{
		Host.Reset();
		Player.Create();
		// The slab's top sits at height 0, which is the ground the flock climbs from.
		Slab("Floor", -0.5f);
		FlyingHotdog prefab = MakeHotdog(Host.AsPrefab(new GameObject("Hotdog")));
		var spawner = new GameObject("HotdogSpawner");
		spawner.transform.position = new Vector3(5f, 1f, 5f);
		// A FlyingHotdog with a prefab set acts as a spawner rather than a flier.
		spawner.AddComponent<FlyingHotdog>().hotdogPrefab = prefab.gameObject;
		Host.RunSeconds(1.1f);
		// The spawner is gone after 1.1 s; Unity's == reports a destroyed object as null.
		Assert.True(spawner == null);
		FlyingHotdog[] flock = Object.FindObjectsOfType<FlyingHotdog>();
		Assert.InRange(flock.Length, 3, 8);
		Vector3[] start = new Vector3[flock.Length];
		for (int i = 0; i < flock.Length; i++)
		{
			start[i] = flock[i].transform.position;
			// Fresh hatchlings stay near the spawner's 1 m height, within 3 m of it.
			Assert.InRange(start[i].y, 0.25f, 3f);
			Assert.InRange((start[i] - spawner.transform.position).magnitude, 0f, 3f);
		}

		// Two seconds' wait, a climb to 20 (the floor plus the middle of 15..25), then the wandering.
		Host.RunSeconds(8f);
		float flap = 0f;
		// 13 frames is 0.26 s, long enough to catch the peak of a flap. The wing's largest angle
		// from rest is the flap amplitude.
		for (int f = 0; f < 13; f++, Host.Step())
			flap = Mathf.Max(flap, Quaternion.Angle(Quaternion.identity, flock[0].leftWing.localRotation));
		Assert.InRange(flap, 40f, 45f);
		for (int i = 0; i < flock.Length; i++)
		{
			Vector3 p = flock[i].transform.position;
			Assert.InRange(p.y, 15f, 25f);
			// Only horizontal travel is checked, since the climb alone covers the vertical.
			Assert.True(new Vector2(p.x - start[i].x, p.z - start[i].z).magnitude > 2f);
		}
	}

	[Theory]
	[InlineData(9f, 8f, float.NaN, 25f)]
	[InlineData(8f, float.NaN, 19f, 18f)]
	[InlineData(1f, float.NaN, float.NaN, 16.7f)]
	public void Hotdog_ClimbsToTheHeightItsRaysFind(float startY, float floorTop, float ceilingBottom, float height)
	{
		// Ground: ground + 20, kept within 15..25; a ceiling: 1 m under it; nothing: the head (1.7) + 15.
		Host.Reset();
		Player.Create();
		// The slab is centred half a metre below floorTop, so its top face is exactly floorTop.
		// The ceiling slab likewise has its bottom at ceilingBottom.
		if (!float.IsNaN(floorTop)) Slab("Floor", floorTop - 0.5f);
		if (!float.IsNaN(ceilingBottom)) Slab("Ceiling", ceilingBottom + 0.5f);
		var go = new GameObject("Hotdog");
		go.transform.position = new Vector3(0f, startY, 0f);
		FlyingHotdog dog = MakeHotdog(go);
		dog.waitTime = 0.5f;
		// With no variance the target height is exact, so the tolerance only covers settling. The
		// waits are cut to 0.5 s so that the climb finishes within 5 s.
		dog.verticalVariance = 0f;
		Host.RunSeconds(5f);
		// Row by row: 8 + 20 = 28, clamped to 25; 19 - 1 = 18; 1.7 + 15 = 16.7.
		Assert.InRange(go.transform.position.y, height - 0.11f, height + 0.11f);
	}

	static ProceduralDancer MakeDancer(float songSeconds, out Transform arm)
	{
		var go = new GameObject("Dancer");
		go.transform.position = new Vector3(0f, 1f, 1f);
		// Components added to an inactive object do not run Awake until it is activated, so the
		// clip and part list are in place before the dancer starts.
		go.SetActive(false);
		BoxCollider zone = go.AddComponent<BoxCollider>();
		zone.isTrigger = true;
		// The 30 cm trigger is the space a hand can enter to stop the dance.
		zone.size = new Vector3(0.3f, 0.3f, 0.3f);
		arm = Child("Arm", go.transform, new Vector3(0.2f, 0.3f, 0f));
		go.AddComponent<AudioSource>();
		ProceduralDancer dancer = go.AddComponent<ProceduralDancer>();
		dancer.DanceClip = new AudioClip { name = "Song", length = songSeconds };
		dancer.Audio_PatFeedback = new AudioEvent();
		// The arm's motion combines 5 cm of bob, 30 degrees of swing and 1 cm of jiggle.
		dancer.Parts.Add(new ProceduralDancer.DancePart
		{
			TargetTransform = arm,
			Mode = ProceduralDancer.MotionMode.Both,
			PositionAmplitude = new Vector3(0f, 0.05f, 0f),
			RotationAmplitude = new Vector3(0f, 0f, 30f),
			JigglePositionAmplitude = new Vector3(0.01f, 0.01f, 0.01f)
		});
		go.SetActive(true);
		return dancer;
	}

	[Fact]
	public void PattingTheDancer_StartsMusicAndDance_AHandEnteringStopsIt_AndTheLimbsEaseBack()
	{
		Host.Reset();
		Player.Create();
		Transform arm;
		ProceduralDancer dancer = MakeDancer(60f, out arm);
		Vector3 rest = arm.localPosition;
		Quaternion restRot = arm.localRotation;
		// Press is the pat. It must start the song and buzz the patting hand.
		Assert.True(Player.Press(Player.Right, dancer));
		Assert.True(dancer.IsDancing);
		Assert.Contains("Sound: Dancer plays Song", Host.Lines);
		Assert.Contains("Haptics: right hand buzz", Host.Lines);
		Host.RunSeconds(0.3f);
		// After 0.3 s the arm must be well off rest: more than 3 cm of its 5 cm bob and more than
		// 20 of its 30 degrees.
		Assert.True((arm.localPosition - rest).magnitude > 0.03f);
		Assert.True(Quaternion.Angle(restRot, arm.localRotation) > 20f);

		Host.RunSeconds(0.3f);
		// A hand entering the trigger while dancing stops it, and the left hand is the one buzzed.
		Player.Left.transform.position = dancer.transform.position;
		Host.Step();
		Assert.False(dancer.IsDancing);
		Assert.Contains("Sound: Dancer stops Song", Host.Lines);
		Assert.Contains("Haptics: left hand buzz", Host.Lines);
		// Each toggle plays the pat feedback once: once to start, once to stop.
		Assert.Equal(2, Count("Sound: Generic at"));
		Host.RunSeconds(0.5f);
		// Exact equality, so the limbs must be back at rest by 0.5 s, not just close to it.
		Assert.Equal(rest, arm.localPosition);
		Assert.Equal(restRot, arm.localRotation);
	}

	[Fact]
	public void APatWithTheHandInTheTrigger_TogglesOnlyOnce()
	{
		Host.Reset();
		Player.Create();
		Transform arm;
		ProceduralDancer dancer = MakeDancer(60f, out arm);
		// The hand is already inside the trigger when it pats, so the press and the trigger entry
		// together must count as one toggle.
		Player.Right.transform.position = dancer.transform.position;
		Player.Press(Player.Right, dancer);
		Host.Step();
		Assert.True(dancer.IsDancing);
		Assert.Equal(1, Count("Sound: Dancer plays Song"));
	}

	[Theory]
	[InlineData(false, false)]
	[InlineData(true, true)]
	public void DanceEndsWithTheSong_UnlessItLoops(bool loop, bool stillDancing)
	{
		Host.Reset();
		Player.Create();
		Transform arm;
		// A 1 s song, checked at 1.2 s, just after it ends.
		ProceduralDancer dancer = MakeDancer(1f, out arm);
		dancer.LoopSong = loop;
		Player.Press(Player.Right, dancer);
		Host.RunSeconds(1.2f);
		Assert.Equal(stillDancing, dancer.IsDancing);
	}

	// A doll's shoulder 1.3 m up, its arm 0.3 m long pointing forward; the arm poser sits on the arm.
	static ArmPoser MakeArm(out Transform shoulder)
	{
		var doll = new GameObject("Doll");
		doll.transform.position = new Vector3(0f, 1f, 1f);
		// The shoulder sits at world (0.2, 1.3, 1), and its forward is the arm's direction, since
		// the arm lies along its local +z.
		shoulder = Child("Shoulder", doll.transform, new Vector3(0.2f, 0.3f, 0f));
		GameObject arm = Child("Arm", shoulder, new Vector3(0f, 0f, 0.3f)).gameObject;
		// Inactive during setup, so the poser starts with its pivot and audio already set.
		arm.SetActive(false);
		arm.AddComponent<SphereCollider>().radius = 0.05f;
		ArmPoser poser = arm.AddComponent<ArmPoser>();
		poser.PivotTransform = shoulder;
		poser.LimitHitAudio = new AudioEvent();
		arm.SetActive(true);
		return poser;
	}

	[Fact]
	public void GrabbedArm_PointsAtTheHand_AndStaysPutWhenLetGo()
	{
		Host.Reset();
		Player.Create();
		Transform shoulder;
		ArmPoser poser = MakeArm(out shoulder);
		Player.Grab(Player.Right, poser);
		MoveHand(Player.Right, shoulder.position + new Vector3(0.2f, 0.2f, 0.1f), 3);
		// The hand ends at this offset from the shoulder, so the arm's direction from the shoulder
		// must equal it.
		Vector3 pointed = new Vector3(0.2f, 0.2f, 0.1f).normalized;
		Near(pointed, (poser.transform.position - shoulder.position).normalized, 1e-4f);
		Player.Release(Player.Right);
		Host.RunSeconds(1f);
		// After letting go, the shoulder keeps the aimed direction for the full second.
		Near(pointed, shoulder.forward, 1e-4f);
	}

	[Fact]
	public void PulledPastItsCone_ArmStopsAtTheEdge_WithALimitSoundEachTimeItGetsThere()
	{
		Host.Reset();
		Player.Create();
		Transform shoulder;
		ArmPoser poser = MakeArm(out shoulder);
		poser.UseConeLimits = true;
		Player.Grab(Player.Right, poser);
		MoveHand(Player.Right, shoulder.position + Vector3.up * 0.3f, 3);
		// Straight up is 90 degrees from rest forward. The cone stops the arm at 75 degrees, that
		// is, 15 degrees short of straight up.
		Assert.Equal(75f, Vector3.Angle(Vector3.forward, shoulder.forward), 1);
		Assert.Equal(0f, Vector3.Angle(Vector3.up, shoulder.forward) - 15f, 1);
		// This target is still outside the cone, so the arm stays pressed at the edge, and the
		// limit sound does not play again.
		MoveHand(Player.Right, shoulder.position + new Vector3(0.1f, 0.3f, 0f), 3);
		Assert.Equal(1, Count("Sound: Generic at"));
		// This direction is about 18 degrees off forward, inside the cone, so the arm leaves the
		// edge. Going back up then reaches the edge a second time.
		MoveHand(Player.Right, shoulder.position + new Vector3(0f, 0.1f, 0.3f), 3);
		MoveHand(Player.Right, shoulder.position + Vector3.up * 0.3f, 3);
		Assert.Equal(2, Count("Sound: Generic at"));
	}

	[Theory]
	[InlineData(false, 0f)]
	[InlineData(true, 15f)]
	public void UnlockedArm_DroopsWithGravity_AsFarAsItsCone(bool cone, float fromStraightDown)
	{
		Host.Reset();
		Player.Create();
		Transform shoulder;
		ArmPoser poser = MakeArm(out shoulder);
		poser.IsKinematicLocked = false;
		poser.UseConeLimits = cone;
		Player.Grab(Player.Right, poser);
		// The hand ends 45 degrees above forward, which is 135 degrees from straight down.
		MoveHand(Player.Right, shoulder.position + new Vector3(0f, 0.2f, 0.2f), 3);
		Player.Release(Player.Right);
		// 135 degrees from straight down at 180 degrees a second.
		Host.RunSeconds(0.5f);
		// Half a second at 180 degrees a second is 90 degrees, leaving about 45 degrees to go.
		Assert.InRange(Vector3.Angle(Vector3.down, shoulder.forward), 40f, 50f);
		Host.RunSeconds(0.5f);
		// Without a cone it hangs straight down. With the 75-degree cone, straight down is 90
		// degrees from forward, so it stops 15 degrees short.
		Assert.Equal(fromStraightDown, Vector3.Angle(Vector3.down, shoulder.forward), 0);
	}

	static SodaCanDrinkable MakeCan(out SodaCanTab tab)
	{
		var go = new GameObject("Soda");
		// Made in the right hand so that the grab that follows needs no hand movement.
		go.transform.position = Player.Right.transform.position;
		go.AddComponent<BoxCollider>().size = new Vector3(0.066f, 0.12f, 0.066f);
		SodaCanDrinkable can = go.AddComponent<SodaCanDrinkable>();
		// The drips sit at the top of the can, where the spill is logged from.
		can.DripParticles = Child("Drips", go.transform, new Vector3(0f, 0.06f, 0f)).gameObject.AddComponent<ParticleSystem>();
		Transform t = Child("Tab", go.transform, new Vector3(0f, 0.06f, 0.01f));
		t.gameObject.AddComponent<SphereCollider>().radius = 0.01f;
		tab = t.gameObject.AddComponent<SodaCanTab>();
		tab.CanBody = go.transform;
		tab.Can = can;
		tab.AudioOpen = new AudioEvent();
		tab.ToggleOnOpen = Child("OpenTop", go.transform, new Vector3(0f, 0.06f, 0f)).gameObject;
		// The opened top starts hidden and is shown on opening.
		tab.ToggleOnOpen.SetActive(false);
		return can;
	}

	// The left hand takes the tab and pulls it up by so much.
	static void PullTab(SodaCanTab tab, float pull)
	{
		Player.Grab(Player.Left, tab);
		// Four steps bring the hand to exactly pull metres above where it started.
		MoveHand(Player.Left, Player.Left.transform.position + Vector3.up * pull, 4);
	}

	/// <summary>
	/// The spot the tests hold the can at to drink; it is not the position the hands start at.
	/// </summary>
	static readonly Vector3 AtTheMouth = new Vector3(0f, 1.5f, 0.05f);

	[Fact]
	public void PulledTabOpensTheCan_TippedAtTheMouthItHealsFromItsBudget_AndGivesItsPowerUpOnce()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		player.Health = 50f;
		SodaCanTab tab;
		SodaCanDrinkable can = MakeCan(out tab);
		can.GrantPowerupOnDrink = true;
		Player.Grab(Player.Right, can);
		PullTab(tab, 0.04f);
		Assert.Equal(1, Count("Sound: GenericClose"));
		Assert.True(tab.ToggleOnOpen.activeSelf);
		// The 40 mm pull stops the tab at 45 degrees.
		Assert.Equal(45f, Quaternion.Angle(Quaternion.identity, tab.transform.localRotation), 1);
		Player.Release(Player.Left);
		Host.RunSeconds(0.6f);
		Assert.Equal(Quaternion.identity, tab.transform.localRotation);
		// Opening while upright does not heal.
		Assert.Equal(50f, player.Health);

		Player.Right.transform.position = AtTheMouth;
		// Rolled 180 degrees, the can is upside down, fully tipped.
		Player.Right.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
		Host.RunSeconds(1f);
		// The 0.05 budget is 5% of 100 health.
		Assert.Equal(55f, player.Health, 3);
		// A full second at the mouth must grant the power up only once.
		Assert.Equal(1, Count("Player: power Regen"));
	}

	[Theory]
	[InlineData(0.02f, false, 25.7f)]
	[InlineData(0.04f, true, 45f)]
	public void TabOpensOnlyPulled35mm_AndThenTakesNoMoreGrabs(float pull, bool opens, float tabAngle)
	{
		Host.Reset();
		Player.Create();
		SodaCanTab tab;
		Player.Grab(Player.Right, MakeCan(out tab));
		PullTab(tab, pull);
		Assert.Equal(opens, tab.ToggleOnOpen.activeSelf);
		// 20 mm leaves the tab at about 25.7 degrees, short of opening, while 40 mm reaches the
		// 45-degree stop.
		Assert.Equal(tabAngle, Quaternion.Angle(Quaternion.identity, tab.transform.localRotation), 0);
		// An opened tab takes no more grabs, while an unopened one can be pulled again.
		Assert.Equal(!opens, tab.IsInteractable());
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void CanTippedAwayFromTheMouth_HealsNothing_AnOpenOneSpillsItsBudget(bool opened)
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		player.Health = 50f;
		SodaCanTab tab;
		Player.Grab(Player.Right, MakeCan(out tab));
		if (opened)
		{
			PullTab(tab, 0.04f);
			Player.Release(Player.Left);
		}
		// Tipped where the right hand already is, away from the mouth, for a full second.
		Player.Right.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
		Host.RunSeconds(1f);
		// Only an opened can spills, and the log records 3 drips.
		Assert.Equal(opened, Host.Lines.Contains("Effect: Drips emits 3"));
		Player.Right.transform.position = AtTheMouth;
		Host.RunSeconds(1f);
		// The later second at the mouth finds an opened can already spilled and a closed can still
		// shut, so health stays 50 either way.
		Assert.Equal(50f, player.Health);
	}
}
