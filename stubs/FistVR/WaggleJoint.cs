// Stand-in for the swinging-joint component (the host game and its library cannot be had here): a part hanging from a
// hinge (this transform) that swings under gravity. A point Length ahead of the hinge falls, damped, kept on the sphere
// about the hinge; hingeGraphic is turned from its rest (the hinge's forward) to point at it. The joint steps itself
// each frame unless ManualExecution, when whoever drives it calls Execute.
using UnityEngine;

namespace FistVR
{
	public class WaggleJoint : MonoBehaviour
	{
		public Transform hingeGraphic;
		public bool ManualExecution;
		public float Length = 0.1f;
		public float Damping = 1f;
		private Vector3 m_particlePos;
		private Vector3 m_particleVel;

		private void Awake() { ResetParticlePos(); }

		private void Update()
		{
			if (!ManualExecution) Execute();
		}

		// Back at rest, straight ahead of the hinge and still.
		public void ResetParticlePos()
		{
			m_particlePos = transform.position + transform.forward * Length;
			m_particleVel = Vector3.zero;
		}

		public void Execute()
		{
			float dt = Time.deltaTime;
			m_particleVel = (m_particleVel + Physics.gravity * dt) * Mathf.Clamp01(1f - Damping * dt);
			Vector3 dir = (m_particlePos + m_particleVel * dt - transform.position).normalized;
			m_particlePos = transform.position + dir * Length;
			m_particleVel -= Vector3.Dot(m_particleVel, dir) * dir;
			if (hingeGraphic != null)
				hingeGraphic.rotation = Quaternion.FromToRotation(transform.forward, dir) * transform.rotation;
		}
	}
}
