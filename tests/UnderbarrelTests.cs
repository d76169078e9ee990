// Issue 8's jobs: underbarrel weapons (the firearm helper, the open-bolt underbarrel, the closed-bolt parts and the handle
// upgrader, the M203, the magazine latch and the MG handle).
using System.Linq;
using FistVR;
using StandIn;
using UnityEngine;
using Xunit;

public class UnderbarrelTests
{
	/// <summary>
	/// The two spawn points mirror each other 25 cm either side of centre, at the same height and
	/// depth.
	/// </summary>
	static readonly Vector3 RightPos = new Vector3(0.25f, 1.2f, 0.45f);
	static readonly Vector3 LeftPos = new Vector3(-0.25f, 1.2f, 0.45f);

	/// <summary>
	/// SetParent with worldPositionStays false keeps the given values as a local position relative
	/// to the parent, rather than converting them from world space.
	/// </summary>
	static Transform Part(string name, Transform parent, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	/// <summary>
	/// Part plus one component on the new child, so a part and its script share one GameObject.
	/// </summary>
	static T Add<T>(string name, Transform parent, Vector3 local) where T : Component
	{
		return Part(name, parent, local).gameObject.AddComponent<T>();
	}

	// An inactive root, so that fields are set before Awake runs (SetActive(true) wakes it).
	static GameObject Root(string name, Vector3 pos)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = pos;
		return go;
	}

	/// <summary>
	/// Counts lines that contain the text anywhere, so a short prefix such as "Shot: SMG" also
	/// matches the fuller shot lines.
	/// </summary>
	static int Count(string part) { return Host.Lines.Count(l => l.Contains(part)); }

	/// <summary>
	/// Each text must appear exactly once, and the failure message gives the actual count.
	/// </summary>
	static void AssertOnce(params string[] parts)
	{
		foreach (string part in parts) Assert.True(Count(part) == 1, part + " printed " + Count(part) + " times");
	}

	// The hand brings what it holds to the point and lets go there.
	static void PutAt(FVRViveHand hand, Vector3 point)
	{
		// One step runs with the hand at the point before the release and one after, so the held
		// object arrives before it is let go.
		hand.transform.position = point;
		Host.Step();
		Player.Release(hand);
		Host.Step();
	}

	/// <summary>
	/// TriggerPressed follows TriggerFloat with a 0.5 threshold: 1 presses, 0 releases, and 0.5
	/// itself would count as not pressed.
	/// </summary>
	static void Pull(FVRViveHand hand, float value)
	{
		hand.Input.TriggerFloat = value;
		hand.Input.TriggerPressed = value > 0.5f;
		Host.Step();
	}

	/// <summary>
	/// Every round is of class None. Zero rounds gives the empty magazine that the bolt-lock tests
	/// need.
	/// </summary>
	static FVRFireArmMagazine MakeMag(int rounds, Vector3 pos)
	{
		FVRFireArmMagazine mag = new GameObject("Mag").AddComponent<FVRFireArmMagazine>();
		mag.transform.position = pos;
		for (int i = 0; i < rounds; i++) mag.AddRound(FireArmRoundClass.None);
		return mag;
	}

	// A rifle facing +Z with a mount 5 cm under it, 20 cm ahead.
	static T MakeRifle<T>() where T : FVRFireArm
	{
		// Parts are added while the root is inactive, so the mount and muzzle exist before
		// SetActive(true) wakes the rifle. The muzzle sits 50 cm ahead.
		GameObject root = Root("Rifle", RightPos);
		T rifle = root.AddComponent<T>();
		rifle.MuzzlePos = Part("Muzzle", root.transform, new Vector3(0f, 0f, 0.5f));
		Add<FVRFireArmAttachmentMount>("UnderMount", root.transform, new Vector3(0f, -0.05f, 0.2f));
		root.SetActive(true);
		return rifle;
	}

	/// <summary>
	/// Searches inactive children too, and throws if no mount has that name.
	/// </summary>
	static FVRFireArmAttachmentMount MountOf(Component c, string name)
	{
		return c.GetComponentsInChildren<FVRFireArmAttachmentMount>(true).First(m => m.name == name);
	}

	// A closed-bolt underbarrel gun with its helper: bolt, chamber, mag well, a grip 10 cm ahead and a muzzle mount.
	static AttachableClosedBoltWeapon MakeClosedBoltGun(bool withHelper = true)
	{
		// The recoil profile gives 2 units of vertical rotation per shot with a cap of 10. The
		// standalone test expects one shot to leave m_recoilX between 1.8 and 2. Passing
		// withHelper false leaves out AttachableFirearmHelper for the tests that check parts on
		// their own.
		GameObject root = Root("Underbarrel", LeftPos);
		AttachableFirearmPhysicalObject body = root.AddComponent<AttachableFirearmPhysicalObject>();
		AttachableClosedBoltWeapon gun = root.AddComponent<AttachableClosedBoltWeapon>();
		gun.Attachment = body;
		gun.Chamber = Add<FVRFireArmChamber>("Chamber", root.transform, Vector3.zero);
		gun.Bolt = Add<AttachableClosedBolt>("Bolt", root.transform, new Vector3(0f, 0.02f, 0f));
		gun.MagazineMountPos = Part("MagWell", root.transform, new Vector3(0f, -0.06f, 0f));
		gun.MuzzlePos = Part("Muzzle", root.transform, new Vector3(0f, 0f, 0.25f));
		gun.RecoilProfile = new FVRFireArmRecoilProfile { VerticalRotPerShot = 2f, MaxVerticalRot = 10f };
		body.AltGrip = Add<FVRAlternateGrip>("Grip", root.transform, new Vector3(0f, -0.03f, 0.1f));
		Add<FVRFireArmAttachmentMount>("MuzzleMount", root.transform, new Vector3(0f, 0f, 0.3f));
		if (withHelper) root.AddComponent<AttachableFirearmHelper>();
		root.SetActive(true);
		return gun;
	}

	// The rifle in the right hand, the underbarrel put on its mount by the left hand.
	static AttachableClosedBoltWeapon MountedClosedBoltGun(out FVRFireArm rifle)
	{
		// Needs Host.Reset beforehand. It creates the player, puts the rifle in the right hand and
		// moves the underbarrel from the left hand onto the rifle's UnderMount.
		Player.Create();
		rifle = MakeRifle<FVRFireArm>();
		AttachableClosedBoltWeapon gun = MakeClosedBoltGun();
		Player.Grab(Player.Right, rifle);
		Player.Grab(Player.Left, gun.Attachment);
		PutAt(Player.Left, MountOf(rifle, "UnderMount").transform.position);
		return gun;
	}

	/// <summary>
	/// Screws a suppressor onto the underbarrel's own MuzzleMount, 30 cm ahead of its body, leaving
	/// the left hand empty.
	/// </summary>
	static Suppressor PutSuppressorOn(AttachableFirearm gun)
	{
		GameObject root = Root("Suppressor", LeftPos);
		Suppressor sup = root.AddComponent<Suppressor>();
		root.SetActive(true);
		Player.Grab(Player.Left, sup);
		PutAt(Player.Left, MountOf(gun, "MuzzleMount").transform.position);
		return sup;
	}

	[Fact]
	public void Helper_OnAMountedUnderbarrel_SteadiesTheHost_ClaimsTheSuppressor_AndEachShotBuzzesRecoilsAndAlerts()
	{
		Host.Reset();
		FVRFireArm rifle;
		AttachableClosedBoltWeapon gun = MountedClosedBoltGun(out rifle);
		Assert.Same(MountOf(rifle, "UnderMount"), gun.Attachment.curMount);

		// A suppressor screwed onto the underbarrel's muzzle is the underbarrel's.
		Suppressor sup = PutSuppressorOn(gun);
		Assert.Same(sup, gun.CurrentSuppressor);
		Assert.Null(rifle.CurrentSuppressor);
		Assert.DoesNotContain(sup, rifle.MuzzleDevices);

		// Its grip steadies the rifle.
		Player.Grab(Player.Left, gun.Attachment.AltGrip);
		Host.Step();
		Assert.True(rifle.IsForegripStabilized());

		// Held on the mount, a pull fires it.
		gun.Chamber.Autochamber(FireArmRoundClass.None);
		Player.Grab(Player.Left, gun.Attachment);
		Host.Step();
		// Lines are cleared right before the pull, so AssertOnce counts only what the shot prints.
		Host.Lines.Clear();
		Pull(Player.Left, 1f);
		Host.Step();
		// The shot must not knock the underbarrel off its mount.
		Assert.Same(MountOf(rifle, "UnderMount"), gun.Attachment.curMount);
		// One shot gives one buzz in each hand, recoil on the rifle it hangs from, the suppressed
		// sound from the suppressor claimed above, and one AI alert.
		AssertOnce("Shot: Underbarrel fires", "Sound: Underbarrel suppressed gunshot", "Haptics: left hand buzz",
			"Haptics: right hand buzz", "Recoil: Rifle", "AI: hears loudness");
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Classic mode: a press at (0.5, -0.8) drops the magazine, while one at (0.8, -0.5) does not.
	/// Streamlined mode: a centre press drops it, while a press up at 0.6 keeps it, since that
	/// direction is the bolt-catch input of the next test.
	/// </summary>
	[Theory]
	[InlineData(false, 0.5f, -0.8f, true)]
	[InlineData(false, 0.8f, -0.5f, false)]
	[InlineData(true, 0f, 0f, true)]
	[InlineData(true, 0f, 0.6f, false)]
	public void Helper_DropsTheMagazineOnATouchpadPressDownward(bool streamlined, float x, float y, bool drops)
	{
		Host.Reset();
		FVRFireArm rifle;
		AttachableClosedBoltWeapon gun = MountedClosedBoltGun(out rifle);
		gun.LoadMag(MakeMag(3, LeftPos));
		Player.Grab(Player.Left, gun.Attachment);
		Player.Left.IsInStreamlinedMode = streamlined;
		Player.Left.Input.TouchpadAxes = new Vector2(x, y);
		Player.Left.Input.TouchpadPressed = true;
		Host.Step();
		Assert.Equal(drops, gun.Magazine == null);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Helper_StickUpWhileFiringHoldsTheBoltBackInStreamlinedMode(bool stickUp)
	{
		// Holding the stick up while firing must lock the bolt back after the shot, so no round is
		// fed and the magazine keeps all 3. Without it the bolt cycles and 2 remain.
		Host.Reset();
		FVRFireArm rifle;
		AttachableClosedBoltWeapon gun = MountedClosedBoltGun(out rifle);
		gun.HasBoltCatchButton = true;
		gun.LoadMag(MakeMag(3, LeftPos));
		gun.Chamber.Autochamber(FireArmRoundClass.None);
		Player.Grab(Player.Left, gun.Attachment);
		Player.Left.IsInStreamlinedMode = true;
		Player.Left.Input.TouchpadAxes = new Vector2(0f, 0.6f);
		Player.Left.Input.TouchpadPressed = stickUp;
		Host.Step();
		Pull(Player.Left, 1f);
		Host.RunSeconds(0.3f);
		Assert.Equal(stickUp, gun.Bolt.IsBoltLocked());
		Assert.Equal(stickUp ? 3 : 2, gun.Magazine.m_numRounds);
	}

	/// <summary>
	/// Only the downward kick is exercised. Unmounted, the recoil goes into the underbarrel's own
	/// m_recoilX with the sign of StandaloneRecoilDirection, and no AI hears it. The alternate
	/// grip's PrimaryObject is then the underbarrel itself.
	/// </summary>
	[Theory]
	[InlineData(-1f)]
	public void Helper_Unmounted_KicksTheUnderbarrelItselfUpOrDownAsSet_AndAlertsNoOne(float direction)
	{
		Host.Reset();
		Player.Create();
		AttachableClosedBoltWeapon gun = MakeClosedBoltGun();
		gun.GetComponent<AttachableFirearmHelper>().StandaloneRecoilDirection = direction;
		gun.Chamber.Autochamber(FireArmRoundClass.None);
		Player.Grab(Player.Right, gun.Attachment);
		Host.Step();
		Pull(Player.Right, 1f);
		Host.Step();
		Assert.Equal(1, Count("Shot: Underbarrel"));
		Assert.InRange(gun.m_recoilX * direction, 1.8f, 2f);
		Assert.Equal(0, Count("AI: hears"));
		Assert.Same(gun.Attachment, gun.Attachment.AltGrip.PrimaryObject);
	}

	// An open-bolt underbarrel gun: bolt on a 5 cm (sear) / 8 cm (rear) rail, its safety notch at the sear, charging
	// handle beside it, selector Safe, Single, Burst of 3, Auto.
	static AttachableOpenBoltWeapon MakeOpenBoltGun(bool cocked = false)
	{
		GameObject root = Root("SMG", RightPos);
		AttachableFirearmPhysicalObject body = root.AddComponent<AttachableFirearmPhysicalObject>();
		AttachableOpenBoltWeapon gun = root.AddComponent<AttachableOpenBoltWeapon>();
		gun.Attachment = body;
		gun.Chamber = Add<FVRFireArmChamber>("Chamber", root.transform, Vector3.zero);
		gun.Chamber.ProxyRound = Part("ChamberedRound", gun.Chamber.transform, Vector3.zero);
		gun.MagazineMountPos = Part("MagWell", root.transform, new Vector3(0f, -0.06f, -0.03f));
		gun.MuzzlePos = Part("Muzzle", root.transform, new Vector3(0f, 0f, 0.25f));
		gun.RoundPos_Ejecting = Part("Ejecting", root.transform, new Vector3(0f, 0.01f, -0.03f));
		gun.RoundPos_Ejection = Part("Ejection", root.transform, new Vector3(0.03f, 0.01f, -0.03f));
		gun.RoundPos_MagazinePos = Part("MagPos", root.transform, new Vector3(0f, -0.03f, -0.03f));
		// Mode 0 is Safe, so the gun starts on safe: the first pull in the selector test fires
		// nothing until Select moves it on.
		gun.FireSelector_Modes = new[]
		{
			new AttachableOpenBoltWeapon.FireSelectorMode { ModeType = AttachableOpenBoltWeapon.FireSelectorModeType.Safe },
			new AttachableOpenBoltWeapon.FireSelectorMode { ModeType = AttachableOpenBoltWeapon.FireSelectorModeType.Single },
			new AttachableOpenBoltWeapon.FireSelectorMode { ModeType = AttachableOpenBoltWeapon.FireSelectorModeType.Burst, BurstAmount = 3 },
			new AttachableOpenBoltWeapon.FireSelectorMode { ModeType = AttachableOpenBoltWeapon.FireSelectorModeType.FullAuto },
		};
		AttachableOpenBoltReceiverBolt bolt = Add<AttachableOpenBoltReceiverBolt>("Bolt", root.transform, new Vector3(0f, 0.02f, 0f));
		bolt.Point_Bolt_Forward = Part("BoltFore", root.transform, new Vector3(0f, 0.02f, 0f));
		bolt.Point_Bolt_LockPoint = Part("BoltSear", root.transform, new Vector3(0f, 0.02f, -0.05f));
		bolt.Point_Bolt_Rear = Part("BoltRear", root.transform, new Vector3(0f, 0.02f, -0.08f));
		// The safety catch reuses the sear point, so the notch the bolt twists into sits 5 cm back
		// on the rail.
		bolt.Point_Bolt_SafetyCatch = bolt.Point_Bolt_LockPoint;
		// Passing cocked true makes the bolt spawn cocked, which the notch test needs.
		bolt.SpawnsCocked = cocked;
		gun.Bolt = bolt;
		AttachableOpenBoltChargingHandle handle = Add<AttachableOpenBoltChargingHandle>("Handle", root.transform, new Vector3(0.03f, 0.02f, 0f));
		handle.Point_Fore = Part("HandleFore", root.transform, new Vector3(0.03f, 0.02f, 0f));
		handle.Point_Rear = Part("HandleRear", root.transform, new Vector3(0.03f, 0.02f, -0.08f));
		gun.Handle = handle;
		gun.HasHandle = true;
		root.SetActive(true);
		return gun;
	}

	/// <summary>
	/// Streamlined mode is forced on, and BYButtonDown is set before every step, giving one
	/// selector press per step.
	/// </summary>
	static void Select(FVRViveHand hand, int times)
	{
		hand.IsInStreamlinedMode = true;
		for (int i = 0; i < times; i++)
		{
			hand.Input.BYButtonDown = true;
			Host.Step();
		}
	}

	[Fact]
	public void OpenBolt_ChargingHandleCocksTheBolt_AndTheSelectorGivesOneShotBurstsAndAuto()
	{
		Host.Reset();
		Player.Create();
		AttachableOpenBoltWeapon gun = MakeOpenBoltGun();
		// Grabbing the handle and pulling 8 cm, the full rail to HandleRear, drives the bolt to
		// Rear. Let go, it catches at the sear as Locked, with one CatchOnSmack sound.
		Player.Grab(Player.Right, gun.Attachment);
		Player.Grab(Player.Left, gun.Handle);
		Host.Step();
		Player.Left.transform.position += new Vector3(0f, 0f, -0.08f);
		Host.Step(2);
		Assert.Equal(AttachableOpenBoltReceiverBolt.BoltPos.Rear, gun.Bolt.CurPos);
		Player.Release(Player.Left);
		Host.RunSeconds(0.3f);
		Assert.Equal(AttachableOpenBoltReceiverBolt.BoltPos.Locked, gun.Bolt.CurPos);
		Assert.Equal(1, Count("Sound: SMG CatchOnSmack"));

		FVRFireArmMagazine mag = MakeMag(10, LeftPos);
		Player.Grab(Player.Left, mag);
		PutAt(Player.Left, gun.MagazineMountPos.position);
		Assert.Same(mag, gun.Magazine);

		// Safe: the trigger does nothing; Single: one shot a pull; Burst: three; Auto: until the magazine is dry.
		Pull(Player.Right, 1f);
		Host.RunSeconds(0.5f);
		Assert.Equal(0, Count("Shot: SMG"));
		int[] totals = { 1, 4, 10 };
		for (int mode = 0; mode < 3; mode++)
		{
			Pull(Player.Right, 0f);
			Select(Player.Right, 1);
			Pull(Player.Right, 1f);
			Host.RunSeconds(2f);
			Assert.Equal(totals[mode], Count("Shot: SMG"));
		}
		// All ten rounds end spent, each with one right-hand buzz.
		Assert.Equal(0, mag.m_numRounds);
		Assert.Equal(10, Object.FindObjectsOfType<FVRFireArmRound>().Count(r => r.IsSpent));
		Assert.Equal(10, Count("Haptics: right hand buzz"));
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// The cocked gun is set to Single, and the bolt is lifted 2 cm and pushed 2 cm on X. Pushed
	/// +X, it stays in its notch and the pull fires nothing; pushed -X, it is not caught and one
	/// shot follows.
	/// </summary>
	[Theory]
	[InlineData(0.02f, false)]
	[InlineData(-0.02f, true)]
	public void OpenBolt_TwistedIntoItsNotchTheBoltStaysPut(float twistX, bool fires)
	{
		Host.Reset();
		Player.Create();
		AttachableOpenBoltWeapon gun = MakeOpenBoltGun(true);
		Player.Grab(Player.Right, gun.Attachment);
		gun.LoadMag(MakeMag(5, LeftPos));
		Select(Player.Right, 1);
		Player.Grab(Player.Left, gun.Bolt);
		Player.Left.transform.position += new Vector3(twistX, 0.02f, 0f);
		Host.Step();
		Player.Release(Player.Left);
		Pull(Player.Right, 1f);
		Host.RunSeconds(0.5f);
		Assert.Equal(fires ? 1 : 0, Count("Shot: SMG"));
	}

	/// <summary>
	/// Classic touchpad presses: left gives the selector sound, down drops the magazine with its
	/// sound, and right prints nothing at all. The cleared lines must hold exactly one entry
	/// whenever a sound is expected.
	/// </summary>
	[Theory]
	[InlineData(-1f, 0f, "FireSelector")]
	[InlineData(0f, -1f, "MagazineOut")]
	[InlineData(1f, 0f, null)]
	public void OpenBolt_ClassicTouchpadLeftSwitchesTheSelector_DownDropsTheMagazine(float x, float y, string sound)
	{
		Host.Reset();
		Player.Create();
		AttachableOpenBoltWeapon gun = MakeOpenBoltGun();
		Player.Grab(Player.Right, gun.Attachment);
		gun.LoadMag(MakeMag(5, LeftPos));
		Host.Step();
		Host.Lines.Clear();
		Player.Right.Input.TouchpadAxes = new Vector2(x, y);
		Player.Right.Input.TouchpadPressed = true;
		Host.Step();
		Assert.Equal(sound == null ? 0 : 1, Host.Lines.Count);
		if (sound != null) Assert.Contains("Sound: SMG " + sound, Host.Lines[0]);
		Assert.Equal(sound == "MagazineOut", gun.Magazine == null);
	}

	// The closed-bolt parts: a charging handle beside the bolt (10 cm travel), a dust cover hinged on X and a bolt-release
	// paddle (a 2 cm box) on the left side.
	static AttachableClosedBoltWeapon MakeClosedBoltGunWithParts(out AttachableClosedBoltHandle handle, out AttachableClosedBoltDustCover cover, out AttachableClosedBoltBoltRelease paddle)
	{
		// The gun is woken once by MakeClosedBoltGun and then deactivated, so the new parts are
		// added while it is inactive and all wake on SetActive(true). The handle travels 10 cm
		// from HandleFore to HandleRear, and no helper is added.
		AttachableClosedBoltWeapon gun = MakeClosedBoltGun(false);
		Transform root = gun.transform;
		root.gameObject.SetActive(false);
		handle = Add<AttachableClosedBoltHandle>("Handle", root, new Vector3(0.03f, 0.02f, 0f));
		handle.Point_Forward = Part("HandleFore", root, new Vector3(0.03f, 0.02f, 0f));
		handle.Point_Rear = Part("HandleRear", root, new Vector3(0.03f, 0.02f, -0.1f));
		cover = Add<AttachableClosedBoltDustCover>("DustCover", root, new Vector3(0.02f, 0f, -0.03f));
		cover.AudEvent_CoverOpen = new AudioEvent();
		paddle = Add<AttachableClosedBoltBoltRelease>("Paddle", root, new Vector3(-0.03f, 0f, -0.02f));
		paddle.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.02f, 0.02f, 0.02f);
		root.gameObject.SetActive(true);
		return gun;
	}

	[Fact]
	public void ClosedBoltParts_HandleRacksTheBolt_CoverOpensWithIt_AndThePaddleReleasesTheLockedBolt()
	{
		Host.Reset();
		Player.Create();
		AttachableClosedBoltHandle handle;
		AttachableClosedBoltDustCover cover;
		AttachableClosedBoltBoltRelease paddle;
		AttachableClosedBoltWeapon gun = MakeClosedBoltGunWithParts(out handle, out cover, out paddle);
		Player.Grab(Player.Right, gun.Attachment);
		FVRFireArmMagazine mag = MakeMag(1, LeftPos);
		// With one round and DoesFollowerStopBolt set, the magazine is empty once that round is
		// fired, and it holds the bolt back.
		mag.DoesFollowerStopBolt = true;
		Player.Grab(Player.Left, mag);
		PutAt(Player.Left, gun.MagazineMountPos.position);

		// Racked: the bolt goes back with the handle, the cover pops open; let go, the bolt rides home with a round.
		Player.Grab(Player.Left, handle);
		Player.Left.transform.position += new Vector3(0f, 0f, -0.1f);
		Host.Step(2);
		Assert.Equal(AttachableClosedBolt.BoltPos.Rear, gun.Bolt.CurPos);
		Player.Release(Player.Left);
		Host.RunSeconds(0.2f);
		Assert.Equal(AttachableClosedBolt.BoltPos.Forward, gun.Bolt.CurPos);
		Assert.True(gun.Chamber.IsFull);
		// Racking left the cover at 90° on X, and the press closes it to 0.
		Assert.Equal(90f, cover.transform.localEulerAngles.x, 3);
		Player.Press(Player.Left, cover);
		Host.RunSeconds(0.2f);
		Assert.Equal(0f, cover.transform.localEulerAngles.x, 3);

		// The last round fired, the empty magazine holds the bolt back: the paddle shows it caught.
		Pull(Player.Right, 1f);
		Host.RunSeconds(1f);
		Assert.Equal(1, Count("Shot: Underbarrel"));
		Assert.True(gun.Bolt.IsBoltLocked());
		// After the last shot the bolt is locked, the paddle shows 15° on Z, and the cover is open
		// again at 90°.
		Assert.Equal(15f, paddle.transform.localEulerAngles.z, 3);
		Assert.Equal(90f, cover.transform.localEulerAngles.x, 3);

		// The other hand slaps the paddle: the bolt goes home and the paddle shows it released.
		Host.Lines.Clear();
		// Moving the left hand into the paddle's 2 cm box counts as the slap. It must give one
		// release sound and one left-hand buzz in the same step.
		Player.Left.transform.position = paddle.transform.position;
		Host.Step();
		Assert.False(gun.Bolt.IsBoltLocked());
		Assert.Equal(1, Count("Sound: Underbarrel BoltRelease"));
		Assert.Equal(1, Count("Haptics: left hand buzz"));
		Host.RunSeconds(1f);
		Assert.Equal(AttachableClosedBolt.BoltPos.Forward, gun.Bolt.CurPos);
		Assert.Equal(0f, paddle.transform.localEulerAngles.z, 3);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void ClosedBoltParts_AHandleWithoutARearMarkerRacksOverItsDefaultTravel()
	{
		Host.Reset();
		Player.Create();
		AttachableClosedBoltHandle handle;
		AttachableClosedBoltDustCover cover;
		AttachableClosedBoltBoltRelease paddle;
		AttachableClosedBoltWeapon gun = MakeClosedBoltGunWithParts(out handle, out cover, out paddle);
		// With no rear marker, the same 10 cm pull must still take the bolt to Rear.
		handle.Point_Rear = null;
		Player.Grab(Player.Right, gun.Attachment);
		Player.Grab(Player.Left, handle);
		Player.Left.transform.position += new Vector3(0f, 0f, -0.1f);
		Host.Step(2);
		Assert.Equal(AttachableClosedBolt.BoltPos.Rear, gun.Bolt.CurPos);
	}

	[Fact]
	public void HandleUpgrader_SwapsTheUnderbarrelsHandle_WhichThenRacksTheBoltOfTheGunItIsMountedOn()
	{
		Host.Reset();
		Player.Create();
		ClosedBoltWeapon rifle = MakeRifle<ClosedBoltWeapon>();
		// The rifle is deactivated again so its bolt and chamber are in place when it wakes. The
		// same is done below for the underbarrel's plain ClosedBoltHandle.
		rifle.gameObject.SetActive(false);
		rifle.Bolt = Add<ClosedBolt_X>("RifleBolt", rifle.transform, new Vector3(0f, 0.03f, 0f));
		rifle.FChambers.Add(Add<FVRFireArmChamber>("RifleChamber", rifle.transform, Vector3.zero));
		rifle.gameObject.SetActive(true);
		rifle.LoadMag(MakeMag(5, RightPos));
		AttachableClosedBoltWeapon gun = MakeClosedBoltGun(false);
		gun.gameObject.SetActive(false);
		gun.Handle = Add<ClosedBoltHandle>("Handle", gun.transform, new Vector3(0.03f, 0f, 0f));
		gun.Handle.Point_Rear = Part("HandleRear", gun.transform, new Vector3(0.03f, 0f, -0.1f));
		gun.gameObject.SetActive(true);
		Player.Grab(Player.Right, rifle);
		Player.Grab(Player.Left, gun.Attachment);
		PutAt(Player.Left, MountOf(rifle, "UnderMount").transform.position);

		// Added after the mount exists, the installer has done its work within one step.
		new GameObject("Installer").AddComponent<MeltaLia.AttachableClosedBoltHandleInstaller>();
		Host.Step();
		// The handle is swapped for the MeltaLia type. Its Weapon is the rifle it hangs from, it
		// has a rear point, and only one handle component remains on the object.
		var upgraded = Assert.IsType<MeltaLia.AttachableClosedBoltHandle>(gun.Handle);
		Assert.Same(rifle, upgraded.Weapon);
		Assert.NotNull(upgraded.Point_Rear);
		Assert.Single(gun.Handle.GetComponents<ClosedBoltHandle>());

		// A 10 cm pull on the new handle moves the rifle's bolt exactly 10 cm back. Released, the
		// bolt returns home and chambers a round from the rifle's magazine, taking it from 5 to 4.
		Vector3 boltHome = rifle.Bolt.transform.localPosition;
		Player.Grab(Player.Left, upgraded);
		Player.Left.transform.position += new Vector3(0f, 0f, -0.1f);
		Host.Step();
		Assert.Equal(boltHome.z - 0.1f, rifle.Bolt.transform.localPosition.z, 4);
		Player.Release(Player.Left);
		Host.RunSeconds(0.2f);
		Assert.Equal(boltHome.z, rifle.Bolt.transform.localPosition.z, 4);
		Assert.True(rifle.FChambers[0].IsFull);
		Assert.Equal(4, rifle.Magazine.m_numRounds);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(false, false)]
	[InlineData(true, true)]
	public void ClosedBoltParts_OnlyTheOtherHandsSlapReleasesTheBolt_AndTheCoverStaysOpenMeanwhile(bool otherHand, bool released)
	{
		Host.Reset();
		Player.Create();
		AttachableClosedBoltHandle handle;
		AttachableClosedBoltDustCover cover;
		AttachableClosedBoltBoltRelease paddle;
		AttachableClosedBoltWeapon gun = MakeClosedBoltGunWithParts(out handle, out cover, out paddle);
		Player.Grab(Player.Right, gun.Attachment);
		// An empty magazine with DoesFollowerStopBolt locks the bolt as soon as it is racked.
		gun.LoadMag(MakeMag(0, LeftPos));
		gun.Magazine.DoesFollowerStopBolt = true;
		Player.Grab(Player.Left, handle);
		Player.Left.transform.position += new Vector3(0f, 0f, -0.1f);
		Host.Step(2);
		Player.Release(Player.Left);
		Host.RunSeconds(0.2f);
		Assert.True(gun.Bolt.IsBoltLocked());
		// Pressing the cover while the bolt is locked leaves it at 90°.
		Player.Press(Player.Left, cover);
		Host.RunSeconds(0.2f);
		Assert.Equal(90f, cover.transform.localEulerAngles.x, 3);
		// The right hand holds the gun, and only a press from the left hand releases the bolt.
		Player.Press(otherHand ? Player.Left : Player.Right, paddle);
		Assert.Equal(released, !gun.Bolt.IsBoltLocked());
	}

	[Fact]
	public void HandleUpgrader_OnAnUnmountedUnderbarrel_KeepsTheOldHandlesWeapon()
	{
		Host.Reset();
		Player.Create();
		AttachableClosedBoltWeapon gun = MakeClosedBoltGun(false);
		// Not mounted, the upgraded handle has no Weapon and the old ClosedBoltHandle is
		// destroyed. The installer logs the upgrade once, under the gun's name.
		ClosedBoltHandle old = gun.Handle = Add<ClosedBoltHandle>("Handle", gun.transform, new Vector3(0.03f, 0f, 0f));
		new GameObject("Installer").AddComponent<MeltaLia.AttachableClosedBoltHandleInstaller>();
		Host.Step();
		Assert.IsType<MeltaLia.AttachableClosedBoltHandle>(gun.Handle);
		Assert.Null(gun.Handle.Weapon);
		Assert.True(old == null);
		Assert.Equal(1, Count("Log: [AttachableClosedBoltHandleInstaller] Upgraded handle for weapon 'Underbarrel'."));
	}

	// A 40 mm launcher: the tube slides 10 cm forward from 5 cm ahead of the body; one grip for standalone use, one for
	// use on a rifle.
	static AdvanceM203 MakeM203()
	{
		// Point_Rearward at 5 cm and Point_Forward at 15 cm give the 10 cm tube travel. The
		// standalone grip AltGripFore and the mounted grip SliderFore start at the same spot. The
		// chamber is filled only after the launcher wakes.
		GameObject root = Root("M203", RightPos);
		AttachableFirearmPhysicalObject body = root.AddComponent<AttachableFirearmPhysicalObject>();
		AdvanceM203 m203 = root.AddComponent<AdvanceM203>();
		m203.Attachment = body;
		m203.Chamber = Add<FVRFireArmChamber>("Chamber", root.transform, Vector3.zero);
		m203.MuzzlePos = Part("Muzzle", root.transform, new Vector3(0f, 0f, 0.3f));
		m203.Point_Rearward = Part("TubeRear", root.transform, new Vector3(0f, -0.03f, 0.05f));
		m203.Point_Forward = Part("TubeFore", root.transform, new Vector3(0f, -0.03f, 0.15f));
		m203.VisualTube = Part("Tube", root.transform, new Vector3(0f, 0f, 0.05f));
		m203.AltGripFore = Add<AdvanceM203_AltGrip>("AltGrip", root.transform, new Vector3(0f, -0.03f, 0.05f));
		m203.SliderFore = Add<AdvanceM203_Fore>("Slider", root.transform, new Vector3(0f, -0.03f, 0.05f));
		root.SetActive(true);
		m203.Chamber.Autochamber(FireArmRoundClass.None);
		return m203;
	}

	/// <summary>
	/// The trigger state is set a step before the move and cleared a step after. With releaseLatch
	/// true, the trigger holds the latch open while the hand moves.
	/// </summary>
	static void Slide(FVRViveHand hand, float dz, bool releaseLatch = false)
	{
		hand.Input.TriggerPressed = releaseLatch;
		Host.Step();
		hand.transform.position += new Vector3(0f, 0f, dz);
		Host.Step();
		hand.Input.TriggerPressed = false;
		Host.Step();
	}

	[Fact]
	public void M203_TubeOpensEjectsAndLatchesShut_AndFiresOnlyClosed()
	{
		Host.Reset();
		Player.Create();
		AdvanceM203 m203 = MakeM203();
		Player.Grab(Player.Right, m203.Attachment);
		Player.Grab(Player.Left, m203.AltGripFore);

		// Latched: the tube rattles and stays; with the latch let go it opens, then throws the shell out.
		Slide(Player.Left, 0.05f);
		// Without the latch released, a 5 cm pull leaves the tube at Rear and rattles once.
		Assert.Equal(M203_Fore.ForePos.Rear, m203.AltGripFore.CurPos);
		Assert.Equal(1, Count("Sound: M203 LatchRattle_X"));
		// Back to the start, the same pull with the latch released opens the tube to Mid: the
		// chamber is accessible, the breach sound plays, and the tube is drawn from 5 to 10 cm.
		Slide(Player.Left, -0.05f);
		Slide(Player.Left, 0.05f, true);
		Assert.Equal(M203_Fore.ForePos.Mid, m203.AltGripFore.CurPos);
		Assert.True(m203.Chamber.IsAccessible);
		Assert.Equal(1, Count("Sound: M203 BreachOpen"));
		Assert.Equal(0.1f, m203.VisualTube.localPosition.z, 4);
		// Another 5 cm takes the tube to Forward, which throws the shell out.
		Slide(Player.Left, 0.05f);
		Assert.Equal(M203_Fore.ForePos.Forward, m203.AltGripFore.CurPos);
		Assert.False(m203.Chamber.IsFull);
		Assert.Equal(1, Count("Sound: M203 ShellEject_X"));

		// A fresh shell, the tube back: it closes and the latch holds it.
		m203.Chamber.Autochamber(FireArmRoundClass.None);
		// With the tube open, a pull fires nothing.
		Pull(Player.Right, 1f);
		Assert.Equal(0, Count("Shot: M203"));
		Pull(Player.Right, 0f);
		// Pushing the tube 10 cm back closes the breach. A 5 cm pull after that stays at Rear,
		// showing the latch has caught again.
		Slide(Player.Left, -0.1f);
		Assert.Equal(1, Count("Sound: M203 BreachClose"));
		Assert.False(m203.Chamber.IsAccessible);
		Slide(Player.Left, 0.05f);
		Assert.Equal(M203_Fore.ForePos.Rear, m203.AltGripFore.CurPos);

		Host.Lines.Clear();
		// The closed, latched launcher fires once, with smoke, its own recoil, a buzz in each hand
		// and one gunshot.
		Pull(Player.Right, 1f);
		AssertOnce("Shot: M203 fires", "Effect: M203 muzzle smoke", "Recoil: M203", "Haptics: right hand buzz",
			"Haptics: left hand buzz", "Sound: M203 gunshot");
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void M203_MountingAndRemovingSwapTheGrips_CarryingTheTubeAcross_AndAMountedShotGoesThroughTheRifle()
	{
		Host.Reset();
		Player.Create();
		AdvanceM203 m203 = MakeM203();
		FVRFireArm rifle = MakeRifle<FVRFireArm>();
		rifle.transform.position = LeftPos;
		Player.Grab(Player.Right, m203.Attachment);
		Player.Grab(Player.Left, m203.AltGripFore);
		// The tube is opened to Mid by hand, then the launcher is carried to the rifle's mount by
		// the right hand.
		Slide(Player.Left, 0.05f, true);
		Assert.Equal(M203_Fore.ForePos.Mid, m203.AltGripFore.CurPos);
		Player.Release(Player.Left);
		Player.Grab(Player.Left, rifle);
		PutAt(Player.Right, MountOf(rifle, "UnderMount").transform.position);
		// Once mounted, the standalone grip hides and the slider grip shows at the same Mid
		// position, with CurrentZ 0.1, the tube's open distance.
		Assert.NotNull(m203.Attachment.curMount);
		Assert.False(m203.AltGripFore.gameObject.activeSelf);
		Assert.True(m203.SliderFore.gameObject.activeSelf);
		Assert.Equal(M203_Fore.ForePos.Mid, m203.SliderFore.CurPos);
		Assert.Equal(0.1f, m203.SliderFore.CurrentZ, 4);

		// Closed with the mounted grip, then fired from the launcher held on the rifle.
		Player.Grab(Player.Right, m203.SliderFore);
		// Pulling the slider 5 cm back closes it.
		Slide(Player.Right, -0.05f);
		Assert.Equal(M203_Fore.ForePos.Rear, m203.SliderFore.CurPos);
		Player.Grab(Player.Right, m203.Attachment);
		Host.Step();
		Host.Lines.Clear();
		Pull(Player.Right, 1f);
		// On the rifle the shot goes through it: recoil on the rifle, an AI alert, and a buzz in
		// the left hand that holds the rifle.
		AssertOnce("Shot: M203 fires None", "for Rifle", "Recoil: Rifle", "AI: hears", "Haptics: left hand buzz");

		// Pulled off the rifle: the standalone grip comes back where the tube is.
		Pull(Player.Right, 0f);
		// Moving 20 cm sideways over two steps pulls the launcher off the mount.
		Player.Right.transform.position += new Vector3(0.2f, 0f, 0f);
		Host.Step(2);
		Assert.Null(m203.Attachment.curMount);
		Assert.True(m203.AltGripFore.gameObject.activeSelf);
		Assert.False(m203.SliderFore.gameObject.activeSelf);
		// The standalone grip comes back at Rear, the position the slider left the tube in.
		Assert.Equal(M203_Fore.ForePos.Rear, m203.AltGripFore.CurPos);
		Assert.Empty(Host.Exceptions);
	}

	// A closed-bolt underbarrel in the right hand with a loaded magazine and a 3 cm latch box ahead of the mag well; a
	// knife (a 2 cm box) in the left hand.
	static UnderbarrelMagLatch MakeLatchedGun(out AttachableClosedBoltWeapon gun, out FVRPhysicalObject knife)
	{
		Player.Create();
		gun = MakeClosedBoltGun(false);
		// The latch script shares its GameObject with a 3 cm box collider placed 5 cm below and 5
		// cm ahead of the gun's origin.
		UnderbarrelMagLatch latch = Add<BoxCollider>("Latch", gun.transform, new Vector3(0f, -0.05f, 0.05f)).gameObject.AddComponent<UnderbarrelMagLatch>();
		latch.GetComponent<BoxCollider>().size = new Vector3(0.03f, 0.03f, 0.03f);
		Player.Grab(Player.Right, gun.Attachment);
		gun.LoadMag(MakeMag(5, RightPos));
		// The knife's root is inactive while its collider is sized, then woken and put in the left
		// hand.
		GameObject k = Root("Knife", LeftPos);
		k.AddComponent<BoxCollider>().size = new Vector3(0.02f, 0.02f, 0.02f);
		knife = k.AddComponent<FVRPhysicalObject>();
		k.SetActive(true);
		Player.Grab(Player.Left, knife);
		return latch;
	}

	// The knife is brought 3 cm short of the latch, then swung into it at the given speed.
	static void Strike(UnderbarrelMagLatch latch, float speed)
	{
		// The knife starts 3 cm behind the latch on Z and gets two steps to settle. Five steps
		// then each move it speed × DeltaTime, so speed is in metres per second.
		Player.Left.transform.position = latch.transform.position + new Vector3(0f, 0f, -0.03f);
		Host.Step(2);
		for (int i = 0; i < 5; i++)
		{
			Player.Left.transform.position += new Vector3(0f, 0f, speed * Host.DeltaTime);
			Host.Step();
		}
	}

	[Fact]
	public void MagLatch_StruckWithAHeldObject_DipsAndEjectsTheMagazine()
	{
		Host.Reset();
		AttachableClosedBoltWeapon gun;
		FVRPhysicalObject knife;
		UnderbarrelMagLatch latch = MakeLatchedGun(out gun, out knife);
		FVRFireArmMagazine mag = gun.Magazine;
		Quaternion rest = latch.transform.localRotation;
		// At 0.5 m/s the strike ejects: the magazine is unparented and one MagazineOut sound
		// plays. The latch tilts more than 1° and is back at rest 0.2 s later.
		Strike(latch, 0.5f);
		Assert.Null(gun.Magazine);
		Assert.Null(mag.transform.parent);
		Assert.Equal(1, Count("Sound: Underbarrel MagazineOut"));
		Assert.True(Quaternion.Angle(rest, latch.transform.localRotation) > 1f);
		Host.RunSeconds(0.2f);
		Assert.Equal(0f, Quaternion.Angle(rest, latch.transform.localRotation), 3);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// The trigger is not pressed in any case. Classic mode: a pad press down opens the latch,
	/// while a press up does not. Streamlined mode: a press up does open it.
	/// </summary>
	[Theory]
	[InlineData(false, false, 0f, -1f, true, true)]
	[InlineData(false, false, 0f, 1f, true, false)]
	[InlineData(true, false, 0f, 1f, true, true)]
	public void M203_LatchLetsGoOnTheTriggerOrATouchpadPressDownward(bool streamlined, bool trigger, float x, float y, bool pad, bool opens)
	{
		Host.Reset();
		Player.Create();
		AdvanceM203 m203 = MakeM203();
		Player.Grab(Player.Right, m203.Attachment);
		Player.Grab(Player.Left, m203.AltGripFore);
		Player.Left.IsInStreamlinedMode = streamlined;
		Player.Left.Input.TriggerPressed = trigger;
		Player.Left.Input.TouchpadAxes = new Vector2(x, y);
		Player.Left.Input.TouchpadPressed = pad;
		Host.Step();
		Player.Left.transform.position += new Vector3(0f, 0f, 0.05f);
		Host.Step();
		Assert.Equal(opens ? M203_Fore.ForePos.Mid : M203_Fore.ForePos.Rear, m203.AltGripFore.CurPos);
	}

	/// <summary>
	/// The one case strikes at 0.1 m/s, half the minimum the test name gives, and must not eject.
	/// </summary>
	[Theory]
	[InlineData(0.1f, false)]
	public void MagLatch_NeedsAStrikeOfAtLeastTwentyCentimetresASecond(float speed, bool ejects)
	{
		Host.Reset();
		AttachableClosedBoltWeapon gun;
		FVRPhysicalObject knife;
		UnderbarrelMagLatch latch = MakeLatchedGun(out gun, out knife);
		Strike(latch, speed);
		Assert.Equal(ejects, gun.Magazine == null);
	}

	/// <summary>
	/// After an ejecting strike and a reload, a second strike at once does nothing, while one after
	/// 0.3 s ejects again.
	/// </summary>
	[Theory]
	[InlineData(0f, false)]
	[InlineData(0.3f, true)]
	public void MagLatch_RestsAQuarterSecondAfterARelease(float wait, bool ejectsAgain)
	{
		Host.Reset();
		AttachableClosedBoltWeapon gun;
		FVRPhysicalObject knife;
		UnderbarrelMagLatch latch = MakeLatchedGun(out gun, out knife);
		Strike(latch, 0.5f);
		gun.LoadMag(MakeMag(5, RightPos));
		Host.RunSeconds(wait);
		Strike(latch, 0.5f);
		Assert.Equal(ejectsAgain, gun.Magazine == null);
	}

	[Fact]
	public void MGHandle_HeldFixesTheHingeAndSwapsRenderers_LetGoTheJointSwingsAgain()
	{
		Host.Reset();
		Player.Create();
		FVRFireArm rifle = MakeRifle<FVRFireArm>();
		// The MG mount is a bare attachment with a handle 5 cm below it and a waggle hinge in
		// manual mode.
		GameObject root = Root("MGMount", LeftPos);
		FVRFireArmAttachment mount = root.AddComponent<FVRFireArmAttachment>();
		MeltaLia.AttachableMGHandle handle = Add<MeltaLia.AttachableMGHandle>("Handle", root.transform, new Vector3(0f, -0.05f, 0f));
		handle.Attachment = mount;
		handle.GrabEuler = new Vector3(30f, 0f, 0f);
		handle.Waggle = Add<WaggleJoint>("Hinge", root.transform, new Vector3(0f, -0.02f, 0f));
		handle.Waggle.ManualExecution = true;
		handle.Waggle.hingeGraphic = Part("HingeGeo", handle.Waggle.transform, Vector3.zero);
		Renderer held = Add<MeshRenderer>("HeldGeo", root.transform, Vector3.zero);
		Renderer loose = Add<MeshRenderer>("LooseGeo", root.transform, Vector3.zero);
		// The held renderer starts off, so the swap on grab shows as it turning on and the loose
		// one turning off.
		held.enabled = false;
		handle.RenderersEnableWhenHeld = new[] { held };
		handle.RenderersDisableWhenHeld = new[] { loose };
		root.SetActive(true);
		Player.Grab(Player.Right, rifle);
		Player.Grab(Player.Left, mount);
		PutAt(Player.Left, MountOf(rifle, "UnderMount").transform.position);
		// Mounted and left for 0.3 s, the hinge graphic hangs, its forward pointing mostly down.
		Host.RunSeconds(0.3f);
		Transform geo = handle.Waggle.hingeGraphic;
		Assert.True(geo.forward.y < -0.5f);

		// Held for three steps, the hinge graphic takes GrabEuler, 30° on X, to within 0.001°, and
		// the renderers swap.
		Player.Grab(Player.Left, handle);
		Host.Step(3);
		Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(30f, 0f, 0f), geo.localRotation), 3);
		Assert.True(held.enabled);
		Assert.False(loose.enabled);

		// Released, the renderers swap back and ManualExecution stays on. The graphic has not
		// dropped yet, and 0.3 s later it hangs again.
		Player.Release(Player.Left);
		Host.Step();
		Assert.False(held.enabled);
		Assert.True(loose.enabled);
		Assert.True(handle.Waggle.ManualExecution);
		Assert.True(geo.forward.y > -0.2f);
		Host.RunSeconds(0.3f);
		Assert.True(geo.forward.y < -0.5f);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(0.5f, false)]
	public void MGHandle_AutoRevertEndsTheHeldLookAfterItsTime(float autoRevert, bool stillHeldLook)
	{
		// AutoRevertSeconds 0.5: after 1 s the hand still holds the handle, yet the held renderer
		// is already off again.
		Host.Reset();
		Player.Create();
		GameObject root = Root("MGMount", RightPos);
		FVRFireArmAttachment mount = root.AddComponent<FVRFireArmAttachment>();
		MeltaLia.AttachableMGHandle handle = Add<MeltaLia.AttachableMGHandle>("Handle", root.transform, new Vector3(0f, -0.05f, 0f));
		handle.Attachment = mount;
		handle.AutoRevertSeconds = autoRevert;
		Renderer held = Add<MeshRenderer>("HeldGeo", root.transform, Vector3.zero);
		handle.RenderersEnableWhenHeld = new[] { held };
		root.SetActive(true);
		Player.Grab(Player.Right, mount);
		Player.Grab(Player.Left, handle);
		Host.RunSeconds(1f);
		Assert.True(handle.IsHeld);
		Assert.Equal(stillHeldLook, held.enabled);
	}
}
