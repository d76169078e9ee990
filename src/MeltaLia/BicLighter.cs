/*
 * A handheld lighter whose strike can fail. An A/X press in streamlined mode, or a downward
 * touchpad swipe otherwise, calls TryLight, which either puts the flame out or lights it on a
 * random roll whose odds rise after each failed strike. Each FVRUpdate grows or shrinks the flame
 * and flickers its joints. While it is lit, a ray along the flame also damages and ignites
 * whatever it touches.
 */
using System;
using UnityEngine;
using FistVR;

namespace MeltaLia {
    public class BicLighter : FVRPhysicalObject
    {
        public Transform Flame;
        public AudioSource Audio_Lighter;
        public AudioClip AudioClip_Strike;
        public Transform[] FlameJoints;
        public float[] FlameWeights;
        public ParticleSystem Sparks;
        public AlloyAreaLight AlloyLight;
        public LayerMask LM_FireDamage;

        [Header("Lighting Chance")]
        [Range(0f, 1f)]
        public float LightChance = 0.5f;
        /// <summary>
        /// Current odds that a strike lights. It starts at LightChance in Awake and is set back to
        /// it whenever the lighter lights or goes out.
        /// </summary>
        private float currentChance;

        private bool m_isLit;
        private RaycastHit m_hit;
        private float m_flame_min = 0.1f;
        private float m_flame_max = 0.85f;
        private float m_flame_cur = 0.1f;

        // Touchpad swipe detection state
        private Vector2 initTouch = Vector2.zero;
        private bool isTouching = false;
        /// <summary>
        /// LastTouchPoint holds the previous frame's axes, so at touch-up the swipe is measured
        /// from initTouch to the last position seen while touching.
        /// </summary>
        private Vector2 LastTouchPoint = Vector2.zero;

        public override void Awake()
        {
            base.Awake();
            currentChance = LightChance;
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.AXButtonDown)
                {
                    TryLight();
                }
                return;
            }

            // Non-streamlined mode: Manual touchpad swipe detection
            if (hand.Input.TouchpadTouched && !isTouching && hand.Input.TouchpadAxes != Vector2.zero)
            {
                isTouching = true;
                initTouch = hand.Input.TouchpadAxes;
            }

            if (hand.Input.TouchpadTouchUp && isTouching)
            {
                isTouching = false;
                float verticalDiff = (LastTouchPoint - initTouch).y;

                // Downward swipe strikes the lighter
                if (verticalDiff < -0.5f)
                {
                    TryLight();
                }

                initTouch = Vector2.zero;
                LastTouchPoint = Vector2.zero;
            }

            // This is written after the touch-up check, so that check uses the previous frame's
            // position.
            LastTouchPoint = hand.Input.TouchpadAxes;
        }

        private void TryLight()
        {
            // Sparks are emitted on every call, including when the flame is being put out.
            Sparks.Emit(UnityEngine.Random.Range(2, 3));

            if (!m_isLit)
            {
                // Attempt to ignite based on random chance
                if (UnityEngine.Random.value < currentChance)
                {
                    // SUCCESS: Ignite lighter
                    m_isLit = true;
                    
                    // Play ignite strike sound effect
                    Audio_Lighter.PlayOneShot(AudioClip_Strike, 0.3f);
                    Flame.gameObject.SetActive(true);

                    // Reset chance for next time
                    currentChance = LightChance;
                }
                else
                {
                    // FAILURE: Failed spark!
                    // Play ignite strike sound effect (small spark click)
                    Audio_Lighter.PlayOneShot(AudioClip_Strike, 0.3f);
                    
                    // Increase chance by 10%, capped at 100%
                    currentChance += 0.1f;
                    currentChance = Mathf.Clamp01(currentChance);
                }
            }
            else
            {
                // SUCCESS: Extinguish it (or turn it off)
                m_isLit = false;
                Flame.gameObject.SetActive(false);
                
                // Reset chance
                currentChance = LightChance;
            }
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            // Animate flame volumetric scale
            if (m_isLit)
            {
                // The flame scale eases toward its target. It closes the gap at 2 per second while
                // lit and at 7 per second while unlit, so it shrinks about 3.5 times faster than
                // it grows. Light intensity is written only while the lighter is lit.
                m_flame_cur = Mathf.Lerp(m_flame_cur, m_flame_max, Time.deltaTime * 2f);
                // Intensity is the flame scale times a Perlin-driven factor of roughly 0.5 to
                // 0.55.
                AlloyLight.Intensity = m_flame_cur * (Mathf.PerlinNoise(Time.time * 10f, this.AlloyLight.transform.position.y) * 0.05f + 0.5f);
            }
            else
            {
                m_flame_cur = Mathf.Lerp(m_flame_cur, m_flame_min, Time.deltaTime * 7f);
            }
            
            Flame.localScale = new Vector3(m_flame_cur, m_flame_cur, m_flame_cur);

            // Flicker animation for flame joints
            Quaternion target_rot = Quaternion.Inverse(transform.rotation);
            // Starting from the inverse of the lighter's world rotation lets the weighted joints
            // lean against its tilt. A noise-weighted slerp of up to about 0.3 toward a random
            // rotation adds jitter.
            target_rot = Quaternion.Slerp(target_rot, UnityEngine.Random.rotation, Mathf.PerlinNoise(Time.time * 5f, 0f) * 0.3f);

            // FlameWeights needs at least as many entries as FlameJoints.
            for (int i = 0; i < FlameJoints.Length; i++)
            {
                Quaternion specific_rot = Quaternion.Slerp(Quaternion.identity, target_rot, FlameWeights[i] + UnityEngine.Random.Range(-0.05f, 0.05f));
                FlameJoints[i].localScale = new Vector3(UnityEngine.Random.Range(0.95f, 1.05f), UnityEngine.Random.Range(0.98f, 1.02f), UnityEngine.Random.Range(0.95f, 1.05f));
                FlameJoints[i].localRotation = Quaternion.Slerp(FlameJoints[i].localRotation, specific_rot, Time.deltaTime * 6f);
            }

            // Burn raycast logic along flame layered sections
            if (m_isLit)
            {
                // The ray runs from the first flame joint to the last, so only colliders crossing
                // that segment burn. The Collide option lets trigger colliders be hit too.
                Vector3 start = FlameJoints[0].position;
                Vector3 end = FlameJoints[FlameJoints.Length - 1].position;
                Vector3 direction = end - start;

                if (Physics.Raycast(start, direction.normalized, out m_hit, direction.magnitude, LM_FireDamage, QueryTriggerInteraction.Collide))
                {
                    // The component is looked up on the hit collider first and then on its
                    // rigidbody's object. Damage repeats every frame the ray keeps hitting.
                    IFVRDamageable damageable = m_hit.collider.gameObject.GetComponent<IFVRDamageable>();
                    if (damageable == null && m_hit.collider.attachedRigidbody != null)
                    {
                        damageable = m_hit.collider.attachedRigidbody.gameObject.GetComponent<IFVRDamageable>();
                    }
                    
                    if (damageable != null)
                    {
                        Damage d = new Damage();
                        d.Class = Damage.DamageClass.Melee;
                        d.Dam_Thermal = 50f;
                        d.Dam_TotalEnergetic = 50f;
                        d.point = m_hit.point;
                        d.hitNormal = m_hit.normal;
                        d.strikeDir = transform.forward;
                        damageable.Damage(d);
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
        }
    }
}
