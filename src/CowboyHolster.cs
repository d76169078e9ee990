/*
 * Keeps one physical item in a straight channel that runs from HolsterMouth down to SheathedPoint,
 * and moves it through three states: Free, Sliding and Locked. Each LateUpdate does one of three
 * things: it makes the item follow the gripping hand along the channel, settles an item that was
 * let go, or holds a locked item at the bottom. FVRUpdate counts down the timers, watches for
 * button gestures near the mouth, and refills or clears a locked holster whose item has vanished.
 * Every placement step aligns the leading point from ResolveObjectGeometry to the channel, while
 * MountObjectForInsertion, LockObjectInternal and DetachObject perform the state changes. The
 * optional VaultSlot points at the stored item whenever it is locked, and any item that slot
 * receives by itself is adopted as locked.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Deriving from FVRInteractiveObject gives the hover callbacks that drive the flap, and the base
/// GetClosestValidPoint that projects leading points onto the channel.
/// </summary>
public class CowboyHolster : FVRInteractiveObject
{
    /// <summary>
    /// Free means nothing is held, and LateUpdate forces this state whenever StoredObject is null.
    /// In Sliding the item is re-posed on the channel every frame from the hand position. In Locked
    /// the item sits at SheathedPoint and is registered with VaultSlot.
    /// </summary>
    public enum HolsterState
    {
        Free,
        Locked,
        Sliding
    }

    public enum ContainerType
    {
        Any,
        Firearm,
        Melee,
        Round,
        Magazine
    }

    /// <summary>
    /// Hover start always opens the flap, whatever this mode is. The mode only decides when
    /// OnHoverEnd, LockObjectInternal, AdoptSpawnedVaultObject and DetachObject close or reopen it.
    /// </summary>
    public enum FlapBehavior
    {
        AutoProximity,    // Closes when hover ends or an item locks in
        StayOpenWhileEmpty, // Closes only while holding a locked item
        LatchOpen         // Does not close when an item locks in
    }

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Current operational state of the holster.")]
    public HolsterState CurrentState = HolsterState.Free;

    [Tooltip("Target object category accepted by this container.")]
    public ContainerType TargetCategory = ContainerType.Any;

    [Tooltip("Behavior mode determining when flaps or retention straps open and close.")]
    public FlapBehavior FlapMode = FlapBehavior.AutoProximity;

    [Tooltip("Maximum physical size of object accepted into this holster.")]
    public FVRPhysicalObject.FVRPhysicalObjectSize MaxAllowedSize = FVRPhysicalObject.FVRPhysicalObjectSize.Medium;

    [Tooltip("If enabled, only ammunition matching AllowedRoundType is accepted.")]
    public bool FilterByRoundType = false;

    [Tooltip("Specific caliber type to filter by when FilterByRoundType is enabled.")]
    public FireArmRoundType AllowedRoundType;

    [Tooltip("Allows rounds or magazines to be inserted in either forward or reversed orientation.")]
    public bool AllowBiDirectionalInsertion = true;

    [Tooltip("Visual GameObject enabled when spawnlocking is active.")]
    public GameObject SpawnLockIndicatorGeo;

    [Tooltip("Pre-configured child Quickbelt slot on the holster prefab for Vault saving.")]
    public FVRQuickBeltSlot VaultSlot;

    /// <summary>
    /// Flipped at runtime by ToggleSpawnLock. While it is set, DetachObject and the empty-locked
    /// check in FVRUpdate spawn a fresh copy, and palming a round leaves the stored round in place.
    /// </summary>
    [Tooltip("Enables infinite duplication when drawing items from this container.")]
    public bool IsSpawnLocked = false;

    [Tooltip("Trigger collider placed at the mouth of the holster to detect incoming items.")]
    public Collider EntranceTrigger;

    [Tooltip("Point where the item leading edge rests when fully seated at the bottom.")]
    public Transform SheathedPoint;

    [Tooltip("Point at the top opening where the item enters the rim.")]
    public Transform HolsterMouth;

    /// <summary>
    /// With TapersTowardsBottom, the allowed sideways offset shrinks linearly from this value at
    /// the mouth to BottomToleranceRadius at the bottom. MountObjectForInsertion also clamps the
    /// entry offset to this value.
    /// </summary>
    [Tooltip("Cross-sectional radius tolerance at the opening, allowing items to enter off-center.")]
    public float MouthToleranceRadius = 0.035f;

    [Tooltip("Cross-sectional radius tolerance at the bottom of the holster.")]
    public float BottomToleranceRadius = 0.012f;

    [Tooltip("When enabled, the channel smoothly tapers narrower from top to bottom.")]
    public bool TapersTowardsBottom = true;

    [Tooltip("Euler rotation offset to align the item with the channel.")]
    public Vector3 RotationOffset = Vector3.zero;

    [Tooltip("Transform representing the rotating bone or hinge for a flap or strap.")]
    public Transform AnimatedHinge;

    [Tooltip("Local Euler rotation of AnimatedHinge when closed.")]
    public Vector3 ClosedHingeRotation = Vector3.zero;

    [Tooltip("Local Euler rotation of AnimatedHinge when open.")]
    public Vector3 OpenHingeRotation = new Vector3(-90f, 0f, 0f);

    [Tooltip("Speed in degrees per second at which the flap hinge rotates.")]
    public float HingeSpeed = 360f;

    [Tooltip("Visual GameObject active when the holster or pouch is closed.")]
    public GameObject ClosedStateGeo;

    [Tooltip("Visual GameObject active when the holster or pouch is open.")]
    public GameObject OpenStateGeo;

    [Tooltip("Sound played when the flap or strap unbuckles or opens.")]
    public AudioEvent AudioFlapOpen;

    [Tooltip("Sound played when the flap or strap snaps shut or closes.")]
    public AudioEvent AudioFlapClose;

    [Tooltip("Sound played when the item snaps fully into the locked seated position.")]
    public AudioEvent AudioHolsterLock;

    [Tooltip("Sound played when the item is drawn free from the holster.")]
    public AudioEvent AudioHolsterDraw;

    [Tooltip("Sound played while the item is actively sliding deeper into the holster.")]
    public AudioEvent AudioSlideIn;

    [Tooltip("Sound played while the item is actively sliding upward out of the holster.")]
    public AudioEvent AudioSlideOut;

    /// <summary>
    /// Slide buzzes and sounds fire only after the leading point has moved more than this distance
    /// along the channel since the last one.
    /// </summary>
    [Tooltip("Minimum distance in meters the item must travel before playing another slide sound.")]
    public float SlideAudioDistanceThreshold = 0.06f;

    [Tooltip("Minimum time interval in seconds between slide audio playback.")]
    public float SlideAudioCooldown = 0.25f;

    /// <summary>
    /// With the defaults, an item is pulled out past 0.05 m, which arms locking, and it snaps
    /// locked once pushed back within 0.04 m of SheathedPoint.
    /// </summary>
    [Tooltip("Distance threshold from the bottom to snap and lock the item.")]
    public float LockThreshold = 0.04f;

    [Tooltip("Minimum distance pulled out before the item is allowed to re-lock.")]
    public float MinTravelToLock = 0.05f;

    /// <summary>
    /// Detach happens when the hand's ideal leading point lies farther than channel length plus
    /// this margin from SheathedPoint along the mouth direction.
    /// </summary>
    [Tooltip("Distance pulled past the mouth before the item detaches into the hand.")]
    public float DetachMargin = 0.03f;

    /// <summary>
    /// Used only when the item is let go while Sliding. At or below this depth the item locks. At
    /// or beyond 85 percent of the channel length it detaches.
    /// </summary>
    [Tooltip("Distance threshold to snap locked if released near the bottom.")]
    public float DropLockThreshold = 0.06f;

    /// <summary>
    /// Started by DetachObject and by palming a non-spawn-locked round. It is exposed through
    /// IsOnCooldown.
    /// </summary>
    [Tooltip("Cooldown duration after draw before the holster can accept items again.")]
    public float HolsterCooldownDuration = 0.5f;

    [HideInInspector]
    [Tooltip("Reference to the currently stored object.")]
    public FVRPhysicalObject StoredObject;

    /// <summary>
    /// Gates the bottom lock while Sliding. Grabbing a locked item clears it, so that item is not
    /// relocked in the same frame. Travel beyond MinTravelToLock sets it again, and
    /// MountObjectForInsertion sets it to true immediately.
    /// </summary>
    private bool _canLock = false;
    /// <summary>
    /// Seconds left before IsOnCooldown returns false. FVRUpdate decrements it, and it can drop
    /// slightly below zero.
    /// </summary>
    private float _cooldownTimer = 0f;
    /// <summary>
    /// Depth of the leading point at the last slide feedback. Feedback repeats only after the depth
    /// changes by more than SlideAudioDistanceThreshold from this value.
    /// </summary>
    private float _lastSlideDist = 0f;
    private float _slideAudioTimer = 0f;
    /// <summary>
    /// Distance from the leading point to the hand, measured along the mouth direction at grab
    /// time. Subtracting it from the live hand position keeps the item at the same place in the
    /// palm while sliding.
    /// </summary>
    private float _grabOffset = 0f;
    /// <summary>
    /// Sideways offset of the leading point from the channel axis, in HolsterMouth right and up
    /// components. It is captured at insertion, clamped to the taper radius while sliding, and
    /// zeroed on detach and adoption.
    /// </summary>
    private Vector2 _entryLateralOffset = Vector2.zero;

    /// <summary>
    /// Last requested flap state, so that SetFlapOpen swaps geometry and plays a sound only when
    /// the state really changes.
    /// </summary>
    private bool _isFlapOpen = false;
    private Quaternion _targetFlapRotation = Quaternion.identity;
    /// <summary>
    /// When true, rounds, magazines and clips use their opposite end as the leading point and are
    /// posed turned 180 degrees about HolsterMouth's local up axis. It survives a spawn-locked draw
    /// so that the replacement goes in the same way.
    /// </summary>
    private bool _isObjectReversed = false;

    // Cached host and interaction data
    private FVRPhysicalObject _cachedHost;
    /// <summary>
    /// Prefab taken from a non-round item's ObjectWrapper. SpawnReplacementObject falls back to it
    /// when no round wrapper is cached.
    /// </summary>
    private GameObject _cachedObjectPrefab;
    /// <summary>
    /// Type, class and wrapper of the last round that was mounted or adopted, made valid by
    /// _hasCachedRound and cleared when a later item with a wrapper is no round. They let the palm
    /// gesture match the hand's round type and let spawn-lock rebuild the round.
    /// </summary>
    private FireArmRoundType _cachedRoundType;
    private FireArmRoundClass _cachedRoundClass;
    private FVRObject _cachedObjectWrapper;
    private bool _hasCachedRound = false;

    /// <summary>
    /// Order of setup: tag cleanup on the host's colliders, vault slot configuration and
    /// registration, hinge and geometry set to closed, then entrance trigger setup.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if (EnableDebugLogging)
        {
            Debug.Log("[CowboyHolster] Awake called.");
        }

        // Cache parent host root
        _cachedHost = GetComponentInParent<FVRPhysicalObject>();

        // Inherited Object Cleanup (Prevent QuickbeltSlot false positives on child colliders)
        Collider[] childColliders = (_cachedHost != null) ? _cachedHost.GetComponentsInChildren<Collider>(true) : GetComponentsInChildren<Collider>(true);
        // Covers inactive colliders too, across the whole host, or across this object alone when
        // there is no FVRPhysicalObject parent.
        for (int i = 0; i < childColliders.Length; i++)
        {
            if (childColliders[i] != null)
            {
                // A collider keeps one of these two tags only if it carries the matching
                // component.
                if (childColliders[i].CompareTag("FVRFireArmChamber") && childColliders[i].GetComponent<FVRFireArmChamber>() == null)
                {
                    childColliders[i].tag = "Untagged";
                }
                if (childColliders[i].CompareTag("FVRFireArmRound") && childColliders[i].GetComponent<FVRFireArmRound>() == null)
                {
                    childColliders[i].tag = "Untagged";
                }
            }
        }

        // Initialize Vault Slot
        if (VaultSlot != null)
        {
            // The slot is set to non-player, selectable and rectangular with no bounds, and its
            // hover geometry is hidden.
            VaultSlot.IsPlayer = false;
            VaultSlot.IsSelectable = true;
            VaultSlot.Shape = FVRQuickBeltSlot.QuickbeltSlotShape.Rectalinear;
            VaultSlot.RectBounds = null;

            if (VaultSlot.HoverGeo != null)
            {
                VaultSlot.HoverGeo.SetActive(false);
            }

            // If the slot has no pose of its own, items placed by it are posed at SheathedPoint.
            if (VaultSlot.PoseOverride == null && SheathedPoint != null)
            {
                VaultSlot.PoseOverride = SheathedPoint;
            }

            if (_cachedHost != null)
            {
                // Affixing the slot and registering it with the host and player body are skipped
                // when the holster has no physical-object parent.
                VaultSlot.SetAffixedTo(_cachedHost);
                EnsureSlotRegisteredOnHost(_cachedHost, VaultSlot);
            }
        }

        // Setup Hinge and geos
        if (AnimatedHinge != null)
        {
            // The hinge is set closed directly, not animated, to match the initial _isFlapOpen
            // value of false.
            _targetFlapRotation = Quaternion.Euler(ClosedHingeRotation);
            AnimatedHinge.localRotation = _targetFlapRotation;
        }

        UpdateFlapGeo(false);
        UpdateSpawnLockIndicator();

        // Setup Trigger Collider and add relay component
        if (EntranceTrigger != null)
        {
            // The entrance trigger is forced onto the Default layer, marked as a trigger and
            // untagged, whatever the prefab set.
            EntranceTrigger.gameObject.layer = LayerMask.NameToLayer("Default");
            EntranceTrigger.isTrigger = true;
            EntranceTrigger.gameObject.tag = "Untagged";

            // An existing relay is reused, so a second Awake does not stack components. The relay
            // is pointed back at this holster.
            CowboyHolsterTrigger relay = EntranceTrigger.gameObject.GetComponent<CowboyHolsterTrigger>();
            if (relay == null)
            {
                relay = EntranceTrigger.gameObject.AddComponent<CowboyHolsterTrigger>();
            }
            relay.Holster = this;
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Both timers only count down here. Nothing clamps them at zero.
        if (_cooldownTimer > 0f)
        {
            _cooldownTimer -= Time.deltaTime;
        }

        if (_slideAudioTimer > 0f)
        {
            _slideAudioTimer -= Time.deltaTime;
        }

        // Sync when QuickbeltSlot organically loads an item (Main menu respawn)
        if (CurrentState == HolsterState.Free && StoredObject == null && VaultSlot != null && VaultSlot.CurObject != null)
        {
            // Adoption here requires the Free state. LateUpdate has a similar check without that
            // condition.
            AdoptSpawnedVaultObject(VaultSlot.CurObject);
        }

        // Hand Gesture Detection for Spawn-Lock and Infinite Ammo
        if (CurrentState == HolsterState.Locked && GM.CurrentMovementManager != null)
        {
            // Each tracked hand is checked. Both gestures need a locked holster and a hand within
            // 0.08 m of this holster's mouth.
            for (int i = 0; i < GM.CurrentMovementManager.Hands.Length; i++)
            {
                FVRViveHand hand = GM.CurrentMovementManager.Hands[i];
                if (hand != null)
                {
                    float distToMouth = Vector3.Distance(hand.Input.Pos, HolsterMouth.position);
                    if (distToMouth < 0.08f)
                    {
                        // Toggling Spawnlock: Press Touchpad (away from down, which palms a round)/BY button with the hand near the holster mouth
                        bool buttonDown = hand.IsInStreamlinedMode ? hand.Input.BYButtonDown : (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) >= 45f);
                        if (buttonDown)
                        {
                            // When several holsters share a host, only the one whose mouth is
                            // nearest the hand reacts. The break also stops the other hand from
                            // being checked in this frame.
                            CowboyHolster closestHolster = GetClosestHolster(hand.Input.Pos);
                            if (closestHolster == this)
                            {
                                ToggleSpawnLock();
                                hand.Buzz(hand.Buzzer.Buzz_OnHoverInventorySlot);
                                break;
                            }
                        }

                        // Add the stored round to the palmed round stack in hand via AX button
                        if (StoredObject is FVRFireArmRound && hand.CurrentInteractable is FVRFireArmRound)
                        {
                            FVRFireArmRound sourceRound = hand.CurrentInteractable as FVRFireArmRound;
                            if (_hasCachedRound && sourceRound.RoundType == _cachedRoundType)
                            {
                                // Example: a MaxPalmedAmount of 5 gives a limit of 4. A hand round
                                // with 3 proxies gets a fourth one; a hand round with 4 gets none.
                                if (sourceRound.ProxyRounds.Count < sourceRound.MaxPalmedAmount - 1)
                                {
                                    // In streamlined mode the button is AX. Otherwise it is a
                                    // touchpad press within 45 degrees of straight down.
                                    bool palmButtonDown = hand.IsInStreamlinedMode ? hand.Input.AXButtonDown : (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f);
                                    if (palmButtonDown)
                                    {
                                        // The proxy uses the cached round wrapper, or else the AM
                                        // prefab for the cached type and class.
                                        CowboyHolster closestHolster = GetClosestHolster(hand.Input.Pos);
                                        if (closestHolster == this)
                                        {
                                            // Add proxy round to current hand round
                                            sourceRound.AddProxy(_cachedRoundClass, _cachedObjectWrapper != null ? _cachedObjectWrapper : AM.GetRoundSelfPrefab(_cachedRoundType, _cachedRoundClass));
                                            sourceRound.UpdateProxyDisplay();

                                            // Play handling grab sound
                                            SM.PlayHandlingGrabSound(sourceRound.HandlingGrabSound, sourceRound.transform.position, false);
                                            hand.Buzz(hand.Buzzer.Buzz_OnHoverInteractive);

                                            // Remove stored round ONLY if spawn lock is disabled
                                            if (!IsSpawnLocked)
                                            {
                                                // The reference is kept before StoredObject and the
                                                // slot are cleared, so that the round can still be
                                                // destroyed after the holster goes Free.
                                                FVRPhysicalObject toDestroy = StoredObject;
                                                StoredObject = null;

                                                if (VaultSlot != null)
                                                {
                                                    VaultSlot.CurObject = null;
                                                    VaultSlot.HeldObject = null;
                                                }

                                                CurrentState = HolsterState.Free;
                                                _cooldownTimer = HolsterCooldownDuration;
                                                Destroy(toDestroy.gameObject);
                                            }
                                            else
                                            {
                                                // short cooldown when Spawn-locked to prevent accidental multi-dupe
                                                _cooldownTimer = 0.25f;
                                            }

                                            // Leaves the hand loop so one press adds at most one
                                            // round per frame.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Replenish or release a locked holster whose object is gone
        if (CurrentState == HolsterState.Locked && StoredObject == null)
        {
            // A spawn-locked holster with any cached source is refilled at once. Otherwise the
            // slot is cleared and the holster becomes Free.
            if (IsSpawnLocked && (_cachedObjectWrapper != null || _cachedObjectPrefab != null || _hasCachedRound))
            {
                SpawnReplacementObject();
            }
            else
            {
                // Non spawn-locked, empty state
                if (VaultSlot != null)
                {
                    VaultSlot.CurObject = null;
                    VaultSlot.HeldObject = null;
                }
                CurrentState = HolsterState.Free;
            }
        }
    }

    /// <summary>
    /// Looks at the holsters under the host, including this one, and returns the one whose mouth is
    /// nearest; ties keep the earlier one. It returns this holster when there is no host or when no
    /// candidate has a mouth.
    /// </summary>
    private CowboyHolster GetClosestHolster(Vector3 handPos)
    {
        if (_cachedHost == null) return this;
        CowboyHolster[] allHolsters = _cachedHost.GetComponentsInChildren<CowboyHolster>();
        CowboyHolster closest = this;
        float minDistance = float.MaxValue;

        for (int i = 0; i < allHolsters.Length; i++)
        {
            if (allHolsters[i] != null && allHolsters[i].HolsterMouth != null)
            {
                float dist = Vector3.Distance(handPos, allHolsters[i].HolsterMouth.position);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    closest = allHolsters[i];
                }
            }
        }
        return closest;
    }

    public void ToggleSpawnLock()
    {
        if (StoredObject is FVRFireArmRound && ((FVRFireArmRound)StoredObject).IsSpent)
        {
            return; // Cannot Spawn-lock spent casings
        }

        // This only flips the flag and the indicator. Nothing is spawned or removed here.
        IsSpawnLocked = !IsSpawnLocked;
        UpdateSpawnLockIndicator();
    }

    private void UpdateSpawnLockIndicator()
    {
        if (SpawnLockIndicatorGeo != null)
        {
            SpawnLockIndicatorGeo.SetActive(IsSpawnLocked);
        }
    }

    public override void OnHoverStart()
    {
        base.OnHoverStart();
        SetFlapOpen(true);
    }

    public override void OnHoverEnd()
    {
        base.OnHoverEnd();
        if (CurrentState == HolsterState.Sliding)
        {
            return; // Stay open during events
        }

        // AutoProximity closes on any hover end outside Sliding, StayOpenWhileEmpty closes only
        // over a locked item, and LatchOpen leaves the flap alone.
        if (FlapMode == FlapBehavior.AutoProximity)
        {
            SetFlapOpen(false);
        }
        else if (FlapMode == FlapBehavior.StayOpenWhileEmpty)
        {
            if (CurrentState == HolsterState.Locked && StoredObject != null)
            {
                SetFlapOpen(false);
            }
        }
    }

    /// <summary>
    /// The geometry swap and the sound happen immediately. The hinge only gets a new target, which
    /// LateUpdate rotates toward.
    /// </summary>
    private void SetFlapOpen(bool open)
    {
        if (_isFlapOpen == open)
        {
            return;
        }

        _isFlapOpen = open;
        _targetFlapRotation = Quaternion.Euler(open ? OpenHingeRotation : ClosedHingeRotation);
        UpdateFlapGeo(open);

        if (open && AudioFlapOpen != null)
        {
            SM.PlayGenericSound(AudioFlapOpen, transform.position);
        }
        else if (!open && AudioFlapClose != null)
        {
            SM.PlayGenericSound(AudioFlapClose, transform.position);
        }
    }

    private void UpdateFlapGeo(bool open)
    {
        if (ClosedStateGeo != null) ClosedStateGeo.SetActive(!open);
        if (OpenStateGeo != null) OpenStateGeo.SetActive(open);
    }

    private void LateUpdate()
    {
        // Sync AnimatedHinge smoothly
        if (AnimatedHinge != null)
        {
            // Example: a HingeSpeed of 360 at 90 frames per second turns at most 4 degrees per
            // frame, so a 90 degree swing takes about a quarter second.
            AnimatedHinge.localRotation = Quaternion.RotateTowards(AnimatedHinge.localRotation, _targetFlapRotation, Time.deltaTime * HingeSpeed);
        }

        // Adopt spawned vault object if QuickbeltSlot populated it in background
        if (StoredObject == null && VaultSlot != null && VaultSlot.CurObject != null)
        {
            // Unlike the check in FVRUpdate, this one adopts the slot's object in any state when
            // nothing is stored.
            AdoptSpawnedVaultObject(VaultSlot.CurObject);
        }

        // Cleanup if object was destroyed or removed
        if (StoredObject == null)
        {
            // A destroyed or removed item always returns the holster to Free.
            if (CurrentState != HolsterState.Free)
            {
                CurrentState = HolsterState.Free;
            }
            return;
        }

        if (CurrentState == HolsterState.Locked)
        {
            if (StoredObject.IsHeld && StoredObject.m_hand != null)
            {
                // Grabbing a locked item switches to Sliding and records the grip offset and
                // starting depth. It must then rise past MinTravelToLock before it can relock.
                CurrentState = HolsterState.Sliding;
                _canLock = false;
                SetFlapOpen(true); // Force flap open during grab initialization

                Vector3 sheathedDir = (HolsterMouth.position - SheathedPoint.position).normalized;
                ResolveObjectGeometry(StoredObject, out Vector3 leadingPoint, out Vector3 basePivot, out float len);
                _grabOffset = Vector3.Dot(StoredObject.m_handPos - leadingPoint, sheathedDir);
                _lastSlideDist = Vector3.Distance(leadingPoint, SheathedPoint.position);
            }
            else
            {
                // The locked item is re-posed every frame, so it follows the holster as the host
                // moves.
                KeepObjectSeated();
            }
        }
        else if (CurrentState == HolsterState.Sliding)
        {
            if (StoredObject.IsHeld && StoredObject.m_hand != null)
            {
                UpdateSlidingObject();
            }
            else
            {
                // Letting go while Sliding hands the decision to HandleObjectReleased.
                HandleObjectReleased();
            }
        }
    }

    /// <summary>
    /// Returns the point that placement pins to the channel, the transform position as basePivot,
    /// and a length. Types are tested in this order: firearm, melee, round, magazine, clip,
    /// speedloader, then anything else.
    /// </summary>
    private void ResolveObjectGeometry(FVRPhysicalObject obj, out Vector3 leadingPoint, out Vector3 basePivot, out float length)
    {
        basePivot = obj.transform.position;
        
        if (obj is FVRFireArm)
        {
            FVRFireArm firearm = obj as FVRFireArm;
            // A firearm always leads with its muzzle, whether or not it is reversed.
            leadingPoint = firearm.GetMuzzle().position;
            length = Vector3.Distance(basePivot, leadingPoint);
        }
        else if (obj.MP != null && obj.MP.IsMeleeWeapon)
        {
            leadingPoint = obj.MP.EndPoint.position;
            length = obj.MP.BladeLength;
        }
        else if (obj is FVRFireArmRound)
        {
            CapsuleCollider cap = obj.GetComponent<CapsuleCollider>();
            if (cap != null)
            {
                length = cap.height;
                Vector3 worldCenter = obj.transform.position + obj.transform.TransformDirection(cap.center);
                // Example: for a capsule height of 0.06, the leading point is 0.03 m ahead of the
                // capsule centre along forward, or 0.03 m behind it when reversed.
                leadingPoint = !_isObjectReversed ? worldCenter + obj.transform.forward * (length * 0.5f) : worldCenter - obj.transform.forward * (length * 0.5f);
            }
            else
            {
                length = 0.04f; // Standard cartridge length fallback
                leadingPoint = !_isObjectReversed ? basePivot + obj.transform.forward * length : basePivot;
            }
        }
        else if (obj is FVRFireArmMagazine)
        {
            FVRFireArmMagazine mag = obj as FVRFireArmMagazine;
            if (mag.RoundEjectionPos != null)
            {
                length = Vector3.Distance(basePivot, mag.RoundEjectionPos.position);
                // A reversed magazine leads with its own pivot. Otherwise it leads with
                // RoundEjectionPos, or 0.15 m along its up axis when that point is missing.
                leadingPoint = !_isObjectReversed ? mag.RoundEjectionPos.position : basePivot;
            }
            else
            {
                length = 0.15f; // Standard magazines fallback
                leadingPoint = !_isObjectReversed ? basePivot + obj.transform.up * length : basePivot;
            }
        }
        else if (obj is FVRFireArmClip)
        {
            FVRFireArmClip clip = obj as FVRFireArmClip;
            if (clip.RoundEjectionPos != null)
            {
                length = Vector3.Distance(basePivot, clip.RoundEjectionPos.position);
                // Clips follow the same rule as magazines, with a 0.12 m fallback.
                leadingPoint = !_isObjectReversed ? clip.RoundEjectionPos.position : basePivot;
            }
            else
            {
                length = 0.12f;
                leadingPoint = !_isObjectReversed ? basePivot + obj.transform.up * length : basePivot;
            }
        }
        else if (obj is Speedloader)
        {
            Speedloader sl = obj as Speedloader;
            if (sl.Chambers.Count > 0 && sl.Chambers[0] != null)
            {
                // A speedloader leads with its first chamber and ignores reversal.
                leadingPoint = sl.Chambers[0].transform.position;
                length = Vector3.Distance(basePivot, leadingPoint);
            }
            else
            {
                length = 0.08f;
                leadingPoint = basePivot + obj.transform.forward * length;
            }
        }
        else
        {
            // Any other item is treated as 0.1 m long along its forward axis.
            length = 0.1f;
            leadingPoint = basePivot + obj.transform.forward * length;
        }
    }

    private void UpdateSlidingObject()
    {
        // Recomputed every frame, so moving the mouth or sheath points while an item slides takes
        // effect at once.
        Vector3 sheathedDir = (HolsterMouth.position - SheathedPoint.position).normalized;
        ResolveObjectGeometry(StoredObject, out Vector3 leadingPoint, out Vector3 basePivot, out float length);

        Vector3 idealLeadingPos = StoredObject.m_handPos - (sheathedDir * _grabOffset);
        Vector3 snapLeadingPos = base.GetClosestValidPoint(HolsterMouth.position, SheathedPoint.position, idealLeadingPos);

        float channelLength = Vector3.Distance(SheathedPoint.position, HolsterMouth.position);
        float dsFromSheathed = Vector3.Distance(snapLeadingPos, SheathedPoint.position);
        // Example: a 0.2 m channel with the item 0.1 m above the bottom gives t = 0.5. A channel
        // shorter than 1 mm counts as fully open.
        float t = channelLength > 0.001f ? Mathf.Clamp01(dsFromSheathed / channelLength) : 1f;

        Vector2 activeLat = _entryLateralOffset;
        float currentRadius = -1f;

        if (TapersTowardsBottom)
        {
            // Example: with t = 0.5 and the default radii, the allowed offset is 0.0235 m, so an
            // entry offset of 0.03 m is pulled in to 0.0235 m.
            currentRadius = Mathf.Lerp(BottomToleranceRadius, MouthToleranceRadius, t);
            activeLat = Vector2.ClampMagnitude(_entryLateralOffset, currentRadius);
        }

        Vector3 lockedLeadingPos = snapLeadingPos + (HolsterMouth.right * activeLat.x) + (HolsterMouth.up * activeLat.y);
        Vector3 pivotOffset = leadingPoint - StoredObject.transform.position;
        // The offset from the pivot to the leading point is subtracted so that the leading point,
        // not the transform origin, lands on the channel.
        StoredObject.transform.position = lockedLeadingPos - pivotOffset;

        Quaternion baseRot = !_isObjectReversed ? HolsterMouth.rotation : HolsterMouth.rotation * Quaternion.Euler(0f, 180f, 0f);
        // The rotation comes from HolsterMouth rather than the hand, so twisting the hand does not
        // turn the item.
        StoredObject.transform.rotation = baseRot * Quaternion.Euler(RotationOffset);

        if (StoredObject.RootRigidbody != null)
        {
            // The item is kept kinematic with zero velocity, so physics cannot push it off the
            // posed position.
            StoredObject.RootRigidbody.isKinematic = true;
            StoredObject.RootRigidbody.velocity = Vector3.zero;
            StoredObject.RootRigidbody.angularVelocity = Vector3.zero;
        }

        float distMoved = dsFromSheathed - _lastSlideDist;
        if (Mathf.Abs(distMoved) > SlideAudioDistanceThreshold)
        {
            if (StoredObject.m_hand != null)
            {
                StoredObject.m_hand.Buzz(StoredObject.m_hand.Buzzer.Buzz_OnHoverInteractive);
            }

            if (_slideAudioTimer <= 0f)
            {
                // A negative change means the item went deeper, which plays the slide-in sound.
                // Buzzes are not limited by the cooldown, but sounds are.
                if (distMoved < 0f && AudioSlideIn != null)
                {
                    SM.PlayGenericSound(AudioSlideIn, transform.position);
                    _slideAudioTimer = SlideAudioCooldown;
                }
                else if (distMoved > 0f && AudioSlideOut != null)
                {
                    SM.PlayGenericSound(AudioSlideOut, transform.position);
                    _slideAudioTimer = SlideAudioCooldown;
                }
            }
            _lastSlideDist = dsFromSheathed;
        }

        // Arms locking once the item has risen past MinTravelToLock.
        if (dsFromSheathed > MinTravelToLock)
        {
            _canLock = true;
        }

        if (_canLock && dsFromSheathed <= LockThreshold)
        {
            LockObjectInternal();
        }
        else
        {
            // Example: for a 0.2 m channel and the default margin, detach happens when the hand's
            // ideal point is more than 0.23 m from the bottom. The unclamped ideal point is used
            // because the snapped point cannot pass the mouth.
            float pDistFromSheathed = Vector3.Dot(idealLeadingPos - SheathedPoint.position, sheathedDir);
            if (pDistFromSheathed > channelLength + DetachMargin)
            {
                DetachObject();
            }
        }
    }

    /// <summary>
    /// Example: for a 0.2 m channel, a release at 0.05 m locks, a release at 0.17 m or more
    /// detaches, and anything between is pushed to the bottom. The next frame normally finds it
    /// within DropLockThreshold and locks it.
    /// </summary>
    private void HandleObjectReleased()
    {
        ResolveObjectGeometry(StoredObject, out Vector3 leadingPoint, out Vector3 basePivot, out float length);
        Vector3 snapLeadingPos = base.GetClosestValidPoint(HolsterMouth.position, SheathedPoint.position, leadingPoint);
        float dsFromSheathed = Vector3.Distance(snapLeadingPos, SheathedPoint.position);
        float channelLength = Vector3.Distance(SheathedPoint.position, HolsterMouth.position);

        if (dsFromSheathed <= DropLockThreshold)
        {
            LockObjectInternal();
        }
        else if (dsFromSheathed >= channelLength * 0.85f)
        {
            DetachObject();
        }
        else
        {
            KeepObjectSeated();
        }
    }

    /// <summary>
    /// Clears any parent, sets the channel rotation first because the leading point depends on it,
    /// then puts the leading point at SheathedPoint plus the allowed bottom offset.
    /// </summary>
    private void KeepObjectSeated()
    {
        if (StoredObject == null) return;

        if (StoredObject.transform.parent != null)
        {
            StoredObject.transform.SetParent(null);
        }

        Quaternion baseRot = !_isObjectReversed ? HolsterMouth.rotation : HolsterMouth.rotation * Quaternion.Euler(0f, 180f, 0f);
        StoredObject.transform.rotation = baseRot * Quaternion.Euler(RotationOffset);

        ResolveObjectGeometry(StoredObject, out Vector3 leadingPoint, out Vector3 basePivot, out float length);
        Vector2 activeLat = TapersTowardsBottom ? Vector2.ClampMagnitude(_entryLateralOffset, BottomToleranceRadius) : _entryLateralOffset;
        // Rounds always sit centred at the bottom.
        if (StoredObject is FVRFireArmRound) activeLat = Vector2.zero;

        Vector3 bottomPos = SheathedPoint.position + (HolsterMouth.right * activeLat.x) + (HolsterMouth.up * activeLat.y);
        Vector3 pivotOffset = leadingPoint - StoredObject.transform.position;
        StoredObject.transform.position = bottomPos - pivotOffset;

        if (StoredObject.RootRigidbody != null)
        {
            StoredObject.RootRigidbody.isKinematic = true;
            StoredObject.RootRigidbody.velocity = Vector3.zero;
            StoredObject.RootRigidbody.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// True until the timer started by a draw or palm removal runs out. No method in this class
    /// reads it.
    /// </summary>
    public bool IsOnCooldown()
    {
        return _cooldownTimer > 0f;
    }

    /// <summary>
    /// Puts an item into Sliding at the mouth. It stores and caches the item, disables collisions
    /// with the holster, orients it, snaps its leading point onto the channel and records the grip
    /// data for sliding.
    /// </summary>
    public void MountObjectForInsertion(FVRPhysicalObject obj)
    {
        if (EnableDebugLogging)
        {
            Debug.Log("[CowboyHolster] MountObjectForInsertion triggered.");
        }

        StoredObject = obj;
        IgnoreCollisionsWithObject(obj, true);
        SetFlapOpen(true);

        // Rounds cache their type, class and wrapper. Other items cache only their wrapper's
        // prefab. Each clears what an earlier item of the other kind cached, so spawn-lock copies
        // the item just stored.
        if (obj is FVRFireArmRound)
        {
            FVRFireArmRound round = obj as FVRFireArmRound;
            _cachedRoundType = round.RoundType;
            _cachedRoundClass = round.RoundClass;
            _cachedObjectWrapper = round.ObjectWrapper;
            _hasCachedRound = true;
            _cachedObjectPrefab = null;
        }
        else if (obj.ObjectWrapper != null)
        {
            _cachedObjectPrefab = obj.ObjectWrapper.GetGameObject();
            _cachedObjectWrapper = null;
            _hasCachedRound = false;
        }

        // Orientation is applied before the geometry lookup because the leading point moves with
        // the rotation.
        Quaternion baseRot = !_isObjectReversed ? HolsterMouth.rotation : HolsterMouth.rotation * Quaternion.Euler(0f, 180f, 0f);
        obj.transform.rotation = baseRot * Quaternion.Euler(RotationOffset);

        ResolveObjectGeometry(obj, out Vector3 leadingPoint, out Vector3 basePivot, out float length);
        Vector3 snapLeadingPos = base.GetClosestValidPoint(HolsterMouth.position, SheathedPoint.position, leadingPoint);

        Vector3 offsetFromChannel = leadingPoint - snapLeadingPos;
        float latRight = Vector3.Dot(offsetFromChannel, HolsterMouth.right);
        float latUp = Vector3.Dot(offsetFromChannel, HolsterMouth.up);
        float entryRadius = obj is FVRFireArmRound ? 0f : MouthToleranceRadius;
        // Example: an item entering 0.05 m to the right of the axis is clamped to 0.035 m, while a
        // round is always centred because its radius is 0.
        _entryLateralOffset = Vector2.ClampMagnitude(new Vector2(latRight, latUp), entryRadius);

        Vector3 lockedLeadingPos = snapLeadingPos + (HolsterMouth.right * _entryLateralOffset.x) + (HolsterMouth.up * _entryLateralOffset.y);
        Vector3 pivotOffset = leadingPoint - obj.transform.position;
        // The item is unparented before being positioned, so the position is set in world space.
        obj.transform.SetParent(null);
        obj.transform.position = lockedLeadingPos - pivotOffset;

        if (obj.RootRigidbody != null)
        {
            obj.RootRigidbody.isKinematic = true;
            obj.RootRigidbody.velocity = Vector3.zero;
            obj.RootRigidbody.angularVelocity = Vector3.zero;
        }

        CurrentState = HolsterState.Sliding;
        // A freshly inserted item may lock straight away, without first moving past
        // MinTravelToLock.
        _canLock = true;

        Vector3 sheathedDir = (HolsterMouth.position - SheathedPoint.position).normalized;
        if (obj.IsHeld && obj.m_hand != null)
        {
            _grabOffset = Vector3.Dot(obj.m_handPos - leadingPoint, sheathedDir);
            obj.m_hand.Buzz(obj.m_hand.Buzzer.Buzz_OnHoverInteractive);
        }
        else
        {
            // An item that is not held has no grip offset, so a later grab in the Locked state
            // records a fresh one.
            _grabOffset = 0f;
        }
        _lastSlideDist = Vector3.Distance(snapLeadingPos, SheathedPoint.position);
    }

    /// <summary>
    /// Seats the item, registers it with VaultSlot, takes it out of the hand, closes the flap
    /// unless LatchOpen and plays the lock sound. It does nothing when StoredObject is null.
    /// </summary>
    public void LockObjectInternal()
    {
        if (EnableDebugLogging)
        {
            Debug.Log("[CowboyHolster] LockObjectInternal triggered.");
        }

        if (StoredObject == null) return;

        KeepObjectSeated();

        if (StoredObject is FVRFireArmRound)
        {
            FVRFireArmRound round = StoredObject as FVRFireArmRound;
            // A locked round cannot be palmed, and every tag on it is cleared. DetachObject
            // restores both.
            round.isPalmable = false;

            // Strip tags from children
            Collider[] cols = StoredObject.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i] != null) cols[i].tag = "Untagged";
            }
            StoredObject.gameObject.tag = "Untagged";
        }

        if (VaultSlot != null)
        {
            // Registering with VaultSlot is what lets the locked item be saved with the slot.
            StoredObject.SetQuickBeltSlot(VaultSlot);
            VaultSlot.CurObject = StoredObject;
            VaultSlot.HeldObject = StoredObject;
        }

        StoredObject.SetAllCollidersToLayer(false, "Default");

        CurrentState = HolsterState.Locked;

        if (StoredObject.m_hand != null)
        {
            StoredObject.m_hand.Buzz(StoredObject.m_hand.Buzzer.Buzz_BeginInteraction);
            // Clearing the hand's interactable lets go of the item so that it stays seated.
            StoredObject.m_hand.ForceSetInteractable(null);
        }

        if (FlapMode != FlapBehavior.LatchOpen)
        {
            SetFlapOpen(false);
        }

        if (AudioHolsterLock != null)
        {
            SM.PlayGenericSound(AudioHolsterLock, transform.position);
        }
    }

    public void DetachObject()
    {
        if (EnableDebugLogging)
        {
            Debug.Log("[CowboyHolster] DetachObject triggered.");
        }

        if (StoredObject == null) return;

        // The item is kept in a local because StoredObject is cleared partway through, before
        // physics and haptics are restored.
        FVRPhysicalObject toDetach = StoredObject;
        IgnoreCollisionsWithObject(toDetach, false);

        if (toDetach is FVRFireArmRound)
        {
            FVRFireArmRound round = toDetach as FVRFireArmRound;
            // Rounds get their palmable flag and FVRFireArmRound tag back on every collider.
            round.isPalmable = true;

            // Restore tags
            Collider[] cols = toDetach.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i] != null) cols[i].tag = "FVRFireArmRound";
            }
            toDetach.gameObject.tag = "FVRFireArmRound";
        }

        if (VaultSlot != null)
        {
            // The item's quickbelt link is cleared only if it points at this holster's slot.
            if (toDetach.QuickbeltSlot == VaultSlot)
            {
                toDetach.SetQuickBeltSlot(null);
            }
            VaultSlot.CurObject = null;
            VaultSlot.HeldObject = null;
        }

        StoredObject = null;
        CurrentState = HolsterState.Free;
        _cooldownTimer = HolsterCooldownDuration;
        _entryLateralOffset = Vector2.zero;

        toDetach.transform.SetParent(null);
        toDetach.SetAllCollidersToLayer(false, "Default");

        if (toDetach.RootRigidbody != null)
        {
            toDetach.RootRigidbody.isKinematic = false;
            // Physics resumes using the item's own gravity setting.
            toDetach.RootRigidbody.useGravity = toDetach.UsesGravity;
        }

        if (toDetach.m_hand != null)
        {
            toDetach.m_hand.Buzz(toDetach.m_hand.Buzzer.Buzz_BeginInteraction);
        }

        // AutoProximity closes only when the holster is no longer hovered, StayOpenWhileEmpty
        // forces the flap open, and LatchOpen leaves it unchanged.
        if (FlapMode == FlapBehavior.AutoProximity && !IsHovered)
        {
            SetFlapOpen(false);
        }
        else if (FlapMode == FlapBehavior.StayOpenWhileEmpty)
        {
            SetFlapOpen(true);
        }

        if (AudioHolsterDraw != null)
        {
            SM.PlayGenericSound(AudioHolsterDraw, transform.position);
        }

        // With spawn-lock on, a copy is mounted and locked right after the draw, and the reversal
        // flag is kept for it.
        if (IsSpawnLocked)
        {
            SpawnReplacementObject();
        }
        else
        {
            _isObjectReversed = false;
        }
    }

    /// <summary>
    /// Takes in an item that VaultSlot acquired without this holster's help. It caches it like an
    /// insertion, centres it at the bottom without reversal, locks it and syncs the slot, but skips
    /// the lock sound and haptics.
    /// </summary>
    private void AdoptSpawnedVaultObject(FVRPhysicalObject obj)
    {
        if (obj == null) return;

        if (EnableDebugLogging)
        {
            Debug.Log("[CowboyHolster] AdoptSpawnedVaultObject adopting: " + obj.name);
        }

        StoredObject = obj;
        IgnoreCollisionsWithObject(obj, true);

        if (obj is FVRFireArmRound)
        {
            FVRFireArmRound round = obj as FVRFireArmRound;
            _cachedRoundType = round.RoundType;
            _cachedRoundClass = round.RoundClass;
            _cachedObjectWrapper = round.ObjectWrapper;
            _hasCachedRound = true;
            _cachedObjectPrefab = null;
            round.isPalmable = false;

            // Strip tags
            Collider[] cols = obj.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i] != null) cols[i].tag = "Untagged";
            }
            obj.gameObject.tag = "Untagged";
        }
        else if (obj.ObjectWrapper != null)
        {
            _cachedObjectPrefab = obj.ObjectWrapper.GetGameObject();
            _cachedObjectWrapper = null;
            _hasCachedRound = false;
        }

        _entryLateralOffset = Vector2.zero;
        _isObjectReversed = false;

        // The item is seated before the state is set to Locked, so the first locked LateUpdate
        // already finds it in place.
        KeepObjectSeated();
        CurrentState = HolsterState.Locked;

        if (VaultSlot != null)
        {
            VaultSlot.CurObject = obj;
            VaultSlot.HeldObject = obj;
        }

        StoredObject.SetAllCollidersToLayer(false, "Default");

        if (FlapMode != FlapBehavior.LatchOpen)
        {
            SetFlapOpen(false);
        }
    }

    /// <summary>
    /// Sources are tried in order: the round wrapper, the cached prefab, then the AM round prefab.
    /// Nothing happens if none resolves or if the spawned object has no FVRPhysicalObject.
    /// </summary>
    private void SpawnReplacementObject()
    {
        GameObject prefabToSpawn = null;

        if (_cachedObjectWrapper != null)
        {
            prefabToSpawn = _cachedObjectWrapper.GetGameObject();
        }
        else if (_cachedObjectPrefab != null)
        {
            prefabToSpawn = _cachedObjectPrefab;
        }
        else if (_hasCachedRound)
        {
            prefabToSpawn = AM.GetRoundSelfPrefab(_cachedRoundType, _cachedRoundClass).GetGameObject();
        }

        if (prefabToSpawn != null)
        {
            GameObject spawned = Object.Instantiate(prefabToSpawn, SheathedPoint.position, HolsterMouth.rotation);
            FVRPhysicalObject physObj = spawned.GetComponent<FVRPhysicalObject>();
            if (physObj != null)
            {
                // Mounting and then locking in the same call makes the copy appear already seated,
                // without a sliding phase.
                MountObjectForInsertion(physObj);
                LockObjectInternal();
            }
        }
    }

    /// <summary>
    /// Toggles collision for every pair of host collider and item collider, inactive ones included.
    /// It is enabled on mount and adoption and disabled again on detach.
    /// </summary>
    public void IgnoreCollisionsWithObject(FVRPhysicalObject obj, bool ignore)
    {
        if (obj == null) return;

        Collider[] holsterCols = (_cachedHost != null) ? _cachedHost.GetComponentsInChildren<Collider>(true) : GetComponentsInChildren<Collider>(true);
        Collider[] objCols = obj.GetComponentsInChildren<Collider>(true);

        for (int i = 0; i < holsterCols.Length; i++)
        {
            for (int j = 0; j < objCols.Length; j++)
            {
                if (holsterCols[i] != null && objCols[j] != null)
                {
                    Physics.IgnoreCollision(holsterCols[i], objCols[j], ignore);
                }
            }
        }
    }

    public void SetObjectReversed(bool reversed)
    {
        // Only sets the flag. The new orientation shows at the next placement and affects rounds,
        // magazines and clips.
        _isObjectReversed = reversed;
    }

    /// <summary>
    /// Makes sure the host's Slots array and the player body's added-slot list each hold the slot
    /// once, so repeated calls add nothing.
    /// </summary>
    private void EnsureSlotRegisteredOnHost(FVRPhysicalObject host, FVRQuickBeltSlot slot)
    {
        if (host == null || slot == null) return;

        bool isAlreadyInArray = false;
        if (host.Slots != null)
        {
            for (int i = 0; i < host.Slots.Length; i++)
            {
                if (host.Slots[i] == slot)
                {
                    isAlreadyInArray = true;
                    break;
                }
            }
        }

        if (!isAlreadyInArray)
        {
            // The array is rebuilt one element longer, with the slot appended at the old length. A
            // null array becomes a single-slot array.
            int oldLength = (host.Slots == null) ? 0 : host.Slots.Length;
            FVRQuickBeltSlot[] newSlots = new FVRQuickBeltSlot[oldLength + 1];
            for (int i = 0; i < oldLength; i++)
            {
                newSlots[i] = host.Slots[i];
            }
            newSlots[oldLength] = slot;
            host.Slots = newSlots;

            if (EnableDebugLogging)
            {
                Debug.Log("[CowboyHolster] Injected VaultSlot to host Slots array at index " + oldLength);
            }
        }

        // The player body list is skipped when there is no current body or list.
        if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.QBSlots_Added != null)
        {
            if (!GM.CurrentPlayerBody.QBSlots_Added.Contains(slot))
            {
                GM.CurrentPlayerBody.QBSlots_Added.Add(slot);
                if (EnableDebugLogging)
                {
                    Debug.Log("[CowboyHolster] Registered VaultSlot to GM.CurrentPlayerBody.QBSlots_Added.");
                }
            }
        }
    }
}
