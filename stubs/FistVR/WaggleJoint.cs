// Stand-in for FistVR.WaggleJoint (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class WaggleJoint : MonoBehaviour
	{
		public Transform hingeGraphic;
		public bool ManualExecution;
		public void Execute() { }
		public void ResetParticlePos() { }
	}
}
