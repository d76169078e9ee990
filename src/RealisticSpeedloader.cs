/*
 * Adds a guided loading path to the game's speedloader. In InstantVanilla mode, touching a
 * matching, empty revolver cylinder or revolving-shotgun reload well loads it at once. In
 * RealisticGuidance mode the same touch, if inside the entry cone and distance window, attaches
 * the loader to a rail along the target's forward axis. While attached, UpdateInteraction hands
 * control to ProcessRailGuidance, which pins the loader to that rail from the hand's position,
 * marks it seated near full depth and asks EvaluateReleaseMechanism for a twist or push that runs
 * ExecuteRoundDischarge. Trigger callbacks, interaction overrides and the fixed update all share
 * the attach and resting fields, which are reset through the attach methods or DetachFromCylinder.
 */
using System;
using UnityEngine;
using FistVR;

public class RealisticSpeedloader : Speedloader
{
    [Tooltip("Visual animated knob or star that rotates when twisting.")]
    public Transform ReleaseKnob;

    [Tooltip("Visual animated plunger that depresses when pushed.")]
    public Transform ReleasePlunger;

    /// <summary>
    /// Rail target for revolvers; AttachToCylinder clears _activeRSTrigger when it sets this, and
    /// DetachFromCylinder clears both.
    /// </summary>
    private RevolverCylinder _activeCylinder;
    /// <summary>
    /// Rail target for revolving shotguns; AttachToRSTrigger clears _activeCylinder when it sets
    /// this.
    /// </summary>
    private RevolvingShotgunTrigger _activeRSTrigger;

    /// <summary>
    /// True while the rail depth ratio is at least 0.96; only then is the release mechanism
    /// evaluated.
    /// </summary>
    private bool _isSeated = false;
    /// <summary>
    /// Set by ExecuteRoundDischarge. Once set, breakaway no longer detaches, and the loader
    /// detaches only when pulled back to 5 mm or less.
    /// </summary>
    private bool _hasTrippedRelease = false;

    /// <summary>
    /// Hand position projected onto the rail axis, clamped to 0..maxDepth in meters; several checks
    /// treat 0.005 or less as out of the mouth.
    /// </summary>
    private float _insertionDepth = 0f;
    /// <summary>
    /// Hand roll captured at attach time; twist release measures rotation relative to this value.
    /// </summary>
    private float _initialHandRoll = 0f;
    /// <summary>
    /// Depth at the last haptic pulse, so a pulse fires only after the depth moves more than 8 mm.
    /// </summary>
    private float _lastHapticDepth = 0f;

    // --- BREAK GRIP STATE VARIABLES ---
    private bool _isRestingInCylinder = false;
    /// <summary>
    /// Snapshot of each chamber's IsLoaded, sized from Chambers in Start and compared every frame
    /// in FVRUpdate to refresh visuals only on change.
    /// </summary>
    private bool[] _lastChamberLoadedStates;
    // ----------------------------------

    public enum LoadingMode
    {
        /// <summary>
        /// Loads on trigger contact with no rail, alignment or release gesture.
        /// </summary>
        InstantVanilla,
        /// <summary>
        /// Requires the rail approach, full seating and a twist or push to load.
        /// </summary>
        RealisticGuidance
    }

    [Header("Operation Mode")]
    [Tooltip("Choose between instant vanilla loading (InstantVanilla) or physical guided rail/twist insertion (RealisticGuidance).")]
    public LoadingMode OperationMode = LoadingMode.InstantVanilla;

    [Header("Debug Settings")]
    [Tooltip("Enables diagnostic telemetry logging in the Unity console.")]
    public bool EnableDebugLogging = false;

    public enum ReleaseStyle
    {
        /// <summary>
        /// Trips when the hand rolls past TwistAngleRequired or a face button is pressed.
        /// </summary>
        TwistToRelease,
        /// <summary>
        /// Trips when the hand's speed along the barrel axis reaches PushSpeedRequired.
        /// </summary>
        PushToRelease
    }
    [Header("Mechanical Configuration (Realistic Mode Only)")]
    [Tooltip("Whether the speedloader releases rounds by twisting the knob/wrist or pushing the body forward.")]
    public ReleaseStyle MechanicalReleaseStyle = ReleaseStyle.TwistToRelease;

    [Tooltip("If true, automatically ungrabs and drops the empty carrier to the floor after pulling it clear.")]
    public bool AutoDropCarrierOnEmpty = false;

    [Header("Guidance & Compliance Settings (Realistic Mode Only)")]
    [Tooltip("Maximum allowed angle in degrees between speedloader and cylinder to begin entry.")]
    public float EntryAngleCone = 35f;

    [Tooltip("Maximum allowed distance in meters from the cylinder face to catch the entry rail.")]
    public float EntryDistanceWindow = 0.12f;

    [Tooltip("Lateral play/wobble allowed at the mouth when bullet tips first touch.")]
    public float InitialLateralTolerance = 0.02f;

    [Tooltip("Distance the hand can pull away perpendicular to the cylinder before popping off the rail.")]
    public float BreakawayDistance = 0.06f;

    [Tooltip("Clockwise wrist rotation in degrees required to trip the twist release.")]
    public float TwistAngleRequired = 25f;

    [Tooltip("Forward hand speed required while seated to trip a push-release loader.")]
    public float PushSpeedRequired = 0.8f;

    /// <summary>
    /// EDITOR UTILITY: Automatically copies all parent class configuration vars from the base Speedloader component on this object to this child component.
    /// </summary>
    [ContextMenu("Copy Settings From Base Speedloader")]
    public void CopySettingsFromBaseSpeedloader()
    {
        // Both this component and the base component are Speedloader instances, so the search
        // below must pick out the plain base type.
        Speedloader[] allComponents = GetComponents<Speedloader>();
        Speedloader sourceBase = null;

        // Find the original Speedloader component (excluding this RealisticSpeedloader instance)
        for (int i = 0; i < allComponents.Length; i++)
        {
            // The exact type comparison skips this instance and any other Speedloader subclass, so
            // only a plain Speedloader is used as the source.
            if (allComponents[i] != this && allComponents[i].GetType() == typeof(Speedloader))
            {
                sourceBase = allComponents[i];
                break;
            }
        }

        if (sourceBase == null)
        {
            Debug.LogWarning("[RealisticSpeedloader] No original Speedloader component found on this GameObject to copy from!");
            return;
        }

        // 1. COPY FVRInteractiveObject FIELDS
        ControlType = sourceBase.ControlType;
        IsSimpleInteract = sourceBase.IsSimpleInteract;
        HandlingGrabSound = sourceBase.HandlingGrabSound;
        HandlingReleaseSound = sourceBase.HandlingReleaseSound;
        PoseOverride = sourceBase.PoseOverride;
        QBPoseOverride = sourceBase.QBPoseOverride;
        PoseOverride_Touch = sourceBase.PoseOverride_Touch;
        UseGrabPointChild = sourceBase.UseGrabPointChild;
        UseGripRotInterp = sourceBase.UseGripRotInterp;
        PositionInterpSpeed = sourceBase.PositionInterpSpeed;
        RotationInterpSpeed = sourceBase.RotationInterpSpeed;
        EndInteractionIfDistant = sourceBase.EndInteractionIfDistant;
        EndInteractionDistance = sourceBase.EndInteractionDistance;
        UXGeo_Hover = sourceBase.UXGeo_Hover;
        UXGeo_Held = sourceBase.UXGeo_Held;
        UseFilteredHandTransform = sourceBase.UseFilteredHandTransform;
        UseFilteredHandPosition = sourceBase.UseFilteredHandPosition;
        UseFilteredHandRotation = sourceBase.UseFilteredHandRotation;
        UseSecondStepRotationFiltering = sourceBase.UseSecondStepRotationFiltering;

        // 2. COPY FVRPhysicalObject FIELDS
        ObjectWrapper = sourceBase.ObjectWrapper;
        SpawnLockable = sourceBase.SpawnLockable;
        Harnessable = sourceBase.Harnessable;
        HandlingReleaseIntoSlotSound = sourceBase.HandlingReleaseIntoSlotSound;
        Size = sourceBase.Size;
        QBSlotType = sourceBase.QBSlotType;
        DoesReleaseOverrideVelocity = sourceBase.DoesReleaseOverrideVelocity;
        DoesReleaseAddVelocity = sourceBase.DoesReleaseAddVelocity;
        ThrowVelMultiplier = sourceBase.ThrowVelMultiplier;
        ThrowAngMultiplier = sourceBase.ThrowAngMultiplier;
        MoveIntensity = sourceBase.MoveIntensity;
        RotIntensity = sourceBase.RotIntensity;
        UsesGravity = sourceBase.UsesGravity;
        DependantRBs = sourceBase.DependantRBs;
        DistantGrabbable = sourceBase.DistantGrabbable;
        IsDebug = sourceBase.IsDebug;
        IsKinematicLocked = sourceBase.IsKinematicLocked;
        DoesQuickbeltSlotFollowHead = sourceBase.DoesQuickbeltSlotFollowHead;
        IsInWater = sourceBase.IsInWater;
        CollisionSound = sourceBase.CollisionSound;
        IsPickUpLocked = sourceBase.IsPickUpLocked;
        OverridesObjectToHand = sourceBase.OverridesObjectToHand;

        // 3. COPY SPEEDLOADER SPECIFIC FIELDS
        SLType = sourceBase.SLType;
        // A new list is built so the two components do not share one list object, though the list
        // still holds the same chamber references.
        if (sourceBase.Chambers != null)
        {
            Chambers = new System.Collections.Generic.List<SpeedloaderChamber>(sourceBase.Chambers);
        }
        ProfileOverride = sourceBase.ProfileOverride;
        IsPretendingToBeAMagazine = sourceBase.IsPretendingToBeAMagazine;
        forwardEjectionDisplacement = sourceBase.forwardEjectionDisplacement;
        InjectsOnInsertion = sourceBase.InjectsOnInsertion;
        CanManuallyEjectRounds = sourceBase.CanManuallyEjectRounds;
        IgnoreAlignmentCheck = sourceBase.IgnoreAlignmentCheck;

        Debug.Log("[RealisticSpeedloader] Successfully copied all verified FVRInteractiveObject, FVRPhysicalObject, and Speedloader fields!");
    }

    public override void Start()
    {
        // Base startup runs first so the chamber list is ready before its load states are
        // captured.
        base.Start();

        // Initialize tracking of chamber load states
        if (Chambers != null && Chambers.Count > 0)
        {
            // The snapshot length is fixed here; chambers added later fall past the index guard in
            // FVRUpdate and are not tracked.
            _lastChamberLoadedStates = new bool[Chambers.Count];
            for (int i = 0; i < Chambers.Count; i++)
            {
                if (Chambers[i] != null)
                {
                    _lastChamberLoadedStates[i] = Chambers[i].IsLoaded;
                    Chambers[i].UpdateViz(); // Force sync visuals on wake
                }
            }
        }
    }

    /// <summary>
    /// Overrides standard physics update to intercept holding/positioning updates during active cylinder rail holds.
    /// </summary>
    public override void UpdateInteraction(FistVR.FVRViveHand hand)
    {
        // Vanilla mode keeps the base hand-follow behavior, so none of the rail state below is
        // used.
        if (OperationMode == LoadingMode.InstantVanilla)
        {
            base.UpdateInteraction(hand);
            return;
        }

        // Break kinematic lock and restore normal physics when drawing out of the weapon
        if (_isRestingInCylinder)
        {
            // Any grab update ends the resting lock: the loader gets its physics back and is
            // unparented from the cylinder before rail guidance resumes.
            _isRestingInCylinder = false;
            RootRigidbody.isKinematic = false;
            transform.SetParent(null);
        }

        // The rail drives the pose only while the cylinder is still interactable; otherwise the
        // base hand-follow takes over.
        if (_activeCylinder != null && _activeCylinder.IsInteractable())
        {
            ProcessRailGuidance(hand, _activeCylinder.transform, _activeCylinder.CartridgeLength);
        }
        else if (_activeRSTrigger != null && _activeRSTrigger.Shotgun != null &&
                 _activeRSTrigger.Shotgun.EjectDelay <= 0f && !_activeRSTrigger.Shotgun.CylinderLoaded)
        {
            // Revolving shotguns have no cartridge length here, so a fixed 0.05 m rail depth is
            // used, and the rail stays only while the cylinder is empty and no eject delay is
            // running.
            ProcessRailGuidance(hand, _activeRSTrigger.transform, 0.05f);
        }
        else
        {
            base.UpdateInteraction(hand);
        }
    }

    /// <summary>
    /// Overrides the raw throwing/drop method to detect if the player deliberately let go of the barrel slot.
    /// </summary>
    public override void EndInteraction(FistVR.FVRViveHand hand)
    {
        if (OperationMode == LoadingMode.RealisticGuidance)
        {
            if (_activeCylinder != null && !_hasTrippedRelease)
            {
                // The loader parks in the cylinder only if it is at least a quarter of the
                // cartridge length deep; with a 0.03 m length that is 0.0075 m.
                float requiredDepth = _activeCylinder.CartridgeLength;
                // If decent enough depth, lock physically to cylinder face instead of floor drop,
                // riding on the cylinder as the gun moves
                if (_insertionDepth >= requiredDepth * 0.25f)
                {
                    // Kinematic and parented with world position kept, the loader rides the
                    // cylinder as the gun moves, and the next grab or an uninteractable cylinder
                    // undoes it.
                    _isRestingInCylinder = true;
                    RootRigidbody.isKinematic = true;
                    transform.SetParent(_activeCylinder.transform, true);

                    // Returns early so the shared base call at the end does not run a second time.
                    base.EndInteraction(hand);
                    return;
                }
                else
                {
                    // Too shallow to park, so the rail state is cleared and the loader falls away
                    // under physics when released.
                    DetachFromCylinder();
                }
            }
            else if (_hasTrippedRelease)
            {
                // An emptied loader let go leaves the rail, so a later grab holds it freely
                DetachFromCylinder();
            }
        }
        // Runs for vanilla mode, shotgun rails and every realistic case that did not park the
        // loader.
        base.EndInteraction(hand);
    }

    /// <summary>
    /// Runs on physics intervals to release the resting lock once the cylinder is no longer interactable.
    /// </summary>
    public override void FVRFixedUpdate()
    {
        // Base physics runs first; the resting lock is checked afterward.
        base.FVRFixedUpdate();

        if (OperationMode == LoadingMode.RealisticGuidance && _isRestingInCylinder)
        {
            // Once the cylinder stops being interactable the parked loader is released to physics
            // and its rail state cleared, so it no longer rides the cylinder.
            if (_activeCylinder != null && !_activeCylinder.IsInteractable())
            {
                _isRestingInCylinder = false;
                RootRigidbody.isKinematic = false;
                transform.SetParent(null);
                DetachFromCylinder();
                return;
            }
        }
    }

    /// <summary>
    /// Refreshes the visuals of the loader's chambers whenever their loaded state changes.
    /// </summary>
    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Continuously evaluate load state deltas and refresh the chamber visuals on change.
        if (Chambers != null && _lastChamberLoadedStates != null)
        {
            // Visuals are refreshed only for chambers whose loaded state differs from the
            // snapshot, so steady frames do no mesh work.
            for (int i = 0; i < Chambers.Count; i++)
            {
                if (Chambers[i] != null && i < _lastChamberLoadedStates.Length)
                {
                    if (Chambers[i].IsLoaded != _lastChamberLoadedStates[i])
                    {
                        _lastChamberLoadedStates[i] = Chambers[i].IsLoaded;
                        Chambers[i].UpdateViz(); // Trigger active mesh toggles
                    }
                }
            }
        }
    }

    // =========================================================================
    // ENTER / EXIT COLLISION DETECTION FOR CYLINDERS AND SHOTGUN TRIGGERS
    // =========================================================================

    public void OnTriggerEnter(Collider c)
    {
        // A loader stowed in a quickbelt slot ignores all contacts, so it cannot load a gun it
        // happens to overlap.
        if (QuickbeltSlot != null)
        {
            return;
        }

        // The cylinder component may sit on the touched collider, a parent or a child, so all
        // three are searched in that order.
        RevolverCylinder cyl = c.GetComponent<RevolverCylinder>();
        if (cyl == null) cyl = c.GetComponentInParent<RevolverCylinder>();
        if (cyl == null) cyl = c.GetComponentInChildren<RevolverCylinder>();

        // Caliber is matched against the first chamber's round type only, so every chamber is
        // assumed to hold the same type.
        if (cyl != null && cyl.IsInteractable() && cyl.Revolver != null && cyl.Revolver.RoundType == Chambers[0].Type)
        {
            // CLEAR CHECK: Check if every cylinder chamber is completely unloaded
            if (!IsCylinderClear(cyl))
            {
                // Instead of landing, play non-destructive rejection buzz click and return
                if (m_hand != null) { m_hand.Buzz(m_hand.Buzzer.Buzz_BeginInteraction); }
                // Failing the empty-cylinder check gives a haptic pulse and a click, with no
                // rounds moved and no rail attached.
                cyl.Revolver.PlayAudioEvent(FirearmAudioEventType.BoltRelease, 0.8f);
                return;
            }

            if (OperationMode == LoadingMode.InstantVanilla)
            {
                // Vanilla mode sets the target and discharges in the same call, with no alignment
                // check.
                _activeCylinder = cyl;
                ExecuteRoundDischarge(m_hand);
                return;
            }

            // Check alignment cone
            Vector3 diff = cyl.transform.position - base.transform.position;
            // The angle is between the loader's and cylinder's forward axes; with the default 35
            // degree cone and 0.12 m window, a loader 20 degrees off at 0.10 m attaches.
            float angle = Vector3.Angle(base.transform.forward, cyl.transform.forward);

            // A contact outside the cone or window does nothing, so the player must back off and
            // re-enter to retry.
            if (angle <= EntryAngleCone && diff.magnitude <= EntryDistanceWindow)
            {
                AttachToCylinder(cyl);
            }
        }
        else
        {
            // ==========================================================
            // REVOLVING SHOTGUN TRIGGER INTERSECTION INTERCEPT
            // ==========================================================
            RevolvingShotgunTrigger rsTrigger = c.GetComponent<RevolvingShotgunTrigger>();
            if (rsTrigger == null) rsTrigger = c.GetComponentInParent<RevolvingShotgunTrigger>();
            if (rsTrigger == null) rsTrigger = c.GetComponentInChildren<RevolvingShotgunTrigger>();

            // Contacts matching neither a revolver nor a revolving-shotgun trigger are ignored.
            if (rsTrigger != null && rsTrigger.Shotgun != null)
            {
                // 1. Check if the intersected collider is the explicit reload trigger well object marker
                bool isReloadWell = c.gameObject.CompareTag("FVRFireArmReloadTriggerWell") ||
                                     rsTrigger.gameObject.CompareTag("FVRFireArmReloadTriggerWell");

                // 2. Ammo Type Verification Check
                bool isCorrectCaliber = rsTrigger.Shotgun.RoundType == Chambers[0].Type;

                // 3. Slot Type Verification Check
                bool isCorrectSLType = this.SLType == rsTrigger.Shotgun.SLType;

                // 4. Verify the vanilla cylinder is empty
                bool isCylinderEmpty = !rsTrigger.Shotgun.CylinderLoaded;

                // 5. Ensure the shotgun isn't mid-cycle its ejection delay
                bool isCycleClear = rsTrigger.Shotgun.EjectDelay <= 0.0f;

                // REJECTION BLOCK: Only load through the reload well when every check passes
                if (!isReloadWell || !isCorrectCaliber || !isCorrectSLType || !isCylinderEmpty || !isCycleClear)
                {
                    // Any failed check rejects silently, unlike the revolver path, which pulses
                    // and clicks.
                    return;
                }

                if (OperationMode == LoadingMode.InstantVanilla)
                {
                    _activeRSTrigger = rsTrigger;
                    // The shotgun path in ExecuteRoundDischarge destroys this loader after
                    // loading.
                    ExecuteRoundDischarge(m_hand);
                    return;
                }
                else
                {
                    Vector3 diff = rsTrigger.transform.position - base.transform.position;
                    float angle = Vector3.Angle(base.transform.forward, rsTrigger.transform.forward);

                    // The same cone and window rule as the revolver path, measured against the
                    // trigger's own transform.
                    if (angle <= EntryAngleCone && diff.magnitude <= EntryDistanceWindow)
                    {
                        AttachToRSTrigger(rsTrigger);
                    }
                }
            }
        }
    }

    public void OnTriggerExit(Collider c)
    {
        // Vanilla mode never attaches, so there is nothing to detach.
        if (OperationMode == LoadingMode.InstantVanilla) return;

        RevolverCylinder cyl = c.GetComponent<RevolverCylinder>();
        if (cyl == null) cyl = c.GetComponentInParent<RevolverCylinder>();

        // Leaving the trigger detaches only near the mouth and only when not parked; a deeper
        // loader keeps the rail even if its collider leaves the trigger volume.
        if (cyl != null && cyl == _activeCylinder && !_isRestingInCylinder && _insertionDepth <= 0.005f)
        {
            DetachFromCylinder();
        }
        else
        {
            RevolvingShotgunTrigger rsTrigger = c.GetComponent<RevolvingShotgunTrigger>();
            if (rsTrigger == null) rsTrigger = c.GetComponentInParent<RevolvingShotgunTrigger>();

            if (rsTrigger != null && rsTrigger == _activeRSTrigger)
            {
                // The shotgun rail has no parked state, so only the depth test applies.
                if (_insertionDepth <= 0.005f)
                {
                    DetachFromCylinder();
                }
            }
        }
    }

    private void AttachToCylinder(RevolverCylinder cylinder)
    {
        _activeCylinder = cylinder;
        _activeRSTrigger = null;
        // Every per-attach value is reset so a previous insertion's depth, seating or release
        // cannot carry over.
        _isSeated = false;
        _hasTrippedRelease = false;
        _insertionDepth = 0f;
        _lastHapticDepth = 0f;

        if (m_hand != null)
        {
            // The hand's current roll becomes the zero point for the twist release, so twisting is
            // measured from how the loader was presented.
            _initialHandRoll = m_hand.transform.localEulerAngles.z;
            m_hand.Buzz(m_hand.Buzzer.Buzz_BeginInteraction);
        }

        if (cylinder.Revolver != null)
        {
            cylinder.Revolver.PlayAudioEvent(FirearmAudioEventType.HandleForward, 1.2f);
        }
    }

    private void AttachToRSTrigger(RevolvingShotgunTrigger rsTrigger)
    {
        _activeRSTrigger = rsTrigger;
        // Clears the revolver target so UpdateInteraction takes the shotgun branch.
        _activeCylinder = null;
        _isSeated = false;
        _hasTrippedRelease = false;
        _insertionDepth = 0f;
        _lastHapticDepth = 0f;

        if (m_hand != null)
        {
            // Same roll capture as the revolver path, for twist release on shotguns.
            _initialHandRoll = m_hand.transform.localEulerAngles.z;
            m_hand.Buzz(m_hand.Buzzer.Buzz_BeginInteraction);
        }

        if (rsTrigger.Shotgun != null)
        {
            rsTrigger.Shotgun.PlayAudioEvent(FirearmAudioEventType.HandleForward, 1.2f);
        }
    }

    private void DetachFromCylinder()
    {
        _activeCylinder = null;
        _activeRSTrigger = null;
        _isSeated = false;
        _hasTrippedRelease = false;
        // _lastHapticDepth and _isRestingInCylinder are left as they are; the attach methods reset
        // the first and callers clear the second themselves.
        _insertionDepth = 0f;

        // Returns the knob and plunger visuals to rest so the next insertion starts from zero.
        if (ReleaseKnob != null) { ReleaseKnob.localEulerAngles = Vector3.zero; }
        if (ReleasePlunger != null) { ReleasePlunger.localPosition = Vector3.zero; }
    }

    private void ProcessRailGuidance(FistVR.FVRViveHand hand, Transform targetTransform, float maxDepth)
    {
        Vector3 railOrigin = targetTransform.position;
        Vector3 railAxis = targetTransform.forward;
        Vector3 handPos = hand.Input.Pos;

        Vector3 handDiff = handPos - railOrigin;
        // Signed distance of the hand along the rail axis from the target's origin; negative means
        // in front of the mouth.
        float projectedDot = Vector3.Dot(handDiff, railAxis);

        // For a 0.03 m cartridge, a hand 0.02 m along the axis gives depth 0.02 and ratio about
        // 0.667; a hand 0.05 m along is clamped to 0.03.
        _insertionDepth = Mathf.Clamp(projectedDot, 0f, maxDepth);
        float depthRatio = Mathf.Clamp01(_insertionDepth / maxDepth);

        Vector3 alignedCenterPos = railOrigin + (railAxis * _insertionDepth);
        // Uses the unclamped projection, so this is the hand's true sideways distance from the
        // axis even when the depth is clamped.
        Vector3 perpendicularOffset = handPos - (railOrigin + (railAxis * Vector3.Dot(handDiff, railAxis)));

        // Pulling sideways past BreakawayDistance knocks the loader off the rail, except after
        // release, when the emptied loader must be pulled straight back out.
        if (perpendicularOffset.magnitude > BreakawayDistance && !_hasTrippedRelease)
        {
            DetachFromCylinder();
            hand.Buzz(m_hand.Buzzer.Buzz_BeginInteraction);
        }
        else
        {
            // Sideways play narrows as depth grows; at ratio 0.667 the tolerance is 0.02 - 0.019 ×
            // 0.667, about 0.0073 m, and at full depth it is 0.001 m.
            float effectiveTolerance = Mathf.Lerp(InitialLateralTolerance, 0.001f, depthRatio);
            // The loader's position is this rail point plus the clamped offset, so the hand's
            // position sets depth but only a little sideways wander.
            Vector3 slidingPosition = alignedCenterPos + Vector3.ClampMagnitude(perpendicularOffset, effectiveTolerance);

            Quaternion targetRotation = targetTransform.rotation;
            // Shrinks from 12 degrees at the mouth to 0 at full depth.
            float dynamicRollBuffer = Mathf.Lerp(12f, 0f, depthRatio);

            base.transform.position = slidingPosition;
            // RotateTowards moves from the hand's rotation toward the target by at most 180 minus
            // the buffer; any hand within 168 degrees of the target snaps fully to it, and at full
            // depth it always does.
            base.transform.rotation = Quaternion.RotateTowards(hand.transform.rotation, targetRotation, 180f - dynamicRollBuffer);

            // Gives a click-like pulse for every 8 mm of travel in either direction.
            if (Mathf.Abs(_insertionDepth - _lastHapticDepth) > 0.008f)
            {
                _lastHapticDepth = _insertionDepth;
                hand.Buzz(m_hand.Buzzer.Buzz_BeginInteraction);
            }

            // With a 0.03 m cartridge, seating needs about 0.0288 m of depth.
            _isSeated = (depthRatio >= 0.96f);

            if (_isSeated && !_hasTrippedRelease)
            {
                // Release is evaluated only while seated and not yet tripped, so rounds load at
                // most once per attach.
                EvaluateReleaseMechanism(hand, targetTransform);
            }

            if (_hasTrippedRelease)
            {
                if (_insertionDepth <= 0.005f)
                {
                    // The hand is captured before detaching so the later drop can still reach it.
                    FistVR.FVRViveHand handRef = m_hand;
                    DetachFromCylinder();

                    // Play an ammo ejection sound when the emptied carrier is pulled clear
                    if (ProfileOverride != null)
                    {
                        // The eject sound plays only when a profile override is set, at the
                        // loader's position as it is pulled clear.
                        FistVR.SM.PlayGenericSound(ProfileOverride.MagazineEjectRound, base.transform.position);
                    }

                    if (AutoDropCarrierOnEmpty && handRef != null)
                    {
                        // Clearing the hand's interactable makes the player let go, so the empty
                        // loader falls.
                        handRef.ForceSetInteractable(null);
                    }
                }
            }
        }
    }

    private void EvaluateReleaseMechanism(FistVR.FVRViveHand hand, Transform targetTransform)
    {
        bool engageRelease = false;

        if (MechanicalReleaseStyle == ReleaseStyle.TwistToRelease)
        {
            float currentHandRoll = hand.transform.localEulerAngles.z;
            // DeltaAngle gives the shortest signed difference, so a roll from 350 to 20 degrees
            // reads as +30 and trips the default 25 degree twist.
            float relativeTwist = Mathf.DeltaAngle(_initialHandRoll, currentHandRoll);

            if (ReleaseKnob != null)
            {
                // The knob visual follows the twist but is held between 0 and the trip angle, so
                // it never turns backward or overshoots.
                ReleaseKnob.localEulerAngles = new Vector3(0f, 0f, Mathf.Clamp(relativeTwist, 0f, TwistAngleRequired));
            }

            if (relativeTwist >= TwistAngleRequired) { engageRelease = true; }
            // A face-button press trips the release as an alternative to twisting; the button read
            // depends on the hand's control mode.
            if (hand.IsInStreamlinedMode && hand.Input.AXButtonDown) { engageRelease = true; }
            else if (!hand.IsInStreamlinedMode && hand.Input.TouchpadDown) { engageRelease = true; }
        }
        else if (MechanicalReleaseStyle == ReleaseStyle.PushToRelease)
        {
            // Only motion along the barrel counts, so sideways hand speed cannot trip the push
            // release.
            float handVelocityAlongBarrel = Vector3.Dot(hand.Input.VelLinearWorld, targetTransform.forward);

            if (ReleasePlunger != null)
            {
                // Plunger travel is speed × 0.02, capped at 0.012 m; 0.5 m/s gives 0.01 m and
                // anything from 0.6 m/s up gives the full 0.012 m.
                float plungerTravel = Mathf.Clamp(handVelocityAlongBarrel * 0.02f, 0f, 0.012f);
                ReleasePlunger.localPosition = new Vector3(0f, 0f, plungerTravel);
            }

            if (handVelocityAlongBarrel >= PushSpeedRequired) { engageRelease = true; }
        }

        if (engageRelease)
        {
            // Release fires the moment a condition is met in this frame, with no hold time.
            ExecuteRoundDischarge(hand);
        }
    }

    private void ExecuteRoundDischarge(FistVR.FVRViveHand hand)
    {
        // Set before loading so the rail treats the loader as emptied from this point and it can
        // be drawn back out.
        _hasTrippedRelease = true;

        if (hand != null) { hand.Buzz(hand.Buzzer.Buzz_BeginInteraction); }

        if (_activeCylinder != null)
        {
            if (_activeCylinder.Revolver != null)
            {
                _activeCylinder.Revolver.PlayAudioEvent(FirearmAudioEventType.MagazineIn, 1.0f);
            }
            // The cylinder path keeps this loader and its rail state, so in realistic mode the
            // player draws it back along the rail until it detaches.
            _activeCylinder.LoadFromSpeedLoader(this);
        }
        else if (_activeRSTrigger != null && _activeRSTrigger.Shotgun != null)
        {
            _activeRSTrigger.Shotgun.LoadCylinder(this);
            // The shotgun loads its cylinder from this loader, and the loader object is then
            // destroyed.
            Destroy(base.gameObject);
        }
    }

    /// <summary>
    /// Evaluate whether every single chamber on the receiving cylinder entity is completely empty.
    /// </summary>
    private bool IsCylinderClear(RevolverCylinder cylinder)
    {
        // Missing cylinder, revolver or chamber array counts as not clear, so the caller rejects
        // the load.
        if (cylinder == null || cylinder.Revolver == null || cylinder.Revolver.Chambers == null)
        {
            return false;
        }

        for (int i = 0; i < cylinder.Revolver.Chambers.Length; i++)
        {
            // Null chambers are skipped and only IsFull counts; an empty chamber array returns
            // true.
            if (cylinder.Revolver.Chambers[i] != null && cylinder.Revolver.Chambers[i].IsFull)
            {
                return false; // Found a loaded chamber, cylinder is NOT clear
            }
        }
        return true; // All chambers are empty!
    }
}
