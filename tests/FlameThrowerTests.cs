// Issue 4's jobs: the foregrip pilot striker, the enhancer on the host flamethrower, and the underbarrel tank release.
using FistVR;
using StandIn;
using UnityEngine;
using Xunit;

public class FlameThrowerTests
{
	/// <summary>
	/// World position of the pilot light. Strike sounds are recorded as "at" a position, so tests
	/// format this vector into the expected line when they count pilot strikes.
	/// </summary>
	static readonly Vector3 PilotPos = new Vector3(0f, 1.2f, 1.05f);

	/// <summary>
	/// References a test needs after building: the gun, the foregrip (null when built without one),
	/// the enhancer, the loaded tank, and the flame renderer. Whether that renderer is enabled is
	/// how tests tell that the flame is visible.
	/// </summary>
	class Kit
	{
		public FlameThrower Gun;
		public FlameThrowerForegripTrigger Grip;
		public FlameThrowerEnhancer Fx;
		public FVRFireArmMagazine Tank;
		public ParticleSystemRenderer Flame;
	}

	/// <summary>
	/// SetParent with worldPositionStays false keeps local values, so the localPosition set next is
	/// relative to root.
	/// </summary>
	static Transform Child(GameObject root, string name, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(root.transform, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	/// <summary>
	/// Creates the child through Child, adds a component of type T, and returns the component so it
	/// can be wired straight into a field.
	/// </summary>
	static T Part<T>(GameObject root, string name, Vector3 local) where T : Component
	{
		return Child(root, name, local).gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Makes a looping source on its own child so recorded sound lines carry the object's name and
	/// the clip's name, as in "Sound: UnlitSpray plays hiss". With playOnAwake off it stays silent
	/// until the code under test starts it.
	/// </summary>
	static AudioSource Loop(GameObject root, string name, string clip)
	{
		AudioSource source = Part<AudioSource>(root, name, Vector3.zero);
		source.clip = new AudioClip { name = clip };
		source.loop = true;
		source.playOnAwake = false;
		return source;
	}

	// A flamethrower at hand height with its tank, enhancer and (optionally) foregrip striker with a timed burn.
	static Kit MakeFlamethrower(float fuel, bool grip)
	{
		var kit = new Kit();
		var root = new GameObject("Flamethrower");
		// The root stays inactive while components are added and wired. Their Awake and OnEnable
		// then run at SetActive(true) below, after every reference is set, instead of starting
		// with null fields.
		root.SetActive(false);
		root.transform.position = new Vector3(0f, 1.2f, 0.5f);
		kit.Gun = root.AddComponent<FlameThrower>();
		// 50 is the emission rate the tests read for normal burning. The low-fuel test expects a
		// fifth of it, 10, while sputtering.
		kit.Gun.ParticleVolume = 50f;
		kit.Gun.FireParticles = Part<ParticleSystem>(root, "Flame", new Vector3(0f, 0f, 0.6f));
		kit.Flame = kit.Gun.FireParticles.gameObject.AddComponent<ParticleSystemRenderer>();
		kit.Gun.AudSource_FireLoop = Loop(root, "FireLoop", "roar");
		// The root has no rotation or scale, so the local offset (0, 0, 0.55) puts the pilot
		// exactly at PilotPos in world space. The strike-sound lines depend on that.
		kit.Gun.PilotLight = Child(root, "Pilot", PilotPos - root.transform.position);
		kit.Gun.AudEvent_Ignite = new AudioEvent();
		// Set on here, yet with a foregrip the first test expects it off once the kit is held and
		// stepped.
		kit.Gun.UsesPilotLightSystem = true;
		// With grip false, the gun's own PilotLight object alone stands for the pilot. The
		// FlameShows test uses that case.
		if (grip)
		{
			kit.Grip = Part<FlameThrowerForegripTrigger>(root, "Foregrip", new Vector3(0f, -0.05f, 0.3f));
			kit.Grip.PrimaryObject = kit.Gun;
			kit.Grip.AudEvent_Ignite = new AudioEvent();
		}
		kit.Fx = root.AddComponent<FlameThrowerEnhancer>();
		kit.Fx.BarrelRenderer = Part<MeshRenderer>(root, "Barrel", new Vector3(0f, 0f, 0.4f));
		kit.Fx.CooldownSmokeParticles = Part<ParticleSystem>(root, "Smoke", new Vector3(0f, 0f, 0.5f));
		kit.Fx.DripParticles = Part<ParticleSystem>(root, "Drip", Vector3.zero);
		kit.Fx.GaugeNeedle = Child(root, "Needle", new Vector3(0f, 0.05f, 0f));
		kit.Fx.AudSource_UnlitSprayLoop = Loop(root, "UnlitSpray", "hiss");
		kit.Fx.AudEvent_Sputter = new AudioEvent();
		kit.Fx.AudEvent_Drip = new AudioEvent();
		// The enhancer test expects smoke after letting go of a barrel heated to about 0.25. After
		// four seconds of cooling it expects no smoke.
		kit.Fx.SmokeHeatThreshold = 0.1f;
		root.SetActive(true);
		// The tank is a separate object made after activation and loaded through LoadMag. Its
		// FuelAmountLeft is the figure the gauge and sputter tests read.
		kit.Tank = new GameObject("Tank").AddComponent<FVRFireArmMagazine>();
		kit.Tank.FuelAmountLeft = fuel;
		kit.Gun.LoadMag(kit.Tank);
		return kit;
	}

	// The player holds the gun in the right hand and the foregrip in the left.
	static Kit Held(float fuel = 100f, bool grip = true)
	{
		// The player is created first so both hands exist to grab the kit.
		Player.Create();
		Kit kit = MakeFlamethrower(fuel, grip);
		Player.Grab(Player.Right, kit.Gun);
		if (grip) Player.Grab(Player.Left, kit.Grip);
		// One step lets the grabs take effect before the test reads any state.
		Host.Step();
		return kit;
	}

	/// <summary>
	/// Counts exact matches, not substrings. Tests use it to count sounds at one position or haptic
	/// pulses.
	/// </summary>
	static int Count(string line) { return Host.Lines.FindAll(l => l == line).Count; }

	/// <summary>
	/// Sets the analogue trigger and steps the given number of frames. The value stays set after
	/// return, so a later Pull with 0 is what lets go.
	/// </summary>
	static void Pull(FVRViveHand hand, float trigger, int frames = 1)
	{
		hand.Input.TriggerFloat = trigger;
		Host.Step(frames);
	}

	[Fact]
	public void ForegripPull_StrikesPilot_WhichBurnsItsTimeAndGoesOut()
	{
		Host.Reset();
		Kit kit = Held();
		// A one-second burn. The lit check after 0.9 s and the out check at 1.0 s bracket when it
		// expires.
		kit.Grip.TimedBurnDuration = 1f;
		Assert.False(kit.Gun.PilotLight.gameObject.activeSelf);
		Assert.False(kit.Gun.UsesPilotLightSystem);

		// 0.6 is past the half-pull point. One strike gives one left-hand buzz and exactly one
		// sound at the pilot.
		Pull(Player.Left, 0.6f);
		Assert.True(kit.Grip.IsPilotLit);
		Assert.True(kit.Gun.PilotLight.gameObject.activeSelf);
		Assert.Contains("Haptics: left hand buzz", Host.Lines);
		Assert.Equal(1, Count("Sound: Generic at " + PilotPos));

		// The trigger drops at once, so the pilot keeps burning on its timer alone, not because
		// the trigger is held.
		Pull(Player.Left, 0f);
		Host.RunSeconds(0.9f);
		Assert.True(kit.Grip.IsPilotLit);
		Host.RunSeconds(0.1f);
		Assert.False(kit.Grip.IsPilotLit);
		Assert.False(kit.Gun.PilotLight.gameObject.activeSelf);
	}

	/// <summary>
	/// The boundary cases: exactly 0.5 strikes and 0.49 does not.
	/// </summary>
	[Theory]
	[InlineData(0.49f, false)]
	[InlineData(0.5f, true)]
	public void Foregrip_StrikesOnlyAtHalfPull(float trigger, bool lit)
	{
		Host.Reset();
		Kit kit = Held();
		Pull(Player.Left, trigger);
		Assert.Equal(lit, kit.Grip.IsPilotLit);
	}

	[Fact]
	public void Foregrip_StrikesOncePerPull_AndEachStrikeRestartsTheBurn()
	{
		Host.Reset();
		Kit kit = Held();
		kit.Grip.TimedBurnDuration = 1f;
		// The trigger is held fully for 40 frames yet there is one sound. The strike fires on
		// crossing the threshold, not on every frame held.
		Pull(Player.Left, 1f, 40);
		Assert.Equal(1, Count("Sound: Generic at " + PilotPos));
		Pull(Player.Left, 0f);
		// A new pull after dropping to 0 strikes a second time. The lit check 0.9 s later shows
		// the one-second burn restarted from this strike.
		Pull(Player.Left, 1f);
		Assert.Equal(2, Count("Sound: Generic at " + PilotPos));
		Host.RunSeconds(0.9f);
		Assert.True(kit.Grip.IsPilotLit);
	}

	[Fact]
	public void TimedPilot_BurnsOnAfterTheGripIsLetGo()
	{
		Host.Reset();
		Kit kit = Held();
		kit.Grip.TimedBurnDuration = 1f;
		Pull(Player.Left, 1f);
		// Letting go of the foregrip mid-burn leaves a timed pilot lit. It goes out only when its
		// 0.5 + 0.5 s are up.
		Player.Release(Player.Left);
		Host.RunSeconds(0.5f);
		Assert.True(kit.Grip.IsPilotLit);
		Host.RunSeconds(0.5f);
		Assert.False(kit.Grip.IsPilotLit);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void HoldToKeepLit_GoesOutWhenTriggerDropsOrGripIsLetGo(bool letGo)
	{
		Host.Reset();
		Kit kit = Held();
		// With HoldToKeepPilotLit on, 600 held frames keep the pilot lit. Dropping to 0.3, below
		// half pull, or releasing the grip puts the pilot and its object out straight after.
		kit.Grip.HoldToKeepPilotLit = true;
		Pull(Player.Left, 1f, 600);
		Assert.True(kit.Grip.IsPilotLit);
		if (letGo) Player.Release(Player.Left);
		else Pull(Player.Left, 0.3f);
		Assert.False(kit.Grip.IsPilotLit);
		Assert.False(kit.Gun.PilotLight.gameObject.activeSelf);
	}

	// The grip's own ignite sound first, else the gun's pilot-on sound, else none.
	[Theory]
	[InlineData(false, true, 1)]
	[InlineData(false, false, 0)]
	public void StrikeSound_FallsBackToTheGunsPilotOnSound(bool own, bool gun, int sounds)
	{
		Host.Reset();
		Kit kit = Held();
		// The grip's own sound is cleared here. In the first case the gun's AudEvent_PilotOn gives
		// the one sound. In the second case the pilot still lights, but no sound is recorded.
		kit.Grip.AudEvent_Ignite = own ? new AudioEvent() : null;
		kit.Gun.AudEvent_PilotOn = gun ? new AudioEvent() : null;
		Pull(Player.Left, 1f);
		Assert.True(kit.Grip.IsPilotLit);
		Assert.Equal(sounds, Count("Sound: Generic at " + PilotPos));
	}

	[Fact]
	public void Enhancer_UnlitSprayHidden_LitFlameRoars_HeatsDripsAndCools_GaugeFollowsTank()
	{
		Host.Reset();
		Kit kit = Held();
		FVRViveHand right = Player.Right;
		// Five frames of spray without a pilot draw fuel, yet the flame renderer stays off, the
		// roar loop is muted, the hiss loop plays and heat stays 0.
		Pull(right, 1f, 5);
		Assert.True(kit.Tank.FuelAmountLeft < 100f);
		Assert.False(kit.Flame.enabled);
		Assert.True(kit.Gun.AudSource_FireLoop.mute);
		Assert.Contains("Sound: UnlitSpray plays hiss", Host.Lines);
		Assert.Equal(0f, kit.Fx.Heat);
		// Keeps the count of sounds at the gun so the next step can check for exactly one more,
		// the ignition.
		int sounds = Count("Sound: Generic at " + kit.Gun.transform.position);

		// Striking the pilot mid-spray shows the flame, unmutes the roar and stops the hiss.
		Pull(Player.Left, 1f, 2);
		Assert.True(kit.Flame.enabled);
		Assert.False(kit.Gun.AudSource_FireLoop.mute);
		Assert.False(kit.Fx.AudSource_UnlitSprayLoop.isPlaying);
		Assert.Equal(sounds + 1, Count("Sound: Generic at " + kit.Gun.transform.position));

		// After a second lit, heat is near 0.25 and emission weight is heat squared, so 0.25 gives
		// 0.0625. Smoke stays off while firing.
		Host.RunSeconds(1f);
		Assert.Contains("Haptics: right hand buzz", Host.Lines);
		Assert.InRange(kit.Fx.Heat, 0.2f, 0.3f);
		var block = new MaterialPropertyBlock();
		kit.Fx.BarrelRenderer.GetPropertyBlock(block);
		Assert.Equal(kit.Fx.Heat * kit.Fx.Heat, block.GetFloat("_EmissionWeight"), 4);
		Assert.False(kit.Fx.CooldownSmokeParticles.gameObject.activeSelf);

		// Letting go emits six drip particles and stops the roar. Heat above the 0.1 threshold
		// brings on the cooldown smoke.
		Pull(right, 0f, 2);
		Assert.Contains("Effect: Drip emits 6", Host.Lines);
		Assert.Contains("Sound: FireLoop stops roar", Host.Lines);
		Assert.True(kit.Fx.CooldownSmokeParticles.gameObject.activeSelf);
		float hot = kit.Fx.Heat;
		Host.RunSeconds(4f);
		Assert.True(kit.Fx.Heat < hot);
		Assert.False(kit.Fx.CooldownSmokeParticles.gameObject.activeSelf);
		// The gauge angle is fuel / 100 × 180 degrees, so 50 fuel left reads 90. It is compared to
		// whole degrees.
		Assert.Equal(kit.Tank.FuelAmountLeft / 100f * 180f, kit.Fx.GaugeNeedle.localEulerAngles.z, 0);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// 50, the ParticleVolume, when burning normally, and 10 while sputtering.
	/// </summary>
	static float Rate(Kit kit) { return kit.Gun.FireParticles.emission.rateOverTime.constantMax; }

	/// <summary>
	/// Puts the gun under valve control with a valve component at the given position. The haptics
	/// and heat tests vary this position.
	/// </summary>
	static void Valve(Kit kit, float pos)
	{
		kit.Gun.UsesValve = true;
		kit.Gun.Valve = Part<FlameThrowerValve_X>(kit.Gun.gameObject, "Valve", Vector3.zero);
		kit.Gun.Valve.ValvePos = pos;
	}

	// Below SputterFuelThreshold (8) a burning flame chokes to a fifth with a pop; unlit spray never sputters.
	[Theory]
	[InlineData(5f, true, true)]
	[InlineData(5f, false, false)]
	public void LowFuel_SputtersOnlyWhileBurning(float fuel, bool lit, bool sputters)
	{
		Host.Reset();
		Kit kit = Held(fuel);
		if (lit) Pull(Player.Left, 1f);
		Pull(Player.Right, 1f, 2);
		// In the burning case the rate falls from 50 to 10 and the volume from 1 to 0.2. The two
		// sounds at the gun are the ignition and the sputter pop. Unlit spray keeps 50 and 1 and
		// records none.
		Assert.Equal(sputters ? 10f : 50f, Rate(kit));
		Assert.Equal(sputters ? 0.2f : 1f, kit.Gun.AudSource_FireLoop.volume, 4);
		Assert.Equal(sputters ? 2 : lit ? 1 : 0, Count("Sound: Generic at " + kit.Gun.transform.position));
	}

	// Without a foregrip the gun's PilotLight object is the pilot; RequirePilotToIgnite off burns any spray.
	[Theory]
	[InlineData(false, true, true, true)]
	[InlineData(false, true, false, false)]
	[InlineData(true, false, false, true)]
	public void FlameShows_OnlyWithPilotOrWithoutTheRule(bool grip, bool require, bool pilotShown, bool flameShown)
	{
		Host.Reset();
		Kit kit = Held(grip: grip);
		kit.Fx.RequirePilotToIgnite = require;
		// Without a foregrip the test shows or hides the gun's PilotLight object directly. In the
		// grip case, with the rule off, no strike is made and the flame still shows.
		if (!grip) kit.Gun.PilotLight.gameObject.SetActive(pilotShown);
		Pull(Player.Right, 1f, 3);
		Assert.Equal(flameShown, kit.Flame.enabled);
		Assert.Equal(!flameShown, kit.Gun.AudSource_FireLoop.mute);
		Assert.Equal(flameShown, kit.Fx.Heat > 0f);
	}

	// Pulses every 0.028 s fully open, 0.05 s half open, 0.072 s closed: 2, 3 or 4 frames.
	[Theory]
	[InlineData(0.5f, 16)]
	public void Haptics_QuickenAsTheValveOpens(float valve, int buzzes)
	{
		Host.Reset();
		Kit kit = Held();
		Valve(kit, valve);
		// Half open pulses every three frames, so 50 frames give 50 / 3 = 16 whole pulses.
		Pull(Player.Right, 1f, 50);
		Assert.Equal(buzzes, Count("Haptics: right hand buzz"));
	}

	// 0.25 heat a second, times the valve (at least 0.5) when scaled with it.
	[Theory]
	[InlineData(0.3f, true, 0.125f)]
	[InlineData(0.3f, false, 0.25f)]
	public void BarrelHeat_FollowsTheValve(float valve, bool scaled, float heat)
	{
		Host.Reset();
		Kit kit = Held();
		Valve(kit, valve);
		kit.Fx.ScaleHapticsWithValve = scaled;
		Pull(Player.Left, 1f);
		Pull(Player.Right, 1f, 51);
		// In the scaled case, valve 0.3 is raised to the 0.5 minimum: 0.25 × 0.5 = 0.125 over the
		// second. Unscaled, the second gives the full 0.25.
		Assert.Equal(heat, kit.Fx.Heat, 3);
	}

	// The gauge reads against the fullest tank seen, at least 100.
	[Theory]
	[InlineData(200f, 180f)]
	public void Gauge_ReadsFuelAgainstTheFullestTankSeen(float fuel, float angle)
	{
		Host.Reset();
		Kit kit = Held(fuel);
		// A 200-fuel tank sets the full mark to 200, so 200 / 200 × 180 = 180. A 50-fuel tank
		// would read 90 against the floor of 100.
		Host.RunSeconds(3f);
		Assert.Equal(angle, kit.Fx.GaugeNeedle.localEulerAngles.z, 0);
	}

	[Fact]
	public void Enhancer_WithoutAFlamethrower_ReportsAndIdles()
	{
		Host.Reset();
		var go = new GameObject("Loose");
		go.AddComponent<FlameThrowerEnhancer>();
		// With nothing to drive, the enhancer records the error over three frames and throws no
		// exceptions.
		Host.Step(3);
		Assert.Contains("Error: [FlameThrowerEnhancer] Missing TargetFlameThrower component reference!", Host.Lines);
		Assert.Empty(Host.Exceptions);
	}

	// An underbarrel flamethrower with its tank loaded (parented, rigidbody stored as a loaded magazine's is).
	static UBFlameTankRelease MakeUnderbarrel(bool firearm = true, bool tank = true)
	{
		var root = new GameObject("Underbarrel");
		root.transform.position = new Vector3(0f, 1f, 0.6f);
		AttachableFirearm ub = root.AddComponent<AttachableFirearm>();
		UBFlameTankRelease release = Part<UBFlameTankRelease>(root, "TankRelease", new Vector3(0f, -0.05f, 0.1f));
		// firearm false leaves AFireArm unset. tank false returns before a magazine is added.
		// Either way the release has nothing to eject.
		if (firearm) release.AFireArm = ub;
		if (!tank) return release;
		ub.Magazine = Part<FVRFireArmMagazine>(root, "UBTank", new Vector3(0f, -0.08f, 0f));
		ub.Magazine.StoreAndDestroyRigidbody();
		return release;
	}

	[Fact]
	public void GrabbingTheRelease_EjectsTheTankIntoThatHand()
	{
		Host.Reset();
		Player.Create();
		UBFlameTankRelease release = MakeUnderbarrel();
		FVRFireArmMagazine tank = release.AFireArm.Magazine;
		FVRViveHand left = Player.Left;
		// Grab succeeds, but the hand ends up holding the tank, not the release. The weapon's
		// Magazine is cleared and the tank is unparented.
		Assert.True(Player.Grab(left, release));
		Assert.Null(release.AFireArm.Magazine);
		Assert.Same(tank, left.CurrentInteractable);
		Assert.Same(left, tank.m_hand);
		Assert.Null(tank.transform.parent);

		// The hand moves by (0.3, 0.2, 0). Two frames later the tank sits within 1 cm of the same
		// offset from the hand.
		Vector3 offset = tank.transform.position - left.transform.position;
		left.transform.position += new Vector3(0.3f, 0.2f, 0f);
		Host.Step(2);
		Assert.True(Vector3.Distance(left.transform.position + offset, tank.transform.position) < 0.01f);
		Player.Release(left);
		Assert.Null(tank.m_hand);
		// With its tank gone, the release reports itself not interactable.
		Assert.False(release.IsInteractable());
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(false, true)]
	public void TankRelease_CannotBeGrabbedWithoutATankOrItsWeapon(bool firearm, bool tank)
	{
		Host.Reset();
		Player.Create();
		UBFlameTankRelease release = MakeUnderbarrel(firearm, tank);
		Assert.False(Player.Grab(Player.Left, release));
		Assert.Null(Player.Left.CurrentInteractable);
	}
}
