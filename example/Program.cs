// The cigar lit by a torch: the player puts a cigar in a quickbelt slot, a torch is brought onto it, and the frames run for
// the cigar's life. Everything printed is what the host would play, show or do to the player.
using FistVR;
using StandIn;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		Host.Reset();
		FVRPlayerBody player = Player.Create();

		// The cigar as its prefab has it: body collider, flame with its crackle, and the burnt look.
		GameObject prefab = Host.AsPrefab(new GameObject("Cigar"));
		prefab.AddComponent<CapsuleCollider>().radius = 0.01f;
		var flame = new GameObject("Flame");
		flame.transform.SetParent(prefab.transform, false);
		var crackle = flame.AddComponent<AudioSource>();
		crackle.clip = new AudioClip { name = "cigar crackle" };
		crackle.playOnAwake = false;
		FVRCigar cigarPrefab = prefab.AddComponent<FVRCigar>();
		cigarPrefab.FireGO = flame;
		cigarPrefab.BurnDuration = 5f;
		cigarPrefab.DestructionDelay = 3f;
		cigarPrefab.cigarMeshFilter = prefab.AddComponent<MeshFilter>();
		cigarPrefab.cigarRenderer = prefab.AddComponent<MeshRenderer>();
		cigarPrefab.burntMesh = new Mesh { name = "burnt cigar" };
		cigarPrefab.burntMaterial = new Material(Shader.Find("Standard")) { name = "ash" };
		FVRCigar cigar = Object.Instantiate(cigarPrefab, new Vector3(0.25f, 1.2f, 0.45f), Quaternion.identity);

		// The player picks it up and wears it in the slot at the mouth.
		FVRViveHand hand = Player.Right;
		Player.Grab(hand, cigar);
		Player.PutInSlot(hand, player.QBSlots_Internal[0]);
		hand.transform.position = new Vector3(0.25f, 1.2f, 0.45f);
		System.Console.WriteLine("Example: cigar worn in " + cigar.QuickbeltSlot.name);

		// A torch: a trigger that lights this cigar, brought onto it.
		var torch = new GameObject("Torch");
		torch.transform.position = new Vector3(0.5f, 1.6f, 0.5f);
		var flameZone = torch.AddComponent<SphereCollider>();
		flameZone.isTrigger = true;
		flameZone.radius = 0.03f;
		TorchTrigger trigger = torch.AddComponent<TorchTrigger>();
		trigger.Torch = cigar;
		trigger.collider = flameZone;
		Host.Step();
		torch.transform.position = cigar.transform.position;
		Host.Step();
		torch.transform.position = new Vector3(0.5f, 1.6f, 0.5f);

		// It burns in the slot, burns out, is taken out and dropped, and goes after lying alone.
		Host.RunSeconds(cigar.BurnDuration + 0.5f);
		System.Console.WriteLine("Example: burnt out, mesh " + cigar.cigarMeshFilter.mesh.name + ", material " + cigar.cigarRenderer.sharedMaterial.name);
		Player.Grab(hand, cigar);
		hand.transform.position = new Vector3(0.25f, 1.2f, 0.45f);
		Host.Step(2);
		Player.Release(hand);
		Host.RunSeconds(cigar.DestructionDelay + 0.5f);
		System.Console.WriteLine("Example: cigar " + (cigar == null ? "gone" : "still there") + ", health " + player.Health + "/" + player.MaxHealth);
	}
}
