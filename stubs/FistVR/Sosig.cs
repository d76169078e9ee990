// Stand-in for FistVR.Sosig (skeleton: the real one cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FistVR
{
	public class Sosig : MonoBehaviour
	{
		public List<SosigLink> Links;
		public Sosig.SosigBodyState BodyState;
		public void Confuse(float a0) { }
		public void KillSosig() { }
		public void SetLastIFFDamageSource(int a0) { }
		public void Shudder(float a0) { }
		public void SosigDies(Damage.DamageClass a0, Sosig.SosigDeathType a1) { }
		public void Stun(float a0) { }
		public enum SosigBodyState { Dead }
		public enum SosigDeathType { JointSever }
	}
}
