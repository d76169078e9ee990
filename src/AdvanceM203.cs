/*
 * Runs a 40mm underbarrel launcher that works on its own or mounted on a rifle. Two child grips
 * can each slide the tube, and only the one that matches the mount state is active. Each frame
 * Update swaps the grips if the mount state changed, copying the tube position across. It then
 * drives the active grip and reads its Z and position back. That state moves the tube mesh, opens
 * or closes the chamber, and plays sounds on each change. Firing needs the tube at Rear, and the
 * shot's recoil, haptics and report go through the host rifle at the root of the mount chain.
 */
using UnityEngine;
using FistVR;

public class AdvanceM203 : AttachableFirearm
{
    [Header("M203 Components")]
    [Tooltip("Chamber component of the M203 launcher.")]
    public FVRFireArmChamber Chamber;
    [Tooltip("The visual mesh of the sliding tube. This is moved by the active interaction script.")]
    public Transform VisualTube;
    [Tooltip("Moving trigger transform.")]
    public Transform Trigger;
    [Tooltip("Forward and rearward rotation range of the trigger.")]
    public Vector2 TriggerRange = new Vector2(0f, 20f);
    [Tooltip("Axis along which the trigger rotates.")]
    public FVRPhysicalObject.Axis TriggerAxis = FVRPhysicalObject.Axis.X;
    [Tooltip("Interpolation style of the trigger.")]
    public FVRPhysicalObject.InterpStyle TriggerInterp = FVRPhysicalObject.InterpStyle.Rotation;

    [Header("Interaction Colliders (The Swapping System)")]
    [Tooltip("The interaction script used when UNMOUNTED (Standalone). MUST be on a separate child GameObject.")]
    public AdvanceM203_AltGrip AltGripFore;
    [Tooltip("The interaction script used when MOUNTED (Attached to a rifle). MUST be on a separate child GameObject.")]
    public AdvanceM203_Fore SliderFore;

    [Header("Slide Positions")]
    [Tooltip("Transform marking the maximum forward position (ejection point).")]
    public Transform Point_Forward;
    [Tooltip("Transform marking the rearward locked battery position.")]
    public Transform Point_Rearward;

    [Header("Audio Events")]
    [Tooltip("Sound played when pressing the button to unlock the barrel latch.")]
    public AudioEvent AudEvent_LatchOpen;
    [Tooltip("Sound played when opening the breach.")]
    public AudioEvent AudEvent_BreachOpen;
    [Tooltip("Sound played when closing the breach into battery.")]
    public AudioEvent AudEvent_BreachClose;
    [Tooltip("Sound played when ejecting a spent 40mm casing.")]
    public AudioEvent AudEvent_Eject;
    [Tooltip("Transform position from which spent 40mm casings are ejected.")]
    public Transform EjectPos;

    [Header("Underbarrel Fixes")]
    [Tooltip("Injects controller vibration into both hands upon firing.")]
    public bool FixHaptics = true;
    [Tooltip("Forces physical recoil onto the host rifle when fired directly from the underbarrel trigger.")]
    public bool FixOffHandRecoil = true;
    [Tooltip("Ensures AI and Sosigs detect gunshots when fired by off-hand.")]
    public bool FixAIPerception = true;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    /// <summary>
    /// Cached mount state; ManageColliderState compares it with the live mount each frame to detect
    /// a mount or a dismount.
    /// </summary>
    private bool m_isMounted = false;
    /// <summary>
    /// Tube position last read from the active grip; Fire is reached only while this is Rear.
    /// </summary>
    private M203_Fore.ForePos m_activeForePos = M203_Fore.ForePos.Rear;
    /// <summary>
    /// Previous frame's position, so chamber and sound changes happen once per transition rather
    /// than every frame.
    /// </summary>
    private M203_Fore.ForePos m_lastForePos = M203_Fore.ForePos.Rear;
    private float m_triggerFloat = 0f;
    private float m_activeForeZ = 0f;

    public override void Awake()
    {
        base.Awake();

        // Ensure components are configured properly at startup
        if (AltGripFore != null && SliderFore != null)
        {
            // Each grip is toggled with SetActive on its own GameObject, so sharing one object
            // would switch both on or off together.
            if (AltGripFore.gameObject == SliderFore.gameObject)
            {
                Debug.LogError("[AdvanceM203] CRITICAL SETUP ERROR: AltGripFore and SliderFore MUST be on separate child GameObjects!");
            }

            // Starting the cache at the real mount state means the first ManageColliderState call
            // sees no transition.
            m_isMounted = Attachment != null && Attachment.curMount != null;

            if (m_isMounted)
            {
                AltGripFore.gameObject.SetActive(false);
                SliderFore.gameObject.SetActive(true);
            }
            else
            {
                SliderFore.gameObject.SetActive(false);
                AltGripFore.gameObject.SetActive(true);
            }
        }
    }

    public override void ProcessInput(FVRViveHand hand, bool fromInterface, FVRInteractiveObject o)
    {
        base.ProcessInput(hand, fromInterface, o);

        // Trigger input counts only once this flag is set on the interacting object; otherwise the
        // stored pull is zeroed.
        if (o != null && o.m_hasTriggeredUpSinceBegin)
        {
            m_triggerFloat = hand.Input.TriggerFloat;
            if (Trigger != null && Attachment != null)
            {
                // Maps the pull onto the trigger's range, so with the default 0 to 20 and a pull
                // of 0.5 the trigger turns to 10.
                Attachment.SetAnimatedComponent(Trigger, Mathf.Lerp(TriggerRange.x, TriggerRange.y, m_triggerFloat), TriggerInterp, TriggerAxis);
            }

            // Fire only when the slide is fully rearward
            if (hand.Input.TriggerDown && m_activeForePos == M203_Fore.ForePos.Rear)
            {
                // With the tube at Mid or Forward a pull only animates the trigger.
                Fire(fromInterface);
            }
        }
        else
        {
            m_triggerFloat = 0f;
        }
    }

    /// <summary>
    /// Discharges the chambered round and applies its effects. With the recoil option on and a host
    /// present, the host rifle recoils using its own two-hand, foregrip and shoulder stabilization
    /// states; otherwise the launcher's own Recoil runs. The report sound uses the player's current
    /// sound environment.
    /// </summary>
    public void Fire(bool firedFromInterface)
    {
        // A false result from Chamber.Fire ends here, so smoke, recoil, haptics and sound follow
        // only a real discharge.
        if (Chamber == null || !Chamber.Fire())
        {
            return;
        }

        FireMuzzleSmoke();

        // Locate host firearm
        FVRFireArm hostFA = GetHostFirearm();

        // If an override FA is defined, fire through that profile; otherwise, fire through the host rifle
        if (OverrideFA != null)
        {
            // The firearm passed on is chosen in this order: OverrideFA, then the host rifle, then
            // none when standalone or when the root mount is not a firearm.
            base.Fire(Chamber, GetMuzzle(), true, OverrideFA, 1f);
        }
        else if (hostFA != null)
        {
            base.Fire(Chamber, GetMuzzle(), true, hostFA, 1f);
        }
        else
        {
            base.Fire(Chamber, GetMuzzle(), true, null, 1f);
        }

        // Both-hand haptics
        if (FixHaptics)
        {
            // The host is passed in so the hand on the rifle also feels a shot fired from the
            // underbarrel trigger.
            TriggerHaptics(hostFA);
        }

        // Off-hand recoil compensation
        if (FixOffHandRecoil && hostFA != null)
        {
            // Force host rifle's Recoil pipeline to execute using its own internal stabilization stances
            hostFA.Recoil(hostFA.IsTwoHandStabilized(), hostFA.IsForegripStabilized(), hostFA.IsShoulderStabilized(), GetRecoilProfile(), 1f);
        }
        else
        {
            // Fallback to standalone recoil physics
            base.Recoil(firedFromInterface, hostFA);
        }

        // AI & Sosig perception
        if (FixAIPerception && hostFA != null)
        {
            // Report the shot through the host rifle so nearby AI can hear it
            GM.CurrentSceneSettings.OnShotFired(hostFA);
        }

        // Play 40mm firing report
        PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

        if (EnableDebugLogging)
        {
            Debug.Log("[AdvanceM203] 40mm discharged.");
        }
    }

    /// <summary>
    /// The mount check runs first, so the grip that is driven and then read is the one that matches
    /// this frame's mount state.
    /// </summary>
    public override void Update()
    {
        base.Update();

        ManageColliderState();

        // Drive the active child slider
        if (m_isMounted && SliderFore != null)
        {
            SliderFore.UpdateSlide();
        }
        else if (!m_isMounted && AltGripFore != null)
        {
            AltGripFore.UpdateSlide();
        }

        SyncVisualTubeAndEvents();
    }

    /// <summary>
    /// Disables the grip that no longer applies and enables the other one. CurrentZ and CurPos are
    /// copied across so a half-open tube stays half open.
    /// </summary>
    private void ManageColliderState()
    {
        if (AltGripFore == null || SliderFore == null)
        {
            return;
        }

        bool mountedNow = Attachment != null && Attachment.curMount != null;

        // Transition: Standalone -> Mounted
        if (mountedNow && !m_isMounted)
        {
            m_isMounted = true;

            // If the player is actively interacting with the standalone grip, force-ungrab to prevent mid-air VR orphan bugs
            if (AltGripFore.IsHeld && AltGripFore.m_hand != null)
            {
                // The hand is released before its grip is deactivated, so no hand is left holding
                // a disabled interactable.
                AltGripFore.m_hand.ForceSetInteractable(null);
            }

            AltGripFore.gameObject.SetActive(false);
            // SetActive runs before SyncState: a grip first turned on here runs its Awake, which
            // puts it at Rear, so the copied Z must come after.
            SliderFore.gameObject.SetActive(true);
            SliderFore.SyncState(AltGripFore.CurrentZ, AltGripFore.CurPos);
        }
        // Transition: Mounted -> Standalone
        else if (!mountedNow && m_isMounted)
        {
            m_isMounted = false;

            // If the player is actively interacting with the mounted slider, force-ungrab to prevent mid-air VR orphan bugs
            if (SliderFore.IsHeld && SliderFore.m_hand != null)
            {
                SliderFore.m_hand.ForceSetInteractable(null);
            }

            SliderFore.gameObject.SetActive(false);
            AltGripFore.gameObject.SetActive(true);
            AltGripFore.SyncState(SliderFore.CurrentZ, SliderFore.CurPos);
        }
    }

    private void SyncVisualTubeAndEvents()
    {
        // Read current state from the active component
        if (m_isMounted && SliderFore != null)
        {
            m_activeForeZ = SliderFore.CurrentZ;
            m_activeForePos = SliderFore.CurPos;
        }
        else if (!m_isMounted && AltGripFore != null)
        {
            m_activeForeZ = AltGripFore.CurrentZ;
            m_activeForePos = AltGripFore.CurPos;
        }

        // Move visual tube mesh along the Z axis to visually reflect slide position
        if (VisualTube != null)
        {
            // Only local Z changes, and X and Y keep their placed values. The grip Z is in
            // launcher space, so it lines up when VisualTube's parent shares that space.
            Vector3 lp = VisualTube.localPosition;
            lp.z = m_activeForeZ;
            VisualTube.localPosition = lp;
        }

        // Play audio and toggle accessibility on position state changes
        if (m_activeForePos == M203_Fore.ForePos.Rear && m_lastForePos != M203_Fore.ForePos.Rear)
        {
            // Returning to Rear seals the chamber, and leaving Rear below makes it loadable.
            if (Chamber != null)
            {
                Chamber.IsAccessible = false;
            }
            CloseEvent();
        }
        else if (m_activeForePos != M203_Fore.ForePos.Rear && m_lastForePos == M203_Fore.ForePos.Rear)
        {
            if (Chamber != null)
            {
                Chamber.IsAccessible = true;
            }
            OpenEvent();
        }
        else if (m_activeForePos == M203_Fore.ForePos.Forward && m_lastForePos != M203_Fore.ForePos.Forward)
        {
            // The branches are exclusive, so at most one event fires per frame. A crossing into or
            // out of Rear takes precedence, so eject fires on reaching Forward from Mid.
            EjectEvent();
        }

        // Recorded after all checks, so a position that persists causes no further events.
        m_lastForePos = m_activeForePos;
    }

    /// <summary>
    /// Both grips call this on the first frame the latch is released, passing their own position.
    /// </summary>
    public void PlayLatchSound(Vector3 pos)
    {
        if (AudEvent_LatchOpen != null)
        {
            PlayAudioAsHandling(AudEvent_LatchOpen, pos);
        }
    }

    /// <summary>
    /// A custom AudioEvent is used if set; otherwise the built-in breach sound plays. OpenEvent and
    /// EjectEvent follow the same rule.
    /// </summary>
    private void CloseEvent()
    {
        if (AudEvent_BreachClose != null)
        {
            PlayAudioAsHandling(AudEvent_BreachClose, transform.position);
        }
        else
        {
            PlayAudioEvent(FirearmAudioEventType.BreachClose, 1f);
        }
    }

    private void OpenEvent()
    {
        if (AudEvent_BreachOpen != null)
        {
            PlayAudioAsHandling(AudEvent_BreachOpen, transform.position);
        }
        else
        {
            PlayAudioEvent(FirearmAudioEventType.BreachOpen, 1f);
        }
    }

    private void EjectEvent()
    {
        // Only a full chamber ejects, so pushing an empty tube forward is silent. The round leaves
        // from EjectPos, or the launcher origin if unset, at speed 1.5 toward the launcher's rear.
        if (Chamber != null && Chamber.IsFull)
        {
            Vector3 ejectPosition = EjectPos != null ? EjectPos.position : transform.position;
            Chamber.EjectRound(ejectPosition, -transform.forward * 1.5f, Vector3.zero, false);

            if (AudEvent_Eject != null)
            {
                PlayAudioAsHandling(AudEvent_Eject, transform.position);
            }
            else
            {
                PlayAudioEvent((FirearmAudioEventType)29, 1f);
            }
        }
    }

    /// <summary>
    /// Buzzes every hand found on the launcher, on either grip, on the host or on the host's alt
    /// grip. Null checks skip empty slots, and a hand that matches more than one slot buzzes once
    /// per match.
    /// </summary>
    private void TriggerHaptics(FVRFireArm hostFA)
    {
        if (Attachment != null && Attachment.m_hand != null)
        {
            Attachment.m_hand.Buzz(Attachment.m_hand.Buzzer.Buzz_GunShot);
        }
        if (AltGripFore != null && AltGripFore.m_hand != null)
        {
            AltGripFore.m_hand.Buzz(AltGripFore.m_hand.Buzzer.Buzz_GunShot);
        }
        if (SliderFore != null && SliderFore.m_hand != null)
        {
            SliderFore.m_hand.Buzz(SliderFore.m_hand.Buzzer.Buzz_GunShot);
        }
        if (hostFA != null)
        {
            if (hostFA.m_hand != null)
            {
                hostFA.m_hand.Buzz(hostFA.m_hand.Buzzer.Buzz_GunShot);
            }
            if (hostFA.AltGrip != null && hostFA.AltGrip.m_hand != null)
            {
                hostFA.AltGrip.m_hand.Buzz(hostFA.AltGrip.m_hand.Buzzer.Buzz_GunShot);
            }
        }
    }

    /// <summary>
    /// Walks to the root mount, so a launcher mounted on another attachment still finds the rifle
    /// at the bottom of the chain. Returns null when unmounted or when the root object is not an
    /// FVRFireArm.
    /// </summary>
    public FVRFireArm GetHostFirearm()
    {
        if (Attachment == null || Attachment.curMount == null)
        {
            return null;
        }

        FVRFireArmAttachmentMount root = Attachment.curMount.GetRootMount();
        if (root != null && root.MyObject != null)
        {
            return root.MyObject as FVRFireArm;
        }

        return null;
    }
}
