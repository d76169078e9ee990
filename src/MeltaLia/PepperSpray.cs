/*
 * A handheld spray can that sprays particles and spawns PowerUp_Cloud buff clouds where its aim
 * ray lands, and whose inner ball rattles when shaken. UpdateInteraction reads the trigger each
 * frame the spray is held, moves the tip and sets m_isSpraying. FVRUpdate then acts on that flag:
 * it emits particles, raycasts every 0.02 s to place clouds or add gas to a tagged PotatoGun, and
 * plays head, loop and tail sounds when spraying starts or stops. RattleUpdate runs every frame,
 * held or not, and simulates a ball inside a cylinder of RattleRadius and RattleHeight, playing a
 * sound when the ball starts touching a wall.
 */
using FistVR;
using System.Reflection;
using UnityEngine;

namespace MeltaLia
{
    public class PepperSpray : FVRPhysicalObject, IFVRDamageable
    {
        public LayerMask LM_SprayCast;
        [Header("Spray Behaviour")]
        public float SprayDistance = 6f;
        public float SprayAngle = 4f;
        public string Filltag;

        [Header("Cloud Effect (PowerUp_Cloud)")]
        public PowerUp_Cloud PepperCloudPrefab;
        public float SprayCloudSpawnInterval = 0.05f;
        public float PepperCloudRadius = 3f;
        public float PepperCloudLifetime = 1f;
        public bool OverrideCloudParams = true;
        public PowerupType PepperType = PowerupType.Regen;
        public PowerUpIntensity PepperIntensity = PowerUpIntensity.Medium;
        public PowerUpDuration PepperDuration = PowerUpDuration.Short;

        public bool PepperIsPuke = false;
        public bool PepperIsInverted = false;

        /// <summary>
        /// Countdown to the next aim raycast; reset to 0.02 s after each cast, so up to 50 casts
        /// run per second while spraying.
        /// </summary>
        private float m_timeTilCast = 0.02f;

        [Header("FX / Audio")]
        public Transform Tip;
        public Vector2 TipRange;
        public Transform Muzzle;
        public ParticleSystem PSystem_Spray;
        public AudioEvent AudEvent_Head;
        public AudioEvent AudEvent_Tail;
        public AudioEvent AudEvent_Rattle;
        public AudioSource AudSource_Loop;
        public AudioClip AudClip_Spray;

        private bool m_isSpraying;
        private bool m_wasSpraying;
        /// <summary>
        /// Minimum gap between spawned clouds. It only counts down while spraying, so released time
        /// does not build up a backlog.
        /// </summary>
        private float m_timeTilCloudSpawn;

        [Header("Rattle (optional)")]
        public float RattleRadius = 0.02f;
        public float RattleHeight = 0.01f;
        public Transform ballviz;

        /// <summary>
        /// Ball position in the spray's local space, bounded each frame to the cylinder of
        /// RattleRadius by RattleHeight.
        /// </summary>
        private Vector3 m_rattlePos = Vector3.zero;
        private Vector3 m_rattleLastPos = Vector3.zero;
        private Vector3 m_rattleVel = Vector3.zero;

        /// <summary>
        /// True when the ball touched a wall or cap in the latest step. A rattle sound plays only
        /// on the step where it turns true.
        /// </summary>
        private bool m_israttleSide;
        private bool m_wasrattleSide;

        public void Damage(Damage d)
        {
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            // Cleared first on every call, so spraying lasts only for frames in which the trigger
            // is still pressed past the threshold.
            m_isSpraying = false;

            float triggerValue = hand.Input.TriggerFloat;

            // Above 0.05 the tip follows the trigger between TipRange.x and TipRange.y; the spray
            // starts only above 0.25, so a light squeeze moves the tip without spraying.
            if (triggerValue > 0.05f)
            {
                SetAnimatedComponent(Tip, Mathf.Lerp(TipRange.x, TipRange.y, triggerValue), InterpStyle.Translate, Axis.Y);

                if (triggerValue > 0.25f)
                {
                    m_isSpraying = true;
                }
            }
            else
            {
                SetAnimatedComponent(Tip, TipRange.x, InterpStyle.Translate, Axis.Y);
            }
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            SetAnimatedComponent(Tip, TipRange.x, InterpStyle.Translate, Axis.Y);
            m_isSpraying = false;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            RattleUpdate();

            if (m_isSpraying)
            {
                if (PSystem_Spray != null)
                {
                    if (!PSystem_Spray.isPlaying)
                        PSystem_Spray.Play();

                    PSystem_Spray.Emit(8);
                }

                m_timeTilCast -= Time.deltaTime;
                m_timeTilCloudSpawn -= Time.deltaTime;

                if (m_timeTilCast <= 0f)
                {
                    m_timeTilCast = 0.02f;

                    RaycastHit hit;

                    if (Muzzle != null && Physics.Raycast(Muzzle.position, Muzzle.forward, out hit, SprayDistance, LM_SprayCast, QueryTriggerInteraction.Ignore))
                    {
                        if (hit.collider.gameObject.CompareTag(Filltag))
                        {
                            // Each cast that hits a Filltag collider adds 0.01 gas. At one cast
                            // per 0.02 s, that comes to about 0.5 per second of spraying.
                            PotatoGun gun = hit.collider.attachedRigidbody ? hit.collider.attachedRigidbody.gameObject.GetComponent<PotatoGun>() : null;
                            if (gun != null)
                                gun.InsertGas(0.01f);
                        }

                        TrySpawnPepperCloud(hit.point, hit.normal);
                    }
                    else if (Muzzle != null)
                    {
                        // On a miss, the cloud is placed 40% of the range ahead; with the default
                        // 6 m range, that is 2.4 m from the muzzle.
                        TrySpawnPepperCloud(Muzzle.position + Muzzle.forward * (SprayDistance * 0.4f), Muzzle.forward);
                    }
                }
            }

            // Compares against last frame's flag, so the head and tail sounds play once per press
            // and once per release.
            if (m_isSpraying && !m_wasSpraying)
            {
                if (AudEvent_Head != null && Muzzle != null)
                    SM.PlayCoreSound(FVRPooledAudioType.GenericClose, AudEvent_Head, Muzzle.position);

                if (AudSource_Loop != null && AudClip_Spray != null)
                {
                    AudSource_Loop.clip = AudClip_Spray;
                    AudSource_Loop.loop = true;
                    AudSource_Loop.Play();
                }
            }
            else if (!m_isSpraying && m_wasSpraying)
            {
                if (AudEvent_Tail != null && Muzzle != null)
                    SM.PlayCoreSound(FVRPooledAudioType.GenericClose, AudEvent_Tail, Muzzle.position);

                if (AudSource_Loop != null)
                    AudSource_Loop.Stop();
            }

            m_wasSpraying = m_isSpraying;
        }

        /// <summary>
        /// Called on every raycast but throttled by m_timeTilCloudSpawn, so at most one cloud
        /// appears per SprayCloudSpawnInterval.
        /// </summary>
        private void TrySpawnPepperCloud(Vector3 pos, Vector3 forward)
        {
            if (PepperCloudPrefab == null)
                return;

            if (m_timeTilCloudSpawn > 0f)
                return;

            m_timeTilCloudSpawn = SprayCloudSpawnInterval;

            PowerUp_Cloud cloud = Instantiate(
                PepperCloudPrefab,
                pos,
                Quaternion.LookRotation(forward)
            );

            cloud.CloudRadius = PepperCloudRadius;

            // Looks up a public instance field by name and sets it only when the cloud type has
            // one, so a missing field skips the lifetime override.
            FieldInfo lifetimeField = cloud.GetType().GetField("LifetimeSeconds");
            if (lifetimeField != null)
                lifetimeField.SetValue(cloud, PepperCloudLifetime);

            if (OverrideCloudParams)
            {
                cloud.SetParams(
                    PepperType,
                    PepperIntensity,
                    PepperDuration,
                    PepperIsPuke,
                    PepperIsInverted
                );
            }
        }

        /// <summary>
        /// Works in world-space velocity but clamps the ball in local space. If the ball touched a
        /// wall last step, it takes on the body's velocity; otherwise the body's point velocity at
        /// the ball is subtracted, so a shake pushes the ball against the motion. It also adds 0.5
        /// units per second squared of downward velocity.
        /// </summary>
        private void RattleUpdate()
        {
            m_wasrattleSide = m_israttleSide;

            if (m_wasrattleSide)
            {
                m_rattleVel = RootRigidbody.velocity;
            }
            else
            {
                m_rattleVel -= RootRigidbody.GetPointVelocity(transform.TransformPoint(m_rattlePos)) * Time.deltaTime;
            }

            m_rattleVel += Vector3.up * -1f * 0.5f * Time.deltaTime;

            Vector3 localVel = transform.InverseTransformDirection(m_rattleVel);
            m_rattlePos += localVel * Time.deltaTime;

            float newY = m_rattlePos.y;
            Vector2 xz = new Vector2(m_rattlePos.x, m_rattlePos.z);
            m_israttleSide = false;

            float radialDistance = xz.magnitude;

            // With RattleRadius 0.02 and the ball at 0.025 out, the 0.005 overshoot is clamped off
            // and also taken from Y: a Y of 0.004 becomes -0.001. The radial part of the velocity
            // is removed, so the ball slides along the wall.
            if (radialDistance > RattleRadius)
            {
                float wallGap = RattleRadius - radialDistance;
                xz = Vector3.ClampMagnitude(xz, RattleRadius);
                newY += wallGap * Mathf.Sign(newY);
                localVel = Vector3.ProjectOnPlane(localVel, new Vector3(xz.x, 0f, xz.y));
                m_israttleSide = true;
            }

            if (Mathf.Abs(newY) > RattleHeight)
            {
                newY = RattleHeight * Mathf.Sign(newY);
                localVel.y = 0f;
                m_israttleSide = true;
            }

            m_rattlePos = new Vector3(xz.x, newY, xz.y);
            m_rattleVel = transform.TransformDirection(localVel);

            if (ballviz != null)
                ballviz.localPosition = m_rattlePos;

            if (m_israttleSide && !m_wasrattleSide)
            {
                // The sound strength depends on how far the ball moved this step: a 0.0025 move
                // with a 0.02 radius gives 0.5, which plays at volume 0.2.
                float strength = Mathf.Clamp(4f * (Vector3.Distance(m_rattlePos, m_rattleLastPos) / RattleRadius), 0f, 1f);

                if (AudEvent_Rattle != null)
                {
                    SM.PlayCoreSoundOverrides(
                        FVRPooledAudioType.ImpactMedium,
                        AudEvent_Rattle,
                        !ballviz ? transform.position : ballviz.position,
                        new Vector2(strength * 0.4f, strength * 0.4f),
                        new Vector2(1f, 1f)
                    );
                }
            }

            m_rattleLastPos = m_rattlePos;
        }
    }
}
