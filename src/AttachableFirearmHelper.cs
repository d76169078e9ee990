/*
 * Runs beside an attachable firearm and, every frame, adjusts how it behaves alone and when
 * mounted on a host firearm. Awake resolves the attachable, its closed-bolt form and its physical
 * attachment once. Each Update then finds the host through the root mount and, in a fixed order,
 * points the alt grip at the host, reconciles which muzzle device is registered to the attachable,
 * reads bolt-catch and magazine-release input, and watches the time-since-fired value for the
 * frame a shot goes off. On that frame it buzzes the hands, applies recoil either to the host or
 * to the unmounted attachable, and reports the shot to scene settings. State carried between
 * frames is the registered muzzle device and the two shot-detection fields.
 */
using System;
using UnityEngine;
using FistVR;

/// <summary>
/// Monobehaviour Helper component for AttachableFirearms (Underbarrel attachments) in H3VR / OpenScripts 2.
/// This script addresses critical bugs in FistVR's built-in AttachableFirearm system:
/// 1. Suppressor/Muzzle Device Registration: Ensures that if an attached underbarrel module contains a suppressor,
///    it is properly registered to the attachable (retrieval works) but is NOT hijacked by the host rifle (detachment works).
/// 2. Downward Recoil at Rest: Prevents standalone downward angular drift when firing the attachment on the ground (no host rifle).
/// 3. Haptic Buzzing: Injects physical hand vibration (Buzz_GunShot) when fired, bypassing the single-hand Update loop.
/// 4. Reverse Recoil Redirection: Manually injects recoil into the host rifle when the underbarrel is fired while being directly gripped via AltGrip.
/// 5. Magazine Controller Input: Custom controller input mapping for Streamlined (thumbstick down/click) and Classic (touchpad south/angle < 45) magazine release.
/// 6. Streamlined Bolt Catch: Support for holding the bolt catch open in Streamlined mode by pressing thumbstick up while racking.
/// 7. Perception Event: Directly triggers GM.CurrentSceneSettings.OnShotFired(host) so AI Sosigs and sound listeners perceive the combat gunshot.
/// 8. Alt Grip Bridging: Dynamically redirects underbarrel AltGrip.PrimaryObject to the host rifle when mounted, so both hands can grip the master weapon.
/// </summary>
public class AttachableFirearmHelper : MonoBehaviour
{
    /// <summary>
    /// Optional explicit reference; when left null, Awake looks for the component on this object
    /// first and then on its parents.
    /// </summary>
    [Header("Component References")]
    [Tooltip("Reference to the AttachableFirearm. Automatically found if null.")]
    public AttachableFirearm Attachable;

    /// <summary>
    /// Resolved attachable that every method relies on; if Awake cannot find one, Update returns at
    /// once and nothing else runs.
    /// </summary>
    private AttachableFirearm m_attachable;
    /// <summary>
    /// Null when the attachable is not a closed-bolt weapon, in which case bolt-catch input,
    /// magazine release and shot detection all skip, so no haptics, recoil or perception events are
    /// produced.
    /// </summary>
    private AttachableClosedBoltWeapon m_closedBoltWeapon;
    /// <summary>
    /// Attachment object that mounts onto a host; the host lookup, grip redirection and hand
    /// references all come from it.
    /// </summary>
    private AttachableFirearmPhysicalObject m_physicalObject;

    /// <summary>
    /// Muzzle device currently registered to the attachable, compared each frame so registration
    /// calls happen only when the found device changes.
    /// </summary>
    private MuzzleDevice m_activeMuzzleDevice;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Fix 1: Muzzle Device & Suppressor Registration")]
    [Tooltip("Automatically detects and registers attached suppressors to this weapon and prevents host rifle hijacking.")]
    public bool FixMuzzleDevices = true;

    [Header("Fix 2: Standalone Downward Recoil")]
    [Tooltip("Fixes the native H3VR bug where shooting unattached kicks the muzzle downward into the floor.")]
    public bool FixStandaloneDownwardRecoil = true;
    /// <summary>
    /// Scales only the vertical part of standalone recoil; with VerticalRotPerShot 2 and a value of
    /// -1, each shot adds between -2 and -1.8 to m_recoilX instead of 1.8 to 2.
    /// </summary>
    [Tooltip("Multiplier for standalone vertical recoil. If the gun kicks DOWN, change this to -1.")]
    public float StandaloneRecoilDirection = 1.0f;

    [Header("Fix 3: Haptics")]
    [Tooltip("Injects vibration into both hands (including AltGrip) and host rifle hands upon firing.")]
    public bool FixHaptics = true;

    [Header("Fix 4: Recoil Redirection")]
    [Tooltip("Forces physical recoil onto the host rifle when the underbarrel is fired directly by off-hand.")]
    public bool FixOffHandRecoil = true;

    [Header("Fix 5: Magazine Release")]
    [Tooltip("Enables controller magazine drop via Thumbstick Click (Streamlined) and Touchpad South (Classic).")]
    public bool FixMagReleaseInput = true;

    [Header("Fix 6: Streamlined Bolt Catch")]
    [Tooltip("Allows holding the bolt catch open in Streamlined mode by pressing Thumbstick Up while racking.")]
    public bool FixStreamlinedBoltCatch = true;

    [Header("Fix 7: AI Perception")]
    [Tooltip("Ensures Sosigs and AI listeners register the gunshot when fired directly by off-hand.")]
    public bool FixAIPerception = true;

    [Header("Fix 8: Alt Grip Bridge")]
    [Tooltip("Allows the underbarrel alt grip to be held when mounted, routing stabilization to the host rifle.")]
    public bool BridgeAltGripToHost = true;

    /// <summary>
    /// Starts at 1, which is at or above the 0.05 threshold, so the very first shot after spawning
    /// is seen as a rising edge.
    /// </summary>
    private float m_lastTimeSinceFired = 1.0f;
    /// <summary>
    /// Latch that keeps OnShotDischarged from running twice for one detected shot; cleared on any
    /// frame that is not a firing frame.
    /// </summary>
    private bool m_hasFiredThisCycle = false;

    void Awake()
    {
        if (Attachable != null)
        {
            m_attachable = Attachable;
        }
        else
        {
            m_attachable = GetComponent<AttachableFirearm>();
        }

        if (m_attachable == null)
        {
            // Parent search runs only after both the explicit field and the own-object lookup gave
            // nothing.
            m_attachable = GetComponentInParent<AttachableFirearm>();
        }

        if (m_attachable == null)
        {
            Debug.LogError("[AttachableFirearmHelper] Missing AttachableFirearm on GameObject or parents!");
            return;
        }

        // The as-cast yields null for other attachable types, which disables the closed-bolt-only
        // paths described on the field.
        m_closedBoltWeapon = m_attachable as AttachableClosedBoltWeapon;
        m_physicalObject = m_attachable.Attachment;
        if (m_physicalObject == null)
        {
            // Falls back to a component on this object when the attachable has no attachment
            // assigned.
            m_physicalObject = GetComponent<AttachableFirearmPhysicalObject>();
        }
    }

    void Update()
    {
        if (m_attachable == null) return;

        // Looked up once per frame and passed to every step so they all act on the same host, or
        // all on none when unmounted.
        FVRFireArm hostFA = GetHostFirearm();

        // 1. Handle AltGrip bridge
        if (BridgeAltGripToHost)
        {
            UpdateAltGripBridge(hostFA);
        }

        // 2. Perform muzzle device registration and cleanup
        if (FixMuzzleDevices)
        {
            UpdateMuzzleDevices(hostFA);
        }

        // 3. Controller bolt catch and mag release controller input processing
        ProcessBoltCatchInput();
        ProcessMagReleaseInput();

        // 4. Monitor shot discharge and inject fallbacks
        MonitorShotDischarge(hostFA);
    }

    private void UpdateMuzzleDevices(FVRFireArm hostFA)
    {
        if (m_physicalObject == null || m_attachable == null) return;

        // Find any attached muzzle device on the mounted components
        MuzzleDevice foundMuzzleDevice = null;
        // The true argument includes inactive children, so mounts on disabled sub-objects are
        // scanned as well.
        FVRFireArmAttachmentMount[] mounts = m_physicalObject.GetComponentsInChildren<FVRFireArmAttachmentMount>(true);

        foreach (FVRFireArmAttachmentMount mount in mounts)
        {
            if (mount == null) continue;

            // Clean up any self-references or null entries
            for (int i = mount.AttachmentsList.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift unvisited entries; drops null entries
                // and any attachment whose curMount is not this mount.
                if (mount.AttachmentsList[i] == null || mount.AttachmentsList[i].curMount != mount)
                {
                    // The hash is pruned together with the list so both collections keep the same
                    // members.
                    mount.AttachmentsHash.Remove(mount.AttachmentsList[i]);
                    mount.AttachmentsList.RemoveAt(i);
                }
            }
            // Called after pruning so the mount re-evaluates with the cleaned list.
            mount.CheckStatus();

            for (int i = 0; i < mount.AttachmentsList.Count; i++)
            {
                // Only the first muzzle device over all mounts is taken; the outer break stops
                // scanning further mounts once one is found.
                if (mount.AttachmentsList[i] is MuzzleDevice muzzle)
                {
                    foundMuzzleDevice = muzzle;
                    break;
                }
            }
            if (foundMuzzleDevice != null) break;
        }

        if (foundMuzzleDevice != m_activeMuzzleDevice)
        {
            if (m_activeMuzzleDevice != null)
            {
                // The previous device is removed, and its suppressor or brake slot cleared with
                // null, before the new one is stored, so the attachable never keeps two
                // registrations.
                m_attachable.DeRegisterMuzzleDevice(m_activeMuzzleDevice);
                if (m_activeMuzzleDevice is Suppressor)
                {
                    m_attachable.RegisterSuppressor(null);
                }
                if (m_activeMuzzleDevice is MuzzleBrake)
                {
                    m_attachable.RegisterMuzzleBrake(null);
                }

                if (EnableDebugLogging)
                {
                    Debug.Log($"[AttachableFirearmHelper] Deregistered muzzle device from attachable.");
                }
            }

            m_activeMuzzleDevice = foundMuzzleDevice;

            if (m_activeMuzzleDevice != null)
            {
                m_attachable.RegisterMuzzleDevice(m_activeMuzzleDevice);
                if (m_activeMuzzleDevice is Suppressor suppressor)
                {
                    m_attachable.RegisterSuppressor(suppressor);
                }
                if (m_activeMuzzleDevice is MuzzleBrake brake)
                {
                    m_attachable.RegisterMuzzleBrake(brake);
                }

                // The host may also have registered the same device; it is removed from the host's
                // list and slots so only the attachable uses it.
                if (hostFA != null)
                {
                    if (hostFA.MuzzleDevices.Contains(m_activeMuzzleDevice))
                    {
                        hostFA.DeRegisterMuzzleDevice(m_activeMuzzleDevice);
                    }
                    // The host's suppressor slot is cleared only when it holds this exact device,
                    // so a suppressor on the host's own muzzle stays registered.
                    if (m_activeMuzzleDevice is Suppressor && hostFA.CurrentSuppressor == m_activeMuzzleDevice)
                    {
                        hostFA.RegisterSuppressor(null);
                    }
                    if (m_activeMuzzleDevice is MuzzleBrake && hostFA.CurrentMuzzleBrake == m_activeMuzzleDevice)
                    {
                        hostFA.RegisterMuzzleBrake(null);
                    }
                }

                if (EnableDebugLogging)
                {
                    Debug.Log($"[AttachableFirearmHelper] Successfully registered muzzle device to attachable: {m_activeMuzzleDevice.gameObject.name}");
                }
            }
        }
    }

    private void UpdateAltGripBridge(FVRFireArm hostFA)
    {
        if (m_physicalObject != null && m_physicalObject.AltGrip != null)
        {
            // Mounted gives the host as the alt grip's primary object; unmounted gives the
            // attachment itself, so dismounting restores the grip to its own weapon.
            FVRPhysicalObject targetPrimary = hostFA != null ? (FVRPhysicalObject)hostFA : (FVRPhysicalObject)m_physicalObject;
            if (m_physicalObject.AltGrip.PrimaryObject != targetPrimary)
            {
                // Written only on change, so the log line appears once per switch rather than
                // every frame.
                m_physicalObject.AltGrip.PrimaryObject = targetPrimary;
                if (EnableDebugLogging)
                {
                    Debug.Log($"[AttachableFirearmHelper] Updated AltGrip.PrimaryObject to {targetPrimary.gameObject.name}");
                }
            }
        }
    }

    private void ProcessBoltCatchInput()
    {
        if (!FixStreamlinedBoltCatch || m_closedBoltWeapon == null || !m_closedBoltWeapon.HasBoltCatchButton) return;

        if (m_physicalObject == null || !m_physicalObject.IsHeld || m_physicalObject.m_hand == null) return;

        FVRViveHand hand = m_physicalObject.m_hand;

        // Streamlined Bolt Catch Hold (Thumbstick Up / North while racking) in Streamlined
        if (hand.IsInStreamlinedMode)
        {
            // TouchpadPressed with y above 0.4 means the upper part of the stick is held; this
            // method only sets the flag to true and never clears it.
            if (hand.Input.TouchpadPressed && hand.Input.TouchpadAxes.y > 0.4f)
            {
                m_closedBoltWeapon.IsBoltCatchButtonHeld = true;
            }
        }
    }

    private void ProcessMagReleaseInput()
    {
        // Requires a closed-bolt attachable and a hand holding the attachment itself; a hand on
        // the host alone does not trigger release.
        if (!FixMagReleaseInput || m_closedBoltWeapon == null) return;

        if (m_physicalObject == null || !m_physicalObject.IsHeld || m_physicalObject.m_hand == null) return;

        FVRViveHand hand = m_physicalObject.m_hand;

        bool isMagReleasePressed = false;

        // In Streamlined mode: Thumbstick press to center / south (Y <= 0.2)
        if (hand.IsInStreamlinedMode)
        {
            if (hand.Input.TouchpadDown && hand.Input.TouchpadAxes.y <= 0.2f)
            {
                // The y ≤ 0.2 bound accepts a centre or lower press, e.g. axes (0, 0) or (0.3,
                // -0.9), and rejects an upper press such as (0, 0.6).
                isMagReleasePressed = true;
            }
        }
        else
        {
            // Classic mode: Touchpad down with angle < 45 degrees from South
            if (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
            {
                // Angle from straight down decides the classic case: (0.5, -0.8) is about 32
                // degrees and releases, while (0.8, -0.5) is about 58 degrees and does not.
                isMagReleasePressed = true;
            }
        }

        if (isMagReleasePressed)
        {
            // Release is called only when a magazine is present.
            if (m_closedBoltWeapon.Magazine != null)
            {
                m_closedBoltWeapon.ReleaseMag();
                if (EnableDebugLogging)
                {
                    Debug.Log("[AttachableFirearmHelper] Magazine released via controller.");
                }
            }
        }
    }

    private void MonitorShotDischarge(FVRFireArm hostFA)
    {
        bool isFiredFrame = false;

        if (m_closedBoltWeapon != null)
        {
            // Rising edge on the timer: a previous value of 0.8 followed by 0.01 marks a shot,
            // while the next frame's 0.02 after 0.01 does not.
            if (m_closedBoltWeapon.m_timeSinceFiredShot < 0.05f && m_lastTimeSinceFired >= 0.05f)
            {
                isFiredFrame = true;
            }
            // Stored after the comparison so the next frame compares against this frame's value.
            m_lastTimeSinceFired = m_closedBoltWeapon.m_timeSinceFiredShot;
        }

        if (isFiredFrame && !m_hasFiredThisCycle)
        {
            m_hasFiredThisCycle = true;
            OnShotDischarged(hostFA);
        }
        else if (!isFiredFrame)
        {
            m_hasFiredThisCycle = false;
        }
    }

    private void OnShotDischarged(FVRFireArm hostFA)
    {
        if (FixHaptics)
        {
            TriggerHaptics(hostFA);
        }

        if (FixOffHandRecoil && hostFA != null)
        {
            if (m_physicalObject != null && m_physicalObject.IsHeld)
            {
                // Fires only when the attachment itself is held; the host's current stabilization
                // states are combined with the attachable's recoil profile at full strength.
                hostFA.Recoil(hostFA.IsTwoHandStabilized(), hostFA.IsForegripStabilized(), hostFA.IsShoulderStabilized(), m_attachable.GetRecoilProfile(), 1.0f);
                if (EnableDebugLogging)
                {
                    Debug.Log("[AttachableFirearmHelper] Injected recoil to host firearm from direct grip.");
                }
            }
        }
        else if (hostFA == null && FixStandaloneDownwardRecoil && m_attachable != null)
        {
            // Reached only when unmounted; a mounted attachable with host recoil turned off takes
            // neither branch.
            FVRFireArmRecoilProfile profile = m_attachable.GetRecoilProfile();
            if (profile != null)
            {
                // Inject vertical upward angular recoil (rotation around local X axis)
                float recoilVertical = profile.VerticalRotPerShot * UnityEngine.Random.Range(0.9f, 1f) * StandaloneRecoilDirection;
                // Accumulates and clamps to plus or minus MaxVerticalRot: with m_recoilX 3, a
                // per-shot value near 1.9 and a maximum of 4, the result is 4.
                m_attachable.m_recoilX = Mathf.Clamp(m_attachable.m_recoilX + recoilVertical, -profile.MaxVerticalRot, profile.MaxVerticalRot);

                // Inject horizontal random angular recoil (rotation around local Y axis)
                float recoilHorizontal = UnityEngine.Random.Range(-profile.HorizontalRotPerShot, profile.HorizontalRotPerShot);
                // Horizontal kick is symmetric random, so it can push either way each shot.
                m_attachable.m_recoilY = Mathf.Clamp(m_attachable.m_recoilY + recoilHorizontal, -profile.MaxHorizontalRot, profile.MaxHorizontalRot);

                // Inject linear Z-axis recoil
                float recoilZ = profile.ZLinearPerShot * UnityEngine.Random.Range(0.9f, 1f);
                // Linear push is kept between the rest Z and the rest Z plus ZLinearMax.
                m_attachable.m_recoilLinearZ = Mathf.Clamp(m_attachable.m_recoilLinearZ + recoilZ, m_attachable.m_recoilPoseHolderLocalPosStart.z, m_attachable.m_recoilPoseHolderLocalPosStart.z + profile.ZLinearMax);
            }
        }

        // AI perceiver event
        if (FixAIPerception && hostFA != null)
        {
            // Notify the scene settings so AI listeners perceive the shot from the host firearm
            FistVR.GM.CurrentSceneSettings.OnShotFired(hostFA);
            if (EnableDebugLogging)
            {
                Debug.Log("[AttachableFirearmHelper] Dispatched OnShotFired to AI scene settings.");
            }
        }
    }

    private void TriggerHaptics(FVRFireArm hostFA)
    {
        // Vibrate holding hand
        if (m_physicalObject != null)
        {
            if (m_physicalObject.m_hand != null)
            {
                // Buzzes the hand holding the attachment directly.
                m_physicalObject.m_hand.Buzz(m_physicalObject.m_hand.Buzzer.Buzz_GunShot);
            }

            if (m_physicalObject.AltGrip != null && m_physicalObject.AltGrip.m_hand != null)
            {
                m_physicalObject.AltGrip.m_hand.Buzz(m_physicalObject.AltGrip.m_hand.Buzzer.Buzz_GunShot);
            }
        }

        // Vibrate hosting hand (if held rifle)
        if (hostFA != null)
        {
            if (hostFA.m_hand != null)
            {
                // Host hands are buzzed as well, so a hand on the host feels a shot fired from the
                // underbarrel.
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
        // Unmounted or missing attachment means no host, which switches the shot handling to the
        // standalone path.
        if (m_physicalObject == null || m_physicalObject.curMount == null)
        {
            return null;
        }

        // Walks to the root mount so an attachable on an intermediate adapter still resolves to
        // the top object; a root object that is not a firearm gives null.
        FVRFireArmAttachmentMount rootMount = m_physicalObject.curMount.GetRootMount();
        if (rootMount != null && rootMount.MyObject != null)
        {
            return rootMount.MyObject as FVRFireArm;
        }

        return null;
    }
}
