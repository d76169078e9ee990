// Stand-in for FistVR.CollisionSound_X (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class CollisionSound_X
	{
		public AudioSource m_audioCollision;
	}
}
