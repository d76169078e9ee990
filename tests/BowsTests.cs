// Issue 5's jobs: the shortbow and its arrows (flight, impact, palming, multishot), the pinning arrow, the boomerang, the
// stake, the giant slingshot with its rotator, and the dartboard.
using System.Collections.Generic;
using FistVR;
using MeltaLia;
using StandIn;
using UnityEngine;
using Xunit;

public class BowsTests
{
	static readonly Vector3 BowPos = new Vector3(-0.5f, 1.3f, 0.5f);

	/// <summary>
	/// Parents without keeping the world pose and then sets the world position, so the object lands
	/// at pos whether or not a parent is given; the component is added only after the pose is set.
	/// </summary>
	static T Make<T>(string name, Vector3 pos, Transform parent = null) where T : Component
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.position = pos;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Unlike Make, places the part by its local offset from parent, so it follows the parent's
	/// pose.
	/// </summary>
	static Transform Part(string name, Transform parent, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	// A 0.7 m arrow along +Z, nock at its tail, with a shaft mesh for its palmed copies.
	static T ArrowPrefab<T>(float despawn = 60f) where T : Arrow
	{
		// The prefab is marked through Host.AsPrefab, so only its Instantiate copies take part;
		// the capsule runs along Z (direction 2) from -0.35 to +0.35 m.
		GameObject go = Host.AsPrefab(new GameObject(typeof(T).Name));
		var shaft = go.AddComponent<CapsuleCollider>();
		shaft.direction = 2;
		shaft.radius = 0.005f;
		shaft.height = 0.7f;
		go.AddComponent<Rigidbody>();
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "shaft" };
		go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
		T arrow = go.AddComponent<T>();
		// The nock sits at the capsule's tail, half of the 0.7 m length behind the centre.
		arrow.NockOffset = -0.35f;
		// Shift binds before OR: 1 | (1 << 11) = 2049, the default layer plus the agent layer.
		arrow.LM_Impact = 1 | 1 << AgentLayer;
		arrow.DespawnTime = despawn;
		return arrow;
	}

	static Arrow NewArrow(Vector3 pos, float despawn = 60f)
	{
		return Object.Instantiate(ArrowPrefab<Arrow>(despawn), pos, Quaternion.identity);
	}

	const int AgentLayer = 11;

	// A bow facing +Z: string rest 5 cm behind the arrow rest, limb tips 0.6 m up and down, a small basket collider.
	static Shortbow MakeBow()
	{
		// Basket starts on Centroid, so an undrawn string rests at zero draw; the draw the tests
		// check is the Centroid-to-Basket distance.
		Shortbow bow = Make<Shortbow>("Shortbow", BowPos);
		bow.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.03f, 0.1f, 0.03f);
		bow.Centroid = Part("Centroid", bow.transform, new Vector3(0f, 0f, -0.05f));
		bow.ArrowRest = Part("Rest", bow.transform, Vector3.zero);
		bow.String_Top = Part("Top", bow.transform, new Vector3(0f, 0.6f, 0f));
		bow.String_Bottom = Part("Bottom", bow.transform, new Vector3(0f, -0.6f, 0f));
		bow.Basket = Part("Basket", bow.transform, new Vector3(0f, 0f, -0.05f));
		Transform basketCol = Part("BasketCol", bow.Basket, Vector3.zero);
		bow.Col_Basket = basketCol.gameObject.AddComponent<SphereCollider>();
		((SphereCollider)bow.Col_Basket).radius = 0.03f;
		bow.ColGO_Basket = basketCol.gameObject;
		// Point 1 of this line is checked against the drawn basket in the first test.
		bow.BowStringLine = bow.gameObject.AddComponent<LineRenderer>();
		return bow;
	}

	// Bow in the left hand, the object in the right; the object's tail (nock) is brought to the basket.
	static void Nock(Shortbow bow, FVRPhysicalObject obj, float tail = 0.35f)
	{
		// Skips the second grab when the right hand already holds obj, as with an arrow kept from
		// HoldWithPalmed.
		Player.Grab(Player.Left, bow);
		if (obj.m_hand != Player.Right) Player.Grab(Player.Right, obj);
		// Because the held object follows the hand, putting the hand tail metres ahead of the
		// basket along +Z puts the nock on it; tail 0 puts a grenade's centre there.
		Player.Right.transform.position = bow.Basket.position + new Vector3(0f, 0f, tail);
		Host.Step(2);
	}

	static void Draw(Shortbow bow, float meters)
	{
		// Moves the hand straight back from Centroid; the bow holds any pull beyond 0.65 m at 0.65
		// m, as the 0.9 m case asserts.
		Player.Right.transform.position = bow.Centroid.position - new Vector3(0f, 0f, meters);
		Host.Step(3);
	}

	/// <summary>
	/// The default of 0.65 m is full draw, which gives the top speed of 55 m/s.
	/// </summary>
	static void Shoot(Shortbow bow, Arrow arrow, float draw = 0.65f)
	{
		Nock(bow, arrow);
		Draw(bow, draw);
		Player.Release(Player.Right);
		Host.Step();
	}

	static BoxCollider Wall(float z, bool withBody = false)
	{
		// A 2 m square slab 0.2 m thick across the bow's line, with its front face at z - 0.1.
		BoxCollider wall = Make<BoxCollider>("Wall", new Vector3(BowPos.x, 1.3f, z));
		wall.size = new Vector3(2f, 2f, 0.2f);
		// With a body but no gravity, the slab floats and can be pushed; the join test needs this
		// loose target.
		if (withBody) wall.gameObject.AddComponent<Rigidbody>().useGravity = false;
		return wall;
	}

	// An agent of one link (its torso, a kinematic body) standing at pos.
	static Sosig MakeSosig(string name, Vector3 pos)
	{
		// Sosig sits on the root and its single link is a child, so Links[0] is the torso.
		var root = new GameObject(name);
		root.transform.position = pos;
		SosigLink link = Make<SosigLink>("Torso", pos, root.transform);
		link.gameObject.layer = AgentLayer;
		// Kinematic, so the torso hangs at pos; the pinning test sees it fall once the arrow is
		// pulled.
		link.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		var body = link.gameObject.AddComponent<CapsuleCollider>();
		body.radius = 0.15f;
		body.height = 1f;
		return root.AddComponent<Sosig>();
	}

	/// <summary>
	/// Records each Damage call in order, so a test can count the hits and read their fields.
	/// </summary>
	class Crate : MonoBehaviour, IFVRDamageable
	{
		public readonly List<Damage> Hits = new List<Damage>();
		public void Damage(Damage d) { Hits.Add(d); }
	}

	[Fact]
	public void Shortbow_NockDrawAndLoose_LaunchesArrowByDraw()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f));
		Nock(bow, arrow);
		// A nocked arrow is kinematic, and the basket trigger is off while the arrow sits on the
		// string.
		Assert.True(arrow.RootRigidbody.isKinematic);
		Assert.False(bow.ColGO_Basket.activeSelf);

		Draw(bow, 0.5f);
		Vector3 basket = bow.Centroid.position - new Vector3(0f, 0f, 0.5f);
		// The basket, the string's point 1 and the arrow's nock must all sit 0.5 m behind Centroid
		// after the draw.
		Assert.True(Vector3.Distance(basket, bow.Basket.position) < 1e-3f);
		Assert.True(Vector3.Distance(basket, bow.BowStringLine.GetPosition(1)) < 1e-3f);
		Assert.True(Vector3.Distance(basket, arrow.transform.TransformPoint(arrow.GetNockLocalOffset())) < 1e-3f);
		Assert.True(Vector3.Angle(Vector3.forward, arrow.transform.forward) < 0.1f);

		Player.Release(Player.Right);
		Host.Step();
		Assert.True(arrow.IsFlying);
		Assert.False(arrow.RootRigidbody.isKinematic);
		// Speed grows with the square of the draw fraction: 55 × (0.5 / 0.65)² ≈ 32.54 m/s. The
		// range allows up to 0.5 m/s under this, but nothing over.
		float expected = 55f * Mathf.Pow(0.5f / 0.65f, 2f);
		Assert.InRange(arrow.RootRigidbody.velocity.z, expected - 0.5f, expected);
		// After the loose, the basket collider is back on and the basket has returned to Centroid.
		Assert.True(bow.ColGO_Basket.activeSelf);
		Assert.True(Vector3.Distance(bow.Centroid.position, bow.Basket.position) < 1e-3f);
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(0.9f, 0.65f)]
	public void Shortbow_SpeedGrowsWithTheSquareOfTheDraw_UpToFullDraw(float pull, float draw)
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f));
		Nock(bow, arrow);
		Draw(bow, pull);
		// The 0.9 m pull is held at 0.65 m, so the expected speed is the full 55 m/s, with 2%
		// slack below it.
		Assert.True(Mathf.Abs(Vector3.Distance(bow.Centroid.position, bow.Basket.position) - draw) < 1e-3f);
		Player.Release(Player.Right);
		Host.Step();
		float expected = 55f * Mathf.Pow(draw / 0.65f, 2f);
		Assert.InRange(arrow.RootRigidbody.velocity.magnitude, expected * 0.98f, expected);
	}

	[Fact]
	public void Shortbow_ReleaseUnder3cm_DropsArrowWithoutLaunch()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f));
		Nock(bow, arrow);
		// A draw of 0.02 m is under the 3 cm minimum named by the test.
		Draw(bow, 0.02f);
		Player.Release(Player.Right);
		Host.Step();
		Assert.False(arrow.IsFlying);
		Assert.False(arrow.RootRigidbody.isKinematic);
		Assert.True(bow.ColGO_Basket.activeSelf);
		// No Generic sound line with a volume is logged, which is the mark of a launch.
		Assert.DoesNotContain(Host.Lines, l => l.StartsWith("Sound: Generic") && l.Contains("volume"));
		// Half a second later the same arrow can be nocked again, so the bow has not kept hold of
		// it.
		Host.RunSeconds(0.5f);
		Nock(bow, arrow);
		Assert.True(arrow.RootRigidbody.isKinematic);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Shortbow_SlingsAHeldGrenade_ArmingItFirst(bool capped)
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		var pos = new Vector3(0.3f, 1.2f, 0.3f);
		// The grenade is held by its centre (tail 0), and a 0.4 m draw gives 55 × (0.4 / 0.65)² ≈
		// 20.83 m/s.
		FVRPhysicalObject grenade = capped ? (FVRPhysicalObject)Make<FVRCappedGrenade>("Grenade", pos) : Make<PinnedGrenade>("Grenade", pos);
		grenade.gameObject.AddComponent<SphereCollider>().radius = 0.03f;
		Nock(bow, grenade, 0f);
		Draw(bow, 0.4f);
		Player.Release(Player.Right);
		Host.Step();
		float expected = 55f * Mathf.Pow(0.4f / 0.65f, 2f);
		Assert.InRange(grenade.RootRigidbody.velocity.z, expected - 0.1f, expected + 0.1f);
		Assert.Contains("Grenade: Grenade set to go off on impact", Host.Lines);
		// Both kinds are set to go off on impact; only the pinned grenade also logs its lever
		// released.
		Assert.Equal(!capped, Host.Lines.Contains("Grenade: Grenade lever released, fuse burning"));
	}

	[Fact]
	public void Arrow_FliesAndLodgesInAWall_ThenDespawnsWhenLeftFree()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f), 2f);
		// With a 2 s despawn time and the wall at 8 m, the arrow lodges within 0.4 s of the shot.
		Wall(8f);
		Shoot(bow, arrow);
		Host.RunSeconds(0.4f);
		Assert.False(arrow.IsFlying);
		Assert.True(arrow.IsLodged);
		Assert.True(arrow.RootRigidbody.isKinematic);
		Assert.InRange(arrow.transform.position.z, 8.14f, 8.16f);
		Assert.InRange(arrow.transform.position.y, 1.1f, 1.29f);
		// A lodged arrow moves to the NoCol layer, and its pooled impact sound is logged once,
		// 0.01 s late.
		Assert.Equal(LayerMask.NameToLayer("NoCol"), arrow.gameObject.layer);
		Assert.Single(Host.Lines.FindAll(l => l.StartsWith("Sound: Pooled11 at") && l.EndsWith("after 0.01 s")));
		Vector3 stuck = arrow.transform.position;
		// At 1.4 s after the shot the arrow is still there and unmoved; at 2.4 s it is destroyed,
		// which Unity's overloaded == reports as null.
		Host.RunSeconds(1f);
		Assert.Equal(stuck, arrow.transform.position);
		Host.RunSeconds(1f);
		Assert.True(arrow == null);
	}

	[Fact]
	public void Arrow_PulledFromAWallAndShotAgain_GetsAFreshDespawnTime()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f), 2f);
		Wall(8f);
		Shoot(bow, arrow);
		// After 1.8 s lodged, just short of the 2 s despawn, the arrow is grabbed and shot again;
		// it still exists 1 s later, so the count starts over rather than carrying on.
		Host.RunSeconds(1.8f);
		Player.Grab(Player.Right, arrow);
		Shoot(bow, arrow);
		Host.RunSeconds(1f);
		Assert.True(arrow != null && arrow.IsLodged);
	}

	[Fact]
	public void Arrow_StrikesATargetWithinItsFirstTicksOfFlight()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f));
		// The wall's front face is at 0.8 m, only centimetres ahead of the nocked arrow, so the
		// hit falls in the first ticks of flight; exactly one Damage call is expected.
		Crate crate = Wall(0.9f).gameObject.AddComponent<Crate>();
		Shoot(bow, arrow);
		Host.RunSeconds(0.2f);
		Assert.True(arrow.IsLodged);
		Assert.Single(crate.Hits);
	}

	[Theory]
	[InlineData(0.5f, 36.4f)]
	public void Arrow_FliesUnderGravityAndDrag(float drag, float speedAfterOneSecond)
	{
		Host.Reset();
		// There is no player or bow here: the arrow is launched directly at 50 m/s from 10 m up.
		Arrow arrow = NewArrow(new Vector3(0f, 10f, 0f));
		arrow.DragMultiplier = drag;
		Host.Step();
		// Launch takes the velocity, an IFF source (0 here) and a third argument left null.
		arrow.Launch(new Vector3(0f, 0f, 50f), 0, null);
		Host.RunSeconds(1f);
		Assert.True(arrow.IsFlying);
		Assert.InRange(arrow.RootRigidbody.velocity.z, speedAfterOneSecond - 0.3f, speedAfterOneSecond + 0.3f);
		// After 1 s the test expects a near free fall, with the vertical speed near -9.8 m/s and
		// the height near 10 - 4.9 m, while RootRigidbody.useGravity stays false; drag loosens the
		// upper bound to -8.
		Assert.InRange(arrow.RootRigidbody.velocity.y, -9.82f, drag > 0f ? -8f : -9.8f);
		Assert.InRange(arrow.transform.position.y, 4.9f, 5.6f);
		// The arrow keeps its nose within 0.5° of its velocity as it drops.
		Assert.True(Vector3.Angle(arrow.RootRigidbody.velocity, arrow.transform.forward) < 0.5f);
		Assert.False(arrow.RootRigidbody.useGravity);
	}

	[Fact]
	public void Arrow_LodgedIsFreedByGrabbing_AndItsDespawnClockPausesWhileHeld()
	{
		Host.Reset();
		Player.Create();
		Arrow arrow = NewArrow(new Vector3(BowPos.x, 1.3f, 0f), 1f);
		Wall(5f);
		Host.Step();
		arrow.Launch(new Vector3(0f, 0f, 40f), 0, null);
		Host.RunSeconds(0.5f);
		Assert.True(arrow.IsLodged);
		// Grabbing a lodged arrow frees it: it goes back to layer 0, is no longer kinematic, and a
		// Generic sound plays.
		Assert.True(Player.Grab(Player.Right, arrow));
		Assert.False(arrow.IsLodged);
		Assert.False(arrow.RootRigidbody.isKinematic);
		Assert.Equal(0, arrow.gameObject.layer);
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: Generic"));
		// The arrow is held for 2 s, twice its 1 s despawn time, and is not removed.
		Host.RunSeconds(2f);
		Assert.True(arrow != null);
		Player.Right.transform.position = new Vector3(1f, 3f, 1f);
		Host.Step(5);
		Player.Release(Player.Right);
		// About 0.5 s ran between launch and grab. After the release the arrow still exists at 0.5
		// s but is gone by 0.8 s, which is under the 1 s despawn, so the time before the grab
		// still counts.
		Host.RunSeconds(0.5f);
		Assert.True(arrow != null);
		Assert.True(arrow.transform.position.y < 2f);
		Host.RunSeconds(0.3f);
		Assert.True(arrow == null);
	}

	[Fact]
	public void Arrow_HitOnALooseBody_JoinsItAndDamagesIt()
	{
		Host.Reset();
		Arrow arrow = NewArrow(new Vector3(BowPos.x, 1.3f, 0f));
		BoxCollider box = Wall(5f, true);
		Crate crate = box.gameObject.AddComponent<Crate>();
		Host.Step();
		// IFF 7 is passed through to the damage's Source_IFF.
		arrow.Launch(new Vector3(0f, 0f, 40f), 7, null);
		Host.RunSeconds(0.3f);
		Assert.True(arrow.IsLodged);
		Damage hit = Assert.Single(crate.Hits);
		Assert.Equal(Damage.DamageClass.Projectile, hit.Class);
		Assert.Equal(7, hit.Source_IFF);
		Assert.Equal(2500f, hit.Dam_Piercing);
		Vector3 offset = arrow.transform.position - box.transform.position;
		// Pushing the box at 1 m/s along x for 1 s must carry the arrow at a fixed offset, which
		// shows the arrow is joined to the loose body.
		box.attachedRigidbody.velocity = new Vector3(1f, 0f, 0f);
		Host.RunSeconds(1f);
		Assert.True(box.transform.position.x > BowPos.x + 0.9f);
		Assert.True(Vector3.Distance(offset, arrow.transform.position - box.transform.position) < 1e-3f);
	}

	[Fact]
	public void Arrow_HitOnAnAgent_DamagesAndKillsIt_AndRidesOnTheLink()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f));
		// The agent stands 6 m down range on the bow's line.
		Sosig sosig = MakeSosig("Zosig", new Vector3(BowPos.x, 1.2f, 6f));
		Shoot(bow, arrow);
		Host.RunSeconds(0.3f);
		Assert.Contains("Sosig Zosig link Torso takes Projectile damage (kinetic 1500, piercing 2500)", Host.Lines);
		Assert.Contains("Sosig Zosig dies", Host.Lines);
		Assert.Equal(Sosig.SosigBodyState.Dead, sosig.BodyState);
		Assert.True(arrow.IsLodged);
		// The arrow is parented to the hit link; moving the link 2 m along x moves the arrow
		// through the parent, with its localPosition unchanged.
		Assert.Same(sosig.Links[0].transform, arrow.transform.parent);
		Vector3 local = arrow.transform.localPosition;
		sosig.Links[0].transform.position += new Vector3(2f, 0f, 0f);
		Host.Step();
		Assert.Equal(local, arrow.transform.localPosition);
		Assert.InRange(arrow.transform.position.x, BowPos.x + 1.9f, BowPos.x + 2.1f);
	}

	// A loose arrow lying still (on a table) at pos.
	static Arrow LooseArrow(Vector3 pos)
	{
		Arrow arrow = NewArrow(pos);
		// Kinematic, so it stays where it was placed while the hand reaches for it.
		arrow.RootRigidbody.isKinematic = true;
		return arrow;
	}

	// A touchpad press at (0, y), down to palm or up to drop, then time for the palming cooldown to pass.
	static void PressPad(FVRViveHand hand, float y)
	{
		// y = -1 is a press down (palm) and y = +1 is a press up (drop); TouchpadDown is raised
		// for one step, then the axes are cleared.
		hand.Input.TouchpadAxes = new Vector2(0f, y);
		hand.Input.TouchpadDown = true;
		Host.Step();
		hand.Input.TouchpadAxes = Vector2.zero;
		// The ten steps wait out the palming cooldown before the next press.
		Host.Step(10);
	}

	[Fact]
	public void Arrow_PalmsFromNearbyOtherHandAndSlot_DropsOneUp_AndLetsAllGo()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		FVRViveHand right = Player.Right, left = Player.Left;
		Arrow arrow = NewArrow(right.transform.position);
		// Allows three palmed arrows; the fourth press below checks this cap.
		arrow.MaxPalmedAmount = 3;
		Player.Grab(right, arrow);
		// Eleven steps wait out the grab cooldown; five are too few, as
		// Arrow_PalmingWaitsOutTheGrabCooldown shows.
		Host.Step(11);

		Arrow near = LooseArrow(right.transform.position + new Vector3(0.2f, 0f, 0f));
		// A loose arrow 0.2 m away is taken and destroyed, leaving a palmed count of 1.
		PressPad(right, -1f);
		Assert.Equal(1, arrow.PalmedCount);
		Assert.True(near == null);

		Arrow other = NewArrow(right.transform.position + new Vector3(-0.2f, 0f, 0f));
		Player.Grab(left, other);
		// An arrow held in the other hand is taken too, and that hand is emptied.
		PressPad(right, -1f);
		Assert.Equal(2, arrow.PalmedCount);
		Assert.True(other == null);
		Assert.Null(left.CurrentInteractable);

		// Slot index 3 serves as the hip; the hand is put 5 cm from it before the press.
		FVRQuickBeltSlot hip = player.QBSlots_Internal[3];
		Arrow slotted = NewArrow(Vector3.zero);
		slotted.SetQuickBeltSlot(hip);
		right.transform.position = hip.transform.position + new Vector3(0.05f, 0f, 0f);
		Host.Step();
		PressPad(right, -1f);
		Assert.Equal(3, arrow.PalmedCount);
		Assert.True(slotted == null);
		Assert.Null(hip.CurObject);

		// At the cap of 3, a fourth nearby arrow is left alone.
		Arrow extra = LooseArrow(right.transform.position + new Vector3(0.1f, 0f, 0f));
		PressPad(right, -1f);
		Assert.Equal(3, arrow.PalmedCount);
		Assert.True(extra != null);
		// The palmed copies line up along the held arrow's right axis, 1.5 cm apart: at 0.015,
		// 0.03 and 0.045 m.
		for (int i = 0; i < 3; i++)
			Assert.True(Vector3.Distance(arrow.transform.position + arrow.transform.right * 0.015f * (i + 1), arrow.PalmedProxyGOs[i].transform.position) < 1e-4f);

		var before = new List<Arrow>(Object.FindObjectsOfType<Arrow>());
		// A press up drops one palmed arrow as a new free Arrow below the hand.
		PressPad(right, 1f);
		Assert.Equal(2, arrow.PalmedCount);
		Arrow dropped = Assert.Single(new List<Arrow>(Object.FindObjectsOfType<Arrow>()).FindAll(a => !before.Contains(a)));
		Assert.False(dropped.IsHeld);
		Assert.True(dropped.transform.position.y < right.transform.position.y - 0.1f);
		// Releasing the hand lets the last two palmed arrows go as well: one dropped by the press
		// plus two on release gives before.Count + 3, none of them held or holding palmed arrows.
		Player.Release(right);
		Host.Step();
		Assert.Equal(0, arrow.PalmedCount);
		Assert.Equal(before.Count + 3, Object.FindObjectsOfType<Arrow>().Length);
		foreach (Arrow a in Object.FindObjectsOfType<Arrow>())
		{
			Assert.False(a.IsHeld);
			Assert.Equal(0, a.PalmedCount);
		}
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void Arrow_PalmAndDropByStreamlinedButtons()
	{
		Host.Reset();
		Player.Create();
		FVRViveHand right = Player.Right;
		// In streamlined mode, AX palms and BY drops in place of the touchpad.
		right.IsInStreamlinedMode = true;
		Arrow arrow = NewArrow(right.transform.position);
		Player.Grab(right, arrow);
		LooseArrow(right.transform.position + new Vector3(0.1f, 0f, 0f));
		Host.Step(11);
		right.Input.AXButtonDown = true;
		Host.Step();
		Assert.Equal(1, arrow.PalmedCount);
		right.Input.BYButtonDown = true;
		Host.Step();
		Assert.Equal(0, arrow.PalmedCount);
		// Only the held arrow and the dropped one remain; the loose one was taken into the palm.
		Assert.Equal(2, Object.FindObjectsOfType<Arrow>().Length);
	}

	[Fact]
	public void Arrow_PalmingWaitsOutTheGrabCooldown()
	{
		Host.Reset();
		Player.Create();
		FVRViveHand right = Player.Right;
		Arrow arrow = NewArrow(right.transform.position);
		Player.Grab(right, arrow);
		LooseArrow(right.transform.position + new Vector3(0.1f, 0f, 0f));
		// Five steps after the grab are too few, so the first press palms nothing; the next press,
		// eleven steps later (1 + 10 in PressPad), palms one.
		Host.Step(5);
		PressPad(right, -1f);
		Assert.Equal(0, arrow.PalmedCount);
		PressPad(right, -1f);
		Assert.Equal(1, arrow.PalmedCount);
	}

	[Fact]
	public void Arrow_PalmsEachArrowOfAStackKeptInASlot()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		FVRQuickBeltSlot hip = player.QBSlots_Internal[3];
		// An arrow holding two palmed arrows is put in the hip slot as a stack.
		HoldWithPalmed(2);
		Player.PutInSlot(Player.Right, hip);
		Arrow arrow = HoldWithPalmed(0);
		Player.Right.transform.position = hip.transform.position + new Vector3(0.05f, 0f, 0f);
		Host.Step();
		// Three presses take the slotted arrow and its two palmed ones, one per press, and empty
		// the slot.
		for (int i = 0; i < 3; i++)
			PressPad(Player.Right, -1f);
		Assert.Equal(3, arrow.PalmedCount);
		Assert.Null(hip.CurObject);
	}

	static Arrow HoldWithPalmed(int palmed)
	{
		FVRViveHand right = Player.Right;
		Arrow arrow = NewArrow(right.transform.position);
		Player.Grab(right, arrow);
		Host.Step(11);
		// Each pass puts a fresh loose arrow 0.1 m to the right and palms it, so the count rises
		// by one.
		for (int i = 0; i < palmed; i++)
		{
			LooseArrow(right.transform.position + new Vector3(0.1f, 0f, 0f));
			PressPad(right, -1f);
		}
		Assert.Equal(palmed, arrow.PalmedCount);
		return arrow;
	}

	[Fact]
	public void Shortbow_MultishotFansThePalmedArrowsOutTogether()
	{
		Host.Reset();
		Player.Create();
		Arrow arrow = HoldWithPalmed(2);
		Shortbow bow = MakeBow();
		Wall(8f);
		Shoot(bow, arrow);
		// The held arrow and its two palmed ones all fly at once.
		Arrow[] flying = System.Array.FindAll(Object.FindObjectsOfType<Arrow>(), a => a.IsFlying);
		Assert.Equal(3, flying.Length);
		// The held arrow flies straight along +Z; the other two turn about 3.5° to either side.
		Assert.InRange(arrow.RootRigidbody.velocity.x, -0.05f, 0.05f);
		var angles = new List<float>();
		foreach (Arrow a in flying)
		{
			Vector3 v = a.RootRigidbody.velocity;
			Assert.InRange(v.magnitude, 54f, 55f);
			angles.Add(Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg);
			Assert.Equal(0, a.PalmedCount);
		}
		angles.Sort();
		Assert.InRange(angles[0], -3.6f, -3.4f);
		Assert.InRange(angles[1], -0.1f, 0.1f);
		Assert.InRange(angles[2], 3.4f, 3.6f);
		Assert.Null(Player.Right.CurrentInteractable);
		Host.RunSeconds(0.5f);
		Arrow other = System.Array.Find(flying, a => a != arrow);
		// A fanned-out copy is a full arrow that can be nocked again.
		Nock(bow, other);
		Assert.True(other.RootRigidbody.isKinematic);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Shortbow_SingleShot_HandsTheNextPalmedArrowToAGrippingHand(bool gripping)
	{
		Host.Reset();
		Player.Create();
		Arrow arrow = HoldWithPalmed(2);
		Shortbow bow = MakeBow();
		// With multishot off, only the held arrow flies.
		bow.MultishotPalmedArrows = false;
		Nock(bow, arrow);
		Draw(bow, 0.65f);
		// IsGrabbing is read at the loose. A gripping hand is handed the next palmed arrow;
		// otherwise the hand ends empty and the test stops there.
		Player.Right.Input.IsGrabbing = gripping;
		Player.Release(Player.Right);
		Host.Step();
		Assert.True(arrow.IsFlying);
		Arrow next = Player.Right.CurrentInteractable as Arrow;
		if (!gripping)
		{
			Assert.Null(next);
			return;
		}
		Assert.NotNull(next);
		Assert.Equal(0, arrow.PalmedCount);
		Assert.NotSame(arrow, next);
		Assert.Same(Player.Right, next.m_hand);
		Assert.False(next.IsFlying);
		// The two palmed arrows become the new held arrow plus one still palmed on it.
		Assert.Equal(1, next.PalmedCount);
	}

	static PinningArrow NewPinningArrow()
	{
		PinningArrow prefab = ArrowPrefab<PinningArrow>();
		// LM_Env is layer 0 and LM_Agent is layer 11 (2048), matching the walls and agent links
		// built here.
		prefab.LM_Env = 1;
		prefab.LM_Agent = 1 << AgentLayer;
		return Object.Instantiate(prefab, new Vector3(0.3f, 1.2f, 0.3f), Quaternion.identity);
	}

	[Fact]
	public void PinningArrow_PinsAnAgentToTheWallBehind_UntilTheArrowIsPulled()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		PinningArrow arrow = NewPinningArrow();
		Sosig sosig = MakeSosig("Zosig", new Vector3(BowPos.x, 1.3f, 5f));
		Transform torso = sosig.Links[0].transform;
		// The wall's front face is at 5.7 m, 0.7 m behind the agent's centre at 5 m.
		Wall(5.8f);
		Shoot(bow, arrow);
		Host.RunSeconds(0.3f);
		// The pinning hit adds stunning 3 to the plain arrow's damage.
		Assert.Contains("Sosig Zosig link Torso takes Projectile damage (kinetic 1500, piercing 2500, stunning 3)", Host.Lines);
		Assert.Contains("Sosig Zosig dies", Host.Lines);
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: Impact at") && l.EndsWith("after 0.01 s"));
		// The torso is carried back to 5.56–5.58 m, about its 0.15 m radius in front of the wall,
		// and a FixedJoint holds it there.
		Assert.InRange(torso.position.z, 5.56f, 5.58f);
		Assert.NotNull(torso.GetComponent<FixedJoint>());
		Assert.True(arrow.IsLodged);
		Assert.InRange(arrow.transform.position.z, 5.74f, 5.76f);
		Vector3 pinned = torso.position;
		Host.RunSeconds(1f);
		Assert.Equal(pinned, torso.position);

		Player.Grab(Player.Right, arrow);
		Host.Step();
		Assert.False(arrow.IsLodged);
		Assert.Null(torso.GetComponent<FixedJoint>());
		Host.RunSeconds(0.5f);
		// Pulling the arrow removes the joint, and the torso drops more than 0.5 m in 0.5 s, so
		// nothing holds it any more.
		Assert.True(torso.position.y < pinned.y - 0.5f);
	}

	[Fact]
	public void PinningArrow_SkewersTwoAgentsTogether_AndPullingItFreesThem()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		PinningArrow arrow = NewPinningArrow();
		Sosig front = MakeSosig("Front", new Vector3(BowPos.x, 1.3f, 5f));
		// A second agent stands 0.6 m behind the first, and there is no wall.
		Sosig back = MakeSosig("Back", new Vector3(BowPos.x, 1.3f, 5.6f));
		Shoot(bow, arrow);
		Host.RunSeconds(0.2f);
		Assert.Contains("Sosig Front dies", Host.Lines);
		Assert.Contains("Sosig Back dies", Host.Lines);
		Assert.Contains("Sosig Back link Torso takes Projectile damage (kinetic 1500, piercing 2500, stunning 3)", Host.Lines);
		FixedJoint skewer = front.Links[0].GetComponent<FixedJoint>();
		Assert.NotNull(skewer);
		// The front torso is joined to the back torso's body (R) and moved to 5.31–5.33 m, with
		// the arrow parented to it.
		Assert.Same(back.Links[0].R, skewer.connectedBody);
		Assert.InRange(front.Links[0].transform.position.z, 5.31f, 5.33f);
		Assert.Same(front.Links[0].transform, arrow.transform.parent);
		Assert.True(arrow.IsLodged);

		// Pushing the back agent at 2 m/s must leave the gap at 0.27–0.29 m, which shows the joint
		// holds the two together.
		back.Links[0].R.velocity = new Vector3(0f, 0f, 2f);
		Host.RunSeconds(0.5f);
		float gap = back.Links[0].transform.position.z - front.Links[0].transform.position.z;
		Assert.InRange(gap, 0.27f, 0.29f);

		Player.Grab(Player.Right, arrow);
		Host.Step();
		Assert.Null(front.Links[0].GetComponent<FixedJoint>());
		Assert.Null(arrow.transform.parent);
		// With the joint gone, a 2 m/s relative push for 0.5 s would open the gap by about 1 m;
		// the assert asks for more than 0.5 m.
		back.Links[0].R.velocity = front.Links[0].R.velocity + new Vector3(0f, 0f, 2f);
		Host.RunSeconds(0.5f);
		Assert.True(back.Links[0].transform.position.z - front.Links[0].transform.position.z > gap + 0.5f);
	}

	/// <summary>
	/// A 0.35 m draw gives 55 × (0.35 / 0.65)² ≈ 15.95 m/s, too slow to pin; at full draw, a wall
	/// front 2.4 m behind the agent's centre is too far.
	/// </summary>
	[Theory]
	[InlineData(0.35f, 5.8f)]
	[InlineData(0.65f, 7.5f)]
	public void PinningArrow_TooSlowOrNoWallNear_ImpalesLikeAPlainArrow(float draw, float wallZ)
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		PinningArrow arrow = NewPinningArrow();
		Sosig sosig = MakeSosig("Zosig", new Vector3(BowPos.x, 1.3f, 5f));
		Wall(wallZ);
		Shoot(bow, arrow, draw);
		Host.RunSeconds(0.6f);
		Assert.Contains("Sosig Zosig link Torso takes Projectile damage (kinetic 1500, piercing 2500)", Host.Lines);
		// There is no joint and no Impact sound, and the arrow rides the link as a plain arrow
		// does.
		Assert.Null(sosig.Links[0].GetComponent<FixedJoint>());
		Assert.Same(sosig.Links[0].transform, arrow.transform.parent);
		Assert.DoesNotContain(Host.Lines, l => l.StartsWith("Sound: Impact"));
	}

	static Boomerang MakeBoomerang()
	{
		// A plain physical object at the right hand with Boomerang added on top; its box is 0.3 m
		// wide and 2 cm thick.
		FVRPhysicalObject body = Make<FVRPhysicalObject>("Boomerang", Player.Right.transform.position);
		body.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.02f, 0.05f);
		Boomerang boomerang = body.gameObject.AddComponent<Boomerang>();
		boomerang.CatchSound = new AudioEvent();
		return boomerang;
	}

	// Swings the hand holding obj at the given velocity for a few frames and lets go.
	static void Throw(FVRViveHand hand, Vector3 velocity)
	{
		// Five steps of hand motion at velocity give the hand a release speed before it lets go.
		for (int i = 0; i < 5; i++)
		{
			hand.transform.position += velocity * Host.DeltaTime;
			Host.Step();
		}
		Player.Release(hand);
	}

	// Throws the boomerang forward at speed with one hand; returns the farthest distance and sideways drift (+x is right)
	// seen until it is held again or the time is up.
	static bool FlyBoomerang(FVRViveHand hand, Boomerang boomerang, float speed, float seconds, out float farthest, out float drift)
	{
		FVRPhysicalObject body = boomerang.GetComponent<FVRPhysicalObject>();
		Player.Grab(hand, body);
		Host.Step();
		Throw(hand, new Vector3(0f, 0f, speed));
		Vector3 start = hand.transform.position;
		farthest = 0f;
		drift = 0f;
		// Steps until the time is spent or the boomerang is held again.
		for (int i = 0; i < seconds / Host.DeltaTime && !body.IsHeld; i++)
		{
			Host.Step();
			farthest = Mathf.Max(farthest, Vector3.Distance(start, body.transform.position));
			float side = body.transform.position.x - start.x;
			// drift keeps the largest sideways offset, with its sign.
			if (Mathf.Abs(side) > Mathf.Abs(drift)) drift = side;
		}
		return body.IsHeld;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Boomerang_ThrownFast_CurvesOutAndBackIntoTheThrowingHand(bool rightHand)
	{
		Host.Reset();
		Player.Create();
		FVRViveHand hand = rightHand ? Player.Right : Player.Left;
		Boomerang boomerang = MakeBoomerang();
		// The grip is held so that a catch can happen.
		hand.Input.GripPressed = true;
		float farthest, drift;
		Assert.True(FlyBoomerang(hand, boomerang, 8f, 10f, out farthest, out drift));
		Assert.Same(boomerang.GetComponent<FVRPhysicalObject>(), hand.CurrentInteractable);
		Assert.True(farthest > 5f);
		// At 8 m/s the boomerang goes out beyond 5 m and curves more than 3 m to the left when
		// thrown right-handed (to the right when left-handed), then lands back in the same hand
		// with a haptic buzz.
		Assert.True(rightHand ? drift < -3f : drift > 3f);
		Assert.Contains("Haptics: " + (rightHand ? "right" : "left") + " hand buzz", Host.Lines);
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: Generic at"));
		Assert.Empty(Host.Exceptions);
	}

	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void Boomerang_WithoutAGrip_IsCaughtOnlyWhenNoHoldIsRequired(bool requireHold, bool caught)
	{
		Host.Reset();
		Player.Create();
		Boomerang boomerang = MakeBoomerang();
		// Without a grip, only requireHoldToCatch set to false lets the hand catch it within 12 s.
		boomerang.requireHoldToCatch = requireHold;
		float farthest, drift;
		Assert.Equal(caught, FlyBoomerang(Player.Right, boomerang, 8f, 12f, out farthest, out drift));
	}

	[Fact]
	public void Boomerang_ThrownSlowly_IsNotArmedAndFalls()
	{
		Host.Reset();
		Player.Create();
		Boomerang boomerang = MakeBoomerang();
		Player.Right.Input.GripPressed = true;
		float farthest, drift;
		Assert.False(FlyBoomerang(Player.Right, boomerang, 1f, 1f, out farthest, out drift));
		// At 1 m/s, under the 1.80 m/s minimum, a warning is logged and the throw is not armed;
		// with no ground here, it falls below 0.
		Assert.Contains("Warning: [Boomerang] Throw release speed (1.00 m/s) was below minThrowSpeed (1.80 m/s). Flight not armed.", Host.Lines);
		Assert.True(boomerang.transform.position.y < 0f);
	}

	[Fact]
	public void Boomerang_HittingAnObstacle_DisarmsAndDrops()
	{
		Host.Reset();
		Player.Create();
		Boomerang boomerang = MakeBoomerang();
		// A 4 m wide board 4 m ahead blocks the flight; after hitting it, the boomerang falls past
		// -10 m within the 3 s, with no ground to stop it.
		Make<BoxCollider>("Tree", new Vector3(0.25f, 1.2f, 4f)).size = new Vector3(4f, 4f, 0.2f);
		Player.Right.Input.GripPressed = true;
		float farthest, drift;
		Assert.False(FlyBoomerang(Player.Right, boomerang, 8f, 3f, out farthest, out drift));
		Assert.True(boomerang.transform.position.y < -10f);
	}

	// A 0.4 m stake pointing along +Z, a melee weapon that can stab, in front of the right hand.
	static Stake MakeStake()
	{
		Stake stake = Make<Stake>("Stake", Player.Right.transform.position);
		var shaft = stake.gameObject.AddComponent<CapsuleCollider>();
		shaft.direction = 2;
		shaft.radius = 0.02f;
		shaft.height = 0.4f;
		// The stake's melee part must be a melee weapon that is allowed a new stab.
		stake.MP.IsMeleeWeapon = true;
		stake.MP.CanNewStab = true;
		return stake;
	}

	// Thrusts the hand holding the stake forward at speed until it stabs or has gone 1 m, then lets go.
	static void Thrust(Stake stake, float speed)
	{
		FVRViveHand hand = Player.Right;
		Player.Grab(hand, stake);
		Host.Step();
		// gone counts the distance pushed, so the loop ends after 1 m or once MP reports the stake
		// jointed to what it hit.
		for (float gone = 0f; gone < 1f && !stake.MP.IsJointedToObject; gone += speed * Host.DeltaTime)
		{
			hand.transform.position += new Vector3(0f, 0f, speed * Host.DeltaTime);
			Host.Step();
		}
		Player.Release(hand);
	}

	[Fact]
	public void Stake_StabbedIntoAnAgent_StunsAndLodges_KillsItTwoSecondsLater_ThenGoes()
	{
		Host.Reset();
		Player.Create();
		Stake stake = MakeStake();
		// The torso is 0.6 m ahead of the hand, within reach of a 3 m/s thrust.
		Sosig sosig = MakeSosig("Zosig", Player.Right.transform.position + new Vector3(0f, 0f, 0.6f));
		SosigLink torso = sosig.Links[0];
		Thrust(stake, 3f);
		Assert.Contains("Melee: Stake stabs into Torso", Host.Lines);
		Assert.Contains("Sosig Zosig stunned for 2 s", Host.Lines);
		Assert.Contains("Sosig Zosig confused for 2 s", Host.Lines);
		Assert.Contains("Sosig Zosig shudders (1.5)", Host.Lines);
		Assert.Same(torso.transform, stake.transform.parent);
		Assert.True(stake.RootRigidbody.isKinematic);
		// The stake is parented to the torso and kinematic, and the torso's FixedJoint connects to
		// the stake's body; the stake's centre sits 0.1–0.16 m in front of the torso's.
		Assert.Same(stake.RootRigidbody, torso.GetComponent<FixedJoint>().connectedBody);
		Assert.InRange(torso.transform.position.z - stake.transform.position.z, 0.1f, 0.16f);

		// At 1.9 s the agent is still in control; by 2.1 s it has died, killed by the stake; 0.5 s
		// later the stake is destroyed and the joint is gone.
		Host.RunSeconds(1.9f);
		Assert.Equal(Sosig.SosigBodyState.InControl, sosig.BodyState);
		Host.RunSeconds(0.2f);
		Assert.Contains("Sosig Zosig dies (Melee, JointSever) by IFF 0", Host.Lines);
		Assert.True(stake != null);
		Host.RunSeconds(0.5f);
		Assert.True(stake == null);
		Assert.Null(torso.GetComponent<FixedJoint>());
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// The Guard case differs from the killing stab of the test above only in the agent's name, so
	/// the name alone turns the effect off; the other cases remove the stab or slow the thrust to
	/// 0.5 m/s.
	/// </summary>
	[Theory]
	[InlineData("Guard", true, 3f)]
	[InlineData("Zosig", false, 3f)]
	[InlineData("Zosig", true, 0.5f)]
	public void Stake_DoesNothingToOtherAgents_WithoutAStab_OrTooSlow(string name, bool canStab, float speed)
	{
		Host.Reset();
		Player.Create();
		Stake stake = MakeStake();
		stake.MP.CanNewStab = canStab;
		Sosig sosig = MakeSosig(name, Player.Right.transform.position + new Vector3(0f, 0f, 0.6f));
		Thrust(stake, speed);
		Host.RunSeconds(3f);
		// No Sosig line at all is logged, and the stake ends unparented.
		Assert.DoesNotContain(Host.Lines, l => l.StartsWith("Sosig "));
		Assert.Equal(Sosig.SosigBodyState.InControl, sosig.BodyState);
		Assert.True(stake != null);
		Assert.Null(stake.transform.parent);
	}

	[Fact]
	public void Stake_KeptAfterTheKill_StaysLodged()
	{
		Host.Reset();
		Player.Create();
		Stake stake = MakeStake();
		// With DestroyWeaponAfter off, the stake stays lodged in the dead agent.
		stake.DestroyWeaponAfter = false;
		Sosig sosig = MakeSosig("Zosig", Player.Right.transform.position + new Vector3(0f, 0f, 0.6f));
		Thrust(stake, 3f);
		Host.RunSeconds(3f);
		Assert.Equal(Sosig.SosigBodyState.Dead, sosig.BodyState);
		Assert.True(stake != null);
		Assert.Same(sosig.Links[0].transform, stake.transform.parent);
	}

	// A giant slingshot whose fork runs along its forward axis from the base (its pivot, with the ground-knock collider),
	// gripped 0.4 m up the fork; the centroid between the prongs 0.8 m up; a rotator among its controls.
	static GiantSlingshot MakeSlingshot(out GiantSlingshotRotator rotator, bool midpointStrings = false)
	{
		// Built inactive so its components wake only after every field below is set, at
		// go.SetActive(true).
		var go = new GameObject("GiantSlingshot");
		go.SetActive(false);
		go.transform.position = new Vector3(0.25f, 0.8f, 0.8f);
		GiantSlingshot sling = go.AddComponent<GiantSlingshot>();
		sling.Col = go.AddComponent<SphereCollider>();
		((SphereCollider)sling.Col).radius = 0.05f;
		sling.LM_CTest = 1;
		sling.PoseOverride = Part("Grip", go.transform, new Vector3(0f, 0f, 0.4f));
		sling.PoseOverride.localRotation = Quaternion.Euler(90f, 0f, 0f);
		// Centroid and Basket start together 0.8 m up the fork, the rest position the tests check
		// for.
		sling.Centroid = Part("Centroid", go.transform, new Vector3(0f, 0f, 0.8f));
		sling.Basket = Part("Basket", go.transform, new Vector3(0f, 0f, 0.8f));
		sling.String_LeftTarget = Part("LeftProng", go.transform, new Vector3(-0.3f, 0f, 0.8f));
		sling.String_RightTarget = Part("RightProng", go.transform, new Vector3(0.3f, 0f, 0.8f));
		sling.String_Left = Part("LeftString", go.transform, new Vector3(-0.3f, 0f, 0.8f));
		sling.String_Right = Part("RightString", go.transform, new Vector3(0.3f, 0f, 0.8f));
		Transform basketCol = Part("BasketCol", go.transform, new Vector3(0f, 0f, 0.8f));
		sling.Col_Basket = basketCol.gameObject.AddComponent<SphereCollider>();
		((SphereCollider)sling.Col_Basket).radius = 0.05f;
		Transform knob = Part("Rotator", go.transform, new Vector3(0.2f, 0f, 0.3f));
		knob.gameObject.AddComponent<SphereCollider>().radius = 0.03f;
		rotator = knob.gameObject.AddComponent<GiantSlingshotRotator>();
		rotator.Slingshot = sling;
		// The rotator starts hidden; the planted test expects it to show only while the slingshot
		// is mounted.
		knob.gameObject.SetActive(false);
		sling.Controls = new List<GameObject> { knob.gameObject };
		sling.ColGO_Basket = basketCol.gameObject;
		sling.UseMidpointForStrings = midpointStrings;
		go.SetActive(true);
		// The ground's top face is at y = 0, where the base knocks.
		Make<BoxCollider>("Ground", new Vector3(0f, -0.1f, 0f)).size = new Vector3(20f, 0.2f, 20f);
		return sling;
	}

	// Holds the slingshot by its grip, leaning back towards the player, and knocks its base down on the ground.
	static void Plant(GiantSlingshot sling, float speed = 2f)
	{
		FVRViveHand hand = Player.Right;
		// The hand is tilted -30° about X while it lowers, and set back to identity after the
		// release.
		hand.transform.rotation = Quaternion.Euler(-30f, 0f, 0f);
		Player.Grab(hand, sling);
		Host.Step();
		// Lowers the hand at speed until the slingshot mounts, its base dips under -0.05, or 100
		// steps pass.
		for (int i = 0; i < 100 && !sling.IsMounted && sling.transform.position.y > -0.05f; i++)
		{
			hand.transform.position += new Vector3(0f, -speed * Host.DeltaTime, 0f);
			Host.Step();
		}
		Player.Release(hand);
		hand.transform.rotation = Quaternion.identity;
		Host.Step();
	}

	static FVRPhysicalObject Rock(Vector3 pos)
	{
		FVRPhysicalObject rock = Make<FVRPhysicalObject>("Rock", pos);
		rock.gameObject.AddComponent<SphereCollider>().radius = 0.04f;
		return rock;
	}

	// Brings a held rock to the basket, pulls it back along -direction and lets go.
	static FVRPhysicalObject Sling(GiantSlingshot sling, Vector3 back)
	{
		FVRViveHand hand = Player.Left;
		FVRPhysicalObject rock = Rock(hand.transform.position);
		Player.Grab(hand, rock);
		// Two steps at the basket load the rock; then comes the pull back and three steps before
		// letting go.
		hand.transform.position = sling.Basket.position;
		Host.Step(2);
		hand.transform.position += back;
		Host.Step(3);
		Player.Release(hand);
		Host.Step();
		return rock;
	}

	[Fact]
	public void GiantSlingshot_PlantedByAKnock_LoadsPullsAndLaunches_TurnsByItsRotator_AndTriggerUnplantsIt()
	{
		Host.Reset();
		Player.Create();
		GiantSlingshotRotator rotator;
		GiantSlingshot sling = MakeSlingshot(out rotator);
		Plant(sling);
		Assert.True(sling.IsMounted);
		Assert.True(sling.RootRigidbody.isKinematic);
		Assert.True(sling.IsPivotLocked);
		// Mounted, kinematic and pivot locked, the base sits 0.021–0.023 m above the ground, with
		// the fork within 45° of vertical, the rotator shown and a Hard knock sound logged.
		Assert.InRange(sling.transform.position.y, 0.021f, 0.023f);
		Assert.True(Vector3.Angle(Vector3.up, sling.transform.forward) < 45f);
		Assert.True(rotator.gameObject.activeSelf);
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: GenericFarAway impact FlyingDebris on Metal (Hard)"));
		Vector3 planted = sling.transform.position;

		FVRPhysicalObject rock = Sling(sling, new Vector3(0f, 0f, -0.5f));
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: GenericClose at") && !l.Contains("volume"));
		// A 0.5 m pull launches at about 20 m/s within 3° of +Z; the basket then returns to
		// Centroid while the base stays put.
		Assert.InRange(rock.RootRigidbody.velocity.magnitude, 19.9f, 20.1f);
		Assert.True(Vector3.Angle(Vector3.forward, rock.RootRigidbody.velocity) < 3f);
		Host.RunSeconds(0.2f);
		Assert.True(Vector3.Distance(sling.Centroid.position, sling.Basket.position) < 1e-3f);
		Assert.Equal(planted, sling.transform.position);

		Vector3 flat = Vector3.ProjectOnPlane(sling.transform.forward, Vector3.up);
		Player.Grab(Player.Left, rotator);
		Vector3 arm = Player.Left.transform.position - sling.transform.position;
		// Swinging the left hand 90° about the vertical around the pivot turns the fork's flat
		// heading by 90° too, without moving the base.
		Player.Left.transform.position = sling.transform.position + Quaternion.AngleAxis(90f, Vector3.up) * arm;
		Host.Step(2);
		Player.Release(Player.Left);
		Assert.InRange(Vector3.Angle(Quaternion.AngleAxis(90f, Vector3.up) * flat, Vector3.ProjectOnPlane(sling.transform.forward, Vector3.up)), 0f, 0.5f);
		Assert.Equal(planted, sling.transform.position);

		Host.RunSeconds(1f);
		Player.Grab(Player.Right, sling);
		// A second after planting, the trigger unplants it, hides the rotator and logs a Medium
		// sound.
		Player.Right.Input.TriggerPressed = true;
		Host.Step();
		Assert.False(sling.IsMounted);
		Assert.False(sling.RootRigidbody.isKinematic);
		Assert.False(sling.IsPivotLocked);
		Assert.False(rotator.gameObject.activeSelf);
		Assert.Contains(Host.Lines, l => l.StartsWith("Sound: GenericFarAway impact FlyingDebris on Metal (Medium)"));
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Pulling the trigger 0.3 s after planting leaves it planted, still in its cooldown. After 1.2
	/// s, lifting at 1 m/s for three steps unplants it, but lifting at 0.3 m/s does not.
	/// </summary>
	[Theory]
	[InlineData(0.3f, true, 0f, true)]
	[InlineData(1.2f, false, 1f, false)]
	[InlineData(1.2f, false, 0.3f, true)]
	public void GiantSlingshot_TriggerOrFastLiftUnplants_AfterItsCooldown(float wait, bool trigger, float lift, bool staysPlanted)
	{
		Host.Reset();
		Player.Create();
		GiantSlingshotRotator rotator;
		GiantSlingshot sling = MakeSlingshot(out rotator);
		Plant(sling);
		Host.RunSeconds(wait);
		FVRViveHand hand = Player.Right;
		Player.Grab(hand, sling);
		hand.Input.TriggerPressed = trigger;
		for (int i = 0; i < 3; i++)
		{
			hand.transform.position += new Vector3(0f, lift * Host.DeltaTime, 0f);
			Host.Step();
		}
		Assert.Equal(staysPlanted, sling.IsMounted);
		Assert.Equal(staysPlanted, sling.RootRigidbody.isKinematic);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void GiantSlingshot_ARockSlottedFromTheBasketOrCaughtAfterAWeakPull_LeavesItReadyForTheNext(bool slot)
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		GiantSlingshotRotator rotator;
		GiantSlingshot sling = MakeSlingshot(out rotator);
		Plant(sling);
		// One path puts the rock in the basket, which turns the basket trigger off, and then slots
		// it in the hip; the other pulls back only 1 cm and grabs the rock again straight after.
		if (slot)
		{
			Player.Grab(Player.Left, Rock(Player.Left.transform.position));
			Player.Left.transform.position = sling.Basket.position;
			Host.Step(2);
			Assert.False(sling.ColGO_Basket.activeSelf);
			Player.PutInSlot(Player.Left, player.QBSlots_Internal[3]);
		}
		else
		{
			Player.Grab(Player.Left, Sling(sling, new Vector3(0f, 0f, -0.01f)));
			Player.Left.transform.position += new Vector3(0f, 0.15f, 0f);
		}
		Host.Step(5);
		// Either way, five steps later the basket trigger is back on at Centroid, and a full 0.5 m
		// shot still gives 20 m/s.
		Assert.True(sling.ColGO_Basket.activeSelf);
		Assert.True(Vector3.Distance(sling.Centroid.position, sling.Basket.position) < 1e-3f);
		Player.Release(Player.Left);
		Assert.InRange(Sling(sling, new Vector3(0f, 0f, -0.5f)).RootRigidbody.velocity.magnitude, 19.9f, 20.1f);
	}

	[Fact]
	public void GiantSlingshot_MidpointStringsRestAtScaleOne()
	{
		Host.Reset();
		GiantSlingshotRotator rotator;
		GiantSlingshot sling = MakeSlingshot(out rotator, true);
		Host.Step();
		// With midpoint strings and no pull, String_Left's z scale rests at 1, to three places.
		Assert.Equal(1f, sling.String_Left.localScale.z, 3);
	}

	/// <summary>
	/// A 0.25 m pull gives about 10.05 m/s, half the 20 m/s of a 0.5 m pull.
	/// </summary>
	[Theory]
	[InlineData(0.25f, 10.05f)]
	public void GiantSlingshot_LaunchSpeedGrowsWithThePull(float pull, float speed)
	{
		Host.Reset();
		Player.Create();
		GiantSlingshotRotator rotator;
		GiantSlingshot sling = MakeSlingshot(out rotator);
		Plant(sling);
		FVRPhysicalObject rock = Sling(sling, new Vector3(0f, 0f, -pull));
		Assert.InRange(rock.RootRigidbody.velocity.magnitude, speed - 0.1f, speed + 0.1f);
	}

	/// <summary>
	/// A 0.5 m/s knock while held is too soft, and standing unheld for 1 s does not plant it
	/// either; in both cases the rotator stays hidden.
	/// </summary>
	[Theory]
	[InlineData(0.5f, true)]
	[InlineData(2f, false)]
	public void GiantSlingshot_OnlyAHardKnockWhileHeldPlantsIt(float speed, bool held)
	{
		Host.Reset();
		Player.Create();
		GiantSlingshotRotator rotator;
		GiantSlingshot sling = MakeSlingshot(out rotator);
		if (held)
			Plant(sling, speed);
		else
			Host.RunSeconds(1f);
		Assert.False(sling.IsMounted);
		Assert.False(rotator.gameObject.activeSelf);
	}

	// A dartboard hung (kinematic) at pos, facing the player.
	static SimpleDartboard MakeDartboard(Vector3 pos)
	{
		FVRPhysicalObject board = Make<FVRPhysicalObject>("Dartboard", pos);
		// Kinematic, so the board hangs where it was placed when hit.
		board.RootRigidbody.isKinematic = true;
		board.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.05f);
		SimpleDartboard dartboard = board.gameObject.AddComponent<SimpleDartboard>();
		dartboard.HitEvent = new AudioEvent();
		return dartboard;
	}

	[Fact]
	public void Dartboard_HoldsTheArrowThatHitIt_WithADelayedThud_UntilItIsPulledOut()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f));
		SimpleDartboard board = MakeDartboard(new Vector3(BowPos.x, 1.25f, 10f));
		Shoot(bow, arrow);
		Host.RunSeconds(0.4f);
		// The thud is delayed by the board's distance from the head over 343 m/s, the speed of
		// sound in air, plus 0.04 s.
		float delay = Vector3.Distance(board.transform.position, player.Head.position) / 343f + 0.04f;
		Assert.Contains("Sound: Generic at " + board.transform.position + " (volume (1.00, 1.00), pitch (1.00, 1.00)) after " + delay + " s", Host.Lines);
		Assert.Same(board.transform, arrow.transform.parent);
		// The stuck arrow is parented to the board with its collider made a trigger, and it stays
		// put for a second.
		Assert.True(arrow.GetComponent<Collider>().isTrigger);
		Vector3 stuck = arrow.transform.position;
		Assert.InRange(stuck.z, 10.2f, 10.25f);
		Host.RunSeconds(1f);
		Assert.Equal(stuck, arrow.transform.position);

		Player.Grab(Player.Right, arrow);
		Host.Step();
		// Pulling it out undoes all of this: the arrow is unparented, its collider is solid, it is
		// not kinematic, and it follows the hand.
		Assert.Null(arrow.transform.parent);
		Assert.False(arrow.GetComponent<Collider>().isTrigger);
		Assert.False(arrow.RootRigidbody.isKinematic);
		Player.Right.transform.position = new Vector3(0.3f, 1.5f, 0.5f);
		Host.Step(3);
		Assert.True(Vector3.Distance(Player.Right.transform.position, arrow.transform.position) < 0.01f);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// Piercing 12 sticks a loose dart hit in melee, but 8 does not; melee that is not accepted
	/// does not stick; a held dart is not stuck, though the 0.5-volume sound still plays.
	/// </summary>
	[Theory]
	[InlineData(12f, Damage.DamageClass.Melee, true, false, true)]
	[InlineData(8f, Damage.DamageClass.Melee, true, false, false)]
	[InlineData(12f, Damage.DamageClass.Melee, false, false, false)]
	[InlineData(12f, Damage.DamageClass.Projectile, true, true, false)]
	public void Dartboard_SticksTheLooseDartAtTheHit_WhenTheDamageIsSharpEnoughAndAccepted(float piercing, Damage.DamageClass cls, bool acceptMelee, bool dartHeld, bool sticks)
	{
		Host.Reset();
		Player.Create();
		SimpleDartboard board = MakeDartboard(new Vector3(0f, 1.5f, 3f));
		board.AcceptMelee = acceptMelee;
		// The hit point lies 2 cm from the dart's centre towards the board, so the board must find
		// the dart near the point rather than exactly at it.
		FVRPhysicalObject dart = Make<FVRPhysicalObject>("Dart", new Vector3(0.1f, 1.5f, 2.95f));
		dart.gameObject.AddComponent<SphereCollider>().radius = 0.01f;
		if (dartHeld) Player.Grab(Player.Right, dart);
		((IFVRDamageable)board).Damage(new Damage { Class = cls, Dam_Piercing = piercing, Dam_TotalKinetic = 10f, point = new Vector3(0.1f, 1.5f, 2.97f) });
		// After the direct Damage call, sticking shows as the dart parented to the board,
		// kinematic and with a trigger collider.
		Assert.Equal(sticks, dart.transform.parent == board.transform);
		Assert.Equal(sticks, dart.RootRigidbody.isKinematic);
		Assert.Equal(sticks, dart.GetComponent<Collider>().isTrigger);
		Assert.Equal(sticks || dartHeld, Host.Lines.Exists(l => l.StartsWith("Sound: Generic at") && l.Contains("(volume (0.50, 0.50)")));
	}

	[Fact]
	public void Dartboard_WithoutAPhysicalObjectAboveIt_StillSticksTheDart()
	{
		Host.Reset();
		Player.Create();
		// A bare box collider with SimpleDartboard, and no FVRPhysicalObject or rigidbody.
		SimpleDartboard board = Make<BoxCollider>("Board", new Vector3(0f, 1.5f, 3f)).gameObject.AddComponent<SimpleDartboard>();
		FVRPhysicalObject dart = Make<FVRPhysicalObject>("Dart", new Vector3(0.1f, 1.5f, 2.95f));
		dart.gameObject.AddComponent<SphereCollider>().radius = 0.01f;
		((IFVRDamageable)board).Damage(new Damage { Class = Damage.DamageClass.Projectile, Dam_Piercing = 12f, point = dart.transform.position });
		Assert.Same(board.transform, dart.transform.parent);
	}

	[Fact]
	public void Dartboard_HitSoundWaitsOutItsRefire()
	{
		Host.Reset();
		Player.Create();
		SimpleDartboard board = MakeDartboard(new Vector3(0f, 1.5f, 3f));
		var hit = new Damage { Class = Damage.DamageClass.Projectile, Dam_Piercing = 20f, Dam_TotalKinetic = 40f, point = board.transform.position };
		((IFVRDamageable)board).Damage(hit);
		Host.Step(2);
		((IFVRDamageable)board).Damage(hit);
		Host.Step(4);
		((IFVRDamageable)board).Damage(hit);
		// Hits at steps 0, 2 and 6 log only two sounds: the hit two steps after the first falls
		// inside the refire time and is dropped.
		Assert.Equal(2, Host.Lines.FindAll(l => l.StartsWith("Sound: Generic at")).Count);
	}
}
