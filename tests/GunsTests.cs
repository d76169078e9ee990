// Issue 7's jobs: the Lawgiver, the manual-hammer bolt rifle, the baffle suppressor, the bolt speed switch, the closed-bolt
// mag release, the infinite-ammo attachment, the attachable stock fix and the belt magazine visual.
using System.Linq;
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using Xunit;

public class GunsTests
{
	/// <summary>
	/// Shared spawn point for the guns. With no rotation set, local +Z offsets add straight onto z,
	/// so a muzzle 0.2 m ahead sits at (0.25, 1.2, 0.65), which is the point the unsuppressed AI
	/// line reports.
	/// </summary>
	static readonly Vector3 GunPos = new Vector3(0.25f, 1.2f, 0.45f);

	// Made inactive, so the caller sets fields before Awake runs (On(...) wakes it).
	static T Make<T>(string name, Vector3 pos, Transform parent = null) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		// Parenting with worldPositionStays false comes before the position is set, so pos is
		// always taken as world space, even when a parent is given.
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.position = pos;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Activating the object is what runs Awake. Call this last, after every field the component
	/// reads at startup has been set. It returns the same component so calls can be chained.
	/// </summary>
	static T On<T>(T c) where T : Component
	{
		c.gameObject.SetActive(true);
		return c;
	}

	/// <summary>
	/// Adds a bare child at a local offset from its parent. Later lookups such as transform.Find
	/// use the given name, so names must be unique per parent.
	/// </summary>
	static Transform Part(string name, Transform parent, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	/// <summary>
	/// The magazine is woken before capacity is set and rounds are added, so rounds go in through
	/// AddRound. For example, MakeMag("Mag", p, 3) gives a magazine of capacity 10 holding 3.
	/// </summary>
	static FVRFireArmMagazine MakeMag(string name, Vector3 pos, int rounds, int capacity = 10)
	{
		FVRFireArmMagazine mag = On(Make<FVRFireArmMagazine>(name, pos));
		mag.m_capacity = capacity;
		for (int i = 0; i < rounds; i++) mag.AddRound(FireArmRoundClass.None);
		return mag;
	}

	static FVRFireArmAttachmentMount MakeMount(string name, FVRPhysicalObject on, Vector3 local)
	{
		// The mount is a named child of the object. Mount(...) finds it again by that name, so
		// "Rail" and "StockMount" must match here and there.
		return Part(name, on.transform, local).gameObject.AddComponent<FVRFireArmAttachmentMount>();
	}

	// The hand brings what it holds to the point and lets go there.
	static void PutAt(FVRViveHand hand, Vector3 point)
	{
		hand.transform.position = point;
		// A step with the hand at the point comes before letting go, and another step after it, so
		// the release has taken effect before the caller asserts.
		Host.Step();
		Player.Release(hand);
		Host.Step();
	}

	/// <summary>
	/// Counts matching log lines, not occurrences. It matches on a substring, so longer lines
	/// containing the text are counted too.
	/// </summary>
	static int Count(string part) { return Host.Lines.Count(l => l.Contains(part)); }

	static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
	{
		// The failure message prints both vectors, so a wrong position shows up directly.
		Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + " got " + actual);
	}

	// A Lawgiver facing +Z: muzzle 0.2 m ahead, magazine mount 0.1 m below, cover hinged on X, one object shown while open.
	static Lawgiver MakeLawgiver()
	{
		Lawgiver gun = Make<Lawgiver>("Lawgiver", GunPos);
		// MagLifter_PointB is the lifter height the touchpad test expects while the cover is open.
		// It is 0 while closed.
		gun.Chamber = Part("Chamber", gun.transform, Vector3.zero).gameObject.AddComponent<FVRFireArmChamber>();
		gun.MuzzlePos = Part("Muzzle", gun.transform, new Vector3(0f, 0f, 0.2f));
		gun.MagMountOverride = Part("MagMount", gun.transform, new Vector3(0f, -0.1f, 0f));
		gun.DustCover = Part("DustCover", gun.transform, new Vector3(0f, 0.03f, 0f));
		gun.MagLifter = Part("MagLifter", gun.transform, Vector3.zero);
		gun.MagLifter_PointB = 0.02f;
		// The first open object's activeSelf is what the tests read as "cover is open".
		gun.DustCoverOpenObjects = new[] { Part("GrabTrigger", gun.transform, Vector3.zero).gameObject };
		gun.DustCoverOpenSound = new AudioEvent();
		gun.DustCoverCloseSound = new AudioEvent();
		return On(gun);
	}

	// Held in the right hand (streamlined controls) and loaded with a magazine of the given rounds by the left hand.
	static Lawgiver HeldLoadedLawgiver(int rounds)
	{
		// The order matters. With streamlined controls the AX button opens the cover, and 0.6 s
		// lets it finish. Only then is the magazine brought to the mount. The second 0.6 s lets
		// the cover close and a round chamber. With 3 rounds this leaves the chamber full and 2 in
		// the magazine. With 0 rounds the cover stays open.
		Lawgiver gun = MakeLawgiver();
		FVRViveHand right = Player.Right;
		right.IsInStreamlinedMode = true;
		Player.Grab(right, gun);
		Player.Grab(Player.Left, MakeMag("Mag", new Vector3(-0.25f, 1.2f, 0.45f), rounds));
		right.Input.AXButtonDown = true;
		Host.RunSeconds(0.6f);
		Player.Left.transform.position = gun.MagMountOverride.position;
		Host.RunSeconds(0.6f);
		return gun;
	}

	static void PullTrigger(FVRViveHand hand, float seconds = 0.2f)
	{
		hand.Input.TriggerFloat = 1f;
		Host.RunSeconds(seconds);
		hand.Input.TriggerFloat = 0f;
		Host.Step();
	}

	[Fact]
	public void Lawgiver_CoverOpensTakesMagClosesAndFiresAfterDelay()
	{
		Host.Reset();
		Player.Create();
		FVRViveHand right = Player.Right, left = Player.Left;
		Lawgiver gun = MakeLawgiver();
		FVRFireArmMagazine mag = MakeMag("Mag", new Vector3(-0.25f, 1.2f, 0.45f), 3);
		right.IsInStreamlinedMode = true;
		Player.Grab(right, gun);
		Player.Grab(left, mag);

		// With the cover still closed the mount does not take the magazine: it stays in the left
		// hand.
		left.transform.position = gun.MagMountOverride.position;
		Host.Step(3);
		Assert.Null(gun.Magazine);
		Assert.Same(mag, left.CurrentInteractable);

		// The magazine is moved away before the cover opens, so the insertion below happens only
		// once the cover is open.
		left.transform.position = new Vector3(-0.25f, 1.2f, 0.45f);
		right.Input.AXButtonDown = true;
		Host.RunSeconds(0.6f);
		// Open means the cover is turned 90 degrees about local X, checked to 2 decimals.
		Assert.Equal(90f, gun.DustCover.localEulerAngles.x, 2);
		Assert.True(gun.DustCoverOpenObjects[0].activeSelf);

		// Two steps at the mount are enough for the gun to take the magazine and empty the left
		// hand.
		left.transform.position = gun.MagMountOverride.position;
		Host.Step(2);
		Assert.Same(mag, gun.Magazine);
		Assert.Null(left.CurrentInteractable);
		// After 0.6 s the cover is back at 0 and its open objects are hidden. One round is
		// chambered (3 to 2) and the magazine sits exactly at the mount point.
		Host.RunSeconds(0.6f);
		Assert.Equal(0f, gun.DustCover.localEulerAngles.x, 2);
		Assert.False(gun.DustCoverOpenObjects[0].activeSelf);
		Assert.True(gun.Chamber.IsFull);
		Assert.Equal(2, mag.m_numRounds);
		AssertNear(gun.MagMountOverride.position, mag.transform.position);

		// With the trigger held there is no shot at 0.1 s and one shot by 0.16 s, so the firing
		// delay falls between those times. The shot logs a gunshot sound and recoil, then chambers
		// the next round: 2 to 1.
		right.Input.TriggerFloat = 1f;
		Host.RunSeconds(0.1f);
		Assert.Equal(0, Count("Lawgiver fires"));
		Host.RunSeconds(0.06f);
		Assert.Equal(1, Count("Lawgiver fires"));
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: Lawgiver gunshot"));
		Assert.Contains(Host.Lines, l => l.StartsWith("Recoil: Lawgiver"));
		Assert.True(gun.Chamber.IsFull);
		Assert.Equal(1, mag.m_numRounds);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Only a full downward press opens the cover. A press up (y = 1) or a shallow press down (y =
	/// -0.1) does not.
	/// </summary>
	[Theory]
	[InlineData(0f, -1f, true)]
	[InlineData(0f, 1f, false)]
	[InlineData(0f, -0.1f, false)]
	public void Lawgiver_TouchpadDownOpensCoverOnlyWhenPressedDown(float x, float y, bool opens)
	{
		Host.Reset();
		Player.Create();
		Lawgiver gun = MakeLawgiver();
		FVRViveHand right = Player.Right;
		Player.Grab(right, gun);
		right.Input.TouchpadAxes = new Vector2(x, y);
		right.Input.TouchpadDown = true;
		// 0.6 s covers the cover's movement. The lifter ends at 0.02 when open and stays at 0
		// otherwise.
		Host.RunSeconds(0.6f);
		Assert.Equal(opens, gun.DustCoverOpenObjects[0].activeSelf);
		Assert.Equal(opens ? 0.02f : 0f, gun.MagLifter.localPosition.y, 4);
	}

	[Fact]
	public void Lawgiver_TriggerFiresOncePerPullAndNotWithCoverOpen()
	{
		Host.Reset();
		Player.Create();
		Lawgiver gun = HeldLoadedLawgiver(5);
		FVRViveHand right = Player.Right;
		// Holding the trigger for 0.6 s gives exactly one shot, so each pull fires once.
		right.Input.TriggerFloat = 1f;
		Host.RunSeconds(0.6f);
		Assert.Equal(1, Count("Lawgiver fires"));
		// Easing the trigger to 0.3 already counts as a reset, which plays TriggerReset. The next
		// full pull then fires again.
		right.Input.TriggerFloat = 0.3f;
		Host.Step();
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: Lawgiver TriggerReset"));
		PullTrigger(right);
		Assert.Equal(2, Count("Lawgiver fires"));

		// The AX button opens the cover again. A pull with the cover open does not fire, and the
		// chamber stays loaded.
		right.Input.AXButtonDown = true;
		Host.RunSeconds(0.6f);
		PullTrigger(right);
		Assert.Equal(2, Count("Lawgiver fires"));
		Assert.True(gun.Chamber.IsFull);
	}

	[Fact]
	public void Lawgiver_EmptyMagLeavesCoverOpenAndNothingToFire()
	{
		Host.Reset();
		Player.Create();
		// A zero-round magazine is still accepted, but nothing is chambered and the cover stays
		// open.
		Lawgiver gun = HeldLoadedLawgiver(0);
		Assert.NotNull(gun.Magazine);
		Assert.True(gun.DustCoverOpenObjects[0].activeSelf);
		Assert.False(gun.Chamber.IsFull);
		PullTrigger(Player.Right);
		Assert.Equal(0, Count("Lawgiver fires"));
	}

	[Fact]
	public void Lawgiver_InfiniteAmmoKeepsChamberAndMagazine()
	{
		Host.Reset();
		Player.Create();
		// The scene's infinite ammo setting is switched on before the gun is built. Loading still
		// moves one round (3 to 2), but the two shots leave the chamber full and unspent and the
		// magazine at 2.
		GM.CurrentSceneSettings.IsAmmoInfinite = true;
		Lawgiver gun = HeldLoadedLawgiver(3);
		PullTrigger(Player.Right);
		PullTrigger(Player.Right);
		Assert.Equal(2, Count("Lawgiver fires"));
		Assert.True(gun.Chamber.IsFull);
		Assert.False(gun.Chamber.IsSpent);
		Assert.Equal(2, gun.Magazine.m_numRounds);
	}

	// A rifle facing +Z with its bolt closed; the bolt travels 0.1 m back; hammer poses 0 / 0.5 / 1 on local z.
	static ManualHammerBoltActionRifle MakeRifle(bool rotation = false)
	{
		ManualHammerBoltActionRifle rifle = Make<ManualHammerBoltActionRifle>("Rifle", GunPos);
		rifle.Chamber = Part("Chamber", rifle.transform, Vector3.zero).gameObject.AddComponent<FVRFireArmChamber>();
		rifle.MuzzlePos = Part("Muzzle", rifle.transform, new Vector3(0f, 0f, 0.6f));
		rifle.MagazineMountPos = Part("MagWell", rifle.transform, new Vector3(0f, -0.08f, 0f));
		rifle.UsesMagazines = true;
		rifle.Hammer = Part("Hammer", rifle.transform, new Vector3(0f, 0.02f, -0.15f));
		rifle.HasVisualHammer = true;
		rifle.HammerUncocked = 0f;
		rifle.HammerCocked = 1f;
		rifle.HammerUsesRotation = rotation;
		// The handle's forward point is at the handle itself, so the bolt starts closed.
		// Point_Rear is 0.1 m behind.
		BoltActionRifle_Handle handle = Part("BoltHandle", rifle.transform, new Vector3(0.05f, 0.02f, -0.1f)).gameObject.AddComponent<BoltActionRifle_Handle>();
		handle.Rifle = rifle;
		handle.Point_Forward = Part("BoltFore", rifle.transform, new Vector3(0.05f, 0.02f, -0.1f));
		handle.Point_Rear = Part("BoltRear", rifle.transform, new Vector3(0.05f, 0.02f, -0.2f));
		return On(rifle);
	}

	/// <summary>
	/// Returns the first handle found among the rifle's children. Each rifle here has exactly one.
	/// </summary>
	static BoltActionRifle_Handle Handle(BoltActionRifle rifle) { return rifle.GetComponentInChildren<BoltActionRifle_Handle>(); }

	// The left hand works the bolt back and forward and lets go at the front.
	static void CycleBolt(BoltActionRifle rifle)
	{
		// Grab, pull to the rear point, step, push to the front point, step, then let go. Each
		// move needs its own step to be seen.
		BoltActionRifle_Handle handle = Handle(rifle);
		Player.Grab(Player.Left, handle);
		Player.Left.transform.position = handle.Point_Rear.position;
		Host.Step();
		Player.Left.transform.position = handle.Point_Forward.position;
		Host.Step();
		Player.Release(Player.Left);
		Host.Step();
	}

	static ManualHammerBoltActionRifle HeldLoadedRifle(bool rotation = false)
	{
		// The 5-round magazine goes in with the bolt closed. The first CycleBolt then chambers a
		// round and leaves the bolt forward.
		ManualHammerBoltActionRifle rifle = MakeRifle(rotation);
		Player.Right.IsInStreamlinedMode = true;
		Player.Grab(Player.Right, rifle);
		Player.Grab(Player.Left, MakeMag("Mag", new Vector3(-0.25f, 1.2f, 0.45f), 5));
		Player.Left.transform.position = rifle.MagazineMountPos.position;
		Host.Step(2);
		CycleBolt(rifle);
		return rifle;
	}

	[Fact]
	public void ManualHammerRifle_ClosingHalfCocksAndOnlyFullCockFires()
	{
		Host.Reset();
		Player.Create();
		ManualHammerBoltActionRifle rifle = HeldLoadedRifle();
		FVRViveHand right = Player.Right;
		Assert.NotNull(rifle.Magazine);
		Assert.True(rifle.Chamber.IsFull);
		Assert.Equal(BoltActionRifle_Handle.BoltActionHandleState.Forward, rifle.CurBoltHandleState);
		// Closing the bolt leaves the hammer at half cock: not counted as cocked, with z at 0.5,
		// midway between HammerUncocked 0 and HammerCocked 1.
		Assert.False(rifle.IsHammerCocked);
		Assert.Equal(0.5f, rifle.Hammer.localPosition.z, 3);

		// At half cock a full trigger press does not fire.
		right.Input.TriggerDown = true;
		right.Input.TriggerFloat = 1f;
		Host.Step();
		right.Input.TriggerFloat = 0f;
		Host.Step();
		Assert.Equal(0, Count("Rifle fires"));

		// With streamlined controls the AX button cocks the hammer fully. 0.5 s lets it reach z =
		// 1.
		right.Input.AXButtonDown = true;
		Host.RunSeconds(0.5f);
		Assert.True(rifle.IsHammerCocked);
		Assert.Equal(1f, rifle.Hammer.localPosition.z, 2);

		// From full cock the trigger fires once, the hammer is no longer cocked and the case is
		// spent. 0.5 s later the hammer rests at 0, fully down rather than at half cock.
		right.Input.TriggerDown = true;
		Host.Step();
		Assert.Equal(1, Count("Rifle fires"));
		Assert.False(rifle.IsHammerCocked);
		Assert.True(rifle.Chamber.IsSpent);
		Host.RunSeconds(0.5f);
		Assert.Equal(0f, rifle.Hammer.localPosition.z, 2);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Without streamlined controls the touchpad pressed down cocks the hammer, and pressed right
	/// does not.
	/// </summary>
	[Theory]
	[InlineData(0f, -1f, true)]
	[InlineData(1f, 0f, false)]
	public void ManualHammerRifle_TouchpadDownCocks(float x, float y, bool cocks)
	{
		Host.Reset();
		Player.Create();
		ManualHammerBoltActionRifle rifle = HeldLoadedRifle();
		FVRViveHand right = Player.Right;
		// Streamlined mode is turned off so the touchpad, not the AX button, is the control being
		// read.
		right.IsInStreamlinedMode = false;
		right.Input.TouchpadAxes = new Vector2(x, y);
		right.Input.TouchpadDown = true;
		Host.Step();
		Assert.Equal(cocks, rifle.IsHammerCocked);
	}

	[Fact]
	public void ManualHammerRifle_NoCockingWithBoltOpenAndBoltCycleEjectsSpentCase()
	{
		Host.Reset();
		Player.Create();
		ManualHammerBoltActionRifle rifle = HeldLoadedRifle();
		BoltActionRifle_Handle handle = Handle(rifle);
		Player.Grab(Player.Left, handle);
		// With the bolt held halfway the handle state is Mid, and the AX cock is refused.
		Player.Left.transform.position = Vector3.Lerp(handle.Point_Forward.position, handle.Point_Rear.position, 0.5f);
		Player.Right.Input.AXButtonDown = true;
		Host.Step();
		Assert.Equal(BoltActionRifle_Handle.BoltActionHandleState.Mid, rifle.CurBoltHandleState);
		Assert.False(rifle.IsHammerCocked);
		Player.Release(Player.Left);

		// After another full cycle, a cock and a shot, the magazine holds 3. The next cycle swaps
		// the spent case for a live round and takes the magazine to 2.
		CycleBolt(rifle);
		Player.Right.Input.AXButtonDown = true;
		Host.Step();
		Player.Right.Input.TriggerDown = true;
		Host.Step();
		Assert.True(rifle.Chamber.IsSpent);
		Assert.Equal(3, rifle.Magazine.m_numRounds);
		CycleBolt(rifle);
		Assert.True(rifle.Chamber.IsFull);
		Assert.False(rifle.Chamber.IsSpent);
		Assert.Equal(2, rifle.Magazine.m_numRounds);
	}

	[Fact]
	public void ManualHammerRifle_RotatingHammerShowsHalfCockAngle()
	{
		Host.Reset();
		Player.Create();
		ManualHammerBoltActionRifle rifle = HeldLoadedRifle(true);
		// With HammerUsesRotation the half-cock pose is 30 degrees about local z. After cocking it
		// is 60 degrees.
		Assert.Equal(30f, rifle.Hammer.localEulerAngles.z, 2);
		Player.Right.Input.AXButtonDown = true;
		Host.RunSeconds(0.6f);
		Assert.Equal(60f, rifle.Hammer.localEulerAngles.z, 1);
	}

	// A baffle suppressor with a 3-shot life, muzzle 0.15 m ahead, intact/broken visuals and debris.
	static BaffleSuppressor MakeBaffle(float autoRepair = 0f)
	{
		BaffleSuppressor s = Make<BaffleSuppressor>("Baffle", new Vector3(-0.25f, 1.2f, 0.45f));
		s.Muzzle = Part("BaffleMuzzle", s.transform, new Vector3(0f, 0f, 0.15f));
		s.IntactVisual = Part("Intact", s.transform, Vector3.zero).gameObject;
		s.BrokenVisual = Part("Broken", s.transform, Vector3.zero).gameObject;
		s.HoleVisual = Part("Hole", s.transform, Vector3.zero);
		s.SuppressedShotClip = new AudioClip { name = "baffle shot" };
		s.BreakClip = new AudioClip { name = "baffle break" };
		s.DebrisPrefab = Host.AsPrefab(new GameObject("Debris"));
		// The baffle starts whole at 3 of 3. Each suppressed shot takes one.
		s.MaxIntegrity = 3;
		s.Integrity = 3;
		// 0 is used by most cases here. The auto-repair case passes 2 seconds.
		s.AutoRepairAfterSeconds = autoRepair;
		return On(s);
	}

	static BaffleSuppressor MountedBaffle(Lawgiver gun, float autoRepair = 0f)
	{
		// The mount sits at the gun's muzzle (0.2 m ahead). The baffle's own muzzle is 0.15 m
		// further on, at z = 0.45 + 0.2 + 0.15 = 0.8.
		FVRFireArmAttachmentMount mount = MakeMount("MuzzleMount", gun, new Vector3(0f, 0f, 0.2f));
		BaffleSuppressor s = MakeBaffle(autoRepair);
		Player.Grab(Player.Left, s);
		PutAt(Player.Left, mount.transform.position);
		return s;
	}

	[Fact]
	public void BaffleSuppressor_QuietsShotsWearsOutAndBreaks()
	{
		Host.Reset();
		Player.Create();
		Lawgiver gun = HeldLoadedLawgiver(8);
		// An unsuppressed shot is taken first as the reference. Its AI line is at the gun's
		// muzzle, z 0.65.
		PullTrigger(Player.Right);
		Assert.Contains("AI: hears loudness 150 out to 150 m at (0.25, 1.20, 0.65)", Host.Lines);

		BaffleSuppressor s = MountedBaffle(gun);
		// Once mounted, the gun reports the baffle as its suppressor and its muzzle moves to the
		// baffle's muzzle at z 0.8.
		Assert.Same(s, gun.CurrentSuppressor);
		AssertNear(new Vector3(0.25f, 1.2f, 0.8f), gun.GetMuzzle().position);
		// The log is cleared so the checks below see only the suppressed shot.
		Host.Lines.Clear();
		PullTrigger(Player.Right);
		Assert.Contains("Sound: plays baffle shot at (0.25, 1.20, 0.80) (volume 0.12)", Host.Lines);
		Assert.Contains("AI: hears loudness 0.12 out to 0.06 m at (0.25, 1.20, 0.80)", Host.Lines);
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: Lawgiver suppressed gunshot"));
		// One suppressed shot takes integrity from 3 to 2.
		Assert.Equal(2, s.Integrity);

		// Two more shots reach 0 and break the baffle. The break sound is logged at z 0.65, the
		// visuals swap, and one debris copy appears at the baffle muzzle, z 0.8.
		PullTrigger(Player.Right);
		PullTrigger(Player.Right);
		Assert.True(s.IsBroken);
		Assert.Contains("Sound: plays baffle break at (0.25, 1.20, 0.65)", Host.Lines);
		Assert.False(s.IntactVisual.activeSelf);
		Assert.True(s.BrokenVisual.activeSelf);
		AssertNear(new Vector3(0.25f, 1.2f, 0.8f), Object.FindObjectsOfType<Transform>().First(t => t.name == "Debris(Clone)").position);

		Host.Lines.Clear();
		// When broken there is no baffle shot sound. The AI line stays at z 0.8 with a different
		// loudness and range.
		PullTrigger(Player.Right);
		Assert.DoesNotContain(Host.Lines, l => l.Contains("baffle shot"));
		Assert.Contains("AI: hears loudness 1 out to 0.5 m at (0.25, 1.20, 0.80)", Host.Lines);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void BaffleSuppressor_WornBafflesGetLouderAndHoleGrows()
	{
		Host.Reset();
		Player.Create();
		Lawgiver gun = HeldLoadedLawgiver(8);
		BaffleSuppressor s = MountedBaffle(gun);
		// After two shots integrity is 1. The logged baffle shot volume is 0.413, against 0.12 for
		// the first shot, and the hole has grown to 2/3 scale.
		PullTrigger(Player.Right);
		PullTrigger(Player.Right);
		Host.RunSeconds(0.2f);
		Assert.Contains("Sound: plays baffle shot at (0.25, 1.20, 0.80) (volume 0.413)", Host.Lines);
		Assert.Equal(2f / 3f, s.HoleVisual.localScale.x, 3);
	}

	[Fact]
	public void BaffleSuppressor_AutoRepairRestoresAfterItsTime()
	{
		Host.Reset();
		Player.Create();
		Lawgiver gun = HeldLoadedLawgiver(8);
		BaffleSuppressor s = MountedBaffle(gun, 2f);
		// Three shots break it. With AutoRepairAfterSeconds at 2 it is still broken at 1.5 s and
		// restored by 2.1 s: back to MaxIntegrity 3 with the intact visual shown.
		for (int i = 0; i < 3; i++) PullTrigger(Player.Right);
		Assert.True(s.IsBroken);
		Host.RunSeconds(1.5f);
		Assert.True(s.IsBroken);
		Host.RunSeconds(0.6f);
		Assert.False(s.IsBroken);
		Assert.Equal(3, s.Integrity);
		Assert.True(s.IntactVisual.activeSelf);
	}

	// A kit with a bolt speed switch (slow values 2 / 1.5 / 1, handle 1) on an attachment, and its switch lever.
	static BoltSpeedSwitch MakeSwitchKit(BoltSpeedSwitch.CapType cap = BoltSpeedSwitch.CapType.SetTo)
	{
		FVRFireArmAttachment kit = Make<FVRFireArmAttachment>("SpeedKit", new Vector3(-0.25f, 1.2f, 0.45f));
		// The switch is a child of the kit attachment, and the lever geometry is a child of the
		// switch. The lever's z angle shows which position it is in.
		BoltSpeedSwitch sw = Part("Switch", kit.transform, new Vector3(0f, 0.02f, 0f)).gameObject.AddComponent<BoltSpeedSwitch>();
		sw.SwitchGeo = Part("Lever", sw.transform, Vector3.zero);
		// SetTo replaces the weapon's values with the ones below, and AddTo adds them on.
		sw.BoltSpeedModifierType = cap;
		sw.ChangesBoltSpeedForward = sw.ChangesBoltSpeedRearward = sw.ChangesBoltSpeedStiffness = true;
		sw.BoltSpeedForward = 2f;
		sw.BoltSpeedBackwards = 1.5f;
		sw.BoltSpringStiffness = 1f;
		sw.ChangesHandleSpeed = true;
		sw.HandleSpeedForward = 1f;
		On(kit);
		return sw;
	}

	static ClosedBoltWeapon MakeClosedBolt()
	{
		ClosedBoltWeapon gun = Make<ClosedBoltWeapon>("Carbine", GunPos);
		gun.Bolt = Part("Bolt", gun.transform, Vector3.zero).gameObject.AddComponent<ClosedBolt_X>();
		// Original values are forward 10, rearward 8, stiffness 5 and handle forward 3. Flipping
		// back or removing the kit must restore these.
		gun.Bolt.Speed_Forward = 10f;
		gun.Bolt.Speed_Rearward = 8f;
		gun.Bolt.SpringStiffness = 5f;
		ClosedBoltHandle handle = Part("Handle", gun.transform, new Vector3(0f, 0.03f, 0f)).gameObject.AddComponent<ClosedBoltHandle>();
		handle.Speed_Forward = 3f;
		gun.MagazineMountPos = Part("MagWell", gun.transform, new Vector3(0f, -0.08f, 0f));
		gun.UsesMagazines = true;
		// Kinematic, so an unheld gun stays where it was built. The rail sits 0.05 m up and 0.1 m
		// ahead.
		On(gun).GetComponent<Rigidbody>().isKinematic = true;
		MakeMount("Rail", gun, new Vector3(0f, 0.05f, 0.1f));
		return gun;
	}

	static void Mount(FVRFireArmAttachment att, FVRFireArm gun, string mountName)
	{
		// The left hand carries the attachment to the named mount child and lets go there.
		Player.Grab(Player.Left, att);
		PutAt(Player.Left, gun.transform.Find(mountName).position);
	}

	[Fact]
	public void BoltSpeedSwitch_FlipSetsSlowSpeedsAndFlipBackRestores()
	{
		Host.Reset();
		Player.Create();
		ClosedBoltWeapon gun = MakeClosedBolt();
		BoltSpeedSwitch sw = MakeSwitchKit();
		Mount(sw.GetComponentInParent<FVRFireArmAttachment>(), gun, "Rail");
		Assert.Equal(10f, gun.Bolt.Speed_Forward);

		// The first press applies the SetTo values: 10 to 2, 8 to 1.5, 5 to 1, handle 3 to 1. The
		// lever turns to 90 degrees, and the pressing left hand gets a haptic buzz.
		Player.Press(Player.Left, sw);
		Host.RunSeconds(0.2f);
		Assert.Equal(2f, gun.Bolt.Speed_Forward);
		Assert.Equal(1.5f, gun.Bolt.Speed_Rearward);
		Assert.Equal(1f, gun.Bolt.SpringStiffness);
		Assert.Equal(1f, gun.GetComponentInChildren<ClosedBoltHandle>().Speed_Forward);
		Assert.Equal(90f, sw.SwitchGeo.localEulerAngles.z, 2);
		Assert.Contains("Haptics: left hand buzz", Host.Lines);

		// The second press brings back every original value and returns the lever to 0.
		Player.Press(Player.Left, sw);
		Host.RunSeconds(0.2f);
		Assert.Equal(10f, gun.Bolt.Speed_Forward);
		Assert.Equal(8f, gun.Bolt.Speed_Rearward);
		Assert.Equal(5f, gun.Bolt.SpringStiffness);
		Assert.Equal(3f, gun.GetComponentInChildren<ClosedBoltHandle>().Speed_Forward);
		Assert.Equal(0f, sw.SwitchGeo.localEulerAngles.z, 2);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData("handgun")]
	[InlineData("openbolt")]
	public void BoltSpeedSwitch_WorksOnSlidesAndOpenBolts(string kind)
	{
		Host.Reset();
		Player.Create();
		FVRFireArm gun;
		System.Func<float> forward;
		// The same switch also drives a handgun slide and an open-bolt bolt. Only forward speed is
		// checked here, going 7 to 2 to 7. There is no wait, so each press takes effect at once.
		if (kind == "handgun")
		{
			Handgun h = Make<Handgun>("Pistol", GunPos);
			h.Slide = Part("Slide", h.transform, Vector3.zero).gameObject.AddComponent<HandgunSlide_X>();
			h.Slide.Speed_Forward = 7f;
			forward = () => h.Slide.Speed_Forward;
			gun = h;
		}
		else
		{
			OpenBoltReceiver o = Make<OpenBoltReceiver>("SMG", GunPos);
			o.Bolt = Part("Bolt", o.transform, Vector3.zero).gameObject.AddComponent<OpenBoltReceiverBolt_X>();
			o.Bolt.BoltSpeed_Forward = 7f;
			forward = () => o.Bolt.BoltSpeed_Forward;
			gun = o;
		}
		On(gun).GetComponent<Rigidbody>().isKinematic = true;
		MakeMount("Rail", gun, new Vector3(0f, 0.05f, 0.1f));
		BoltSpeedSwitch sw = MakeSwitchKit();
		Mount(sw.GetComponentInParent<FVRFireArmAttachment>(), gun, "Rail");
		Player.Press(Player.Left, sw);
		Assert.Equal(2f, forward());
		Player.Press(Player.Left, sw);
		Assert.Equal(7f, forward());
	}

	[Fact]
	public void BoltSpeedSwitch_AddToAddsAndTakingKitOffRestores()
	{
		Host.Reset();
		Player.Create();
		ClosedBoltWeapon gun = MakeClosedBolt();
		BoltSpeedSwitch sw = MakeSwitchKit(BoltSpeedSwitch.CapType.AddTo);
		FVRFireArmAttachment kit = sw.GetComponentInParent<FVRFireArmAttachment>();
		// A press while the kit is not mounted leaves the gun at 10.
		Player.Press(Player.Left, sw);
		Assert.Equal(10f, gun.Bolt.Speed_Forward);

		Mount(kit, gun, "Rail");
		// AddTo once mounted: forward 10 + 2 = 12, rearward 8 + 1.5 = 9.5, handle 3 + 1 = 4.
		Player.Press(Player.Left, sw);
		Assert.Equal(12f, gun.Bolt.Speed_Forward);
		Assert.Equal(9.5f, gun.Bolt.Speed_Rearward);
		Assert.Equal(4f, gun.GetComponentInChildren<ClosedBoltHandle>().Speed_Forward);

		// Grabbing the kit off the rail clears curMount within one step and puts back forward 10
		// and handle 3.
		Player.Grab(Player.Left, kit);
		Host.Step();
		Assert.Null(kit.curMount);
		Assert.Equal(10f, gun.Bolt.Speed_Forward);
		Assert.Equal(3f, gun.GetComponentInChildren<ClosedBoltHandle>().Speed_Forward);
	}

	static ClosedBoltMagRelease LoadedCarbineWithRelease(out ClosedBoltWeapon gun, out FVRFireArmMagazine mag)
	{
		gun = MakeClosedBolt();
		// The release is a child just below the gun, with Weapon wired by hand. The magazine is
		// then inserted by the left hand over two steps, which leaves that hand empty.
		ClosedBoltMagRelease release = Part("MagRelease", gun.transform, new Vector3(0f, -0.05f, 0.02f)).gameObject.AddComponent<ClosedBoltMagRelease>();
		release.Weapon = gun;
		mag = MakeMag("Mag", new Vector3(-0.25f, 1.2f, 0.45f), 5);
		Player.Grab(Player.Left, mag);
		Player.Left.transform.position = gun.MagazineMountPos.position;
		Host.Step(2);
		return release;
	}

	[Fact]
	public void ClosedBoltMagRelease_OtherHandPressEjectsMagazine()
	{
		Host.Reset();
		Player.Create();
		ClosedBoltWeapon gun;
		FVRFireArmMagazine mag;
		ClosedBoltMagRelease release = LoadedCarbineWithRelease(out gun, out mag);
		// The right hand holds the gun, so the left hand counts as the other hand.
		Player.Grab(Player.Right, gun);
		Assert.Same(mag, gun.Magazine);

		// A press from the other hand ejects the magazine: it is unparented, MagazineOut is
		// played, and it falls more than 0.2 m within 0.3 s.
		Player.Press(Player.Left, release);
		Assert.Null(gun.Magazine);
		Assert.Null(mag.transform.parent);
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: Carbine MagazineOut"));
		float y = mag.transform.position.y;
		Host.RunSeconds(0.3f);
		Assert.True(mag.transform.position.y < y - 0.2f);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// If the right hand holds the gun, a press from that same hand does not eject. If the gun is
	/// not held, a press does eject.
	/// </summary>
	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void ClosedBoltMagRelease_HoldingHandCannotEjectButUnheldGunCan(bool held, bool ejects)
	{
		Host.Reset();
		Player.Create();
		ClosedBoltWeapon gun;
		FVRFireArmMagazine mag;
		ClosedBoltMagRelease release = LoadedCarbineWithRelease(out gun, out mag);
		if (held) Player.Grab(Player.Right, gun);
		Player.Press(Player.Right, release);
		Assert.Equal(ejects, gun.Magazine == null);
	}

	static InfiniteAmmoAttachment MakeAmmoCharm()
	{
		return On(Make<InfiniteAmmoAttachment>("AmmoCharm", new Vector3(-0.25f, 1.2f, 0.45f)));
	}

	[Fact]
	public void InfiniteAmmoAttachment_HeldGunKeepsInfiniteAmmo()
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ClosedBoltWeapon gun = MakeClosedBolt();
		Player.Grab(Player.Right, gun);
		// The gun is held first, then the charm is mounted. The log is cleared so the counts cover
		// only the 3 s that follow.
		Mount(MakeAmmoCharm(), gun, "Rail");
		Host.Lines.Clear();
		Host.RunSeconds(3f);
		Assert.True(body.IsInfiniteAmmo);
		// Over 3 s the power is granted "for 1 s" 5 or 6 times, each paired with a hand-effect-off
		// line, and it never ends while held.
		Assert.InRange(Count("Player: power InfiniteAmmo (High) for 1 s"), 5, 6);
		Assert.Equal(Count("Player: power InfiniteAmmo (High) for 1 s"), Count("Player: power InfiniteAmmo hand effect off"));
		Assert.Equal(0, Count("InfiniteAmmo over"));

		// After letting go, within 1.1 s (just past one grant's length) the body loses infinite
		// ammo and "over" is logged once.
		Player.Release(Player.Right);
		Host.RunSeconds(1.1f);
		Assert.False(body.IsInfiniteAmmo);
		Assert.Equal(1, Count("Player: power InfiniteAmmo over"));
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// A charm mounted on an unheld gun, and a charm held in a hand next to a held gun, both fail
	/// to grant the power.
	/// </summary>
	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void InfiniteAmmoAttachment_NeedsMountedAndHeld(bool mounted, bool gunHeld)
	{
		Host.Reset();
		FVRPlayerBody body = Player.Create();
		ClosedBoltWeapon gun = MakeClosedBolt();
		InfiniteAmmoAttachment charm = MakeAmmoCharm();
		if (mounted) Mount(charm, gun, "Rail");
		else Player.Grab(Player.Left, charm);
		if (gunHeld) Player.Grab(Player.Right, gun);
		Host.RunSeconds(1f);
		Assert.False(body.IsInfiniteAmmo);
	}

	// A rifle with its own stock (or none), the stock fix on it, and a stock mount at its back.
	static FVRFireArm MakeStockRifle(bool ownStock, bool flag, Transform overridePos = null)
	{
		FVRFireArm rifle = Make<FVRFireArm>("Rifle", GunPos);
		// The rifle's own stock point, 0.3 m behind, exists only when ownStock is set. flag is the
		// starting HasActiveShoulderStock. AttachableStockFix is added while the object is still
		// inactive.
		if (ownStock) rifle.StockPos = Part("OwnStock", rifle.transform, new Vector3(0f, 0f, -0.3f));
		rifle.HasActiveShoulderStock = flag;
		rifle.gameObject.AddComponent<AttachableStockFix>();
		On(rifle);
		// The stock mount, 0.2 m behind, is added after the rifle wakes. Kinematic keeps the rifle
		// in place.
		MakeMount("StockMount", rifle, new Vector3(0f, 0f, -0.2f));
		rifle.GetComponent<Rigidbody>().isKinematic = true;
		return rifle;
	}

	static FVRFireArmAttachment MakeStock()
	{
		FVRFireArmAttachment att = Make<FVRFireArmAttachment>("FoldingStock", new Vector3(-0.25f, 1.2f, 0.45f));
		AttachableStock stock = att.gameObject.AddComponent<AttachableStock>();
		stock.Attachment = att;
		// ButtPad, 0.25 m behind the attachment, is the point the rifle's StockPos is expected to
		// take while it is mounted.
		stock.StockPoint = Part("ButtPad", att.transform, new Vector3(0f, 0f, -0.25f));
		return On(att);
	}

	[Fact]
	public void AttachableStockFix_RemovingStockBringsBackRiflesOwn()
	{
		Host.Reset();
		Player.Create();
		FVRFireArm rifle = MakeStockRifle(true, true);
		Transform own = rifle.StockPos;
		FVRFireArmAttachment stock = MakeStock();
		Mount(stock, rifle, "StockMount");
		// While mounted, the rifle's StockPos is the attachment's ButtPad.
		Assert.Same(stock.transform.Find("ButtPad"), rifle.StockPos);

		// Grabbing the stock off clears StockPos at once. After one step AttachableStockFix has
		// put the rifle's own stock point back, with HasActiveShoulderStock true.
		Player.Grab(Player.Left, stock);
		Assert.Null(rifle.StockPos);
		Host.Step();
		Assert.Same(own, rifle.StockPos);
		Assert.True(rifle.HasActiveShoulderStock);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// With no own stock nothing comes back. With an own stock but the flag starting false, both
	/// come back true. So having an own stock point decides the result, not the starting flag.
	/// </summary>
	[Theory]
	[InlineData(false, false, false)]
	[InlineData(true, false, true)]
	public void AttachableStockFix_RestoresOnlyARifleThatHadAStock(bool ownStock, bool flag, bool restored)
	{
		Host.Reset();
		Player.Create();
		FVRFireArm rifle = MakeStockRifle(ownStock, flag);
		FVRFireArmAttachment stock = MakeStock();
		Mount(stock, rifle, "StockMount");
		Player.Grab(Player.Left, stock);
		Host.Step();
		Assert.Equal(restored, rifle.HasActiveShoulderStock);
		Assert.Equal(restored, rifle.StockPos != null);
	}

	// A belt box of 5 rounds: feed point at its top, the belt sagging 0.1 m down to the loose end 0.15 m behind.
	static FVRFireArmMagazine MakeBelt(FVRMagazineBeltVisual[] visual)
	{
		FVRFireArmMagazine mag = Make<FVRFireArmMagazine>("BeltBox", new Vector3(-0.25f, 1.2f, 0.45f));
		mag.m_capacity = 5;
		mag.IsBeltBox = true;
		// Five link objects, one per round, all created at the box origin. The belt visual is what
		// positions them.
		mag.DisplayBullets = Enumerable.Range(0, 5).Select(i => Part("Link" + i, mag.transform, Vector3.zero).gameObject).ToArray();
		FVRMagazineBeltVisual v = mag.gameObject.AddComponent<FVRMagazineBeltVisual>();
		v.Magazine = mag;
		v.FeedPoint = Part("Feed", mag.transform, Vector3.zero);
		// The mid point is 0.1 m below the feed point, and the loose end is 0.15 m behind the mid
		// point.
		v.MidPoint = Part("Mid", mag.transform, new Vector3(0f, -0.1f, 0f));
		v.LoosePoint = Part("Loose", mag.transform, new Vector3(0f, -0.1f, -0.15f));
		On(mag);
		// Rounds are added after waking and fill all 5 links.
		for (int i = 0; i < 5; i++) mag.AddRound(FireArmRoundClass.None);
		// The visual is handed back through the one-element array because the method returns the
		// magazine.
		visual[0] = v;
		return mag;
	}


	[Fact]
	public void BeltVisual_RoundsLieAlongCurveAndBeltShortensWithUse()
	{
		Host.Reset();
		Player.Create();
		var v = new FVRMagazineBeltVisual[1];
		FVRFireArmMagazine belt = MakeBelt(v);
		// After one step the first link sits at the feed point and the last at the loose end. The
		// middle link (index 2 of 5) sits at 0.25 F + 0.5 M + 0.25 L, which is the quadratic
		// Bezier point halfway along the curve.
		Host.Step();
		AssertNear(v[0].FeedPoint.position, belt.DisplayBullets[0].transform.position);
		AssertNear(v[0].LoosePoint.position, belt.DisplayBullets[4].transform.position);
		AssertNear(0.25f * v[0].FeedPoint.position + 0.5f * v[0].MidPoint.position + 0.25f * v[0].LoosePoint.position, belt.DisplayBullets[2].transform.position);

		// Loaded into a Lawgiver, one round chambers (5 to 4) and the shot takes another (4 to 3).
		// Only the first three links stay active, spread over the whole curve: link 2 now at the
		// loose end and link 1 at the midpoint.
		Lawgiver gun = MakeLawgiver();
		Player.Right.IsInStreamlinedMode = true;
		Player.Grab(Player.Right, gun);
		Player.Grab(Player.Left, belt);
		Player.Right.Input.AXButtonDown = true;
		Host.RunSeconds(0.6f);
		Player.Left.transform.position = gun.MagMountOverride.position;
		Host.RunSeconds(0.6f);
		PullTrigger(Player.Right);
		Assert.Equal(3, belt.m_numRounds);
		Assert.Equal(new[] { true, true, true, false, false }, belt.DisplayBullets.Select(b => b.activeSelf).ToArray());
		AssertNear(v[0].LoosePoint.position, belt.DisplayBullets[2].transform.position);
		AssertNear(0.25f * v[0].FeedPoint.position + 0.5f * v[0].MidPoint.position + 0.25f * v[0].LoosePoint.position, belt.DisplayBullets[1].transform.position);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void BeltVisual_RoundsFaceAlongTheCurve()
	{
		Host.Reset();
		// No Player.Create here: laying out the belt needs no player.
		var v = new FVRMagazineBeltVisual[1];
		FVRFireArmMagazine belt = MakeBelt(v);
		Host.Step();
		// Each link's forward follows the curve. At the feed end it points along Mid − Feed,
		// straight down. Halfway along it points along Loose − Feed = (0, −0.1, −0.15),
		// normalized. Both are checked to 0.02.
		AssertNear(Vector3.down, belt.DisplayBullets[0].transform.forward, 0.02f);
		AssertNear(new Vector3(0f, -0.1f, -0.15f).normalized, belt.DisplayBullets[2].transform.forward, 0.02f);
	}
}
