/*
 * Runs a bow that can launch any held physics object, with extra handling when that object is an
 * Arrow. A held, non-kinematic object that touches the basket collider or a trigger is mounted,
 * and collisions between it and the bow are switched off. LateUpdate then pulls Basket back from
 * Centroid along the firing axis by the hand's draw and snaps a loaded arrow's nock to it.
 * FVRFixedUpdate gives haptics while the object is held. On release it turns draw distance into
 * launch speed through a power curve, arms grenades, fires, and calls ReleaseSlungState. That call
 * starts a 0.25 s cooldown that blocks remounting; once the cooldown ends, collisions with the
 * released object are restored.
 */
using UnityEngine;
using FistVR;

public class Shortbow : FVRFireArm
{
    [Tooltip("Transform representing the string nock and draw point.")]
    public Transform Basket;

    [Tooltip("Transform representing the rest position of the string on the riser.")]
    public Transform Centroid;

    [Tooltip("Transform anchor at the upper limb tip.")]
    public Transform String_Top;

    [Tooltip("Transform anchor at the lower limb tip.")]
    public Transform String_Bottom;

    [Tooltip("Transform marking the arrow shelf or rest for forward alignment.")]
    public Transform ArrowRest;

    [Tooltip("LineRenderer used to render the continuous bowstring across Top, Basket, and Bottom.")]
    public LineRenderer BowStringLine;

    [Tooltip("Collider trigger where projectiles or arrows are nocked.")]
    public Collider Col_Basket;

    [Tooltip("Upper bow collision object disabled during draw to avoid collision bugs.")]
    public GameObject ColGO_Upper;

    [Tooltip("Basket collision object disabled while drawing.")]
    public GameObject ColGO_Basket;

    [Tooltip("Audio played when mounting or nocking a projectile.")]
    public AudioEvent AudEvent_Mount;

    [Tooltip("Audio played when the string is released.")]
    public AudioEvent AudEvent_Fire;

    [Tooltip("Local axis representing the forward firing direction of the bow. Default is +Z (0,0,1).")]
    public Vector3 FireDirection = new Vector3(0f, 0f, 1f);

    [Tooltip("Maximum draw distance in meters from the rest position.")]
    public float MaxSlingDistance = 0.65f;

    [Tooltip("Maximum velocity imparted when drawn to full extension.")]
    public float MaxSlingVel = 55f;

    [Tooltip("Power curve exponent governing draw power ramping.")]
    public float PowerCurveExponent = 2f;

    [Tooltip("If true, automatically arms pinned and capped grenades when launched from the bow.")]
    public bool AutoArmExplosives = true;

    [Tooltip("If true, releasing an arrow with palmed arrows fires all of them simultaneously in a cinematic volley.")]
    public bool MultishotPalmedArrows = true;

    [Tooltip("Horizontal angle spread between arrows when performing a multishot.")]
    public float MultishotSpreadAngle = 3.5f;

    /// <summary>
    /// Object currently on the string. While it is null the basket rests at Centroid and mounting
    /// is allowed.
    /// </summary>
    private FVRPhysicalObject m_slungObject;
    private bool m_isArrowLoaded = false;
    private Arrow m_loadedArrow;
    private FVRViveHand m_drawingHand;
    /// <summary>
    /// Counts down by the fixed step after a release. While it is above zero, no object can mount.
    /// </summary>
    private float m_mountCooldown = 0f;
    /// <summary>
    /// Reused buffer for the three string points: top tip, basket, bottom tip.
    /// </summary>
    private Vector3[] m_linePositions = new Vector3[3];
    /// <summary>
    /// Last released object, kept until the cooldown ends so its ignored collisions with the bow
    /// can be turned back on.
    /// </summary>
    private FVRPhysicalObject m_releasedObject;

    public override void Start()
    {
        base.Start();

        // Detach Centroid from Basket hierarchy to preserve its true original world position independently
        if (Centroid != null && Basket != null)
        {
            if (Centroid.IsChildOf(Basket))
            {
                // Centroid is read every frame as the fixed rest point. If it stayed a child of
                // Basket it would move whenever Basket is moved, and the draw would have no stable
                // reference.
                Centroid.SetParent(this.transform);
            }

            Basket.position = Centroid.position;
            // At rest the basket faces forward, while during a draw LateUpdate turns it to face
            // -fireDir.
            Basket.rotation = Quaternion.LookRotation(GetBowForward(), transform.up);
        }

        if (BowStringLine != null)
        {
            BowStringLine.positionCount = 3;
        }

        UpdateBowStrings();
    }

    public Vector3 GetBowForward()
    {
        Vector3 localFire = FireDirection.sqrMagnitude > 0.001f ? FireDirection.normalized : Vector3.forward;
        return transform.TransformDirection(localFire);
    }

    public override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);

        if (m_mountCooldown > 0f) return;
        if (m_slungObject != null) return;

        // Only the first contact is examined, and only if it lies on the basket collider; hits
        // elsewhere on the bow mount nothing.
        if (collision.contacts.Length > 0 && collision.contacts[0].thisCollider == Col_Basket)
        {
            if (collision.contacts[0].otherCollider.attachedRigidbody != null)
            {
                FVRPhysicalObject obj = collision.contacts[0].otherCollider.attachedRigidbody.gameObject.GetComponent<FVRPhysicalObject>();
                // A loose object bumping the bow is not mounted, and neither is one that is
                // already kinematic.
                if (obj != null && obj.IsHeld && !obj.RootRigidbody.isKinematic)
                {
                    MountSlungObject(obj);
                }
            }
        }
    }

    /// <summary>
    /// Trigger counterpart of OnCollisionEnter, with the same cooldown and single-mount guards. It
    /// does not check which of the bow's colliders was touched.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (m_mountCooldown > 0f) return;
        if (m_slungObject != null) return;

        if (other.attachedRigidbody != null)
        {
            FVRPhysicalObject obj = other.attachedRigidbody.gameObject.GetComponent<FVRPhysicalObject>();
            if (obj != null && obj.IsHeld && !obj.RootRigidbody.isKinematic)
            {
                MountSlungObject(obj);
            }
        }
    }

    private void MountSlungObject(FVRPhysicalObject obj)
    {
        m_slungObject = obj;
        // Any FVRPhysicalObject can be slung. Only one with an Arrow component gets nock alignment
        // and Arrow.Launch; anything else is thrown by setting its rigidbody velocity.
        m_loadedArrow = obj.GetComponent<Arrow>();
        m_isArrowLoaded = (m_loadedArrow != null);

        // Keep the arrow kinematic while drawing, and its palmed arrows on it when the string is let go
        if (m_isArrowLoaded && m_loadedArrow.RootRigidbody != null)
        {
            m_loadedArrow.RootRigidbody.isKinematic = true;
            m_loadedArrow.SetProxyDump(false);
        }

        // Ignore collisions between this bow and the slung object's colliders
        Collider[] objCols = obj.GetComponentsInChildren<Collider>();
        Collider[] bowCols = this.GetComponentsInChildren<Collider>();
        // Every collider pair is ignored, so an object with 4 colliders on a bow with 6 makes 24
        // calls. FVRFixedUpdate reverses them after the cooldown.
        for (int i = 0; i < objCols.Length; i++)
        {
            for (int j = 0; j < bowCols.Length; j++)
            {
                Physics.IgnoreCollision(objCols[i], bowCols[j], true);
            }
        }

        // Disable bow collisions during drawing to prevent collision bugs
        if (ColGO_Upper != null) ColGO_Upper.SetActive(false);
        if (ColGO_Basket != null) ColGO_Basket.SetActive(false);

        SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Mount, Basket.position);
    }

    public void LateUpdate()
    {
        // With nothing mounted, the basket is pinned to Centroid each frame.
        if (m_slungObject == null)
        {
            // Rest in original parenting position
            if (Basket != null && Centroid != null)
            {
                Basket.position = Centroid.position;
                Basket.rotation = Quaternion.LookRotation(GetBowForward(), transform.up);
            }
            UpdateBowStrings();
            return;
        }

        // A mounted object that is no longer held is left alone here. The launch happens in
        // FVRFixedUpdate, which reads the basket's last drawn position.
        if (!m_slungObject.IsHeld)
        {
            UpdateBowStrings();
            return;
        }

        // Draw mechanism calculations
        Vector3 fireDir = GetBowForward();
        Vector3 handPos = m_slungObject.GetHandPosWorld();

        // Project hand position along firing axis relative to Centroid
        float drawDistance = 0f;
        // A hand position within about 0.03 m of the world origin is treated as no hand, and the
        // string is left at rest.
        if (handPos.sqrMagnitude > 0.001f && Centroid != null)
        {
            Vector3 diff = handPos - Centroid.position;
            drawDistance = Vector3.Dot(diff, -fireDir);
            // Only the backward part of the hand offset along the firing axis counts. A hand 0.4 m
            // behind and 0.2 m to the side gives 0.4, and a hand in front gives a negative value
            // that is clamped to 0.
            drawDistance = Mathf.Clamp(drawDistance, 0f, MaxSlingDistance);
            
            // Enforce strict relative string position at Centroid minus drawDistance along -fireDir
            Basket.position = Centroid.position - fireDir * drawDistance;
        }
        else
        {
            // Fallback if hand pos is zero
            if (Centroid != null) Basket.position = Centroid.position;
        }

        // Orient basket to follow string forward direction (-fireDir) with local up as reference
        Basket.rotation = Quaternion.LookRotation(-fireDir, transform.up);

        // Orient and position loaded arrow shaft toward the rest with strict nocking point adherence
        if (m_isArrowLoaded && m_loadedArrow != null)
        {
            // The arrow aims from the basket at ArrowRest, falling back to Centroid and then to
            // the bow's own position. When basket and rest coincide, it uses the bow's forward.
            Vector3 restPos = (ArrowRest != null) ? ArrowRest.position : ((Centroid != null) ? Centroid.position : transform.position);
            Vector3 toRest = restPos - Basket.position;
            Vector3 arrowForward = fireDir;
            if (toRest.sqrMagnitude > 0.0001f)
            {
                arrowForward = toRest.normalized;
            }

            Vector3 modelForward = m_loadedArrow.ModelForwardAxis.sqrMagnitude > 0.001f ? m_loadedArrow.ModelForwardAxis.normalized : Vector3.forward;
            Quaternion localRotOffset = Quaternion.FromToRotation(modelForward, Vector3.forward);
            // ModelForwardAxis is rotated onto +Z before the look rotation is applied, so the
            // mesh's own forward axis ends up along arrowForward.
            Quaternion targetArrowRot = Quaternion.LookRotation(arrowForward, transform.up) * Quaternion.Inverse(localRotOffset);
            
            // The nock offset is rotated into world space and subtracted from Basket, so the nock,
            // not the arrow's pivot, sits on the string. An offset of (0,0,-0.3) with no model
            // correction puts the pivot 0.3 m ahead of the basket.
            Vector3 nockLocalOffset = m_loadedArrow.GetNockLocalOffset();
            // Position transform.position such that the nock lies exactly at the basket
            Vector3 targetArrowPos = Basket.position - targetArrowRot * nockLocalOffset;

            m_loadedArrow.transform.rotation = targetArrowRot;
            m_loadedArrow.transform.position = targetArrowPos;
        }

        UpdateBowStrings();
    }

    public override void FVRFixedUpdate()
    {
        // Collisions are restored only once the cooldown is at or below zero, and only for the
        // object released last.
        if (m_mountCooldown > 0f) m_mountCooldown -= Time.fixedDeltaTime;
        else if (m_releasedObject != null)
        {
            // Once the cooldown has let the released object clear the bow, collisions with it come back
            Collider[] objCols = m_releasedObject.GetComponentsInChildren<Collider>();
            Collider[] bowCols = this.GetComponentsInChildren<Collider>();
            for (int i = 0; i < objCols.Length; i++)
            {
                for (int j = 0; j < bowCols.Length; j++)
                {
                    Physics.IgnoreCollision(objCols[i], bowCols[j], false);
                }
            }
            m_releasedObject = null;
        }

        if (m_slungObject != null)
        {
            // A mounted object that is deactivated or put in a quickbelt slot is dropped from the
            // string without launching.
            if (!m_slungObject.gameObject.activeSelf || m_slungObject.QuickbeltSlot != null)
            {
                ReleaseSlungState();
            }
        }

        if (m_slungObject != null)
        {
            if (m_slungObject.IsHeld)
            {
                m_drawingHand = m_slungObject.m_hand;

                // Compute draw distance in meters
                float drawDistMeters = Vector3.Distance(Centroid.position, Basket.position);
                // Straight Centroid-to-Basket distance, which equals the clamped draw that
                // LateUpdate set along the firing axis.
                float progress = Mathf.Clamp01(drawDistMeters / MaxSlingDistance);

                // Microscopic haptic tremble on the drawing hand
                if (m_slungObject.m_hand != null)
                {
                    // Vibration rises with draw. At half draw the frequency is 92.5 and the
                    // amplitude 0.445, lasting one fixed step.
                    float freq = Mathf.Lerp(25f, 160f, progress);
                    float amp = Mathf.Lerp(0.04f, 0.85f, progress);
                    m_slungObject.m_hand.Vibration.Execute(0f, Time.fixedDeltaTime, freq, amp, m_slungObject.m_hand.HandSource);
                }
            }
            else
            {
                // Released by the hand
                float drawDistMeters = Vector3.Distance(Centroid.position, Basket.position);

                // Minimum draw check
                if (drawDistMeters < 0.03f)
                {
                    // A draw under 3 cm counts as letting go without firing: an arrow gets
                    // non-kinematic physics back, and there is no launch and no sound.
                    if (m_isArrowLoaded && m_loadedArrow != null && m_loadedArrow.RootRigidbody != null)
                    {
                        m_loadedArrow.RootRigidbody.isKinematic = false;
                    }
                    ReleaseSlungState();
                    // Needed here because the early return skips the call at the end of the
                    // method.
                    base.FVRFixedUpdate();
                    return;
                }

                Vector3 launchDir;
                if (m_isArrowLoaded && m_loadedArrow != null)
                {
                    Vector3 restPos = (ArrowRest != null) ? ArrowRest.position : Centroid.position;
                    Vector3 toRest = restPos - Basket.position;
                    // An arrow flies toward the rest, the same way LateUpdate aimed it. Other
                    // objects fly from Basket toward Centroid.
                    launchDir = (toRest.sqrMagnitude > 0.001f) ? toRest.normalized : GetBowForward();
                }
                else
                {
                    launchDir = (Centroid.position - Basket.position).normalized;
                    // Normalizing a zero vector gives zero, which this check replaces with the
                    // bow's forward.
                    if (launchDir.sqrMagnitude < 0.001f) launchDir = GetBowForward();
                }

                float nPower = Mathf.Clamp01(drawDistMeters / MaxSlingDistance);
                float drawCurve = Mathf.Pow(nPower, PowerCurveExponent);
                // With the defaults, a 0.5 m draw gives nPower ≈ 0.769, which squared is ≈ 0.592,
                // for ≈ 32.5 m/s.
                float launchSpeed = MaxSlingVel * drawCurve;
                Vector3 launchVel = launchDir * launchSpeed;

                // Automatically arm pinned grenades and capped grenades on release
                if (AutoArmExplosives && m_slungObject != null)
                {
                    // An object may carry either grenade component or both. Each one found is
                    // handled, and other objects are unaffected.
                    PinnedGrenade pinned = m_slungObject.GetComponent<PinnedGrenade>();
                    if (pinned != null)
                    {
                        pinned.AutoSplode();
                        pinned.ReleaseLever();
                    }

                    FVRCappedGrenade capped = m_slungObject.GetComponent<FVRCappedGrenade>();
                    if (capped != null)
                    {
                        capped.AutoSplode();
                    }
                }

                // Dispatch
                if (m_isArrowLoaded && m_loadedArrow != null)
                {
                    // The player's IFF is passed with the arrow when a player body exists;
                    // otherwise 0 is passed.
                    int iff = (GM.CurrentPlayerBody != null) ? GM.CurrentPlayerBody.GetPlayerIFF() : 0;
                    // With multishot on and palmed arrows present, a volley is fired using the
                    // spread angle and the bow's up vector. Otherwise one arrow is launched, and
                    // the next palmed arrow, if any, goes to the hand that drew.
                    if (MultishotPalmedArrows && m_loadedArrow.PalmedCount > 0)
                    {
                        // Multi-shot cinematic volley
                        m_loadedArrow.LaunchMultishot(launchVel, iff, this.RootRigidbody, MultishotSpreadAngle, this.transform.up);
                    }
                    else
                    {
                        m_loadedArrow.Launch(launchVel, iff, this.RootRigidbody);
                        // Automatically pop a palmed arrow into hand if active
                        if (m_drawingHand != null && m_loadedArrow.PalmedCount > 0)
                        {
                            m_loadedArrow.PopPalmedArrowToHand(m_drawingHand);
                        }
                    }
                }
                else
                {
                    // A non-arrow object is thrown directly: its velocity is set to launchVel and
                    // its spin is cleared.
                    if (m_slungObject.RootRigidbody != null)
                    {
                        m_slungObject.RootRigidbody.isKinematic = false;
                        m_slungObject.RootRigidbody.velocity = launchVel;
                        m_slungObject.RootRigidbody.angularVelocity = Vector3.zero;
                    }
                }

                // Short draws sound quieter and lower. Full draw gives volume 1 and pitch 1.25,
                // and nPower 0.5 gives volume 0.65 and pitch 1.05.
                float volMul = Mathf.Lerp(0.3f, 1f, nPower);
                float pitchMul = Mathf.Lerp(0.85f, 1.25f, nPower);
                SM.PlayCoreSoundOverrides(FVRPooledAudioType.Generic, AudEvent_Fire, Basket.position, new Vector2(volMul, volMul), new Vector2(pitchMul, pitchMul));

                ReleaseSlungState();
            }
        }

        base.FVRFixedUpdate();
    }

    private void ReleaseSlungState()
    {
        m_releasedObject = m_slungObject;
        m_slungObject = null;
        m_loadedArrow = null;
        m_isArrowLoaded = false;
        m_drawingHand = null;
        // Blocks both mount paths for 0.25 s of fixed steps, about 13 steps at a 0.02 s timestep.
        m_mountCooldown = 0.25f;

        // Re-enable bow collision objects
        if (ColGO_Upper != null) ColGO_Upper.SetActive(true);
        if (ColGO_Basket != null) ColGO_Basket.SetActive(true);

        // Snap basket back to rest precisely
        if (Basket != null && Centroid != null)
        {
            Basket.position = Centroid.position;
            Basket.rotation = Quaternion.LookRotation(GetBowForward(), transform.up);
        }

        UpdateBowStrings();
    }

    [ContextMenu("UpdateBowStrings")]
    public void UpdateBowStrings()
    {
        // Without both tips and the basket there is nothing to draw.
        if (String_Top == null || String_Bottom == null || Basket == null)
        {
            return;
        }

        if (BowStringLine != null)
        {
            if (BowStringLine.positionCount != 3)
            {
                BowStringLine.positionCount = 3;
            }
            m_linePositions[0] = String_Top.position;
            m_linePositions[1] = Basket.position;
            m_linePositions[2] = String_Bottom.position;
            BowStringLine.SetPositions(m_linePositions);
        }
        else
        {
            // Without a LineRenderer, the tip transforms act as stretched segments. Each is aimed
            // at the basket and scaled on local Z to the distance, so a segment one unit long
            // along +Z reaches the basket.
            Vector3 toBasketTop = Basket.position - String_Top.position;
            Vector3 toBasketBottom = Basket.position - String_Bottom.position;

            // Skipped under 1 mm, where LookRotation has no usable direction.
            if (toBasketTop.magnitude > 0.001f)
            {
                String_Top.rotation = Quaternion.LookRotation(toBasketTop, transform.up);
                String_Top.localScale = new Vector3(1f, 1f, toBasketTop.magnitude);
            }

            if (toBasketBottom.magnitude > 0.001f)
            {
                String_Bottom.rotation = Quaternion.LookRotation(toBasketBottom, transform.up);
                String_Bottom.localScale = new Vector3(1f, 1f, toBasketBottom.magnitude);
            }
        }
    }

    /// <summary>
    /// Editor aid: cyan shows the arrow path from basket to rest, and red shows a 0.5 m ray along
    /// the firing direction.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (Basket == null || Centroid == null) return;

        Vector3 restPos = (ArrowRest != null) ? ArrowRest.position : Centroid.position;
        Vector3 fireDir = GetBowForward();

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(Basket.position, restPos);
        Gizmos.DrawSphere(restPos, 0.015f);
        Gizmos.color = Color.red;
        Gizmos.DrawRay(restPos, fireDir * 0.5f);
    }
}
