// Stand-in for the host game's movement manager, GM.CurrentMovementManager (the host game cannot be had here; callers never name the type): the player's hands and head, and the rig's own velocity.
using UnityEngine;

namespace FistVR
{
	public class FVRMovementManager_X : MonoBehaviour
	{
		public FVRViveHand[] Hands;
		public Transform Head;
		private Vector3 m_lastPos;
		private Vector3 m_vel;

		private void Awake() { m_lastPos = transform.position; }

		// How fast the player's rig moves through the world.
		public Vector3 GetFilteredVel() { return m_vel; }

		private void Update()
		{
			Vector3 pos = transform.position;
			m_vel = Time.deltaTime > 0f ? (pos - m_lastPos) / Time.deltaTime : Vector3.zero;
			m_lastPos = pos;
		}
	}
}
