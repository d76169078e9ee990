// Stand-in for UnityEngine.Rigidbody (the engine cannot be had here): a body that StandIn.PhysicsHost moves each fixed step
// (gravity, added forces, drag, then position and rotation); bodies pass through each other, only joints hold them.
// A kinematic body's velocity for contacts is derived from how far its transform moved since the last step.
using System;
using StandIn;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		[NonSerialized] Vector3 m_Accel, m_DeltaV, m_AngularAccel, m_DeltaW, m_LastPosition;
		[NonSerialized] bool m_HasLastPosition;
		[NonSerialized] internal Vector3 KinematicVelocity;

		public Rigidbody()
		{
			PhysicsHost.Bodies.Add(this);
		}

		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }
		public Vector3 angularVelocity { get; set; }
		public Vector3 centerOfMass { get; set; }
		public Vector3 velocity { get; set; }
		public bool detectCollisions { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float angularDrag { get; set; } = 0.05f;
		public float drag { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public Vector3 GetPointVelocity(Vector3 a0)
		{
			Vector3 v = isKinematic ? KinematicVelocity : velocity;
			return v + Vector3.Cross(angularVelocity, a0 - transform.TransformPoint(centerOfMass));
		}

		// Forces are applied at the next step, as the engine does; the rotational inertia is taken as the mass.
		public void AddForce(Vector3 a0, ForceMode a1)
		{
			Add(a0, a1, ref m_Accel, ref m_DeltaV);
		}

		public void AddTorque(Vector3 a0, ForceMode a1)
		{
			Add(a0, a1, ref m_AngularAccel, ref m_DeltaW);
		}

		public void AddRelativeTorque(Vector3 a0, ForceMode a1)
		{
			AddTorque(transform.rotation * a0, a1);
		}

		void Add(Vector3 f, ForceMode mode, ref Vector3 accel, ref Vector3 deltaV)
		{
			if (mode == ForceMode.Force)
				accel += f / mass;
			else if (mode == ForceMode.Acceleration)
				accel += f;
			else if (mode == ForceMode.Impulse)
				deltaV += f / mass;
			else
				deltaV += f;
		}

		public void MovePosition(Vector3 a0)
		{
			position = a0;
		}

		public void MoveRotation(Quaternion a0)
		{
			rotation = a0;
		}

		public void WakeUp() { }

		internal void Step(float dt)
		{
			if (isKinematic)
				KinematicVelocity = m_HasLastPosition ? (transform.position - m_LastPosition) / dt : Vector3.zero;
			else
			{
				velocity = (velocity + ((useGravity ? Physics.gravity : Vector3.zero) + m_Accel) * dt + m_DeltaV) / (1f + drag * dt);
				angularVelocity = Vector3.ClampMagnitude((angularVelocity + m_AngularAccel * dt + m_DeltaW) / (1f + angularDrag * dt), maxAngularVelocity);
				Vector3 com = transform.TransformPoint(centerOfMass) + velocity * dt;
				float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
				if (angle > 0f)
					transform.rotation = Quaternion.AngleAxis(angle, angularVelocity) * transform.rotation;
				transform.position += com - transform.TransformPoint(centerOfMass);
			}
			m_Accel = m_DeltaV = m_AngularAccel = m_DeltaW = Vector3.zero;
		}

		internal void EndStep()
		{
			m_LastPosition = transform.position;
			m_HasLastPosition = true;
		}
	}
}
