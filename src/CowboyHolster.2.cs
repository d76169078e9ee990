/*
 * Holds one physical object in a straight channel that runs from HolsterMouth down to
 * SheathedPoint, and moves it through three states: Free, Sliding and Locked.
 * MountObjectForInsertion puts an object onto the channel in Sliding. LateUpdate then runs the
 * state machine each frame: it makes a held object follow the hand along the channel, seats and
 * locks it near the bottom, or lets it go past the mouth. FVRUpdate handles button input near a
 * locked holster, which toggles spawn-locking or pulls a stored round into the palm.
 * SpawnReplacementObject uses the prefab or round data cached at mount time to refill the holster
 * whenever a spawn-locked item leaves it.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Hover callbacks from the FVRInteractiveObject base are what open and close the flap.
/// </summary>
public class CowboyHolster : FVRInteractiveObject
{
    /// <summary>
    /// Free means no stored object. Sliding means the object is on the channel, either following a
    /// hand or released partway in. Locked means it is snapped to SheathedPoint.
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
    /// AutoProximity closes the flap when hover ends. StayOpenWhileEmpty closes it on hover end
    /// only while an object is locked, and reopens it on draw. LatchOpen is never closed by a lock
    /// or a hover end.
    /// </summary>
    public enum FlapBehavior
    {
        AutoProximity,
        StayOpenWhileEmpty,
        LatchOpen
    }

    [Header("Container Settings")]
    [Tooltip("Current operational state of the holster.")]
    public HolsterState CurrentState = HolsterState.Free;

    [Tooltip("Target object category accepted by this container.")]
    public ContainerType TargetCategory = ContainerType.Any;

    [Tooltip("Maximum physical size of object accepted into this holster.")]
    public FVRPhysicalObject.FVRPhysicalObjectSize MaxAllowedSize = FVRPhysicalObject.FVRPhysicalObjectSize.Medium;

    [Tooltip("If enabled, only ammunition matching AllowedRoundType is accepted.")]
    public bool FilterByRoundType = false;

    [Tooltip("Specific caliber type to filter by when FilterByRoundType is enabled.")]
    public FireArmRoundType AllowedRoundType;

    [Tooltip("Allows rounds or magazines to be inserted in either forward or reversed orientation.")]
    public bool AllowBiDirectionalInsertion = true;

    /// <summary>
    /// When true, drawing or palming the stored item leaves a copy behind: either the stored object
    /// stays, or SpawnReplacementObject refills the holster. ToggleSpawnLock flips it at runtime.
    /// </summary>
    [Tooltip("Enables infinite duplication when drawing items from this container.")]
    public bool IsSpawnLocked = false;

    [Tooltip("Visual GameObject enabled when spawnlocking is active.")]
    public GameObject SpawnLockIndicatorGeo;

    [Header("Geometry Bounds")]
    [Tooltip("Point at the top opening where the item enters the rim.")]
    public Transform HolsterMouth;

    [Tooltip("Point where the item leading edge rests when fully seated at the bottom.")]
    public Transform SheathedPoint;

    /// <summary>
    /// This is the largest sideways offset from the channel axis kept at the mouth. The entry
    /// offset is clamped to it in MountObjectForInsertion.
    /// </summary>
    [Tooltip("Cross-sectional radius tolerance at the opening, allowing items to enter off-center.")]
    public float MouthToleranceRadius = 0.035f;

    /// <summary>
    /// The offset is clamped to this radius at the bottom, both while sliding and when
    /// LockObjectInternal snaps the item, but only when TapersTowardsBottom is set.
    /// </summary>
    [Tooltip("Cross-sectional radius tolerance at the bottom of the holster.")]
    public float BottomToleranceRadius = 0.012f;

    [Tooltip("When enabled, the channel smoothly tapers narrower from top to bottom.")]
    public bool TapersTowardsBottom = true;

    /// <summary>
    /// Applied after the mouth rotation (and after the 180° reversal flip) every time the object is
    /// posed.
    /// </summary>
    [Tooltip("Euler rotation offset to align the item with the channel.")]
    public Vector3 RotationOffset = Vector3.zero;

    [Tooltip("Trigger collider placed at the mouth of the holster to detect incoming items.")]
    public Collider EntranceTrigger;

    [Tooltip("Reference to the currently stored object.")]
    [HideInInspector]
    public FVRPhysicalObject StoredObject;

    [Header("Flap and Visual Animation")]
    [Tooltip("Transform representing the rotating bone or hinge for a flap or strap.")]
    public Transform AnimatedHinge;

    [Tooltip("Visual GameObject active when the holster or pouch is closed.")]
    public GameObject ClosedStateGeo;

    [Tooltip("Visual GameObject active when the holster or pouch is open.")]
    public GameObject OpenStateGeo;

    [Tooltip("Behavior mode determining when flaps or retention straps open and close.")]
    public FlapBehavior FlapMode = FlapBehavior.AutoProximity;

    [Tooltip("Local Euler rotation of AnimatedHinge when closed.")]
    public Vector3 ClosedHingeRotation = Vector3.zero;

    [Tooltip("Local Euler rotation of AnimatedHinge when open.")]
    public Vector3 OpenHingeRotation = new Vector3(-90f, 0f, 0f);

    [Tooltip("Speed in degrees per second at which the flap hinge rotates.")]
    public float HingeSpeed = 360f;

    [Header("Audio Clips")]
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
    /// This is measured along the channel since the last point where the threshold was crossed, not
    /// per frame. Crossing it also buzzes the hand, even while the sound cooldown blocks audio.
    /// </summary>
    [Tooltip("Minimum distance in meters the item must travel before playing another slide sound.")]
    public float SlideAudioDistanceThreshold = 0.06f;

    [Tooltip("Minimum time interval in seconds between slide audio playback.")]
    public float SlideAudioCooldown = 0.25f;

    [Tooltip("Optional pre-configured child Quickbelt slot on the holster prefab for Vault saving.")]
    public FVRQuickBeltSlot VaultSlot;

    /// <summary>
    /// Checked against the distance from the leading point to SheathedPoint while the item is held.
    /// It only applies after _canLock has been set.
    /// </summary>
    [Tooltip("Distance threshold from the bottom to snap and lock the item.")]
    public float LockThreshold = 0.04f;

    /// <summary>
    /// After a grab from Locked, the item must first be pulled more than this far from the bottom
    /// before LockThreshold can relock it. With the defaults it must go past 0.05 m, then come back
    /// within 0.04 m.
    /// </summary>
    [Tooltip("Minimum distance pulled out before the item is allowed to re-lock.")]
    public float MinTravelToLock = 0.05f;

    /// <summary>
    /// Measured against the unclamped hand-driven point. With a 0.2 m channel and the default 0.03
    /// m, the item detaches once that point is more than 0.23 m from the bottom along the axis.
    /// </summary>
    [Tooltip("Distance pulled past the mouth before the item detaches into the hand.")]
    public float DetachMargin = 0.03f;

    /// <summary>
    /// Used only when the item is let go mid-slide. It is wider than LockThreshold, so a dropped
    /// item seats more easily than a held one.
    /// </summary>
    [Tooltip("Distance threshold to snap locked if released near the bottom.")]
    public float DropLockThreshold = 0.06f;

    /// <summary>
    /// Set on each draw and when a palmed round empties the holster. IsOnCooldown reports it to
    /// outside callers.
    /// </summary>
    [Tooltip("Cooldown duration after draw before the holster can accept items again.")]
    public float HolsterCooldownDuration = 0.5f;

    [Tooltip("Enables verbose debug logging to the console.")]
    public bool DebugMode = false;

    /// <summary>
    /// This is the hand's distance ahead of the item's leading point along the mouth direction.
    /// Keeping it fixed stops the item jumping so that its tip sits in the hand.
    /// </summary>
    private float _grabOffset = 0f;
    /// <summary>
    /// Cleared on a grab from Locked and set again after MinTravelToLock. MountObjectForInsertion
    /// sets it at once, so a fresh insert can lock without first travelling out.
    /// </summary>
    private bool _canLock = false;
    private float _cooldownTimer = 0f;

    private float _lastSlideDist = 0f;
    private float _slideAudioTimer = 0f;

    /// <summary>
    /// This is the sideways offset in the mouth's right/up plane, captured once at mount. It lets
    /// an item ride off-centre, within the radius limits, for the whole slide.
    /// </summary>
    private Vector2 _entryLateralOffset = Vector2.zero;
    private bool _isFlapOpen = false;
    private Quaternion _targetFlapRotation = Quaternion.identity;
    /// <summary>
    /// When set, the geometry and pose treat the opposite end as leading, and the object is turned
    /// 180° about the mouth's Y axis.
    /// </summary>
    private bool _isObjectReversed = false;

    /// <summary>
    /// This is the nearest FVRPhysicalObject above the holster. Its colliders are the ones set to
    /// ignore the stored item, and its child holsters are the ones compared in GetClosestHolster.
    /// </summary>
    private FVRPhysicalObject _cachedHost = null;
    /// <summary>
    /// The cache fields below survive a draw and tell SpawnReplacementObject what to recreate.
    /// Priority order is _cachedObjectWrapper, then _cachedObjectPrefab, then a round looked up by
    /// type and class.
    /// </summary>
    private GameObject _cachedObjectPrefab = null;
    private FireArmRoundType _cachedRoundType;
    private FireArmRoundClass _cachedRoundClass;
    private FVRObject _cachedObjectWrapper = null;
    private bool _hasCachedRound = false;

    public override void Awake()
    {
        base.Awake();
        if (DebugMode) Debug.Log("[CowboyHolster] Awake called.");

        _cachedHost = GetComponentInParent<FVRPhysicalObject>();

        // Colliders under the host that carry a chamber or round tag, but lack the matching
        // component, are retagged Untagged. Afterwards only colliders that really hold
        // FVRFireArmChamber or FVRFireArmRound keep those tags.
        Collider[] allCols = (_cachedHost != null) ? _cachedHost.GetComponentsInChildren<Collider>(true) : GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < allCols.Length; i++)
        {
            if (allCols[i] != null)
            {
                if (allCols[i].CompareTag("FVRFireArmChamber") && allCols[i].GetComponent<FVRFireArmChamber>() == null)
                {
                    allCols[i].tag = "Untagged";
                }
                if (allCols[i].CompareTag("FVRFireArmRound") && allCols[i].GetComponent<FVRFireArmRound>() == null)
                {
                    allCols[i].tag = "Untagged";
                }
            }
        }

        // The hinge is set straight to closed here instead of animated, so the flap does not swing
        // on spawn.
        if (AnimatedHinge != null)
        {
            _targetFlapRotation = Quaternion.Euler(ClosedHingeRotation);
            AnimatedHinge.localRotation = _targetFlapRotation;
        }
        UpdateFlapGeo(false);
        UpdateSpawnLockIndicator();

        // The entrance trigger is forced onto the Default layer as an untagged trigger. Its
        // CowboyHolsterTrigger helper is added if missing and pointed back at this holster.
        if (EntranceTrigger != null)
        {
            EntranceTrigger.gameObject.layer = LayerMask.NameToLayer("Default");
            EntranceTrigger.isTrigger = true;
            EntranceTrigger.gameObject.tag = "Untagged";

            CowboyHolsterTrigger tr = EntranceTrigger.gameObject.GetComponent<CowboyHolsterTrigger>();
            if (tr == null) tr = EntranceTrigger.gameObject.AddComponent<CowboyHolsterTrigger>();
            tr.Holster = this;
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Both timers only count down while positive, so they settle at or just below zero.
        if (_cooldownTimer > 0f) _cooldownTimer -= Time.deltaTime;
        if (_slideAudioTimer > 0f) _slideAudioTimer -= Time.deltaTime;

        // Hand input is read only while an item is locked, and only from hands within 0.08 m of
        // this holster's mouth.
        if (CurrentState == HolsterState.Locked && GM.CurrentMovementManager != null)
        {
            for (int i = 0; i < GM.CurrentMovementManager.Hands.Length; i++)
            {
                FVRViveHand hand = GM.CurrentMovementManager.Hands[i];
                if (hand != null)
                {
                    float distFromMouth = Vector3.Distance(hand.Input.Pos, HolsterMouth.position);
                    if (distFromMouth < 0.08f)
                    {
                        // The touchpad press, or BY in streamlined mode, toggles spawn-lock. Only
                        // the holster whose mouth is nearest the hand on the same host responds,
                        // so neighbouring holsters do not all toggle from one press.
                        if (!hand.IsInStreamlinedMode ? hand.Input.TouchpadDown : hand.Input.BYButtonDown)
                        {
                            CowboyHolster closestHolster = GetClosestHolster(hand.Input.Pos);
                            if (closestHolster == this)
                            {
                                ToggleSpawnLock();
                                hand.Buzz(hand.Buzzer.Buzz_OnHoverInventorySlot);
                                break;
                            }
                        }

                        // A round stored here can be pulled into a hand that already holds a round
                        // of the same cached type. The palm must have room: with MaxPalmedAmount
                        // 5, this works only while ProxyRounds.Count is 3 or less.
                        if (StoredObject is FVRFireArmRound && hand.CurrentInteractable is FVRFireArmRound)
                        {
                            FVRFireArmRound roundInHand = hand.CurrentInteractable as FVRFireArmRound;
                            if (_hasCachedRound && roundInHand.RoundType == _cachedRoundType)
                            {
                                if (roundInHand.ProxyRounds.Count < roundInHand.MaxPalmedAmount - 1)
                                {
                                    // A touchpad press aimed within 45° of straight down is
                                    // needed, or AX in streamlined mode. This separates it from
                                    // the spawn-lock press above.
                                    if (!hand.IsInStreamlinedMode ? (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f) : hand.Input.AXButtonDown)
                                    {
                                        CowboyHolster closestHolster = GetClosestHolster(hand.Input.Pos);
                                        if (closestHolster == this)
                                        {
                                            // The wrapper cached from the stored round is
                                            // preferred. AM's prefab for the cached type and class
                                            // is the fallback.
                                            FVRObject wrapperToUse = (_cachedObjectWrapper != null) ? _cachedObjectWrapper : AM.GetRoundSelfPrefab(_cachedRoundType, _cachedRoundClass);
                                            roundInHand.AddProxy(_cachedRoundClass, wrapperToUse);
                                            roundInHand.UpdateProxyDisplay();
                                            SM.PlayHandlingGrabSound(roundInHand.HandlingGrabSound, roundInHand.transform.position, false);
                                            hand.Buzz(hand.Buzzer.Buzz_OnHoverInteractive);

                                            // Without spawn-lock, the stored round is destroyed
                                            // and the holster freed, so the round has in effect
                                            // moved into the palm. With spawn-lock, the stored
                                            // round stays and only a short cooldown is set.
                                            if (!IsSpawnLocked)
                                            {
                                                FVRPhysicalObject disposed = StoredObject;
                                                StoredObject = null;
                                                CurrentState = HolsterState.Free;
                                                _cooldownTimer = HolsterCooldownDuration;
                                                Destroy(disposed.gameObject);
                                            }
                                            else
                                            {
                                                _cooldownTimer = 0.25f;
                                            }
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

        // This catches a stored reference that went null while Locked. A spawn-locked holster with
        // any cached source refills itself; otherwise it drops back to Free.
        if (CurrentState == HolsterState.Locked && StoredObject == null)
        {
            if (IsSpawnLocked && (_cachedObjectWrapper != null || _cachedObjectPrefab != null || _hasCachedRound))
            {
                SpawnReplacementObject();
            }
            else
            {
                CurrentState = HolsterState.Free;
            }
        }
    }

    /// <summary>
    /// All CowboyHolster components under the host are compared by mouth distance, including this
    /// one. Ties keep the earlier one, because the comparison is strict. With no host, this holster
    /// is returned.
    /// </summary>
    private CowboyHolster GetClosestHolster(Vector3 handPos)
    {
        if (_cachedHost == null) return this;
        CowboyHolster[] allHolsters = _cachedHost.GetComponentsInChildren<CowboyHolster>();
        CowboyHolster closest = this;
        float minDist = float.MaxValue;

        for (int i = 0; i < allHolsters.Length; i++)
        {
            CowboyHolster h = allHolsters[i];
            if (h != null && h.HolsterMouth != null)
            {
                float d = Vector3.Distance(handPos, h.HolsterMouth.position);
                if (d < minDist)
                {
                    minDist = d;
                    closest = h;
                }
            }
        }
        return closest;
    }

    public void ToggleSpawnLock()
    {
        // Spawn-lock cannot be toggled while the stored item is a spent round.
        if (StoredObject is FVRFireArmRound && ((FVRFireArmRound)StoredObject).IsSpent) return;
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
        // The flap is left open while an item is mid-slide, whatever FlapMode is.
        if (CurrentState == HolsterState.Sliding) return;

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

    private void SetFlapOpen(bool open)
    {
        // Returning on no change means the open and close sounds play only on a real transition.
        if (_isFlapOpen == open) return;
        _isFlapOpen = open;
        _targetFlapRotation = Quaternion.Euler(open ? OpenHingeRotation : ClosedHingeRotation);
        UpdateFlapGeo(open);

        if (open && AudioFlapOpen != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudioFlapOpen, transform.position);
        }
        else if (!open && AudioFlapClose != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudioFlapClose, transform.position);
        }
    }

    private void UpdateFlapGeo(bool open)
    {
        if (ClosedStateGeo != null) ClosedStateGeo.SetActive(!open);
        if (OpenStateGeo != null) OpenStateGeo.SetActive(open);
    }

    private void LateUpdate()
    {
        if (AnimatedHinge != null)
        {
            // The hinge turns toward its target at HingeSpeed degrees per second. At 360, a 90°
            // swing takes 0.25 s.
            AnimatedHinge.localRotation = Quaternion.RotateTowards(AnimatedHinge.localRotation, _targetFlapRotation, Time.deltaTime * HingeSpeed);
        }

        // A missing stored object always forces Free, which keeps the state consistent if the
        // object is taken elsewhere.
        if (StoredObject == null)
        {
            if (CurrentState != HolsterState.Free)
            {
                CurrentState = HolsterState.Free;
            }
            return;
        }

        if (CurrentState == HolsterState.Locked)
        {
            // Grabbing a locked item switches to Sliding. The grab offset and slide-audio baseline
            // are recorded from the item's current seated pose.
            if (StoredObject.IsHeld && StoredObject.m_hand != null)
            {
                CurrentState = HolsterState.Sliding;
                _canLock = false;
                SetFlapOpen(true);

                Vector3 mouthDir = (HolsterMouth.position - SheathedPoint.position).normalized;
                Vector3 leadingPoint; Vector3 basePivot; float length;
                ResolveObjectGeometry(StoredObject, out leadingPoint, out basePivot, out length);

                _grabOffset = Vector3.Dot(StoredObject.m_handPos - leadingPoint, mouthDir);
                _lastSlideDist = Vector3.Distance(leadingPoint, SheathedPoint.position);
            }
            else
            {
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
                HandleObjectReleased();
            }
        }
    }

    /// <summary>
    /// Finds the end of the object that enters the channel first, which is the point snapped onto
    /// the channel, plus its transform position and a length. Type checks run in order, so a
    /// firearm is always treated by its muzzle. Types with no usable reference point fall back to
    /// fixed lengths along forward or up.
    /// </summary>
    private void ResolveObjectGeometry(FVRPhysicalObject obj, out Vector3 leadingPoint, out Vector3 basePivot, out float length)
    {
        basePivot = obj.transform.position;

        if (obj is FVRFireArm)
        {
            FVRFireArm firearm = obj as FVRFireArm;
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
                // The capsule centre is turned to world space by adding the rotated local centre
                // to the transform position. Half the capsule height along forward reaches the
                // tip, or the base when reversed.
                Vector3 capCenter = obj.transform.position + obj.transform.TransformDirection(cap.center);
                leadingPoint = _isObjectReversed ? (capCenter - obj.transform.forward * (length * 0.5f)) : (capCenter + obj.transform.forward * (length * 0.5f));
            }
            else
            {
                length = 0.04f;
                leadingPoint = _isObjectReversed ? basePivot : (basePivot + obj.transform.forward * length);
            }
        }
        else if (obj is FVRFireArmMagazine)
        {
            FVRFireArmMagazine mag = obj as FVRFireArmMagazine;
            // RoundEjectionPos marks the leading end. When reversed, the transform position is
            // used instead.
            if (mag.RoundEjectionPos != null)
            {
                length = Vector3.Distance(basePivot, mag.RoundEjectionPos.position);
                leadingPoint = _isObjectReversed ? basePivot : mag.RoundEjectionPos.position;
            }
            else
            {
                length = 0.15f;
                leadingPoint = _isObjectReversed ? basePivot : (basePivot + obj.transform.up * length);
            }
        }
        else if (obj is FVRFireArmClip)
        {
            FVRFireArmClip clip = obj as FVRFireArmClip;
            if (clip.RoundEjectionPos != null)
            {
                length = Vector3.Distance(basePivot, clip.RoundEjectionPos.position);
                leadingPoint = _isObjectReversed ? basePivot : clip.RoundEjectionPos.position;
            }
            else
            {
                length = 0.12f;
                leadingPoint = _isObjectReversed ? basePivot : (basePivot + obj.transform.up * length);
            }
        }
        else if (obj is Speedloader)
        {
            Speedloader loader = obj as Speedloader;
            if (loader.Chambers.Count > 0 && loader.Chambers[0] != null)
            {
                leadingPoint = loader.Chambers[0].transform.position;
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
            length = 0.10f;
            leadingPoint = basePivot + obj.transform.forward * length;
        }
    }

    /// <summary>
    /// Runs every frame while a hand holds a Sliding item. It moves the item so its leading point
    /// follows the hand along the channel, plays slide feedback, and then either locks or detaches
    /// the item.
    /// </summary>
    private void UpdateSlidingObject()
    {
        Vector3 mouthDir = (HolsterMouth.position - SheathedPoint.position).normalized;
        Vector3 leadingPoint, basePivot;
        float length;
        ResolveObjectGeometry(StoredObject, out leadingPoint, out basePivot, out length);

        // The hand target keeps the grab offset recorded at grab time. The result is fitted to the
        // mouth–sheathed span by GetClosestValidPoint.
        Vector3 targetLeadingPoint = StoredObject.m_handPos - (mouthDir * _grabOffset);
        Vector3 validLeadingPoint = GetClosestValidPoint(HolsterMouth.position, SheathedPoint.position, targetLeadingPoint);

        float totalRailLength = Vector3.Distance(SheathedPoint.position, HolsterMouth.position);
        float currentDist = Vector3.Distance(validLeadingPoint, SheathedPoint.position);
        // The factor runs from 0 at the bottom to 1 at the mouth. With a 0.2 m channel and
        // currentDist 0.05 it is 0.25, so the radius is 0.012 + 0.25 × 0.023 ≈ 0.0178 m. A channel
        // shorter than 1 mm uses the full mouth radius.
        float lerpFactor = (totalRailLength > 0.001f) ? Mathf.Clamp01(currentDist / totalRailLength) : 1f;

        Vector2 lateralOffset = _entryLateralOffset;
        if (TapersTowardsBottom)
        {
            float currentRadius = Mathf.Lerp(BottomToleranceRadius, MouthToleranceRadius, lerpFactor);
            lateralOffset = Vector2.ClampMagnitude(_entryLateralOffset, currentRadius);
        }

        Vector3 centeredTargetLeadingPoint = validLeadingPoint + (HolsterMouth.right * lateralOffset.x) + (HolsterMouth.up * lateralOffset.y);
        // The whole object is shifted by the gap between its current leading point and its pivot,
        // so that the leading point lands exactly on the target.
        Vector3 relativeOffset = leadingPoint - StoredObject.transform.position;
        StoredObject.transform.position = centeredTargetLeadingPoint - relativeOffset;

        Quaternion targetRotation = _isObjectReversed ? (HolsterMouth.rotation * Quaternion.Euler(0f, 180f, 0f)) : HolsterMouth.rotation;
        StoredObject.transform.rotation = targetRotation * Quaternion.Euler(RotationOffset);

        // The body is kept kinematic with zero velocity, so physics does not fight the per-frame
        // pose.
        if (StoredObject.RootRigidbody != null)
        {
            StoredObject.RootRigidbody.isKinematic = true;
            StoredObject.RootRigidbody.velocity = Vector3.zero;
            StoredObject.RootRigidbody.angularVelocity = Vector3.zero;
        }

        // A negative delta means the item moved deeper, so it plays the slide-in sound; a positive
        // delta plays slide-out. The baseline moves each time the threshold is crossed, even when
        // the cooldown blocks audio.
        float actualDelta = currentDist - _lastSlideDist;
        if (Mathf.Abs(actualDelta) > SlideAudioDistanceThreshold)
        {
            if (StoredObject.m_hand != null)
            {
                StoredObject.m_hand.Buzz(StoredObject.m_hand.Buzzer.Buzz_OnHoverInteractive);
            }

            if (_slideAudioTimer <= 0f)
            {
                if (actualDelta < 0f && AudioSlideIn != null)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, AudioSlideIn, transform.position);
                    _slideAudioTimer = SlideAudioCooldown;
                }
                else if (actualDelta > 0f && AudioSlideOut != null)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, AudioSlideOut, transform.position);
                    _slideAudioTimer = SlideAudioCooldown;
                }
            }
            _lastSlideDist = currentDist;
        }

        if (currentDist > MinTravelToLock)
        {
            _canLock = true;
        }

        if (_canLock && currentDist <= LockThreshold)
        {
            LockObjectInternal();
        }
        else
        {
            // The detach test uses the unclamped hand target projected on the axis. The clamped
            // distance could never exceed the channel length.
            float pivotDepth = Vector3.Dot(targetLeadingPoint - SheathedPoint.position, mouthDir);
            if (pivotDepth > totalRailLength + DetachMargin)
            {
                DetachObject();
            }
        }
    }

    /// <summary>
    /// Decides what happens to an item let go mid-slide, using its actual leading point. Within
    /// DropLockThreshold it locks. At 85% of the channel or beyond (0.17 m of a 0.2 m channel) it
    /// detaches. Otherwise it stays parked and kinematic in Sliding, so this check runs again every
    /// frame until it is grabbed.
    /// </summary>
    private void HandleObjectReleased()
    {
        Vector3 leadingPoint, basePivot;
        float length;
        ResolveObjectGeometry(StoredObject, out leadingPoint, out basePivot, out length);

        Vector3 validLeadingPoint = GetClosestValidPoint(HolsterMouth.position, SheathedPoint.position, leadingPoint);
        float currentDist = Vector3.Distance(validLeadingPoint, SheathedPoint.position);
        float totalRailLength = Vector3.Distance(SheathedPoint.position, HolsterMouth.position);

        if (currentDist <= DropLockThreshold)
        {
            LockObjectInternal();
        }
        else if (currentDist >= totalRailLength * 0.85f)
        {
            DetachObject();
        }
        else
        {
            KeepObjectSeated();
        }
    }

    /// <summary>
    /// Only reparents the item and stops its motion. It does not reposition it, so a locked item
    /// keeps the pose that LockObjectInternal gave it.
    /// </summary>
    private void KeepObjectSeated()
    {
        if (StoredObject.transform.parent != transform)
        {
            StoredObject.transform.SetParent(transform);
        }

        if (StoredObject.RootRigidbody != null)
        {
            StoredObject.RootRigidbody.isKinematic = true;
            StoredObject.RootRigidbody.velocity = Vector3.zero;
            StoredObject.RootRigidbody.angularVelocity = Vector3.zero;
        }
    }

    public bool IsOnCooldown()
    {
        return _cooldownTimer > 0f;
    }

    /// <summary>
    /// Takes ownership of obj and puts it onto the channel in Sliding. SetObjectReversed must be
    /// called first for it to affect this insertion. Host collisions with the object are turned off
    /// here and restored in DetachObject.
    /// </summary>
    public void MountObjectForInsertion(FVRPhysicalObject obj)
    {
        if (DebugMode) Debug.Log("[CowboyHolster] MountObjectForInsertion triggered.");
        StoredObject = obj;
        IgnoreCollisionsWithObject(obj, true);
        SetFlapOpen(true);

        // Rounds cache their type, class and wrapper. Other objects with a wrapper cache its
        // prefab. These values are what spawn-lock and palming reproduce later.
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

        Vector3 leadingPoint, basePivot;
        float length;
        ResolveObjectGeometry(obj, out leadingPoint, out basePivot, out length);
        Vector3 validLeadingPoint = GetClosestValidPoint(HolsterMouth.position, SheathedPoint.position, leadingPoint);

        // The sideways miss from the channel axis is kept, clamped to the mouth radius. A 0.05 m
        // miss to the right becomes 0.035 m with the defaults. Rounds are always centred.
        Vector3 offsetVec = leadingPoint - validLeadingPoint;
        float lateralX = Vector3.Dot(offsetVec, HolsterMouth.right);
        float lateralY = Vector3.Dot(offsetVec, HolsterMouth.up);

        float maxTolerance = (obj is FVRFireArmRound) ? 0f : MouthToleranceRadius;
        _entryLateralOffset = Vector2.ClampMagnitude(new Vector2(lateralX, lateralY), maxTolerance);

        Vector3 snappedLeadingPoint = validLeadingPoint + (HolsterMouth.right * _entryLateralOffset.x) + (HolsterMouth.up * _entryLateralOffset.y);
        Vector3 relativeOffset = leadingPoint - obj.transform.position;
        // The object is parented before its world pose is set, so it then moves with the holster.
        obj.transform.SetParent(transform);
        obj.transform.position = snappedLeadingPoint - relativeOffset;

        Quaternion targetRotation = _isObjectReversed ? (HolsterMouth.rotation * Quaternion.Euler(0f, 180f, 0f)) : HolsterMouth.rotation;
        obj.transform.rotation = targetRotation * Quaternion.Euler(RotationOffset);

        if (obj.RootRigidbody != null)
        {
            obj.RootRigidbody.isKinematic = true;
            obj.RootRigidbody.velocity = Vector3.zero;
            obj.RootRigidbody.angularVelocity = Vector3.zero;
        }

        CurrentState = HolsterState.Sliding;
        _canLock = true;

        Vector3 mouthDirForGrab = (HolsterMouth.position - SheathedPoint.position).normalized;
        // A held object keeps its hand offset. An unheld one, as from SpawnReplacementObject, uses
        // 0.
        if (obj.IsHeld && obj.m_hand != null)
        {
            _grabOffset = Vector3.Dot(obj.m_handPos - leadingPoint, mouthDirForGrab);
            obj.m_hand.Buzz(obj.m_hand.Buzzer.Buzz_OnHoverInteractive);
        }
        else
        {
            _grabOffset = 0f;
        }
        _lastSlideDist = Vector3.Distance(validLeadingPoint, SheathedPoint.position);
    }

    /// <summary>
    /// Snaps the stored item to the bottom and enters Locked. The sideways offset is narrowed to
    /// BottomToleranceRadius when tapering, and set to zero for rounds.
    /// </summary>
    public void LockObjectInternal()
    {
        if (DebugMode) Debug.Log("[CowboyHolster] LockObjectInternal triggered.");
        if (StoredObject == null) return;

        Vector3 leadingPoint, basePivot;
        float length;
        ResolveObjectGeometry(StoredObject, out leadingPoint, out basePivot, out length);

        Vector2 lateralOffset = TapersTowardsBottom ? Vector2.ClampMagnitude(_entryLateralOffset, BottomToleranceRadius) : _entryLateralOffset;
        if (StoredObject is FVRFireArmRound) lateralOffset = Vector2.zero;

        Vector3 snappedLeadingPoint = SheathedPoint.position + (HolsterMouth.right * lateralOffset.x) + (HolsterMouth.up * lateralOffset.y);
        Vector3 relativeOffset = leadingPoint - StoredObject.transform.position;
        StoredObject.transform.SetParent(transform);
        StoredObject.transform.position = snappedLeadingPoint - relativeOffset;

        Quaternion targetRotation = _isObjectReversed ? (HolsterMouth.rotation * Quaternion.Euler(0f, 180f, 0f)) : HolsterMouth.rotation;
        StoredObject.transform.rotation = targetRotation * Quaternion.Euler(RotationOffset);

        if (StoredObject.RootRigidbody != null)
        {
            StoredObject.RootRigidbody.isKinematic = true;
            StoredObject.RootRigidbody.velocity = Vector3.zero;
            StoredObject.RootRigidbody.angularVelocity = Vector3.zero;
        }

        // A stored round is made unpalmable and stripped of its round tag on every collider.
        // DetachObject restores both.
        if (StoredObject is FVRFireArmRound)
        {
            (StoredObject as FVRFireArmRound).isPalmable = false;
            Collider[] cols = StoredObject.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i] != null) cols[i].gameObject.tag = "Untagged";
            }
            StoredObject.gameObject.tag = "Untagged";
        }

        // The item is attached to VaultSlot only when that slot has a PoseOverride.
        if (VaultSlot != null && VaultSlot.PoseOverride != null)
        {
            StoredObject.SetQuickBeltSlot(VaultSlot);
        }

        CurrentState = HolsterState.Locked;

        // The holding hand is told to drop the item, so locking takes it out of the hand.
        if (StoredObject.m_hand != null)
        {
            StoredObject.m_hand.Buzz(StoredObject.m_hand.Buzzer.Buzz_BeginInteraction);
            StoredObject.m_hand.ForceSetInteractable(null);
        }

        if (FlapMode != FlapBehavior.LatchOpen)
        {
            SetFlapOpen(false);
        }

        if (AudioHolsterLock != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudioHolsterLock, transform.position);
        }
    }

    /// <summary>
    /// Releases the stored item to physics and frees the holster. StoredObject is cleared and Free
    /// is set before unparenting, and the cooldown starts so the trigger side can refuse an instant
    /// re-entry.
    /// </summary>
    public void DetachObject()
    {
        if (DebugMode) Debug.Log("[CowboyHolster] DetachObject triggered.");
        if (StoredObject == null) return;

        FVRPhysicalObject obj = StoredObject;
        IgnoreCollisionsWithObject(obj, false);

        if (obj is FVRFireArmRound)
        {
            (obj as FVRFireArmRound).isPalmable = true;
            Collider[] cols = obj.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i] != null) cols[i].gameObject.tag = "FVRFireArmRound";
            }
            obj.gameObject.tag = "FVRFireArmRound";
        }

        if (obj.QuickbeltSlot != null && obj.QuickbeltSlot == VaultSlot)
        {
            obj.SetQuickBeltSlot(null);
        }

        StoredObject = null;
        CurrentState = HolsterState.Free;
        _cooldownTimer = HolsterCooldownDuration;
        _entryLateralOffset = Vector2.zero;

        obj.transform.SetParent(null);

        if (obj.RootRigidbody != null)
        {
            // Gravity is restored from the object's own UsesGravity setting rather than forced on.
            obj.RootRigidbody.isKinematic = false;
            obj.RootRigidbody.useGravity = obj.UsesGravity;
        }

        if (obj.m_hand != null)
        {
            obj.m_hand.Buzz(obj.m_hand.Buzzer.Buzz_BeginInteraction);
        }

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
            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudioHolsterDraw, transform.position);
        }

        // The reversal flag is kept while spawn-locked, so the replacement is mounted in the same
        // orientation. Otherwise it resets for the next insert.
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
    /// Instantiates the cached item at the bottom and immediately mounts and locks it, so the copy
    /// appears already seated. Nothing happens if no source resolves to a prefab.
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
            FVRObject roundWrapper = AM.GetRoundSelfPrefab(_cachedRoundType, _cachedRoundClass);
            prefabToSpawn = roundWrapper.GetGameObject();
        }

        if (prefabToSpawn != null)
        {
            GameObject spawned = Object.Instantiate(prefabToSpawn, SheathedPoint.position, HolsterMouth.rotation);
            FVRPhysicalObject physicalObj = spawned.GetComponent<FVRPhysicalObject>();
            if (physicalObj != null)
            {
                MountObjectForInsertion(physicalObj);
                LockObjectInternal();
            }
        }
    }

    /// <summary>
    /// Sets collision ignoring for every pair of host and object colliders, including inactive
    /// ones. The cost grows with the product of the two collider counts.
    /// </summary>
    public void IgnoreCollisionsWithObject(FVRPhysicalObject obj, bool ignore)
    {
        if (obj == null) return;
        Collider[] hostColliders = (_cachedHost != null) ? _cachedHost.GetComponentsInChildren<Collider>(true) : GetComponentsInChildren<Collider>(true);
        Collider[] objColliders = obj.GetComponentsInChildren<Collider>(true);

        for (int i = 0; i < hostColliders.Length; i++)
        {
            for (int j = 0; j < objColliders.Length; j++)
            {
                if (hostColliders[i] != null && objColliders[j] != null)
                {
                    Physics.IgnoreCollision(hostColliders[i], objColliders[j], ignore);
                }
            }
        }
    }

    /// <summary>
    /// Read by ResolveObjectGeometry and by every pose step. It must be set before
    /// MountObjectForInsertion to shape that insertion.
    /// </summary>
    public void SetObjectReversed(bool reversed)
    {
        _isObjectReversed = reversed;
    }
}
