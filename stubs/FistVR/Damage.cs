// Stand-in for FistVR.Damage (the host game cannot be had here): a damage record that callers fill and hand to IFVRDamageable.Damage.
using UnityEngine;

namespace FistVR
{
	public class Damage
	{
		public Damage.DamageClass Class;
		public Vector3 hitNormal;
		public Vector3 point;
		public Vector3 strikeDir;
		public float Dam_Blunt;
		public float Dam_Cutting;
		public float Dam_Piercing;
		public float Dam_Stunning;
		public float Dam_Thermal;
		public float Dam_TotalEnergetic;
		public float Dam_TotalKinetic;
		public float damageSize;
		public int Source_IFF;
		public Damage() { }
		public enum DamageClass { Melee, Projectile }
	}
}
