// Issue 6's jobs: the single-action revolver with a cylinder change, the Remington cylinder controller on a host revolver,
// the Remington 1858, the revolver ammo display and the realistic speedloader.
using System.Collections.Generic;
using FistVR;
using MeltaLia;
using OpenScripts2;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tests build each gun in code, act on it only through the simulated player's two hands and
/// host steps, and then check component state and how often a text appears among the host's logged
/// lines. Every test starts with Host.Reset so that logs, objects and counts from earlier tests do
/// not leak into the next one.
/// </summary>
public class RevolversTests
{
	/// <summary>
	/// Ball is the round type given to every chamber and loader built here. Other is a different
	/// type, so a loader built with it does not match the guns.
	/// </summary>
	const FireArmRoundType Ball = (FireArmRoundType)36;
	const FireArmRoundType Other = (FireArmRoundType)7;
	/// <summary>
	/// Lead is the round class used for every round that is autochambered or loaded into a
	/// speedloader slot.
	/// </summary>
	const FireArmRoundClass Lead = (FireArmRoundClass)2;

	static Transform Child(string name, Transform parent, Vector3 local)
	{
		// The GameObject is created at the root and then parented with worldPositionStays false,
		// so the local position is taken relative to the parent. With a null parent, as the floor
		// uses, it stays at the root.
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	static T Part<T>(string name, Transform parent, Vector3 local, float size = 0.02f, bool trigger = false) where T : Component
	{
		Transform t = Child(name, parent, local);
		// The collider is an axis-aligned cube with edges of `size` metres. Reload wells and
		// cylinder triggers pass trigger true so that loaders can pass into them instead of
		// colliding.
		BoxCollider box = t.gameObject.AddComponent<BoxCollider>();
		box.size = Vector3.one * size;
		box.isTrigger = trigger;
		return t.gameObject.AddComponent<T>();
	}

	static FVRFireArmChamber[] Chambers(Transform gun, int n, bool loaded = true)
	{
		var list = new FVRFireArmChamber[n];
		for (int i = 0; i < n; i++)
		{
			// All chambers share one local spot, 0.02 m forward of the gun, which is enough for
			// the counts these tests check.
			list[i] = Child("Chamber " + i, gun, new Vector3(0f, 0f, 0.02f)).gameObject.AddComponent<FVRFireArmChamber>();
			list[i].RoundType = Ball;
			// Autochamber puts a fresh Lead round of the chamber's type into the chamber. With
			// loaded false the gun starts with all chambers empty.
			if (loaded)
				list[i].Autochamber(Lead);
		}
		return list;
	}

	// A held-to-load cylinder or speedloader carrying `loaded` rounds of type `type` in n chambers.
	static T Loader<T>(string name, Vector3 at, int n = 6, int loaded = 6, FireArmRoundType type = Ball) where T : Speedloader
	{
		var go = new GameObject(name);
		// The object stays inactive while the slots are added, so Unity holds back the loader's
		// Awake and OnEnable until activation, and by then all its Chambers are in place.
		go.SetActive(false);
		go.transform.position = at;
		go.AddComponent<BoxCollider>().size = new Vector3(0.03f, 0.03f, 0.04f);
		T loader = go.AddComponent<T>();
		for (int i = 0; i < n; i++)
		{
			SpeedloaderChamber c = Child("Slot " + i, go.transform, Vector3.zero).gameObject.AddComponent<SpeedloaderChamber>();
			c.Type = type;
			// Only the first `loaded` slots get a round, so with loaded 0 the loader is an empty
			// six-slot shell, the form used for the cylinder prefabs below. With loaded 4, slots 0
			// to 3 are filled and 4 and 5 stay empty.
			if (i < loaded)
				c.Load(Lead, false);
			loader.Chambers.Add(c);
		}
		go.SetActive(true);
		return loader;
	}

	static FVRFoldingStockXAxis Latch(Transform gun, float openRot)
	{
		FVRFoldingStockXAxis latch = Part<FVRFoldingStockXAxis>("Latch", gun, new Vector3(0f, 0.02f, 0.03f));
		// MaxRot is the latch's open angle. Turn rotates past it (80 against 75) or up to it (30
		// against 30) to open the latch.
		latch.MaxRot = openRot;
		return latch;
	}

	static MovableObjectPart Rod(Transform gun, Vector3 closed, Vector3 open, bool startOpen = false)
	{
		// The rod is spawned at the open or the closed point, and both ends are then recorded so
		// that Slide can aim at them later.
		MovableObjectPart rod = Part<MovableObjectPart>("Rod", gun, startOpen ? open : closed);
		rod.ClosedPosition = closed;
		rod.OpenPosition = open;
		return rod;
	}

	// Walks the hand to `to` at 0.5 m/s (slower than a fanning palm), a step at a time.
	static void Move(FVRViveHand hand, Vector3 to)
	{
		Vector3 from = hand.transform.position;
		// The path is cut into 0.01 m steps, with at least one step. For example, 0.045 m becomes
		// ceil(4.5) = 5 steps, and a zero distance still takes one step.
		int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(from, to) / 0.01f));
		for (int i = 1; i <= steps; i++)
		{
			// i starts at 1, so the first step already moves the hand and the last step lands
			// exactly on `to`.
			hand.transform.position = Vector3.Lerp(from, to, (float)i / steps);
			Host.Step();
		}
	}

	// The left hand takes the latch, turns it to `angle` degrees about the gun's X axis and lets go.
	static void Turn(FVRFoldingStockXAxis latch, float angle)
	{
		Player.Grab(Player.Left, latch);
		float a = angle * Mathf.Deg2Rad;
		// The target is 0.05 m from the latch along (0, -sin a, cos a) in the gun's frame. That is
		// a point on a circle about X: at 0 degrees it lies straight forward, at 90 straight down.
		// A dragged hand then turns the latch to `angle`.
		Move(Player.Left, latch.transform.parent.TransformPoint(latch.transform.localPosition + new Vector3(0f, -Mathf.Sin(a), Mathf.Cos(a)) * 0.05f));
		Player.Release(Player.Left);
	}

	// The left hand takes the part, slides it to the gun-local point `to` and lets go.
	static void Slide(MovableObjectPart part, Vector3 to)
	{
		Player.Grab(Player.Left, part);
		// The destination is given in the gun's local frame and converted to world space before
		// the hand walks there.
		Move(Player.Left, part.transform.parent.TransformPoint(to));
		Player.Release(Player.Left);
	}

	static void Press(System.Action<HandInput> edge)
	{
		// The action sets one or more input fields on the right hand, and one step then lets the
		// held gun read them.
		edge(Player.Right.Input);
		Host.Step();
	}

	static void Pull(float trigger = 1f)
	{
		// The trigger is held at the given value for one step and released for the next, so the
		// shot and the trigger reset each get a frame. Values below a gun's threshold, such as
		// 0.85 for the Remington, give no shot.
		Player.Right.Input.TriggerFloat = trigger;
		Host.Step();
		Player.Right.Input.TriggerFloat = 0f;
		Host.Step();
	}

	/// <summary>
	/// This counts the logged lines that contain the text. "gunshot" therefore matches every gun's
	/// "&lt;name&gt; gunshot" line, while "SA Revolver gunshot" matches only that gun.
	/// </summary>
	static int Count(string part) { return Host.Lines.FindAll(l => l.Contains(part)).Count; }

	static int Full(FVRFireArmChamber[] chambers)
	{
		int n = 0;
		foreach (FVRFireArmChamber c in chambers)
			if (c.IsFull && !c.IsSpent)
				n++;
		return n;
	}

	// ---- SARevolverWithCylinderChange ----

	class SA
	{
		public SARevolverWithCylinderChange Gun;
		public FVRFoldingStockXAxis Latch;
		public MovableObjectPart Rod;
		public Collider Well;
	}

	// Rod home is its rearward end (the part's Open state); pulled forward it is Closed. The latch opens at 75 degrees.
	static SA MakeSA()
	{
		Player.Create();
		// Streamlined mode maps cocking to AX and half-cock or easing to BY, as the presses in the
		// SA tests use.
		Player.Right.IsInStreamlinedMode = true;
		var go = new GameObject("SA Revolver");
		// Building while inactive lets the gun wake up with its chambers, hammer, latch, rod and
		// well already assigned.
		go.SetActive(false);
		go.transform.position = Player.Right.transform.position;
		SARevolverWithCylinderChange gun = go.AddComponent<SARevolverWithCylinderChange>();
		gun.RoundType = Ball;
		gun.NumChambers = 6;
		gun.Chambers = Chambers(go.transform, 6);
		gun.Hammer = Child("Hammer", go.transform, new Vector3(0f, 0.03f, -0.02f));
		gun.HammerFanDir = Child("Fan", gun.Hammer, Vector3.zero);
		// Turning 180 degrees about Y makes the fan direction's forward point along the gun's -Z,
		// the way the fanning palm moves in the tests.
		gun.HammerFanDir.localEulerAngles = new Vector3(0f, 180f, 0f);
		gun.ProxyCylinder = Child("Cylinder", go.transform, new Vector3(0f, 0f, 0.02f));
		var s = new SA { Gun = gun, Latch = Latch(go.transform, 75f) };
		gun.CylinderLatch = s.Latch.transform;
		// The rod's closed point, 0.09 m forward, is where the tests pull it to unlock ejection.
		// It starts at its 0.05 m end.
		s.Rod = Rod(go.transform, new Vector3(0f, -0.02f, 0.09f), new Vector3(0f, -0.02f, 0.05f), true);
		gun.EjectorRod = s.Rod.transform;
		// The well sits 0.1 m to the side of the gun. It has a 0.04 m trigger cube, and its tag
		// lets a carried cylinder recognise it as a reload well.
		RevolvingShotgunTrigger well = Part<RevolvingShotgunTrigger>("Reload Well", go.transform, new Vector3(0.1f, 0f, 0.02f), 0.04f, true);
		well.tag = "FVRFireArmReloadTriggerWell";
		well.Shotgun = gun;
		s.Well = well.GetComponent<Collider>();
		go.SetActive(true);
		// The grab comes after activation, and one step then lets the held state settle before the
		// test acts.
		Player.Grab(Player.Right, gun);
		Host.Step();
		return s;
	}

	[Fact]
	public void SARevolver_CocksFires_ThenAtHalfCockAFlickSwapsTheCylinder_AndTheNewOneFires()
	{
		Host.Reset();
		SA s = MakeSA();
		SARevolverWithCylinderChange gun = s.Gun;

		Cock();
		Pull();
		// With one cock and one pull, exactly one shot is fired. It came from chamber 1, which
		// shows that cocking advanced the cylinder off chamber 0 before the shot.
		Assert.Equal(1, Count("SA Revolver gunshot"));
		Assert.False(gun.Chambers[1].IsFull);
		Assert.Equal(5, Full(gun.Chambers));

		// 80 degrees is past the latch's 75 degree open angle.
		Turn(s.Latch, 80f);
		Slide(s.Rod, s.Rod.ClosedPosition);
		Press(i => i.BYButtonDown = true);
		Assert.True(gun.Status_CanReload);
		Assert.True(s.Well.gameObject.activeSelf);
		// Half a second passes before the flick so that the half-cock and the opened parts settle
		// first.
		Host.RunSeconds(0.5f);

		Flick();
		Assert.False(gun.CylinderLoaded);
		Assert.Equal(0, Full(gun.Chambers));
		// This finds the ejected cylinder because no other Speedloader exists yet. The spare is
		// created only after this point.
		Speedloader old = Object.FindObjectOfType<Speedloader>();
		Assert.Equal(5, old.Chambers.FindAll(c => c.IsLoaded).Count);
		// The ejected cylinder keeps the gun's chamber order, so the fired chamber 1 becomes its
		// empty slot 1.
		Assert.False(old.Chambers[1].IsLoaded);

		Speedloader spare = Loader<Speedloader>("Spare Cylinder", new Vector3(-0.5f, 1f, 0.5f));
		Player.Grab(Player.Left, spare);
		Move(Player.Left, s.Well.transform.position);
		Assert.True(gun.CylinderLoaded);
		Assert.Equal(6, Full(gun.Chambers));
		// Unity's overloaded == returns true for a destroyed object, which shows that the spare
		// was used up when the gun took it.
		Assert.True(spare == null);

		Slide(s.Rod, s.Rod.OpenPosition);
		Turn(s.Latch, 0f);
		Cock();
		Pull();
		Assert.Equal(2, Count("SA Revolver gunshot"));
		// After the spare's 6 rounds and one more shot, 5 chambers are full.
		Assert.Equal(5, Full(gun.Chambers));
		Assert.Empty(Host.Exceptions);
	}

	static void Cock()
	{
		Press(i => i.AXButtonDown = true);
		// After the AX edge, 0.3 s gives the hammer time to travel back to full cock.
		Host.RunSeconds(0.3f);
	}

	static void Flick()
	{
		// The right hand rolls 40 degrees about its own Z axis within a single step. This sudden
		// roll is the flick the gun reads.
		Player.Right.transform.rotation *= Quaternion.Euler(0f, 0f, 40f);
		Host.Step();
	}

	[Theory]
	[InlineData(true, true, false, false)]
	[InlineData(true, false, true, false)]
	public void SARevolver_AFlickEjectsOnlyWithLatchOpenRodPulledAndHalfCock(bool latchOpen, bool rodPulled, bool halfCock, bool ejects)
	{
		Host.Reset();
		SA s = MakeSA();
		if (latchOpen)
			Turn(s.Latch, 80f);
		if (rodPulled)
			Slide(s.Rod, s.Rod.ClosedPosition);
		if (halfCock)
			Press(i => i.BYButtonDown = true);
		// Whether the gun may reload and whether its reload well is active follow the same three
		// conditions.
		Assert.Equal(ejects, s.Gun.Status_CanReload);
		Assert.Equal(ejects, s.Well.gameObject.activeSelf);
		Host.RunSeconds(0.5f);
		Flick();
		Assert.Equal(!ejects, s.Gun.CylinderLoaded);
		// A Speedloader only exists if the flick ejected the cylinder.
		Assert.Equal(ejects, Object.FindObjectOfType<Speedloader>() != null);
	}

	[Fact]
	public void SARevolver_LatchGatesTheRod_AndTheRodGatesTheLatch()
	{
		Host.Reset();
		SA s = MakeSA();
		// While the latch is closed, the rod's collider is off, so the rod cannot be grabbed.
		Assert.False(s.Rod.GetComponent<Collider>().enabled);
		Assert.True(s.Latch.GetComponent<Collider>().enabled);
		Turn(s.Latch, 80f);
		Assert.True(s.Rod.GetComponent<Collider>().enabled);
		Slide(s.Rod, s.Rod.ClosedPosition);
		// Once the rod is pulled, the latch's collider is switched off, so the latch cannot be
		// shut on a pulled rod.
		Assert.False(s.Latch.GetComponent<Collider>().enabled);
	}

	[Fact]
	public void SARevolver_TheHammerDoesNotFallWithTheLatchOpen()
	{
		Host.Reset();
		SA s = MakeSA();
		Turn(s.Latch, 80f);
		Cock();
		Pull();
		// With the latch open, pulling the trigger does not drop the hammer, so no HammerHit is
		// logged.
		Assert.Equal(0, Count("HammerHit"));
		Turn(s.Latch, 0f);
		// This pull comes without a new cock and still fires, which shows that the hammer stayed
		// cocked while the latch was open.
		Pull();
		Assert.Equal(1, Count("SA Revolver gunshot"));
	}

	[Fact]
	public void SARevolver_HoldingTheActionButtonEasesACockedHammerDown_WithoutAShot()
	{
		Host.Reset();
		SA s = MakeSA();
		Cock();
		Player.Right.Input.BYButtonPressed = true;
		// BY is held for 0.45 s while the trigger is untouched. The gun logs one TriggerReset, and
		// within the next 0.7 s the hammer comes down once, back to 0 degrees.
		Host.RunSeconds(0.45f);
		Player.Right.Input.BYButtonPressed = false;
		Assert.Equal(1, Count("TriggerReset"));
		Host.RunSeconds(0.7f);
		Assert.Equal(1, Count("HammerHit"));
		// The precision argument 3 compares to three decimal places. DeltaAngle maps 360 to 0, so
		// a hammer at rest reads 0.
		Assert.Equal(0f, Mathf.DeltaAngle(0f, s.Gun.Hammer.localEulerAngles.x), 3);
		Pull();
		// The hammer was eased down, so a pull afterwards fires nothing.
		Assert.Equal(0, Count("gunshot"));
	}

	[Fact]
	public void SARevolver_APalmSweptBackOverTheHammerFansItCocked()
	{
		Host.Reset();
		SA s = MakeSA();
		Vector3 hammer = s.Gun.Hammer.position;
		Move(Player.Left, hammer + new Vector3(0f, 0.02f, 0.06f));
		// Move walks the hand too slowly to fan. This jump covers 0.04 m rearward in a single
		// step, fast enough to sweep the hammer into full cock.
		Player.Left.transform.position = hammer + new Vector3(0f, 0.02f, 0.02f);
		Host.RunSeconds(0.2f);
		Assert.Equal(1, Count("Prefire"));
		Pull();
		Assert.Equal(1, Count("SA Revolver gunshot"));
	}

	[Theory]
	[InlineData(false)]
	public void SARevolver_SixCocksFireAllSixChambers_TheCylinderComesRound(bool clockwise)
	{
		Host.Reset();
		SA s = MakeSA();
		s.Gun.IsCylinderRotClockwise = clockwise;
		// Seven cycles go round the six chambers once more. The seventh drop lands on a spent
		// case, giving 7 HammerHits but only 6 shots.
		for (int i = 0; i < 7; i++)
		{
			Cock();
			Pull();
		}
		Assert.Equal(6, Count("SA Revolver gunshot"));
		Assert.Equal(7, Count("HammerHit"));
		// Seven advances from chamber 0 end at 7 mod 6 = 1 in one direction and at -7 mod 6 = 5 in
		// the other.
		Assert.Equal(clockwise ? 1 : 5, s.Gun.CurChamber);
	}

	[Theory]
	[InlineData(false, 1, false)]
	[InlineData(true, 0, false)]
	[InlineData(false, 0, true)]
	public void SARevolver_DroppedOnItsHammer_FiresWithoutATransferBar(bool transferBar, int shots, bool latchOpen)
	{
		Host.Reset();
		SA s = MakeSA();
		s.Gun.HasTransferBarSafety = transferBar;
		if (latchOpen)
			Turn(s.Latch, 80f);
		// The gun gets a body collider 0.04 by 0.12 by 0.25 m, and a 4 by 0.1 by 4 m floor is
		// placed at the world origin for it to land on.
		s.Gun.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.04f, 0.12f, 0.25f);
		Part<BoxCollider>("Floor", null, new Vector3(0f, 0f, 0f), 1f).transform.localScale = new Vector3(4f, 0.1f, 4f);
		// Letting go of the gun drops it from the hand's height onto the floor.
		Player.Release(Player.Right);
		Host.RunSeconds(1f);
		Assert.Equal(shots, Count("SA Revolver gunshot"));
		if (!latchOpen)
			return;
		Player.Grab(Player.Right, s.Gun);
		// After the gun is picked up again, five steps let the grab settle before the latch is
		// turned.
		Host.Step(5);
		Turn(s.Latch, 0f);
		Pull();
		// The drop left the hammer down, so closing the latch and pulling still gives no shot.
		Assert.Equal(0, Count("SA Revolver gunshot"));
	}

	// ---- host Revolver with RemingtonCylinderController ----

	class Host1858
	{
		public Revolver Gun;
		public RemingtonCylinderController Controller;
		public FVRFoldingStockXAxis Latch;
		public MovableObjectPart Rod;
	}

	// A host revolver held in the right hand (streamlined controls), its cylinder on a swing-out arm.
	static Revolver MakeRevolver(bool loaded = true)
	{
		Player.Create();
		Player.Right.IsInStreamlinedMode = true;
		var go = new GameObject("Revolver");
		go.transform.position = Player.Right.transform.position;
		Revolver gun = go.AddComponent<Revolver>();
		gun.RoundType = Ball;
		// With loaded false all six chambers start empty, as the speedloader and UI tests need.
		gun.Chambers = Chambers(go.transform, 6, loaded);
		gun.CylinderArm = Child("Arm", go.transform, Vector3.zero);
		// The cylinder is a 0.04 m trigger on the swing-out arm, 0.03 m forward. Loaders are moved
		// onto it.
		gun.Cylinder = Part<RevolverCylinder>("Cylinder", gun.CylinderArm, new Vector3(0f, 0f, 0.03f), 0.04f, true);
		gun.Cylinder.Revolver = gun;
		gun.Cylinder.CartridgeLength = 0.04f;
		Player.Grab(Player.Right, gun);
		Host.Step();
		return gun;
	}

	// The revolver's cylinder comes out as the item "Spare Cylinder"; the latch opens past 15 degrees (up to 30), the rod
	// pulls forward 0.1 m and counts as open past 0.08 m.
	static Host1858 MakeHostRevolver()
	{
		Revolver gun = MakeRevolver();
		// An empty six-slot loader is registered under the ID the controller spawns on ejection.
		// The ejected copy then carries the gun's rounds, as the test below shows with 6 of 6.
		Items.Register("Spare Cylinder", Loader<Speedloader>("Spare Cylinder", Vector3.zero, 6, 0).gameObject);
		var h = new Host1858 { Gun = gun, Latch = Latch(gun.transform, 30f), Rod = Rod(gun.transform, new Vector3(0f, -0.02f, 0f), new Vector3(0f, -0.02f, 0.1f)) };
		// The controller is added to a gun that is already held, and one step then lets it take
		// hold of latch, rod and cylinder.
		h.Controller = gun.gameObject.AddComponent<RemingtonCylinderController>();
		h.Controller.LatchTransform = h.Latch.transform;
		h.Controller.RodTransform = h.Rod.transform;
		h.Controller.RodCollider = h.Rod.GetComponent<Collider>();
		h.Controller.DefaultCylinderPrefabID = "Spare Cylinder";
		Host.Step();
		return h;
	}

	[Fact]
	public void RemingtonController_LatchUnlocksRod_PullingItEjectsTheCylinder_FittingOneLocksItAgain()
	{
		Host.Reset();
		Host1858 h = MakeHostRevolver();
		Revolver gun = h.Gun;
		// While the latch is closed, the rod cannot be grabbed.
		Assert.False(h.Controller.RodCollider.enabled);

		Turn(h.Latch, 30f);
		Assert.True(h.Controller.RodCollider.enabled);
		Slide(h.Rod, h.Rod.OpenPosition);
		Assert.False(h.Controller.IsCylinderLoaded);
		Assert.Equal(0, Full(gun.Chambers));
		Assert.True(gun.Chambers[0].IsAccessible);
		// On ejection, the controller swings the arm 45 degrees about Z, and the chambers become
		// accessible.
		Assert.Equal(45f, gun.CylinderArm.localEulerAngles.z, 3);
		Speedloader cylinder = Object.FindObjectOfType<Speedloader>();
		Assert.Equal(6, cylinder.Chambers.FindAll(c => c.IsLoaded).Count);
		Pull();
		// With no cylinder fitted, a pull fires nothing.
		Assert.Equal(0, Count("gunshot"));

		Player.Grab(Player.Left, cylinder);
		// The first Move stops 0.1 m to the -X side of the cylinder, so the second Move carries
		// the loader into the cylinder's trigger from outside it.
		Move(Player.Left, gun.Cylinder.transform.position + new Vector3(-0.1f, 0f, 0f));
		Move(Player.Left, gun.Cylinder.transform.position);
		Assert.True(h.Controller.IsCylinderLoaded);
		Assert.Equal(6, Full(gun.Chambers));
		Assert.False(gun.Chambers[0].IsAccessible);
		// Fitting the cylinder swings the arm back to 0 and locks the chambers again.
		Assert.Equal(0f, gun.CylinderArm.localEulerAngles.z, 3);

		Slide(h.Rod, h.Rod.ClosedPosition);
		Turn(h.Latch, 0f);
		Assert.False(h.Controller.RodCollider.enabled);
		Pull();
		// "Revolver gunshot" also matches only one line here, because this scene has a single gun.
		Assert.Equal(1, Count("Revolver gunshot"));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(true, false)]
	public void RemingtonController_KeepsTheCylinderReleaseFromSwingingTheArmOut(bool withController, bool opens)
	{
		Host.Reset();
		Revolver gun = withController ? MakeHostRevolver().Gun : MakeRevolver();
		// BY is the streamlined cylinder release. Without the controller, this revolver's breach
		// opens when the button is pressed.
		CylinderRelease();
		Assert.Equal(opens, gun.Chambers[0].IsAccessible);
		Assert.Equal(opens, gun.Cylinder.IsInteractable());
		Assert.Equal(opens ? 1 : 0, Count("BreachOpen"));
	}

	[Fact]
	public void RemingtonController_EjectsOncePerPull_AndAgainAfterTheRodLeavesTheOpenMark()
	{
		Host.Reset();
		Host1858 h = MakeHostRevolver();
		Turn(h.Latch, 30f);
		Slide(h.Rod, h.Rod.OpenPosition);
		Speedloader cylinder = Object.FindObjectOfType<Speedloader>();
		Player.Grab(Player.Left, cylinder);
		Move(Player.Left, h.Gun.Cylinder.transform.position + new Vector3(-0.1f, 0f, 0f));
		Move(Player.Left, h.Gun.Cylinder.transform.position);
		Player.Release(Player.Left);
		Host.Step();
		Assert.True(h.Controller.IsCylinderLoaded);
		// One MagazineOut is logged for the first ejection. Refitting the cylinder while the rod
		// stays at its open end ejects nothing more.
		Assert.Equal(1, Count("MagazineOut"));

		// 0.05 m is below the 0.08 m open mark but still off home, so the rod stays free and the
		// ejection is re-armed.
		Slide(h.Rod, new Vector3(0f, -0.02f, 0.05f));
		Assert.True(h.Controller.RodCollider.enabled);
		Slide(h.Rod, h.Rod.OpenPosition);
		Assert.False(h.Controller.IsCylinderLoaded);
		// Pulling the rod past the mark again ejects the refitted cylinder, which gives the second
		// MagazineOut.
		Assert.Equal(2, Count("MagazineOut"));
	}

	[Fact]
	public void RemingtonController_ClosingTheLatchLocksTheRodOnlyOnceItIsHome()
	{
		Host.Reset();
		Host1858 h = MakeHostRevolver();
		Turn(h.Latch, 30f);
		Slide(h.Rod, new Vector3(0f, -0.02f, 0.05f));
		// The latch is shut while the rod is still 0.05 m out. The rod must stay grabbable until
		// it is home.
		Turn(h.Latch, 0f);
		Assert.True(h.Controller.RodCollider.enabled);
		Slide(h.Rod, h.Rod.ClosedPosition);
		// Only once the rod is home does the closed latch lock it.
		Assert.False(h.Controller.RodCollider.enabled);
	}

	// ---- MeltaLia.Remington1858 ----

	class R1858
	{
		public Remington1858 Gun;
		public FVRFoldingStockXAxis Latch;
		public MovableObjectPart Rod;
	}

	// Its cylinder comes out below the frame (CylinderMountPoint) and goes back in through the reload trigger round it.
	static R1858 MakeRemington(bool streamlined = true)
	{
		Player.Create();
		// streamlined false lets the cocking test use the touchpad instead of the AX button.
		Player.Right.IsInStreamlinedMode = streamlined;
		var go = new GameObject("Remington");
		go.SetActive(false);
		go.transform.position = Player.Right.transform.position;
		Remington1858 gun = go.AddComponent<Remington1858>();
		gun.RoundType = Ball;
		gun.Chambers = Chambers(go.transform, 6);
		gun.ProxyCylinder = Child("Cylinder", go.transform, new Vector3(0f, 0f, 0.03f));
		gun.CylinderMountPoint = Child("Mount", go.transform, new Vector3(0f, -0.12f, 0.03f));
		// The cylinder prefab is an empty six-slot loader. The ejected copy carries the gun's
		// rounds, as the test below shows with 5 of 6 after one shot.
		gun.CylinderPrefab = Host.AsPrefab(Loader<Speedloader>("1858 Cylinder", Vector3.zero, 6, 0).gameObject);
		// A 0.05 m trigger around the cylinder position accepts a returning cylinder. The tests
		// below check that it is enabled only while the rod is out.
		gun.CylinderReloadTrigger = Part<BoxCollider>("Reload Trigger", go.transform, new Vector3(0f, 0f, 0.03f), 0.05f, true);
		gun.Hammer = Child("Hammer", go.transform, new Vector3(0f, 0.03f, -0.02f));
		gun.HammerFanDir = Child("Fan", gun.Hammer, Vector3.zero);
		gun.HammerFanDir.localEulerAngles = new Vector3(0f, 180f, 0f);
		var r = new R1858 { Gun = gun, Latch = Latch(go.transform, 30f), Rod = Rod(go.transform, new Vector3(0f, -0.02f, 0f), new Vector3(0f, -0.02f, 0.1f)) };
		gun.LatchTransform = r.Latch.transform;
		gun.RodTransform = r.Rod.transform;
		gun.RodCollider = r.Rod.GetComponent<Collider>();
		go.SetActive(true);
		Player.Grab(Player.Right, gun);
		Host.Step();
		return r;
	}

	[Fact]
	public void Remington1858_CocksAndFires_RodTakesTheCylinderOutAsASpeedloader_AndItGoesBackIn()
	{
		Host.Reset();
		R1858 r = MakeRemington();
		Remington1858 gun = r.Gun;

		Press(i => i.AXButtonDown = true);
		Host.RunSeconds(0.2f);
		// -49 degrees about X is where a fully cocked hammer rests. The precision argument 3
		// compares to three decimal places.
		Assert.Equal(-49f, Mathf.DeltaAngle(0f, gun.Hammer.localEulerAngles.x), 3);
		Pull();
		Assert.Equal(1, Count("Remington gunshot"));
		Assert.False(gun.Chambers[1].IsFull);

		Turn(r.Latch, 30f);
		Slide(r.Rod, r.Rod.OpenPosition);
		Assert.False(gun.CylinderLoaded);
		// While the cylinder is out, the proxy mesh is hidden and no chamber holds a round.
		Assert.False(gun.ProxyCylinder.gameObject.activeSelf);
		Assert.Equal(0, Full(gun.Chambers));
		Speedloader cylinder = Object.FindObjectOfType<Speedloader>();
		Assert.Equal(5, cylinder.Chambers.FindAll(c => c.IsLoaded).Count);
		// The ejected loader mirrors the chambers, so fired chamber 1 is its empty slot.
		Assert.False(cylinder.Chambers[1].IsLoaded);

		Player.Grab(Player.Left, cylinder);
		Move(Player.Left, gun.ProxyCylinder.position);
		Assert.True(gun.CylinderLoaded);
		Assert.True(gun.ProxyCylinder.gameObject.activeSelf);
		Assert.Equal(5, Full(gun.Chambers));
		// The returning loader is destroyed as its rounds go back into the chambers, and the left
		// hand is left holding nothing.
		Assert.True(cylinder == null);
		Assert.Null(Player.Left.CurrentInteractable);

		Slide(r.Rod, r.Rod.ClosedPosition);
		Turn(r.Latch, 0f);
		Assert.False(gun.RodCollider.enabled);
		Press(i => i.AXButtonDown = true);
		Host.RunSeconds(0.2f);
		Pull();
		// The first cock and pull after refitting adds no new shot. The second cock and pull below
		// does fire.
		Assert.Equal(1, Count("Remington gunshot"));
		Press(i => i.AXButtonDown = true);
		Host.RunSeconds(0.2f);
		Pull();
		Assert.Equal(2, Count("Remington gunshot"));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData("touchpad down")]
	[InlineData("fanning")]
	public void Remington1858_CocksByButtonTouchpadOrFanning(string how)
	{
		Host.Reset();
		R1858 r = MakeRemington(false);
		// With streamlined controls off, pressing the touchpad with its axes pointing down cocks
		// the hammer.
		if (how == "touchpad down")
			Press(i => { i.TouchpadDown = true; i.TouchpadAxes = Vector2.down; });
		else
		{
			Vector3 hammer = r.Gun.Hammer.position;
			Move(Player.Left, hammer + new Vector3(0f, 0.02f, 0.06f));
			// As in the SA fanning test, the 0.04 m jump in one step is what sweeps the hammer
			// back.
			Player.Left.transform.position = hammer + new Vector3(0f, 0.02f, 0.02f);
			Host.Step();
		}
		Host.RunSeconds(0.3f);
		Assert.Equal(1, Count("Prefire"));
		Assert.Equal(-49f, Mathf.DeltaAngle(0f, r.Gun.Hammer.localEulerAngles.x), 3);
	}

	[Theory]
	[InlineData(0.85f, 0)]
	public void Remington1858_FiresOnlyPastTheTriggerThreshold(float trigger, int shots)
	{
		Host.Reset();
		R1858 r = MakeRemington();
		Press(i => i.AXButtonDown = true);
		Host.RunSeconds(0.2f);
		Pull(trigger);
		Assert.Equal(shots, Count("Remington gunshot"));
		Assert.Equal(shots, Count("HammerHit"));
	}

	[Fact]
	public void Remington1858_WithInfiniteAmmoTheChamberKeepsItsRound()
	{
		Host.Reset();
		R1858 r = MakeRemington();
		// With infinite ammo, the shot is logged but the fired chamber keeps its round, so all 6
		// stay full.
		GM.CurrentSceneSettings.IsAmmoInfinite = true;
		Press(i => i.AXButtonDown = true);
		Host.RunSeconds(0.2f);
		Pull();
		Assert.Equal(1, Count("Remington gunshot"));
		Assert.Equal(6, Full(r.Gun.Chambers));
	}

	[Fact]
	public void Remington1858_TakesACylinderOnlyOfItsRoundTypeAndOnlyWithTheRodOut()
	{
		Host.Reset();
		R1858 r = MakeRemington();
		Turn(r.Latch, 30f);
		Slide(r.Rod, r.Rod.OpenPosition);
		// The reload trigger is enabled only while the rod is out.
		Assert.True(r.Gun.CylinderReloadTrigger.enabled);
		Speedloader wrong = Loader<Speedloader>("Wrong Cylinder", new Vector3(-0.3f, 1.2f, 0.2f), 6, 6, Other);
		Player.Grab(Player.Left, wrong);
		Move(Player.Left, r.Gun.ProxyCylinder.position);
		Assert.False(r.Gun.CylinderLoaded);
		// The loader of the wrong round type is refused and is not destroyed.
		Assert.True(wrong != null);

		// The wrong loader is let go first, because Slide takes the left hand for the rod.
		Player.Release(Player.Left);
		Slide(r.Rod, r.Rod.ClosedPosition);
		Assert.False(r.Gun.CylinderReloadTrigger.enabled);
		Speedloader right = Loader<Speedloader>("Cylinder", new Vector3(-0.3f, 1.2f, 0.2f));
		Player.Grab(Player.Left, right);
		Move(Player.Left, r.Gun.ProxyCylinder.position);
		// With the rod home, the trigger is off, so even a matching cylinder is not taken.
		Assert.False(r.Gun.CylinderLoaded);
	}

	// ---- LaredoRevolverUI ----

	static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

	static T Shown<T>(string name, Transform parent) where T : Component { return Child(name, parent, Vector3.zero).gameObject.AddComponent<T>(); }

	static LaredoRevolverUI MakeUI(Revolver gun)
	{
		LaredoRevolverUI ui = gun.gameObject.AddComponent<LaredoRevolverUI>();
		Transform t = gun.transform;
		ui.lowAmmoMeshRenderer = Shown<MeshRenderer>("Low Ammo Mesh", t);
		ui.normalAmmoMaterial = Mat("yellow");
		ui.lowAmmoMaterial = Mat("red");
		ui.roundsDisplayRenderer = Shown<MeshRenderer>("Counter", t);
		ui.roundsDisplayRenderer.sharedMaterial = Mat("digits");
		ui.reloadMesh = Child("Reload", t, Vector3.zero).gameObject;
		for (int i = 0; i < 6; i++)
			ui.chamberPips.Add(new LaredoRevolverUI.ChamberPip { pipRenderer = Shown<MeshRenderer>("Pip " + i, t), chamberIndex = i, loadedMaterial = Mat("pip on"), emptySpentMaterial = Mat("pip off") });
		ui.UItext = Shown<Text>("Ammo", t);
		ui.MaxAmmoText = Shown<Text>("Max", t);
		ui.ammoTypeText = Shown<Text>("Round", t);
		ui.fireModeText = Shown<Text>("Mode", t);
		ui.enableLowAmmoWarning = true;
		ui.warningAudioSource = Shown<AudioSource>("Speaker", t);
		// The clips get names, so the tests can find the UI's "plays low ammo" and "plays empty"
		// lines.
		ui.lowAmmoClip = new AudioClip { name = "low ammo" };
		ui.depletedAmmoClip = new AudioClip { name = "empty" };
		return ui;
	}

	static string Pips(LaredoRevolverUI ui)
	{
		// This builds one character per pip, "o" for the loaded material and "." for any other.
		// For example, "...ooo" means pips 0 to 2 show empty.
		string s = "";
		foreach (LaredoRevolverUI.ChamberPip p in ui.chamberPips)
			s += p.pipRenderer.sharedMaterial.name == "pip on" ? "o" : ".";
		return s;
	}

	[Fact]
	public void LaredoUI_ShowsRoundsPipsCounterAndNames_WarnsWhenLow_AndBlinksReloadWhenEmpty()
	{
		Host.Reset();
		Revolver gun = MakeRevolver();
		// Turning double action on makes each Pull fire without a separate cock, and it sets the
		// mode text to "DoubleAction".
		gun.IsDoubleActionTrigger = true;
		Items.RegisterRound(Ball, Lead, new GameObject("Ball"), ".44 Round Ball");
		LaredoRevolverUI ui = MakeUI(gun);
		Host.Step();
		Assert.Equal("6", ui.UItext.text);
		Assert.Equal("6", ui.MaxAmmoText.text);
		Assert.Equal(".44 Round Ball", ui.ammoTypeText.text);
		Assert.Equal("DoubleAction", ui.fireModeText.text);
		Assert.Equal("oooooo", Pips(ui));
		Assert.Equal("yellow", ui.lowAmmoMeshRenderer.sharedMaterial.name);
		// The counter's texture is offset by 0.1 per round left: 6 rounds give 0.6, and 0 rounds
		// below give 0.
		Assert.Equal(new Vector2(0.6f, 0f), ui.roundsDisplayRenderer.material.GetTextureOffset("_MainTex"));
		Assert.False(ui.reloadMesh.activeSelf);

		for (int i = 0; i < 3; i++)
			Pull();
		Assert.Equal("3", ui.UItext.text);
		Assert.Equal("...ooo", Pips(ui));
		// At 3 rounds the low-ammo mesh already turns red, but the low-ammo sound has not played
		// yet.
		Assert.Equal("red", ui.lowAmmoMeshRenderer.sharedMaterial.name);
		Assert.Equal(0, Count("plays low ammo"));
		Pull();
		Pull();
		// At 1 round left, the low-ammo clip plays once.
		Assert.Equal(1, Count("plays low ammo"));
		Pull();
		Assert.Equal("0", ui.UItext.text);
		Assert.Equal(1, Count("plays empty"));
		Assert.Equal(new Vector2(0f, 0f), ui.roundsDisplayRenderer.material.GetTextureOffset("_MainTex"));
		// On empty, the reload mesh blinks: it is on at once, off after 1 s, and on again after 2
		// s.
		Assert.True(ui.reloadMesh.activeSelf);
		Host.RunSeconds(1f);
		Assert.False(ui.reloadMesh.activeSelf);
		Host.RunSeconds(1f);
		Assert.True(ui.reloadMesh.activeSelf);
		Assert.Equal(6, Count("Revolver gunshot"));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(2, "4")]
	public void LaredoUI_MaterialSwapCounterShowsTheMaterialForTheRoundsLeft(int shots, string rounds)
	{
		Host.Reset();
		Revolver gun = MakeRevolver();
		LaredoRevolverUI ui = MakeUI(gun);
		ui.useMaterialSwapForRounds = true;
		// Materials 0 to 6 are named by their index, so the shown material's name is the count of
		// rounds left.
		for (int i = 0; i <= 6; i++)
			ui.roundsMaterials.Add(Mat(i.ToString()));
		for (int i = 0; i < shots; i++)
			Pull();
		// The extra step lets the UI catch up with the last shot before the name is read.
		Host.Step();
		Assert.Equal(rounds, ui.roundsDisplayRenderer.sharedMaterial.name);
	}

	[Fact]
	public void LaredoUI_PadsTheCounter_NamesSingleAction_AndHidesMeshesWhileEmpty()
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		LaredoRevolverUI ui = MakeUI(gun);
		ui.AddMinCharLength = true;
		// With the minimum length set to 2, single digits get a leading zero: 0 reads "00" and 6
		// reads "06".
		ui.MinCharLength = 2;
		ui.fireModeImage = Shown<Image>("Mode Icon", gun.transform);
		// Sprite 1, "single", is the one shown for this single-action gun.
		ui.fireModeSprites = new[] { new Sprite { name = "safe" }, new Sprite { name = "single" } };
		GameObject cylinderMesh = Child("Cylinder Mesh", gun.transform, Vector3.zero).gameObject;
		ui.meshesToHideWhenEmpty.Add(cylinderMesh);
		Host.Step();
		Assert.Equal("00", ui.UItext.text);
		Assert.Equal("06", ui.MaxAmmoText.text);
		Assert.Equal("Single", ui.fireModeText.text);
		Assert.Equal("single", ui.fireModeImage.sprite.name);
		Assert.False(cylinderMesh.activeSelf);
		// With no rounds in the gun, the round name is blank.
		Assert.Equal("", ui.ammoTypeText.text);

		gun.Chambers[0].Autochamber(Lead);
		Host.Step();
		Assert.Equal("01", ui.UItext.text);
		Assert.True(cylinderMesh.activeSelf);
		// No round name is registered in this test, so the text shows the numeric values of Ball
		// and Lead.
		Assert.Equal("36 2", ui.ammoTypeText.text);
	}

	[Fact]
	public void LaredoUI_LerpedCounterClimbsFromEmpty_AndComesDownAfterAShot()
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		LaredoRevolverUI ui = MakeUI(gun);
		ui.enableDispLerp = true;
		// The shown count moves toward the real one step by step. After 3 steps the display
		// reaches 1 from 0, and after a shot it comes back down to 5.
		ui.DispLerpAmt = 0.2f;
		Host.Step();
		gun.Chambers[0].Autochamber(Lead);
		Host.Step(3);
		Assert.Equal("1", ui.UItext.text);
		for (int i = 1; i < 6; i++)
			gun.Chambers[i].Autochamber(Lead);
		Host.Step(10);
		Pull();
		Host.Step(3);
		Assert.Equal("5", ui.UItext.text);
	}

	[Fact]
	public void LaredoUI_WithTheWarningOff_PlaysNothingAndDoesNotBlink()
	{
		Host.Reset();
		Revolver gun = MakeRevolver();
		LaredoRevolverUI ui = MakeUI(gun);
		ui.enableLowAmmoWarning = false;
		// Blinking is enabled but the warning as a whole is off, so the text stays lit and no clip
		// plays.
		ui.enableLowAmmoBlink = true;
		for (int i = 0; i < 6; i++)
			Pull();
		Host.RunSeconds(0.5f);
		Assert.Equal(0, Count("plays"));
		Assert.True(ui.UItext.enabled);
	}

	[Fact]
	public void LaredoUI_BlinksTheAmmoTextWhileLow()
	{
		Host.Reset();
		Revolver gun = MakeRevolver();
		LaredoRevolverUI ui = MakeUI(gun);
		ui.enableLowAmmoBlink = true;
		// Five shots leave 1 round, the low state in which the text blinks.
		for (int i = 0; i < 5; i++)
			Pull();
		var seen = new HashSet<bool>();
		// Over 13 steps, the text is seen both enabled and disabled.
		for (int i = 0; i < 13; i++)
		{
			Host.Step();
			seen.Add(ui.UItext.enabled);
		}
		Assert.Equal(2, seen.Count);
	}

	// ---- RealisticSpeedloader ----

	static RealisticSpeedloader Speedloader(RealisticSpeedloader.LoadingMode mode, int loaded = 6)
	{
		// The loader spawns away from the gun with six slots and is held in the left hand at once.
		RealisticSpeedloader loader = Loader<RealisticSpeedloader>("Speedloader", new Vector3(-0.3f, 1.2f, 0.2f), 6, loaded);
		loader.OperationMode = mode;
		Player.Grab(Player.Left, loader);
		return loader;
	}

	static void CylinderRelease()
	{
		// The extra step after the press gives the cylinder its frame to open or close.
		Press(i => i.BYButtonDown = true);
		Host.Step();
	}

	static int Loaded(Speedloader loader) { return loader.Chambers.FindAll(c => c.IsLoaded).Count; }

	[Fact]
	public void RealisticSpeedloader_Instant_TouchingAnEmptyOpenCylinderLoadsEveryChamber()
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		RealisticSpeedloader loader = Speedloader(RealisticSpeedloader.LoadingMode.InstantVanilla);
		CylinderRelease();
		Assert.Equal(1, Count("Revolver BreachOpen"));

		Move(Player.Left, gun.Cylinder.transform.position);
		// In instant mode, touching the open empty cylinder moves all six rounds across in one go.
		Assert.Equal(6, Full(gun.Chambers));
		Assert.Equal(0, Loaded(loader));
		Assert.Equal(1, Count("Revolver MagazineIn"));
		// A buzz on the left hand is logged when the rounds go in.
		Assert.Contains("Haptics: left hand buzz", Host.Lines);

		// Pressing release again closes the cylinder, and the next pull fires.
		CylinderRelease();
		Pull();
		Assert.Equal(1, Count("Revolver gunshot"));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void RealisticSpeedloader_Guided_SlidesAlongTheRailIntoTheCylinder_ATwistReleasesTheRounds()
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		RealisticSpeedloader loader = Speedloader(RealisticSpeedloader.LoadingMode.RealisticGuidance);
		// The override profile gives the loader a MagazineEjectRound sound event.
		loader.ProfileOverride = new SpeedloaderProfile_X { MagazineEjectRound = new AudioEvent() };
		CylinderRelease();
		Vector3 face = gun.Cylinder.transform.position;
		Vector3 axis = gun.Cylinder.transform.forward;

		// The hand first lines up 0.1 m behind the cylinder face on its axis, then closes to 0.02
		// m, where the loader catches the rail.
		Move(Player.Left, face - axis * 0.1f);
		Move(Player.Left, face - axis * 0.02f);
		Assert.Equal(1, Count("Revolver HandleForward"));
		// The hand is pushed 0.04 m past the face and 0.01 m off axis. The rail keeps the loader
		// on the axis to within 1.5 mm, and no round is released yet.
		Move(Player.Left, face + axis * 0.04f + Vector3.up * 0.01f);
		Assert.True(Vector3.Distance(face + axis * 0.04f, loader.transform.position) < 0.0015f);
		Assert.Equal(0, Full(gun.Chambers));

		// A 30 degree twist about Z releases the rounds.
		Player.Left.transform.localRotation = Quaternion.Euler(0f, 0f, 30f);
		Host.Step();
		Assert.Equal(6, Full(gun.Chambers));
		Assert.Equal(0, Loaded(loader));
		Assert.Equal(1, Count("Revolver MagazineIn"));

		// Pulling back off the rail plays one generic sound, and the emptied loader stays in the
		// hand.
		Move(Player.Left, face - axis * 0.05f);
		Assert.Equal(1, Count("Sound: Generic"));
		Assert.True(Player.Left.CurrentInteractable == loader);
		Assert.Empty(Host.Exceptions);
	}

	static RevolvingShotgunTrigger MakeShotgun()
	{
		Player.Create();
		var go = new GameObject("Shotgun");
		RevolvingShotgun gun = go.AddComponent<RevolvingShotgun>();
		gun.RoundType = Ball;
		gun.NumChambers = 6;
		gun.Chambers = Chambers(go.transform, 6, false);
		// The cylinder is marked as out, so the reload well will take a loader.
		gun.CylinderLoaded = false;
		// The well sits at the shotgun's origin and is tagged so a speedloader recognises it.
		RevolvingShotgunTrigger well = Part<RevolvingShotgunTrigger>("Reload Well", go.transform, Vector3.zero, 0.04f, true);
		well.tag = "FVRFireArmReloadTriggerWell";
		well.Shotgun = gun;
		Player.Grab(Player.Right, gun);
		return well;
	}

	[Fact]
	public void RealisticSpeedloader_LoadsARevolvingShotgunsReloadWell_AndIsUsedUp()
	{
		Host.Reset();
		RevolvingShotgunTrigger well = MakeShotgun();
		RevolvingShotgun gun = well.Shotgun;
		RealisticSpeedloader loader = Speedloader(RealisticSpeedloader.LoadingMode.InstantVanilla, 4);

		Move(Player.Left, well.transform.position);
		Assert.True(gun.CylinderLoaded);
		// Only the 4 loaded slots fill chambers; the other two chambers stay empty.
		Assert.Equal(4, Full(gun.Chambers));
		// Unity's overloaded == shows the loader was destroyed once it was used up.
		Assert.True(loader == null);
		Assert.Null(Player.Left.CurrentInteractable);
		Assert.Equal(1, Count("Shotgun MagazineIn"));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData("speedloader type")]
	[InlineData("cylinder in")]
	[InlineData("eject delay")]
	[InlineData("not the reload well")]
	public void RealisticSpeedloader_ARevolvingShotgunRefusesIt(string why)
	{
		Host.Reset();
		RevolvingShotgunTrigger well = MakeShotgun();
		RevolvingShotgun gun = well.Shotgun;
		RealisticSpeedloader loader = Speedloader(RealisticSpeedloader.LoadingMode.InstantVanilla);
		// Each row breaks one condition: a speedloader of another type, a cylinder already in, a 5
		// s eject delay still running, or a well without its tag. In every case the loader keeps
		// its 6 rounds.
		if (why == "speedloader type")
			loader.SLType = (Speedloader.SpeedLoaderType_X)1;
		else if (why == "cylinder in")
			gun.CylinderLoaded = true;
		else if (why == "eject delay")
			gun.EjectDelay = 5f;
		else
			well.tag = "Untagged";

		Move(Player.Left, well.transform.position);
		Assert.True(loader != null);
		Assert.Equal(6, Loaded(loader));
		Assert.Equal(0, Count("MagazineIn"));
	}

	[Theory]
	[InlineData(RealisticSpeedloader.LoadingMode.InstantVanilla)]
	public void RealisticSpeedloader_ACylinderWithAnyRoundInOnlyClicks(RealisticSpeedloader.LoadingMode mode)
	{
		Host.Reset();
		Revolver gun = MakeRevolver();
		// Chamber 0 keeps a spent case and the others are emptied. A spent case alone is enough to
		// refuse the load.
		gun.Chambers[0].Fire();
		for (int i = 1; i < 6; i++)
			gun.Chambers[i].Unload();
		RealisticSpeedloader loader = Speedloader(mode);
		CylinderRelease();
		Move(Player.Left, gun.Cylinder.transform.position);
		// The refusal is logged as a BoltRelease click and a buzz, and the loader keeps all its
		// rounds.
		Assert.Equal(1, Count("Revolver BoltRelease"));
		Assert.Contains("Haptics: left hand buzz", Host.Lines);
		Assert.Equal(6, Loaded(loader));
		// No HandleForward is logged, so the guided rail never engages on this cylinder.
		Assert.Equal(0, Count("HandleForward"));
	}

	// Guided: the loader caught on the rail of the open cylinder and pushed in until it is seated.
	static RealisticSpeedloader Seated(Revolver gun, RealisticSpeedloader.ReleaseStyle style)
	{
		RealisticSpeedloader loader = Speedloader(RealisticSpeedloader.LoadingMode.RealisticGuidance);
		loader.MechanicalReleaseStyle = style;
		CylinderRelease();
		Vector3 face = gun.Cylinder.transform.position;
		Vector3 axis = gun.Cylinder.transform.forward;
		// The approach goes from 0.1 m behind the face to 0.02 m behind it, where the loader
		// catches the rail, then 0.04 m past the face, where it is seated.
		Move(Player.Left, face - axis * 0.1f);
		Move(Player.Left, face - axis * 0.02f);
		Move(Player.Left, face + axis * 0.04f);
		return loader;
	}

	[Theory]
	[InlineData(RealisticSpeedloader.ReleaseStyle.TwistToRelease, "twist 15", false)]
	[InlineData(RealisticSpeedloader.ReleaseStyle.TwistToRelease, "touchpad", true)]
	[InlineData(RealisticSpeedloader.ReleaseStyle.PushToRelease, "push 1 m/s", true)]
	[InlineData(RealisticSpeedloader.ReleaseStyle.PushToRelease, "push 0.5 m/s", false)]
	public void RealisticSpeedloader_Guided_ReleasesByItsStyle(RealisticSpeedloader.ReleaseStyle style, string action, bool releases)
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		RealisticSpeedloader loader = Seated(gun, style);
		Transform hand = Player.Left.transform;
		Vector3 axis = gun.Cylinder.transform.forward;
		if (action == "twist 15")
			hand.localRotation = Quaternion.Euler(0f, 0f, 15f);
		else if (action == "touchpad")
			Player.Left.Input.TouchpadDown = true;
		else
			hand.position += axis * (action == "push 1 m/s" ? 0.02f : 0.01f);
		Host.Step();
		Assert.Equal(releases ? 6 : 0, Full(gun.Chambers));
		Assert.Equal(releases ? 0 : 6, Loaded(loader));
	}

	[Fact]
	public void RealisticSpeedloader_Guided_PulledOffTheRailItComesAway()
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		RealisticSpeedloader loader = Seated(gun, RealisticSpeedloader.ReleaseStyle.TwistToRelease);
		// A 0.08 m jump to the side leaves the rail, and after 3 steps the loader is back with the
		// hand.
		Player.Left.transform.position += Vector3.left * 0.08f;
		Host.Step(3);
		Assert.True(Vector3.Distance(loader.transform.position, Player.Left.transform.position) < 0.01f);
		Player.Left.transform.localRotation = Quaternion.Euler(0f, 0f, 30f);
		Host.Step();
		// Off the rail, a twist releases nothing.
		Assert.Equal(0, Full(gun.Chambers));
	}

	[Fact]
	public void RealisticSpeedloader_Guided_EmptiedAndLetGo_IsHeldFreelyWhenTakenUpAgain()
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		RealisticSpeedloader loader = Seated(gun, RealisticSpeedloader.ReleaseStyle.TwistToRelease);
		// The touchpad press releases the seated rounds.
		Player.Left.Input.TouchpadDown = true;
		Host.Step();
		Assert.Equal(6, Full(gun.Chambers));
		Player.Release(Player.Left);
		Host.RunSeconds(0.5f);
		Player.Grab(Player.Left, loader);
		Host.Step(3);
		// The emptied loader, when grabbed again, follows the hand to within 1 cm and is no longer
		// held to the rail.
		Assert.True(Vector3.Distance(loader.transform.position, Player.Left.transform.position) < 0.01f);
	}

	[Fact]
	public void RealisticSpeedloader_Guided_LetGoSeatedItRestsInTheCylinder_UntilTheCylinderCloses()
	{
		Host.Reset();
		Revolver gun = MakeRevolver(false);
		RealisticSpeedloader loader = Seated(gun, RealisticSpeedloader.ReleaseStyle.TwistToRelease);
		Player.Release(Player.Left);
		// The hand moves 0.2 m away after letting go, so the loader is no longer near it.
		Player.Left.transform.position += Vector3.left * 0.2f;
		Host.RunSeconds(0.5f);
		Assert.True(loader.RootRigidbody.isKinematic);
		Assert.True(Vector3.Distance(loader.transform.position, gun.Cylinder.transform.position) < 0.05f);
		// Moving the gun hand 0.3 m and 0.2 m shows that the resting loader goes along with the
		// cylinder.
		Player.Right.transform.position += new Vector3(0.3f, 0.2f, 0f);
		Host.Step(3);
		Assert.True(Vector3.Distance(loader.transform.position, gun.Cylinder.transform.position) < 0.05f);

		// Closing the cylinder frees the loader, which turns non-kinematic and falls more than 0.5
		// m below the gun within half a second.
		CylinderRelease();
		Host.Step();
		Assert.False(loader.RootRigidbody.isKinematic);
		Host.RunSeconds(0.5f);
		Assert.True(loader.transform.position.y < gun.transform.position.y - 0.5f);
	}
}
