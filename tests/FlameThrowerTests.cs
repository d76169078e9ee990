// Issue 4's jobs: the foregrip pilot striker, the enhancer on the host flamethrower, and the underbarrel tank release.
using FistVR;
using StandIn;
using UnityEngine;
using Xunit;

public class FlameThrowerTests
{
	static readonly Vector3 PilotPos = new Vector3(0f, 1.2f, 1.05f);

	class Kit
	{
		public FlameThrower Gun;
		public FlameThrowerForegripTrigger Grip;
		public FlameThrowerEnhancer Fx;
		public FVRFireArmMagazine Tank;
		public ParticleSystemRenderer Flame;
	}

	static Transform Child(GameObject root, string name, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(root.transform, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	static T Part<T>(GameObject root, string name, Vector3 local) where T : Component
	{
		return Child(root, name, local).gameObject.AddComponent<T>();
	}

	static AudioSource Loop(GameObject root, string name, string clip)
	{
		AudioSource source = Part<AudioSource>(root, name, Vector3.zero);
		source.clip = new AudioClip { name = clip };
		source.loop = true;
		return source;
	}

	// A flamethrower at hand height with its tank, foregrip striker (timed burn) and enhancer; grip/enhancer optional.
	static Kit MakeFlamethrower(float fuel = 100f, bool grip = true, bool enhancer = true)
	{
		var kit = new Kit();
		var root = new GameObject("Flamethrower");
		root.SetActive(false);
		root.transform.position = new Vector3(0f, 1.2f, 0.5f);
		kit.Gun = root.AddComponent<FlameThrower>();
		kit.Gun.ParticleVolume = 50f;
		kit.Gun.FireParticles = Part<ParticleSystem>(root, "Flame", new Vector3(0f, 0f, 0.6f));
		kit.Flame = kit.Gun.FireParticles.gameObject.AddComponent<ParticleSystemRenderer>();
		kit.Gun.AudSource_FireLoop = Loop(root, "FireLoop", "roar");
		kit.Gun.PilotLight = Child(root, "Pilot", PilotPos - root.transform.position);
		kit.Gun.AudEvent_Ignite = new AudioEvent();
		kit.Gun.UsesPilotLightSystem = true;
		kit.Tank = Part<FVRFireArmMagazine>(root, "Tank", new Vector3(0f, -0.1f, 0f));
		kit.Tank.FuelAmountLeft = fuel;
		kit.Gun.Magazine = kit.Tank;
		if (grip)
		{
			kit.Grip = Part<FlameThrowerForegripTrigger>(root, "Foregrip", new Vector3(0f, -0.05f, 0.3f));
			kit.Grip.PrimaryObject = kit.Gun;
			kit.Grip.AudEvent_Ignite = new AudioEvent();
		}
		if (enhancer)
		{
			kit.Fx = root.AddComponent<FlameThrowerEnhancer>();
			kit.Fx.BarrelRenderer = Part<MeshRenderer>(root, "Barrel", new Vector3(0f, 0f, 0.4f));
			kit.Fx.CooldownSmokeParticles = Part<ParticleSystem>(root, "Smoke", new Vector3(0f, 0f, 0.5f));
			kit.Fx.DripParticles = Part<ParticleSystem>(root, "Drip", Vector3.zero);
			kit.Fx.GaugeNeedle = Child(root, "Needle", new Vector3(0f, 0.05f, 0f));
			kit.Fx.AudSource_UnlitSprayLoop = Loop(root, "UnlitSpray", "hiss");
			kit.Fx.AudEvent_Sputter = new AudioEvent();
			kit.Fx.AudEvent_Drip = new AudioEvent();
			kit.Fx.SmokeHeatThreshold = 0.1f;
		}
		root.SetActive(true);
		kit.Tank.RootRigidbody.isKinematic = true;
		return kit;
	}

	// The player holds the gun in the right hand and the foregrip in the left.
	static Kit Held(float fuel = 100f, bool grip = true, bool enhancer = true)
	{
		Player.Create();
		Kit kit = MakeFlamethrower(fuel, grip, enhancer);
		Player.Grab(Player.Right, kit.Gun);
		if (grip) Player.Grab(Player.Left, kit.Grip);
		Host.Step();
		return kit;
	}

	static int Count(string line) { return Host.Lines.FindAll(l => l == line).Count; }

	static void Pull(FVRViveHand hand, float trigger, int frames = 1)
	{
		hand.Input.TriggerFloat = trigger;
		Host.Step(frames);
	}

	[Fact]
	public void ForegripPull_StrikesPilot_WhichBurnsItsTimeAndGoesOut()
	{
		Host.Reset();
		Kit kit = Held(enhancer: false);
		kit.Grip.TimedBurnDuration = 1f;
		Assert.False(kit.Gun.PilotLight.gameObject.activeSelf);
		Assert.False(kit.Gun.UsesPilotLightSystem);

		Pull(Player.Left, 0.6f);
		Assert.True(kit.Grip.IsPilotLit);
		Assert.True(kit.Gun.PilotLight.gameObject.activeSelf);
		Assert.Contains("Haptics: left hand buzz", Host.Lines);
		Assert.Equal(1, Count("Sound: Generic at " + PilotPos));

		Pull(Player.Left, 0f);
		Host.RunSeconds(0.9f);
		Assert.True(kit.Grip.IsPilotLit);
		Host.RunSeconds(0.1f);
		Assert.False(kit.Grip.IsPilotLit);
		Assert.False(kit.Gun.PilotLight.gameObject.activeSelf);
	}

	[Theory]
	[InlineData(0.49f, false)]
	[InlineData(0.5f, true)]
	[InlineData(1f, true)]
	public void Foregrip_StrikesOnlyAtHalfPull(float trigger, bool lit)
	{
		Host.Reset();
		Kit kit = Held(enhancer: false);
		Pull(Player.Left, trigger);
		Assert.Equal(lit, kit.Grip.IsPilotLit);
	}

	[Fact]
	public void Foregrip_StrikesOncePerPull_AndEachStrikeRestartsTheBurn()
	{
		Host.Reset();
		Kit kit = Held(enhancer: false);
		kit.Grip.TimedBurnDuration = 1f;
		Pull(Player.Left, 1f, 40);
		Assert.Equal(1, Count("Sound: Generic at " + PilotPos));
		Pull(Player.Left, 0f);
		Pull(Player.Left, 1f);
		Assert.Equal(2, Count("Sound: Generic at " + PilotPos));
		Host.RunSeconds(0.9f);
		Assert.True(kit.Grip.IsPilotLit);
	}

	[Fact]
	public void TimedPilot_BurnsOnAfterTheGripIsLetGo()
	{
		Host.Reset();
		Kit kit = Held(enhancer: false);
		kit.Grip.TimedBurnDuration = 1f;
		Pull(Player.Left, 1f);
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
		Kit kit = Held(enhancer: false);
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
	[InlineData(true, false, 1)]
	[InlineData(false, true, 1)]
	[InlineData(false, false, 0)]
	public void StrikeSound_FallsBackToTheGunsPilotOnSound(bool own, bool gun, int sounds)
	{
		Host.Reset();
		Kit kit = Held(enhancer: false);
		kit.Grip.AudEvent_Ignite = own ? new AudioEvent() : null;
		kit.Gun.AudEvent_PilotOn = gun ? new AudioEvent() : null;
		Pull(Player.Left, 1f);
		Assert.True(kit.Grip.IsPilotLit);
		Assert.Equal(sounds, Count("Sound: Generic at " + PilotPos));
	}
}
