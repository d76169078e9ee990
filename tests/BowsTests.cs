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
	static readonly Vector3 BowPos = new Vector3(-0.1f, 1.3f, 0.5f);

	static T Make<T>(string name, Vector3 pos, Transform parent = null) where T : Component
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.position = pos;
		return go.AddComponent<T>();
	}

	static Transform Part(string name, Transform parent, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		return go.transform;
	}

	// A 0.7 m arrow along +Z, nock at its tail, with a shaft mesh for its palmed copies.
	static Arrow ArrowPrefab(float despawn = 60f)
	{
		GameObject go = Host.AsPrefab(new GameObject("Arrow"));
		var shaft = go.AddComponent<CapsuleCollider>();
		shaft.direction = 2;
		shaft.radius = 0.005f;
		shaft.height = 0.7f;
		go.AddComponent<Rigidbody>();
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "shaft" };
		go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
		Arrow arrow = go.AddComponent<Arrow>();
		arrow.NockOffset = -0.35f;
		arrow.LM_Impact = 1;
		arrow.DespawnTime = despawn;
		return arrow;
	}

	static Arrow NewArrow(Vector3 pos, float despawn = 60f)
	{
		return Object.Instantiate(ArrowPrefab(despawn), pos, Quaternion.identity);
	}

	// A bow facing +Z: string rest 5 cm behind the arrow rest, limb tips 0.6 m up and down, a small basket collider.
	static Shortbow MakeBow()
	{
		Shortbow bow = Make<Shortbow>("Shortbow", BowPos);
		bow.gameObject.AddComponent<Rigidbody>();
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
		bow.BowStringLine = bow.gameObject.AddComponent<LineRenderer>();
		return bow;
	}

	// Bow in the left hand, the object in the right; the object's tail (nock) is brought to the basket.
	static void Nock(Shortbow bow, FVRPhysicalObject obj, float tail = 0.35f)
	{
		Player.Grab(Player.Left, bow);
		Player.Grab(Player.Right, obj);
		Player.Right.transform.position = bow.Basket.position + new Vector3(0f, 0f, tail);
		Host.Step(2);
	}

	static void Draw(Shortbow bow, float meters)
	{
		Player.Right.transform.position = bow.Centroid.position - new Vector3(0f, 0f, meters);
		Host.Step(3);
	}

	[Fact]
	public void Shortbow_NockDrawAndLoose_LaunchesArrowByDraw()
	{
		Host.Reset();
		Player.Create();
		Shortbow bow = MakeBow();
		Arrow arrow = NewArrow(new Vector3(0.3f, 1.2f, 0.3f));
		Nock(bow, arrow);
		Assert.True(arrow.RootRigidbody.isKinematic);
		Assert.False(bow.ColGO_Basket.activeSelf);

		Draw(bow, 0.5f);
		Vector3 basket = bow.Centroid.position - new Vector3(0f, 0f, 0.5f);
		Assert.True(Vector3.Distance(basket, bow.Basket.position) < 1e-3f);
		Assert.True(Vector3.Distance(basket, bow.BowStringLine.GetPosition(1)) < 1e-3f);
		Assert.True(Vector3.Distance(basket, arrow.transform.TransformPoint(arrow.GetNockLocalOffset())) < 1e-3f);
		Assert.True(Vector3.Angle(Vector3.forward, arrow.transform.forward) < 0.1f);

		Player.Release(Player.Right);
		Host.Step();
		Assert.True(arrow.IsFlying);
		Assert.False(arrow.RootRigidbody.isKinematic);
		float expected = 55f * Mathf.Pow(0.5f / 0.65f, 2f);
		Assert.InRange(arrow.RootRigidbody.velocity.z, expected - 0.5f, expected);
		Assert.True(bow.ColGO_Basket.activeSelf);
		Assert.True(Vector3.Distance(bow.Centroid.position, bow.Basket.position) < 1e-3f);
		Assert.Empty(Host.Exceptions);
	}
}
