// Stand-in for FistVR.Sosig (the host game cannot be had here): an agent made of links (the SosigLinks below it, wired on Awake);
// stun, confusion, shudder and death are printed as the host would show them; a dead agent stays dead and goes limp (its link
// bodies are let go to fall).
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class Sosig : MonoBehaviour
	{
		public List<SosigLink> Links = new List<SosigLink>();
		public Sosig.SosigBodyState BodyState;
		private int m_lastIFFDamageSource = -1;

		// The links below the agent belong to it, each with its own body.
		private void Awake()
		{
			if (Links.Count == 0) Links.AddRange(GetComponentsInChildren<SosigLink>(true));
			foreach (SosigLink link in Links)
			{
				if (link.S == null) link.S = this;
				if (link.R == null) link.R = link.GetComponent<Rigidbody>();
			}
		}

		public void SetLastIFFDamageSource(int iff) { m_lastIFFDamageSource = iff; }
		public void Stun(float seconds) { Say("stunned for " + Num(seconds) + " s"); }
		public void Confuse(float seconds) { Say("confused for " + Num(seconds) + " s"); }
		public void Shudder(float amount) { Say("shudders (" + Num(amount) + ")"); }
		public void KillSosig() { Die(""); }
		public void SosigDies(Damage.DamageClass damClass, Sosig.SosigDeathType deathType) { Die(" (" + damClass + ", " + deathType + ")"); }

		private void Die(string how)
		{
			if (BodyState == SosigBodyState.Dead) return;
			BodyState = SosigBodyState.Dead;
			foreach (SosigLink link in Links)
				if (link != null && link.R != null) { link.R.isKinematic = false; link.R.useGravity = true; }
			StandIn.Host.Print("Sosig " + name + " dies" + how + (m_lastIFFDamageSource >= 0 ? " by IFF " + m_lastIFFDamageSource : ""));
		}

		// A dead agent shows nothing more.
		private void Say(string what)
		{
			if (BodyState != SosigBodyState.Dead) StandIn.Host.Print("Sosig " + name + " " + what);
		}

		internal static string Num(float v) { return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }

		public enum SosigBodyState { InControl, Dead }
		public enum SosigDeathType { JointSever }
	}
}
