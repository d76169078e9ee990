// Stand-in for UnityEngine.FixedJoint (the engine cannot be had here): keeps its body at the pose relative to connectedBody
// (or the world) that it had when connected, moving with it; breaks (OnJointBreak, then destroyed) when holding it takes more
// than breakForce/breakTorque.
using StandIn;

namespace UnityEngine
{
	public class FixedJoint : Joint
	{
		Rigidbody m_Anchor;
		Vector3 m_LocalPosition;
		Quaternion m_LocalRotation;

		internal override void Apply(float dt)
		{
			Rigidbody body = GetComponent<Rigidbody>();
			if (body == null || body.isKinematic && dt > 0f)
				return;
			Rigidbody anchor = connectedBody != null ? connectedBody : null;
			Vector3 at = anchor != null ? anchor.transform.position : Vector3.zero;
			Quaternion rot = anchor != null ? anchor.transform.rotation : Quaternion.identity;
			if (!Captured || !ReferenceEquals(anchor, m_Anchor))
			{
				m_Anchor = anchor;
				m_LocalPosition = Quaternion.Inverse(rot) * (body.transform.position - at);
				m_LocalRotation = Quaternion.Inverse(rot) * body.transform.rotation;
				Captured = true;
			}
			if (dt <= 0f)
				return;
			Vector3 position = at + rot * m_LocalPosition;
			Vector3 v = anchor != null ? anchor.GetPointVelocity(position) : Vector3.zero;
			Vector3 w = anchor != null ? anchor.angularVelocity : Vector3.zero;
			float force = body.mass * (v - body.velocity).magnitude / dt;
			if (force > breakForce || body.mass * (w - body.angularVelocity).magnitude / dt > breakTorque)
			{
				Host.Send(gameObject, "OnJointBreak", force);
				Destroy(this);
				return;
			}
			body.transform.position = position;
			body.transform.rotation = rot * m_LocalRotation;
			body.velocity = v;
			body.angularVelocity = w;
		}
	}
}
