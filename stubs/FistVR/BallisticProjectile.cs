// Stand-in for FistVR.BallisticProjectile (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class BallisticProjectile : MonoBehaviour
	{
		public int Source_IFF;
		public bool IsMoving() { return default(bool); }
	}
}
