/*
 * Models a strike-to-light flare made of a body and a removable head. Grabbing the head detaches
 * it: it is unparented, made physical, its collisions with the strike area are restored, and a
 * timer starts that later re-attaches it. Head collisions and trigger entries arrive through
 * TryStrikeFromHead, which checks the state, the arm delay and the speed before Strike counts a
 * hit. When the count reaches a randomly rolled target, Ignite turns on the burn effects, destroys
 * the head and starts a lifetime coroutine that burns out and then destroys the body.
 */
using System.Collections;
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class FlareBody : FVRPhysicalObject
    {
        [Header("Flare Parts")]
        public GameObject FlareHead;
        public Transform HeadAttachPoint;
        public Collider StrikeArea;

        [Header("Ignition")]
        public int MinStrikesToIgnite = 2;
        public int MaxStrikesToIgnite = 5;
        /// <summary>
        /// Minimum seconds between counted strikes, checked in Strike against m_lastStrikeTime.
        /// </summary>
        public float StrikeCooldown = 0.2f;

        [Header("Strike Force")]
        public float MinStrikeSpeed = 1.2f;

        [Header("Strike Timing")]
        public float StrikeArmDelay = 0.2f;

        [Header("Return")]
        public float ReturnHeadDelay = 2f;
        public int StrikeParticlesPerHit = 1;

        [Header("Strike Effects")]
        public ParticleSystem StrikeParticles;
        public AudioSource StrikeSound;

        [Header("Effects")]
        public GameObject FlareEffectsRoot;
        public ParticleSystem FlareParticles;
        public Light FlareLight;
        public AudioSource IgniteSound;
        public AudioSource BurnLoopSound;

        [Header("Lifetime")]
        public float FlareLifetime = 20f;
        public AudioSource DieSound;

        [Header("Debug")]
        public bool EnableDebug = false;

        private int m_strikeCount = 0;
        /// <summary>
        /// The initial 3 is always replaced by the roll in Awake.
        /// </summary>
        private int m_strikesRequired = 3;

        private bool m_isHeadAttached = true;
        private bool m_isIgnited = false;

        /// <summary>
        /// Starting at -1 lets the first strike pass the cooldown for any StrikeCooldown up to 1
        /// second plus the elapsed time.
        /// </summary>
        private float m_lastStrikeTime = -1f;
        private float m_nextStrikeAllowedTime = 0f;
        private Coroutine m_lifetimeCoroutine;
        private Coroutine m_returnCoroutine;
        /// <summary>
        /// Parallel to m_headColliders: index i holds the isTrigger flag collider i had when the
        /// array was built.
        /// </summary>
        private bool[] m_headOrigIsTrigger;
        // Cache of all colliders on the head (built by CacheHeadComponents)
        private System.Collections.Generic.List<Collider> m_headColliders = new System.Collections.Generic.List<Collider>();

        // Cached head physics/velocity state
        private Rigidbody m_headRigidbody;
        /// <summary>
        /// Last position and time sample of the head, used by GetHeadVelocity to estimate speed by
        /// finite difference.
        /// </summary>
        private Vector3 m_lastHeadPos;
        private float m_lastHeadTime;

        public override void Awake()
        {
            base.Awake();

            // Parents the head and marks its colliders as triggers that ignore StrikeArea, so the
            // flare starts assembled.
            AttachHead();
            ForceStopParticles(StrikeParticles);
            ForceStopParticles(FlareParticles);

            if (FlareEffectsRoot != null)
                FlareEffectsRoot.SetActive(false);
            else if (FlareLight != null)
                FlareLight.enabled = false;

            if (BurnLoopSound != null)
                BurnLoopSound.Stop();

            int min = Mathf.Min(MinStrikesToIgnite, MaxStrikesToIgnite);
            int maxInc = Mathf.Max(MinStrikesToIgnite, MaxStrikesToIgnite);
            // The int overload of Random.Range excludes its upper bound, hence +1; Min 2 and Max 5
            // give Range(2, 6), which yields 2 to 5.
            m_strikesRequired = Random.Range(min, maxInc + 1);
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            // Resamples the head every frame while it is detached, so a velocity estimate spans
            // about one frame.
            if (!m_isHeadAttached && FlareHead != null)
            {
                m_lastHeadPos = FlareHead.transform.position;
                m_lastHeadTime = Time.time;
            }
        }

        // ====== ARM ACTIONS ======
        public void DetachHead()
        {
            // Only detach if currently attached
            if (!m_isHeadAttached)
                return;

            // The flag is set before unparenting because clearing the parent makes FlareHead call
            // DetachHead again, and that nested call must return early.
            m_isHeadAttached = false;

            // Cache head components so collisions aren't ignored by the "attached state" code
            CacheHeadComponents();
            // Passing false re-enables collision with StrikeArea and restores each collider's
            // original trigger flag, which makes strikes possible.
            SetHeadStrikeCollision(false);

            if (FlareHead != null)
            {
                FlareHead.transform.parent = null;
                // Non-kinematic so physics and the hand can move the freed head.
                if (m_headRigidbody != null) m_headRigidbody.isKinematic = false;

                // Seeds the velocity sample at the release point, so the first estimate does not
                // span the attached period.
                m_lastHeadPos = FlareHead.transform.position;
                m_lastHeadTime = Time.time;
            }

            // Strikes are blocked until this time, measured from the moment of detaching.
            m_nextStrikeAllowedTime = Time.time + StrikeArmDelay;
            // Replaces any return timer that is already running.
            StartReturnTimer();
        }

        public void AttachHead()
        {
            // The flag is set even when FlareHead or HeadAttachPoint is missing and no reparenting
            // takes place.
            m_isHeadAttached = true;

            // Stop any auto-return while attached
            if (m_returnCoroutine != null)
            {
                StopCoroutine(m_returnCoroutine);
                m_returnCoroutine = null;
            }

            if (FlareHead != null && HeadAttachPoint != null)
            {
                CacheHeadComponents();

                if (m_headRigidbody != null)
                {
                    // Kinematic with zeroed velocities so the parented head follows the attach
                    // point without drifting.
                    m_headRigidbody.isKinematic = true;
                    m_headRigidbody.velocity = Vector3.zero;
                    m_headRigidbody.angularVelocity = Vector3.zero;
                }

                // Ignores StrikeArea and forces triggers while the head is parented.
                SetHeadStrikeCollision(true);

                FlareHead.transform.parent = HeadAttachPoint;
                FlareHead.transform.localPosition = Vector3.zero;
                FlareHead.transform.localRotation = Quaternion.identity;

                // Link the head script back to this body
                FlareHead head = FlareHead.GetComponent<FlareHead>();
                // Gives the head its owner, so its grab and collision callbacks reach this body.
                if (head != null)
                    head.Body = this;
            }
        }

        // ====== HEAD STRIKES ======
        private void StartReturnTimer()
        {
            // Keeps at most one return coroutine running.
            if (m_returnCoroutine != null)
                StopCoroutine(m_returnCoroutine);

            m_returnCoroutine = StartCoroutine(ReturnHeadCoroutine());
        }

        // Called by FlareHead (preferred) when the head collides with the strike area.
        public void TryStrikeFromHead(Collider headStrikeCollider, Collision col)
        {
            // Strikes count only while the head is off the body and the flare is unlit.
            if (m_isIgnited || m_isHeadAttached)
            {
                DebugLog("Blocked: ignited/head attached.");
                return;
            }

            if (Time.time < m_nextStrikeAllowedTime)
            {
                DebugLog("Strike gated by arm delay.");
                return;
            }

            if (StrikeArea == null || headStrikeCollider == null || col == null)
            {
                DebugLog("Missing strike refs.");
                return;
            }

            // Looks for a contact pairing the head's strike collider with StrikeArea; both sides
            // are checked because either may be reported as thisCollider.
            for (int i = 0; i < col.contacts.Length; i++)
            {
                ContactPoint cp = col.contacts[i];

                bool thisIsHead = (cp.thisCollider == headStrikeCollider || cp.otherCollider == headStrikeCollider);
                bool thisIsBody = (cp.thisCollider == StrikeArea || cp.otherCollider == StrikeArea);

                if (thisIsHead && thisIsBody)
                {
                    float speed = col.relativeVelocity.magnitude;
                    if (speed >= MinStrikeSpeed)
                    {
                        Strike(cp.point);
                    }
                    else
                    {
                        DebugLog("Speed too low: " + speed.ToString("F2"));
                    }
                    // Returns on the first matching contact, so one collision yields at most one
                    // Strike.
                    return;
                }
            }

            DebugLog("No valid head/body strike in contacts.");
        }

        // Optional fallback if something can't resolve a Collision object:
        public void TryStrikeFromHead(Collider headStrikeCollider, Collider other)
        {
            if (m_isIgnited || m_isHeadAttached)
            {
                DebugLog("Blocked: ignited/head attached.");
                return;
            }

            if (Time.time < m_nextStrikeAllowedTime)
            {
                DebugLog("Strike gated by arm delay.");
                return;
            }

            if (StrikeArea == null || headStrikeCollider == null || other == null)
            {
                DebugLog("Missing strike refs.");
                return;
            }

            // Other colliders return silently. A trigger has no relative velocity, so the speed is
            // estimated instead.
            if (other == StrikeArea)
            {
                float speed = GetTriggerStrikeSpeed(other);
                if (speed >= MinStrikeSpeed)
                {
                    // Uses the point on StrikeArea nearest the head collider as the impact point
                    // for the spark particles.
                    Vector3 point = other.ClosestPoint(headStrikeCollider.transform.position);
                    Strike(point);
                }
                else
                {
                    DebugLog("Trigger speed too low: " + speed.ToString("F2"));
                }
            }
        }

        private float GetTriggerStrikeSpeed(Collider other)
        {
            // Relative speed is the head's estimated velocity minus the velocity of the rigidbody
            // other belongs to, or zero if it has none. With a still body and a head that moved
            // 0.05 in 0.02 s, the speed is 2.5, which passes the default 1.2.
            Rigidbody otherRb = other.attachedRigidbody;
            Vector3 otherVel = (otherRb != null) ? otherRb.velocity : Vector3.zero;

            Vector3 headVel = GetHeadVelocity();
            return (headVel - otherVel).magnitude;
        }

        private Vector3 GetHeadVelocity()
        {
            if (FlareHead == null) return Vector3.zero;

            float dt = Time.time - m_lastHeadTime;
            // Returns zero when the sample was already taken at the current Time.time.
            if (dt <= 0f) return Vector3.zero;

            // For example, a move of 0.03 over dt 0.01 gives a speed of 3.
            Vector3 vel = (FlareHead.transform.position - m_lastHeadPos) / dt;

            // Update cache here (FVRUpdate also updates while detached; both are fine)
            m_lastHeadPos = FlareHead.transform.position;
            m_lastHeadTime = Time.time;

            return vel;
        }

        // ====== STRIKE LOGIC ======
        private void Strike(Vector3 impactPoint)
        {
            // Hits inside the cooldown are dropped entirely and are not counted.
            if (Time.time - m_lastStrikeTime < StrikeCooldown) return;

            m_lastStrikeTime = Time.time;
            m_strikeCount++;

            PlayStrikeParticles(impactPoint);

            if (StrikeSound != null)
            {
                StrikeSound.gameObject.SetActive(true); // defensive
                StrikeSound.Play();
            }

            // With a target of 3, the third counted hit ignites.
            if (m_strikeCount >= m_strikesRequired)
            {
                Ignite();
            }
        }

        private void PlayStrikeParticles(Vector3 impactPoint)
        {
            if (StrikeParticles == null) return;

            StrikeParticles.gameObject.SetActive(true); // defensive
            StrikeParticles.transform.position = impactPoint;
            // Clears the previous burst, so each hit shows only its own sparks at the new point.
            StrikeParticles.Clear(true);

            // Emits at least one particle even if StrikeParticlesPerHit is zero or negative.
            int amt = Mathf.Max(1, StrikeParticlesPerHit);
            StrikeParticles.Emit(amt);
        }

        private void Ignite()
        {
            // Set first, so later strike attempts are blocked at once.
            m_isIgnited = true;

            if (FlareEffectsRoot != null)
            {
                FlareEffectsRoot.SetActive(true);
            }
            else
            {
                ForcePlayParticles(FlareParticles);
                if (FlareLight != null)
                {
                    FlareLight.gameObject.SetActive(true);
                    FlareLight.enabled = true;
                }
            }

            if (IgniteSound != null)
            {
                IgniteSound.gameObject.SetActive(true);
                IgniteSound.Play();
            }

            if (BurnLoopSound != null)
            {
                BurnLoopSound.gameObject.SetActive(true);
                BurnLoopSound.loop = true;
                BurnLoopSound.Play();
            }

            // The head is always detached here, because strikes need it off the body, so only the
            // loose head is destroyed.
            if (FlareHead != null)
                Destroy(FlareHead);

            if (m_lifetimeCoroutine != null)
                StopCoroutine(m_lifetimeCoroutine);

            m_lifetimeCoroutine = StartCoroutine(FlareLifeCoroutine());
        }

        private IEnumerator FlareLifeCoroutine()
        {
            yield return new WaitForSeconds(FlareLifetime);

            if (BurnLoopSound != null)
                BurnLoopSound.Stop();

            if (DieSound != null)
                DieSound.Play();

            if (FlareEffectsRoot != null)
            {
                FlareEffectsRoot.SetActive(false);
            }
            else
            {
                ForceStopParticles(FlareParticles);
                if (FlareLight != null)
                    FlareLight.enabled = false;
            }

            // Waits for the length of the die sound's clip before destroying, or for no time at
            // all if there is no clip.
            float waitLeft = (DieSound != null && DieSound.clip != null) ? DieSound.clip.length : 0f;

            while (waitLeft > 0f)
            {
                // Grabbing cancels the rest of the countdown, and the body is destroyed as soon as
                // it is released. For example, with a 1.5 s clip, after 0.5 s unheld and then a
                // grab, destruction comes on release.
                if (IsHeld)
                {
                    waitLeft = 0f;
                    while (IsHeld) yield return null;
                }
                else
                {
                    waitLeft -= Time.deltaTime;
                    yield return null;
                }
            }

            Destroy(gameObject);
        }

        private IEnumerator ReturnHeadCoroutine()
        {
            yield return new WaitForSeconds(ReturnHeadDelay);

            // Rechecked after the delay, because the flare may have ignited or the head may have
            // been re-attached meanwhile.
            if (m_isIgnited || FlareHead == null || m_isHeadAttached)
                yield break;

            FlareHead head = FlareHead.GetComponent<FlareHead>();
            if (head == null)
                yield break;

            // Wait until head is not held
            while (head.IsHeld)
            {
                // Checked each frame, so ignition or re-attachment while the head is held ends the
                // wait.
                if (m_isIgnited || FlareHead == null || m_isHeadAttached)
                    yield break;

                yield return null;
            }

            // ReturnToBody checks the head's held state again and then calls AttachHead.
            head.ReturnToBody();
        }

        private void ForcePlayParticles(ParticleSystem ps)
        {
            if (ps == null) return;

            ps.gameObject.SetActive(true);
            // Clears leftover particles first, so the burn starts fresh; true applies it to child
            // systems too.
            ps.Clear(true);
            ps.Play(true);
        }

        private void ForceStopParticles(ParticleSystem ps)
        {
            if (ps == null) return;
            // Stops the system and its children and removes live particles at once.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        // Call this before changing the head's parenting when attaching or detaching
        private void CacheHeadComponents()
        {
            // Rebuilt on every call; FlareHead null leaves empty caches, so SetHeadStrikeCollision
            // does nothing.
            m_headColliders.Clear();

            if (FlareHead == null)
            {
                m_headRigidbody = null;
                m_headOrigIsTrigger = null;
                return;
            }

            // Cache ALL colliders on the head (including children)
            m_headColliders.AddRange(FlareHead.GetComponentsInChildren<Collider>(true));

            // Cache head rigidbody (optional)
            m_headRigidbody = FlareHead.GetComponent<Rigidbody>();

            // Rebuild cache array if the collider count changed
            if (m_headOrigIsTrigger == null || m_headOrigIsTrigger.Length != m_headColliders.Count)
            {
                if (m_headColliders.Count > 0)
                {
                    m_headOrigIsTrigger = new bool[m_headColliders.Count];
                    for (int i = 0; i < m_headColliders.Count; i++)
                    {
                        Collider c = m_headColliders[i];
                        m_headOrigIsTrigger[i] = c != null && c.isTrigger;
                    }
                }
                else
                {
                    m_headOrigIsTrigger = null;
                }
            }
        }

        // Toggle collisions between head colliders and StrikeArea, and force triggers while parented
        private void SetHeadStrikeCollision(bool ignore)
        {
            // Passing true ignores StrikeArea and forces triggers; passing false re-enables
            // collision and restores the saved flags.
            if (m_headColliders == null || m_headColliders.Count == 0) return;

            for (int i = 0; i < m_headColliders.Count; i++)
            {
                Collider c = m_headColliders[i];
                if (c == null) continue;

                // Apply to all head colliders, not just one
                if (StrikeArea != null)
                {
                    Physics.IgnoreCollision(c, StrikeArea, ignore);
                }

                // While parented, force triggers so the head can’t shove the body around.
                // When detached, restore the original trigger state.
                if (ignore)
                {
                    c.isTrigger = true;
                }
                else
                {
                    // A collider without a saved entry keeps its current trigger state.
                    if (m_headOrigIsTrigger != null && i < m_headOrigIsTrigger.Length)
                        c.isTrigger = m_headOrigIsTrigger[i];
                }
            }
        }

        private void DebugLog(string msg)
        {
            // Logs only when EnableDebug is set, so the call is cheap in normal play.
            if (!EnableDebug) return;
            Debug.Log("[FlareBody] " + msg);
        }
    }
}
