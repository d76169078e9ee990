// Issue 11's jobs: the active defence system, the scanner radar, the heartbeat sensor, the compass and the pocket watch.
using System.Linq;
using System.Reflection;
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GadgetsTests
{
	const int AgentLayer = 12, WallLayer = 13, ItemLayer = 14;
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

	static AudioSource Source(GameObject root, string name, string clip = null)
	{
		AudioSource s = Part<AudioSource>(root, name, Vector3.zero);
		s.playOnAwake = false;
		if (clip != null) s.clip = new AudioClip { name = clip };
		return s;
	}

	static int Count(string line) { return Host.Lines.Count(l => l == line); }

	static void Set(object o, string field, object value)
	{
		o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
	}

	// A scene wall (a box) on the given layer.
	static BoxCollider Wall(string name, Vector3 center, Vector3 size, int layer)
	{
		var go = new GameObject(name);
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
		root.SetActive(false);
		root.transform.position = pos;
		GameObject link = Child(root, name, Vector3.zero).gameObject;
		link.layer = AgentLayer;
		link.AddComponent<Rigidbody>().isKinematic = true;
		link.AddComponent<SphereCollider>().radius = 0.2f;
		link.AddComponent<SosigLink>();
		Sosig s = root.AddComponent<Sosig>();
		root.SetActive(true);
		return s;
	}

	static float Angle(Transform t, Vector3 euler) { return Quaternion.Angle(t.localRotation, Quaternion.Euler(euler)); }

	// ---- Compass ----

	static Compass MakeCompass(float yaw)
	{
		var root = new GameObject("Compass");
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
		Compass c = MakeCompass(90f);
		FVRViveHand hand = Player.Right;
		hand.IsInStreamlinedMode = true;
		Player.Grab(hand, c);
		hand.Input.BYButtonDown = true;
		Host.RunSeconds(0.3f);
		Assert.Contains("Sound: LidAudio plays open", Host.Lines);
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

	[Theory]
	[InlineData(0f, -0.8f, 0f, 0.8f, true)]
	[InlineData(0.1f, 0.7f, 0f, -0.4f, true)]
	[InlineData(-0.8f, 0f, 0.8f, 0f, false)]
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
		Host.Step();
		System.DateTime now = System.DateTime.Now;
		Assert.True(Angle(hour, new Vector3(-(now.Hour * 30f + now.Minute * 0.5f), 0f, 0f)) < 1f);
		Assert.True(Angle(min, new Vector3(-(now.Minute * 6f + now.Second * 0.1f), 0f, 0f)) < 1f);
		Assert.True(Angle(sec, new Vector3(-now.Second * 6f, 0f, 0f)) < 6.5f);

		FVRViveHand hand = Player.Right;
		Player.Grab(hand, w);
		Player.Swipe(hand, new Vector2(0f, 0.8f), new Vector2(0f, -0.8f));
		Host.RunSeconds(2.5f);
		Assert.Contains("Sound: LidAudio plays open", Host.Lines);
		Assert.Equal(3, Count("Sound: Ticker plays tick"));
		Assert.True(Angle(w.WatchLid, new Vector3(90f, 0f, 0f)) < 1f);

		hand.IsInStreamlinedMode = true;
		hand.Input.AXButtonDown = true;
		Host.RunSeconds(3f);
		Assert.Contains("Sound: LidAudio plays close", Host.Lines);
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
		go.AddComponent<RectTransform>().sizeDelta = new Vector2(size, size);
		return Host.AsPrefab(go);
	}

	static HeartbeatSensorButton Button(GameObject root, HeartbeatSensor s, HeartbeatSensorButton.ButtonType type)
	{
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
		Player.Grab(Player.Right, k.S);
		Host.Step();
		return k;
	}

	static RectTransform Shown(RectTransform screen, string name)
	{
		Transform t = screen.Find(name);
		return t != null && t.gameObject.activeSelf ? (RectTransform)t : null;
	}

	static void Press(HeartbeatSensorButton b)
	{
		Player.Press(Player.Left, b);
		Host.Step();
	}

	[Fact]
	public void HeartbeatSensor_PoweredOn_PlotsAgentsAndWallsAndBeepsEverySecond()
	{
		Host.Reset();
		Player.Create();
		Sensor k = HeldSensor();
		Agent("Near", HandPos + new Vector3(1f, -0.2f, 4f));
		Agent("Far", HandPos + new Vector3(0f, -0.2f, 8f));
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
		Assert.Equal(2, Count("Sound: Beep plays beep"));
		Assert.Equal("96%", k.S.BatteryText.text);
		Press(k.Power);
		Assert.False(k.S.Screen.gameObject.activeSelf);
		Host.RunSeconds(0.5f);
		Assert.Equal("100%", k.S.BatteryText.text);
		Assert.Equal(2, Count("Sound: Beep plays beep"));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(0, 0, 1)]
	[InlineData(1, 0, 2)]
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
	[InlineData(0.4f, true, true)]    // at hand height: on the player's floor
	[InlineData(-0.6f, true, false)]  // shown, but more than 0.75 m below the floor reference: no beep
	[InlineData(1.6f, false, false)]  // above the 2 m band: another floor
	[InlineData(-1.4f, false, false)] // below the band
	public void HeartbeatSensor_HeightBandDecidesDotAndBeep(float dy, bool shown, bool beeps)
	{
		Host.Reset();
		Player.Create();
		Sensor k = HeldSensor();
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
		k.S.RechargeRate = 0f;
		Press(k.Power);
		Host.RunSeconds(1.2f);
		Assert.False(k.S.IsOn);
		Assert.False(k.S.Screen.gameObject.activeSelf);
		Assert.Equal("0%", k.S.BatteryText.text);
		Press(k.Power);
		Assert.False(k.S.IsOn);
	}
}
