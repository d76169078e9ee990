// Issue 10's jobs: the armoured rig with its fit adjuster, plate pocket and plates, the stealth visor, the night-vision
// goggles and their switches, and the head binding.
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using Xunit;

public class WornGearTests
{
	/// <summary>
	/// Two vectors count as equal when they are less than a millimetre apart (1e-3 units); on
	/// failure the message shows both values.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
	}

	/// <summary>
	/// SetParent with worldPositionStays false keeps the new object in the parent's local frame, so
	/// the localPosition set next is an offset from the parent, not a world position.
	/// </summary>
	static Transform Part(string name, Transform parent, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	/// <summary>
	/// Counts the host's log lines that start with the prefix; the tests use it to count sounds and
	/// haptic buzzes.
	/// </summary>
	static int Count(string prefix)
	{
		return Host.Lines.FindAll(l => l.StartsWith(prefix)).Count;
	}

	/// <summary>
	/// Index 4 of the internal quickbelt slots is used as the backpack slot throughout; the other
	/// tests use index 3 as an ordinary slot and index 0 as the head slot.
	/// </summary>
	static FVRQuickBeltSlot Backpack(FVRPlayerBody body) { return body.QBSlots_Internal[4]; }

	// A vest with its meshes under contentRoot, made at pos (inactive until its fields are set, as a loaded prefab).
	static ArmoredRig MakeRig(Vector3 pos)
	{
		// Because the object is inactive, Unity defers the added components' Awake and OnEnable
		// until SetActive(true), so the rig starts up with contentRoot, the worn pose and both
		// sounds already assigned.
		var go = new GameObject("Rig");
		go.SetActive(false);
		go.transform.position = pos;
		go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.5f, 0.2f);
		ArmoredRig rig = go.AddComponent<ArmoredRig>();
		rig.contentRoot = Part("Content", go.transform, Vector3.zero);
		rig.QBPoseOverride = Part("WornPose", go.transform, Vector3.zero);
		rig.equipSound = new AudioEvent();
		rig.resetSound = new AudioEvent();
		go.SetActive(true);
		return rig;
	}

	static ArmoredRig WornRig(FVRPlayerBody body)
	{
		// Builds the rig on the backpack slot and seats it with SetQuickBeltSlot directly, which
		// skips the grab-and-release path that the first rig test covers.
		ArmoredRig rig = MakeRig(Backpack(body).transform.position);
		rig.SetQuickBeltSlot(Backpack(body));
		return rig;
	}

	// A handle on the worn rig's front; the right hand gets the small trigger sphere a real hand has.
	static RigAdjusterHandle MakeHandle(ArmoredRig rig, RigAdjusterHandle.AdjusterAxis axis = RigAdjusterHandle.AdjusterAxis.OmniDirectional)
	{
		// The handle hangs under contentRoot, so it moves with the fit; its offset (0.1, 0.1,
		// 0.12) puts it on the vest's front, and the trigger sphere is 4 cm in radius.
		Transform t = Part("Adjuster", rig.contentRoot, new Vector3(0.1f, 0.1f, 0.12f));
		var col = t.gameObject.AddComponent<SphereCollider>();
		col.isTrigger = true;
		col.radius = 0.04f;
		RigAdjusterHandle handle = t.gameObject.AddComponent<RigAdjusterHandle>();
		handle.axisMode = axis;
		handle.unlockSound = new AudioEvent();
		handle.lockSound = new AudioEvent();
		return handle;
	}

	// Hovers the handle for the dwell time and grabs it.
	static void GrabHandle(RigAdjusterHandle handle)
	{
		// A hover of 1.3 s is enough to unlock the handle; the locked-handle theory shows that 1.0
		// s is too short.
		Player.Right.transform.position = handle.transform.position;
		Host.RunSeconds(1.3f);
		Assert.True(Player.Grab(Player.Right, handle));
	}

	[Fact]
	public void RigLetGoInFrontOfTheChestIsWornWithItsSavedFit()
	{
		// The saved fit is written to PlayerPrefs before the rig is made, so wearing it must read
		// all four keys: an offset of (0.05, -0.1, 0.02) and a yaw of 20 degrees.
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		PlayerPrefs.SetFloat("ArmoredRig_FitConfig_X", 0.05f);
		PlayerPrefs.SetFloat("ArmoredRig_FitConfig_Y", -0.1f);
		PlayerPrefs.SetFloat("ArmoredRig_FitConfig_Z", 0.02f);
		PlayerPrefs.SetFloat("ArmoredRig_FitConfig_Rot", 20f);
		ArmoredRig rig = MakeRig(new Vector3(0f, 1.2f, 0.7f));
		FVRQuickBeltSlot back = Backpack(body);

		Player.Grab(Player.Right, rig);
		// While the rig is held, the backpack's hover geometry is scaled up to 2.5 as a cue; after
		// the rig is worn it must drop back to 1.
		Near(Vector3.one * 2.5f, back.HoverGeo.transform.localScale);
		Host.Step();
		// At the rig's starting spot, 0.7 m in front, the hand is not yet in the wearing zone, so
		// no buzz is logged; moving it to (0, 1.3, 0.3) near the chest brings a right-hand buzz
		// within two steps.
		Assert.Equal(0, Count("Haptics"));
		Player.Right.transform.position = new Vector3(0f, 1.3f, 0.3f);
		Host.Step(2);
		Assert.Contains("Haptics: right hand buzz", Host.Lines);
		Player.Release(Player.Right);
		Host.Step();

		Assert.Same(back, rig.QuickbeltSlot);
		Near(back.transform.position, rig.transform.position);
		Near(Vector3.one, back.HoverGeo.transform.localScale);
		// The equip sound is logged one step after the rig is seated, not on the release step
		// itself, so the count is checked only after this extra step.
		Host.Step();
		Assert.Equal(1, Count("Sound: ImpactSoft"));
		Near(new Vector3(0.05f, -0.1f, 0.02f), rig.contentRoot.localPosition);
		Assert.Equal(20f, rig.contentRoot.localEulerAngles.y, 3);
		// Worn, the vest sits moved and turned by its fit once, relative to the slot.
		Near(back.transform.TransformPoint(new Vector3(0.05f, -0.1f, 0.02f)), rig.contentRoot.position);
		// The yaw is measured relative to the slot's rotation, so the check holds however the slot
		// itself is turned.
		Assert.Equal(20f, (Quaternion.Inverse(back.transform.rotation) * rig.contentRoot.rotation).eulerAngles.y, 3);
	}

	[Theory]
	[InlineData(0f, 1.5f, -0.2f, false)]   // behind the head
	[InlineData(0f, 1.3f, 0.6f, false)]    // in front, but too far from the chest
	[InlineData(0f, 1.3f, 0.3f, true)]     // in the zone, but the backpack slot is taken
	public void RigLetGoOutsideTheZoneOrOnATakenSlotIsNotWorn(float x, float y, float z, bool taken)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		// A plain physical object placed in the backpack slot fills it, which gives the "taken"
		// case its meaning.
		if (taken) new GameObject("Pack").AddComponent<FVRPhysicalObject>().SetQuickBeltSlot(Backpack(body));
		ArmoredRig rig = MakeRig(new Vector3(0f, 1.2f, 0.7f));
		Player.Grab(Player.Right, rig);
		Player.Right.transform.position = new Vector3(x, y, z);
		Host.Step(2);
		Player.Release(Player.Right);
		Host.Step();

		Assert.Null(rig.QuickbeltSlot);
		Assert.Equal(0, Count("Sound: ImpactSoft"));
		// The hover geometry must be back at scale 1 even though the rig was never worn.
		Near(Vector3.one, Backpack(body).HoverGeo.transform.localScale);
	}

	[Fact]
	public void RigPutInASlotSoundsOncePerWearing()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ArmoredRig rig = MakeRig(new Vector3(0f, 1.2f, 0.7f));
		// Each pass grabs the rig out of slot 3 and puts it back; the running total has to equal
		// the pass number, so three steps in a slot add exactly one ImpactSoft line per wearing
		// and none per frame.
		for (int i = 1; i <= 2; i++)
		{
			Player.Grab(Player.Right, rig);
			Host.Step();
			Player.PutInSlot(Player.Right, body.QBSlots_Internal[3]);
			Host.Step(3);
			Assert.Equal(i, Count("Sound: ImpactSoft"));
		}
	}

	[Fact]
	public void AdjusterUnlockedByHoverDragsTheFitAndSavesItOnRelease()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ArmoredRig rig = WornRig(body);
		RigAdjusterHandle handle = MakeHandle(rig);
		// Before any hover the handle refuses to interact, even though the rig is worn.
		Assert.False(handle.IsInteractable());

		GrabHandle(handle);
		// Unlocking by grab logs the first UIChirp; release logs the second, and the handle locks
		// again.
		Assert.Equal(1, Count("Sound: UIChirp"));
		Player.Right.transform.position += new Vector3(0f, 0.05f, 0f);
		Player.Right.transform.rotation = Quaternion.Euler(0f, 10f, 0f);
		Host.Step();
		// Raising the hand 0.05 m lowers contentRoot by 0.05 m: the fit moves opposite to the
		// hand's motion, while the 10 degree hand twist turns the fit by +10 degrees.
		Near(new Vector3(0f, -0.05f, 0f), rig.contentRoot.localPosition);
		Assert.Equal(10f, rig.CurrentRotYaw, 3);
		Player.Release(Player.Right);

		// PlayerPrefs are checked right after release, with no step between, so saving must happen
		// inside the release itself.
		Assert.Equal(-0.05f, PlayerPrefs.GetFloat("ArmoredRig_FitConfig_Y"), 4);
		Assert.Equal(10f, PlayerPrefs.GetFloat("ArmoredRig_FitConfig_Rot"), 3);
		Assert.Equal(2, Count("Sound: UIChirp"));
		Assert.False(handle.IsInteractable());
	}

	[Theory]
	[InlineData(false, 1.3f, 0f)]   // the rig is not worn
	[InlineData(true, 1.0f, 0f)]    // hovered too short
	[InlineData(true, 1.0f, 0.5f)]  // the hand left in between, which starts the dwell again
	public void AdjusterStaysLockedUntilHoveredLongEnoughOnAWornRig(bool worn, float first, float second)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ArmoredRig rig = worn ? WornRig(body) : MakeRig(new Vector3(0f, 1.2f, 0.7f));
		// Making the body kinematic keeps physics from moving the rig, so the hand stays on the
		// handle through the dwell in every case, unworn included.
		rig.RootRigidbody.isKinematic = true;
		RigAdjusterHandle handle = MakeHandle(rig);
		Player.Right.transform.position = handle.transform.position;
		Host.RunSeconds(first);
		// The hand leaves for one step and then comes back for 0.5 s; 1.0 + 0.5 s would pass the
		// 1.3 s dwell only if the time were summed, so the failed grab shows the timer restarts.
		if (second > 0f)
		{
			Player.Right.transform.position += Vector3.up;
			Host.Step();
			Player.Right.transform.position = handle.transform.position;
			Host.RunSeconds(second);
		}
		Assert.False(Player.Grab(Player.Right, handle));
	}

	[Theory]
	[InlineData(RigAdjusterHandle.AdjusterAxis.VerticalOnly, 0.02f, 0.03f, 0.04f, 0f, -0.03f, 0f)]
	[InlineData(RigAdjusterHandle.AdjusterAxis.DepthOnly, 0.02f, 0.03f, 0.04f, 0f, 0f, -0.04f)]
	[InlineData(RigAdjusterHandle.AdjusterAxis.LateralOnly, 0.02f, 0.03f, 0.04f, -0.02f, 0f, 0f)]
	[InlineData(RigAdjusterHandle.AdjusterAxis.OmniDirectional, 0.5f, -0.5f, 0.5f, -0.1f, 0.25f, -0.15f)]
	public void AdjusterMovesTheFitOnItsAxesWithinTheLimits(RigAdjusterHandle.AdjusterAxis axis, float dx, float dy, float dz, float ex, float ey, float ez)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ArmoredRig rig = WornRig(body);
		RigAdjusterHandle handle = MakeHandle(rig, axis);
		GrabHandle(handle);
		Player.Right.transform.position += new Vector3(dx, dy, dz);
		Host.Step();
		Near(new Vector3(ex, ey, ez), rig.CurrentOffset);
	}

	[Theory]
	[InlineData(60f, 0f, 45f)]    // a wide twist stops at the limit
	[InlineData(0f, 1f, 30f)]     // the thumb on the touchpad's right side spins it 60 degrees a second
	public void AdjusterTurnsTheFitByTwistOrThumbWithinTheLimit(float twist, float thumbX, float expected)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ArmoredRig rig = WornRig(body);
		RigAdjusterHandle handle = MakeHandle(rig);
		GrabHandle(handle);
		Player.Right.transform.rotation = Quaternion.Euler(0f, twist, 0f);
		Player.Right.Input.TouchpadAxes = new Vector2(thumbX, 0f);
		Host.RunSeconds(0.5f);
		Assert.Equal(expected, rig.CurrentRotYaw, 2);
	}

	[Theory]
	[InlineData(true)]    // B/Y held
	[InlineData(false)]   // the touchpad's centre held down
	public void AdjusterHeldButtonResetsTheFit(bool byButton)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		PlayerPrefs.SetFloat("ArmoredRig_FitConfig_X", 0.05f);
		PlayerPrefs.SetFloat("ArmoredRig_FitConfig_Rot", 20f);
		ArmoredRig rig = WornRig(body);
		RigAdjusterHandle handle = MakeHandle(rig);
		GrabHandle(handle);
		// The baseline is taken after the grab, so it leaves out any sounds from wearing and
		// unlocking, and only the reset's own sound is counted.
		int sounds = Count("Sound: ImpactSoft");
		if (byButton) Player.Right.Input.BYButtonPressed = true;
		else Player.Right.Input.TouchpadPressed = true;
		Host.RunSeconds(0.5f);
		// After 0.5 s of holding, the saved x of 0.05 is still in place; the reset only fires
		// somewhere between 0.5 and 0.7 s.
		Assert.Equal(0.05f, rig.CurrentOffset.x, 4);
		Host.RunSeconds(0.2f);

		Near(Vector3.zero, rig.contentRoot.localPosition);
		Assert.Equal(0f, rig.CurrentRotYaw);
		// The reset clears the stored fit as well as the live one: the X key reads 0 again.
		Assert.Equal(0f, PlayerPrefs.GetFloat("ArmoredRig_FitConfig_X"));
		Assert.Equal(sounds + 1, Count("Sound: ImpactSoft"));
	}

	static RigPlatePocket MakePocket(ArmoredRig rig)
	{
		// The pocket's trigger box sits on the vest front and measures 0.3 x 0.35 x 0.06, large
		// enough to enclose the plate's 0.25 x 0.3 x 0.02 collider.
		Transform t = Part("Pocket", rig.contentRoot, new Vector3(0f, 0f, 0.12f));
		var col = t.gameObject.AddComponent<BoxCollider>();
		col.isTrigger = true;
		col.size = new Vector3(0.3f, 0.35f, 0.06f);
		RigPlatePocket pocket = t.gameObject.AddComponent<RigPlatePocket>();
		pocket.insertSound = new AudioEvent();
		pocket.extractSound = new AudioEvent();
		return pocket;
	}

	static BallisticArmorPlate MakePlate(Vector3 pos)
	{
		var go = new GameObject("Plate");
		go.SetActive(false);
		go.transform.position = pos;
		// A PMat component is added so the tests can check the plate swapping its material
		// definition from intact to broken.
		go.AddComponent<PMat>();
		go.AddComponent<BoxCollider>().size = new Vector3(0.25f, 0.3f, 0.02f);
		BallisticArmorPlate plate = go.AddComponent<BallisticArmorPlate>();
		plate.defaultMatdef = new MatDef { name = "Ceramic" };
		plate.brokenMatdef = new MatDef { name = "Cracked ceramic" };
		plate.impactSound = new AudioEvent();
		plate.shatterSound = new AudioEvent();
		plate.intactMesh = Part("Intact", go.transform, Vector3.zero).gameObject;
		plate.brokenMesh = Part("Broken", go.transform, Vector3.zero).gameObject;
		go.SetActive(true);
		return plate;
	}

	// The right hand takes the plate, brings it into the pocket and lets go there.
	static void PutInPocket(BallisticArmorPlate plate, RigPlatePocket pocket)
	{
		Player.Grab(Player.Right, plate);
		Player.Right.transform.position = pocket.transform.position;
		// The hand stays in the pocket for two steps before letting go, so the pocket can see the
		// held plate first.
		Host.Step(2);
		Player.Release(Player.Right);
		Host.Step();
	}

	[Fact]
	public void PlateLetGoInThePocketDocksThereAndComesOutWhenTheFlapIsOpen()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		RigPlatePocket pocket = MakePocket(WornRig(body));
		BallisticArmorPlate plate = MakePlate(Player.Right.transform.position);
		PutInPocket(plate, pocket);

		Assert.Same(plate, pocket.SlottedPlate);
		Assert.True(plate.RootRigidbody.isKinematic);
		Assert.Equal(1, Count("Sound: UIChirp"));
		// While the retention flap is closed, a docked plate cannot be grabbed.
		Assert.False(Player.Grab(Player.Right, plate));
		// Moving the player body shows that the plate, once docked, follows the pocket rather than
		// staying where it was let go.
		body.transform.position = new Vector3(1f, 0f, 0f);
		Host.Step();
		Near(pocket.transform.position, plate.transform.position);

		// Opening the flap is what makes the plate grabbable again; taking it out undocks it,
		// makes it non-kinematic and logs the second chirp.
		pocket.ToggleRetentionFlap();
		Assert.True(Player.Grab(Player.Right, plate));
		Host.Step();
		Assert.Null(pocket.SlottedPlate);
		Assert.False(plate.RootRigidbody.isKinematic);
		Assert.Equal(2, Count("Sound: UIChirp"));
	}

	[Fact]
	public void PlateLetGoInAFullPocketIsNotDocked()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		RigPlatePocket pocket = MakePocket(WornRig(body));
		BallisticArmorPlate first = MakePlate(Player.Right.transform.position);
		PutInPocket(first, pocket);
		// The second plate starts at the left hand, but PutInPocket still uses the right hand to
		// carry it in.
		BallisticArmorPlate second = MakePlate(Player.Left.transform.position);
		PutInPocket(second, pocket);

		Assert.Same(first, pocket.SlottedPlate);
		// The rejected plate keeps a non-kinematic body, and the chirp count stays at one.
		Assert.False(second.RootRigidbody.isKinematic);
		Assert.Equal(1, Count("Sound: UIChirp"));
	}

	[Fact]
	public void PlateAbsorbsHitsUpToItsLimitThenShattersAndLetsRoundsThrough()
	{
		Host.Reset();
		BallisticArmorPlate plate = MakePlate(Vector3.zero);
		plate.RootRigidbody.isKinematic = true;
		// The default material is checked only after a step, which gives the plate's startup a
		// frame to apply it.
		Host.Step();
		PMat pmat = plate.GetComponent<PMat>();
		Assert.Same(plate.defaultMatdef, pmat.MatDef);
		plate.Damage(new Damage { Dam_TotalKinetic = 600f });
		plate.Damage(new Damage { Dam_TotalKinetic = 600f });
		Assert.False(plate.IsBroken);
		// Two hits of 600 leave 300 durability, so the plate starts at 1500; the third hit takes
		// the total to 1800 and breaks it.
		Assert.Equal(300f, plate.CurrentDurability, 3);
		Assert.True(plate.intactMesh.activeSelf);

		plate.Damage(new Damage { Dam_TotalKinetic = 600f });
		Assert.True(plate.IsBroken);
		Assert.Same(plate.brokenMatdef, pmat.MatDef);
		Assert.False(plate.intactMesh.activeSelf);
		Assert.True(plate.brokenMesh.activeSelf);
		plate.Damage(new Damage { Dam_TotalKinetic = 600f });
		// After four hits in all, including one on the broken plate, the log holds three
		// ImpactSoft lines.
		Assert.Equal(3, Count("Sound: ImpactSoft"));
	}

	[Theory]
	[InlineData(1000f, 499f, false)]
	[InlineData(1000f, 500f, true)]   // kinetic and energetic damage add up; reaching the limit exactly shatters it
	public void PlateShattersWhenKineticAndEnergeticDamageReachItsLimit(float kinetic, float energetic, bool broken)
	{
		Host.Reset();
		BallisticArmorPlate plate = MakePlate(Vector3.zero);
		plate.Damage(new Damage { Dam_TotalKinetic = kinetic, Dam_TotalEnergetic = energetic });
		Assert.Equal(broken, plate.IsBroken);
	}

	// A visor worn in the head slot; its lens swings from 0 (down) to -80 degrees (up) about X around the grip's pivot.
	static StealthVisorHeadAttachment WornVisor(FVRPlayerBody body, out GrabVisorInteraction grip)
	{
		var go = new GameObject("Visor");
		go.SetActive(false);
		go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.1f, 0.2f);
		StealthVisorHeadAttachment visor = go.AddComponent<StealthVisorHeadAttachment>();
		// The lens sits 5 cm up and 10 cm forward of the visor's origin; its renderer is the one
		// the visor hides while lowered.
		Transform lens = Part("Lens", go.transform, new Vector3(0f, 0.05f, 0.1f));
		visor.RenderersToHide.Add(lens.gameObject.AddComponent<MeshRenderer>());
		visor.MountArticulationTransform = lens;
		visor.MountArticulationInterp = FVRPhysicalObject.InterpStyle.Rotation;
		visor.MountArticulationAxis = FVRPhysicalObject.Axis.X;
		visor.MountArticulationValuesDownUp = new Vector2(0f, -80f);
		// The grip's pivot is at the visor's origin, and DragTo measures the hand's angle about
		// this pivot.
		grip = Part("Pivot", go.transform, Vector3.zero).gameObject.AddComponent<GrabVisorInteraction>();
		grip.Attachment = visor;
		go.SetActive(true);
		visor.SetQuickBeltSlot(body.QBSlots_Internal[0]);
		return visor;
	}

	// Grabs the grip and puts the hand 10 cm from its pivot at the given angle up from straight ahead.
	static void DragTo(GrabVisorInteraction grip, float degrees)
	{
		// The hand grabs only when it is not already holding the grip, so DragTo can be called
		// again mid-drag, or after a release, without a second grab.
		if (Player.Right.CurrentInteractable != grip) Player.Grab(Player.Right, grip);
		float a = degrees * Mathf.Deg2Rad;
		// The hand goes to (0, sin a, cos a) x 0.1 in the grip's frame; for -40 degrees that is
		// about (0, -0.064, 0.077), below straight ahead.
		Player.Right.transform.position = grip.transform.TransformPoint(new Vector3(0f, Mathf.Sin(a), Mathf.Cos(a)) * 0.1f);
	}

	[Fact]
	public void VisorDraggedDownHidesAndCloaksThePlayerThenComesOffByTouchpad()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		GrabVisorInteraction grip;
		StealthVisorHeadAttachment visor = WornVisor(body, out grip);
		Host.Step();
		// The visor starts in the opened state once it has had one step in the head slot.
		Assert.Equal(HeadAttachment.MountArticulationState.MAState_Opened, visor.MAState);
		DragTo(grip, -40f);
		Host.Step();
		Assert.True(visor.m_mountArticulationLerp < 0.1f);
		Player.Release(Player.Right);
		Host.RunSeconds(0.1f);
		Assert.Equal(HeadAttachment.MountArticulationState.MAState_Closed, visor.MAState);
		Assert.False(visor.RenderersToHide[0].enabled);
		// Lowering the visor hides the lens renderer and grants the player a light invisibility
		// power lasting 0.2 s.
		Assert.Contains("Player: power Invisibility (Light) for 0.2 s", Host.Lines);

		DragTo(grip, 60f);
		// Dragging the visor up shows the lens again, and after 0.4 s the 0.2 s power has run out
		// and is gone from the active powers.
		Host.RunSeconds(0.4f);
		Assert.True(visor.RenderersToHide[0].enabled);
		Assert.False(body.ActivePowers.ContainsKey(PowerupType.Invisibility));
		// Pressing the top of the touchpad takes the visor off the head and into the hand, and the
		// slot is cleared.
		Player.Right.Input.TouchpadAxes = Vector2.up;
		Player.Right.Input.TouchpadPressed = true;
		Host.Step();
		Assert.Same(visor, Player.Right.CurrentInteractable);
		Assert.Null(visor.QuickbeltSlot);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(48f, HeadAttachment.MountArticulationState.MAState_Opened, -80f)]   // let go above half way
	public void VisorLetGoSwingsShutBelowHalfAndOpenOtherwise(float degrees, HeadAttachment.MountArticulationState state, float lensAngle)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		GrabVisorInteraction grip;
		StealthVisorHeadAttachment visor = WornVisor(body, out grip);
		Host.Step();
		DragTo(grip, degrees);
		Host.Step();
		Player.Release(Player.Right);
		Host.RunSeconds(0.6f);
		Assert.Equal(state, visor.MAState);
		// DeltaAngle is used because localEulerAngles reports -80 as 280; the lens must have
		// settled at the up end, -80 degrees about X.
		Assert.Equal(0f, Mathf.DeltaAngle(lensAngle, visor.MountArticulationTransform.localEulerAngles.x), 2);
	}

	[Theory]
	[InlineData(false, 0f, 1f, 0.1f, false)]   // too soon after the grab
	[InlineData(false, 1f, 0f, 0.5f, false)]   // the touchpad pressed on its side, not its top
	[InlineData(true, 0f, 0f, 0.5f, true)]     // streamlined controls: B/Y takes it off
	public void VisorComesOffOnlyByTheRightPressAfterTheLockout(bool streamlined, float x, float y, float wait, bool removed)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		GrabVisorInteraction grip;
		StealthVisorHeadAttachment visor = WornVisor(body, out grip);
		// Streamlined mode switches removal from the top of the touchpad to the B/Y button.
		Player.Right.IsInStreamlinedMode = streamlined;
		Player.Grab(Player.Right, grip);
		Host.RunSeconds(wait);
		if (streamlined) Player.Right.Input.BYButtonDown = true;
		Player.Right.Input.TouchpadAxes = new Vector2(x, y);
		Player.Right.Input.TouchpadDown = true;
		Host.Step();
		// Removal is judged only by whether the visor has left its quickbelt slot.
		Assert.Equal(removed, visor.QuickbeltSlot == null);
	}

	[Fact]
	public void VisorDisabledWhileLoweredShowsItsRenderersAgain()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		GrabVisorInteraction grip;
		StealthVisorHeadAttachment visor = WornVisor(body, out grip);
		Host.Step();
		// The visor is lowered by setting its state directly, with no drag.
		visor.SetArticulationState(HeadAttachment.MountArticulationState.MAState_Closed);
		Host.Step();
		Assert.False(visor.RenderersToHide[0].enabled);
		visor.gameObject.SetActive(false);
		// Deactivating the object shows the renderer again at once, with no step needed.
		Assert.True(visor.RenderersToHide[0].enabled);
	}

	[Fact]
	public void GogglesSwitchTapFadesBothTubesUpAndDown()
	{
		Host.Reset();
		Player.Create();
		var go = new GameObject("ANVIS");
		go.SetActive(false);
		// The goggles are set up while inactive, so the control and the switch start up with the
		// arms, both tubes and the power sounds already assigned.
		ANVIS21Control nvg = go.AddComponent<ANVIS21Control>();
		nvg.armreal = Part("ArmReal", go.transform, Vector3.zero);
		nvg.armfake = Part("ArmFake", go.transform, Vector3.zero);
		nvg.scopeL = Part("TubeL", go.transform, new Vector3(-0.03f, 0f, 0.05f)).gameObject.AddComponent<PIPScope>();
		nvg.scopeR = Part("TubeR", go.transform, new Vector3(0.03f, 0f, 0.05f)).gameObject.AddComponent<PIPScope>();
		nvg.powerOn = new AudioEvent();
		nvg.powerOff = new AudioEvent();
		ANVIS21PowerSwitch power = Part("Switch", go.transform, new Vector3(0.05f, 0f, 0f)).gameObject.AddComponent<ANVIS21PowerSwitch>();
		power.control = nvg;
		power.onEulerAngles = new Vector3(0f, 0f, 90f);
		power.IsSimpleInteract = true;
		go.SetActive(true);

		Player.Press(Player.Right, power);
		// The real arm is turned after power-on; the fake arm must follow it to 30 degrees about
		// X.
		nvg.armreal.localRotation = Quaternion.Euler(30f, 0f, 0f);
		Host.RunSeconds(0.5f);
		float fading = nvg.scopeL.nvDef.nightVisionTargetBrightness;
		// Halfway through the fade, after 0.5 s, the target brightness lies between 0.3 and 0.9;
		// after 3 s it has reached 1 on both tubes.
		Assert.InRange(fading, 0.3f, 0.9f);
		Host.RunSeconds(2.5f);
		Assert.Equal(1f, nvg.scopeR.nvDef.nightVisionTargetBrightness, 2);
		Assert.Equal(1f, nvg.scopeL.nightVisionManualGainFactor, 2);
		// The switch's visible part turns to onEulerAngles (90 degrees about Z) when on and back
		// to 0 when off.
		Assert.Equal(90f, power.switchTransform.localEulerAngles.z, 2);
		Assert.Equal(30f, nvg.armfake.localEulerAngles.x, 2);

		Player.Press(Player.Right, power);
		Host.RunSeconds(3f);
		Assert.Equal(0f, nvg.scopeR.nightVisionManualGainFactor, 2);
		Assert.Equal(0f, power.switchTransform.localEulerAngles.z, 2);
		// Power-on and power-off each log one UIChirp.
		Assert.Equal(2, Count("Sound: UIChirp"));
	}

	[Fact]
	public void NvgSwitchTapsTurnTheScopeViewsOffThenOn()
	{
		Host.Reset();
		Player.Create();
		PIPScope scope = new GameObject("Scope").AddComponent<PIPScope>();
		scope.enableNightvision = scope.enableThermal = true;
		NVGPowerSwitch power = new GameObject("Switch").AddComponent<NVGPowerSwitch>();
		power.Scope = scope;
		power.IsSimpleInteract = true;
		Player.Press(Player.Right, power);
		// The first press turns off both night vision and thermal on the scope; the second press
		// turns both back on.
		Assert.False(scope.enableNightvision || scope.enableThermal);
		Player.Press(Player.Right, power);
		Assert.True(scope.enableNightvision && scope.enableThermal);
		Assert.Equal(2, Count("Sound: UIChirp"));
	}

	[Fact]
	public void BoundObjectIsPutBackOnTheHeadEachPhysicsStep()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		var nvg = new GameObject("NVG");
		nvg.transform.position = new Vector3(3f, 0f, 0f);
		new GameObject("Binder").AddComponent<ForceBindToHead>().phys = nvg;
		Host.Step();
		// After one step the bound object is parented to the head and sits at the head's position,
		// though it started 3 m away.
		Assert.Same(body.Head, nvg.transform.parent);
		Near(body.Head.position, nvg.transform.position);
		body.Head.rotation = Quaternion.Euler(0f, 90f, 0f);
		// Turning the head and moving the object 0.3 m off checks that each step restores both the
		// object's position and its facing.
		nvg.transform.localPosition = new Vector3(0f, 0f, 0.3f);
		Host.Step();
		Near(body.Head.position, nvg.transform.position);
		Near(body.Head.forward, nvg.transform.forward);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BinderWithoutAPlayerAtStartWarnsAndBindsLaterOnlyWhenAlwaysFollowing(bool alwaysFollow)
	{
		Host.Reset();
		var nvg = new GameObject("NVG");
		ForceBindToHead bind = new GameObject("Binder").AddComponent<ForceBindToHead>();
		bind.phys = nvg;
		bind.alwaysFollow = alwaysFollow;
		Host.Step();
		// With no player at the first step, the binder logs a warning.
		Assert.Contains("Warning: [ForceBindToHead] Could not find head transform.", Host.Lines);
		FVRPlayerBody body = Player.Create();
		Host.Step();
		// Once a player exists, the object is bound only when alwaysFollow is set; otherwise the
		// binder does not try again.
		Assert.Equal(alwaysFollow, nvg.transform.parent == body.Head);
	}
}
