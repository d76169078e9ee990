// Issue 9's jobs: the cowboy holster and its entrance trigger, the sword sheath, the bullet holder, the shell caddy and
// the shell holder.
using System.Collections.Generic;
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using Xunit;

public class HolstersTests
{
	/// <summary>
	/// Buck and Slug are two round types made by casting integers, and Red and Green are two round
	/// classes made the same way. The tests rely only on each pair holding different values: type
	/// decides whether rounds match, and class tells stored rounds apart.
	/// </summary>
	const FireArmRoundType Buck = (FireArmRoundType)3;
	const FireArmRoundType Slug = (FireArmRoundType)4;
	const FireArmRoundClass Red = (FireArmRoundClass)1;
	const FireArmRoundClass Green = (FireArmRoundClass)2;
	// The holster hangs with its mouth here; its channel runs 0.2 m straight down. Items point down to go in.
	static readonly Vector3 Mouth = new Vector3(0.8f, 1f, 0.6f);
	/// <summary>
	/// The forward axis points down and the up axis points along world +Z. An item's local +Z is
	/// where MakeGun puts the muzzle, so with this rotation the muzzle points straight down the
	/// channel.
	/// </summary>
	static readonly Quaternion Down = Quaternion.LookRotation(Vector3.down, Vector3.forward);

	/// <summary>
	/// Creates an empty child at the given local position. SetParent with worldPositionStays false
	/// makes the new object take on the parent's frame before the local position is set, so the
	/// position is always relative to the parent.
	/// </summary>
	static Transform Part(Transform parent, string name, Vector3 localPos)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPos;
		return go.transform;
	}

	/// <summary>
	/// Records how many lines Host.Lines held, steps n frames, then slices from that count. This
	/// works only because Host.Lines only grows while stepping, and Host.Reset is what clears it
	/// between tests.
	/// </summary>
	static List<string> Steps(int n = 1)
	{
		int from = Host.Lines.Count;
		Host.Step(n);
		return Host.Lines.GetRange(from, Host.Lines.Count - from);
	}

	// Moves the hand by delta over the given number of frames, returning what the host printed meanwhile.
	static List<string> Move(FVRViveHand hand, Vector3 delta, int frames)
	{
		var lines = new List<string>();
		// The delta is split evenly and the host steps after each share. For example, 0.12 m over
		// 3 frames is 0.04 m per frame. Triggers, hover checks and slide-distance checks therefore
		// see every intermediate position rather than one jump.
		for (int i = 0; i < frames; i++)
		{
			hand.transform.position += delta / frames;
			lines.AddRange(Steps());
		}
		return lines;
	}

	/// <summary>
	/// This is a prefix match. "Sound: Generic" counts every generic sound whatever position
	/// follows it, while "Sound: Generic at " plus a position counts only sounds played at that
	/// spot.
	/// </summary>
	static int Count(List<string> lines, string start) { return lines.FindAll(l => l.StartsWith(start)).Count; }

	// A belt (hung still) carrying a holster: the holster's box at the mouth is its entrance trigger and what a hand hovers.
	static CowboyHolster MakeHolster(CowboyHolster.ContainerType category, CowboyHolster.FlapBehavior flap = CowboyHolster.FlapBehavior.AutoProximity, bool vault = false)
	{
		// The belt is built inactive, so every field of the holster is assigned before its
		// components wake when it is activated at the end. Activating first would run their
		// startup with nulls.
		var belt = new GameObject("Belt");
		belt.SetActive(false);
		belt.transform.position = Mouth;
		// A kinematic body keeps the belt hanging still at the mouth instead of falling under
		// gravity.
		belt.AddComponent<Rigidbody>().isKinematic = true;
		belt.AddComponent<FVRPhysicalObject>();
		Transform t = Part(belt.transform, "Holster", Vector3.zero);
		BoxCollider entrance = t.gameObject.AddComponent<BoxCollider>();
		// The box is centred on the mouth and is 0.06 m tall, so it reaches 0.03 m above and below
		// the mouth. The spawn-lock tests put the hand 0.03 m up for a near press and 0.1 m up for
		// a far press.
		entrance.size = new Vector3(0.2f, 0.06f, 0.2f);
		CowboyHolster h = t.gameObject.AddComponent<CowboyHolster>();
		h.TargetCategory = category;
		h.FlapMode = flap;
		h.EntranceTrigger = entrance;
		h.HolsterMouth = Part(t, "Mouth", Vector3.zero);
		// Both the mouth and the bottom are turned Down, so their forward axes run down the
		// channel. The tests require a locked gun's muzzle to sit within 1e-4 m of SheathedPoint,
		// 0.2 m below the mouth.
		h.HolsterMouth.rotation = Down;
		h.SheathedPoint = Part(t, "Bottom", new Vector3(0f, -0.2f, 0f));
		h.SheathedPoint.rotation = Down;
		h.AnimatedHinge = Part(t, "Hinge", new Vector3(0f, 0.03f, 0f));
		h.ClosedStateGeo = Part(t, "FlapShut", Vector3.zero).gameObject;
		h.OpenStateGeo = Part(t, "FlapOpen", Vector3.zero).gameObject;
		h.SpawnLockIndicatorGeo = Part(t, "SpawnLockLight", Vector3.zero).gameObject;
		// Empty audio events are assigned so the holster has something to play. Some tests set one
		// of these to null so that the remaining sounds can be counted exactly.
		h.AudioSlideIn = new AudioEvent();
		h.AudioHolsterLock = new AudioEvent();
		h.AudioHolsterDraw = new AudioEvent();
		// The vault slot sits halfway down the channel. The vault test checks that its
		// PoseOverride becomes SheathedPoint and that the slot is registered with both the belt
		// and the player body.
		if (vault) h.VaultSlot = Part(t, "Vault", new Vector3(0f, -0.1f, 0f)).gameObject.AddComponent<FVRQuickBeltSlot>();
		belt.SetActive(true);
		return h;
	}

	// A gun pointing down with its grip at the given height over the mouth; its muzzle is 0.1 m ahead of the grip.
	static FVRFireArm MakeGun(float height, Quaternion rot)
	{
		// The gun is built and registered with Items as a template, and a separate instance is
		// what the tests use. The spawn-lock test tells a refilled copy from the original because
		// the copy is named "Revolver(Clone)".
		GameObject go = Host.AsPrefab(new GameObject("Revolver"));
		BoxCollider box = go.AddComponent<BoxCollider>();
		// The box spans local z from -0.01 to 0.11, and the muzzle is 0.1 m forward. Turned Down
		// with its grip 0.25 m over the mouth, the muzzle starts 0.15 m above the mouth.
		box.center = new Vector3(0f, 0f, 0.05f);
		box.size = new Vector3(0.03f, 0.03f, 0.12f);
		FVRFireArm gun = go.AddComponent<FVRFireArm>();
		gun.MuzzlePos = Part(go.transform, "Muzzle", new Vector3(0f, 0f, 0.1f));
		gun.ObjectWrapper = Items.Register("Revolver", go);
		return Object.Instantiate(gun, Mouth + Vector3.up * height, rot);
	}

	static FVRFireArmRound MakeRound(FireArmRoundType type, FireArmRoundClass cls, Vector3 pos, Quaternion rot)
	{
		GameObject go = Host.AsPrefab(new GameObject("Shell " + cls));
		CapsuleCollider cap = go.AddComponent<CapsuleCollider>();
		// A direction of 2 lays the capsule along local Z. Its 0.006 m radius is the distance
		// AssertInSlot and the turned-over test expect between a slot and the round's centre.
		cap.direction = 2;
		cap.radius = 0.006f;
		cap.height = 0.04f;
		FVRFireArmRound round = go.AddComponent<FVRFireArmRound>();
		round.RoundType = type;
		round.RoundClass = cls;
		// MaxPalmedAmount of 5 feeds the palming theory's limit: proxies < 5 - 1.
		round.MaxPalmedAmount = 5;
		round.ObjectWrapper = Items.RegisterRound(type, cls, go, "Shell " + cls);
		return Object.Instantiate(round, pos, rot);
	}

	// The hand holding item brings it down onto the mouth and pushes it in until the holster locks it.
	static List<string> Holster(FVRViveHand hand, CowboyHolster holster, FVRPhysicalObject item)
	{
		Player.Grab(hand, item);
		var lines = new List<string>();
		// Pushes down 2 cm per frame until the holster reports Locked, with a cap of 30 frames
		// (0.6 m). Callers that need a locked item assert the state afterwards rather than relying
		// on this loop.
		for (int i = 0; i < 30 && holster.CurrentState != CowboyHolster.HolsterState.Locked; i++)
			lines.AddRange(Move(hand, Vector3.down * 0.02f, 1));
		return lines;
	}

	static Vector3 MuzzleOf(FVRFireArm gun) { return gun.GetMuzzle().position; }

	[Fact]
	public void CowboyHolster_TakesGunPushedIn_LocksIt_AndDrawsItBackOut()
	{
		// Host.Reset and Player.Create begin every test, so the host's line log, exceptions and
		// hands start empty.
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm);
		FVRFireArm gun = MakeGun(0.25f, Down);
		FVRViveHand hand = Player.Right;
		Player.Grab(hand, gun);

		// If the gun follows the hand rigidly, 0.12 m brings the muzzle from 0.15 m to 0.03 m
		// above the mouth. The check for less than 0.02 m therefore expects the holster, once it
		// takes the gun, to have lined the muzzle up with the mouth.
		List<string> lines = Move(hand, Vector3.down * 0.12f, 3);
		Assert.Equal(CowboyHolster.HolsterState.Sliding, holster.CurrentState);
		Assert.Same(gun, holster.StoredObject);
		Assert.True(gun.RootRigidbody.isKinematic);
		Assert.True((MuzzleOf(gun) - Mouth).magnitude < 0.02f);
		Assert.Contains("Haptics: right hand buzz", lines);

		// The 0.08 m here and the 0.12 m below total 0.20 m past the mouth, the full channel
		// length. So after 0.08 m the gun is still sliding, and it only locks during the second
		// push.
		lines = Move(hand, Vector3.down * 0.08f, 4);
		Assert.Equal(CowboyHolster.HolsterState.Sliding, holster.CurrentState);
		Assert.True(Count(lines, "Sound: Generic") >= 1);
		Assert.True(Count(lines, "Haptics: right hand buzz") >= 1);
		lines = Move(hand, Vector3.down * 0.12f, 6);
		Assert.Equal(CowboyHolster.HolsterState.Locked, holster.CurrentState);
		Assert.Null(hand.CurrentInteractable);
		Assert.False(gun.IsHeld);
		Assert.True((MuzzleOf(gun) - holster.SheathedPoint.position).magnitude < 1e-4f);
		// Ten further frames check that a locked gun stays at the sheathed point instead of
		// drifting or falling.
		Host.Step(10);
		Assert.True((MuzzleOf(gun) - holster.SheathedPoint.position).magnitude < 1e-4f);

		Player.Grab(hand, gun);
		lines = Move(hand, Vector3.up * 0.3f, 10);
		Assert.Equal(CowboyHolster.HolsterState.Free, holster.CurrentState);
		Assert.Null(holster.StoredObject);
		Assert.Same(gun, hand.CurrentInteractable);
		Assert.False(gun.RootRigidbody.isKinematic);
		// Right after a draw the holster is on cooldown. RunSeconds(0.5) is enough for the
		// cooldown to clear, and the "cooling down" case of the acceptance theory relies on that
		// window.
		Assert.True(holster.IsOnCooldown());
		Assert.True(Count(lines, "Sound: Generic") >= 1);
		Host.RunSeconds(0.5f);
		Assert.False(holster.IsOnCooldown());
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void CowboyHolster_LockAndDraw_EachPlayTheirSound()
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm);
		// With the slide sound removed, every generic sound at the holster's position comes from
		// the lock or the draw. That lets each be counted as exactly one.
		holster.AudioSlideIn = null;
		FVRFireArm gun = MakeGun(0.25f, Down);
		List<string> lines = Holster(Player.Right, holster, gun);
		Assert.Equal(1, Count(lines, "Sound: Generic at " + holster.transform.position));
		Player.Grab(Player.Right, gun);
		lines = Move(Player.Right, Vector3.up * 0.3f, 10);
		Assert.Equal(1, Count(lines, "Sound: Generic at " + holster.transform.position));
	}

	[Theory]
	[InlineData(0.14f, CowboyHolster.HolsterState.Locked)]
	[InlineData(0.09f, CowboyHolster.HolsterState.Locked)]
	[InlineData(0.01f, CowboyHolster.HolsterState.Free)]
	public void CowboyHolster_ReleasedPartWay_SeatsOrDropsByDepth(float pushed, CowboyHolster.HolsterState after)
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm);
		FVRFireArm gun = MakeGun(0.25f, Down);
		Player.Grab(Player.Right, gun);
		Move(Player.Right, Vector3.down * 0.12f, 3);
		Move(Player.Right, Vector3.down * pushed, 4);
		Assert.Equal(CowboyHolster.HolsterState.Sliding, holster.CurrentState);

		// Two steps let the holster react to the release. The extra ten steps then show the
		// outcome: a seated gun holds at the sheathed point, and a dropped gun falls more than 1
		// cm.
		Player.Release(Player.Right);
		Host.Step(2);
		Assert.Equal(after, holster.CurrentState);
		float y = gun.transform.position.y;
		Host.Step(10);
		if (after == CowboyHolster.HolsterState.Locked)
			Assert.True((MuzzleOf(gun) - holster.SheathedPoint.position).magnitude < 1e-4f);
		else
			Assert.True(gun.transform.position.y < y - 0.01f);
	}

	[Theory]
	[InlineData("wrong category", false)]
	[InlineData("too big", false)]
	[InlineData("tilted", false)]
	[InlineData("slightly tilted", true)]
	[InlineData("not held", false)]
	[InlineData("cooling down", false)]
	public void CowboyHolster_TakesOnlyAHeldItemOfItsCategoryAndSize_LinedUpWithTheMouth(string what, bool taken)
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(what == "wrong category" ? CowboyHolster.ContainerType.Melee : CowboyHolster.ContainerType.Firearm);
		Quaternion rot = what == "tilted" ? Quaternion.Euler(45f, 0f, 0f) * Down : what == "slightly tilted" ? Quaternion.Euler(30f, 0f, 0f) * Down : Down;
		FVRFireArm gun = MakeGun(0.25f, rot);
		if (what == "too big") gun.Size = FVRPhysicalObject.FVRPhysicalObjectSize.CantCarryBig;
		if (what.StartsWith("cool"))
		{
			// Holsters, draws 0.3 m up over 10 frames, then pushes straight back 0.2 m. All of
			// this happens well within the 0.5 s that the first test needs for the cooldown to
			// clear.
			Holster(Player.Right, holster, gun);
			Player.Grab(Player.Right, gun);
			Move(Player.Right, Vector3.up * 0.3f, 10);
			Move(Player.Right, Vector3.down * 0.2f, 5);
		}
		else if (what == "not held")
		{
			// With gravity off and a 2 m/s downward velocity, the gun passes through the mouth in
			// 5 frames without any hand holding it.
			gun.RootRigidbody.useGravity = false;
			gun.RootRigidbody.velocity = Vector3.down * 2f;
			Host.Step(5);
		}
		else
		{
			Player.Grab(Player.Right, gun);
			// A 0.16 m push is more than enough to reach the mouth (0.15 m for an upright gun) but
			// short of locking, so whether the holster holds the gun shows whether it was taken.
			Move(Player.Right, Vector3.down * 0.16f, 4);
		}
		Assert.Equal(taken, holster.StoredObject == gun);
	}

	[Fact]
	public void CowboyHolster_SlideSoundsAndBuzzes_ComeEveryFewCentimetres()
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm);
		// The lock sound is removed and the slide cooldown is set to zero, so every counted sound
		// is a slide sound and no time limit suppresses one.
		holster.AudioHolsterLock = null;
		holster.SlideAudioCooldown = 0f;
		FVRFireArm gun = MakeGun(0.25f, Down);
		Player.Grab(Player.Right, gun);
		Move(Player.Right, Vector3.down * 0.12f, 3);
		// The 14 frames of 1 cm each stay short of the 0.2 m channel, so the gun never locks. They
		// yield exactly two sounds and two buzzes, so the cadence follows the distance travelled
		// rather than frames, which would give 14.
		List<string> lines = Move(Player.Right, Vector3.down * 0.14f, 14);
		Assert.Equal(CowboyHolster.HolsterState.Sliding, holster.CurrentState);
		Assert.Equal(2, Count(lines, "Sound: Generic"));
		Assert.Equal(2, Count(lines, "Haptics:"));
	}

	[Theory]
	[InlineData(CowboyHolster.FlapBehavior.AutoProximity, false)]
	[InlineData(CowboyHolster.FlapBehavior.StayOpenWhileEmpty, true)]
	[InlineData(CowboyHolster.FlapBehavior.LatchOpen, true)]
	public void CowboyHolster_FlapOpensOnHover_AndClosesAsItsModeSays(CowboyHolster.FlapBehavior mode, bool staysOpen)
	{
		// Only AutoProximity closes the flap when the hand leaves. The other two modes leave an
		// empty holster open.
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm, mode);
		holster.AudioFlapOpen = new AudioEvent();
		holster.AudioFlapClose = new AudioEvent();
		Assert.True(holster.ClosedStateGeo.activeSelf);
		Vector3 away = Player.Right.transform.position;

		// Holding the hand 0.05 m over the mouth for 15 frames gives the hinge time to reach
		// OpenHingeRotation. The flap-open sound plays exactly once across those frames.
		Player.Right.transform.position = Mouth + Vector3.up * 0.05f;
		List<string> lines = Steps(15);
		Assert.True(holster.IsHovered);
		Assert.True(holster.OpenStateGeo.activeSelf);
		Assert.False(holster.ClosedStateGeo.activeSelf);
		Assert.True(Quaternion.Angle(holster.AnimatedHinge.localRotation, Quaternion.Euler(holster.OpenHingeRotation)) < 0.1f);
		Assert.Equal(1, Count(lines, "Sound: Generic"));

		Player.Right.transform.position = away;
		lines = Steps(15);
		Assert.False(holster.IsHovered);
		Assert.Equal(staysOpen, holster.OpenStateGeo.activeSelf);
		Assert.Equal(!staysOpen, holster.ClosedStateGeo.activeSelf);
		// Leaving plays the close sound once in AutoProximity mode. In the other modes the flap
		// stays open and plays no sound.
		Assert.Equal(staysOpen ? 0 : 1, Count(lines, "Sound: Generic"));
	}

	[Theory]
	[InlineData(false, "touchpad up", true)]
	[InlineData(false, "touchpad down", false)]
	[InlineData(false, "far", false)]
	[InlineData(true, "BY", true)]
	[InlineData(true, "touchpad up", false)]
	public void CowboyHolster_PressNearTheMouth_TogglesSpawnLock(bool streamlined, string press, bool toggles)
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm);
		FVRFireArm gun = MakeGun(0.25f, Down);
		FVRViveHand hand = Player.Right;
		Holster(hand, holster, gun);
		hand.IsInStreamlinedMode = streamlined;
		hand.transform.position = Mouth + (press == "far" ? Vector3.up * 0.1f : Vector3.up * 0.03f);
		// One step with the hand at the mouth comes before the press, so the hand is already near
		// when the button input is read on the next step.
		Host.Step();
		if (press == "BY") hand.Input.BYButtonDown = true;
		else hand.Input.TouchpadDown = true;
		hand.Input.TouchpadAxes = press == "touchpad down" ? Vector2.down : Vector2.up;
		Host.Step();
		Assert.Equal(toggles, holster.IsSpawnLocked);
		// The indicator object is expected to follow IsSpawnLocked.
		Assert.Equal(toggles, holster.SpawnLockIndicatorGeo.activeSelf);
	}

	[Fact]
	public void CowboyHolster_WontSpawnLockASpentCase()
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Round);
		FVRFireArmRound spent = MakeRound(Buck, Red, Mouth + Vector3.up * 0.1f, Down);
		spent.IsSpent = true;
		// A spent case is still accepted and locked. Only the spawn-lock press that follows is
		// refused.
		Holster(Player.Right, holster, spent);
		Assert.Equal(CowboyHolster.HolsterState.Locked, holster.CurrentState);
		Player.Right.Input.TouchpadAxes = Vector2.up;
		Player.Right.Input.TouchpadDown = true;
		Host.Step();
		Assert.False(holster.IsSpawnLocked);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void CowboyHolster_WhoseLockedItemVanishes_EmptiesOrRefillsWhenSpawnLocked(bool spawnLocked)
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm);
		FVRFireArm gun = MakeGun(0.25f, Down);
		Holster(Player.Right, holster, gun);
		holster.IsSpawnLocked = spawnLocked;
		// Destroy takes effect at the end of the frame, so two steps are run before checking. A
		// spawn-locked holster stays Locked and has a stored object again, while an unlocked one
		// becomes Free.
		Object.Destroy(gun.gameObject);
		Host.Step(2);
		Assert.Equal(spawnLocked ? CowboyHolster.HolsterState.Locked : CowboyHolster.HolsterState.Free, holster.CurrentState);
		Assert.Equal(spawnLocked, holster.StoredObject != null);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]   // a round was stored and drawn before the gun
	public void CowboyHolster_SpawnLocked_ReplacesADrawnGunWithAFreshCopy(bool roundBefore)
	{
		Host.Reset();
		Player.Create();
		// The round case uses the Any category so that one holster can take a round first and then
		// the gun. The copy check then shows that the refill is a new gun rather than the earlier
		// round.
		CowboyHolster holster = MakeHolster(roundBefore ? CowboyHolster.ContainerType.Any : CowboyHolster.ContainerType.Firearm);
		FVRViveHand hand = Player.Right;
		if (roundBefore)
		{
			FVRFireArmRound round = MakeRound(Buck, Red, Mouth + Vector3.up * 0.1f, Down);
			Holster(hand, holster, round);
			Player.Grab(hand, round);
			Move(hand, Vector3.up * 0.3f, 10);
			Player.Release(hand);
			Host.RunSeconds(0.5f);   // the draw's cooldown
		}
		FVRFireArm gun = MakeGun(0.25f, Down);
		Holster(hand, holster, gun);
		// Presses touchpad up with the hand 0.03 m above the mouth, the same near press that
		// toggles the spawn lock in the theory above.
		hand.transform.position = Mouth + Vector3.up * 0.03f;
		hand.Input.TouchpadAxes = Vector2.up;
		hand.Input.TouchpadDown = true;
		Host.Step();
		Assert.True(holster.IsSpawnLocked);

		Player.Grab(hand, gun);
		Move(hand, Vector3.up * 0.3f, 10);
		Assert.Same(gun, hand.CurrentInteractable);
		// After the draw the original gun stays in the hand, and the holster is Locked again with
		// a different object. That object is named as an instance of the "Revolver" template and
		// its muzzle sits at the sheathed point.
		Assert.Equal(CowboyHolster.HolsterState.Locked, holster.CurrentState);
		FVRPhysicalObject copy = holster.StoredObject;
		Assert.NotNull(copy);
		Assert.NotSame(gun, copy);
		Assert.Equal("Revolver(Clone)", copy.name);
		Assert.True((MuzzleOf((FVRFireArm)copy) - holster.SheathedPoint.position).magnitude < 1e-4f);
	}

	[Theory]
	[InlineData(true, false, Red, 0, true)]
	[InlineData(false, true, Red, 0, false)]
	[InlineData(false, false, Green, 3, true)]
	[InlineData(false, false, Red, 4, false)]
	public void CowboyHolster_PalmsItsRound_IntoAHandHoldingOneOfTheSameType(bool streamlined, bool spawnLocked, FireArmRoundClass storedClass, int proxies, bool removes)
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Round);
		FVRFireArmRound stored = MakeRound(Buck, storedClass, Mouth + Vector3.up * 0.1f, Down);
		FVRViveHand hand = Player.Right;
		Holster(hand, holster, stored);
		Assert.Equal(CowboyHolster.HolsterState.Locked, holster.CurrentState);
		// A round locked in the holster is no longer palmable on its own.
		Assert.False(stored.isPalmable);
		holster.IsSpawnLocked = spawnLocked;

		// The held round is made 0.05 m over the mouth so the press happens near the holster. It
		// is Red, so a palmed Green proxy in the last slot shows the class came from the stored
		// round.
		FVRFireArmRound held = MakeRound(Buck, Red, Mouth + Vector3.up * 0.05f, Quaternion.identity);
		// Gives the held round an existing stack of Red proxies to test the palming limit.
		for (int i = 0; i < proxies; i++) held.AddProxy(Red, null);
		Player.Grab(hand, held);
		hand.IsInStreamlinedMode = streamlined;
		if (streamlined) hand.Input.AXButtonDown = true;
		else
		{
			hand.Input.TouchpadAxes = Vector2.down;
			hand.Input.TouchpadDown = true;
		}
		List<string> lines = Steps();
		bool palms = proxies < held.MaxPalmedAmount - 1;
		Assert.Equal(palms ? proxies + 1 : proxies, held.ProxyRounds.Count);
		if (palms)
		{
			Assert.Equal(storedClass, held.ProxyRounds[held.ProxyRounds.Count - 1].Class);
			Assert.Contains(lines, l => l.StartsWith("Sound: handling grab"));
		}
		Host.Step();
		// The stored round is checked one step later, with Unity's == null, because a destroyed
		// object only reads as null after the frame ends.
		Assert.Equal(palms && removes, stored == null);
		Assert.Equal(palms && removes ? CowboyHolster.HolsterState.Free : CowboyHolster.HolsterState.Locked, holster.CurrentState);
	}

	[Fact]
	public void CowboyHolster_IgnoresAPalmPress_WithARoundOfAnotherType()
	{
		Host.Reset();
		Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Round);
		FVRFireArmRound stored = MakeRound(Buck, Red, Mouth + Vector3.up * 0.1f, Down);
		Holster(Player.Right, holster, stored);
		FVRFireArmRound held = MakeRound(Slug, Red, Mouth + Vector3.up * 0.05f, Quaternion.identity);
		Player.Grab(Player.Right, held);
		Player.Right.Input.TouchpadAxes = Vector2.down;
		Player.Right.Input.TouchpadDown = true;
		// A Slug in hand against a stored Buck: after two steps nothing is palmed and the stored
		// round stays in the holster.
		Host.Step(2);
		Assert.Empty(held.ProxyRounds);
		Assert.Same(stored, holster.StoredObject);
	}

	[Fact]
	public void CowboyHolster_VaultSlotJoinsThePlayersSlots_AndWhatItReceivesIsLocked()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		CowboyHolster holster = MakeHolster(CowboyHolster.ContainerType.Firearm, vault: true);
		FVRPhysicalObject belt = holster.GetComponentInParent<FVRPhysicalObject>();
		Assert.Contains(holster.VaultSlot, belt.Slots);
		Assert.Contains(holster.VaultSlot, body.QBSlots_Added);
		Assert.Same(holster.SheathedPoint, holster.VaultSlot.PoseOverride);

		// The gun is made 0.4 m up with identity rotation, so it does not line up with the mouth.
		// It enters through PutInSlot instead, and the holster must still report Locked and place
		// it at the sheathed point.
		FVRFireArm gun = MakeGun(0.4f, Quaternion.identity);
		Player.Grab(Player.Right, gun);
		Host.Step();
		Assert.True(Player.PutInSlot(Player.Right, holster.VaultSlot));
		Host.Step();
		Assert.Equal(CowboyHolster.HolsterState.Locked, holster.CurrentState);
		Assert.Same(gun, holster.StoredObject);
		Assert.Same(gun, holster.VaultSlot.CurObject);
		Host.Step(5);
		Assert.True((MuzzleOf(gun) - holster.SheathedPoint.position).magnitude < 1e-4f);

		Player.Grab(Player.Right, gun);
		// Drawing 0.35 m up frees both the holster and the vault slot, so the two never disagree
		// about what they hold.
		Move(Player.Right, Vector3.up * 0.35f, 10);
		Assert.Equal(CowboyHolster.HolsterState.Free, holster.CurrentState);
		Assert.Null(holster.VaultSlot.CurObject);
		Assert.Same(gun, Player.Right.CurrentInteractable);
	}

	// A sheath worn at the left hip: its mouth faces forward (+Z) and its 0.8 m channel runs back to
	// its end, which faces in; a trigger at the mouth reaches into the throat.
	static Sheath_Weapon MakeSheath(FVRPlayerBody body)
	{
		var go = new GameObject("Sheath");
		go.SetActive(false);
		AudioSource audio = go.AddComponent<AudioSource>();
		audio.playOnAwake = false;
		Sheath_Weapon sheath = go.AddComponent<Sheath_Weapon>();
		// The mouth is at local z +0.4 and the end is at -0.4, which gives an 0.8 m channel. The
		// end is turned to face back so that a seated sword's tip lies along it.
		sheath.SheathMouth = Part(go.transform, "Mouth", new Vector3(0f, 0f, 0.4f));
		sheath.SheathEnd = Part(go.transform, "End", new Vector3(0f, 0f, -0.4f));
		sheath.SheathEnd.localRotation = Quaternion.LookRotation(Vector3.back);
		sheath.HitEndClip = new AudioClip { name = "end-stop" };
		sheath.FullSheathClip = new AudioClip { name = "sheathe" };
		sheath.DrawClip = new AudioClip { name = "draw" };
		Transform mouth = Part(go.transform, "MouthTrigger", new Vector3(0f, 0f, 0.4f));
		SphereCollider zone = mouth.gameObject.AddComponent<SphereCollider>();
		zone.isTrigger = true;
		zone.radius = 0.12f;
		mouth.gameObject.AddComponent<Sheath_Trigger>().Sheath = sheath;
		go.SetActive(true);
		// The quick-belt slot is assigned after activation, using one of the player body's
		// internal slots.
		sheath.SetQuickBeltSlot(body.QBSlots_Internal[2]);
		return sheath;
	}

	// A sword whose grip is its pivot and whose 0.7 m blade points back (-Z), its tip 0.1 m short of the sheath's mouth.
	static FVRMeleeWeapon MakeSword(Sheath_Weapon sheath, string id = "Sabre")
	{
		var go = new GameObject("Sword");
		go.SetActive(false);
		// The grip starts 0.8 m in front of the mouth, and turned to face back, the blade's local
		// +Z runs toward the sheath. The tip at local 0.7 therefore starts 0.1 m short of the
		// mouth.
		go.transform.position = sheath.SheathMouth.position + new Vector3(0f, 0f, 0.8f);
		go.transform.rotation = Quaternion.LookRotation(Vector3.back);
		BoxCollider blade = go.AddComponent<BoxCollider>();
		blade.center = new Vector3(0f, 0f, 0.35f);
		blade.size = new Vector3(0.01f, 0.04f, 0.7f);
		// The renderer sits on a child, so Shown(sword) finds it with GetComponentInChildren,
		// including when it is disabled.
		Part(go.transform, "Blade", new Vector3(0f, 0f, 0.35f)).gameObject.AddComponent<MeshRenderer>();
		FVRMeleeWeapon sword = go.AddComponent<FVRMeleeWeapon>();
		sword.MP.IsMeleeWeapon = true;
		sword.MP.EndPoint = Part(go.transform, "Tip", new Vector3(0f, 0f, 0.7f));
		sword.IDSpawnedFrom = new FVRObject { ItemID = id };
		go.SetActive(true);
		return sword;
	}

	static bool Shown(FVRMeleeWeapon sword) { return sword.GetComponentInChildren<MeshRenderer>(true).enabled; }

	[Fact]
	public void Sheath_TakesASwordPushedIn_HidesIt_AndGivesItBackWhenDrawn()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		Sheath_Weapon sheath = MakeSheath(body);
		FVRMeleeWeapon sword = MakeSword(sheath);
		Player.Grab(Player.Right, sword);

		// This pushes back 0.85 m at 0.05 m per frame. The seated checks trace as follows: the tip
		// lands on the end at z = -0.4, and the grip, 0.7 m up the blade, sits at +0.3 from the
		// sheath's origin.
		List<string> lines = Move(Player.Right, Vector3.back * 0.85f, 17);
		Assert.Contains("Sound: Sheath plays end-stop", lines);
		Assert.Contains("Sound: Sheath plays sheathe", lines);
		Assert.True(lines.IndexOf("Sound: Sheath plays end-stop") < lines.IndexOf("Sound: Sheath plays sheathe"));
		Assert.False(sword.IsHeld);
		Assert.Null(Player.Right.CurrentInteractable);
		Assert.True(sword.RootRigidbody.isKinematic);
		Assert.Same(sheath.SheathEnd, sword.transform.parent);
		Assert.True((sword.MP.EndPoint.position - sheath.SheathEnd.position).magnitude < 1e-4f);
		Assert.Equal(0.3f, sword.transform.position.z - sheath.transform.position.z, 4);
		Assert.True(sword.GetComponent<Collider>().isTrigger);
		Assert.False(Shown(sword));
		Host.Step(10);
		Assert.Same(sheath.SheathEnd, sword.transform.parent);

		// Grabbing the sheath alone makes the hidden sword visible again, before the sword itself
		// is drawn.
		Player.Grab(Player.Left, sheath);
		Assert.True(Shown(sword));
		Player.Grab(Player.Right, sword);
		// One step after the sword is grabbed, the sheath lets go. It plays the draw sound,
		// unparents the sword, makes the sword non-kinematic and makes its collider solid again.
		lines = Steps();
		Assert.Contains("Sound: Sheath plays draw", lines);
		Assert.Null(sword.transform.parent);
		Assert.False(sword.RootRigidbody.isKinematic);
		Assert.False(sword.GetComponent<Collider>().isTrigger);
		Assert.True(Shown(sword));
		Move(Player.Right, Vector3.forward * 1.2f, 20);
		Assert.Same(sword, Player.Right.CurrentInteractable);
		Assert.True(sword.transform.position.z > sheath.SheathMouth.position.z + 0.3f);
		Assert.True(Shown(sword));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(43, false)]
	public void Sheath_PlaysTheDramaticSound_OnlyForAFastInsert(int frames, bool dramatic)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		Sheath_Weapon sheath = MakeSheath(body);
		FVRMeleeWeapon sword = MakeSword(sheath);
		Player.Grab(Player.Right, sword);
		List<string> lines = Move(Player.Right, Vector3.back * 0.85f, frames);
		Assert.Same(sheath.SheathEnd, sword.transform.parent);
		Assert.Equal(1, Count(lines, "Sound: Sheath plays end-stop"));
		Assert.Equal(dramatic, lines.Contains("Sound: Sheath plays sheathe"));
	}

	[Theory]
	[InlineData("Sabre", true)]
	[InlineData("Cutlass", false)]
	public void Sheath_TakesOnlyTheSwordsItLists(string id, bool taken)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		Sheath_Weapon sheath = MakeSheath(body);
		// Once the list names Sabre, a sword with any other item ID is left in the hand rather
		// than seated.
		sheath.AcceptedSwordItemIDs.Add("Sabre");
		FVRMeleeWeapon sword = MakeSword(sheath, id);
		Player.Grab(Player.Right, sword);
		Move(Player.Right, Vector3.back * 0.85f, 17);
		Assert.Equal(taken, sword.transform.parent == sheath.SheathEnd);
		Assert.Equal(!taken, sword.IsHeld);
	}

	// A bullet holder worn at the right hip with slots 2 cm apart along its X and a trigger box around them.
	static Bulletholder MakeBulletholder(FVRPlayerBody body, int slots)
	{
		var go = new GameObject("Bulletholder");
		go.SetActive(false);
		Bulletholder holder = go.AddComponent<Bulletholder>();
		// Slot i sits at x = i × 0.02. For up to three slots that is at most 0.04 m, which stays
		// inside the 0.1 m wide intake box centred on the holder.
		for (int i = 0; i < slots; i++) holder.BulletSlots.Add(Part(go.transform, "Slot" + i, new Vector3(i * 0.02f, 0f, 0f)));
		BoxCollider box = Part(go.transform, "Intake", Vector3.zero).gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(0.1f, 0.06f, 0.06f);
		go.SetActive(true);
		holder.SetQuickBeltSlot(body.QBSlots_Internal[3]);
		return holder;
	}

	static void Bring(FVRViveHand hand, Vector3 to)
	{
		// Moves the hand to an absolute point over 4 frames. Callers reset the hand away from the
		// target between feeds so that each approach starts from outside.
		Move(hand, to - hand.transform.position, 4);
	}

	/// <summary>
	/// Checks that the round stands on its slot. The collider's bottom must be at the slot's
	/// height, its centre must be over the slot in X and Z, and its rotation must match the
	/// holder's.
	/// </summary>
	static void AssertInSlot(Bulletholder holder, FVRFireArmRound round, int slot)
	{
		Transform s = holder.BulletSlots[slot];
		Bounds b = round.GetComponent<Collider>().bounds;
		Assert.Equal(s.position.y, b.min.y, 4);
		Assert.Equal(s.position.x, b.center.x, 4);
		Assert.Equal(s.position.z, b.center.z, 4);
		Assert.True(Quaternion.Angle(holder.transform.rotation, round.transform.rotation) < 0.01f);
	}

	[Fact]
	public void Bulletholder_StandsRoundsInItsLowestFreeSlots_ThenRefusesMore()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		Bulletholder holder = MakeBulletholder(body, 2);
		var zone = new GameObject("LoadingZone");
		zone.transform.position = new Vector3(0.5f, 1f, 0.5f);
		zone.AddComponent<SphereCollider>().radius = 0.05f;
		zone.GetComponent<SphereCollider>().isTrigger = true;
		zone.AddComponent<BulletholderReloadTrigger>().Holder = holder;
		FVRViveHand hand = Player.Right;

		// The funnel places its round inside the holder's own intake, which must not take it a second time.
		FVRFireArmRound first = MakeRound(Buck, Green, new Vector3(0.3f, 1.3f, 0.4f), Down);
		Player.Grab(hand, first);
		// The round is taken from the hand at the loading zone and goes straight into slot 0,
		// without the hand ever reaching the holder.
		Move(hand, zone.transform.position - hand.transform.position, 3);
		Assert.Null(hand.CurrentInteractable);
		Assert.Same(first, holder.GetAt(0));
		AssertInSlot(holder, first, 0);
		Host.RunSeconds(0.5f);
		Assert.Equal(1, holder.NumRounds);
		AssertInSlot(holder, first, 0);

		FVRFireArmRound second = MakeRound(Buck, Red, new Vector3(0.3f, 1.3f, 0.4f), Down);
		Player.Grab(hand, second);
		Bring(hand, holder.transform.position);
		Assert.Null(hand.CurrentInteractable);
		Assert.False(second.IsHeld);
		Assert.Equal(2, holder.NumRounds);
		Assert.Same(second, holder.GetAt(1));
		AssertInSlot(holder, second, 1);
		// A placed round is brought to rest with zero velocity, so it doesn't keep the hand's
		// motion.
		Assert.Equal(Vector3.zero, second.RootRigidbody.velocity);

		FVRFireArmRound third = MakeRound(Buck, Red, new Vector3(0.3f, 1.3f, 0.4f), Down);
		Player.Grab(hand, third);
		Bring(hand, holder.transform.position);
		Assert.Same(third, hand.CurrentInteractable);
		Assert.Equal(2, holder.NumRounds);
		// The third round is refused with this log line and stays in the hand, with the count
		// still 2.
		Assert.Contains("Log: TryPlace failed: round is null or holder is full.", Host.Lines);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void Bulletholder_RefillsTheSlotThatWasEmptied()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		Bulletholder holder = MakeBulletholder(body, 3);
		var rounds = new List<FVRFireArmRound>();
		for (int i = 0; i < 3; i++)
		{
			FVRFireArmRound r = MakeRound(Buck, Red, new Vector3(0.3f, 1.3f, 0.4f), Down);
			rounds.Add(r);
			Player.Grab(Player.Right, r);
			Bring(Player.Right, holder.transform.position);
			// The hand is moved away and stepped once after each feed, so the next round
			// approaches the intake afresh.
			Player.Right.transform.position = new Vector3(0.3f, 1.3f, 0.4f);
			Host.Step();
		}
		Assert.Equal(3, holder.NumRounds);
		Assert.Same(rounds[1], holder.RemoveAt(1));
		// Removing slot 1 returns its round once. The emptied slot then returns null, which is why
		// the next round lands in slot 1, the lowest free slot.
		Assert.Null(holder.RemoveAt(1));
		FVRFireArmRound next = MakeRound(Buck, Green, new Vector3(0.3f, 1.3f, 0.4f), Down);
		Player.Grab(Player.Right, next);
		Bring(Player.Right, holder.transform.position);
		Assert.Same(next, holder.GetAt(1));
		AssertInSlot(holder, next, 1);
		Assert.Equal(3, holder.NumRounds);

		Player.Grab(Player.Right, rounds[0]);
		Move(Player.Right, Vector3.up * 0.3f, 5);
		Assert.Same(rounds[0], Player.Right.CurrentInteractable);
		// Lifting the slot 0 round 0.3 m takes it out of the holder, leaving that slot empty and
		// two rounds counted.
		Assert.True(rounds[0].transform.position.y > holder.transform.position.y + 0.25f);
		Assert.Null(holder.GetAt(0));
		Assert.Equal(2, holder.NumRounds);
	}

	[Fact]
	public void Bulletholder_TurnedOver_StandsARoundOnItsSlotAlongItsUp()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		Bulletholder holder = MakeBulletholder(body, 2);
		// Rotating 180° about Z points the holder's up axis downward. A round centred 0.006 m (the
		// capsule radius) along local +Y therefore stands on its slot relative to the holder
		// rather than the world.
		holder.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
		FVRFireArmRound round = MakeRound(Buck, Red, new Vector3(0.3f, 1.3f, 0.4f), Down);
		Player.Grab(Player.Right, round);
		Bring(Player.Right, holder.transform.position);
		Assert.Same(round, holder.GetAt(0));
		Vector3 c = holder.transform.InverseTransformPoint(round.GetComponent<Collider>().bounds.center);
		Assert.True((c - new Vector3(0f, 0.006f, 0f)).magnitude < 1e-4f, "centre at " + c);
	}

	[Fact]
	public void BulletholderReloadTrigger_WithoutAHolder_OnlyWarns()
	{
		Host.Reset();
		Player.Create();
		var zone = new GameObject("LoadingZone");
		zone.transform.position = new Vector3(0.5f, 1f, 0.5f);
		zone.AddComponent<SphereCollider>().radius = 0.05f;
		zone.GetComponent<SphereCollider>().isTrigger = true;
		// No Holder is assigned. The trigger logs a warning and leaves the round in the hand.
		zone.AddComponent<BulletholderReloadTrigger>();
		FVRFireArmRound round = MakeRound(Buck, Red, new Vector3(0.3f, 1.3f, 0.4f), Down);
		Player.Grab(Player.Right, round);
		Move(Player.Right, zone.transform.position - Player.Right.transform.position, 3);
		Assert.Same(round, Player.Right.CurrentInteractable);
		Assert.Contains("Warning: BulletholderReloadTrigger: Holder not assigned.", Host.Lines);
	}

	// A shell caddy worn on the chest: an intake trigger on top and a display container beneath it.
	static ShellCaddy MakeCaddy(FVRPlayerBody body, int capacity)
	{
		var go = new GameObject("ShellCaddy");
		go.SetActive(false);
		ShellCaddy caddy = go.AddComponent<ShellCaddy>();
		caddy.MaxCapacity = capacity;
		// The display container is 0.02 m below the caddy's origin, and the intake is 0.03 m above
		// it. Feed aims at the intake's centre.
		caddy.DisplayContainer = Part(go.transform, "Display", new Vector3(0f, -0.02f, 0f));
		Transform intake = Part(go.transform, "Intake", new Vector3(0f, 0.03f, 0f));
		BoxCollider box = intake.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(0.06f, 0.03f, 0.06f);
		intake.gameObject.AddComponent<ShellCaddy_Reception>().caddy = caddy;
		go.SetActive(true);
		caddy.SetQuickBeltSlot(body.QBSlots_Internal[1]);
		return caddy;
	}

	static bool Feed(ShellCaddy caddy, FVRFireArmRound shell)
	{
		Player.Grab(Player.Right, shell);
		Bring(Player.Right, caddy.transform.position + new Vector3(0f, 0.03f, 0f));
		Host.Step(2);
		// A stored shell is destroyed, so Unity's == null tells whether it was taken. A refused
		// shell is released so the next feed starts with an empty hand.
		bool taken = shell == null;
		if (!taken) Player.Release(Player.Right);
		return taken;
	}

	static List<FVRFireArmRound> Shown(ShellCaddy caddy)
	{
		var shown = new List<FVRFireArmRound>();
		// The stored shells are read back from the children of a child named ShellCaddyDisplay, in
		// child order. Before any shell is stored that child may be absent, and an empty list is
		// returned.
		Transform display = caddy.DisplayContainer.Find("ShellCaddyDisplay");
		if (display == null) return shown;
		for (int i = 0; i < display.childCount; i++) shown.Add(display.GetChild(i).GetComponent<FVRFireArmRound>());
		return shown;
	}

	[Fact]
	public void ShellCaddy_StoresShellsTouchingItsIntake_AndShowsThemStacked()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ShellCaddy caddy = MakeCaddy(body, 4);
		Host.Step();
		Assert.Empty(Shown(caddy));

		Assert.True(Feed(caddy, MakeRound(Buck, Red, new Vector3(0.3f, 1.3f, 0.4f), Down)));
		Assert.Null(Player.Right.CurrentInteractable);
		// A shell with a second collider on it touches the intake twice in one step; it is stored once.
		FVRFireArmRound green = MakeRound(Buck, Green, new Vector3(0.3f, 1.3f, 0.4f), Down);
		green.gameObject.AddComponent<SphereCollider>().radius = 0.006f;
		Assert.True(Feed(caddy, green));
		List<FVRFireArmRound> shown = Shown(caddy);
		Assert.Equal(2, shown.Count);
		Assert.Equal(Red, shown[0].RoundClass);
		Assert.Equal(Green, shown[1].RoundClass);
		// The second shell is shown 0.02 m down the display's local Y. Shown shells are kinematic
		// with colliders off, so the stack neither falls nor catches the intake.
		Assert.Equal(new Vector3(0f, -0.02f, 0f), shown[1].transform.localPosition);
		Assert.True(shown[1].RootRigidbody.isKinematic);
		Assert.False(shown[1].GetComponent<Collider>().enabled);
		// After two feeds there is still only one ShellCaddyDisplay, so later feeds reuse it
		// rather than adding another.
		Assert.Single(caddy.DisplayContainer.GetComponentsInChildren<Transform>(), t => t.name == "ShellCaddyDisplay");
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void ShellCaddy_KeepsToItsFirstType_AndItsCapacity()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ShellCaddy caddy = MakeCaddy(body, 2);
		Assert.True(Feed(caddy, MakeRound(Slug, Red, new Vector3(0.3f, 1.3f, 0.4f), Down)));
		FVRFireArmRound other = MakeRound(Buck, Red, new Vector3(0.3f, 1.3f, 0.4f), Down);
		// The first shell fixes the caddy's type as Slug, so a Buck is refused with a
		// type-mismatch warning.
		Assert.False(Feed(caddy, other));
		Assert.Contains("Warning: Shell type mismatch.", Host.Lines);
		Player.Right.transform.position = new Vector3(0.3f, 1.3f, 0.4f);
		// A shell of the same type but a different class is accepted. The next Slug then finds the
		// caddy at its capacity of 2 and is refused.
		Assert.True(Feed(caddy, MakeRound(Slug, Green, new Vector3(0.3f, 1.3f, 0.4f), Down)));
		Assert.False(Feed(caddy, MakeRound(Slug, Red, new Vector3(0.3f, 1.3f, 0.4f), Down)));
		Assert.Contains("Warning: Invalid shell or caddy is full.", Host.Lines);
		Assert.Equal(2, Shown(caddy).Count);
	}

	// A shell holder (a loop on a belt) with a small trigger, and a spent shell whose fired look the proxy copies.
	static Shellholder MakeShellholder(bool extractable, bool accessible)
	{
		var go = new GameObject("Shellholder");
		go.SetActive(false);
		go.transform.position = new Vector3(0.6f, 1f, 0.5f);
		// The holder's own 0.03 m trigger box is what an incoming shell has to touch.
		go.AddComponent<BoxCollider>().isTrigger = true;
		go.GetComponent<BoxCollider>().size = new Vector3(0.03f, 0.03f, 0.03f);
		Shellholder holder = go.AddComponent<Shellholder>();
		// IsManuallyExtractable and IsAccessible are the two conditions the theory below turns off
		// one at a time to stop a grab handing the round out.
		holder.IsManuallyExtractable = extractable;
		holder.IsAccessible = accessible;
		go.SetActive(true);
		return holder;
	}

	static FVRFireArmRound MakeFiredShell(Vector3 pos)
	{
		FVRFireArmRound shell = MakeRound(Buck, Red, pos, Quaternion.identity);
		// The fired look is a child renderer with a named mesh and material. The holder's proxy is
		// expected to copy exactly these names.
		Transform fired = Part(shell.transform, "Fired", Vector3.zero);
		fired.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "spent hull" };
		shell.FiredRenderer = fired.gameObject.AddComponent<MeshRenderer>();
		shell.FiredRenderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "brass" };
		return shell;
	}

	[Fact]
	public void Shellholder_StoresARoundAsAProxy_AndHandsItBackOnAGrab()
	{
		Host.Reset();
		Player.Create();
		Shellholder holder = MakeShellholder(true, true);
		// The proxy has no mesh until a round is stored.
		Assert.Null(holder.ProxyMesh.mesh);
		FVRFireArmRound shell = MakeFiredShell(new Vector3(0.3f, 1.3f, 0.4f));
		Player.Grab(Player.Right, shell);
		Bring(Player.Right, holder.transform.position);
		Assert.True(holder.IsFull);
		Assert.Same(shell, holder.GetRound());
		Assert.Null(Player.Right.CurrentInteractable);
		// The stored shell is deactivated rather than destroyed, and the proxy renderer shows its
		// fired mesh and material in its place.
		Assert.False(shell.gameObject.activeSelf);
		Assert.True(holder.ProxyRenderer.enabled);
		Assert.Equal("spent hull", holder.ProxyMesh.mesh.name);
		Assert.Equal("brass", holder.ProxyRenderer.sharedMaterial.name);

		Player.Right.transform.position = new Vector3(0.3f, 1.3f, 0.4f);
		Host.Step(5);
		// Five frames with the hand away confirm that the inactive shell still exists.
		Assert.True(shell != null);
		// Grabbing the holder hands back the real shell: it is reactivated, bound to the hand
		// through m_hand, and the holder is emptied with its proxy hidden.
		Player.Grab(Player.Right, holder);
		Assert.Same(shell, Player.Right.CurrentInteractable);
		Assert.True(shell.gameObject.activeSelf);
		Assert.Same(Player.Right, shell.m_hand);
		Assert.False(holder.IsFull);
		Assert.False(holder.ProxyRenderer.enabled);
		Host.Step();
		Assert.Same(shell, Player.Right.CurrentInteractable);
		Assert.False(holder.IsFull);
		Player.Right.transform.position += Vector3.up * 0.3f;
		Host.Step(3);
		// After the hand rises 0.3 m the shell stays within 5 cm of it, so it follows as a
		// normally held item.
		Assert.True((shell.transform.position - Player.Right.transform.position).magnitude < 0.05f);
		// Bringing the shell back stores it again, so one holder can take, give back and retake
		// the same round.
		Bring(Player.Right, holder.transform.position);
		Assert.Same(shell, holder.GetRound());
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void Shellholder_KeepsItsRound_WhenNotExtractableOrNotAccessible(bool extractable, bool accessible)
	{
		Host.Reset();
		Player.Create();
		Shellholder holder = MakeShellholder(extractable, accessible);
		FVRFireArmRound shell = MakeFiredShell(new Vector3(0.3f, 1.3f, 0.4f));
		Player.Grab(Player.Right, shell);
		Bring(Player.Right, holder.transform.position);
		// Grabbing with the other hand when either condition is off leaves the round stored and
		// inactive, so the hand never receives it.
		Player.Grab(Player.Left, holder);
		Assert.Same(shell, holder.GetRound());
		Assert.False(shell.gameObject.activeSelf);
		Assert.NotSame(shell, Player.Left.CurrentInteractable);
	}

	[Fact]
	public void Shellholder_LeavesASecondRoundAlone_WhileFull()
	{
		Host.Reset();
		Player.Create();
		Shellholder holder = MakeShellholder(true, true);
		FVRFireArmRound first = MakeFiredShell(new Vector3(0.3f, 1.3f, 0.4f));
		Player.Grab(Player.Right, first);
		Bring(Player.Right, holder.transform.position);
		Player.Right.transform.position = new Vector3(0.3f, 1.3f, 0.4f);
		Host.Step();
		FVRFireArmRound second = MakeFiredShell(new Vector3(0.3f, 1.3f, 0.4f));
		Player.Grab(Player.Right, second);
		// While full, the holder ignores the second shell: it stays active in the hand, and the
		// first remains stored.
		Bring(Player.Right, holder.transform.position);
		Assert.Same(first, holder.GetRound());
		Assert.Same(second, Player.Right.CurrentInteractable);
		Assert.True(second.gameObject.activeSelf);
	}
}
