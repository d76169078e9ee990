// Stand-in for UnityEngine.Joint (the engine cannot be had here): ties its GameObject's Rigidbody to connectedBody (or to
// the world when none); StandIn.PhysicsHost applies it each fixed step. Setting connectedBody takes the current poses as the rest pose.
using System;
using StandIn;

namespace UnityEngine
{
	public class Joint : Component
	{
		Rigidbody m_ConnectedBody;
		[NonSerialized] internal bool Captured;

		public Joint()
		{
			PhysicsHost.Joints.Add(this);
		}

		public Rigidbody connectedBody
		{
			get { return m_ConnectedBody; }
			set
			{
				m_ConnectedBody = value;
				Captured = false;
				if (gameObject != null)
					Apply(0f);
			}
		}

		public bool enableCollision { get; set; }
		public float breakForce { get; set; } = float.PositiveInfinity;
		public float breakTorque { get; set; } = float.PositiveInfinity;

		// Holds the body (dt 0 only takes the rest pose when it has none yet).
		internal virtual void Apply(float dt) { }
	}
}
