// Stand-in for FistVR.SosigWeapon (the host game cannot be had here): an agent's weapon (O is its physical object). A grenade
// whose fuse was started (StartFuse) ticks down FuseTime and explodes; Shatter breaks it; Damage wears down its Life when it
// TakesDamage and shatters it at zero. Explosions, shattering and damage are printed.
using UnityEngine;

namespace FistVR
{
	public class SosigWeapon : MonoBehaviour
	{
		public FVRPhysicalObject O;
		public SosigWeapon.SosigWeaponType Type;
		public bool IsHeldByBot;
		public bool TakesDamage;
		public int SourceIFF;
		public float FuseTime = 3f;
		public float Life = 100f;
		private bool m_isFuseTickingDown;
		private float m_fuseTimer;

		public SosigWeapon.SosigWeaponType GetMyType() { return Type; }

		public void StartFuse()
		{
			m_isFuseTickingDown = true;
			m_fuseTimer = FuseTime;
		}

		private void Update()
		{
			if (!m_isFuseTickingDown) return;
			m_fuseTimer -= Time.deltaTime;
			if (m_fuseTimer > 0f) return;
			m_isFuseTickingDown = false;
			StandIn.Host.Print("SosigWeapon " + name + " explodes at " + transform.position);
			Destroy(gameObject);
		}

		public void Damage(Damage d)
		{
			if (!TakesDamage) return;
			Life -= d.Dam_TotalKinetic;
			StandIn.Host.Print("SosigWeapon " + name + " takes " + d.Class + " damage (kinetic " + Sosig.Num(d.Dam_TotalKinetic) + ")");
			if (Life <= 0f) Shatter();
		}

		private void Shatter()
		{
			m_isFuseTickingDown = false;
			StandIn.Host.Print("SosigWeapon " + name + " shatters");
			Destroy(gameObject);
		}

		public enum SosigWeaponType { Gun, Melee, Grenade }
	}
}
