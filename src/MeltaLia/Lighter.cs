/*
 * A handheld lighter that toggles every time it is struck. In streamlined mode either face button
 * strikes it; otherwise a vertical touchpad swipe in either direction does. Each strike flips it
 * between lit and out, with sound. FVRUpdate animates the flame and, while the lighter is lit,
 * burns and ignites whatever lies along the flame every frame.
 */
using System;
using UnityEngine;
using FistVR;

namespace MeltaLia {
    public class Lighter : FVRPhysicalObject
    {
        public Transform Flame;
        public AudioSource Audio_Lighter;
        public AudioClip AudioClip_Strike;
        public AudioClip AudioClip_Extinguish;
        public Transform[] FlameJoints;
        public float[] FlameWeights;
        public ParticleSystem Sparks;
        public AlloyAreaLight AlloyLight;
        public LayerMask LM_FireDamage;

        private bool m_isLit;
        private RaycastHit m_hit;
        private float m_flame_min = 0.1f;
        private float m_flame_max = 0.85f;
        private float m_flame_cur = 0.1f;

        // Touchpad swipe detection state
        private Vector2 initTouch = Vector2.zero;
        private bool isTouching = false;
        /// <summary>
        /// LastTouchPoint holds the previous frame's axes, so at touch-up the swipe is measured to
        /// the last position seen while touching.
        /// </summary>
        private Vector2 LastTouchPoint = Vector2.zero;

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.BYButtonDown || hand.Input.AXButtonDown)
                {
                    Light();
                }
                return;
            }

            // Non-streamlined mode: manual touchpad swipe detection
            if (hand.Input.TouchpadTouched && !isTouching && hand.Input.TouchpadAxes != Vector2.zero)
            {
                isTouching = true;
                initTouch = hand.Input.TouchpadAxes;
            }

            if (hand.Input.TouchpadTouchUp && isTouching)
            {
                isTouching = false;
                float verticalDiff = (LastTouchPoint - initTouch).y;

                // Either direction counts. A swipe from y = -0.3 to 0.4 gives 0.7 and toggles,
                // while one from 0.2 to -0.1 gives -0.3 and does nothing.
                if (verticalDiff > 0.5f || verticalDiff < -0.5f)
                {
                    Light();
                }

                initTouch = Vector2.zero;
                LastTouchPoint = Vector2.zero;
            }

            // This is written after the touch-up check, so that check sees the previous frame's
            // position.
            LastTouchPoint = hand.Input.TouchpadAxes;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            if (m_isLit)
            {
                // The flame grows at rate 2 per second toward 0.85 and shrinks at 7 per second
                // toward 0.1. Intensity is written only while the lighter is lit and comes out at
                // about 0.5 to 0.55 times the flame scale.
                m_flame_cur = Mathf.Lerp(m_flame_cur, m_flame_max, Time.deltaTime * 2f);
                AlloyLight.Intensity = m_flame_cur * (Mathf.PerlinNoise(Time.time * 10f, this.AlloyLight.transform.position.y) * 0.05f + 0.5f);
            }
            else
            {
                m_flame_cur = Mathf.Lerp(m_flame_cur, m_flame_min, Time.deltaTime * 7f);
            }
            
            Flame.localScale = new Vector3(m_flame_cur, m_flame_cur, m_flame_cur);

            // Flicker animation for flame joints
            Quaternion target_rot = Quaternion.Inverse(transform.rotation);
            // The inverse world rotation makes the weighted joints lean against the lighter's
            // tilt. A noise-weighted slerp of up to about 0.3 toward a random rotation adds
            // flicker.
            target_rot = Quaternion.Slerp(target_rot, UnityEngine.Random.rotation, Mathf.PerlinNoise(Time.time * 5f, 0f) * 0.3f);

            // FlameWeights needs at least as many entries as FlameJoints.
            for (int i = 0; i < FlameJoints.Length; i++)
            {
                Quaternion specific_rot = Quaternion.Slerp(Quaternion.identity, target_rot, FlameWeights[i] + UnityEngine.Random.Range(-0.05f, 0.05f));
                FlameJoints[i].localScale = new Vector3(UnityEngine.Random.Range(0.95f, 1.05f), UnityEngine.Random.Range(0.98f, 1.02f), UnityEngine.Random.Range(0.95f, 1.05f));
                FlameJoints[i].localRotation = Quaternion.Slerp(FlameJoints[i].localRotation, specific_rot, Time.deltaTime * 6f);
            }

            // Burn raycast logic
            if (m_isLit)
            {
                // Only colliders crossing the segment from the first joint to the last are hit.
                // Damage repeats every frame while the hit persists.
                Vector3 start = FlameJoints[0].position;
                Vector3 end = FlameJoints[FlameJoints.Length - 1].position;
                Vector3 direction = end - start;

                if (Physics.Raycast(start, direction.normalized, out m_hit, direction.magnitude, LM_FireDamage, QueryTriggerInteraction.Collide))
                {
                    // The component is looked up on the collider first, then on its attached
                    // rigidbody's object.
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

        private void Light()
        {
            // There is no failure path: the first strike always lights. Sparks are emitted only
            // when lighting, not when putting the flame out.
            if (!m_isLit)
            {
                // Ignite!
                Sparks.Emit(UnityEngine.Random.Range(2, 3));
                m_isLit = true;
                
                // Play strike sound effect
                Audio_Lighter.PlayOneShot(AudioClip_Strike, 0.3f);
                Flame.gameObject.SetActive(true);
            }
            else
            {
                // Extinguish!
                m_isLit = false;
                
                // Play extinguish sound effect
                Audio_Lighter.PlayOneShot(AudioClip_Extinguish, 0.3f);
                Flame.gameObject.SetActive(false);
            }
        }
    }
}
