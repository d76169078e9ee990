/*
 * Drives an open-bolt gun that sits on a host rifle or stands alone, gating the bolt with a sear
 * flag that trigger input and feed steps set and clear. ProcessInput reads trigger,
 * magazine-release and selector buttons, and calls ReleaseSeer when the current mode allows a
 * shot. The bolt, through BeginChamberingRound, ChamberRound, Fire and EjectExtractedRound, moves
 * a round from the magazine into a proxy, then into the chamber, then out of the ejection port.
 * Update advances the bolt and handle each frame and keeps gas-out smoke, the round models, the
 * muzzle device and alt-grip routing in step with the host firearm found through GetHostFirearm.
 */
using FistVR;
using UnityEngine;

public class AttachableOpenBoltWeapon : AttachableFirearm
{
    [Header("Gas Out Effects")]
    [Tooltip("Array of native H3VR gas-out smoke effects (eject port smoke, barrel heat, etc.).")]
    public FVRFireArm.GasOutEffect[] GasOutEffects;

    [Header("Open Bolt Component Connections")]
    [Tooltip("Reference to the open bolt component.")]
    public AttachableOpenBoltReceiverBolt Bolt;

    [Tooltip("Reference to the charging handle. Optional; uncheck HasHandle if direct-cocking the bolt.")]
    public AttachableOpenBoltChargingHandle Handle;

    [Tooltip("Chamber of the open bolt receiver.")]
    public FVRFireArmChamber Chamber;

    [Tooltip("Moving trigger transform.")]
    public Transform Trigger;

    [Tooltip("Moving fire selector switch transform.")]
    public Transform FireSelectorSwitch;

    [Tooltip("Secondary moving fire selector switch transform.")]
    public Transform FireSelectorSwitch2;

    [Header("Round Display Positions")]
    [Tooltip("Position of round when ejecting.")]
    public Transform RoundPos_Ejecting;

    [Tooltip("Position where extracted round is ejected into the world.")]
    public Transform RoundPos_Ejection;

    [Tooltip("Position of round when feeding from magazine.")]
    public Transform RoundPos_MagazinePos;

    [Tooltip("Array of fire selector modes.")]
    public FireSelectorMode[] FireSelector_Modes;

    [Tooltip("Array of secondary fire selector modes.")]
    public FireSelectorMode[] FireSelector_Modes2;

    /// <summary>
    /// Holds the round taken from the magazine while the bolt carries it forward; it is filled in
    /// BeginChamberingRound and emptied in ChamberRound.
    /// </summary>
    private FVRFirearmMovingProxyRound m_proxy;
    /// <summary>
    /// Trigger pull from 0 to 1 for the current frame, held at 0 until the interactive object
    /// reports m_hasTriggeredUpSinceBegin.
    /// </summary>
    private float m_triggerFloat;

    private bool m_hasTriggerCycled;
    /// <summary>
    /// Starts false, so the trigger must first drop to TriggerResetThreshold or below before a
    /// reset-gated shot is allowed.
    /// </summary>
    private bool m_hasTriggerReset;
    /// <summary>
    /// Counts down the shots left in a burst; ResetCamBurst reloads it from the active mode's
    /// BurstAmount.
    /// </summary>
    private int m_CamBurst;
    private float m_engagementDelay;
    /// <summary>
    /// Index into FireSelector_Modes, and also into FireSelector_Modes2, so the secondary array is
    /// only used when it is at least as long.
    /// </summary>
    private int m_fireSelectorMode;
    private MuzzleDevice m_activeMuzzleDevice;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Underbarrel Fixes & QOL")]

    [Tooltip("Automatically detects attached suppressors and muzzle brakes, updating CurrentMuzzle and audio states.")]
    public bool FixMuzzleDevices = true;

    [Tooltip("Fixes native H3VR bug where shooting unattached kicks the muzzle downward into the floor.")]
    public bool FixStandaloneDownwardRecoil = true;

    [Tooltip("Multiplier for standalone vertical recoil. If the gun kicks DOWN, change this to -1.")]
    public float StandaloneRecoilDirection = 1f;

    [Tooltip("Injects controller vibration into both hands (including AltGrip) upon firing.")]
    public bool FixHaptics = true;

    [Tooltip("Forces physical recoil onto the host firearm when fired directly by off-hand.")]
    public bool FixOffHandRecoil = true;

    [Tooltip("Ensures AI and Sosigs detect gunshots when fired by off-hand.")]
    public bool FixAIPerception = true;

    [Tooltip("Enables magazine drop via Thumbstick Click (Streamlined) or Touchpad South (Classic).")]
    public bool EnableControllerMagRelease = true;

    [Tooltip("Allows the underbarrel alt grip to be held when mounted, routing stabilization to the host rifle.")]
    public bool BridgeAltGripToHost = true;

    [Tooltip("Controls whether this weapon evaluates gas-out updates internally.")]
    public bool ControlsOwnGasOut = true;

    [HideInInspector]
    public bool IsBreachOpenForGasOut = true;

    [Tooltip("If true, the weapon uses a separate charging handle. If false, the bolt knob is grabbed directly.")]
    public bool HasHandle = false;

    [Tooltip("Ejection velocity vector.")]
    public Vector3 EjectionSpeed = new Vector3(3.0f, 2.0f, -1.0f);

    [Tooltip("Ejection rotational torque.")]
    public Vector3 EjectionSpin = new Vector3(20f, 180f, 30f);

    [Header("Trigger Configuration")]
    [Tooltip("Trigger pull depth required to release the sear and fire.")]
    public float TriggerFiringThreshold = 0.8f;

    [Tooltip("Trigger release threshold required to reset.")]
    public float TriggerResetThreshold = 0.4f;

    [Tooltip("Value when trigger is fully forward.")]
    public float Trigger_ForwardValue = 0f;

    [Tooltip("Value when trigger is fully pulled.")]
    public float Trigger_RearwardValue = 20f;

    [Tooltip("Axis along which the trigger animates.")]
    public FVRPhysicalObject.Axis TriggerAxis = FVRPhysicalObject.Axis.X;

    [Tooltip("Interpolation style of the trigger.")]
    public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;

    [Header("Fire Selector Configuration")]
    [Tooltip("Enables fire selector toggling.")]
    public bool HasFireSelectorButton = true;

    [Tooltip("Enables magazine release button input.")]
    public bool HasMagReleaseButton = true;

    [Tooltip("Interpolation style of the fire selector.")]
    public FVRPhysicalObject.InterpStyle FireSelector_InterpStyle = FVRPhysicalObject.InterpStyle.Rotation;

    [Tooltip("Axis along which the fire selector rotates or translates.")]
    public FVRPhysicalObject.Axis FireSelector_Axis = FVRPhysicalObject.Axis.Z;

    [Tooltip("Interpolation style of the secondary fire selector.")]
    public FVRPhysicalObject.InterpStyle FireSelector_InterpStyle2 = FVRPhysicalObject.InterpStyle.Rotation;

    [Tooltip("Axis along which the secondary fire selector rotates or translates.")]
    public FVRPhysicalObject.Axis FireSelector_Axis2 = FVRPhysicalObject.Axis.Z;

    /// <summary>
    /// Starts engaged, so the bolt stays held until ProcessInput releases it.
    /// </summary>
    private bool m_isSeerEngaged = true;
    private float m_timeSinceFiredShot = 1f;

    [System.Serializable]
    public class FireSelectorMode
    {
        public float SelectorPosition;
        public FireSelectorModeType ModeType;
        public float EngagementDelay = 0.05f;
        public int BurstAmount = 3;
    }

    public enum FireSelectorModeType
    {
        Safe,
        Single,
        Burst,
        FullAuto
    }

    public override void Awake()
    {
        base.Awake();

        // The proxy lives on its own GameObject and is initialised against this weapon's
        // transform.
        m_proxy = new GameObject("m_proxyRound").AddComponent<FVRFirearmMovingProxyRound>();
        m_proxy.Init(transform);

        if (GasOutEffects != null)
        {
            for (int i = 0; i < GasOutEffects.Length; i++)
            {
                // An entry missing its prefab or parent gets no PSystem, and Update's gas-out loop
                // then skips it.
                if (GasOutEffects[i] != null && GasOutEffects[i].EffectPrefab != null && GasOutEffects[i].Parent != null)
                {
                    GameObject effectObj = Instantiate(GasOutEffects[i].EffectPrefab, GasOutEffects[i].Parent.position, GasOutEffects[i].Parent.rotation);
                    effectObj.transform.SetParent(GasOutEffects[i].Parent.transform);
                    GasOutEffects[i].PSystem = effectObj.GetComponent<ParticleSystem>();
                }
            }
        }

        // Loads m_CamBurst from mode 0 so the first burst has a full count.
        ResetCamBurst();
    }

    public bool IsBoltCatchEngaged()
    {
        // Reports the sear flag, so a bolt catch and the sear are the same state here.
        return m_isSeerEngaged;
    }

    public void ReleaseSeer()
    {
        // The prefire sound plays only on a real release, meaning the sear was engaged and the
        // bolt sits at Locked; repeated calls while the trigger is held stay silent.
        if (m_isSeerEngaged && Bolt != null && Bolt.CurPos == AttachableOpenBoltReceiverBolt.BoltPos.Locked)
        {
            PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
        }
        m_isSeerEngaged = false;
    }

    public void EngageSeer()
    {
        m_isSeerEngaged = true;
    }

    public void ResetCamBurst()
    {
        // The bounds check keeps an empty or short mode array from throwing, and leaves the
        // previous burst count in place.
        if (FireSelector_Modes != null && FireSelector_Modes.Length > m_fireSelectorMode)
        {
            m_CamBurst = FireSelector_Modes[m_fireSelectorMode].BurstAmount;
        }
        m_engagementDelay = 0f;
    }

    public virtual void ToggleFireSelector()
    {
        // With one mode or none there is nothing to cycle, though the burst count is still reset
        // below.
        if (FireSelector_Modes != null && FireSelector_Modes.Length > 1)
        {
            m_fireSelectorMode++;
            // Wraps round: with three modes, index 2 steps to 3, which is reset to 0.
            if (m_fireSelectorMode >= FireSelector_Modes.Length)
            {
                m_fireSelectorMode = 0;
            }

            PlayAudioEvent(FirearmAudioEventType.FireSelector, 1f);

            FireSelectorMode selectorMode = FireSelector_Modes[m_fireSelectorMode];

            if (FireSelectorSwitch != null && Attachment != null)
            {
                Attachment.SetAnimatedComponent(FireSelectorSwitch, selectorMode.SelectorPosition, FireSelector_InterpStyle, FireSelector_Axis);
            }

            // The secondary switch follows the same index, so both switches always animate to the
            // matching slot.
            if (FireSelectorSwitch2 != null && Attachment != null && FireSelector_Modes2 != null && FireSelector_Modes2.Length > m_fireSelectorMode)
            {
                FireSelectorMode selectorMode2 = FireSelector_Modes2[m_fireSelectorMode];
                Attachment.SetAnimatedComponent(FireSelectorSwitch2, selectorMode2.SelectorPosition, FireSelector_InterpStyle2, FireSelector_Axis2);
            }
        }
        // Changing mode always starts a fresh burst count, so leftover shots from a burst in
        // another mode don't carry over.
        ResetCamBurst();
    }

    public void BeginChamberingRound()
    {
        if (FireSelector_Modes != null && FireSelector_Modes.Length > m_fireSelectorMode)
        {
            // Worked burst case: with BurstAmount 3 and a fresh reset, the third call here brings
            // m_CamBurst from 1 to 0 and engages the sear, ending the burst.
            FireSelectorModeType modeType = FireSelector_Modes[m_fireSelectorMode].ModeType;
            if (m_CamBurst > 0)
            {
                m_CamBurst--;
            }

            // Single mode re-engages the sear on every cycle, so one pull yields one shot until
            // ProcessInput sees a trigger reset.
            if (modeType == FireSelectorModeType.Single || (modeType == FireSelectorModeType.Burst && m_CamBurst <= 0))
            {
                EngageSeer();
            }
        }

        // Takes a round only when the proxy is empty, and never from a belt box, so a cycle with a
        // round already in the proxy doesn't consume a second one.
        if (m_proxy != null && !m_proxy.IsFull && Magazine != null && !Magazine.IsBeltBox && Magazine.HasARound())
        {
            GameObject roundObj = Magazine.RemoveRound(false);
            if (roundObj != null)
            {
                m_proxy.SetFromPrefabReference(roundObj);
            }
        }

        // Last-round hold-open: when the magazine is empty and its follower stops the bolt, the
        // sear is engaged so the bolt is caught open.
        if (Bolt != null && Bolt.HasLastRoundBoltHoldOpen && Magazine != null && !Magazine.HasARound() && Magazine.DoesFollowerStopBolt)
        {
            EngageSeer();
        }
    }

    public bool ChamberRound()
    {
        // Moves the proxy's round into the chamber only when the chamber is empty, and clears the
        // proxy so the next feed can refill it; returns false otherwise.
        if (m_proxy != null && m_proxy.IsFull && Chamber != null && !Chamber.IsFull)
        {
            Chamber.SetRound(m_proxy.Round, false);
            m_proxy.ClearProxy();
            return true;
        }
        return false;
    }

    public void EjectExtractedRound()
    {
        if (Chamber != null && Chamber.IsFull && RoundPos_Ejection != null)
        {
            // EjectionSpeed is given on the weapon's own axes and is turned into a world vector
            // here; the default (3, 2, -1) throws the case 3 to the right, 2 up and 1 backward.
            Vector3 worldEjectionVel = (base.transform.right * EjectionSpeed.x) + (base.transform.up * EjectionSpeed.y) + (base.transform.forward * EjectionSpeed.z);
            Vector3 worldEjectionSpin = (base.transform.right * EjectionSpin.x) + (base.transform.up * EjectionSpin.y) + (base.transform.forward * EjectionSpin.z);

            Chamber.EjectRound(RoundPos_Ejection.position, worldEjectionVel, worldEjectionSpin, RoundPos_Ejection.position, RoundPos_Ejection.rotation, false);
        }
    }

    public bool Fire(bool firedFromInterface)
    {
        // A false result from Chamber.Fire stops everything below, so no recoil, sound, smoke or
        // AI alert happens for an empty or unfireable chamber.
        if (Chamber == null || !Chamber.Fire())
        {
            return false;
        }

        m_timeSinceFiredShot = 0f;
        FVRFireArm hostFA = GetHostFirearm();

        // Chooses which firearm base.Fire is given, in this order: OverrideFA first, then the host
        // found through the mount chain, then none for standalone use.
        if (OverrideFA != null)
        {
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

        FireMuzzleSmoke();

        if (GasOutEffects != null)
        {
            for (int i = 0; i < GasOutEffects.Length; i++)
            {
                if (GasOutEffects[i] != null)
                {
                    GasOutEffects[i].AddGas(IsSuppressed());
                }
            }
        }

        if (FixHaptics) TriggerHaptics(hostFA);

        // When mounted with FixOffHandRecoil on, the host rifle takes the kick using its own
        // two-hand, foregrip and shoulder stabilisation flags.
        if (FixOffHandRecoil && hostFA != null)
        {
            hostFA.Recoil(hostFA.IsTwoHandStabilized(), hostFA.IsForegripStabilized(), hostFA.IsShoulderStabilized(), GetRecoilProfile(), 1f);
        }
        else if (hostFA == null && FixStandaloneDownwardRecoil)
        {
            FVRFireArmRecoilProfile profile = GetRecoilProfile();
            if (profile != null)
            {
                // Example: VerticalRotPerShot 2 with StandaloneRecoilDirection 1 adds between 1.8
                // and 2.0 to m_recoilX, capped at ±MaxVerticalRot; a direction of -1 flips the
                // sign.
                float recoilVertical = profile.VerticalRotPerShot * Random.Range(0.9f, 1.0f) * StandaloneRecoilDirection;
                m_recoilX = Mathf.Clamp(m_recoilX + recoilVertical, -profile.MaxVerticalRot, profile.MaxVerticalRot);

                float recoilHorizontal = Random.Range(-profile.HorizontalRotPerShot, profile.HorizontalRotPerShot);
                m_recoilY = Mathf.Clamp(m_recoilY + recoilHorizontal, -profile.MaxHorizontalRot, profile.MaxHorizontalRot);

                float zKick = profile.ZLinearPerShot * Random.Range(0.9f, 1.0f);
                // The backward kick is kept between the recoil holder's starting z and that start
                // plus ZLinearMax.
                m_recoilLinearZ = Mathf.Clamp(m_recoilLinearZ + zKick, m_recoilPoseHolderLocalPosStart.z, m_recoilPoseHolderLocalPosStart.z + profile.ZLinearMax);
            }
        }
        else
        {
            // Reached when mounted with FixOffHandRecoil off, or when standalone with
            // FixStandaloneDownwardRecoil off.
            Recoil(firedFromInterface, hostFA);
        }

        // Only a mounted shot is reported to the scene here, because OnShotFired is handed the
        // host firearm.
        if (FixAIPerception && hostFA != null)
        {
            GM.CurrentSceneSettings.OnShotFired(hostFA);
        }

        PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);
        return true;
    }

    public override void Update()
    {
        base.Update();

        FVRFireArm hostFA = GetHostFirearm();

        // Alt-grip and muzzle-device handling run before the bolt update, every frame, so a mount
        // or unmount is picked up within one frame.
        if (BridgeAltGripToHost) UpdateAltGripBridge(hostFA);

        if (FixMuzzleDevices) UpdateMuzzleDevices(hostFA);

        if (m_engagementDelay > 0f)
        {
            m_engagementDelay -= Time.deltaTime;
        }

        if (HasHandle && Handle != null)
        {
            Handle.UpdateHandle();
        }

        if (Bolt != null)
        {
            // The bolt is updated before the gas-out pass so the breach state it sets reflects
            // this frame's bolt position.
            Bolt.UpdateBolt();

            // Gas vents whenever the bolt is anywhere other than Forward, which includes Locked
            // open.
            if (Bolt.CurPos == AttachableOpenBoltReceiverBolt.BoltPos.Forward)
            {
                IsBreachOpenForGasOut = false;
            }
            else
            {
                IsBreachOpenForGasOut = true;
            }
        }

        if (ControlsOwnGasOut && GasOutEffects != null)
        {
            for (int i = 0; i < GasOutEffects.Length; i++)
            {
                if (GasOutEffects[i] != null && GasOutEffects[i].PSystem != null)
                {
                    GasOutEffects[i].GasUpdate(IsBreachOpenForGasOut);
                    // FollowsMuzzle effects are snapped to the current muzzle each frame, so they
                    // track a muzzle device that GetMuzzle returns.
                    if (GasOutEffects[i].FollowsMuzzle)
                    {
                        GasOutEffects[i].PSystem.transform.position = GetMuzzle().position;
                    }
                }
            }
        }

        // Runs after the bolt update so the round models match the bolt's new position.
        UpdateDisplayRoundPositions();

        // Counts up from 0 after a shot and stops once it reaches 1.
        if (m_timeSinceFiredShot < 1f)
        {
            m_timeSinceFiredShot += Time.deltaTime;
        }
    }

    private void UpdateMuzzleDevices(FVRFireArm hostFA)
    {
        if (Attachment == null)
        {
            return;
        }

        MuzzleDevice foundMuzzleDevice = null;

        // The true flag includes inactive mounts, so every mount anywhere under the attachment is
        // searched.
        FVRFireArmAttachmentMount[] childMounts = Attachment.GetComponentsInChildren<FVRFireArmAttachmentMount>(true);
        for (int m = 0; m < childMounts.Length; m++)
        {
            FVRFireArmAttachmentMount mount = childMounts[m];
            if (mount == null) continue;

            // Walks backwards so RemoveAt doesn't skip the entry after one that was removed; it
            // drops entries that are null or now report a different mount.
            for (int i = mount.AttachmentsList.Count - 1; i >= 0; i--)
            {
                if (mount.AttachmentsList[i] == null || mount.AttachmentsList[i].curMount != mount)
                {
                    mount.AttachmentsHash.Remove(mount.AttachmentsList[i]);
                    mount.AttachmentsList.RemoveAt(i);
                }
            }

            mount.CheckStatus();

            // Only the first MuzzleDevice on the first mount that has one is used; any others are
            // ignored.
            for (int i = 0; i < mount.AttachmentsList.Count; i++)
            {
                MuzzleDevice md = mount.AttachmentsList[i] as MuzzleDevice;
                if (md != null)
                {
                    foundMuzzleDevice = md;
                    break;
                }
            }

            if (foundMuzzleDevice != null)
            {
                break;
            }
        }

        // Nothing is re-registered while the chosen device stays the same, so the work below runs
        // only on a change.
        if (foundMuzzleDevice != m_activeMuzzleDevice)
        {
            if (m_activeMuzzleDevice != null)
            {
                DeRegisterMuzzleDevice(m_activeMuzzleDevice);

                Suppressor oldSuppressor = m_activeMuzzleDevice as Suppressor;
                if (oldSuppressor != null)
                {
                    RegisterSuppressor(null);
                }

                MuzzleBrake oldBrake = m_activeMuzzleDevice as MuzzleBrake;
                if (oldBrake != null)
                {
                    RegisterMuzzleBrake(null);
                }

                if (EnableDebugLogging) Debug.Log($"[AttachableOpenBoltWeapon] Deregistered muzzle device: {m_activeMuzzleDevice.gameObject.name}");
            }

            m_activeMuzzleDevice = foundMuzzleDevice;

            if (m_activeMuzzleDevice != null)
            {
                RegisterMuzzleDevice(m_activeMuzzleDevice);

                Suppressor newSuppressor = m_activeMuzzleDevice as Suppressor;
                if (newSuppressor != null)
                {
                    RegisterSuppressor(newSuppressor);
                }

                MuzzleBrake newBrake = m_activeMuzzleDevice as MuzzleBrake;
                if (newBrake != null)
                {
                    RegisterMuzzleBrake(newBrake);
                }

                // Takes the device off the host so the host doesn't treat it as its own suppressor
                // or brake while this weapon is using it.
                if (hostFA != null)
                {
                    if (hostFA.MuzzleDevices.Contains(m_activeMuzzleDevice))
                    {
                        hostFA.DeRegisterMuzzleDevice(m_activeMuzzleDevice);
                    }

                    if (newSuppressor != null && hostFA.CurrentSuppressor == newSuppressor)
                    {
                        hostFA.RegisterSuppressor(null);
                    }

                    if (newBrake != null && hostFA.CurrentMuzzleBrake == newBrake)
                    {
                        hostFA.RegisterMuzzleBrake(null);
                    }
                }

                if (EnableDebugLogging) Debug.Log($"[AttachableOpenBoltWeapon] Successfully claimed muzzle device for attachable: {m_activeMuzzleDevice.gameObject.name}");
            }
        }
    }

    private void UpdateAltGripBridge(FVRFireArm hostFA)
    {
        if (Attachment != null && Attachment.AltGrip != null)
        {
            // When mounted, the alt grip steadies the host rifle; standalone, it falls back to the
            // attachment itself.
            FVRPhysicalObject targetPrimary = (hostFA != null) ? (FVRPhysicalObject)hostFA : (FVRPhysicalObject)Attachment;

            // Only writes on a change, so the debug log fires once per switch instead of every
            // frame.
            if (Attachment.AltGrip.PrimaryObject != targetPrimary)
            {
                Attachment.AltGrip.PrimaryObject = targetPrimary;

                if (EnableDebugLogging)
                {
                    Debug.Log($"[AttachableOpenBoltWeapon] Updated AltGrip.PrimaryObject to {targetPrimary.gameObject.name}");
                }
            }
        }
    }

    public override void ProcessInput(FVRViveHand hand, bool fromInterface, FVRInteractiveObject o)
    {
        base.ProcessInput(hand, fromInterface, o);

        if (o != null && o.m_hasTriggeredUpSinceBegin)
        {
            m_triggerFloat = hand.Input.TriggerFloat;
        }
        else
        {
            m_triggerFloat = 0f;
        }

        // Reset fires once per release: it re-arms the sear, refills the burst count and sets
        // m_hasTriggerReset, which blocks repeats until the next pull clears it. The 0.4 reset and
        // 0.8 firing thresholds leave a gap so small trigger jitter can't cycle it.
        if (!m_hasTriggerReset && m_triggerFloat <= TriggerResetThreshold)
        {
            m_hasTriggerReset = true;
            EngageSeer();
            ResetCamBurst();
            PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1f);
        }

        if (EnableControllerMagRelease)
        {
            bool isMagReleaseButtonPressed = false;
            if (hand.IsInStreamlinedMode)
            {
                // Streamlined mode counts a touchpad press anywhere at or below 0.2 on the y axis,
                // which covers a centred press as well.
                if (hand.Input.TouchpadDown && hand.Input.TouchpadAxes.y <= 0.2f)
                {
                    isMagReleaseButtonPressed = true;
                }
            }
            else
            {
                // Classic mode needs the press within 45 degrees of straight down on the touchpad.
                if (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
                {
                    isMagReleaseButtonPressed = true;
                }
            }

            if (isMagReleaseButtonPressed && Magazine != null)
            {
                EjectMag(false);
            }
        }

        if (HasFireSelectorButton)
        {
            bool isSelectorButtonPressed = false;
            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.BYButtonDown)
                {
                    isSelectorButtonPressed = true;
                }
            }
            else
            {
                // Classic mode uses the left quarter of the touchpad, leaving the down quarter for
                // the magazine release.
                if (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) < 45f)
                {
                    isSelectorButtonPressed = true;
                }
            }

            if (isSelectorButtonPressed)
            {
                ToggleFireSelector();
            }
        }

        // Falls back to Safe when the mode array is missing or the index is out of range, so no
        // shot can be released.
        FireSelectorModeType currentModeType = FireSelectorModeType.Safe;
        if (FireSelector_Modes != null && FireSelector_Modes.Length > m_fireSelectorMode)
        {
            currentModeType = FireSelector_Modes[m_fireSelectorMode].ModeType;
        }

        if (currentModeType != FireSelectorModeType.Safe && o != null && o.m_hasTriggeredUpSinceBegin && m_triggerFloat >= TriggerFiringThreshold)
        {
            // Reset-gated single shots, continuous full auto, and a burst that still has count
            // left all release the sear; a burst at 0 needs a trigger reset first.
            if (m_hasTriggerReset || currentModeType == FireSelectorModeType.FullAuto || (currentModeType == FireSelectorModeType.Burst && m_CamBurst > 0))
            {
                ReleaseSeer();
                m_hasTriggerReset = false;
            }
        }

        if (Trigger != null && Attachment != null)
        {
            // Example with the defaults: a half pull of 0.5 places the trigger at 10 between 0 and
            // 20 on its axis.
            Attachment.SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat), TriggerInterpStyle, TriggerAxis);
        }
    }

    public void UpdateDisplayRoundPositions()
    {
        if (Bolt == null) return;

        // The bolt value is used as the blend factor: at 0 a round sits at its start pose, and at
        // 1 it sits at the chamber.
        float lerpVal = Bolt.GetBoltLerpBetweenLockAndFore();

        // A round in the proxy is shown sliding from the magazine to the chamber, and takes
        // priority over the chambered round.
        if (m_proxy != null && m_proxy.IsFull && RoundPos_MagazinePos != null && Chamber != null)
        {
            m_proxy.ProxyRound.position = Vector3.Lerp(RoundPos_MagazinePos.position, Chamber.transform.position, lerpVal);
            m_proxy.ProxyRound.rotation = Quaternion.Slerp(RoundPos_MagazinePos.rotation, Chamber.transform.rotation, lerpVal);
        }
        else if (Chamber != null && Chamber.IsFull && RoundPos_Ejecting != null)
        {
            // Otherwise a chambered round is blended between the ejecting pose and the chamber as
            // the bolt moves.
            Chamber.ProxyRound.position = Vector3.Lerp(RoundPos_Ejecting.position, Chamber.transform.position, lerpVal);
            Chamber.ProxyRound.rotation = Quaternion.Slerp(RoundPos_Ejecting.rotation, Chamber.transform.rotation, lerpVal);
        }
    }

    private void TriggerHaptics(FVRFireArm hostFA)
    {
        // Buzzes up to four hands: the one holding the attachment, its alt grip, the one holding
        // the host, and the host's alt grip.
        if (Attachment != null)
        {
            if (Attachment.m_hand != null)
            {
                Attachment.m_hand.Buzz(Attachment.m_hand.Buzzer.Buzz_GunShot);
            }
            if (Attachment.AltGrip != null && Attachment.AltGrip.m_hand != null)
            {
                Attachment.AltGrip.m_hand.Buzz(Attachment.AltGrip.m_hand.Buzzer.Buzz_GunShot);
            }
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

    private FVRFireArm GetHostFirearm()
    {
        if (Attachment == null || Attachment.curMount == null) return null;
        
        // Goes to the root mount, so a chain of attachments still finds the rifle at the base; the
        // result is null if that object isn't a firearm.
        FVRFireArmAttachmentMount rootMount = Attachment.curMount.GetRootMount();
        if (rootMount != null && rootMount.MyObject != null)
        {
            return rootMount.MyObject as FVRFireArm;
        }
        return null;
    }
}
