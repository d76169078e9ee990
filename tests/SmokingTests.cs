// Issue 2's jobs: the cigar lit by a torch, the smoking pipe and its trigger, the cigar case and its trigger.
using System.Collections.Generic;
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using Xunit;

public class SmokingTests
{
	/// <summary>
	/// Spawn point for cigars and matches, 4 m from the torch at (-2, 1, 2), so a 3 cm torch zone
	/// cannot reach anything until Touch moves it there.
	/// </summary>
	static readonly Vector3 Away = new Vector3(2f, 1f, 2f);

	/// <summary>
	/// Builds the cigar template through Host.AsPrefab and passes the defaults straight into
	/// BurnDuration, damageInterval and DestructionDelay. The mesh and material are named "burnt"
	/// and "ash" because the burn-out test reads those names back from the cigar's filter and
	/// renderer to see the swap. Tests never use this object directly: they Instantiate it, or hand
	/// it to the case trigger as its cigarPrefab.
	/// </summary>
	static FVRCigar MakeCigarPrefab(float burn = 3f, float interval = 1f, float delay = 2f)
	{
		GameObject go = Host.AsPrefab(new GameObject("Cigar"));
		go.AddComponent<CapsuleCollider>().radius = 0.01f;
		var fire = new GameObject("Fire");
		fire.transform.SetParent(go.transform, false);
		FVRCigar cigar = go.AddComponent<FVRCigar>();
		cigar.FireGO = fire;
		cigar.BurnDuration = burn;
		cigar.damageInterval = interval;
		cigar.DestructionDelay = delay;
		cigar.cigarMeshFilter = go.AddComponent<MeshFilter>();
		cigar.cigarRenderer = go.AddComponent<MeshRenderer>();
		cigar.burntMesh = new Mesh { name = "burnt" };
		cigar.burntMaterial = new Material(Shader.Find("Standard")) { name = "ash" };
		return cigar;
	}

	/// <summary>
	/// A cigar counts as worn once it sits in the player's first internal quick-belt slot.
	/// Player.Create must therefore have run first, so that QBSlots_Internal holds a slot.
	/// </summary>
	static FVRCigar WornCigar(FVRPlayerBody player, float burn = 3f, float interval = 1f, float delay = 2f)
	{
		FVRCigar cigar = Object.Instantiate(MakeCigarPrefab(burn, interval, delay), Away, Quaternion.identity);
		cigar.SetQuickBeltSlot(player.QBSlots_Internal[0]);
		return cigar;
	}

	/// <summary>
	/// The torch is a 3 cm trigger sphere tied to one cigar. Its collider field is filled by hand
	/// because the tests later read it to see that the torch has switched itself off.
	/// </summary>
	static TorchTrigger MakeTorch(FVRCigar cigar)
	{
		var go = new GameObject("Torch");
		go.transform.position = new Vector3(-2f, 1f, 2f);
		var zone = go.AddComponent<SphereCollider>();
		zone.isTrigger = true;
		zone.radius = 0.03f;
		TorchTrigger torch = go.AddComponent<TorchTrigger>();
		torch.Torch = cigar;
		torch.collider = zone;
		return torch;
	}

	/// <summary>
	/// Contact lasts one step: the mover jumps onto the target and a step runs. It then goes back
	/// to where it was, and a second step lets the trigger see it leave.
	/// </summary>
	static void Touch(Component mover, Component target)
	{
		Vector3 back = mover.transform.position;
		mover.transform.position = target.transform.position;
		Host.Step();
		mover.transform.position = back;
		Host.Step();
	}

	/// <summary>
	/// Default burn 3 s and interval 1 s: after 3.1 s the test expects exactly two hurt lines of 1,
	/// taking health from 100 to 98. The fire must be off and the burnt mesh and ash material in
	/// place.
	/// </summary>
	[Fact]
	public void TorchLightsWornCigar_HurtsPlayer_BurnsOut_AndGoesWhenLeftAlone()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		FVRCigar cigar = WornCigar(player);
		Touch(MakeTorch(cigar), cigar);
		Assert.True(cigar.FireGO.activeSelf);

		Host.RunSeconds(3.1f);
		Assert.Equal(2, Host.Lines.FindAll(l => l.StartsWith("Player: hurt 1 ")).Count);
		Assert.Equal(98f, player.Health);
		Assert.False(cigar.FireGO.activeSelf);
		Assert.Equal("burnt", cigar.cigarMeshFilter.mesh.name);
		Assert.Equal("ash", cigar.cigarRenderer.sharedMaterial.name);
		Assert.Contains("Log: Cigar has burnt out.", Host.Lines);

		// Five more seconds in the slot must not remove the burnt cigar. Only after it is taken
		// out by hand, moved away and released does the 2 s DestructionDelay run, so it is gone
		// 2.1 s later.
		Host.RunSeconds(5f);
		// Unity's overloaded equality makes a destroyed object compare equal to null, which is why
		// these checks use != and == rather than Assert.Null.
		Assert.True(cigar != null);
		Player.Grab(Player.Right, cigar);
		Player.Right.transform.position = Away;
		Host.Step();
		Player.Release(Player.Right);
		Host.RunSeconds(2.1f);
		Assert.True(cigar == null);
		Assert.Contains("Log: Cigar destroyed after being unequipped and left alone.", Host.Lines);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void TorchTrigger_LightsOnce_AndSwitchesItselfOff()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		FVRCigar cigar = WornCigar(player, burn: 1f);
		TorchTrigger torch = MakeTorch(cigar);
		Touch(torch, cigar);
		// One touch must disable the torch's zone and move it to the NoCol layer, so it can light
		// the cigar only once.
		Assert.False(torch.collider.enabled);
		Assert.Equal(LayerMask.NameToLayer("NoCol"), torch.gameObject.layer);

		// With burn 1 the cigar is out by 1.5 s. A later Ignite must neither bring the fire back
		// nor log a second burn-out.
		Host.RunSeconds(1.5f);
		cigar.Ignite();
		Host.Step();
		Assert.False(cigar.FireGO.activeSelf);
		Assert.Single(Host.Lines.FindAll(l => l == "Log: Cigar has burnt out."));
	}

	[Fact]
	public void BurningCigar_HeldInHand_DoesNotHurt()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		// Burn 10 and interval 0.5 leave room for three hits within 1.6 s if the cigar were worn.
		// Held in the left hand instead, none may land.
		FVRCigar cigar = Object.Instantiate(MakeCigarPrefab(burn: 10f, interval: 0.5f), Away, Quaternion.identity);
		cigar.RootRigidbody.isKinematic = true;
		Player.Grab(Player.Left, cigar);
		cigar.Ignite();
		Host.RunSeconds(1.6f);
		Assert.Empty(Host.Lines.FindAll(l => l.StartsWith("Player: hurt")));
		Assert.Equal(100f, player.Health);
	}

	[Fact]
	public void Cigar_MadeWithoutPlayer_NeverHurts()
	{
		Host.Reset();
		// Instantiated before Player.Create, so no player exists when the cigar wakes. Even
		// slotted and lit with a 0.1 s interval for a full second, health stays at 100.
		FVRCigar cigar = Object.Instantiate(MakeCigarPrefab(interval: 0.1f));
		FVRPlayerBody player = Player.Create();
		cigar.SetQuickBeltSlot(player.QBSlots_Internal[0]);
		cigar.Ignite();
		Host.RunSeconds(1f);
		Assert.Equal(100f, player.Health);
	}

	[Fact]
	public void BurntCigar_NeedsUnbrokenNeglect_AndStaysWhileWorn()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		// Burn 0.5 and delay 1: the cigar is still present 3 s later while worn.
		FVRCigar cigar = WornCigar(player, burn: 0.5f, delay: 1f);
		cigar.Ignite();
		Host.RunSeconds(3f);
		Assert.True(cigar != null);

		// Unslotting starts the neglect, and the grab at 0.8 s has to restart it. Worked through:
		// 0.8 s after the release (1.6 s since unslotting) the cigar is still there, and only 1.1
		// s after the release is it destroyed.
		cigar.SetQuickBeltSlot(null);
		Host.RunSeconds(0.8f);
		Player.Grab(Player.Left, cigar);
		Player.Left.transform.position = Away;
		Host.Step();
		Player.Release(Player.Left);
		Host.RunSeconds(0.8f);
		Assert.True(cigar != null);
		Host.RunSeconds(0.3f);
		Assert.True(cigar == null);
	}

	/// <summary>
	/// The pipe is built as a prefab, and one clone is returned at the origin, kinematic so it
	/// stays there. The trigger and relight hint are looked up through the clone, because
	/// Instantiate remaps references inside the copied hierarchy, so the clone's trigger points at
	/// the clone. The bowl zone is a 2 cm trigger sphere 3 cm up and 7 cm forward, and BurnDuration
	/// is 3 s.
	/// </summary>
	static FVRSmokingPipe MakePipe(out SmokingPipeTrigger trigger, out GameObject relight)
	{
		GameObject go = Host.AsPrefab(new GameObject("Pipe"));
		go.AddComponent<BoxCollider>().size = new Vector3(0.03f, 0.03f, 0.15f);
		var bowl = new GameObject("Bowl");
		bowl.transform.SetParent(go.transform, false);
		bowl.transform.localPosition = new Vector3(0f, 0.03f, 0.07f);
		var zone = bowl.AddComponent<SphereCollider>();
		zone.isTrigger = true;
		zone.radius = 0.02f;
		SmokingPipeTrigger t = bowl.AddComponent<SmokingPipeTrigger>();
		t.collider = zone;
		var ember = new GameObject("Ember");
		ember.transform.SetParent(go.transform, false);
		var hint = new GameObject("RelightHint");
		hint.transform.SetParent(go.transform, false);
		hint.SetActive(false);
		FVRSmokingPipe pipe = go.AddComponent<FVRSmokingPipe>();
		pipe.FireGO = ember;
		pipe.RelightTrigger = hint;
		pipe.BurnDuration = 3f;
		t.SmokingPipe = pipe;
		FVRSmokingPipe clone = Object.Instantiate(pipe, Vector3.zero, Quaternion.identity);
		clone.RootRigidbody.isKinematic = true;
		trigger = clone.GetComponentInChildren<SmokingPipeTrigger>();
		relight = clone.RelightTrigger;
		return clone;
	}

	/// <summary>
	/// A plain 1 cm collider with no fire component. The pipe tests show that contact alone with
	/// the bowl trigger lights the pipe.
	/// </summary>
	static GameObject MakeFlame()
	{
		var go = new GameObject("Match");
		go.transform.position = Away;
		go.AddComponent<SphereCollider>().radius = 0.01f;
		return go;
	}

	[Fact]
	public void ContactLightsPipe_ItGoesOutAfterBurnDuration_AndLightsAgain()
	{
		Host.Reset();
		FVRSmokingPipe pipe = MakePipe(out SmokingPipeTrigger trigger, out GameObject relight);
		GameObject match = MakeFlame();
		Touch(match.transform, trigger);
		Assert.True(pipe.IsBurning);
		Assert.True(pipe.FireGO.activeSelf);
		Assert.False(trigger.collider.enabled);

		// After BurnDuration's 3 s the ember goes out, the relight hint shows and the pipe logs
		// that it is ready again. A second touch then lights it once more.
		Host.RunSeconds(3f);
		Assert.False(pipe.IsBurning);
		Assert.False(pipe.FireGO.activeSelf);
		Assert.True(relight.activeSelf);
		Assert.Contains("Log: Pipe burnt out. Ready to be reignited.", Host.Lines);

		Touch(match.transform, trigger);
		Assert.True(pipe.IsBurning);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void PipeTrigger_IsOffForItsResetDelay_AndIgnoresContactWhileBurning()
	{
		Host.Reset();
		FVRSmokingPipe pipe = MakePipe(out SmokingPipeTrigger trigger, out GameObject relight);
		GameObject match = MakeFlame();
		Touch(match.transform, trigger);
		Assert.Equal(LayerMask.NameToLayer("NoCol"), trigger.gameObject.layer);
		// The trigger stays off for 1.9 s and is back on, on the Default layer, at 2 s.
		Host.RunSeconds(1.9f);
		Assert.False(trigger.collider.enabled);
		Host.RunSeconds(0.1f);
		Assert.True(trigger.collider.enabled);
		Assert.Equal(LayerMask.NameToLayer("Default"), trigger.gameObject.layer);

		// A touch while the pipe is still burning (2 s into its 3 s) must not relight or reset it.
		// The collider stays on and the pipe is out one second later.
		Touch(match.transform, trigger);
		Assert.True(trigger.collider.enabled);
		Host.RunSeconds(1f);
		Assert.False(pipe.IsBurning);
	}

	/// <summary>
	/// The case floats with gravity off and has three visible Ding children, while m_numDings is
	/// set apart from them to the requested count. The trigger is a child 2 cm up whose cigarPrefab
	/// is a MakeCigarPrefab template, and case and trigger reference each other.
	/// </summary>
	static CigarCase MakeCase(int cigars, out CigarCaseTrigger trigger)
	{
		var go = new GameObject("CigarCase");
		go.transform.position = new Vector3(-0.25f, 1.2f, 0.45f);
		CigarCase box = go.AddComponent<CigarCase>();
		box.RootRigidbody.useGravity = false;
		box.CaseLid = new GameObject("Lid").transform;
		box.CaseLid.SetParent(go.transform, false);
		box.Dings = new List<Transform>();
		for (int i = 0; i < 3; i++)
		{
			var ding = new GameObject("Ding" + i);
			ding.transform.SetParent(go.transform, false);
			box.Dings.Add(ding.transform);
		}
		box.m_numDings = cigars;
		box.objectToToggle = new GameObject("Light");
		box.objectToToggle.SetActive(false);
		box.audioSource = go.AddComponent<AudioSource>();
		box.openSound = new AudioClip { name = "lid open" };
		var slot = new GameObject("Trigger");
		slot.transform.SetParent(go.transform, false);
		slot.transform.localPosition = new Vector3(0f, 0.02f, 0f);
		trigger = slot.AddComponent<CigarCaseTrigger>();
		trigger.cigarCase = box;
		trigger.cigarPrefab = MakeCigarPrefab().gameObject;
		box.cigarCaseTrigger = trigger;
		return box;
	}

	[Fact]
	public void HeldCaseOpensByButton_TriggerHandsOutCigars_UntilEmpty()
	{
		Host.Reset();
		Player.Create();
		CigarCase box = MakeCase(1, out CigarCaseTrigger trigger);
		FVRViveHand left = Player.Left, right = Player.Right;
		// In streamlined mode a held case opens on a BY press. Within 2 s the lid reaches 90° on
		// X, and the open sound plays once.
		Player.Grab(left, box);
		left.IsInStreamlinedMode = true;
		left.Input.BYButtonDown = true;
		Host.RunSeconds(2f);
		Assert.True(box.IsOpen());
		Assert.True(Quaternion.Angle(box.CaseLid.localRotation, Quaternion.Euler(90f, 0f, 0f)) < 1f);
		Assert.Single(Host.Lines.FindAll(l => l == "Sound: CigarCase plays lid open"));

		// On an open case, grabbing the trigger puts a new cigar in that hand: the count drops
		// from 1 to 0 and Dings[0] is hidden. Moving the hand 10 cm then carries the cigar to
		// within 0.1 mm of it.
		Assert.True(Player.Grab(right, trigger));
		FVRCigar cigar = right.CurrentInteractable as FVRCigar;
		Assert.NotNull(cigar);
		Assert.True(cigar.IsHeld);
		Assert.Equal(0, box.m_numDings);
		Assert.False(box.Dings[0].gameObject.activeSelf);
		right.transform.position += Vector3.right * 0.1f;
		Host.Step(2);
		Assert.True(Vector3.Distance(right.transform.position, cigar.transform.position) < 1e-4f);

		// Once empty, the case refuses the grab and only the one cigar exists.
		Player.Release(right);
		Assert.False(Player.Grab(right, trigger));
		Assert.Single(Object.FindObjectsOfType<FVRCigar>());
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void TriggerOnClosedCase_OpensItWithoutHandingOut()
	{
		Host.Reset();
		Player.Create();
		CigarCase box = MakeCase(2, out CigarCaseTrigger trigger);
		// On a closed case the first grab only opens it: the count stays 2, no cigar spawns and
		// objectToToggle is switched on.
		Host.Step();
		Assert.True(Player.Grab(Player.Right, trigger));
		Assert.True(box.IsOpen());
		Assert.Equal(2, box.m_numDings);
		Assert.Empty(Object.FindObjectsOfType<FVRCigar>());
		Host.RunSeconds(2f);
		Assert.True(Quaternion.Angle(box.CaseLid.localRotation, Quaternion.Euler(90f, 0f, 0f)) < 1f);
		Assert.True(box.objectToToggle.activeSelf);
	}

	/// <summary>
	/// Only the AX row runs. Two presses in turn: the first opens the case, the second closes it,
	/// and after 2 s the lid is back at its rest rotation.
	/// </summary>
	[Theory]
	[InlineData(true, false)]
	public void StreamlinedFaceButtons_ToggleTheLid(bool ax, bool by)
	{
		Host.Reset();
		Player.Create();
		CigarCase box = MakeCase(1, out CigarCaseTrigger trigger);
		FVRViveHand hand = Player.Left;
		hand.IsInStreamlinedMode = true;
		Player.Grab(hand, box);
		for (int i = 0; i < 2; i++)
		{
			hand.Input.AXButtonDown = ax;
			hand.Input.BYButtonDown = by;
			Host.Step();
			Assert.Equal(i == 0, box.IsOpen());
		}
		Host.RunSeconds(2f);
		Assert.True(Quaternion.Angle(box.CaseLid.localRotation, Quaternion.identity) < 1f);
	}

	/// <summary>
	/// Cases: a 0.8 upward swipe and a 0.8 downward swipe both open the case, while a 0.4 swipe
	/// does not. X stays 0 in every case.
	/// </summary>
	[Theory]
	[InlineData(-0.6f, 0.2f, 0f, 0f, true)]
	[InlineData(0.4f, -0.4f, 0f, 0f, true)]
	[InlineData(-0.2f, 0.2f, 0f, 0f, false)]
	public void TouchpadSwipe_TogglesOnlyWhenVerticalAndLongEnough(float fromY, float toY, float fromX, float toX, bool opens)
	{
		Host.Reset();
		Player.Create();
		CigarCase box = MakeCase(1, out CigarCaseTrigger trigger);
		Player.Grab(Player.Left, box);
		Player.Swipe(Player.Left, new Vector2(fromX, fromY), new Vector2(toX, toY));
		Assert.Equal(opens, box.IsOpen());
	}
}
