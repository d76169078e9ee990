// Issue 3's jobs: lighters, match, flare, flaming sword, glowstick, grenade glow, pepper spray, kebab grill.
using System.Collections.Generic;
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using Xunit;

public class FlamesTests
{
	// Something that can burn: records the damage it takes; its FVRIgnitable tells whether it caught fire.
	class Burnable : MonoBehaviour, IFVRDamageable
	{
		/// <summary>
		/// Every Damage is kept in order, so Hits[0] is the first touch and Count shows whether
		/// burning went on.
		/// </summary>
		public readonly List<Damage> Hits = new List<Damage>();
		public void Damage(Damage d) { Hits.Add(d); }
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPos)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = localPos;
		return go;
	}

	/// <summary>
	/// Clip length matters where code waits for a clip to end. The sword's roar is checked 0.5 s
	/// after lighting, the default length of its ignite clip.
	/// </summary>
	static AudioClip Clip(string name, float length = 0.5f) { return new AudioClip { name = name, length = length }; }

	// A lighter-like item (Lighter, BicLighter, MatchStick share these fields): a flame whose ray runs 0.05 to 0.25 m above it.
	static T MakeFlameItem<T>(string name) where T : FVRPhysicalObject
	{
		// The template is used only through Object.Instantiate, so recorded sound lines name the
		// clone, ending in "(Clone)".
		GameObject go = Host.AsPrefab(new GameObject(name));
		go.AddComponent<BoxCollider>().size = new Vector3(0.02f, 0.06f, 0.01f);
		// dynamic lets one helper set same-named fields on three unrelated types. A field any of
		// them lacks fails only at run time.
		dynamic item = go.AddComponent<T>();
		item.Flame = Child(go, "Flame", new Vector3(0f, 0.05f, 0f)).transform;
		item.Flame.gameObject.SetActive(false);
		// The joints at 0.05 and 0.25 m bound the flame's ray. The crate is placed at 0.15 m,
		// inside that span.
		item.FlameJoints = new[] { Child(go, "Joint0", new Vector3(0f, 0.05f, 0f)).transform, Child(go, "Joint1", new Vector3(0f, 0.25f, 0f)).transform };
		item.FlameWeights = new[] { 0.2f, 0.6f };
		item.Sparks = Child(go, "Sparks", Vector3.zero).AddComponent<ParticleSystem>();
		item.AlloyLight = Child(go, "Light", new Vector3(0f, 0.1f, 0f)).AddComponent<AlloyAreaLight>();
		item.Audio_Lighter = go.AddComponent<AudioSource>();
		item.AudioClip_Strike = Clip("strike");
		// ~0 sets every bit, so the fire ray tests all layers.
		item.LM_FireDamage = (LayerMask)(~0);
		return (T)item;
	}

	// Held in the right hand, with a burnable box 0.15 m above it (in the flame's ray) or off to the side.
	static T HoldFlameItem<T>(T prefab, out Burnable target, bool inRay = true) where T : FVRPhysicalObject
	{
		Player.Create();
		T item = Object.Instantiate(prefab, Player.Right.transform.position, Quaternion.identity);
		Player.Grab(Player.Right, item);
		var box = new GameObject("Crate");
		// The off-ray case shifts the crate 0.3 m along x. The vertical ray then misses the 0.05 m
		// box entirely.
		box.transform.position = item.transform.position + (inRay ? new Vector3(0f, 0.15f, 0f) : new Vector3(0.3f, 0.15f, 0f));
		box.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.05f);
		// FVRIgnitable lets tests read IsOnFire. Burnable records the damage taken.
		box.AddComponent<FVRIgnitable>();
		target = box.AddComponent<Burnable>();
		return item;
	}

	/// <summary>
	/// The AX button is read in streamlined mode. The flag stays on afterwards, so tests that swipe
	/// next turn it off first.
	/// </summary>
	static void PressAX(FVRViveHand hand)
	{
		hand.IsInStreamlinedMode = true;
		hand.Input.AXButtonDown = true;
		Host.Step();
	}

	static int Count(string line) { return Host.Lines.FindAll(l => l == line).Count; }

	[Fact]
	public void Lighter_ButtonLightsIt_FlameBurnsAndIgnitesWhatItTouches_SwipeClosesIt()
	{
		Host.Reset();
		Lighter prefab = MakeFlameItem<Lighter>("Zippo");
		prefab.AudioClip_Extinguish = Clip("snap shut");
		Lighter lighter = HoldFlameItem(prefab, out Burnable crate);
		// One step with the lighter shut leaves the crate untouched, though it sits in the ray.
		Host.Step();
		Assert.Empty(crate.Hits);

		// One press shows the flame, plays the strike, emits two sparks and sets the crate on
		// fire. The first hit is 50 thermal damage of class Melee.
		PressAX(Player.Right);
		Assert.True(lighter.Flame.gameObject.activeSelf);
		Assert.Contains("Sound: Zippo(Clone) plays strike", Host.Lines);
		Assert.Contains("Effect: Sparks emits 2", Host.Lines);
		Assert.True(crate.GetComponent<FVRIgnitable>().IsOnFire);
		Assert.Contains("FX: Crate catches fire", Host.Lines);
		Assert.Equal(50f, crate.Hits[0].Dam_Thermal);
		Assert.Equal(Damage.DamageClass.Melee, crate.Hits[0].Class);
		// After a second lit, the flame scale is above 0.5 and the light above 0.2.
		Host.RunSeconds(1f);
		Assert.True(lighter.Flame.localScale.x > 0.5f);
		Assert.True(lighter.AlloyLight.Intensity > 0.2f);

		// Streamlined mode goes off so the touchpad swipe is read. A downward swipe from 0.7 to
		// -0.7 closes the lid.
		Player.Right.IsInStreamlinedMode = false;
		Player.Swipe(Player.Right, new Vector2(0f, 0.7f), new Vector2(0f, -0.7f));
		Assert.False(lighter.Flame.gameObject.activeSelf);
		Assert.Contains("Sound: Zippo(Clone) plays snap shut", Host.Lines);
		// Once shut, no further hits arrive during a second, and the flame scale falls below 0.15.
		int hits = crate.Hits.Count;
		Host.RunSeconds(1f);
		Assert.Equal(hits, crate.Hits.Count);
		Assert.True(lighter.Flame.localScale.x < 0.15f);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(-0.6f, 0.2f, 0f, 0f, true)]
	[InlineData(-0.2f, 0.2f, 0f, 0f, false)]
	public void Lighter_SwipeLightsOnlyWhenVerticalAndLongEnough(float fromY, float toY, float fromX, float toX, bool lights)
	{
		Host.Reset();
		Lighter lighter = HoldFlameItem(MakeFlameItem<Lighter>("Zippo"), out Burnable crate);
		Player.Swipe(Player.Right, new Vector2(fromX, fromY), new Vector2(toX, toY));
		Assert.Equal(lights, lighter.Flame.gameObject.activeSelf);
		Assert.Equal(lights, crate.Hits.Count > 0);
	}

	[Theory]
	[InlineData(true, true)]
	[InlineData(false, false)]
	public void LitFlame_BurnsOnlyWhatIsInItsRay_FoundOnColliderOrBody(bool inRay, bool onBody)
	{
		Host.Reset();
		Lighter lighter = HoldFlameItem(MakeFlameItem<Lighter>("Zippo"), out Burnable crate, inRay);
		if (onBody)
		{
			// The hit collider is a child part; the components sit on the rigidbody's object.
			crate.GetComponent<BoxCollider>().enabled = false;
			// Kinematic, so the body holds still in the ray rather than falling away.
			crate.gameObject.AddComponent<Rigidbody>().isKinematic = true;
			Child(crate.gameObject, "Lid", Vector3.zero).AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.05f);
		}
		PressAX(Player.Right);
		// In the ray, reached through the body, the crate is hit and set on fire. Off the ray it
		// gets neither.
		Assert.Equal(inRay, crate.Hits.Count > 0);
		Assert.Equal(inRay, crate.GetComponent<FVRIgnitable>().IsOnFire);
	}

	[Fact]
	public void BicLighter_StrikesUntilItCatches_ThenBurnsAndIgnites()
	{
		Host.Reset();
		BicLighter lighter = HoldFlameItem(MakeFlameItem<BicLighter>("Bic"), out Burnable crate);
		// Capped at 20 presses so a lighter that never catches fails the assertion instead of
		// looping forever.
		int strikes = 0;
		while (!lighter.Flame.gameObject.activeSelf && strikes < 20)
		{
			PressAX(Player.Right);
			strikes++;
		}
		Assert.True(lighter.Flame.gameObject.activeSelf);
		// Every press, failed or not, gives exactly one strike sound and one burst of two sparks.
		Assert.Equal(strikes, Count("Sound: Bic(Clone) plays strike"));
		Assert.Equal(strikes, Count("Effect: Sparks emits 2"));
		Assert.True(crate.GetComponent<FVRIgnitable>().IsOnFire);
		Assert.NotEmpty(crate.Hits);

		Player.Right.IsInStreamlinedMode = false;
		Player.Swipe(Player.Right, new Vector2(0f, 0.7f), new Vector2(0f, -0.7f));
		Assert.False(lighter.Flame.gameObject.activeSelf);
		Assert.Empty(Host.Exceptions);
	}

	// Strike k (counted from 1) lights with chance LightChance + 0.1 (k - 1); a lighter put out starts again at LightChance.
	[Theory]
	[InlineData(0f, 2, 11)]
	public void BicLighter_ChanceRisesByATenthPerFailedStrike_AndResetsWhenPutOut(float chance, int fewest, int most)
	{
		Host.Reset();
		BicLighter prefab = MakeFlameItem<BicLighter>("Bic");
		prefab.LightChance = chance;
		BicLighter lighter = HoldFlameItem(prefab, out Burnable crate);
		for (int round = 0; round < 3; round++)
		{
			int strikes = 0;
			while (!lighter.Flame.gameObject.activeSelf && strikes < 20)
			{
				PressAX(Player.Right);
				strikes++;
			}
			Assert.InRange(strikes, fewest, most);
			// One more press on the lit lighter puts it out. A chance left at its raised value
			// would let the next round catch on the first press, below the minimum of 2.
			PressAX(Player.Right);
			Assert.False(lighter.Flame.gameObject.activeSelf);
		}
	}

	[Theory]
	[InlineData(-0.7f, 0.7f, false)]
	public void BicLighter_OnlyADownwardSwipeStrikes(float fromY, float toY, bool strikes)
	{
		Host.Reset();
		BicLighter prefab = MakeFlameItem<BicLighter>("Bic");
		prefab.LightChance = 1f;
		BicLighter lighter = HoldFlameItem(prefab, out Burnable crate);
		Player.Swipe(Player.Right, new Vector2(0f, fromY), new Vector2(0f, toY));
		Assert.Equal(strikes, lighter.Flame.gameObject.activeSelf);
	}

	static MatchStick MakeMatch(float burn = 2f, float delay = 3f)
	{
		MatchStick prefab = MakeFlameItem<MatchStick>("Match");
		prefab.AudioClip_Extinguish = Clip("fizzle");
		// BurnDuration is the seconds lit. DestructionDelay is the seconds before the match goes
		// once it is put down.
		prefab.BurnDuration = burn;
		prefab.DestructionDelay = delay;
		// The filter and renderer sit on the root so the test can check the swap to the burnt mesh
		// and material.
		prefab.matchstickMeshFilter = prefab.gameObject.AddComponent<MeshFilter>();
		prefab.matchstickRenderer = prefab.gameObject.AddComponent<MeshRenderer>();
		prefab.burntMesh = new Mesh { name = "burnt" };
		prefab.burntMaterial = new Material(Shader.Find("Standard")) { name = "charred" };
		return prefab;
	}

	[Fact]
	public void Match_StrikeLightsIt_BurnsOut_AndGoesAfterBeingPutDown()
	{
		Host.Reset();
		MatchStick match = HoldFlameItem(MakeMatch(), out Burnable crate);
		PressAX(Player.Right);
		Assert.True(match.Flame.gameObject.activeSelf);
		Assert.Contains("Sound: Match(Clone) plays strike", Host.Lines);
		Assert.True(crate.GetComponent<FVRIgnitable>().IsOnFire);

		// At 2 s the match burns out: flame off, fizzle sound, and the burnt mesh and charred
		// material in place.
		Host.RunSeconds(2f);
		Assert.False(match.Flame.gameObject.activeSelf);
		Assert.Contains("Sound: Match(Clone) plays fizzle", Host.Lines);
		Assert.Equal("burnt", match.matchstickMeshFilter.mesh.name);
		Assert.Equal("charred", match.matchstickRenderer.sharedMaterial.name);
		int hits = crate.Hits.Count;

		// Four more seconds in hand and the match still exists, so the removal countdown waits for
		// it to be put down.
		Host.RunSeconds(4f);
		Assert.True(match != null);
		Player.Release(Player.Right);
		// Released, it is gone between 2.9 and 3.1 s, bracketing the 3 s delay. The crate takes no
		// hits after burnout.
		Host.RunSeconds(2.9f);
		Assert.True(match != null);
		Host.RunSeconds(0.2f);
		Assert.True(match == null);
		Assert.Equal(hits, crate.Hits.Count);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void Match_LightsOnlyOnce()
	{
		Host.Reset();
		MatchStick match = HoldFlameItem(MakeMatch(burn: 0.5f), out Burnable crate);
		// Burnt out after 0.5 s. Neither a press nor a downward swipe relights it, and only one
		// strike sound is recorded.
		PressAX(Player.Right);
		Host.RunSeconds(1f);
		PressAX(Player.Right);
		Player.Right.IsInStreamlinedMode = false;
		Player.Swipe(Player.Right, new Vector2(0f, 0.7f), new Vector2(0f, -0.7f));
		Assert.False(match.Flame.gameObject.activeSelf);
		Assert.Equal(1, Count("Sound: Match(Clone) plays strike"));
	}

	[Fact]
	public void BurntMatch_PickedUpAgain_RestartsItsCountdown()
	{
		Host.Reset();
		MatchStick match = HoldFlameItem(MakeMatch(burn: 0.5f, delay: 1f), out Burnable crate);
		PressAX(Player.Right);
		Host.RunSeconds(0.6f);
		// Released 0.1 s after burnout and retaken 0.8 s later, short of the 1 s delay. After the
		// second release it still exists at 0.9 s and is gone by 1.1 s, so the full delay counts
		// from that release.
		Player.Release(Player.Right);
		Host.RunSeconds(0.8f);
		Player.Grab(Player.Right, match);
		Host.RunSeconds(2f);
		Player.Release(Player.Right);
		Host.RunSeconds(0.9f);
		Assert.True(match != null);
		Host.RunSeconds(0.2f);
		Assert.True(match == null);
	}

	/// <summary>
	/// A child source named name, so recorded lines read "Sound: name plays clip".
	/// </summary>
	static AudioSource Sound(GameObject parent, string name, string clip, float length = 0.5f)
	{
		AudioSource source = Child(parent, name, Vector3.zero).AddComponent<AudioSource>();
		source.clip = Clip(clip, length);
		source.playOnAwake = false;
		return source;
	}

	// A road flare held upright in the left hand: cap on top, strike area at the bottom end.
	static FlareBody HoldFlare(int minStrikes = 2, int maxStrikes = 5)
	{
		Player.Create();
		GameObject go = Host.AsPrefab(new GameObject("Flare"));
		go.AddComponent<BoxCollider>().size = new Vector3(0.03f, 0.16f, 0.03f);
		FlareBody flare = go.AddComponent<FlareBody>();
		// Ignition comes on a strike count from MinStrikesToIgnite to MaxStrikesToIgnite. The
		// flame then lasts FlareLifetime, 3 s.
		flare.MinStrikesToIgnite = minStrikes;
		flare.MaxStrikesToIgnite = maxStrikes;
		flare.FlareLifetime = 3f;
		// The cap and its attach point sit 0.12 m up. The strike area sits 0.12 m down.
		flare.HeadAttachPoint = Child(go, "CapPoint", new Vector3(0f, 0.12f, 0f)).transform;
		BoxCollider area = Child(go, "StrikeArea", new Vector3(0f, -0.12f, 0f)).AddComponent<BoxCollider>();
		area.size = new Vector3(0.04f, 0.04f, 0.04f);
		flare.StrikeArea = area;
		GameObject cap = Child(go, "Cap", new Vector3(0f, 0.12f, 0f));
		cap.AddComponent<SphereCollider>().radius = 0.015f;
		// The cap's own body. The tests expect it non-kinematic once taken and kinematic once back
		// on the flare.
		cap.AddComponent<Rigidbody>();
		FlareHead head = cap.AddComponent<FlareHead>();
		head.StrikeCollider = cap.GetComponent<SphereCollider>();
		flare.FlareHead = cap;
		flare.StrikeSound = Sound(go, "StrikeSound", "scrape");
		flare.IgniteSound = Sound(go, "IgniteSound", "whoosh");
		flare.BurnLoopSound = Sound(go, "BurnLoop", "hiss");
		flare.DieSound = Sound(go, "DieSound", "sputter");
		flare.FlareEffectsRoot = Child(go, "Flame", Vector3.zero);
		flare.FlareEffectsRoot.AddComponent<Light>();
		FlareBody body = Object.Instantiate(flare, Player.Left.transform.position, Quaternion.identity);
		Player.Grab(Player.Left, body);
		return body;
	}

	// The right hand brings the cap's end sideways onto the strike area and back, step metres per frame.
	static void StrikeCap(FlareBody flare, float step = 0.04f)
	{
		Vector3 area = flare.StrikeArea.transform.position;
		foreach (int k in new[] { 3, 2, 1, 0, 1, 2, 3 })
		{
			// The strike area is a 0.04 m box (half-width 0.02) and the cap radius is 0.015, so
			// contact starts at 0.035 m. With step 0.04 the x offsets run 0.15, 0.11, 0.07, 0.03
			// and back, touching only at 0.03 and moving 0.04 m per frame.
			Player.Right.transform.position = area + new Vector3(0.03f + k * step, 0f, 0f);
			Host.Step();
		}
		// Six idle frames after each pass so one pass cannot blend into the next.
		Host.Step(6);
	}

	static FlareHead TakeCap(FlareBody flare)
	{
		FlareHead cap = flare.FlareHead.GetComponent<FlareHead>();
		Player.Grab(Player.Right, cap);
		// This 0.3 s wait is subtracted by the tests that time how long the cap is held.
		Host.RunSeconds(0.3f);
		return cap;
	}

	[Fact]
	public void Flare_CapOff_StruckUntilItCatches_BurnsItsTime_ThenGoesWhenPutDown()
	{
		Host.Reset();
		FlareBody flare = HoldFlare();
		// A taken cap is unparented and its body is free.
		FlareHead cap = TakeCap(flare);
		Assert.Null(cap.transform.parent);
		Assert.False(cap.RootRigidbody.isKinematic);

		// Capped at 10 passes. With the defaults, ignition needs 2 to 5, each pass giving exactly
		// one scrape.
		int strikes = 0;
		while (!flare.FlareEffectsRoot.activeSelf && strikes < 10)
		{
			StrikeCap(flare);
			strikes++;
		}
		Assert.InRange(strikes, 2, 5);
		Assert.Equal(strikes, Count("Sound: StrikeSound plays scrape"));
		Assert.Contains("Sound: IgniteSound plays whoosh", Host.Lines);
		Assert.Contains("Sound: BurnLoop plays hiss", Host.Lines);
		Assert.True(flare.BurnLoopSound.isPlaying);
		// On ignition the cap object is destroyed and the right hand is left empty.
		Assert.True(cap == null);
		Assert.Null(Player.Right.CurrentInteractable);

		// Lit at 2.5 s and out by 3.5 s against the 3 s lifetime. Going out stops the loop and
		// plays the die sound.
		Host.RunSeconds(2.5f);
		Assert.True(flare.FlareEffectsRoot.activeSelf);
		Host.RunSeconds(1f);
		Assert.False(flare.FlareEffectsRoot.activeSelf);
		Assert.Contains("Sound: BurnLoop stops hiss", Host.Lines);
		Assert.Contains("Sound: DieSound plays sputter", Host.Lines);
		// A burnt-out flare still held stays in the scene. Once released, it is gone within two
		// frames.
		Host.RunSeconds(1f);
		Assert.True(flare != null);
		Player.Release(Player.Left);
		Host.Step(2);
		Assert.True(flare == null);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(4)]
	public void Flare_IgnitesOnExactlyTheRequiredStrike(int required)
	{
		Host.Reset();
		FlareBody flare = HoldFlare(required, required);
		TakeCap(flare);
		// With min and max equal, only the required strike lights. Each pass adds exactly one
		// scrape.
		for (int i = 1; i <= required; i++)
		{
			StrikeCap(flare);
			Assert.Equal(i, Count("Sound: StrikeSound plays scrape"));
			Assert.Equal(i == required, flare.FlareEffectsRoot.activeSelf);
		}
	}

	[Fact]
	public void Flare_SlowStrikesDoNothing()
	{
		Host.Reset();
		FlareBody flare = HoldFlare(2, 2);
		TakeCap(flare);
		for (int i = 0; i < 3; i++)
			StrikeCap(flare, 0.01f);
		Assert.Equal(0, Count("Sound: StrikeSound plays scrape"));
		Assert.False(flare.FlareEffectsRoot.activeSelf);
	}

	[Theory]
	[InlineData(1f, 1f)]
	[InlineData(3f, 0.1f)]
	public void Flare_CapLetGo_ReturnsToTheBodyAfterTheDelay_OrOnceReleased(float holdFor, float thenWait)
	{
		Host.Reset();
		FlareBody flare = HoldFlare();
		FlareHead cap = TakeCap(flare);
		// holdFor - 0.3 makes the total hold holdFor. Held 1 s, the cap returns 1 s after release,
		// 2 s after taking. Held 3 s, it returns 0.1 s after release. So it returns once that time
		// since taking has passed and it has been let go.
		Host.RunSeconds(holdFor - 0.3f);
		Player.Release(Player.Right);
		Host.RunSeconds(thenWait - 0.1f);
		Assert.Null(cap.transform.parent);
		Host.RunSeconds(0.1f);
		// Back on the flare it is parented to the attach point at zero offset, kinematic, with a
		// trigger collider.
		Assert.Equal(flare.HeadAttachPoint, cap.transform.parent);
		Assert.Equal(Vector3.zero, cap.transform.localPosition);
		Assert.True(cap.RootRigidbody.isKinematic);
		Assert.True(cap.GetComponent<SphereCollider>().isTrigger);
	}

	static FlamingSword HoldSword(float extinguishDelay = 2f)
	{
		Player.Create();
		GameObject go = Host.AsPrefab(new GameObject("Sword"));
		go.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.9f, 0.02f);
		FlamingSword sword = go.AddComponent<FlamingSword>();
		sword.fireVisuals = Child(go, "Fire", Vector3.zero);
		sword.fireParticles = Child(go, "FireFX", Vector3.zero).AddComponent<ParticleSystem>();
		sword.glowRenderer = Child(go, "Blade", Vector3.zero).AddComponent<MeshRenderer>();
		sword.glowRenderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "steel" };
		sword.audioSource = go.AddComponent<AudioSource>();
		sword.audioSource.playOnAwake = false;
		sword.startClip = Clip("ignite");
		sword.loopClip = Clip("roar", 2f);
		sword.endClip = Clip("douse");
		// Seconds the sword keeps burning after being let go.
		sword.extinguishDelay = extinguishDelay;
		FlamingSword clone = Object.Instantiate(sword, Player.Right.transform.position, Quaternion.identity);
		Player.Grab(Player.Right, clone);
		Host.Step();
		return clone;
	}

	/// <summary>
	/// Sets the axes, presses the touchpad and steps once.
	/// </summary>
	static void Touchpad(FVRViveHand hand, Vector2 axes)
	{
		hand.Input.TouchpadAxes = axes;
		hand.Input.TouchpadDown = true;
		Host.Step();
	}

	static bool Burning(FlamingSword sword)
	{
		Material blade = sword.glowRenderer.material;
		// Reading .material gives the renderer's instance copy. The sword counts as burning when
		// emission is on and equals glowColor × glowIntensity, and the visuals and particles must
		// agree with that, so a half-lit state fails.
		bool glows = blade.IsKeywordEnabled("_EMISSION") && blade.GetColor("_EmissionColor") == sword.glowColor * sword.glowIntensity;
		Assert.Equal(sword.fireVisuals.activeSelf, glows);
		Assert.Equal(sword.fireVisuals.activeSelf, sword.fireParticles.isPlaying);
		return glows;
	}

	[Fact]
	public void FlamingSword_TouchpadDownLightsAndDousesIt_ItGoesOutAfterBeingLetGo()
	{
		Host.Reset();
		FlamingSword sword = HoldSword();
		Assert.False(Burning(sword));
		Assert.DoesNotContain("Sound: Sword(Clone) plays douse", Host.Lines);
		Assert.Equal(Color.black, sword.glowRenderer.material.GetColor("_EmissionColor"));

		// Touchpad down at (0, -1) lights the sword. After 0.5 s the 2 s roar clip plays looping,
		// and it is still playing 3 s later.
		Touchpad(Player.Right, new Vector2(0f, -1f));
		Assert.True(Burning(sword));
		Assert.Contains("Sound: Sword(Clone) plays ignite", Host.Lines);
		Assert.Contains("Effect: FireFX plays", Host.Lines);
		Host.RunSeconds(0.5f);
		Assert.Contains("Sound: Sword(Clone) plays roar", Host.Lines);
		Assert.True(sword.audioSource.loop);
		Host.RunSeconds(3f);
		Assert.True(sword.audioSource.isPlaying);

		int douses = Count("Sound: Sword(Clone) plays douse");
		// A second press douses the sword, returns emission to black, and makes douse the latest
		// recorded line.
		Touchpad(Player.Right, new Vector2(0f, -1f));
		Assert.False(Burning(sword));
		Assert.Equal(Color.black, sword.glowRenderer.material.GetColor("_EmissionColor"));
		Assert.Equal("Sound: Sword(Clone) plays douse", Host.Lines[Host.Lines.Count - 1]);

		// Relit and released with a 2 s delay: burning at 1.9 s, out by 2.1 s. The douse count
		// rises by two, the manual douse plus the timed one.
		Touchpad(Player.Right, new Vector2(0f, -1f));
		Player.Release(Player.Right);
		Host.RunSeconds(1.9f);
		Assert.True(Burning(sword));
		Host.RunSeconds(0.2f);
		Assert.False(Burning(sword));
		Assert.Equal(douses + 2, Count("Sound: Sword(Clone) plays douse"));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(false, 0.8f, -0.5f, false, false)]
	[InlineData(false, 0f, -0.15f, false, false)]
	[InlineData(true, 0f, -1f, false, false)]
	[InlineData(true, 0f, 0f, true, true)]
	public void FlamingSword_LightsOnTouchpadDownward_OrBYInStreamlinedMode(bool streamlined, float x, float y, bool by, bool lights)
	{
		Host.Reset();
		FlamingSword sword = HoldSword();
		Player.Right.IsInStreamlinedMode = streamlined;
		Player.Right.Input.BYButtonDown = by;
		Touchpad(Player.Right, new Vector2(x, y));
		Assert.Equal(lights, Burning(sword));
	}

	[Fact]
	public void FlamingSword_GrabbedAgainInTime_KeepsBurning_AndANewDropRestartsTheDelay()
	{
		Host.Reset();
		FlamingSword sword = HoldSword(1f);
		Touchpad(Player.Right, new Vector2(0f, -1f));
		// Delay 1. Dropped for 0.8 s, then held for 1 s, it is still burning, though 1.8 s have
		// passed since the first drop. The next drop goes out between 0.9 and 1.1 s.
		Player.Release(Player.Right);
		Host.RunSeconds(0.8f);
		Player.Grab(Player.Right, sword);
		Host.RunSeconds(1f);
		Assert.True(Burning(sword));
		Player.Release(Player.Right);
		Host.RunSeconds(0.9f);
		Assert.True(Burning(sword));
		Host.RunSeconds(0.2f);
		Assert.False(Burning(sword));
	}

	static readonly Color Green = new Color(0.2f, 1f, 0.3f, 1f);
	static readonly Color Pink = new Color(1f, 0.3f, 0.7f, 1f);

	static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

	// A glowstick with two colours (random at first), its tip grip 0.07 m up; held in the right hand, or left lying at a place.
	static RealisticGlowstick MakeGlowstick(Vector3 at, bool hold = true)
	{
		Player.Create();
		GameObject go = Host.AsPrefab(new GameObject("Glowstick"));
		go.AddComponent<BoxCollider>().size = new Vector3(0.015f, 0.15f, 0.015f);
		go.AddComponent<FVRPhysicalObject>();
		go.AddComponent<MeshRenderer>();
		go.AddComponent<Light>();
		RealisticGlowstick stick = go.AddComponent<RealisticGlowstick>();
		// Light is the glow the tests read. Rend shows the milky, preview and chosen materials.
		stick.Light = go.GetComponent<Light>();
		stick.Rend = go.GetComponent<MeshRenderer>();
		// Bending the tip drives this mesh's first blend shape.
		stick.SkinnedMesh = Child(go, "Tube", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
		stick.Colors = new[] { new GlowStickColor { LightColor = Green, Mat = Mat("green glow") }, new GlowStickColor { LightColor = Pink, Mat = Mat("pink glow") } };
		stick.UnlitMaterial = Mat("milky");
		// The stick flares for 2 s after cracking and goes out at 10 s.
		stick.FlareDuration = 2f;
		stick.LifespanSeconds = 10f;
		GameObject tip = Child(go, "Tip", new Vector3(0f, 0.07f, 0f));
		tip.AddComponent<SphereCollider>().radius = 0.01f;
		// The tip's grip is tied to this stick, so grabbing the tip acts on it.
		tip.AddComponent<GlowstickTipGrip>().Glowstick = stick;
		RealisticGlowstick clone = Object.Instantiate(stick, hold ? Player.Right.transform.position : at, Quaternion.identity);
		clone.AudioEvent_Snap = new AudioEvent();
		clone.AudioEvent_ColorSwitch = new AudioEvent();
		if (hold) Player.Grab(Player.Right, clone.GetComponent<FVRPhysicalObject>());
		Host.Step();
		return clone;
	}

	static GlowStickColor Chosen(RealisticGlowstick stick)
	{
		// Finds the entry by light colour and returns the entry itself, so tests can compare with
		// Assert.Same.
		return System.Array.Find(stick.Colors, c => c.LightColor == stick.Light.color);
	}

	[Fact]
	public void Glowstick_CycledThenSqueezed_FlaresGlowsInItsColourAndFadesOut()
	{
		Host.Reset();
		RealisticGlowstick stick = MakeGlowstick(Vector3.zero);
		Assert.False(stick.Light.enabled);
		Assert.Equal("milky", stick.Rend.sharedMaterial.name);
		// The starting colour is random, so only its identity is kept for the next check.
		GlowStickColor first = Chosen(stick);

		// With two colours, a press moves the preview to the other one. The light comes on at
		// 0.04, and the renderer goes 60% of the way from white to the pick: Green (0.2, 1, 0.3)
		// gives (0.52, 1, 0.58).
		PressAX(Player.Right);
		GlowStickColor picked = Chosen(stick);
		Assert.NotSame(first, picked);
		Assert.True(stick.Light.enabled);
		Assert.Equal(0.04f, stick.Light.intensity);
		Assert.Equal(Color.Lerp(Color.white, picked.LightColor, 0.6f), stick.Rend.sharedMaterial.color);
		Assert.Contains("Haptics: right hand buzz", Host.Lines);

		// Trigger 0.9 cracks the stick. The picked colour stays, its material replaces the milky
		// one, and the light joins the AI manager's point lights. Two Generic sounds are recorded
		// in all.
		Player.Right.Input.TriggerFloat = 0.9f;
		Host.Step();
		Assert.True(stick.IsCracked);
		Assert.Same(picked.Mat, stick.Rend.sharedMaterial);
		Assert.Same(picked, Chosen(stick));
		Assert.Contains(stick.Light, GM.CurrentAIManager.PointLights);
		Assert.Equal(2, Host.Lines.FindAll(l => l.StartsWith("Sound: Generic at ")).Count);

		// Shaken hard for half a second the chemicals mix fully: the flare then settles to the steady glow.
		Player.Right.Input.TriggerFloat = 0f;
		for (int i = 0; i < 25; i++)
		{
			Player.Right.transform.position += new Vector3(i % 2 == 0 ? 0.05f : -0.05f, 0f, 0f);
			Host.Step();
		}
		// Then near 1.7 while flaring, 1.2 once steady, and 0.5 to 0.7 while fading. Past
		// LifespanSeconds the light is off at 0 and gone from the point lights.
		Host.RunSeconds(0.5f);
		Assert.InRange(stick.Light.intensity, 1.6f, 1.8f);
		Host.RunSeconds(4f);
		Assert.Equal(1.2f, stick.Light.intensity, 3);
		Host.RunSeconds(3.5f);
		Assert.InRange(stick.Light.intensity, 0.5f, 0.7f);
		Host.RunSeconds(1.5f);
		Assert.False(stick.Light.enabled);
		Assert.Equal(0f, stick.Light.intensity);
		Assert.Empty(GM.CurrentAIManager.PointLights);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(25f, 0f, true)]
	[InlineData(10f, 0f, false)]
	[InlineData(0f, 0.08f, true)]
	public void Glowstick_BentOrPulledByTheOtherHandOnTheTip_Cracks(float twist, float pull, bool cracks)
	{
		Host.Reset();
		RealisticGlowstick stick = MakeGlowstick(Vector3.zero);
		FVRViveHand left = Player.Left;
		Assert.True(Player.Grab(left, stick.TipGrip));
		Host.Step();
		left.transform.rotation = Quaternion.Euler(0f, twist, 0f);
		left.transform.position += new Vector3(0f, pull, 0f);
		Host.Step();
		Assert.Equal(cracks, stick.IsCracked);
		Assert.Equal(cracks, left.CurrentInteractable == null);
		if (!cracks) Assert.Equal(twist / 20f * 100f, stick.SkinnedMesh.GetBlendShapeWeight(0), 2);
	}

	[Fact]
	public void Glowstick_TipCanOnlyBeTakenWhileTheStickIsHeldAndWhole()
	{
		Host.Reset();
		RealisticGlowstick stick = MakeGlowstick(Vector3.zero, hold: false);
		// The tip of a stick lying loose cannot be grabbed. Cracked with the trigger while held,
		// its tip is refused too.
		Assert.False(Player.Grab(Player.Left, stick.TipGrip));
		Player.Grab(Player.Right, stick.GetComponent<FVRPhysicalObject>());
		Player.Right.Input.TriggerDown = true;
		Host.Step();
		Assert.True(stick.IsCracked);
		Assert.False(Player.Grab(Player.Left, stick.TipGrip));
	}

	[Theory]
	[InlineData(0.6f, true)]
	[InlineData(0.15f, false)]
	public void Glowstick_DroppedHardEnough_CracksOnImpact(float height, bool cracks)
	{
		Host.Reset();
		var floor = new GameObject("Floor");
		floor.AddComponent<BoxCollider>().size = new Vector3(5f, 0.1f, 5f);
		floor.transform.position = new Vector3(0f, -0.05f, 0f);
		// The floor's top is at y 0 and the stick is 0.15 m tall, so adding 0.075 puts its bottom
		// at height. A 0.6 m drop cracks it and a 0.15 m drop does not.
		RealisticGlowstick stick = MakeGlowstick(new Vector3(0f, height + 0.075f, 0f), hold: false);
		Host.RunSeconds(0.5f);
		Assert.Equal(cracks, stick.IsCracked);
		Assert.Equal(cracks, stick.Light.enabled);
	}

	[Fact]
	public void Glowstick_ColourStaysOnceCracked_AndThePreviewGoesOutWhenPutDown()
	{
		Host.Reset();
		RealisticGlowstick stick = MakeGlowstick(Vector3.zero);
		PressAX(Player.Right);
		Assert.True(stick.Light.enabled);
		// Letting go turns the preview light off.
		Player.Release(Player.Right);
		Host.Step();
		Assert.False(stick.Light.enabled);

		Player.Grab(Player.Right, stick.GetComponent<FVRPhysicalObject>());
		Player.Right.Input.TriggerDown = true;
		Host.Step();
		GlowStickColor picked = Chosen(stick);
		// Once cracked, AX no longer changes the colour or the material.
		PressAX(Player.Right);
		Assert.Same(picked, Chosen(stick));
		Assert.Same(picked.Mat, stick.Rend.sharedMaterial);
	}

	// A grenade with its glowing shell (the controller falls back to the shell's own renderer), held in the right hand.
	static GrenadeEmissionController MakeGrenade(bool secondaryCap = false, bool emissive = true, bool inGrenade = true)
	{
		Player.Create();
		GameObject go = Host.AsPrefab(new GameObject("Grenade"));
		go.AddComponent<SphereCollider>().radius = 0.03f;
		FVRCappedGrenade grenade = go.AddComponent<FVRCappedGrenade>();
		grenade.UsesSecondaryCap = secondaryCap;
		// When not in a grenade, the shell stands alone and is returned before any cloning.
		GameObject shell = inGrenade ? Child(go, "Shell", Vector3.zero) : new GameObject("Shell");
		Material paint = Mat("paint");
		// The warning test expects that, without this SetColor, the paint has no _EmissionColor.
		if (emissive) paint.SetColor("_EmissionColor", Color.white);
		shell.AddComponent<MeshRenderer>().sharedMaterial = paint;
		GrenadeEmissionController glow = shell.AddComponent<GrenadeEmissionController>();
		if (!inGrenade) return glow;
		FVRCappedGrenade clone = Object.Instantiate(grenade, Player.Right.transform.position, Quaternion.identity);
		Player.Grab(Player.Right, clone);
		Host.Step();
		return clone.GetComponentInChildren<GrenadeEmissionController>();
	}

	static float Glow(GrenadeEmissionController glow)
	{
		// Reads the instance material. Green must stay 0, and the red channel is returned as the
		// glow level.
		Color c = glow.GetComponent<Renderer>().material.GetColor("_EmissionColor");
		Assert.Equal(0f, c.g);
		return c.r;
	}

	[Fact]
	public void GrenadeGlow_RampsUpOverASecondOnceTheCapIsOff()
	{
		Host.Reset();
		GrenadeEmissionController glow = MakeGrenade();
		Assert.True(glow.GetComponent<Renderer>().material.IsKeywordEnabled("_EMISSION"));
		// With the cap on, there is still no glow after a second.
		Host.RunSeconds(1f);
		Assert.Equal(0f, Glow(glow));

		// Cap off: 1.5 at half a second and 3 at one second, a straight climb to 3.
		glow.grenade.IsPrimaryCapRemoved = true;
		Host.RunSeconds(0.5f);
		Assert.Equal(1.5f, Glow(glow), 2);
		Host.RunSeconds(0.5f);
		Assert.Equal(3f, Glow(glow), 4);
		Assert.Contains("Log: [GrenadeEmission] Cap condition met — starting emission ramp.", Host.Lines);
		Assert.Contains("Log: [GrenadeEmission] Found FVRCappedGrenade on parent: Grenade(Clone)", Host.Lines);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(true, true, false, false)]
	[InlineData(true, true, true, true)]
	public void GrenadeGlow_WithASecondCap_WaitsForBoth(bool secondaryCap, bool primaryOff, bool secondaryOff, bool glows)
	{
		Host.Reset();
		GrenadeEmissionController glow = MakeGrenade(secondaryCap);
		glow.grenade.IsPrimaryCapRemoved = primaryOff;
		glow.grenade.IsSecondaryCapRemoved = secondaryOff;
		Host.RunSeconds(1.1f);
		Assert.Equal(glows ? 3f : 0f, Glow(glow));
	}

	[Fact]
	public void GrenadeGlow_WithoutAGrenade_WarnsAndOnlyGlowsWhenTriggeredOnStart()
	{
		// Each standalone controller warns once, so the count is 2. The one with triggerOnStart
		// ramps to 3 anyway.
		Host.Reset();
		GrenadeEmissionController idle = MakeGrenade(inGrenade: false);
		GrenadeEmissionController test = MakeGrenade(inGrenade: false);
		test.triggerOnStart = true;
		Host.RunSeconds(1.1f);
		Assert.Equal(0f, Glow(idle));
		Assert.Equal(3f, Glow(test));
		Assert.Equal(2, Count("Warning: [GrenadeEmission] No FVRCappedGrenade found in parents and none assigned. Emission will never trigger unless triggerOnStart is true."));
	}

	[Fact]
	public void GrenadeGlow_WarnsAboutAMaterialWithoutEmission()
	{
		Host.Reset();
		// The warning names renderer index 0 and the instance material "paint (Instance)".
		MakeGrenade(emissive: false);
		Assert.Contains("Warning: [GrenadeEmission] Renderer[0] material 'paint (Instance)' does not have _EmissionColor. This shader does not support emission via this script. Use the Standard shader.", Host.Lines);
	}

	// A pepper spray held in the right hand, its muzzle facing forward (+z); clouds are PepperCloud prefabs.
	static PepperSpray HoldPepperSpray()
	{
		Player.Create();
		GameObject go = Host.AsPrefab(new GameObject("Pepper"));
		go.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.12f, 0.05f);
		PepperSpray spray = go.AddComponent<PepperSpray>();
		spray.LM_SprayCast = (LayerMask)(~0);
		// The same tag the potato test puts on its chamber.
		spray.Filltag = "PotatoFill";
		spray.Tip = Child(go, "Tip", new Vector3(0f, 0.07f, 0f)).transform;
		// 0.07 at rest and 0.06 fully pressed. A 0.2 squeeze gives 0.07 - 0.2 × 0.01 = 0.068.
		spray.TipRange = new Vector2(0.07f, 0.06f);
		spray.Muzzle = Child(go, "Muzzle", new Vector3(0f, 0.06f, 0.04f)).transform;
		spray.PSystem_Spray = Child(go, "Mist", Vector3.zero).AddComponent<ParticleSystem>();
		spray.AudSource_Loop = Sound(go, "Hiss", "hiss");
		spray.AudClip_Spray = spray.AudSource_Loop.clip;
		spray.ballviz = Child(go, "Ball", Vector3.zero).transform;
		spray.PepperCloudPrefab = Host.AsPrefab(new GameObject("PepperCloud")).AddComponent<PowerUp_Cloud>();
		PepperSpray clone = Object.Instantiate(spray, Player.Right.transform.position, Quaternion.identity);
		clone.AudEvent_Head = new AudioEvent();
		clone.AudEvent_Tail = new AudioEvent();
		clone.AudEvent_Rattle = new AudioEvent();
		Player.Grab(Player.Right, clone);
		Host.Step();
		return clone;
	}

	static GameObject Wall(Vector3 at)
	{
		var wall = new GameObject("Wall");
		wall.transform.position = at;
		// 0.1 m thick, so its near face is 0.05 m in front of its centre.
		wall.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.1f);
		return wall;
	}

	static List<PowerUp_Cloud> Clouds() { return new List<PowerUp_Cloud>(Object.FindObjectsOfType<PowerUp_Cloud>()); }

	[Fact]
	public void PepperSpray_TriggerSpraysMist_AndLeavesCloudsWhereItsAimLands()
	{
		Host.Reset();
		PepperSpray spray = HoldPepperSpray();
		// The centre is 2.05 m ahead, so the near face lies exactly 2 m from the muzzle.
		Wall(spray.Muzzle.position + new Vector3(0f, 0f, 2.05f));
		Player.Right.Input.TriggerFloat = 1f;
		// One full step moves the tip to 0.06, starts the mist with 8 particles, and plays the
		// head sound at the muzzle and the hiss.
		Host.Step();
		Assert.Equal(0.06f, spray.Tip.localPosition.y, 4);
		Assert.Contains("Effect: Mist plays", Host.Lines);
		Assert.Contains("Effect: Mist emits 8", Host.Lines);
		Assert.Contains("Sound: GenericClose at " + spray.Muzzle.position, Host.Lines);
		Assert.Contains("Sound: Hiss plays hiss", Host.Lines);

		// 0.58 s later there are 10 clouds, each on the wall face with radius 3, Regen, Medium and
		// Short.
		Host.RunSeconds(0.58f);
		List<PowerUp_Cloud> clouds = Clouds();
		Assert.Equal(10, clouds.Count);
		foreach (PowerUp_Cloud cloud in clouds)
		{
			Assert.Equal(spray.Muzzle.position.z + 2f, cloud.transform.position.z, 3);
			Assert.Equal(3f, cloud.CloudRadius);
			Assert.Equal(PowerupType.Regen, cloud.PowerUpType);
			Assert.Equal(PowerUpIntensity.Medium, cloud.PowerUpIntensity);
			Assert.Equal(PowerUpDuration.Short, cloud.PowerUpDuration);
		}

		// On release the tip returns to 0.07, a second sound plays at the muzzle, and the hiss
		// stops. No clouds are added in the next half second.
		Player.Right.Input.TriggerFloat = 0f;
		Host.Step();
		Assert.Equal(0.07f, spray.Tip.localPosition.y, 4);
		Assert.Equal(2, Count("Sound: GenericClose at " + spray.Muzzle.position));
		Assert.Contains("Sound: Hiss stops hiss", Host.Lines);
		Host.RunSeconds(0.5f);
		Assert.Equal(10, Clouds().Count);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(0.2f, 0.068f, false)]
	public void PepperSpray_LightSqueezeOnlyMovesTheTip(float trigger, float tipY, bool sprays)
	{
		Host.Reset();
		PepperSpray spray = HoldPepperSpray();
		Player.Right.Input.TriggerFloat = trigger;
		Host.Step();
		Assert.Equal(tipY, spray.Tip.localPosition.y, 4);
		// 0.2 moves the tip but spawns no cloud.
		Assert.Equal(sprays, Clouds().Count > 0);
	}

	[Fact]
	public void PepperSpray_MissingEverything_PutsTheCloudPartWayDownItsRange()
	{
		Host.Reset();
		PepperSpray spray = HoldPepperSpray();
		Player.Right.Input.TriggerFloat = 1f;
		Host.Step();
		// With nothing to hit, the first cloud lands 2.4 m straight ahead.
		Assert.Equal(spray.Muzzle.position + new Vector3(0f, 0f, 2.4f), Clouds()[0].transform.position);
	}

	[Fact]
	public void PepperSpray_IntoAPotatoGun_FillsItWithGas()
	{
		Host.Reset();
		PepperSpray spray = HoldPepperSpray();
		var go = new GameObject("PotatoGun");
		// The gun sits 0.5 m ahead with its chamber tagged. A second of spraying gives 0.5 gas.
		// With the tag removed, the gas holds at 0.5.
		go.transform.position = spray.Muzzle.position + new Vector3(0f, 0f, 0.5f);
		go.AddComponent<Rigidbody>().isKinematic = true;
		PotatoGun gun = go.AddComponent<PotatoGun>();
		GameObject chamber = Child(go, "Chamber", Vector3.zero);
		chamber.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
		chamber.tag = "PotatoFill";
		Player.Right.Input.TriggerFloat = 1f;
		Host.RunSeconds(1f);
		Assert.Equal(0.5f, gun.Gas, 3);
		chamber.tag = "Untagged";
		Host.RunSeconds(1f);
		Assert.Equal(0.5f, gun.Gas, 3);
	}

	// The ball drops onto the bottom once; each jerk up throws it to the top, and it falls back when the can stops.
	[Fact]
	public void PepperSpray_ShakingRattlesTheBall()
	{
		Host.Reset();
		HoldPepperSpray();
		// Two seconds of settling record one impact. Each shake lifts the can 0.15 m over five
		// frames, rests and lowers it, and three shakes bring the total to 4.
		Host.RunSeconds(2f);
		Assert.Single(Host.Lines.FindAll(l => l.StartsWith("Sound: ImpactMedium at ")));
		for (int shake = 0; shake < 3; shake++)
		{
			foreach (float dy in new[] { 0.03f, -0.03f })
			{
				for (int i = 0; i < 5; i++)
				{
					Player.Right.transform.position += new Vector3(0f, dy, 0f);
					Host.Step();
				}
				Host.RunSeconds(0.5f);
			}
		}
		Assert.Equal(4, Host.Lines.FindAll(l => l.StartsWith("Sound: ImpactMedium at ")).Count);
	}

	// A kebab grill 0.3 m to the right of the right hand, stocked with capacity kebabs (IM.OD["Kebab"]), and its button.
	static KebabGrill MakeGrill(int capacity = 2, bool infinite = false)
	{
		Player.Create();
		GameObject kebab = new GameObject("Kebab");
		kebab.AddComponent<BoxCollider>().size = new Vector3(0.02f, 0.02f, 0.2f);
		kebab.AddComponent<FVRPhysicalObject>();
		// Registered under the id the grill's itemID names.
		Items.Register("Kebab", kebab);
		GameObject go = Host.AsPrefab(new GameObject("Grill"));
		go.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.5f, 0.3f);
		KebabGrill grill = go.AddComponent<KebabGrill>();
		grill.itemID = "Kebab";
		// The stock starts full. With regeneration on, it refills over regenTime.
		grill.objectCapacity = capacity;
		grill.isInfinite = infinite;
		grill.enableRegeneration = true;
		grill.regenTime = 2f;
		grill.audioSource = go.AddComponent<AudioSource>();
		grill.audioSource.playOnAwake = false;
		grill.emptyClip = Clip("empty");
		grill.grillOnClip = Clip("click on");
		grill.grillOffClip = Clip("click off");
		grill.grillLoopSource = Sound(go, "Sizzle", "sizzle");
		grill.grillLoopClip = grill.grillLoopSource.clip;
		// Its x scale shows the stock.
		grill.visualToScale = Child(go, "Meat", Vector3.zero).transform;
		grill.grillRenderer = go.AddComponent<MeshRenderer>();
		grill.grillOnMaterial = Mat("hot");
		grill.grillOffMaterial = Mat("cold");
		grill.spinnyThing = Child(go, "Spit", Vector3.zero);
		grill.grillToggleObject = Child(go, "Flames", Vector3.zero);
		grill.buttonTransform = Child(go, "Knob", Vector3.zero).transform;
		// The knob's on position and rotation. The off state returns it to zero.
		grill.buttonOnPosition = new Vector3(0f, 0f, 0.01f);
		grill.buttonOnRotation = new Vector3(0f, 0f, 90f);
		GameObject button = Child(go, "Button", new Vector3(0.2f, 0f, 0f));
		button.AddComponent<SphereCollider>().radius = 0.02f;
		// Links the button to the grill so pressing it toggles that grill.
		button.AddComponent<GrillButton>().grill = grill;
		// 0.3 m to the right of the right hand.
		return Object.Instantiate(grill, Player.Right.transform.position + new Vector3(0.3f, 0f, 0f), Quaternion.identity);
	}

	/// <summary>
	/// Counts by clone name, so the registered template is not counted.
	/// </summary>
	static int Kebabs() { return System.Array.FindAll(Object.FindObjectsOfType<FVRPhysicalObject>(), o => o.name == "Kebab(Clone)").Length; }

	[Fact]
	public void KebabGrill_GrabHandsOutKebabsUntilEmpty_StockRegrows_AndPressesSwitchIt()
	{
		Host.Reset();
		KebabGrill grill = MakeGrill();
		FVRViveHand hand = Player.Right;
		Assert.Equal("cold", grill.grillRenderer.sharedMaterial.name);
		// Grabbing the grill puts a new kebab in the hand, and the grill itself is not held.
		Player.Grab(hand, grill);
		FVRPhysicalObject kebab = hand.CurrentInteractable as FVRPhysicalObject;
		Assert.Equal("Kebab(Clone)", kebab.name);
		Assert.Same(hand, kebab.m_hand);
		Assert.Null(grill.m_hand);
		// Scale is 0.2 + 0.8 × stock / capacity: 1 for 2 left, 0.6 for 1, 0.2 for none. The third
		// grab gives nothing, leaving 2 kebabs.
		Assert.Equal(0.6f, grill.visualToScale.localScale.x, 4);
		Player.Grab(hand, grill);
		Assert.Equal(0.2f, grill.visualToScale.localScale.x, 4);
		Assert.Contains("Sound: Grill(Clone) plays empty", Host.Lines);
		Player.Grab(hand, grill);
		Assert.Equal(2, Kebabs());
		Player.Release(hand);

		// The stock refills: 0.6 after 1 s and full after 2 s.
		Host.RunSeconds(1f);
		Assert.Equal(0.6f, grill.visualToScale.localScale.x, 4);
		Host.RunSeconds(1f);
		Assert.Equal(1f, grill.visualToScale.localScale.x, 4);
		Player.Grab(hand, grill);
		Assert.Equal(3, Kebabs());

		// Pressing the grill turns it on. After a second: hot material, flames, the on click,
		// sizzle, the spit at 180 degrees, and the knob at its on pose.
		Player.Press(Player.Left, grill);
		Host.RunSeconds(1f);
		Assert.Equal("hot", grill.grillRenderer.sharedMaterial.name);
		Assert.True(grill.grillToggleObject.activeSelf);
		Assert.Contains("Sound: Grill(Clone) plays click on", Host.Lines);
		Assert.True(grill.grillLoopSource.isPlaying);
		Assert.True(Quaternion.Angle(grill.spinnyThing.transform.localRotation, Quaternion.Euler(0f, 180f, 0f)) < 0.5f);
		Assert.Equal(grill.buttonOnPosition, grill.buttonTransform.localPosition);
		Assert.True(Quaternion.Angle(grill.buttonTransform.localRotation, Quaternion.Euler(grill.buttonOnRotation)) < 0.1f);

		// Pressing the button turns it off: cold material, flames hidden, the off click, sizzle
		// stopped, and the knob back at zero. The spit stays at 180.
		Player.Press(Player.Left, grill.GetComponentInChildren<GrillButton>());
		Host.RunSeconds(1f);
		Assert.Equal("cold", grill.grillRenderer.sharedMaterial.name);
		Assert.False(grill.grillToggleObject.activeSelf);
		Assert.Contains("Sound: Grill(Clone) plays click off", Host.Lines);
		Assert.Contains("Sound: Sizzle stops sizzle", Host.Lines);
		Assert.Equal(Vector3.zero, grill.buttonTransform.localPosition);
		Assert.True(Quaternion.Angle(grill.spinnyThing.transform.localRotation, Quaternion.Euler(0f, 180f, 0f)) < 0.5f);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void KebabGrill_Infinite_KeepsHandingOut_StaysFullAndNeverSoundsEmpty()
	{
		Host.Reset();
		KebabGrill grill = MakeGrill(capacity: 1, infinite: true);
		// With capacity 1 and infinite stock, three grabs give three kebabs and no empty sound,
		// and the scale stays full.
		for (int i = 0; i < 3; i++)
			Player.Grab(Player.Right, grill);
		Player.Release(Player.Right);
		Assert.Equal(3, Kebabs());
		Assert.Equal(0, Count("Sound: Grill(Clone) plays empty"));
		Assert.Equal(1f, grill.visualToScale.localScale.x, 4);
	}
}
