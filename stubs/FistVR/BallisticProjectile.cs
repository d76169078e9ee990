// Stand-in for FistVR.BallisticProjectile (the host game cannot be had here): a shot in flight. Each fixed step it falls
// under gravity and moves by Velocity; what it meets on the way (not triggers) is hit: the hit is printed, an
// IFVRDamageable there takes projectile damage from Source_IFF, and the projectile is gone.
using UnityEngine;

namespace FistVR
{
	public class BallisticProjectile : MonoBehaviour
	{
		public Vector3 Velocity;
		public int Source_IFF;
		public float KineticDamage = 100f;

		public bool IsMoving() { return Velocity.sqrMagnitude > 0f; }

		private void FixedUpdate()
		{
			if (!IsMoving()) return;
			float dt = Time.fixedDeltaTime;
			Velocity += Physics.gravity * dt;
			Vector3 step = Velocity * dt;
			RaycastHit hit;
			if (!Physics.Raycast(transform.position, step, out hit, step.magnitude, ~0, QueryTriggerInteraction.Ignore))
			{
				transform.position += step;
				return;
			}
			transform.position = hit.point;
			Velocity = Vector3.zero;
			StandIn.Host.Print("Projectile " + name + " hits " + hit.collider.name + " at " + hit.point);
			IFVRDamageable target = hit.collider.GetComponentInParent<IFVRDamageable>();
			if (target != null)
				target.Damage(new Damage { Class = FistVR.Damage.DamageClass.Projectile, point = hit.point, hitNormal = hit.normal, strikeDir = step.normalized, Dam_TotalKinetic = KineticDamage, Dam_Piercing = KineticDamage, Source_IFF = Source_IFF });
			Destroy(gameObject);
		}
	}
}
