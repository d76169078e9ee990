/*
 * Simulates an arrow that can be held, fired on a custom ballistic path, stuck into what it hits,
 * and carried in a stack of extra visual-only arrows. Launch or LaunchMultishot starts flight,
 * FVRFixedUpdate then steps gravity and drag each physics tick and sweeps the travelled segment
 * with a raycast, and OnSweepHit picks one of three impact handlers that damage and lodge the
 * arrow. Extra arrows in the hand are child proxies listed in PalmedProxyGOs; UpdateInteraction
 * adds or drops them from controller input, and the drop, pop, release and multishot paths turn
 * proxies back into real arrow instances cloned from ArrowPrefab or this object. After any impact
 * a despawn countdown runs while the arrow is neither held nor in a quickbelt slot.
 */
using UnityEngine;
using FistVR;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Generic physics-based arrow class designed to be dropped into any Unity object or prefab.
/// Features adjustable model axes, physical nock offsets, and ballistic trajectories with gravity and drag.
/// </summary>
public class Arrow : FVRPhysicalObject, IFVRDamageable
{
    /// <summary>
    /// Pooled audio type built from a raw enum value; all three impact handlers play their hit
    /// sounds through it.
    /// </summary>
    private const FVRPooledAudioType ImpactAudioType = (FVRPooledAudioType)11;

    /// <summary>
    /// Distance along the local forward axis from the arrow pivot to the nock tail.
    /// </summary>
    [Tooltip("Distance along the local forward axis from the arrow pivot to the nock tail.")]
    public float NockOffset = 0f;

    /// <summary>
    /// Local axis representing the forward direction of the arrow. Default is +Z (0,0,1).
    /// </summary>
    [Tooltip("Local axis representing the forward direction of the arrow. Default is +Z (0,0,1).")]
    public Vector3 ModelForwardAxis = new Vector3(0f, 0f, 1f);

    /// <summary>
    /// Direct reference to the visual arrow MeshFilter. If not assigned, will search children.
    /// </summary>
    [Tooltip("Direct reference to the visual arrow MeshFilter. If not assigned, will search children.")]
    public MeshFilter ArrowMeshFilter;

    /// <summary>
    /// Direct reference to the visual arrow MeshRenderer. If not assigned, will search children.
    /// </summary>
    [Tooltip("Direct reference to the visual arrow MeshRenderer. If not assigned, will search children.")]
    public MeshRenderer ArrowMeshRenderer;

    /// <summary>
    /// Optional child transform marking the exact nock notch. If null, NockOffset is used.
    /// </summary>
    [Tooltip("Optional child transform marking the exact nock notch. If null, NockOffset is used.")]
    public Transform NockTransform;

    /// <summary>
    /// Prefab instantiated when dropping or splitting palmed arrows.
    /// </summary>
    [Tooltip("Prefab instantiated when dropping or splitting palmed arrows.")]
    public GameObject ArrowPrefab;

    /// <summary>
    /// Maximum number of extra arrows that can be palmed in the same hand.
    /// </summary>
    [Tooltip("Maximum number of extra arrows that can be palmed in the same hand.")]
    public int MaxPalmedAmount = 4;

    /// <summary>
    /// Lateral spacing applied to each palmed arrow held beside the main arrow.
    /// </summary>
    [Tooltip("Lateral spacing applied to each palmed arrow held beside the main arrow.")]
    public Vector3 PalmingDimensions = new Vector3(0.015f, 0f, 0f);

    /// <summary>
    /// Layers recognized as valid impact surfaces during ballistic sweep.
    /// </summary>
    [Tooltip("Layers recognized as valid impact surfaces during ballistic sweep.")]
    public LayerMask LM_Impact;

    /// <summary>
    /// Damage delivered upon arrow impact.
    /// </summary>
    [Tooltip("Damage delivered upon arrow impact.")]
    public float KineticDamage = 1500f;

    /// <summary>
    /// Piercing damage delivered upon arrow impact.
    /// </summary>
    [Tooltip("Piercing damage delivered upon arrow impact.")]
    public float PiercingDamage = 2500f;

    /// <summary>
    /// Depth in meters the arrow shaft penetrates into the hit target.
    /// </summary>
    [Tooltip("Depth in meters the arrow shaft penetrates into the hit target.")]
    public float PenetrationDepth = 0.25f;

    /// <summary>
    /// Gravity multiplier applied while the arrow is in ballistic flight.
    /// </summary>
    [Tooltip("Gravity multiplier applied while the arrow is in ballistic flight.")]
    public float GravityMultiplier = 1f;

    /// <summary>
    /// Aerodynamic drag multiplier applied while in flight.
    /// </summary>
    [Tooltip("Aerodynamic drag multiplier applied while in flight.")]
    public float DragMultiplier = 0.5f;

    /// <summary>
    /// Time in seconds before a spent or lodged arrow despawns.
    /// </summary>
    [Tooltip("Time in seconds before a spent or lodged arrow despawns.")]
    public float DespawnTime = 60f;

    /// <summary>
    /// Audio played when grabbing or palming an arrow.
    /// </summary>
    [Tooltip("Audio played when grabbing or palming an arrow.")]
    public AudioEvent AudEvent_Grab;

    /// <summary>
    /// Audio played when the arrow penetrates a solid surface.
    /// </summary>
    [Tooltip("Audio played when the arrow penetrates a solid surface.")]
    public AudioEvent AudEvent_HitSolid;

    /// <summary>
    /// Audio played when the arrow penetrates a flesh or meat target.
    /// </summary>
    [Tooltip("Audio played when the arrow penetrates a flesh or meat target.")]
    public AudioEvent AudEvent_HitMeat;

    /// <summary>
    /// Audio played when the arrow is retrieved or pulled from a surface.
    /// </summary>
    [Tooltip("Audio played when the arrow is retrieved or pulled from a surface.")]
    public AudioEvent AudEvent_Retrieve;

    /// <summary>
    /// Set by Launch and cleared by OnSweepHit; while true FVRFixedUpdate integrates flight and
    /// IsInteractable refuses grabs.
    /// </summary>
    private bool m_isFlying = false;
    /// <summary>
    /// Set by each impact handler (PinningArrow's pin paths too) and cleared by Unlodge;
    /// PalmOtherArrow and FindNearbyArrowToPalm refuse lodged arrows.
    /// </summary>
    protected bool m_isLodged = false;
    /// <summary>
    /// Joint created only by HandleRigidbodyImpact to pin the arrow to a moving body; Unlodge
    /// destroys it.
    /// </summary>
    private FixedJoint m_lodgedJoint = null;
    /// <summary>
    /// IFF code passed to Launch, copied into every Damage this arrow deals.
    /// </summary>
    private int m_sourceIFF;
    /// <summary>
    /// Launcher body whose colliders the sweep ignores, so the arrow can't strike the bow it left.
    /// </summary>
    private Rigidbody m_launcherRB;
    /// <summary>
    /// Seconds since the last Launch; the sweep stays off until it reaches 0.05.
    /// </summary>
    private float m_flightTime = 0f;
    /// <summary>
    /// Mesh and materials copied onto each palmed proxy; filled by CacheVisuals in Awake and
    /// refilled by AddPalmedProxy if empty.
    /// </summary>
    private Mesh m_cachedMesh;
    private Material[] m_cachedMaterials;

    /// <summary>
    /// Visual-only proxy children, in slot order; index i sits i+1 spacing steps from the arrow.
    /// Non-serialized, so a clone made with Instantiate starts with its own empty list.
    /// </summary>
    [System.NonSerialized]
    public List<GameObject> PalmedProxyGOs = new List<GameObject>();

    /// <summary>
    /// Position at the end of the previous swept tick (the launch point until the sweep starts);
    /// the sweep ray runs from here to the current position.
    /// </summary>
    private Vector3 m_lastPosition = Vector3.zero;
    /// <summary>
    /// Simulated velocity that FVRFixedUpdate integrates and writes into the rigidbody each tick.
    /// </summary>
    private Vector3 m_velocity = Vector3.zero;
    /// <summary>
    /// Bodies the sweep skips. LaunchMultishot hands one shared list to every arrow of a volley, so
    /// each skips all its siblings.
    /// </summary>
    private List<Rigidbody> m_ignoredRBs = new List<Rigidbody>();
    /// <summary>
    /// Turned on by OnSweepHit and off by Launch, so the countdown pauses while held or slotted and
    /// starts afresh after the next impact.
    /// </summary>
    private bool m_isKillCounting = false;
    /// <summary>
    /// Remaining despawn time, reset to DespawnTime in Awake; with 60 s and a 0.02 s tick it lasts
    /// 3000 free ticks.
    /// </summary>
    private float m_killTimer = 60f;

    /// <summary>
    /// True if the arrow is currently flying ballistically.
    /// </summary>
    public bool IsFlying => m_isFlying;

    /// <summary>
    /// True if the arrow is embedded/lodged inside a target or surface.
    /// </summary>
    public bool IsLodged => m_isLodged;

    /// <summary>
    /// Returns current velocity magnitude.
    /// </summary>
    public float FlightSpeed => m_velocity.magnitude;

    /// <summary>
    /// Returns the number of extra arrows currently palmed.
    /// </summary>
    public int PalmedCount => PalmedProxyGOs.Count;

    /// <summary>
    /// Read only by EndInteraction; BeginInteraction sets it back to true on every grab, so a false
    /// value holds only until the next grab.
    /// </summary>
    private bool m_proxyDumpFlag = true;

    /// <summary>
    /// Allows or disallows PalmedProxyGOs from being dumped onto the ground when base class calls BeginInteraction/EndInteraction.
    /// </summary>
    public void SetProxyDump(bool canDump)
    {
        // Pass false before a release to keep the palmed proxies instead of spawning them as world
        // arrows.
        m_proxyDumpFlag = canDump;
    }

    /// <summary>
    /// Calculates the local-space offset of the arrow nock notch relative to the pivot transform.
    /// </summary>
    public Vector3 GetNockLocalOffset()
    {
        // A nock marker wins over NockOffset; its world position is turned into this transform's
        // local space.
        if (NockTransform != null)
        {
            return transform.InverseTransformPoint(NockTransform.position);
        }
        
        // An axis with squared length at or below 0.001 falls back to +Z; e.g. axis (0,0,2) and
        // NockOffset 0.35 give (0,0,0.35).
        Vector3 axis = (ModelForwardAxis.sqrMagnitude > 0.001f) ? ModelForwardAxis.normalized : Vector3.forward;
        return axis * NockOffset;
    }

    public override void Awake()
    {
        // The base Awake runs before the visuals are cached and the despawn timer is armed.
        base.Awake();
        CacheVisuals();
        m_killTimer = DespawnTime;
    }

    /// <summary>
    /// Caches mesh and material references automatically by scanning child objects.
    /// </summary>
    private void CacheVisuals()
    {
        // Each of mesh and materials tries the assigned component, then the first matching child
        // including inactive ones, then a SkinnedMeshRenderer; if all fail the cache stays null.
        if (ArrowMeshFilter != null && ArrowMeshFilter.sharedMesh != null)
        {
            m_cachedMesh = ArrowMeshFilter.sharedMesh;
        }
        else
        {
            // Search children
            MeshFilter foundFilter = GetComponentInChildren<MeshFilter>(true);
            if (foundFilter != null && foundFilter.sharedMesh != null)
            {
                m_cachedMesh = foundFilter.sharedMesh;
            }
            else 
            {
                // Try SkinnedMeshRenderer for stringed arrows
                SkinnedMeshRenderer skinned = GetComponentInChildren<SkinnedMeshRenderer>(true);
                if (skinned != null && skinned.sharedMesh != null)
                {
                    m_cachedMesh = skinned.sharedMesh;
                }
            }
        }

        // Materials are searched separately from the mesh, so they can come from a different child
        // than the mesh did.
        if (ArrowMeshRenderer != null && ArrowMeshRenderer.sharedMaterials != null && ArrowMeshRenderer.sharedMaterials.Length > 0)
        {
            m_cachedMaterials = ArrowMeshRenderer.sharedMaterials;
        }
        else
        {
            MeshRenderer foundRenderer = GetComponentInChildren<MeshRenderer>(true);
            if (foundRenderer != null && foundRenderer.sharedMaterials != null && foundRenderer.sharedMaterials.Length > 0)
            {
                m_cachedMaterials = foundRenderer.sharedMaterials;
            }
            else
            {
                SkinnedMeshRenderer skinned = GetComponentInChildren<SkinnedMeshRenderer>(true);
                if (skinned != null && skinned.sharedMaterials != null && skinned.sharedMaterials.Length > 0)
                {
                    m_cachedMaterials = skinned.sharedMaterials;
                }
            }
        }
    }

    public override bool IsInteractable()
    {
        // Flying arrows can't be grabbed; otherwise the base rules decide.
        return !m_isFlying && base.IsInteractable();
    }

    public void SetIgnoredRBs(List<Rigidbody> rbs)
    {
        // Stores the list reference itself, so later changes to that list affect this arrow's
        // sweep too.
        m_ignoredRBs = rbs;
    }

    /// <summary>
    /// Launches the arrow ballistically.
    /// Aligns local model pivot along velocity, un-parents rigidbody, and applies initial velocity vector.
    /// </summary>
    public void Launch(Vector3 velocity, int iffCode, Rigidbody launcherRB)
    {
        // Clears lodged state, flight time and the despawn countdown so a reused arrow starts a
        // fresh flight, with the sweep off for the first 0.05 s.
        m_isFlying = true;
        m_isLodged = false;
        m_isKillCounting = false;
        m_killTimer = DespawnTime;
        m_flightTime = 0f;
        m_velocity = velocity;
        m_sourceIFF = iffCode;
        m_launcherRB = launcherRB;

        // Resets the sweep start to the launch point so the first ray doesn't span from an older
        // position.
        m_lastPosition = transform.position;

        // Align transform heading along flight path
        if (velocity.sqrMagnitude > 0.01f)
        {
            Vector3 axis = (ModelForwardAxis.sqrMagnitude > 0.001f) ? ModelForwardAxis.normalized : Vector3.forward;
            Quaternion correction = Quaternion.FromToRotation(axis, Vector3.forward);
            transform.rotation = Quaternion.LookRotation(velocity.normalized, transform.up) * Quaternion.Inverse(correction);
        }

        if (RootRigidbody == null)
        {
            // Brings the rigidbody back when it has been removed, e.g. by a flesh impact.
            RecoverRigidbody();
        }

        if (RootRigidbody != null)
        {
            RootRigidbody.isKinematic = false;
            // Gravity is added by hand in FVRFixedUpdate, so engine gravity stays off to avoid
            // applying it twice.
            RootRigidbody.useGravity = false; // Custom ballistic simulation
            RootRigidbody.velocity = velocity;
            RootRigidbody.angularVelocity = Vector3.zero;
            RootRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }

    }

    /// <summary>
    /// Launches this arrow together with all palmed arrows, fanned out by an angular spread.
    /// </summary>
    public void LaunchMultishot(Vector3 mainVelocity, int iffCode, Rigidbody launcherRB, float spreadAngle, Vector3 bowUp)
    {
        // The fan is centred on the aim: with 3 arrows and spreadAngle 5, startAngle is -5, the
        // proxies fly at -5 and +5 and this arrow takes the middle slot, at 0.
        int totalArrows = 1 + PalmedProxyGOs.Count;
        
        // Use ArrowPrefab if assigned, otherwise clone this object
        GameObject spawnPrefab = ArrowPrefab;
        if (spawnPrefab == null)
        {
            spawnPrefab = this.gameObject;
        }

        float startAngle = -((totalArrows - 1) * 0.5f) * spreadAngle;
        Vector3 cleanDir = mainVelocity.normalized;
        float speed = mainVelocity.magnitude;

        // This arrow's colliders are read once; every clone is set to ignore them.
        Collider[] myColliders = GetComponentsInChildren<Collider>();
        // Null when there is no launcher body, which skips the clone-versus-launcher ignore pass.
        Collider[] launcherColliders = launcherRB != null ? launcherRB.GetComponentsInChildren<Collider>(true) : null;

        List<Arrow> allArrows = new List<Arrow>();
        List<Rigidbody> allRBs = new List<Rigidbody>();

        // This arrow is listed first so every clone also ignores it and its body ends up in the
        // shared ignore list.
        allArrows.Add(this);
        if (RootRigidbody != null)
        {
            allRBs.Add(RootRigidbody);
        }

        // Instantiate proxy arrows and apply velocities
        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            // Proxies fill the fan's slots in order, skipping the middle one (the lower middle for
            // an even count), which is left for this arrow.
            float deviationAngle = startAngle + (i < (totalArrows - 1) / 2 ? i : i + 1) * spreadAngle;
            Quaternion rot = Quaternion.AngleAxis(deviationAngle, bowUp);
            Vector3 vel = rot * cleanDir * speed;

            // Offset nock laterally per slot
            Vector3 lateralOffset = transform.right * ((i - ((PalmedProxyGOs.Count - 1) * 0.5f)) * 0.03f);
            Vector3 spawnPos = transform.position + lateralOffset;

            // The spread rotation is applied on top of the current pose so the clone already faces
            // its own flight direction.
            Quaternion spawnRot = rot * transform.rotation;
            GameObject spawned = GameObject.Instantiate(spawnPrefab, spawnPos, spawnRot);

            // Delete any visual proxies in the spawned prefab
            Transform[] spawnedTransforms = spawned.GetComponentsInChildren<Transform>(true);
            // When the source is this object the clone also copies its proxy children; they are
            // removed by their "ArrowProxy" name, walking backwards.
            for (int j = spawnedTransforms.Length - 1; j >= 0; j--)
            {
                if (spawnedTransforms[j] != null && spawnedTransforms[j].gameObject.name.Contains("ArrowProxy"))
                {
                    GameObject.Destroy(spawnedTransforms[j].gameObject);
                }
            }

            Arrow spawnedArrow = spawned.GetComponent<Arrow>();
            if (spawnedArrow != null)
            {
                // Clears lodged state on the clone, frees its parent and restores its colliders
                // and rigidbody before it flies.
                spawnedArrow.Unlodge();
                spawnedArrow.PalmedProxyGOs.Clear();

                Collider[] spawnedColliders = spawned.GetComponentsInChildren<Collider>();
                // Collisions are switched off between the clone and the launcher, this arrow and
                // every clone made earlier, so the volley can't knock itself apart at spawn.
                if (launcherColliders != null)
                {
                    for (int a = 0; a < spawnedColliders.Length; a++)
                    {
                        for (int b = 0; b < launcherColliders.Length; b++)
                        {
                            Physics.IgnoreCollision(spawnedColliders[a], launcherColliders[b], true);
                        }
                    }
                }
                for (int x = 0; x < spawnedColliders.Length; x++)
                {
                    for (int y = 0; y < myColliders.Length; y++)
                    {
                        Physics.IgnoreCollision(spawnedColliders[x], myColliders[y], true);
                    }
                }
                for (int m = 0; m < allArrows.Count; m++)
                {
                    Collider[] aColliders = allArrows[m].GetComponentsInChildren<Collider>();
                    for (int x = 0; x < spawnedColliders.Length; x++)
                    {
                        for (int y = 0; y < aColliders.Length; y++)
                        {
                            Physics.IgnoreCollision(spawnedColliders[x], aColliders[y], true);
                        }
                    }
                }
                allArrows.Add(spawnedArrow);
                if (spawnedArrow.RootRigidbody != null)
                {
                    allRBs.Add(spawnedArrow.RootRigidbody);
                }

                // Each clone is launched as it is made; the shared ignore list is attached after
                // the loop, before any of them gets a physics tick.
                spawnedArrow.Launch(vel, iffCode, launcherRB);
            }
        }

        // Proxies are destroyed before this arrow's own launch so none of them fly along as
        // children.
        DestroyAllProxies();

        for (int n = 0; n < allArrows.Count; n++)
        {
            allArrows[n].SetIgnoredRBs(allRBs);
        }
 
        // Launch the main arrow last at the middle spread angle
        Quaternion mainRot = Quaternion.AngleAxis(startAngle + ((totalArrows - 1) / 2) * spreadAngle, bowUp);
        Vector3 mainVel = mainRot * cleanDir * speed;
        Launch(mainVel, iffCode, launcherRB);
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        // A lodged arrow is freed first, dropping its joint, parent and no-collision layer, before
        // the base grab runs.
        if (m_isLodged)
        {
            Unlodge();
            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Retrieve, transform.position);
        }
        if (m_launcherRB != null)
        {
            // A volley's clone had its collisions with the launcher switched off at spawn; picked
            // up, it may meet the launcher again (a bow must be able to nock it).
            Collider[] launcherColliders = m_launcherRB.GetComponentsInChildren<Collider>(true);
            foreach (Collider own in GetComponentsInChildren<Collider>())
            {
                for (int i = 0; i < launcherColliders.Length; i++)
                {
                    Physics.IgnoreCollision(own, launcherColliders[i], false);
                }
            }
        }
        base.BeginInteraction(hand);
        // Blocks palming for 0.2 s so the press that made the grab doesn't also palm an arrow.
        m_pickUpCooldown = 0.2f;
        m_proxyDumpFlag = true;
        UpdateProxyDisplay();
    }

    private float m_pickUpCooldown = 0f;

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        // Both flags are read for this frame only and feed the palm and drop steps below.
        bool swipeDown = false;
        bool swipeUp = false;

        if (hand.IsInStreamlinedMode)
        {
            // Streamlined mode: the A/X button counts while held, so holding it keeps palming once
            // per 0.2 s cooldown up to MaxPalmedAmount; B/Y only on its press frame.
            if (hand.Input.AXButtonPressed || hand.Input.AXButtonDown)
            {
                swipeDown = true;
            }
            if (hand.Input.BYButtonDown)
            {
                swipeUp = true;
            }
        }
        else
        {
            // Touchpad: the press frame must lie within 45 degrees of down or up and past a 0.1
            // dead zone; holding down past the press frame keeps palming, holding up drops only
            // once.
            if (hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.1f)
            {
                if (Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
                {
                    swipeDown = true;
                }
                else if (Vector2.Angle(hand.Input.TouchpadAxes, Vector2.up) < 45f)
                {
                    swipeUp = true;
                }
            }
            else if (hand.Input.TouchpadPressed && hand.Input.TouchpadAxes.magnitude > 0.1f)
            {
                if (Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
                {
                    swipeDown = true;
                }
            }
        }

        // Palming is limited by MaxPalmedAmount and the cooldown, so the default 4 allows 5 arrows
        // in the hand.
        if (swipeDown && PalmedProxyGOs.Count < MaxPalmedAmount && m_pickUpCooldown <= 0f)
        {
            // Priority 1: Check the quickbelt slot directly touched by the hand capsule collider
            if (hand.CurrentHoveredQuickbeltSlotDirty != null)
            {
                // The slot's arrow is found through HeldObject first, then CurObject.
                Arrow slotArrow = hand.CurrentHoveredQuickbeltSlotDirty.HeldObject as Arrow;
                if (slotArrow == null)
                {
                    slotArrow = hand.CurrentHoveredQuickbeltSlotDirty.CurObject as Arrow;
                }

                if (slotArrow != null)
                {
                    AddPalmedProxy();
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Grab, hand.Input.Pos);

                    // A slot arrow carrying palmed arrows gives up its last one and stays in its
                    // slot, as does a spawn-locked or harnessed one; any other is detached and
                    // destroyed.
                    if (slotArrow.PalmedCount > 0)
                    {
                        Destroy(slotArrow.PalmedProxyGOs[slotArrow.PalmedCount - 1]);
                        slotArrow.PalmedProxyGOs.RemoveAt(slotArrow.PalmedCount - 1);
                    }
                    else if (!slotArrow.m_isSpawnLock && !slotArrow.m_isHardnessed)
                    {
                        // Detach from slot
                        hand.CurrentHoveredQuickbeltSlotDirty.HeldObject = null;
                        hand.CurrentHoveredQuickbeltSlotDirty.CurObject = null;
                        slotArrow.SetQuickBeltSlot(null);
                        Destroy(slotArrow.gameObject);
                    }
                    
                    m_pickUpCooldown = 0.2f;
                    return;
                }
            }

            // Priority 2: Look for arrow in other hand or nearby in world space
            Arrow targetArrow = FindNearbyArrowToPalm(hand);
            if (targetArrow != null)
            {
                PalmOtherArrow(targetArrow);
                m_pickUpCooldown = 0.2f;
            }
        }

        // Dropping runs even on a frame that just palmed from nearby, since the two checks are
        // separate.
        if (swipeUp && PalmedProxyGOs.Count > 0)
        {
            DropSinglePalmedArrow(hand);
        }
    }

    private Arrow FindNearbyArrowToPalm(FVRViveHand hand)
    {
        // Hand Check
        if (hand.OtherHand != null && hand.OtherHand.CurrentInteractable != null)
        {
            // An arrow in the other hand is taken while it is still held, once the hands are
            // within 0.35 m.
            Arrow otherArrow = hand.OtherHand.CurrentInteractable as Arrow;
            if (otherArrow != null && otherArrow != this && Vector3.Distance(hand.Input.Pos, hand.OtherHand.Input.Pos) < 0.35f)
            {
                return otherArrow;
            }
        }

        // Radius search around the hand
        Vector3 pos = hand.Input.Pos;
        // No layer mask, so any collider within 0.35 m is tested; the first arrow that qualifies,
        // in the order returned, is used.
        Collider[] nearby = Physics.OverlapSphere(pos, 0.35f);
        for (int i = 0; i < nearby.Length; i++)
        {
            Arrow arrow = null;
            if (nearby[i].attachedRigidbody != null)
            {
                // The arrow is looked for on the collider's rigidbody object, then up the
                // collider's parents.
                arrow = nearby[i].attachedRigidbody.gameObject.GetComponent<Arrow>();
            }
            if (arrow == null)
            {
                arrow = nearby[i].GetComponentInParent<Arrow>();
            }

            // Loose arrows only: lodged, flying, slotted or held ones are skipped.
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
        // A release with proxies turns each of them into a world arrow unless SetProxyDump(false)
        // was called since the last grab.
        if (PalmedProxyGOs.Count > 0 && m_proxyDumpFlag)
        {
            SpawnAllPalmedAsWorldObjects();
        }
    }

    public override void EndInteractionIntoInventorySlot(FVRViveHand hand, FVRQuickBeltSlot slot)
    {
        base.EndInteractionIntoInventorySlot(hand, slot);
        // Going into a slot keeps the proxies and snaps them to the arrow's new pose.
        UpdateProxyDisplay();
    }

    public override void FVRFixedUpdate()
    {
        base.FVRFixedUpdate();

        // Runs every tick, held or not, so the 0.2 s window expires in real time.
        if (m_pickUpCooldown > 0f)
        {
            m_pickUpCooldown -= Time.fixedDeltaTime;
        }

        // The despawn countdown runs only after an impact and only while the arrow is neither
        // slotted nor held.
        if (m_isKillCounting && QuickbeltSlot == null && !IsHeld)
        {
            m_killTimer -= Time.fixedDeltaTime;
            if (m_killTimer <= 0f)
            {
                Destroy(gameObject);
                // Returns right away so no flight or sweep work runs on an arrow being destroyed.
                return;
            }
        }

        if (IsHeld)
        {
            // Proxies follow the held arrow every physics tick.
            UpdateProxyPositions();
        }

        if (!m_isFlying)
        {
            return;
        }

        float dt = Time.fixedDeltaTime;
        m_flightTime += dt;

        // Integrated gravity and aerodynamic drag
        m_velocity += Vector3.down * 9.81f * GravityMultiplier * dt;
        // Quadratic drag: at 60 m/s, DragMultiplier 0.5 and dt 0.02 the factor is
        // 0.015*0.5*0.02*60 = 0.009, so speed drops by about 0.9% this tick.
        m_velocity -= m_velocity * (0.015f * DragMultiplier * dt * m_velocity.magnitude);

        if (RootRigidbody != null)
        {
            // The rigidbody is given the simulated velocity each tick, so the engine only moves
            // the arrow along it.
            RootRigidbody.velocity = m_velocity;
        }

        // Continuous aerodynamic alignment
        if (m_velocity.sqrMagnitude > 0.01f)
        {
            // Same heading rule as in Launch, so the arrow keeps facing its velocity as the path
            // bends down.
            Vector3 axis = (ModelForwardAxis.sqrMagnitude > 0.001f) ? ModelForwardAxis.normalized : Vector3.forward;
            Quaternion correction = Quaternion.FromToRotation(axis, Vector3.forward);
            transform.rotation = Quaternion.LookRotation(m_velocity.normalized, transform.up) * Quaternion.Inverse(correction);
        }

        // Continuous raycast sweep against high-speed tunneling
        Vector3 currentPos = transform.position;
        Vector3 posDelta = currentPos - m_lastPosition;
        float dist = posDelta.magnitude;

        // Flight time is added before this check, so with a 0.02 s tick the first two ticks aren't
        // swept; m_lastPosition stays at the launch point until then, so the first sweep covers
        // their travel too.
        if (m_flightTime >= 0.05f && dist > 0.001f)
        {
            Ray ray = new Ray(m_lastPosition, posDelta.normalized);
            // Only LM_Impact layers are tested and triggers are skipped; the hits are sorted
            // nearest first, and the first one left after filtering ends the flight.
            RaycastHit[] hits = Physics.RaycastAll(ray, dist, LM_Impact, QueryTriggerInteraction.Ignore);
            System.Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));
            for (int h = 0; h < hits.Length; h++)
            {
                // Filter out collisions with our own Rigidbody, the launcher Rigidbody, or ignored Rigidbodies
                if (hits[h].collider.attachedRigidbody == RootRigidbody)
                {
                    continue;
                }
                if (m_launcherRB != null && hits[h].collider.attachedRigidbody == m_launcherRB)
                {
                    continue;
                }
                // Hits on bodies in the ignore list, such as others of the same volley, are passed
                // over.
                if (m_ignoredRBs.Count > 0 && m_ignoredRBs.Contains(hits[h].collider.attachedRigidbody))
                {
                    continue;
                }
                OnSweepHit(hits[h]);
                break;
            }
        }

        // Stored after the sweep so the next ray starts where this tick ended.
        if (m_flightTime >= 0.05f)
        {
            m_lastPosition = transform.position;
        }
    }

    /// <summary>
    /// Executed when continuous raycast sweep detects a valid impact target.
    /// </summary>
    public virtual void OnSweepHit(RaycastHit hit)
    {
        // Guards against handling a second hit after flight has already ended.
        if (!m_isFlying)
        {
            return;
        }

        // Flight ends before the handlers run, so FVRFixedUpdate stops integrating from the next
        // tick on.
        m_isFlying = false;

        Vector3 forwardDir = m_velocity.normalized;

        // Shift position to lodge tail inside hit surface
        transform.position = hit.point + (forwardDir * PenetrationDepth);

        Vector3 axis = (ModelForwardAxis.sqrMagnitude > 0.001f) ? ModelForwardAxis.normalized : Vector3.forward;
        Quaternion correction = Quaternion.FromToRotation(axis, Vector3.forward);
        transform.rotation = Quaternion.LookRotation(forwardDir, transform.up) * Quaternion.Inverse(correction);

        // Analyze Target
        SosigLink sosigLink = null;
        // A SosigLink is looked for on the hit body's object, then on the collider's direct parent
        // only.
        if (hit.collider.attachedRigidbody != null)
        {
            sosigLink = hit.collider.attachedRigidbody.gameObject.GetComponent<SosigLink>();
        }
        if (sosigLink == null && hit.collider.transform.parent != null)
        {
            sosigLink = hit.collider.transform.parent.gameObject.GetComponent<SosigLink>();
        }

        // Order of cases: SosigLink, then any other rigidbody, then static geometry.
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

        // Set for every hit, so an arrow despawns DespawnTime seconds after impact once it is left
        // free.
        m_isKillCounting = true;
    }

    protected virtual void HandleSosigImpact(SosigLink link, RaycastHit hit, Vector3 forwardDir)
    {
        // Builds a projectile Damage from this arrow's values and IFF and applies it through the
        // link.
        Damage dam = new Damage();
        dam.Class = FistVR.Damage.DamageClass.Projectile;
        dam.damageSize = 0.015f;
        dam.hitNormal = -forwardDir;
        dam.strikeDir = forwardDir;
        dam.Source_IFF = m_sourceIFF;
        dam.point = hit.point;
        dam.Dam_TotalKinetic = KineticDamage;
        dam.Dam_Piercing = PiercingDamage;

        link.Damage(dam);
        // After the damage, KillSosig is also called whenever S is set and its BodyState isn't
        // Dead.
        if (link.S != null && link.S.BodyState != Sosig.SosigBodyState.Dead)
        {
            link.S.KillSosig();
        }

        // The arrow is parented to the link and its colliders moved to NoCol, so it rides along
        // without pushing the body.
        m_isLodged = true;
        StoreAndDestroyRigidbody();
        transform.SetParent(link.transform);
        SetAllCollidersToLayer(false, "NoCol");

        SM.PlayCoreSoundDelayed(ImpactAudioType, AudEvent_HitMeat, transform.position, 0.01f);
    }

    protected virtual void HandleRigidbodyImpact(Rigidbody targetRB, RaycastHit hit, Vector3 forwardDir)
    {
        // A hit on its own body returns before any damage or lodging.
        if (targetRB == RootRigidbody)
        {
            return;
        }

        // Damage goes to an IFVRDamageable on the hit object or its parent, if one exists.
        DamageComponent(hit.collider.gameObject, hit.point, forwardDir);

        m_isLodged = true;
        SetAllCollidersToLayer(false, "NoCol");

        if (RootRigidbody != null)
        {
            // The arrow stays non-kinematic and a FixedJoint ties it to the target body, so it
            // moves with that body until Unlodge destroys the joint.
            RootRigidbody.isKinematic = false;
            m_lodgedJoint = gameObject.AddComponent<FixedJoint>();
            m_lodgedJoint.connectedBody = targetRB;
        }

        SM.PlayCoreSoundDelayed(ImpactAudioType, AudEvent_HitSolid, transform.position, 0.01f);
    }

    protected virtual void HandleStaticImpact(RaycastHit hit)
    {
        // Static hits take the direction from transform.forward, not the flight velocity used by
        // the other handlers.
        DamageComponent(hit.collider.gameObject, hit.point, transform.forward);

        m_isLodged = true;
        SetAllCollidersToLayer(false, "NoCol");

        if (RootRigidbody != null)
        {
            // Kinematic keeps the arrow where it was placed, stuck in the surface.
            RootRigidbody.isKinematic = true;
        }

        SM.PlayCoreSoundDelayed(ImpactAudioType, AudEvent_HitSolid, transform.position, 0.01f);
    }

    protected void DamageComponent(GameObject go, Vector3 hitPoint, Vector3 dir)
    {
        // Only the object and its direct parent are checked; with neither damageable, no damage is
        // dealt but the caller still lodges the arrow.
        IFVRDamageable dmg = go.GetComponent<IFVRDamageable>();
        if (dmg == null && go.transform.parent != null)
        {
            dmg = go.transform.parent.GetComponent<IFVRDamageable>();
        }

        if (dmg != null)
        {
            Damage damage = new Damage();
            damage.Class = FistVR.Damage.DamageClass.Projectile;
            damage.damageSize = 0.015f;
            damage.hitNormal = -dir;
            damage.strikeDir = dir;
            damage.Source_IFF = m_sourceIFF;
            damage.point = hitPoint;
            damage.Dam_TotalKinetic = KineticDamage;
            damage.Dam_Piercing = PiercingDamage;
            dmg.Damage(damage);
        }
    }

    /// <summary>
    /// Unlodges the arrow from its target, recovering rigidbody physics.
    /// </summary>
    public virtual void Unlodge()
    {
        // Undoes every lodge kind: the joint, the parent, the NoCol layer and the kinematic hold of
        // a static hit, and gives back the gravity that Launch turned off. Also used on fresh
        // clones so they start free.
        m_isLodged = false;
        if (m_lodgedJoint != null)
        {
            Destroy(m_lodgedJoint);
            m_lodgedJoint = null;
        }

        transform.SetParent(null);
        SetAllCollidersToLayer(false, "Default");
        RecoverRigidbody();
        RecoverDrag();
        RootRigidbody.isKinematic = false;
        RootRigidbody.useGravity = UsesGravity;
    }

    /// <summary>
    /// Spawns a visual proxy arrow beside the held arrow.
    /// </summary>
    public void AddPalmedProxy()
    {
        // Recover visuals cache if missing
        if (m_cachedMesh == null || m_cachedMaterials == null || m_cachedMaterials.Length == 0)
        {
            // The cache is refilled when it is empty, e.g. when Awake ran before the visual
            // children existed.
            CacheVisuals();
        }

        // Without a mesh no proxy is added, so the palm count doesn't rise even though callers may
        // still destroy the source arrow.
        if (m_cachedMesh == null)
        {
            Debug.LogWarning("Arrow: Visual mesh not found for palming proxy. Assign ArrowMeshFilter in the Inspector.");
            return;
        }

        // The "ArrowProxy" name is what the spawn paths search for to strip proxies from clones of
        // this object.
        GameObject proxy = new GameObject("ArrowProxy");
        proxy.transform.SetParent(transform);
        proxy.transform.localScale = Vector3.one;
        proxy.transform.localRotation = Quaternion.identity;

        MeshFilter mf = proxy.AddComponent<MeshFilter>();
        MeshRenderer mr = proxy.AddComponent<MeshRenderer>();
        mf.sharedMesh = m_cachedMesh;
        mr.sharedMaterials = m_cachedMaterials;

        // New proxies go to the end of the list, so the last one added is the first removed by
        // drop and pop.
        PalmedProxyGOs.Add(proxy);
        UpdateProxyDisplay();
    }

    /// <summary>
    /// Adds a proxy from another arrow and destroys the picked-up arrow object.
    /// </summary>
    public void PalmOtherArrow(Arrow other)
    {
        // Refuses itself and lodged or flying arrows; the caller's cooldown is set either way.
        if (other == null || other == this || other.m_isLodged || other.m_isFlying)
        {
            return;
        }

        // The other arrow may still be in the other hand, so its interaction is broken before it
        // is destroyed.
        other.ForceBreakInteraction();
        AddPalmedProxy();
        Destroy(other.gameObject);
        SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Grab, transform.position);
    }

    /// <summary>
    /// Pops the last palmed proxy arrow, instantiates a real physics arrow, and transfers interaction to hand.
    /// </summary>
    public GameObject PopPalmedArrowToHand(FVRViveHand hand)
    {
        // Needs at least one proxy and a hand that is grabbing this frame; otherwise nothing
        // changes and null is returned.
        if (PalmedProxyGOs.Count == 0 || hand == null || !hand.Input.IsGrabbing)
        {
            return null;
        }

        int lastIdx = PalmedProxyGOs.Count - 1;
        GameObject proxyGO = PalmedProxyGOs[lastIdx];
        PalmedProxyGOs.RemoveAt(lastIdx);
        if (proxyGO != null)
        {
            Destroy(proxyGO);
        }

        // Use ArrowPrefab if assigned, otherwise clone this object
        GameObject spawnPrefab = ArrowPrefab;
        if (spawnPrefab == null)
        {
            spawnPrefab = this.gameObject;
        }

        // The real arrow appears at the hand's pose, not at the removed proxy's pose.
        GameObject spawned = Instantiate(spawnPrefab, hand.transform.position, hand.transform.rotation);

        // Delete visual proxies inside the prefab
        Transform[] transforms = spawned.GetComponentsInChildren<Transform>(true);
        for (int i = transforms.Length - 1; i >= 0; i--)
        {
            if (transforms[i] != null && transforms[i].gameObject.name.Contains("ArrowProxy"))
            {
                Destroy(transforms[i].gameObject);
            }
        }

        Arrow spawnedArrow = spawned.GetComponent<Arrow>();
        if (spawnedArrow != null)
        {
            spawnedArrow.Unlodge();

            // Transfer remaining stack to child arrow before hand retrieval clears our proxies
            for (int i = 0; i < PalmedProxyGOs.Count; i++)
            {
                spawnedArrow.AddPalmedProxy();
            }
            DestroyAllProxies();
            spawnedArrow.UpdateProxyDisplay();
            // The hand takes the new arrow, which now holds the stack.
            hand.RetrieveObject(spawnedArrow);
        }

        return spawned;
    }

    /// <summary>
    /// Drops a single palmed arrow as a world physics object.
    /// </summary>
    private void DropSinglePalmedArrow(FVRViveHand hand)
    {
        // Callers check Count > 0 first; the last proxy's current pose sets where the real arrow
        // appears.
        int lastIdx = PalmedProxyGOs.Count - 1;
        GameObject proxyGO = PalmedProxyGOs[lastIdx];
        Vector3 dropPos = proxyGO.transform.position;
        Quaternion dropRot = proxyGO.transform.rotation;

        PalmedProxyGOs.RemoveAt(lastIdx);
        Destroy(proxyGO);

        // Use ArrowPrefab if assigned, otherwise clone this object
        GameObject spawnPrefab = ArrowPrefab;
        if (spawnPrefab == null)
        {
            spawnPrefab = this.gameObject;
        }

        GameObject spawned = Instantiate(spawnPrefab, dropPos, dropRot);

        Transform[] transforms = spawned.GetComponentsInChildren<Transform>(true);
        for (int i = transforms.Length - 1; i >= 0; i--)
        {
            if (transforms[i] != null && transforms[i].gameObject.name.Contains("ArrowProxy"))
            {
                Destroy(transforms[i].gameObject);
            }
        }

        // apply inherited velocity if dropped while the arrow is moving
        Rigidbody droppedRB = spawned.GetComponent<Rigidbody>();
        // The dropped arrow starts with this arrow's rigidbody velocity so a moving hand throws it
        // along.
        if (droppedRB != null && this.RootRigidbody != null)
        {
            droppedRB.velocity = this.RootRigidbody.velocity;
        }

        SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Grab, dropPos);
        // The remaining proxies are moved back into their slots.
        UpdateProxyDisplay();
    }

    /// <summary>
    /// Spawns all palmed proxy arrows as independent physics objects when the arrow is released.
    /// </summary>
    private void SpawnAllPalmedAsWorldObjects()
    {
        // Use ArrowPrefab if assigned, otherwise clone this object
        GameObject spawnPrefab = ArrowPrefab;
        if (spawnPrefab == null)
        {
            spawnPrefab = this.gameObject;
        }

        // Each proxy is turned into a real arrow at its own pose with this arrow's velocity; the
        // list is cleared only after the loop, so indices stay valid.
        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            if (PalmedProxyGOs[i] != null)
            {
                Vector3 pos = PalmedProxyGOs[i].transform.position;
                Quaternion rot = PalmedProxyGOs[i].transform.rotation;

                GameObject spawned = Instantiate(spawnPrefab, pos, rot);

                Transform[] transforms = spawned.GetComponentsInChildren<Transform>(true);
                for (int j = transforms.Length - 1; j >= 0; j--)
                {
                    if (transforms[j] != null && transforms[j].gameObject.name.Contains("ArrowProxy"))
                    {
                        Destroy(transforms[j].gameObject);
                    }
                }

                // apply inherited velocity if dropped while moving
                Rigidbody droppedRB = spawned.GetComponent<Rigidbody>();
                if (droppedRB != null && this.RootRigidbody != null)
                {
                    droppedRB.velocity = this.RootRigidbody.velocity;
                }

                Destroy(PalmedProxyGOs[i]);
            }
        }
        PalmedProxyGOs.Clear();
    }

    /// <summary>
    /// Destroys all spawned visual proxy arrows.
    /// </summary>
    public void DestroyAllProxies()
    {
        // Unlike SpawnAllPalmedAsWorldObjects, this discards the proxies without making real
        // arrows.
        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            if (PalmedProxyGOs[i] != null)
            {
                Destroy(PalmedProxyGOs[i]);
            }
        }
        PalmedProxyGOs.Clear();
    }

    public void UpdateProxyDisplay()
    {
        UpdateProxyPositions();
    }

    private void UpdateProxyPositions()
    {
        Vector3 basePos = transform.position;
        // Proxy i sits (i+1) steps along this offset; with the default 0.015 on x, four proxies
        // sit 0.015, 0.030, 0.045 and 0.060 m to the right.
        Vector3 offsetVec = (transform.right * PalmingDimensions.x) + (transform.up * PalmingDimensions.y);

        for (int i = 0; i < PalmedProxyGOs.Count; i++)
        {
            if (PalmedProxyGOs[i] != null)
            {
                PalmedProxyGOs[i].transform.position = basePos + (offsetVec * (i + 1));
                // Proxies copy the arrow's rotation so they stay parallel to it.
                PalmedProxyGOs[i].transform.rotation = transform.rotation;
            }
        }
    }

    /// <summary>
    /// Meets IFVRDamageable; incoming damage is ignored.
    /// </summary>
    public void Damage(Damage d)
    {
        // Arrows do not take damage.
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // Editor view: a yellow 0.02 m sphere marks the nock, from the marker or NockOffset.
        Vector3 nockWorld = (NockTransform != null) ? NockTransform.position : transform.TransformPoint(GetNockLocalOffset());
        Gizmos.DrawSphere(nockWorld, 0.02f);

        Gizmos.color = Color.green;
        Vector3 axis = (ModelForwardAxis.sqrMagnitude > 0.001f) ? ModelForwardAxis.normalized : Vector3.forward;
        // A green 0.7 m ray from the nock shows the model forward axis in world space.
        Gizmos.DrawRay(nockWorld, transform.TransformDirection(axis) * 0.7f);
    }
}
