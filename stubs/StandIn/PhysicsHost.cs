// The physics stand-in's fixed step (installed into Host.PhysicsStep): moves the bodies, holds the joints, then finds the
// overlapping collider pairs and sends OnTrigger*/OnCollision* Enter, Stay and Exit to both sides (and to their bodies'
// GameObjects). Bodies pass through each other: contacts are reported, never resolved.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
	internal static class PhysicsHost
	{
		internal static readonly List<Collider> Colliders = new List<Collider>();
		internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
		internal static readonly List<Joint> Joints = new List<Joint>();
		static readonly Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();

		class Contact
		{
			public Collider A, B;
			public Rigidbody BodyA, BodyB;
			public bool Trigger, Seen;
			public Vector3 RelativeVelocity;
		}

		internal static void Install()
		{
			Host.PhysicsStep = Step;
			Host.ResetHooks.Add(Reset);
		}

		static void Reset()
		{
			Colliders.Clear();
			Bodies.Clear();
			Joints.Clear();
			s_Contacts.Clear();
			Physics.Ignored.Clear();
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
		}

		internal static bool Live(Collider c)
		{
			return c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;
		}

		static bool Active(Component c)
		{
			return c != null && c.gameObject != null && c.gameObject.activeInHierarchy;
		}

		static void Step(float dt)
		{
			Colliders.RemoveAll(c => c == null);
			Bodies.RemoveAll(b => b == null);
			Joints.RemoveAll(j => j == null);
			foreach (Joint joint in Joints.ToArray())
				if (Active(joint))
					joint.Apply(0f);
			foreach (Rigidbody body in Bodies.ToArray())
				if (Active(body))
					body.Step(dt);
			foreach (Joint joint in Joints.ToArray())
				if (Active(joint))
					joint.Apply(dt);
			foreach (Rigidbody body in Bodies.ToArray())
				if (Active(body))
					body.EndStep();
			Contacts();
		}

		static void Contacts()
		{
			List<Collider> live = Colliders.FindAll(Live);
			PhysicsShape[] shapes = new PhysicsShape[live.Count];
			Rigidbody[] bodies = new Rigidbody[live.Count];
			for (int i = 0; i < live.Count; i++)
			{
				shapes[i] = live[i].Shape;
				bodies[i] = live[i].attachedRigidbody;
			}
			foreach (Contact c in s_Contacts.Values)
				c.Seen = false;
			for (int i = 0; i < live.Count; i++)
			{
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					Vector3 pa, pb;
					// Shapes must touch or overlap here (distance zero or less). Unity also counts
					// non-trigger pairs that are merely closer than their colliders' summed
					// contactOffset.
					if (!Pairs(a, b, bodies[i], bodies[j]) || !Live(a) || !Live(b) || PhysicsShape.Distance(shapes[i], shapes[j], out pa, out pb) > 0f)
						continue;
					long key = Physics.PairKey(a, b);
					Contact c;
					bool enter = !s_Contacts.TryGetValue(key, out c);
					if (enter)
						s_Contacts[key] = c = new Contact { A = a, B = b, BodyA = bodies[i], BodyB = bodies[j], Trigger = a.isTrigger || b.isTrigger };
					c.Seen = true;
					string when = enter ? "Enter" : "Stay";
					if (c.Trigger)
					{
						Tell(a, bodies[i], "OnTrigger" + when, b);
						Tell(b, bodies[j], "OnTrigger" + when, a);
						continue;
					}
					Vector3 n = PhysicsShape.Normal(shapes[i], shapes[j], pa, pb);
					// Unity can report several contact points for a pair. Here each touching pair
					// gets one contact point, midway between the two shapes' surfaces along the
					// normal.
					Vector3 point = (pa - n * shapes[i].Radius + pb + n * shapes[j].Radius) * 0.5f;
					c.RelativeVelocity = Velocity(bodies[j], point) - Velocity(bodies[i], point);
					Tell(a, bodies[i], "OnCollision" + when, Collision(a, b, bodies[j], c.RelativeVelocity, point, n, true));
					Tell(b, bodies[j], "OnCollision" + when, Collision(b, a, bodies[i], -c.RelativeVelocity, point, -n, true));
				}
			}
			List<long> ended = new List<long>();
			foreach (KeyValuePair<long, Contact> e in s_Contacts)
				if (!e.Value.Seen)
					ended.Add(e.Key);
			foreach (long key in ended)
			{
				Contact c = s_Contacts[key];
				s_Contacts.Remove(key);
				if (Live(c.A))
					Tell(c.A, c.BodyA, c.Trigger ? "OnTriggerExit" : "OnCollisionExit", c.Trigger ? (object)c.B : Collision(c.A, c.B, c.BodyB, c.RelativeVelocity, Vector3.zero, Vector3.zero, false));
				if (Live(c.B))
					Tell(c.B, c.BodyB, c.Trigger ? "OnTriggerExit" : "OnCollisionExit", c.Trigger ? (object)c.A : Collision(c.B, c.A, c.BodyA, -c.RelativeVelocity, Vector3.zero, Vector3.zero, false));
			}
		}

		// Unity's rules: someone must have a body (not both the same one, none with detectCollisions off, not joined by a
		// joint without enableCollision); a trigger pair needs nothing more, a collision needs a non-kinematic body.
		static bool Pairs(Collider a, Collider b, Rigidbody ra, Rigidbody rb)
		{
			if (ra == null && rb == null || ra == rb || ra != null && !ra.detectCollisions || rb != null && !rb.detectCollisions)
				return false;
			if (Physics.Ignored.Contains(Physics.PairKey(a, b)))
				return false;
			foreach (Joint j in Joints)
			{
				Rigidbody own = j != null && !j.enableCollision ? j.GetComponent<Rigidbody>() : null;
				if (own != null && j.connectedBody != null && (own == ra && j.connectedBody == rb || own == rb && j.connectedBody == ra))
					return false;
			}
			return a.isTrigger || b.isTrigger || ra != null && !ra.isKinematic || rb != null && !rb.isKinematic;
		}

		static Vector3 Velocity(Rigidbody body, Vector3 point)
		{
			return body != null ? body.GetPointVelocity(point) : Vector3.zero;
		}

		static Collision Collision(Collider self, Collider other, Rigidbody otherBody, Vector3 relativeVelocity, Vector3 point, Vector3 normal, bool touching)
		{
			GameObject go = otherBody != null ? otherBody.gameObject : other.gameObject;
			ContactPoint[] contacts = touching
				? new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } }
				: new ContactPoint[0];
			return new Collision { collider = other, gameObject = go, transform = go != null ? go.transform : null, relativeVelocity = relativeVelocity, contacts = contacts };
		}

		// Sends to the collider's GameObject and, when its body sits on another GameObject, to that one too.
		static void Tell(Collider c, Rigidbody body, string message, object arg)
		{
			Host.Send(c.gameObject, message, arg);
			if (body != null && body.gameObject != c.gameObject)
				Host.Send(body.gameObject, message, arg);
		}
	}
}
