// Stand-in for FistVR.CollisionSound_X (skeleton: the real one cannot be had here).
using UnityEngine;

namespace FistVR
{
	public class CollisionSound_X
	{
		public AudioSource m_audioCollision;
	}
}
