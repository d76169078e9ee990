// Stand-in for FistVR.SosigLink (the host game cannot be had here): one body part of an agent (S) with its rigidbody (R); damage to it is printed.
using UnityEngine;

namespace FistVR
{
	public class SosigLink : MonoBehaviour
	{
		public Rigidbody R;
		public Sosig S;

		public void Damage(Damage d)
		{
			StandIn.Host.Print("Sosig " + (S != null ? S.name : "?") + " link " + name + " takes " + d.Class + " damage (kinetic " + Sosig.Num(d.Dam_TotalKinetic)
				+ ", piercing " + Sosig.Num(d.Dam_Piercing) + (d.Dam_Stunning > 0f ? ", stunning " + Sosig.Num(d.Dam_Stunning) : "") + ")");
		}
	}
}
