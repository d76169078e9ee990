/*
 * A hand-held match that lights from a face-button press or a vertical touchpad swipe, burns for
 * BurnDuration seconds, then turns burnt and is destroyed after lying unheld for DestructionDelay
 * seconds. While it is lit, FVRUpdate grows and flickers the flame, sways its joints, and casts a
 * ray along the flame that damages and ignites whatever it hits on LM_FireDamage. The flags
 * m_isLit and m_hasBurntOut move one way only, from unlit to lit to burnt out, with no way back.
 */
using FistVR;
using UnityEngine;

namespace MeltaLia
{
	public class MatchStick : FVRPhysicalObject
	{
		public float BurnDuration = 10f; // Time it takes for the match to burn out
		private float burnTimer = 0f; // Timer to track how much the match has burned

		public float DestructionDelay = 5f;
		private float destructionTimer = 0f;

		private bool m_isLit;
		private bool m_hasBurntOut = false;

		public Transform Flame;
		public AudioSource Audio_Lighter;
		public AudioClip AudioClip_Strike;
		public AudioClip AudioClip_Extinguish;
		/// <summary>
		/// FlameWeights is read with the same index as FlameJoints, so it needs at least as many
		/// entries. The ray also needs at least one joint.
		/// </summary>
		public Transform[] FlameJoints;
		public float[] FlameWeights;
		public ParticleSystem Sparks;
		public AlloyAreaLight AlloyLight;
		public LayerMask LM_FireDamage;
		private RaycastHit m_hit;

		private Vector2 initTouch = Vector2.zero;
		private Vector2 LastTouchPoint = Vector2.zero;
		private bool isTouching = false;
		/// <summary>
		/// Flame scale bounds: the flame eases toward the maximum while lit and back toward the
		/// minimum otherwise.
		/// </summary>
		private float m_flame_min = 0.1f;
		private float m_flame_max = 0.85f;
		private float m_flame_cur = 0.1f;
		public MeshFilter matchstickMeshFilter;
		public MeshRenderer matchstickRenderer;
		public Mesh burntMesh;
		public Material burntMaterial;

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			if (hand.IsInStreamlinedMode)
			{
				if (hand.Input.BYButtonDown || hand.Input.AXButtonDown)
					if (!m_hasBurntOut) Light();
			}
			else
			{
				if (hand.Input.TouchpadTouched && !isTouching && hand.Input.TouchpadAxes != Vector2.zero)
				{
					isTouching = true;
					initTouch = hand.Input.TouchpadAxes;
				}

				if (hand.Input.TouchpadTouchUp && isTouching)
				{
					isTouching = false;
					// As on the case lid, LastTouchPoint still holds the previous frame's axes,
					// and only a vertical change of more than 0.5 lights the match.
					Vector2 touchDelta = LastTouchPoint - initTouch;  // Calculate the difference

					if (touchDelta.y > 0.5f || touchDelta.y < -0.5f)  // Swipe up or down detected
						if (!m_hasBurntOut) Light();
					initTouch = Vector2.zero;
					LastTouchPoint = Vector2.zero;
				}

				LastTouchPoint = hand.Input.TouchpadAxes;
			}
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();
			if (m_isLit)
			{
				// burnTimer counts up from the zero that Light sets. BurnOut clears m_isLit, so
				// this branch stops after the frame in which it fires.
				burnTimer += Time.deltaTime;
				if (burnTimer >= BurnDuration)
				{
					BurnOut();
				}

				// Increase the flame size over time until it reaches max size.
				m_flame_cur = Mathf.Lerp(m_flame_cur, m_flame_max, Time.deltaTime * 2f);

				// Update the flame light
				AlloyLight.Intensity = m_flame_cur * (Mathf.PerlinNoise(Time.time * 10f, AlloyLight.transform.position.y) * 0.05f + 0.5f);
			}
			else
			{
				// Reduce the flame size when unlit.
				m_flame_cur = Mathf.Lerp(m_flame_cur, m_flame_min, Time.deltaTime * 7f);
			}

			// Scale is applied every frame, lit or not. At 60 fps the lit ease closes about 3% of
			// the gap to 0.85 per frame, and the unlit ease closes about 12% of the gap to 0.1.
			Flame.localScale = new Vector3(m_flame_cur, m_flame_cur, m_flame_cur);

			// The inverse of the world rotation turns the flame back toward world orientation.
			// Perlin noise then blends it up to about 30% toward a random rotation, which makes
			// the flame sway.
			Quaternion target_rot = Quaternion.Inverse(transform.rotation);
			target_rot = Quaternion.Slerp(target_rot, Random.rotation, Mathf.PerlinNoise(Time.time * 5f, 0) * 0.3f);

			for (int i = 0; i < FlameJoints.Length; i++)
			{
				// Each joint takes its weighted share of that rotation, jittered by up to 0.05,
				// and eases toward it, while its scale jitters by a few percent.
				Quaternion specific_rot = Quaternion.Slerp(Quaternion.identity, target_rot, FlameWeights[i] + Random.Range(-0.05f, 0.05f));
				FlameJoints[i].localScale = new Vector3(Random.Range(0.95f, 1.05f), Random.Range(0.98f, 1.02f), Random.Range(0.95f, 1.05f));
				FlameJoints[i].localRotation = Quaternion.Slerp(FlameJoints[i].localRotation, specific_rot, Time.deltaTime * 6f);
			}

			if (m_isLit)
			{
				// The ray runs from the first flame joint to the last, so its length equals the
				// current flame span and it sweeps with the sway. Trigger colliders are included.
				Vector3 point = FlameJoints[0].position;
				Vector3 direction = (FlameJoints[FlameJoints.Length - 1].position - point);
				if (Physics.Raycast(point, direction.normalized, out m_hit, direction.magnitude, LM_FireDamage, QueryTriggerInteraction.Collide))
				{
					IFVRDamageable damageable = m_hit.collider.gameObject.GetComponent<IFVRDamageable>();
					// Components are looked up on the hit collider first, then on its attached
					// rigidbody's object, so objects whose component sits on the rigidbody root
					// are still found.
					if (damageable == null && m_hit.collider.attachedRigidbody != null)
					{
						damageable = m_hit.collider.attachedRigidbody.gameObject.GetComponent<IFVRDamageable>();
					}

					// This runs on every lit frame in which the ray hits, so damage repeats each
					// frame rather than landing once.
					if (damageable != null)
					{
						Damage damage = new Damage();
						damage.Class = Damage.DamageClass.Melee;
						damage.Dam_Thermal = 50f;
						damage.Dam_TotalEnergetic = 50f;
						damage.point = m_hit.point;
						damage.hitNormal = m_hit.normal;
						damage.strikeDir = transform.forward;
						damageable.Damage(damage);
					}

					FVRIgnitable fvrignitable = m_hit.collider.transform.gameObject.GetComponent<FVRIgnitable>();
					if (fvrignitable == null && m_hit.collider.attachedRigidbody != null)
					{
						fvrignitable = m_hit.collider.attachedRigidbody.gameObject.GetComponent<FVRIgnitable>();
					}

					if (fvrignitable != null)
					{
						FXM.Ignite(fvrignitable, 0.1f);
					}
				}
			}
			// Runs after the lit block in the same frame. destructionTimer only grows while the
			// match is not held.
			if (m_hasBurntOut && !IsHeld)
			{
				destructionTimer += Time.deltaTime;
				// Destroy the matchstick if it's burnt out and not held after a delay.
				if (destructionTimer >= DestructionDelay)
				{
					Destroy(gameObject);
				}
			}
		}

		public override void EndInteraction(FVRViveHand hand)
		{
			base.EndInteraction(hand);
			// Releasing a burnt match restarts the countdown from zero.
			if (m_hasBurntOut)
			{
				// Reset timer when matchstick is released.
				destructionTimer = 0f;
			}
		}

		private void Light()
		{
			if (!m_isLit && !m_hasBurntOut)
			{
				// Random.Range with int bounds excludes the upper bound, so this always emits 2
				// sparks.
				Sparks.Emit(Random.Range(2, 3));
				m_isLit = true;
				burnTimer = 0f; // Reset burn timer when lighting
				Audio_Lighter.PlayOneShot(AudioClip_Strike, 0.3f);
				Flame.gameObject.SetActive(true);
			}
		}

		private void BurnOut()
		{
			m_isLit = false;
			m_hasBurntOut = true;

			// Play extinguish sound
			Audio_Lighter.PlayOneShot(AudioClip_Extinguish, 0.3f);

			// Turn off the flame and mark the matchstick as burnt out
			Flame.gameObject.SetActive(false);
			if (matchstickMeshFilter != null && burntMesh != null)
			{
				matchstickMeshFilter.mesh = burntMesh;
			}

			if (matchstickRenderer != null && burntMaterial != null)
			{
				matchstickRenderer.material = burntMaterial;
			}

			// The count starts fresh at burn-out, so a match that is not held vanishes
			// DestructionDelay seconds later.
			destructionTimer = 0f;
		}
	}
}
