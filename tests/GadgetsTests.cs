// Issue 11's jobs: the active defence system, the scanner radar, the heartbeat sensor, the compass and the pocket watch.
using System.Linq;
using System.Reflection;
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit tests that build each gadget from bare GameObjects, drive it through the player's hands
/// and simulated run time, and check poses, screen dots and the sound and AI lines left in
/// Host.Lines. Each test calls Host.Reset and Player.Create before building anything.
/// </summary>
public class GadgetsTests
{
	/// <summary>
	/// The gadgets get masks built as 1 &lt;&lt; layer, so a mask sees an object only when it sits
	/// on the matching layer. For example, walls must be on layer 13 to be plotted or to block line
	/// of sight.
	/// </summary>
	const int AgentLayer = 12, WallLayer = 13, ItemLayer = 14;
	/// <summary>
	/// Held gadgets are placed here, and tests give agent and item positions as offsets from it, so
	/// expected screen positions can be read straight off those offsets.
	/// </summary>
	static readonly Vector3 HandPos = new Vector3(0.25f, 1.2f, 0.45f);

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

	/// <summary>
	/// playOnAwake is cleared so the source plays only when the gadget starts it. A clip name given
	/// here is what follows "plays" in log lines such as "Sound: Beep plays beep".
	/// </summary>
	static AudioSource Source(GameObject root, string name, string clip = null)
	{
		AudioSource s = Part<AudioSource>(root, name, Vector3.zero);
		s.playOnAwake = false;
		if (clip != null) s.clip = new AudioClip { name = clip };
		return s;
	}

	/// <summary>
	/// Counts exact matches so a repeated sound can be counted; Contains would only show that it
	/// happened at least once.
	/// </summary>
	static int Count(string line) { return Host.Lines.Count(l => l == line); }

	static void Set(object o, string field, object value)
	{
		// Writes a non-public instance field by reflection, for gadget parts that aren't public. A
		// misspelled name makes GetField return null, and the call then throws.
		o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
	}

	// A scene wall (a box) on the given layer.
	static BoxCollider Wall(string name, Vector3 center, Vector3 size, int layer)
	{
		var go = new GameObject(name);
		// The layer, not the name, decides which gadget masks find this box.
		go.layer = layer;
		go.transform.position = center;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		return box;
	}

	// An agent of one link (a kinematic body with a sphere collider on the agent layer).
	static Sosig Agent(string name, Vector3 pos)
	{
		var root = new GameObject(name);
		// Built inactive so that Unity runs the Sosig component's Awake and OnEnable only at
		// SetActive(true), once the link with its body and collider is already in place.
		root.SetActive(false);
		root.transform.position = pos;
		GameObject link = Child(root, name, Vector3.zero).gameObject;
		// The sphere collider sits on the child link on the agent layer, so agent masks hit the
		// link rather than the root.
		link.layer = AgentLayer;
		link.AddComponent<Rigidbody>().isKinematic = true;
		link.AddComponent<SphereCollider>().radius = 0.2f;
		link.AddComponent<SosigLink>();
		Sosig s = root.AddComponent<Sosig>();
		root.SetActive(true);
		return s;
	}

	/// <summary>
	/// Gives the angle in degrees between the local rotation and the given Euler angles. Tests
	/// compare it to a tolerance, not to zero.
	/// </summary>
	static float Angle(Transform t, Vector3 euler) { return Quaternion.Angle(t.localRotation, Quaternion.Euler(euler)); }

	// ---- Compass ----

	static Compass MakeCompass(float yaw)
	{
		var root = new GameObject("Compass");
		// Same build-inactive pattern: lid, needle and audio are wired before the compass wakes
		// up.
		root.SetActive(false);
		root.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
		Compass c = root.AddComponent<Compass>();
		c.Lid = Child(root, "Lid", new Vector3(0f, 0.01f, 0f));
		c.Needle = Child(root, "Needle", Vector3.zero);
		c.openCloseAudioSource = Source(root, "LidAudio");
		c.openClip = new AudioClip { name = "open" };
		c.closeClip = new AudioClip { name = "close" };
		root.SetActive(true);
		return c;
	}

	[Fact]
	public void Compass_HeldFacingEast_ButtonOpensLidAndNeedleSettlesOnNorth()
	{
		Host.Reset();
		Player.Create();
		// At yaw 90 the compass faces east, so north lies 90° to its left. The needle must end at
		// local yaw -90 to point along world +z.
		Compass c = MakeCompass(90f);
		FVRViveHand hand = Player.Right;
		// In streamlined mode the BY button opens the lid and the AX button closes it.
		hand.IsInStreamlinedMode = true;
		Player.Grab(hand, c);
		hand.Input.BYButtonDown = true;
		Host.RunSeconds(0.3f);
		Assert.Contains("Sound: LidAudio plays open", Host.Lines);
		// After 0.3 s the needle must be between 10° and 80° from its start, so it turns gradually
		// rather than snapping to -90.
		float early = Angle(c.Needle, Vector3.zero);
		Assert.InRange(early, 10f, 80f);
		Host.RunSeconds(3f);
		Assert.True(Angle(c.Lid, new Vector3(90f, 0f, 0f)) < 1f);
		Assert.True(Angle(c.Needle, new Vector3(0f, -90f, 0f)) < 3f);
		hand.Input.AXButtonDown = true;
		Host.RunSeconds(3f);
		Assert.Contains("Sound: LidAudio plays close", Host.Lines);
		Assert.True(Angle(c.Lid, Vector3.zero) < 1f);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Vertical travel decides the case. From -0.8 to 0.8 is 1.6, and from 0.7 to -0.4 is 1.1
	/// despite a 0.1 sideways drift; both open the lid. From 0.2 to 0.6 is only 0.4 and leaves it
	/// shut.
	/// </summary>
	[Theory]
	[InlineData(0f, -0.8f, 0f, 0.8f, true)]
	[InlineData(0.1f, 0.7f, 0f, -0.4f, true)]
	[InlineData(0f, 0.2f, 0f, 0.6f, false)]
	public void Compass_OnlyAVerticalSwipeOverHalfThePadTogglesTheLid(float fx, float fy, float tx, float ty, bool toggles)
	{
		Host.Reset();
		Player.Create();
		Compass c = MakeCompass(0f);
		Player.Grab(Player.Right, c);
		Player.Swipe(Player.Right, new Vector2(fx, fy), new Vector2(tx, ty));
		Assert.Equal(toggles, Host.Lines.Contains("Sound: LidAudio plays open"));
	}

	// ---- Pocket watch ----

	static PocketWatch MakeWatch(out Transform sec, out Transform min, out Transform hour)
	{
		var root = new GameObject("Watch");
		root.SetActive(false);
		PocketWatch w = root.AddComponent<PocketWatch>();
		sec = Child(root, "Seconds", Vector3.zero);
		min = Child(root, "Minutes", Vector3.zero);
		hour = Child(root, "Hours", Vector3.zero);
		// Hands, audio sources and clips are private, so they go in through Set while the watch is
		// still inactive.
		Set(w, "secondsHandle", sec.gameObject);
		Set(w, "minutesHandle", min.gameObject);
		Set(w, "hoursHandle", hour.gameObject);
		w.WatchLid = Child(root, "Lid", Vector3.zero);
		Set(w, "openCloseAudioSource", Source(root, "LidAudio"));
		Set(w, "openClip", new AudioClip { name = "open" });
		Set(w, "closeClip", new AudioClip { name = "close" });
		Set(w, "tickingAudioSource", Source(root, "Ticker"));
		Set(w, "tickingClip", new AudioClip { name = "tick" });
		root.SetActive(true);
		return w;
	}

	[Fact]
	public void PocketWatch_ShowsTheClock_SwipeOpensItTicking_ButtonClosesIt()
	{
		Host.Reset();
		Player.Create();
		Transform sec, min, hour;
		PocketWatch w = MakeWatch(out sec, out min, out hour);
		// One step lets the hands take up the current time before they are read.
		Host.Step();
		System.DateTime now = System.DateTime.Now;
		// Worked example at 15:20:30: the hour hand sits at -(450 + 10) = -460°, the same pose as
		// -100°. The minute hand sits at -(120 + 3) = -123° and the second hand at -180°, each
		// about local X. The 6.5° seconds tolerance covers one 6° tick between the step and the
		// Now read.
		Assert.True(Angle(hour, new Vector3(-(now.Hour * 30f + now.Minute * 0.5f), 0f, 0f)) < 1f);
		Assert.True(Angle(min, new Vector3(-(now.Minute * 6f + now.Second * 0.1f), 0f, 0f)) < 1f);
		Assert.True(Angle(sec, new Vector3(-now.Second * 6f, 0f, 0f)) < 6.5f);

		FVRViveHand hand = Player.Right;
		Player.Grab(hand, w);
		// A swipe from the top of the pad to the bottom opens the lid.
		Player.Swipe(hand, new Vector2(0f, 0.8f), new Vector2(0f, -0.8f));
		Host.RunSeconds(2.5f);
		Assert.Contains("Sound: LidAudio plays open", Host.Lines);
		// Three ticks are expected in the 2.5 s after opening.
		Assert.Equal(3, Count("Sound: Ticker plays tick"));
		Assert.True(Angle(w.WatchLid, new Vector3(90f, 0f, 0f)) < 1f);

		hand.IsInStreamlinedMode = true;
		hand.Input.AXButtonDown = true;
		Host.RunSeconds(3f);
		Assert.Contains("Sound: LidAudio plays close", Host.Lines);
		// Still three ticks after closing: a closed watch adds no more.
		Assert.Equal(3, Count("Sound: Ticker plays tick"));
		Assert.True(Angle(w.WatchLid, Vector3.zero) < 1f);
		Assert.Empty(Host.Exceptions);
	}

	// ---- Heartbeat sensor ----

	class Sensor
	{
		public HeartbeatSensor S;
		public HeartbeatSensorButton Power, Audio, Plus, Minus;
	}

	static GameObject UiPrefab(string name, float size)
	{
		var go = new GameObject(name);
		// A square RectTransform of the given size. The prefab's name is what its clones are later
		// found by.
		go.AddComponent<RectTransform>().sizeDelta = new Vector2(size, size);
		return Host.AsPrefab(go);
	}

	static HeartbeatSensorButton Button(GameObject root, HeartbeatSensor s, HeartbeatSensorButton.ButtonType type)
	{
		// Each button child is named after its type, and its TargetSensor is the sensor it acts
		// on.
		HeartbeatSensorButton b = Part<HeartbeatSensorButton>(root, type.ToString(), new Vector3(0f, 0.03f, 0f));
		b.TargetSensor = s;
		b.Type = type;
		b.IsSimpleInteract = true;
		return b;
	}

	// A sensor held in the right hand, its screen (0.1 x 0.1) turned to the player, so its back (-z) looks ahead (+z).
	static Sensor HeldSensor(float batterySeconds = 60f)
	{
		var k = new Sensor();
		var root = new GameObject("Sensor");
		root.SetActive(false);
		root.transform.position = HandPos;
		// Turned 180° about Y, so the screen faces the player at the origin.
		root.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		k.S = root.AddComponent<HeartbeatSensor>();
		k.S.Screen = Part<RectTransform>(root, "Screen", new Vector3(0f, 0.02f, 0f));
		k.S.Screen.sizeDelta = new Vector2(0.1f, 0.1f);
		k.S.PingDotPrefab = UiPrefab("Dot", 0.004f);
		k.S.WallRectPrefab = UiPrefab("Bar", 0.004f);
		k.S.BeepAudio = Source(root, "Beep", "beep");
		k.S.BatteryText = Part<Text>(root, "BatteryText", Vector3.zero);
		k.S.BatteryBar = Part<Image>(root, "BatteryBar", Vector3.zero);
		k.S.SosigMask = 1 << AgentLayer;
		k.S.WallMask = 1 << WallLayer;
		k.S.BatteryLifeSeconds = batterySeconds;
		k.Power = Button(root, k.S, HeartbeatSensorButton.ButtonType.Power);
		k.Audio = Button(root, k.S, HeartbeatSensorButton.ButtonType.Audio);
		k.Plus = Button(root, k.S, HeartbeatSensorButton.ButtonType.RangePlus);
		k.Minus = Button(root, k.S, HeartbeatSensorButton.ButtonType.RangeMinus);
		root.SetActive(true);
		// Grabbed and stepped once so the sensor is already held when the test starts acting.
		Player.Grab(Player.Right, k.S);
		Host.Step();
		return k;
	}

	static RectTransform Shown(RectTransform screen, string name)
	{
		Transform t = screen.Find(name);
		// Returns the named dot only if it exists and is active, so a dot that was created but
		// later hidden counts as not shown.
		return t != null && t.gameObject.activeSelf ? (RectTransform)t : null;
	}

	static void Press(HeartbeatSensorButton b)
	{
		// The left hand presses while the right hand holds the sensor. The step afterwards lets
		// the press take effect before the next assert.
		Player.Press(Player.Left, b);
		Host.Step();
	}

	[Fact]
	public void HeartbeatSensor_PoweredOn_PlotsAgentsAndWallsAndBeepsEverySecond()
	{
		Host.Reset();
		Player.Create();
		Sensor k = HeldSensor();
		// Near is 1 m right, 4 m ahead and 0.2 m low, and is expected at (0.01, 0.04). That is
		// 0.01 screen units per metre, so the 0.1-wide screen spans ±5 m. Far, at 8 m, gets no dot
		// object at all.
		Agent("Near", HandPos + new Vector3(1f, -0.2f, 4f));
		Agent("Far", HandPos + new Vector3(0f, -0.2f, 8f));
		// The wall is 2 m wide and 0.2 m thick, centred 2 m ahead. Its near face at 1.9 m gives
		// the bar y = 0.019, and its 2 m width gives 0.02.
		Wall("Wall", HandPos + new Vector3(0f, 0.3f, 2f), new Vector3(2f, 3f, 0.2f), WallLayer);
		Press(k.Power);
		Assert.True(k.S.IsOn);
		Assert.True(k.S.Screen.gameObject.activeSelf);
		RectTransform near = Shown(k.S.Screen, "Ping_Near");
		Assert.NotNull(near);
		Assert.Equal(0.01f, near.anchoredPosition.x, 3);
		Assert.Equal(0.04f, near.anchoredPosition.y, 3);
		Assert.Null(k.S.Screen.Find("Ping_Far"));
		RectTransform bar = Shown(k.S.Screen, "Wall_Wall");
		Assert.NotNull(bar);
		Assert.Equal(0f, bar.anchoredPosition.x, 3);
		Assert.Equal(0.019f, bar.anchoredPosition.y, 3);
		Assert.Equal(0.02f, bar.sizeDelta.x, 3);

		Host.RunSeconds(2.5f);
		// The sensor beeps once a second, giving two beeps in 2.5 s. The battery has used 2.5 of
		// its 60 s, 4.2%, so 95.8 is shown as "96%".
		Assert.Equal(2, Count("Sound: Beep plays beep"));
		Assert.Equal("96%", k.S.BatteryText.text);
		Press(k.Power);
		Assert.False(k.S.Screen.gameObject.activeSelf);
		// While off, the sensor recharges: 0.5 s brings it back to "100%", and no further beep is
		// heard.
		Host.RunSeconds(0.5f);
		Assert.Equal("100%", k.S.BatteryText.text);
		Assert.Equal(2, Count("Sound: Beep plays beep"));
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Agents sit 4, 8 and 15 m ahead. Three plus presses reach 20 m and show all three; one minus
	/// then drops to 10 m and shows two. Two minus presses from the starting range stop at 5 m, the
	/// lowest step, and show only the 4 m agent.
	/// </summary>
	[Theory]
	[InlineData(3, 0, 3)]
	[InlineData(3, 1, 2)]
	[InlineData(0, 2, 1)]
	public void HeartbeatSensor_RangeButtonsStepThrough5_10_20Metres(int plus, int minus, int shown)
	{
		Host.Reset();
		Player.Create();
		Sensor k = HeldSensor();
		Agent("At4", HandPos + new Vector3(0f, 0f, 4f));
		Agent("At8", HandPos + new Vector3(0f, 0f, 8f));
		Agent("At15", HandPos + new Vector3(0f, 0f, 15f));
		Press(k.Power);
		for (int i = 0; i < plus; i++) Press(k.Plus);
		for (int i = 0; i < minus; i++) Press(k.Minus);
		Assert.Equal(shown, new[] { "Ping_At4", "Ping_At8", "Ping_At15" }.Count(n => Shown(k.S.Screen, n) != null));
	}

	[Theory]
	[InlineData(-0.85f, true, false)] // shown, but more than 0.75 m below the floor reference: no beep
	[InlineData(1.6f, false, false)]  // above the 2 m band: another floor
	[InlineData(-1.4f, false, false)] // below the band
	public void HeartbeatSensor_HeightBandDecidesDotAndBeep(float dy, bool shown, bool beeps)
	{
		Host.Reset();
		Player.Create();
		Sensor k = HeldSensor();
		// The agent stands 3 m ahead at height 1.6 + dy. The 1.5 s run leaves time for at least
		// one beep if the agent qualifies.
		Agent("A", new Vector3(HandPos.x, 1.6f + dy, HandPos.z + 3f));
		Press(k.Power);
		Host.RunSeconds(1.5f);
		Assert.Equal(shown, Shown(k.S.Screen, "Ping_A") != null);
		Assert.Equal(beeps, Count("Sound: Beep plays beep") > 0);
	}

	[Fact]
	public void HeartbeatSensor_AudioButtonMutesTheBeep()
	{
		Host.Reset();
		Player.Create();
		Sensor k = HeldSensor();
		Agent("A", HandPos + new Vector3(0f, 0f, 3f));
		Press(k.Power);
		// The first Audio press mutes the beep for 2.5 s. The second press restores it, giving
		// exactly one beep in the next second.
		Press(k.Audio);
		Host.RunSeconds(2.5f);
		Assert.Equal(0, Count("Sound: Beep plays beep"));
		Press(k.Audio);
		Host.RunSeconds(1f);
		Assert.Equal(1, Count("Sound: Beep plays beep"));
	}

	[Fact]
	public void HeartbeatSensor_EmptyBatterySwitchesItOffAndKeepsItOff()
	{
		Host.Reset();
		Player.Create();
		Sensor k = HeldSensor(1f);
		// A 1 s battery with no recharge empties during the 1.2 s run. The sensor then shows "0%"
		// and the power button cannot turn it back on.
		k.S.RechargeRate = 0f;
		Press(k.Power);
		Host.RunSeconds(1.2f);
		Assert.False(k.S.IsOn);
		Assert.False(k.S.Screen.gameObject.activeSelf);
		Assert.Equal("0%", k.S.BatteryText.text);
		Press(k.Power);
		Assert.False(k.S.IsOn);
	}

	// ---- Scanner radar ----

	// A scanner held in the right hand; its screen (200 x 100, tilted back so its up looks ahead, +z) plots 50/30/15 m.
	static BDarScanner HeldScanner(bool continuous = false)
	{
		var root = new GameObject("Scanner");
		root.SetActive(false);
		root.transform.position = HandPos;
		BDarScanner s = root.AddComponent<BDarScanner>();
		s.CurrentScreen = Part<RectTransform>(root, "Screen", new Vector3(0f, 0.03f, 0f));
		s.CurrentScreen.localRotation = Quaternion.Euler(60f, 0f, 0f);
		s.CurrentScreen.sizeDelta = new Vector2(200f, 100f);
		// Each kind of target has its own prefab, so the clone name tells which kind a dot marks.
		s.PingDotReference = UiPrefab("SosigDot", 4f);
		s.HealthPickupDotPrefab = UiPrefab("HealthDot", 4f);
		s.PowerupDotPrefab = UiPrefab("PowerupDot", 4f);
		s.ItemDotPrefab = UiPrefab("ItemDot", 4f);
		s.WallDotPrefab = UiPrefab("WallDot", 2f);
		s.ZoomText = Part<Text>(root, "ZoomText", Vector3.zero);
		s.BatteryText = Part<Text>(root, "BatteryText", Vector3.zero);
		s.AnimatedComponent = Child(root, "Antenna", Vector3.zero);
		s.DeployedLocalPos = new Vector3(0f, 0.1f, 0f);
		s.DeployedLocalRot = new Vector3(90f, 0f, 0f);
		s.PingSound = new AudioEvent();
		s.ZoomSound = new AudioEvent();
		s.FadeOutSound = new AudioEvent();
		s.UsesBattery = true;
		s.ContinuousScanning = continuous;
		// Agents, items and walls are each found through their own layer mask.
		s.LatchingMask = 1 << AgentLayer;
		s.ItemScanningMask = 1 << ItemLayer;
		s.WallScanningMask = 1 << WallLayer;
		root.SetActive(true);
		Player.Grab(Player.Right, s);
		Host.Step();
		return s;
	}

	// A loose thing on the item layer, floating (no gravity) with a sphere collider.
	static T Loose<T>(string name, Vector3 pos, bool body = true) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.layer = ItemLayer;
		go.transform.position = pos;
		// With body false the object gets only a collider and no Rigidbody, as Shot uses.
		if (body) go.AddComponent<Rigidbody>().useGravity = false;
		go.AddComponent<SphereCollider>().radius = 0.1f;
		T c = go.AddComponent<T>();
		go.SetActive(true);
		return c;
	}

	static Transform[] Dots(RectTransform screen, string template, bool shownOnly = true)
	{
		var found = new System.Collections.Generic.List<Transform>();
		for (int i = 0; i < screen.childCount; i++)
		{
			Transform t = screen.GetChild(i);
			// Unity names instantiated copies after the prefab plus "(Clone)". With shownOnly
			// false, inactive dots are counted as well.
			if (t.name == template + "(Clone)" && (!shownOnly || t.gameObject.activeSelf)) found.Add(t);
		}
		return found.ToArray();
	}

	static void Pull(FVRViveHand hand)
	{
		// The trigger is held for one step and then released, so each call is a single pull.
		hand.Input.TriggerPressed = true;
		Host.Step();
		hand.Input.TriggerPressed = false;
	}

	[Fact]
	public void BDarScanner_TriggerPing_PlotsAheadForFourSecondsAndAlertsAI()
	{
		Host.Reset();
		Player.Create();
		BDarScanner s = HeldScanner();
		// At 50 m range the 100-high screen gives 2 units per metre. The enemy, 10 m right and 25
		// m ahead, lands at (20, 50); the medkit at (-5, 10) lands at (-10, 20).
		Agent("Enemy", HandPos + new Vector3(10f, 0f, 25f));
		Loose<HealthPickUp>("Medkit", HandPos + new Vector3(-5f, 0f, 10f));
		// The crate, 10 m behind, gets a dot object that stays inactive.
		Loose<FVRPhysicalObject>("Crate", HandPos + new Vector3(0f, 0f, -10f));
		// The wall's near face is 39.5 m ahead, so its five dots sit at y = 79.
		Wall("Wall", HandPos + new Vector3(0f, 0f, 40f), new Vector3(20f, 3f, 1f), WallLayer);
		Host.Step();
		// Without continuous scanning nothing is plotted before a ping.
		Assert.Empty(Dots(s.CurrentScreen, "SosigDot"));

		Pull(Player.Right);
		// The ping plays one generic sound at the scanner, alerts the AI with loudness 80 out to
		// 80 m, and costs 25% of the battery.
		Assert.Equal(1, Count("Sound: Generic at " + s.transform.position));
		Assert.Contains(Host.Lines, l => l.StartsWith("AI: hears loudness 80 out to 80 m"));
		Assert.Equal("75%", s.BatteryText.text);
		Transform enemy = Assert.Single(Dots(s.CurrentScreen, "SosigDot"));
		Assert.Equal(20f, enemy.localPosition.x, 1);
		Assert.Equal(50f, enemy.localPosition.y, 1);
		Transform medkit = Assert.Single(Dots(s.CurrentScreen, "HealthDot"));
		Assert.Equal(-10f, medkit.localPosition.x, 1);
		Assert.Equal(20f, medkit.localPosition.y, 1);
		Assert.Empty(Dots(s.CurrentScreen, "ItemDot"));                 // the crate behind is off the screen
		Assert.Single(Dots(s.CurrentScreen, "ItemDot", false));
		Transform[] wall = Dots(s.CurrentScreen, "WallDot");
		Assert.Equal(5, wall.Length);
		Assert.All(wall, w => Assert.Equal(79f, w.localPosition.y, 0));
		Host.RunSeconds(0.5f);
		// By 0.5 s after the ping the antenna has reached its deployed pose.
		Assert.Equal(new Vector3(0f, 0.1f, 0f), s.AnimatedComponent.localPosition);
		Assert.True(Angle(s.AnimatedComponent, new Vector3(90f, 0f, 0f)) < 0.1f);

		// 4 s later the ping has expired: every dot is gone, including the inactive ones, a second
		// generic sound has played and the antenna is back at zero.
		Host.RunSeconds(4f);
		Assert.Empty(Dots(s.CurrentScreen, "SosigDot", false));
		Assert.Empty(Dots(s.CurrentScreen, "WallDot", false));
		Assert.Equal(2, Host.Lines.Count(l => l.StartsWith("Sound: Generic")));
		Assert.Equal(Vector3.zero, s.AnimatedComponent.localPosition);
		Assert.Equal("98%", s.BatteryText.text);                     // 75 + 4.5 s x 5
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Each touchpad press steps the zoom 50 → 30 → 15 → 50 and plays one generic sound, and the
	/// ping adds one more. After two presses, at 15 m, the 25 m enemy is off screen; after three,
	/// back at 50 m, it plots at 25 × 2 = 50.
	/// </summary>
	[Theory]
	[InlineData(2, "15m", -1f)]
	[InlineData(3, "50m", 50f)]
	public void BDarScanner_TouchpadCyclesZoom50_30_15(int presses, string text, float dotY)
	{
		Host.Reset();
		Player.Create();
		BDarScanner s = HeldScanner();
		Agent("Enemy", HandPos + new Vector3(0f, 0f, 25f));
		FVRViveHand hand = Player.Right;
		for (int i = 0; i < presses; i++)
		{
			hand.Input.TouchpadDown = true;
			Host.Step();
		}
		Assert.Empty(Dots(s.CurrentScreen, "SosigDot", false));   // no ping, no dots
		Pull(hand);
		Assert.Equal(text, s.ZoomText.text);
		Assert.Equal(presses, Count("Sound: Generic at " + s.transform.position) - 1);
		Transform[] dots = Dots(s.CurrentScreen, "SosigDot");
		if (dotY < 0f)
			Assert.Empty(dots);
		else
			Assert.Equal(dotY, Assert.Single(dots).localPosition.y, 1);
	}

	[Fact]
	public void BDarScanner_Continuous_FollowsAgentsWithoutPingAndDropsTheDead()
	{
		Host.Reset();
		Player.Create();
		BDarScanner s = HeldScanner(true);
		// In continuous mode the agent is plotted without a pull: at 10 m it sits at y = 20. After
		// moving to (5, 20) it sits at (10, 40).
		Sosig enemy = Agent("Enemy", HandPos + new Vector3(0f, 0f, 10f));
		Host.Step();
		Assert.Equal(20f, Assert.Single(Dots(s.CurrentScreen, "SosigDot")).localPosition.y, 1);
		enemy.transform.position = HandPos + new Vector3(5f, 0f, 20f);
		Host.Step();
		Transform dot = Assert.Single(Dots(s.CurrentScreen, "SosigDot"));
		Assert.Equal(10f, dot.localPosition.x, 1);
		Assert.Equal(40f, dot.localPosition.y, 1);
		Pull(Player.Right);
		// A pull in continuous mode raises no AI hearing line.
		Assert.DoesNotContain(Host.Lines, l => l.StartsWith("AI: hears"));
		enemy.KillSosig();
		Host.Step();
		// Once the agent is killed, its dot is removed rather than merely hidden.
		Assert.Empty(Dots(s.CurrentScreen, "SosigDot", false));
	}

	[Fact]
	public void BDarScanner_ItemsGetTheirKindsDot_HeldOnesNone()
	{
		Host.Reset();
		Player.Create();
		BDarScanner s = HeldScanner();
		// The powerup, 5 m ahead, plots at y = 10. The crate, 2 m right, plots at x = 4. The item
		// in the left hand gets no dot object at all, so the crate's is the only ItemDot.
		Loose<RW_Powerup>("Powerup", HandPos + new Vector3(0f, 0f, 5f));
		Loose<FVRPhysicalObject>("Crate", HandPos + new Vector3(2f, 0f, 5f));
		Player.Grab(Player.Left, Loose<FVRPhysicalObject>("Held", HandPos + new Vector3(-0.5f, 0f, 0f)));
		Pull(Player.Right);
		Assert.Equal(10f, Assert.Single(Dots(s.CurrentScreen, "PowerupDot")).localPosition.y, 1);
		Assert.Equal(4f, Assert.Single(Dots(s.CurrentScreen, "ItemDot", false)).localPosition.x, 1);
	}

	[Fact]
	public void BDarScanner_PingNeedsItsBatteryCostAndCooldown()
	{
		Host.Reset();
		Player.Create();
		BDarScanner s = HeldScanner();
		// Worked example: a 60% ping leaves 40%. The pull 0.5 s later falls inside the cooldown.
		// At 1.1 s the battery is 40 + 1.1 × 5 = 45.5, under the cost. After 3 s more it is 60.5,
		// so a 40% ping succeeds and leaves 20.5, shown as "21%".
		s.BatteryCostPerPing = 60f;
		Pull(Player.Right);
		Assert.Equal("40%", s.BatteryText.text);
		Host.RunSeconds(0.5f);
		Pull(Player.Right);                                       // still cooling down
		Host.RunSeconds(0.6f);
		Pull(Player.Right);                                       // 45.5 left: too little
		Assert.Equal(1, Host.Lines.Count(l => l.StartsWith("AI: hears")));
		Host.RunSeconds(3f);
		s.BatteryCostPerPing = 40f;
		Pull(Player.Right);
		Assert.Equal(2, Host.Lines.Count(l => l.StartsWith("AI: hears")));
		Assert.Equal("21%", s.BatteryText.text);
	}

	// ---- Active defence system ----

	static readonly Vector3 WallFace = new Vector3(0.25f, 1.2f, 2f);

	// The device, base plate (+z out of its back) 5 cm behind its centre, two muzzles on its front; and a wall whose face is at z = 2.
	static ActiveDefenseSystem MakeADS(int charges = 3, float lifetime = 60f)
	{
		Wall("Wall", new Vector3(0.25f, 1.5f, 2.1f), new Vector3(4f, 3f, 0.2f), WallLayer);
		var root = new GameObject("ADS");
		root.SetActive(false);
		root.transform.position = HandPos;
		root.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
		ActiveDefenseSystem a = root.AddComponent<ActiveDefenseSystem>();
		// The base plate sits 5 cm along local +z and the muzzles 5 cm along -z, so once the plate
		// is against the wall the muzzles face back out of it.
		a.AttachmentOrigin = Child(root, "BasePlate", new Vector3(0f, 0f, 0.05f));
		a.RadarMesh = Child(root, "Radar", new Vector3(0f, 0.05f, 0f));
		a.InterceptionMuzzles = new System.Collections.Generic.List<Transform> {
			Child(root, "MuzzleL", new Vector3(-0.04f, 0.04f, -0.05f)), Child(root, "MuzzleR", new Vector3(0.04f, 0.04f, -0.05f)) };
		a.LaserBeamEffect = Part<LineRenderer>(root, "Laser", Vector3.zero);
		a.InterceptionEffectPrefab = Host.AsPrefab(new GameObject("Spark"));
		a.Light_Red = Child(root, "Red", Vector3.zero).gameObject;
		a.Light_Green = Child(root, "Green", Vector3.zero).gameObject;
		a.AudEvent_Priming = new AudioEvent();
		a.AudEvent_Armed = new AudioEvent();
		a.AudEvent_Zap = new AudioEvent();
		a.AudEvent_HitConfirmation = new AudioEvent();
		a.AudEvent_Discharged = new AudioEvent();
		// Walls serve both for sticking and for blocking line of sight, and only objects on the
		// item layer can be intercepted.
		a.LM_Attach = 1 << WallLayer;
		a.LineOfSightObstacleLayers = 1 << WallLayer;
		a.InterceptionLayerMask = 1 << ItemLayer;
		// A hit chance of 1 makes each zap land, unless a test lowers it.
		a.HitChance = 1f;
		a.MaxCharges = charges;
		a.ExpirationTime = lifetime;
		root.SetActive(true);
		return a;
	}

	// The player holds the device turned a little, its base plate 8 cm off the wall, until it sticks; then it primes.
	static ActiveDefenseSystem ArmedADS(int charges = 3, float lifetime = 60f)
	{
		ActiveDefenseSystem a = MakeADS(charges, lifetime);
		FVRViveHand hand = Player.Right;
		Player.Grab(hand, a);
		hand.transform.rotation = Quaternion.Euler(0f, 10f, 0f);
		hand.transform.position = WallFace - new Vector3(0f, 0f, 0.13f);
		// 0.6 s is past the attachment time, which the pull-off test puts between 0.4 and 0.6 s.
		// The extra PrimingTime plus 0.1 s leaves the device fully armed.
		Host.RunSeconds(0.6f);
		Host.RunSeconds(a.PrimingTime + 0.1f);
		return a;
	}

	static SosigWeapon Grenade(string name, Vector3 pos, int iff)
	{
		SosigWeapon w = Loose<SosigWeapon>(name, pos);
		w.O = w.gameObject.AddComponent<FVRPhysicalObject>();
		// A grenade whose SourceIFF marks its side; the theory below treats IFF 0 as the player's
		// own.
		w.Type = SosigWeapon.SosigWeaponType.Grenade;
		w.SourceIFF = iff;
		return w;
	}

	static BallisticProjectile Shot(string name, Vector3 pos, Vector3 velocity, int iff)
	{
		// A projectile with no Rigidbody and a 1 cm collider, moved only by the Velocity set here.
		BallisticProjectile p = Loose<BallisticProjectile>(name, pos, false);
		p.GetComponent<SphereCollider>().radius = 0.01f;
		p.Velocity = velocity;
		p.Source_IFF = iff;
		return p;
	}

	[Fact]
	public void ADS_HeldToAWall_SticksFlush_ArmsAndZapsEnemyGrenadeAndShotThenRunsOut()
	{
		Host.Reset();
		Player.Create();
		ActiveDefenseSystem a = MakeADS(2);
		FVRViveHand hand = Player.Right;
		Player.Grab(hand, a);
		// The hand is turned 10° and held 13 cm short of the face. Sticking must straighten the
		// device: the plate ends flush at z = 2 and faces +z within 0.1°.
		hand.transform.rotation = Quaternion.Euler(0f, 10f, 0f);
		hand.transform.position = WallFace - new Vector3(0f, 0f, 0.13f);
		Host.RunSeconds(0.3f);
		Assert.Equal(ActiveDefenseSystem.ADSMode.Placement, a.Mode);
		Host.RunSeconds(0.3f);
		Assert.Equal(ActiveDefenseSystem.ADSMode.Armed, a.Mode);
		// Once stuck, the device has left the hand, its body is kinematic and a new grab fails.
		Assert.Null(hand.CurrentInteractable);
		Assert.True(a.RootRigidbody.isKinematic);
		Assert.True(Vector3.Distance(a.AttachmentOrigin.position, new Vector3(a.AttachmentOrigin.position.x, a.AttachmentOrigin.position.y, 2f)) < 1e-3f);
		Assert.True(Vector3.Angle(a.AttachmentOrigin.forward, Vector3.forward) < 0.1f);
		Assert.True(a.Light_Red.activeSelf && !a.Light_Green.activeSelf);
		Assert.False(Player.Grab(Player.Left, a));
		Vector3 at = a.transform.position;
		string gunShot = "Sound: GunShot at " + at;
		Assert.Equal(1, Count(gunShot));                                  // priming
		Quaternion radar = a.RadarMesh.localRotation;
		Host.RunSeconds(a.PrimingTime);
		Assert.Equal(2, Count(gunShot));                                  // armed
		Assert.NotEqual(radar, a.RadarMesh.localRotation);

		// The grenade is 0.5 m in front of the wall, on the muzzle side, with IFF 1, so it counts
		// as an enemy.
		SosigWeapon g = Grenade("Grenade", new Vector3(0.5f, 1f, -0.5f), 1);
		g.StartFuse();
		Host.Step();
		Assert.Contains("SosigWeapon Grenade shatters", Host.Lines);
		Assert.True(a.LaserBeamEffect.enabled);
		// The beam runs from the second muzzle to the grenade, and a spark clone appears at the
		// grenade.
		Assert.Equal(a.InterceptionMuzzles[1].position, a.LaserBeamEffect.GetPosition(0));
		Assert.Equal(new Vector3(0.5f, 1f, -0.5f), a.LaserBeamEffect.GetPosition(1));
		Assert.Contains("Sound: GunShot at " + new Vector3(0.5f, 1f, -0.5f), Host.Lines);
		Assert.Equal(new Vector3(0.5f, 1f, -0.5f), Assert.Single(Object.FindObjectsOfType<GameObject>(), o => o.name == "Spark(Clone)").transform.position);
		Host.RunSeconds(0.2f);
		Assert.False(a.LaserBeamEffect.enabled);
		// Unity's == reports destroyed objects as null, so this checks that the grenade was
		// destroyed.
		Assert.True(g == null);

		Host.RunSeconds(0.4f);
		// A rocket 3 m to the side flies at the device at 20 m/s. It spends the second and last
		// charge, which discharges the device.
		BallisticProjectile shot = Shot("Rocket", new Vector3(3f, 1.5f, 0f), new Vector3(-20f, 0f, 0f), 1);
		Host.Step();
		Assert.True(shot == null);
		Assert.Equal(5, Count(gunShot));                                  // 2 zaps, then discharged
		Assert.Equal(ActiveDefenseSystem.ADSMode.Discharged, a.Mode);
		Assert.False(a.Light_Red.activeSelf || a.Light_Green.activeSelf);
		// The discharged device is destroyed between 1.9 and 2.1 s later.
		Host.RunSeconds(1.9f);
		Assert.True(a != null);
		Host.RunSeconds(0.2f);
		Assert.True(a == null);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(1, true, false, false, 1f, true, true)]    // one that takes damage is shot to pieces
	[InlineData(1, false, false, false, 1f, false, false)] // fuse not lit
	[InlineData(1, true, true, false, 1f, false, false)]   // still in an agent's hand
	[InlineData(0, true, false, false, 1f, false, false)]  // the player's own
	[InlineData(1, true, false, true, 1f, false, false)]   // out of sight behind a wall
	[InlineData(1, true, false, false, 0f, false, false)]  // every shot misses
	public void ADS_ZapsOnlyLooseLitEnemyGrenadesInSight(int iff, bool lit, bool heldByBot, bool behindWall, float hitChance, bool takesDamage, bool zapped)
	{
		Host.Reset();
		Player.Create();
		ActiveDefenseSystem a = ArmedADS();
		a.HitChance = hitChance;
		if (behindWall) Wall("Cover", new Vector3(0.5f, 1f, 0.5f), new Vector3(1f, 1f, 0.1f), WallLayer);
		SosigWeapon g = Grenade("G", new Vector3(0.5f, 1f, -0.5f), iff);
		g.IsHeldByBot = heldByBot;
		g.TakesDamage = takesDamage;
		if (lit) g.StartFuse();
		// 3.5 s is long enough for a lit grenade that was not zapped to explode. Only the first
		// case, loose, lit, an enemy's and in sight, gets zapped; a zapped grenade that takes
		// damage logs 1000 kinetic damage.
		Host.RunSeconds(3.5f);
		Assert.Equal(zapped, Host.Lines.Contains("SosigWeapon G shatters"));
		Assert.Equal(zapped && takesDamage, Host.Lines.Contains("SosigWeapon G takes Projectile damage (kinetic 1000)"));
		Assert.Equal(lit && !zapped, Host.Lines.Any(l => l.StartsWith("SosigWeapon G explodes")));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ADS_PlayersShotIsLetThroughAndPowersItDownUnlessFriendlyInterceptIsOn(bool interceptFriendly)
	{
		Host.Reset();
		Player.Create();
		ActiveDefenseSystem a = ArmedADS();
		a.InterceptFriendlyProjectiles = interceptFriendly;
		// The player's bullet (IFF 0) starts 0.5 m from the hand position and flies straight at
		// the device at 50 m/s. Unless friendly interception is on, it hits the device, discharges
		// it, and the device is gone 2 s later.
		Shot("Bullet", new Vector3(0.25f, 1.2f, 0.5f), new Vector3(0f, 0f, 50f), 0);
		Host.RunSeconds(0.1f);
		Assert.Equal(!interceptFriendly, Host.Lines.Any(l => l.StartsWith("Projectile Bullet hits ADS")));
		Assert.Equal(interceptFriendly ? ActiveDefenseSystem.ADSMode.Armed : ActiveDefenseSystem.ADSMode.Discharged, a.Mode);
		Host.RunSeconds(2f);
		Assert.Equal(interceptFriendly, a != null);
	}

	[Fact]
	public void ADS_RunsOutAfterItsLifetime()
	{
		Host.Reset();
		Player.Create();
		// With a 1 s lifetime the device discharges between 0.8 and 1.1 s after ArmedADS returns
		// and is destroyed within 2 s after that.
		ActiveDefenseSystem a = ArmedADS(3, 1f);
		Host.RunSeconds(0.8f);
		Assert.Equal(ActiveDefenseSystem.ADSMode.Armed, a.Mode);
		Host.RunSeconds(0.3f);
		Assert.Equal(ActiveDefenseSystem.ADSMode.Discharged, a.Mode);
		Host.RunSeconds(2f);
		Assert.True(a == null);
	}

	[Fact]
	public void ADS_PulledOffTheWallBeforeItsAttachmentTime_StartsOver()
	{
		Host.Reset();
		Player.Create();
		ActiveDefenseSystem a = MakeADS();
		FVRViveHand hand = Player.Right;
		Player.Grab(hand, a);
		Vector3 near = WallFace - new Vector3(0f, 0f, 0.13f);
		hand.transform.position = near;
		Host.RunSeconds(0.4f);
		// Pulling back 30 cm for 0.1 s resets the attachment timer. A further 0.4 s near the wall
		// still leaves the device in placement and in the hand; 0.2 s more, 0.6 s uninterrupted,
		// sticks and arms it.
		hand.transform.position = near - new Vector3(0f, 0f, 0.3f);
		Host.RunSeconds(0.1f);
		hand.transform.position = near;
		Host.RunSeconds(0.4f);
		Assert.Equal(ActiveDefenseSystem.ADSMode.Placement, a.Mode);
		Assert.Same(a, hand.CurrentInteractable);
		Host.RunSeconds(0.2f);
		Assert.Equal(ActiveDefenseSystem.ADSMode.Armed, a.Mode);
	}
}
