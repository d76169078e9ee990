// Stand-in for FistVR.SosigLink (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class SosigLink : MonoBehaviour
	{
		public Rigidbody R;
		public Sosig S;
		public void Damage(Damage a0) { }
	}
}
