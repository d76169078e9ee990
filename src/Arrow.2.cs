/*
 * Flies an arrow along its own gravity and drag model, detects impacts by raycasting each fixed
 * step, lodges it in what it hits, deals damage, and lets the holding hand carry extra arrows as
 * mesh-only proxy children. Launch or LaunchMultishot seeds m_velocity and the flight flags;
 * FVRFixedUpdate integrates that velocity, pushes it to the rigidbody, turns the arrow along it
 * and sweeps from m_lastPosition to the current position. The nearest valid hit goes to
 * OnSweepHit, which sends it to a Sosig, rigidbody or static handler; each sets m_isLodged and
 * starts the despawn countdown, and Unlodge reverses them. Palmed proxies live in PalmedProxyGOs
 * and are laid out beside the arrow while it is held. Dropping, popping or multishot turns them
 * back into full arrow instances, cleaned with DestroyCopiedProxies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

/// <summary>
/// Arrow supporting impact penetration, ammo palming, and bow firing.
/// </summary>
public class Arrow : FVRPhysicalObject, IFVRDamageable
{
    /// <summary>
    /// Preferred source of the mesh that CacheVisuals stores and every palmed proxy shares.
    /// </summary>
    [Tooltip("Direct reference to the visual arrow MeshFilter. If not assigned, will search children.")]
    public MeshFilter ArrowMeshFilter;

    /// <summary>
    /// Preferred source of the material that CacheVisuals stores and every palmed proxy shares.
    /// </summary>
    [Tooltip("Direct reference to the visual arrow MeshRenderer. If not assigned, will search children.")]
    public MeshRenderer ArrowMeshRenderer;

    [Tooltip("Optional child transform marking the exact nock notch. If null, NockOffset is used.")]
    public Transform NockTransform;

    /// <summary>
    /// Read by GetNockLocalOffset only when NockTransform is null; it scales the normalized
    /// ModelForwardAxis, so -0.35 with the default axis gives a local nock at (0, 0, -0.35).
    /// </summary>
    [Tooltip("Distance along the local forward axis from the arrow pivot to the nock tail.")]
    public float NockOffset = 0f;

    /// <summary>
    /// Read by every rotation step and by the gizmo; a vector whose squared length is 0.001 or less
    /// falls back to +Z.
    /// </summary>
    [Tooltip("Local axis representing the forward direction of the arrow. Default is +Z (0,0,1).")]
    public Vector3 ModelForwardAxis = new Vector3(0, 0, 1);

    /// <summary>
    /// When null, the arrow clones its own GameObject instead, which is why every clone is passed
    /// through DestroyCopiedProxies.
    /// </summary>
    [Tooltip("Prefab instantiated when dropping or splitting palmed arrows.")]
    public GameObject ArrowPrefab;

    /// <summary>
    /// Checked only in UpdateInteraction before a palm; AddPalmedProxy and PalmOtherArrow do not
    /// test it themselves.
    /// </summary>
    [Tooltip("Maximum number of extra arrows that can be palmed in the same hand.")]
    public int MaxPalmedAmount = 4;

    /// <summary>
    /// Multiplied by a proxy's one-based index along the arrow's local right (x) and up (y) axes in
    /// UpdateProxyPositions; z is not used.
    /// </summary>
    [Tooltip("Lateral spacing applied to each palmed arrow held beside the main arrow.")]
    public Vector3 PalmingDimensions = new Vector3(0.015f, 0f, 0f);

    [Tooltip("Damage delivered upon arrow impact.")]
    public float KineticDamage = 1500f;

    [Tooltip("Piercing damage delivered upon arrow impact.")]
    public float PiercingDamage = 2500f;

    /// <summary>
    /// Distance the arrow is pushed past the ray hit point, along the travel direction, in
    /// OnSweepHit.
    /// </summary>
    [Tooltip("Depth in meters the arrow shaft penetrates into the hit target.")]
    public float PenetrationDepth = 0.25f;

    /// <summary>
    /// Scales the 9.81 m/s² added to m_velocity each fixed step; 0 gives straight-line flight.
    /// </summary>
    [Tooltip("Gravity multiplier applied while the arrow is in ballistic flight.")]
    public float GravityMultiplier = 1f;

    /// <summary>
    /// Scales the speed-proportional drag term in FVRFixedUpdate; 0 turns drag off.
    /// </summary>
    [Tooltip("Aerodynamic drag multiplier applied while in flight.")]
    public float DragMultiplier = 0.5f;

    /// <summary>
    /// Only these layers are swept; trigger colliders are skipped whatever their layer.
    /// </summary>
    [Tooltip("Layers recognized as valid impact surfaces during ballistic sweep.")]
    public LayerMask LM_Impact;

    /// <summary>
    /// Copied into m_killTimer in Awake and again on every Launch.
    /// </summary>
    [Tooltip("Time in seconds before a spent or lodged arrow despawns.")]
    public float DespawnTime = 60f;

    [Tooltip("Audio played when grabbing or palming an arrow.")]
    public AudioEvent AudEvent_Grab;

    [Tooltip("Audio played when the arrow penetrates a solid surface.")]
    public AudioEvent AudEvent_HitSolid;

    [Tooltip("Audio played when the arrow penetrates a flesh or meat target.")]
    public AudioEvent AudEvent_HitMeat;

    [Tooltip("Audio played when the arrow is retrieved or pulled from a surface.")]
    public AudioEvent AudEvent_Retrieve;

    // Ballistic State
    private bool m_isFlying = false;
    /// <summary>
    /// Set by each impact handler; BeginInteraction checks it to free the arrow before the hand
    /// takes it.
    /// </summary>
    private bool m_isLodged = false;
    /// <summary>
    /// Start of the next sweep segment; set on Launch and at the end of every fixed step.
    /// </summary>
    private Vector3 m_lastPosition = Vector3.zero;
    /// <summary>
    /// Velocity that drives flight: FVRFixedUpdate integrates it and writes it to the rigidbody,
    /// and never reads the rigidbody's velocity back.
    /// </summary>
    private Vector3 m_velocity = Vector3.zero;
    /// <summary>
    /// Seconds left before despawn; it drops only while m_isKillCounting is set and the arrow is
    /// neither held nor slotted, so holding it pauses the count without resetting it.
    /// </summary>
    private float m_killTimer = 60f;
    private bool m_isKillCounting = false;
    /// <summary>
    /// Created only for hits on a non-Sosig rigidbody; destroyed in Unlodge.
    /// </summary>
    private FixedJoint m_lodgedJoint = null;
    /// <summary>
    /// Taken from Launch and written into every Damage this arrow builds as Source_IFF.
    /// </summary>
    private int m_sourceIFF = 0;
    /// <summary>
    /// The sweep skips hits on this body so a fresh shot does not strike its own launcher.
    /// </summary>
    private Rigidbody m_launcherRB = null;

    // Palming State
    [NonSerialized]
    public List<GameObject> PalmedProxyGOs = new List<GameObject>();
    /// <summary>
    /// Filled by CacheVisuals; AddPalmedProxy retries the cache when either one is missing.
    /// </summary>
    private Mesh m_cachedMesh = null;
    private Material m_cachedMaterial = null;
    /// <summary>
    /// Counts down in FVRFixedUpdate; each palm sets it to 0.2 s, so a held palm input adds at most
    /// one arrow per 0.2 s.
    /// </summary>
    private float m_pickUpCooldown = 0f;
    private bool m_proxyDumpFlag = true; // Determines if palmed proxies dump on release

    // --- PUBLIC INTERFACE ---

    public bool IsFlying => m_isFlying;
    public bool IsLodged => m_isLodged;
    public float FlightSpeed => m_velocity.magnitude;
    public int PalmedCount => PalmedProxyGOs.Count;

    /// <summary>
    /// Returns the nock in this arrow's local space, preferring the marker transform's real
    /// position over the offset along the model axis.
    /// </summary>
    public Vector3 GetNockLocalOffset()
    {
        if (NockTransform != null)
        {
            return transform.InverseTransformPoint(NockTransform.position);
        }

        Vector3 axis = ModelForwardAxis.sqrMagnitude > 0.001f ? ModelForwardAxis.normalized : Vector3.forward;
        return axis * NockOffset;
    }

    /// <summary>
    /// Caches visuals once so later proxies need no child search, and replaces the field's starting
    /// 60 with the configured DespawnTime.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        CacheVisuals();
        m_killTimer = DespawnTime;
    }

    /// <summary>
    /// Finds the mesh by trying the assigned MeshFilter, then any child MeshFilter, then any child
    /// SkinnedMeshRenderer, including inactive children. The material follows the same order with
    /// MeshRenderer, and either one can stay null if nothing is found.
    /// </summary>
    private void CacheVisuals()
    {
        if (ArrowMeshFilter != null && ArrowMeshFilter.sharedMesh != null)
        {
            m_cachedMesh = ArrowMeshFilter.sharedMesh;
        }
        else
        {
            MeshFilter mf = GetComponentInChildren<MeshFilter>(true);
            if (mf != null && mf.sharedMesh != null)
            {
                m_cachedMesh = mf.sharedMesh;
            }
            else
            {
                SkinnedMeshRenderer smr = GetComponentInChildren<SkinnedMeshRenderer>(true);
                if (smr != null && smr.sharedMesh != null)
                {
                    m_cachedMesh = smr.sharedMesh;
                }
            }
        }

        if (ArrowMeshRenderer != null && ArrowMeshRenderer.sharedMaterial != null)
        {
            m_cachedMaterial = ArrowMeshRenderer.sharedMaterial;
        }
        else
        {
            MeshRenderer mr = GetComponentInChildren<MeshRenderer>(true);
            if (mr != null && mr.sharedMaterial != null)
            {
                m_cachedMaterial = mr.sharedMaterial;
            }
            else
            {
                SkinnedMeshRenderer smr = GetComponentInChildren<SkinnedMeshRenderer>(true);
                if (smr != null && smr.sharedMaterial != null)
                {
                    m_cachedMaterial = smr.sharedMaterial;
                }
            }
        }
    }

    // --- FVRPhysicalObject Overrides ---

    public override bool IsInteractable()
    {
        // A flying arrow cannot be grabbed; lodged ones can, and BeginInteraction frees them.
        return !m_isFlying && base.IsInteractable();
    }

    /// <summary>
    /// Launches the arrow in physical ballistic flight.
    /// </summary>
    public void Launch(Vector3 velocity, int iffCode, Rigidbody launcherRB)
    {
        // Clears lodged and countdown state and rearms the despawn timer, so a reused arrow starts
        // clean; m_lastPosition starts the first sweep segment from here.
        m_isFlying = true;
        m_isLodged = false;
        m_isKillCounting = false;
        m_killTimer = DespawnTime;
        m_velocity = velocity;
        m_sourceIFF = iffCode;
        m_launcherRB = launcherRB;
        m_lastPosition = transform.position;

        // Align rotation so the nock/tail points away and arrowhead faces forward vector
        if (velocity.sqrMagnitude > 0.01f)
        {
            // Turns the arrow toward the launch velocity; with the default +Z axis the correction
            // rotation is identity, so local +Z faces the flight direction.
            Vector3 modelAxis = ModelForwardAxis.sqrMagnitude > 0.001f ? ModelForwardAxis.normalized : Vector3.forward;
            Quaternion axisRot = Quaternion.FromToRotation(modelAxis, Vector3.forward);
            transform.rotation = Quaternion.LookRotation(velocity.normalized, transform.up) * Quaternion.Inverse(axisRot);
        }

        // When RootRigidbody is null, RecoverRigidbody is tried first; if it stays null the flight
        // state is still set, but no physics body carries the arrow.
        if (RootRigidbody == null)
        {
            RecoverRigidbody();
        }

        if (RootRigidbody != null)
        {
            RootRigidbody.isKinematic = false;
            // Gravity is off because FVRFixedUpdate adds it to m_velocity itself;
            // ContinuousDynamic limits tunnelling through colliders at arrow speeds, alongside the
            // sweep raycast.
            RootRigidbody.useGravity = false;
            RootRigidbody.velocity = velocity;
            RootRigidbody.angularVelocity = Vector3.zero;
            RootRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }
    }

    /// <summary>
    /// Fires the main arrow and all palmed arrows in a multi-shot spread formation.
    /// </summary>
    public void LaunchMultishot(Vector3 mainVelocity, int iffCode, Rigidbody launcherRB, float spreadAngle, Vector3 bowUp)
    {
        // Counts the main arrow plus every palmed proxy; with no proxies this reduces to a single
        // Launch at angle 0.
        int totalArrows = 1 + PalmedProxyGOs.Count;
        GameObject prefabToSpawn = ArrowPrefab;
        if (prefabToSpawn == null)
        {
            prefabToSpawn = gameObject;
        }

        // Leftmost angle of a fan centred on zero: 3 arrows at 5° give -(2 × 0.5) × 5 = -5°.
        float centerOffsetIndex = -((totalArrows - 1) * 0.5f) * spreadAngle;

        // Launch palmed arrows in outward spread positions
        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            // Palmed arrows skip the middle slot, which the main arrow takes. With 3 arrows the
            // middle index is 1, so i=0 takes slot 0 (-5°) and i=1 takes slot 2 (+5°). With 2
            // arrows the middle index is 0, so the proxy takes slot 1 (+2.5°) and the main arrow
            // -2.5°.
            float angleOffset = centerOffsetIndex + ((i < (totalArrows - 1) / 2 ? i : i + 1) * spreadAngle);
            Quaternion spreadRot = Quaternion.AngleAxis(angleOffset, bowUp);
            // Rotates the direction about bowUp and keeps the original speed.
            Vector3 spreadVel = spreadRot * mainVelocity.normalized * mainVelocity.magnitude;

            Vector3 spawnPos = PalmedProxyGOs[i].transform.position;
            Quaternion spawnRot = spreadRot * transform.rotation;

            // Each spread arrow starts where its proxy was drawn, rotated by the same spread as
            // its velocity.
            GameObject pGO = UnityEngine.Object.Instantiate(prefabToSpawn, spawnPos, spawnRot);
            DestroyCopiedProxies(pGO);
            Arrow pArrow = pGO.GetComponent<Arrow>();
            if (pArrow != null)
            {
                // Resets parent, collider layer and rigidbody on the new copy and empties its
                // proxy list before it flies.
                pArrow.Unlodge();
                pArrow.DestroyAllProxies();
                pArrow.Launch(spreadVel, iffCode, launcherRB);
            }
        }

        // Destroy local proxies since they are now spawned as flying arrows
        DestroyAllProxies();

        // Launch main arrow at the center spread angle
        Quaternion mainSpreadRot = Quaternion.AngleAxis(centerOffsetIndex + ((totalArrows - 1) / 2) * spreadAngle, bowUp);
        // Same speed as mainVelocity, turned to the middle slot of the fan.
        Vector3 finalVelocity = mainSpreadRot * mainVelocity.normalized * mainVelocity.magnitude;
        Launch(finalVelocity, iffCode, launcherRB);
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        // Grabbing a lodged arrow pulls it free first, so the hand never holds an arrow still
        // jointed or parented to a target.
        if (m_isLodged)
        {
            Unlodge();
            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Retrieve, transform.position);
        }

        base.BeginInteraction(hand);
        // Stops a palm on the same frame as the grab.
        m_pickUpCooldown = 0.2f;
        m_proxyDumpFlag = true; // Default to dumping proxies on manual release
        // Lays out proxies the arrow still carries, such as ones kept while it sat in a quickbelt
        // slot.
        UpdateProxyDisplay();
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        // Palm and dump are decided fresh each frame from the hand's input mode.
        bool palmInput = false;
        bool dumpInput = false;

        // Streamlined mode
        if (hand.IsInStreamlinedMode)
        {
            // In streamlined mode, holding AX keeps asking to palm, with the cooldown limiting the
            // rate; BY acts only on the press frame.
            if (hand.Input.AXButtonPressed || hand.Input.AXButtonDown)
            {
                palmInput = true;
            }

            if (hand.Input.BYButtonDown)
            {
                dumpInput = true;
            }
        }
        else
        {
            // Non-streamlined mode: touchpad directional clicks
            if (hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.1f)
            {
                // A touchpad click counts only past 0.1 of deflection: within 45° of down it
                // palms, within 45° of up it drops; sideways clicks do nothing.
                if (Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
                {
                    palmInput = true;
                }
                else if (Vector2.Angle(hand.Input.TouchpadAxes, Vector2.up) < 45f)
                {
                    dumpInput = true;
                }
            }
            else if (hand.Input.TouchpadPressed && hand.Input.TouchpadAxes.magnitude > 0.1f && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
            {
                palmInput = true; // Support continuous scrubbing/pressed while pointing down
            }
        }

        // Handle Palming Grab
        if (palmInput && PalmedProxyGOs.Count < MaxPalmedAmount && m_pickUpCooldown <= 0f)
        {
            // 1. Check the hovered QuickBelt slot for an arrow
            if (hand.CurrentHoveredQuickbeltSlotDirty != null)
            {
                // Reads the hovered slot's HeldObject, then its CurObject, so an arrow is found in
                // either field.
                Arrow slotArrow = hand.CurrentHoveredQuickbeltSlotDirty.HeldObject as Arrow;
                if (slotArrow == null)
                {
                    slotArrow = hand.CurrentHoveredQuickbeltSlotDirty.CurObject as Arrow;
                }

                if (slotArrow != null)
                {
                    AddPalmedProxy();
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Grab, hand.Input.Pos);

                    // Take one of the slot arrow's palmed arrows first; else remove the slot's arrow
                    // unless it is spawn-locked or harnessed
                    if (slotArrow.PalmedCount > 0)
                    {
                        // Takes the slot arrow's newest proxy rather than the arrow itself.
                        UnityEngine.Object.Destroy(slotArrow.PalmedProxyGOs[slotArrow.PalmedCount - 1]);
                        slotArrow.PalmedProxyGOs.RemoveAt(slotArrow.PalmedCount - 1);
                    }
                    else if (!slotArrow.m_isSpawnLock && !slotArrow.m_isHardnessed)
                    {
                        // Slot references are cleared before the destroy so the slot does not keep
                        // pointing at a destroyed object.
                        hand.CurrentHoveredQuickbeltSlotDirty.HeldObject = null;
                        hand.CurrentHoveredQuickbeltSlotDirty.CurObject = null;
                        slotArrow.SetQuickBeltSlot(null);
                        UnityEngine.Object.Destroy(slotArrow.gameObject);
                    }

                    // The return skips the nearby-arrow search, so one input palms from the slot
                    // only.
                    m_pickUpCooldown = 0.2f;
                    return;
                }
            }

            // 2. Check the other hand and loose arrows near the palm
            Arrow otherArrow = FindNearbyArrowToPalm(hand);
            // A proxy is added only when a nearby arrow was found; otherwise the input does
            // nothing.
            if (otherArrow != null)
            {
                PalmOtherArrow(otherArrow);
                m_pickUpCooldown = 0.2f;
            }
        }

        // Handle Dumping Drop
        if (dumpInput && PalmedProxyGOs.Count > 0)
        {
            // UpdateInteraction reaches this call only when at least one proxy exists;
            // DropSinglePalmedArrow does not check the count itself.
            DropSinglePalmedArrow(hand);
        }
    }

    /// <summary>
    /// Returns an arrow the other hand holds within 0.35 m of this hand, else the first free arrow
    /// in a 0.35 m sphere around the palm, else null.
    /// </summary>
    private Arrow FindNearbyArrowToPalm(FVRViveHand hand)
    {
        // Prioritize checking if the other hand is holding an Arrow close to this hand
        if (hand.OtherHand != null && hand.OtherHand.CurrentInteractable != null)
        {
            Arrow otherHeldArrow = hand.OtherHand.CurrentInteractable as Arrow;
            if (otherHeldArrow != null && otherHeldArrow != this)
            {
                // The other hand's arrow is not checked for lodged or flying here; PalmOtherArrow
                // rejects those.
                if (Vector3.Distance(hand.Input.Pos, hand.OtherHand.Input.Pos) < 0.35f)
                {
                    return otherHeldArrow;
                }
            }
        }

        // Fallback: Check loose arrows in overlap sphere near the palm position
        Vector3 palmPos = hand.Input.Pos;
        // Uses no layer mask; results come in collider order, so the first valid arrow is taken,
        // not the nearest.
        Collider[] colliders = Physics.OverlapSphere(palmPos, 0.35f);
        for (int i = 0; i < colliders.Length; i++)
        {
            Arrow arrow = null;
            if (colliders[i].attachedRigidbody != null)
            {
                // Looks on the rigidbody's object first, then up the collider's parents, for
                // colliders on children of an arrow.
                arrow = colliders[i].attachedRigidbody.gameObject.GetComponent<Arrow>();
            }
            if (arrow == null)
            {
                arrow = colliders[i].GetComponentInParent<Arrow>();
            }

            // Only free, idle arrows qualify: not this one, not lodged, flying, slotted or held.
            if (arrow != null && arrow != this && !arrow.IsLodged && !arrow.IsFlying && arrow.QuickbeltSlot == null && !arrow.IsHeld)
            {
                return arrow;
            }
        }

        return null;
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);

        // If a manual drop occurs and we have palmed arrows, dump them
        if (PalmedProxyGOs.Count > 0 && m_proxyDumpFlag)
        {
            // Releasing the arrow turns every proxy into a loose arrow where it was drawn.
            SpawnAllPalmedAsWorldObjects();
        }
    }

    public override void EndInteractionIntoInventorySlot(FVRViveHand hand, FVRQuickBeltSlot slot)
    {
        base.EndInteractionIntoInventorySlot(hand, slot);
        // Proxies stay attached when the arrow goes into a slot; a later palm from that slot takes
        // them first.
        UpdateProxyDisplay();
    }

    public override void FVRFixedUpdate()
    {
        base.FVRFixedUpdate();

        // Ticks even when not held, so the 0.2 s pickup cooldown runs out after a drop or throw.
        if (m_pickUpCooldown > 0f)
        {
            m_pickUpCooldown -= Time.fixedDeltaTime;
        }

        // Update kill timer countdown once the arrow has hit something and lies free
        if (m_isKillCounting && QuickbeltSlot == null && !IsHeld)
        {
            // Destroying here ends the step; the return keeps later code from touching the
            // destroyed object.
            m_killTimer -= Time.fixedDeltaTime;
            if (m_killTimer <= 0f)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
        }

        // Keep palmed proxies aligned whenever held
        if (IsHeld)
        {
            // Proxies are repositioned each fixed step only while held; in a slot they stay where
            // UpdateProxyDisplay last placed them.
            UpdateProxyPositions();
        }

        if (!m_isFlying)
        {
            return;
        }

        // --- BALLISTIC PHYSICS ---
        float dt = Time.fixedDeltaTime;
        // Explicit Euler step: gravity first, then drag on the updated velocity.
        m_velocity += Vector3.down * 9.81f * GravityMultiplier * dt;
        // Drag grows with speed squared: at 60 m/s, DragMultiplier 0.5 and dt 0.02 the factor is
        // 0.015 × 0.5 × 0.02 × 60 = 0.009, so the arrow loses 0.9% of its speed this step.
        m_velocity -= m_velocity * (0.015f * DragMultiplier * dt * m_velocity.magnitude);

        if (RootRigidbody != null)
        {
            // The rigidbody only carries out m_velocity, so collisions do not bend the path of a
            // flying arrow.
            RootRigidbody.velocity = m_velocity;
        }

        if (m_velocity.sqrMagnitude > 0.01f)
        {
            Vector3 modelAxis = ModelForwardAxis.sqrMagnitude > 0.001f ? ModelForwardAxis.normalized : Vector3.forward;
            Quaternion axisRot = Quaternion.FromToRotation(modelAxis, Vector3.forward);
            // Keeps the shaft pointed along the curving path, with the same axis handling as in
            // Launch.
            transform.rotation = Quaternion.LookRotation(m_velocity.normalized, transform.up) * Quaternion.Inverse(axisRot);
        }

        // Cast ray from last position to current position to detect impact
        Vector3 currentPos = transform.position;
        Vector3 delta = currentPos - m_lastPosition;
        float dist = delta.magnitude;

        if (dist > 0.001f)
        {
            // Sweeps the segment travelled since the previous step, so thin targets between
            // physics positions are still hit; segments of 1 mm or less are skipped.
            RaycastHit[] hits = Physics.RaycastAll(new Ray(m_lastPosition, delta.normalized), dist, LM_Impact, QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits in no set order, so they are sorted nearest first before the
            // loop picks one.
            Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance)); // nearest first
            for (int i = 0; i < hits.Length; i++)
            {
                // Skips the arrow's own colliders and, below, the launcher's, then acts on the
                // nearest remaining hit only.
                if (hits[i].collider.attachedRigidbody == RootRigidbody)
                {
                    continue;
                }

                if (m_launcherRB != null && hits[i].collider.attachedRigidbody == m_launcherRB)
                {
                    continue;
                }

                OnSweepHit(hits[i]);
                break;
            }
        }

        // Read after OnSweepHit may have moved the arrow; once it has hit, m_isFlying is false and
        // later steps return before any sweep.
        m_lastPosition = transform.position;
    }

    /// <summary>
    /// Ends flight once, places the arrow at its penetration depth, then chooses a handler: a
    /// SosigLink on the hit rigidbody or the collider's parent wins, any other rigidbody comes
    /// next, and static geometry is the fallback.
    /// </summary>
    public virtual void OnSweepHit(RaycastHit hit)
    {
        if (!m_isFlying)
        {
            return;
        }

        // The guard above and this flag keep a second call from damaging the same target again.
        m_isFlying = false;

        // Align with velocity vector
        Vector3 forwardDir = m_velocity.normalized;

        // Penetrate shaft deep into target geometry
        transform.position = hit.point + forwardDir * PenetrationDepth;

        // Uses the same axis correction as the flight steps, so the lodged arrow keeps its final
        // heading.
        Vector3 modelAxis = ModelForwardAxis.sqrMagnitude > 0.001f ? ModelForwardAxis.normalized : Vector3.forward;
        Quaternion axisRot = Quaternion.FromToRotation(modelAxis, Vector3.forward);
        transform.rotation = Quaternion.LookRotation(forwardDir, transform.up) * Quaternion.Inverse(axisRot);

        // Check for Sosig link on impacted object
        SosigLink sosigLink = null;
        // Only the hit rigidbody's object and the collider's direct parent are searched for a
        // SosigLink.
        if (hit.collider.attachedRigidbody != null)
        {
            sosigLink = hit.collider.attachedRigidbody.gameObject.GetComponent<SosigLink>();
        }
        if (sosigLink == null && hit.collider.transform.parent != null)
        {
            sosigLink = hit.collider.transform.parent.gameObject.GetComponent<SosigLink>();
        }

        if (sosigLink != null)
        {
            HandleSosigImpact(sosigLink, hit, forwardDir);
        }
        else if (hit.collider.attachedRigidbody != null)
        {
            HandleRigidbodyImpact(hit.collider.attachedRigidbody, hit, forwardDir);
        }
        else
        {
            HandleStaticImpact(hit);
        }

        // Every impact path starts the despawn countdown.
        m_isKillCounting = true;
    }

    protected virtual void HandleSosigImpact(SosigLink link, RaycastHit hit, Vector3 forwardDir)
    {
        // Builds one projectile hit carrying both configured damage values, the arrow's IFF and
        // the travel direction; the hit normal is set opposite the travel direction, not to the
        // surface normal.
        Damage dmg = new Damage();
        dmg.Class = FistVR.Damage.DamageClass.Projectile;
        dmg.damageSize = 0.015f;
        dmg.hitNormal = -forwardDir;
        dmg.strikeDir = forwardDir;
        dmg.Source_IFF = m_sourceIFF;
        dmg.point = hit.point;

        dmg.Dam_TotalKinetic = KineticDamage;
        dmg.Dam_Piercing = PiercingDamage;

        link.Damage(dmg);

        // Any Sosig not already dead is killed after the damage, whatever that damage did.
        if (link.S != null && link.S.BodyState != Sosig.SosigBodyState.Dead)
        {
            link.S.KillSosig();
        }

        // The arrow is parented to the link so it moves with that body part; Unlodge undoes this
        // with SetParent(null) and RecoverRigidbody.
        m_isLodged = true;
        StoreAndDestroyRigidbody();
        transform.SetParent(link.transform);
        SetAllCollidersToLayer(false, "NoCol");

        SM.PlayCoreSoundDelayed(FVRPooledAudioType.Impact, AudEvent_HitMeat, transform.position, 0.01f);
    }

    protected virtual void HandleRigidbodyImpact(Rigidbody targetRB, RaycastHit hit, Vector3 forwardDir)
    {
        // Unreachable for sweep hits, since the sweep already skips the arrow's own body, but it
        // guards direct calls.
        if (targetRB == RootRigidbody)
        {
            return;
        }

        // Damage goes to the struck collider's object or its parent, as with static hits.
        DamageComponent(hit.collider.gameObject, hit.point, forwardDir);

        m_isLodged = true;
        SetAllCollidersToLayer(false, "NoCol");

        if (RootRigidbody != null)
        {
            RootRigidbody.isKinematic = false;
            // The arrow stays dynamic but is welded to the target with a FixedJoint, so it is
            // carried when the target moves.
            m_lodgedJoint = gameObject.AddComponent<FixedJoint>();
            m_lodgedJoint.connectedBody = targetRB;
        }

        SM.PlayCoreSoundDelayed(FVRPooledAudioType.Impact, AudEvent_HitSolid, transform.position, 0.01f);
    }

    protected virtual void HandleStaticImpact(RaycastHit hit)
    {
        // Uses transform.forward, which OnSweepHit has just set, as the strike direction.
        DamageComponent(hit.collider.gameObject, hit.point, transform.forward);

        m_isLodged = true;
        SetAllCollidersToLayer(false, "NoCol");

        if (RootRigidbody != null)
        {
            // Frozen in place: a kinematic body is not moved by physics.
            RootRigidbody.isKinematic = true;
        }

        SM.PlayCoreSoundDelayed(FVRPooledAudioType.Impact, AudEvent_HitSolid, transform.position, 0.01f);
    }

    protected void DamageComponent(GameObject go, Vector3 hitPoint, Vector3 dir)
    {
        // Looks for IFVRDamageable on the object, then on its direct parent only; when neither has
        // one, nothing is damaged but the arrow still lodges.
        IFVRDamageable damageable = go.GetComponent<IFVRDamageable>();
        if (damageable == null && go.transform.parent != null)
        {
            damageable = go.transform.parent.GetComponent<IFVRDamageable>();
        }

        if (damageable != null)
        {
            Damage dmg = new Damage();
            dmg.Class = FistVR.Damage.DamageClass.Projectile;
            dmg.damageSize = 0.015f;
            dmg.hitNormal = -dir;
            dmg.strikeDir = dir;
            dmg.Source_IFF = m_sourceIFF;
            dmg.point = hitPoint;

            dmg.Dam_TotalKinetic = KineticDamage;
            dmg.Dam_Piercing = PiercingDamage;

            damageable.Damage(dmg);
        }
    }

    public virtual void Unlodge()
    {
        // Undoes every kind of lodging: removes any joint, clears the parent, restores the
        // collider layer to "Default" and restores rigidbody and drag. Spawn paths also call it on
        // new copies, where it only normalizes state.
        m_isLodged = false;
        if (m_lodgedJoint != null)
        {
            UnityEngine.Object.Destroy(m_lodgedJoint);
            m_lodgedJoint = null;
        }

        transform.SetParent(null);
        SetAllCollidersToLayer(false, "Default");
        RecoverRigidbody();
        RecoverDrag();
    }

    // --- PALMING & AMMO LOGIC ---

    /// <summary>
    /// Destroys the palmed-proxy children that a clone of this arrow copied along.
    /// </summary>
    private static void DestroyCopiedProxies(GameObject clone)
    {
        // Clones made from this arrow's own GameObject copy its proxy children; anything named
        // "ArrowProxy", the name AddPalmedProxy uses, is destroyed so the clone shows only its own
        // mesh.
        foreach (Transform child in clone.GetComponentsInChildren<Transform>(true))
        {
            if (child.name == "ArrowProxy") UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Instantiates a visual proxy copy of the arrow inside the user's hand.
    /// </summary>
    public void AddPalmedProxy()
    {
        // Builds a child that only draws the cached mesh and material, with no collider or
        // rigidbody; without a mesh it logs a warning and adds nothing.
        if (m_cachedMesh == null || m_cachedMaterial == null)
        {
            CacheVisuals();
        }

        if (m_cachedMesh == null)
        {
            UnityEngine.Debug.LogWarning("Arrow: Visual mesh not found for palming proxy. Assign ArrowMeshFilter in the Inspector.");
            return;
        }

        // This exact name is what DestroyCopiedProxies matches on clones.
        GameObject proxyGO = new GameObject("ArrowProxy");
        proxyGO.transform.SetParent(transform);
        proxyGO.transform.localScale = Vector3.one;
        proxyGO.transform.localRotation = Quaternion.identity;

        MeshFilter mf = proxyGO.AddComponent<MeshFilter>();
        MeshRenderer mr = proxyGO.AddComponent<MeshRenderer>();

        // Shared assets are assigned, so every proxy reuses the same mesh and material.
        mf.sharedMesh = m_cachedMesh;
        mr.sharedMaterial = m_cachedMaterial;

        PalmedProxyGOs.Add(proxyGO);
        UpdateProxyDisplay();
    }

    /// <summary>
    /// Palms another loose arrow, collecting it as a proxy and destroying the source.
    /// </summary>
    public void PalmOtherArrow(Arrow other)
    {
        // Only idle arrows can be absorbed; this arrow itself, null, lodged or flying ones are
        // ignored.
        if (other == null || other == this || other.m_isLodged || other.m_isFlying)
        {
            return;
        }

        // The other arrow is released first so no hand keeps a reference to an object about to be
        // destroyed.
        other.ForceBreakInteraction();
        AddPalmedProxy();
        // Only one proxy is added; proxies the other arrow carried are its children and are
        // destroyed with it.
        UnityEngine.Object.Destroy(other.gameObject);

        SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Grab, transform.position);
    }

    /// <summary>
    /// Pops the top palmed proxy arrow and spawns a physical Arrow into hand for loading weapons.
    /// </summary>
    public GameObject PopPalmedArrowToHand(FVRViveHand hand)
    {
        // Returns null and changes nothing when there is no hand or no proxy to pop.
        if (PalmedProxyGOs.Count == 0 || hand == null)
        {
            return null;
        }

        // Pops the newest proxy, the last in the list.
        int lastIndex = PalmedProxyGOs.Count - 1;
        GameObject proxyGo = PalmedProxyGOs[lastIndex];
        PalmedProxyGOs.RemoveAt(lastIndex);

        if (proxyGo != null)
        {
            UnityEngine.Object.Destroy(proxyGo);
        }

        GameObject prefabToSpawn = ArrowPrefab;
        if (prefabToSpawn == null)
        {
            prefabToSpawn = gameObject;
        }

        // The new arrow appears at the hand's pose; the old one keeps no proxies after the
        // transfer below.
        GameObject newArrowGO = UnityEngine.Object.Instantiate(prefabToSpawn, hand.transform.position, hand.transform.rotation);
        DestroyCopiedProxies(newArrowGO);
        Arrow newArrow = newArrowGO.GetComponent<Arrow>();

        if (newArrow != null)
        {
            // Resets the fresh copy's parent, layer and rigidbody before the hand takes it.
            newArrow.Unlodge();

            // Transfer remaining proxies to newly popped arrow to maintain inventory counts
            for (int i = 0; i < PalmedProxyGOs.Count; i++)
            {
                // Moves the count, not the objects: with 3 proxies, one is popped, the new arrow
                // builds 2 of its own, and this arrow's 2 are destroyed.
                newArrow.AddPalmedProxy();
            }

            DestroyAllProxies();
            newArrow.UpdateProxyDisplay();

            // The hand takes the new arrow.
            hand.RetrieveObject(newArrow);
        }

        return newArrowGO;
    }

    private void DropSinglePalmedArrow(FVRViveHand hand)
    {
        // Needs at least one proxy; the newest is turned into a loose arrow at its drawn pose.
        int lastIndex = PalmedProxyGOs.Count - 1;
        GameObject proxyGo = PalmedProxyGOs[lastIndex];

        Vector3 spawnPos = proxyGo.transform.position;
        Quaternion spawnRot = proxyGo.transform.rotation;

        PalmedProxyGOs.RemoveAt(lastIndex);
        UnityEngine.Object.Destroy(proxyGo);

        GameObject prefabToSpawn = ArrowPrefab;
        if (prefabToSpawn == null)
        {
            prefabToSpawn = gameObject;
        }

        GameObject dropGO = UnityEngine.Object.Instantiate(prefabToSpawn, spawnPos, spawnRot);
        DestroyCopiedProxies(dropGO);
        Rigidbody dropRB = dropGO.GetComponent<Rigidbody>();
        // The dropped arrow inherits this arrow's current velocity, so it follows a moving hand.
        if (dropRB != null && RootRigidbody != null)
        {
            dropRB.velocity = RootRigidbody.velocity;
        }

        SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Grab, spawnPos);

        // If emptied, update display state but do NOT destroy main object
        UpdateProxyDisplay();
    }

    private void SpawnAllPalmedAsWorldObjects()
    {
        // Spawns a loose arrow at each proxy's pose with this arrow's velocity; null entries are
        // skipped, and the list is cleared either way.
        GameObject prefabToSpawn = ArrowPrefab;
        if (prefabToSpawn == null)
        {
            prefabToSpawn = gameObject;
        }

        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            if (PalmedProxyGOs[i] != null)
            {
                Vector3 spawnPos = PalmedProxyGOs[i].transform.position;
                Quaternion spawnRot = PalmedProxyGOs[i].transform.rotation;

                GameObject dropGO = UnityEngine.Object.Instantiate(prefabToSpawn, spawnPos, spawnRot);
                DestroyCopiedProxies(dropGO);
                Rigidbody dropRB = dropGO.GetComponent<Rigidbody>();
                if (dropRB != null && RootRigidbody != null)
                {
                    dropRB.velocity = RootRigidbody.velocity;
                }

                UnityEngine.Object.Destroy(PalmedProxyGOs[i]);
            }
        }

        // Clearing after the loop keeps indices stable while proxies are destroyed.
        PalmedProxyGOs.Clear();
    }

    public void DestroyAllProxies()
    {
        // Destroys every proxy without spawning arrows; multishot and popping use it once the
        // proxies have been turned into real arrows.
        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            if (PalmedProxyGOs[i] != null)
            {
                UnityEngine.Object.Destroy(PalmedProxyGOs[i]);
            }
        }
        PalmedProxyGOs.Clear();
    }

    public void UpdateProxyDisplay()
    {
        // UpdateProxyDisplay is the public entry to the layout; palming, popping and dropping all
        // call it.
        UpdateProxyPositions();
    }

    private void UpdateProxyPositions()
    {
        // Places proxies in a row beside the arrow, all sharing its rotation.
        Vector3 centerPos = transform.position;
        Vector3 offsetDir = transform.right * PalmingDimensions.x + transform.up * PalmingDimensions.y;

        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            if (PalmedProxyGOs[i] != null)
            {
                // One-based spacing: with PalmingDimensions.x = 0.015 and 4 proxies they sit 1.5,
                // 3, 4.5 and 6 cm along the arrow's local right axis.
                PalmedProxyGOs[i].transform.position = centerPos + offsetDir * (i + 1);
                PalmedProxyGOs[i].transform.rotation = transform.rotation;
            }
        }
    }

    /// <summary>
    /// Accepts IFVRDamageable hits without reacting to them.
    /// </summary>
    public void Damage(Damage d)
    {
    }

    // --- GIZMOS ---

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // Yellow sphere at the nock, from the marker transform or the computed offset.
        Vector3 nockPos = NockTransform != null ? NockTransform.position : transform.TransformPoint(GetNockLocalOffset());
        Gizmos.DrawSphere(nockPos, 0.02f);

        Gizmos.color = Color.green;
        Vector3 axis = ModelForwardAxis.sqrMagnitude > 0.001f ? ModelForwardAxis.normalized : Vector3.forward;
        // Green 0.7 m ray from the nock along the configured forward axis.
        Gizmos.DrawRay(nockPos, transform.TransformDirection(axis) * 0.7f);
    }
}
