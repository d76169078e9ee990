/*
 * Mounted on a firearm as an attachment, a toggle switch changes the weapon's bolt or slide speeds
 * and spring stiffness, plus the speed and stiffness of any charging handles. It switches between
 * the values read at attach time and the values configured on this component. FVRFixedUpdate polls
 * the mount each physics step to notice attach, detach or a move to another weapon. OnAttach
 * caches the weapon's current values through CacheDefaultSettings and then applies a starting
 * mode, and OnDetach writes the cached values back and clears every cache. SimpleInteraction and
 * the public Set methods flip m_isModifiedApplied and m_tarRot, and the switch geometry then
 * animates toward m_tarRot in FVRFixedUpdate. GetWepRefs sorts the weapon into one of three kinds,
 * and both caching and applying branch on that number.
 */
using FistVR;
using UnityEngine;

public class BoltSpeedSwitch : FVRInteractiveObject
{
    /// <summary>
    /// SetTo replaces each cached default with the configured value, and AddTo offsets the default
    /// by it. With a default forward speed of 5 and BoltSpeedForward of -1, SetTo gives -1 and
    /// AddTo gives 4, so configured values are absolute for SetTo and relative for AddTo.
    /// </summary>
    public enum CapType
    {
        AddTo,
        SetTo
    }

    [Header("Debugging")]
    public bool DebugLogging = false;
    public Transform SwitchGeo;

    [Tooltip("Position of the SwitchGeo when the switch is in Default Mode.")]
    public Transform SwitchPoint_Off;

    [Tooltip("Position of the SwitchGeo when the switch is in Modified Mode.")]
    public Transform SwitchPoint_On;
    
    [Header("Latch Settings")]
    [Tooltip("If checked, custom speeds are applied immediately on attach. If false, it starts in default mode.")]
    public bool ApplyModifiedOnAttach = false; 
    /// <summary>
    /// Switch angles in degrees, added to the geometry's starting Euler angle on
    /// SwitchRotationAxis. RotSpeed is the animation rate in degrees per second.
    /// </summary>
    public float OffRot = 0f;
    public float OnRot = 90;
    public float RotSpeed = 800;
    
    [Header("Switch Visuals (Rotation)")]
    public bool SwitchUsesRotation = true;
    public FVRPhysicalObject.Axis SwitchRotationAxis = FVRPhysicalObject.Axis.Z;

    [Header("Switch Visuals (Translation)")]
    public bool SwitchUsesTranslation = false;
    
    public CapType BoltSpeedModifierType = CapType.SetTo;
    [Header("Custom Bolt Speed Settings")]
    public bool ChangesBoltSpeedForward;
    public bool ChangesBoltSpeedRearward;
    public bool ChangesBoltSpeedStiffness;
    /// <summary>
    /// ApplyBoltSpeed computes all three values but writes only those whose Changes flag is set.
    /// </summary>
    public float BoltSpeedForward;
    public float BoltSpeedBackwards;
    public float BoltSpringStiffness;

    [Header("Custom Handle Speed Settings")]
    [Tooltip("Should we adjust the charging handle forward speeds to prevent physical de-syncs?")]
    public bool ChangesHandleSpeed;

    [Tooltip("Should we adjust the closed bolt charging handle spring stiffness?")]
    public bool ChangesHandleStiffness;
    /// <summary>
    /// HandleSpeedForward applies to both closed bolt and open bolt charging handles;
    /// HandleSpringStiffness applies only to closed bolt handles.
    /// </summary>
    public float HandleSpeedForward;
    public float HandleSpringStiffness;

    
    [Header("Audio")]
    public AudioEvent AudEvent_SwitchOn;
    public AudioEvent AudEvent_SwitchOff;

    private FVRFireArmAttachment m_attachment;
    private FVRFireArm m_weapon;
    /// <summary>
    /// Animated switch angle and the angle it moves toward. m_curRot drives both the rotation and
    /// the translation blend.
    /// </summary>
    private float m_curRot;
    private float m_tarRot;

    /// <summary>
    /// m_hasStoredDefaults is set by CacheDefaultSettings only when a bolt or slide was read, and
    /// it gates every write in ApplyBoltSpeed.
    /// </summary>
    private bool m_isModifiedApplied = false; 
    private bool m_hasStoredDefaults = false;

    // Internal Default Caches
    private float prevBoltSpeedForward;
    /// <summary>
    /// Together with prevBoltSpeedForward, these hold the bolt or slide values read at attach,
    /// which are restored on switching to default mode or detaching.
    /// </summary>
    private float prevBoltSpeedBackwards;
    private float prevBoltSpringStiffness;
    /// <summary>
    /// Geometry Euler angles at Awake, the base onto which m_curRot is added.
    /// </summary>
    private Vector3 m_baseLocalRotation;

    // Handle Caches
    private ClosedBoltHandle[] m_cbHandles;
    private OpenBoltChargingHandle[] m_obHandles;
    /// <summary>
    /// These caches are parallel to the handle arrays: index i of each cache belongs to handle i.
    /// </summary>
    private float[] m_prevHandleSpeedsCB;
    private float[] m_prevHandleStiffnessCB;
    private float[] m_prevHandleSpeedsOB;

    // =========================================================================
    // --- DEBUG LOGGING HELPER ---
    // =========================================================================
    private void LogDebug(string message)
    {
        if (DebugLogging)
        {
            Debug.Log($"BoltSpeedSwitch: {message}");
        }
    }

    // =========================================================================
    // --- CORE INTERACTIVE OBJECT METHODS ---
    // =========================================================================

    public override void Awake()
    {
        base.Awake();
        // Searches this object and its ancestors, so the switch can sit on a child of the
        // attachment.
        m_attachment = GetComponentInParent<FVRFireArmAttachment>();
        m_curRot = OffRot;
        m_tarRot = OffRot;
        m_isModifiedApplied = false; // Normal mode by default
        
        if (SwitchGeo != null)
        {
            m_baseLocalRotation = SwitchGeo.localEulerAngles;
        }

        // Poses the geometry at OffRot before any weapon is known.
        UpdateSwitchVisuals();
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        
        // Does nothing unless OnAttach accepted a weapon.
        if (m_weapon == null) return;

        ToggleSwitchState(hand);
    }

    private void ToggleSwitchState(FVRViveHand hand)
    {
        if (m_isModifiedApplied)
        {
            SetDefaultMode(hand);
        }
        else
        {
            SetModifiedMode(hand);
        }
    }

    public override void FVRFixedUpdate()
    {
        base.FVRFixedUpdate();

        if (m_attachment != null)
        {
            if (m_attachment.curMount != null)
            {
                // The root mount's Parent is checked so that a switch on a stacked attachment
                // finds the object at the bottom of the chain; without a root mount, the direct
                // mount's parent is used.
                FVRFireArmAttachmentMount rootMount = m_attachment.curMount.GetRootMount();
                FVRPhysicalObject parent = null;

                if (rootMount != null)
                {
                    parent = rootMount.Parent;
                }
                else
                {
                    parent = m_attachment.curMount.Parent;
                }

                // A parent that is not a firearm yields null. Any change of weapon first restores
                // and clears the old one, then caches and applies on the new one, so values are
                // not carried across weapons.
                FVRFireArm newWeapon = parent as FVRFireArm;
                if (newWeapon != m_weapon)
                {
                    if (m_weapon != null) OnDetach();
                    if (newWeapon != null) OnAttach(newWeapon);
                }
            }
            else
            {
                // Unmounting restores the defaults on the weapon it left.
                if (m_weapon != null) OnDetach();
            }
        }

        // In the fixed step, Time.deltaTime is the fixed timestep. At 800 degrees per second and a
        // 0.02 s step that is 16 degrees per step, so going from 0 to 90 takes six steps.
        if (Mathf.Abs(m_tarRot - m_curRot) > 0.01f)
        {
            m_curRot = Mathf.MoveTowards(m_curRot, m_tarRot, Time.deltaTime * RotSpeed);
            UpdateSwitchVisuals();
        }
    }

    private void UpdateSwitchVisuals()
    {
        if (SwitchGeo == null) return;

        // InverseLerp clamps to 0..1, so the translation stays between the two points. If OffRot
        // equals OnRot it gives 0, and the geometry sits at SwitchPoint_Off.
        float t = Mathf.InverseLerp(OffRot, OnRot, m_curRot);

        // 1. Visual Rotation Handling
        if (SwitchUsesRotation)
        {
            // Starts from the Awake angles each time and replaces only the chosen axis, so the
            // angle is absolute rather than accumulated across calls.
            Vector3 currentRot = m_baseLocalRotation;
            if (SwitchRotationAxis == FVRPhysicalObject.Axis.X) currentRot.x = m_baseLocalRotation.x + m_curRot;
            else if (SwitchRotationAxis == FVRPhysicalObject.Axis.Y) currentRot.y = m_baseLocalRotation.y + m_curRot;
            else if (SwitchRotationAxis == FVRPhysicalObject.Axis.Z) currentRot.z = m_baseLocalRotation.z + m_curRot;
            
            SwitchGeo.localEulerAngles = currentRot;
        }

        // 2. Visual Translation Handling
        if (SwitchUsesTranslation && SwitchPoint_Off != null && SwitchPoint_On != null)
        {
            SwitchGeo.localPosition = Vector3.Lerp(SwitchPoint_Off.localPosition, SwitchPoint_On.localPosition, t);
        }
    }

    private void OnAttach(FVRFireArm targetWeapon)
    {
        m_weapon = targetWeapon;
        LogDebug("Attached to firearm: " + m_weapon.name);
        
        // Defaults must be read before any write, because ApplyBoltSpeed derives both modes from
        // them.
        CacheDefaultSettings();
        if (!m_hasStoredDefaults)
        {
            LogDebug("Failed to find valid physical bolt structures. Refusing initialization.");
            // An unsupported weapon, or one without a bolt or slide, is treated as no weapon.
            // Because m_weapon stays null, the next fixed step sees the same parent as new and
            // runs OnAttach again.
            m_weapon = null;
            return;
        }
        
        // State initialization based on configuration
        if (ApplyModifiedOnAttach)
        {
            m_isModifiedApplied = true;
            m_tarRot = OnRot;
            // Setting m_curRot as well as m_tarRot snaps the switch into place on attach instead
            // of animating it.
            m_curRot = OnRot;
            ApplyBoltSpeed(true);
        }
        else
        {
            m_isModifiedApplied = false;
            m_tarRot = OffRot;
            m_curRot = OffRot;
            // ApplyBoltSpeed(false) writes back the values just cached, which leaves the weapon as
            // it was.
            ApplyBoltSpeed(false);
        }
        
        UpdateSwitchVisuals();
    }

    private void OnDetach()
    {
        LogDebug("Detaching from firearm.");
        // Must run before m_weapon and m_hasStoredDefaults are cleared, because ApplyBoltSpeed
        // returns early without them.
        ApplyBoltSpeed(false);
        m_weapon = null;
        // Clearing the flag and the handle caches forces the next attach to read fresh values from
        // whatever weapon comes next.
        m_hasStoredDefaults = false;
        m_cbHandles = null;
        m_obHandles = null;
        m_prevHandleSpeedsCB = null;
        m_prevHandleStiffnessCB = null;
        m_prevHandleSpeedsOB = null;
    }

    // =========================================================================
    // --- PUBLIC METHODS ---
    // =========================================================================

    public void SetModifiedMode(FVRViveHand hand = null)
    {
        if (m_weapon == null) return;
        
        LogDebug("Switching to MODIFIED parameters.");
        m_isModifiedApplied = true;
        // Only the target angle changes here, and FVRFixedUpdate animates the geometry toward it;
        // the bolt values change at once.
        m_tarRot = OnRot;
        ApplyBoltSpeed(true);

        if (hand != null)
        {
            // Buzzes only when a hand triggered the change; calls from code pass null.
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }
        
        if (AudEvent_SwitchOn != null)
        {
            m_weapon.PlayAudioAsHandling(AudEvent_SwitchOn, transform.position);
        }
    }

    public void SetDefaultMode(FVRViveHand hand = null)
    {
        if (m_weapon == null) return;
        
        LogDebug("Restoring DEFAULT parameters.");
        m_isModifiedApplied = false;
        m_tarRot = OffRot;
        // Writes the cached values to every flagged field, even if modified mode was never
        // applied.
        ApplyBoltSpeed(false);

        if (hand != null)
        {
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }
        
        if (AudEvent_SwitchOff != null)
        {
            m_weapon.PlayAudioAsHandling(AudEvent_SwitchOff, transform.position);
        }
    }

    private void CacheDefaultSettings()
    {
        // Case numbers follow GetWepRefs: 1 is open bolt, 2 is closed bolt and 3 is handgun. Type
        // 0 matches no case, and since the flag is false on entry from every attach, the attach is
        // then refused.
        GetWepRefs(out int wepType, out OpenBoltReceiver ob, out ClosedBoltWeapon cb, out Handgun h);
        
        switch (wepType)
        {
            case 1: // OpenBoltReceiver
                if (ob.Bolt != null)
                {
                    prevBoltSpeedBackwards = ob.Bolt.BoltSpeed_Rearward;
                    prevBoltSpeedForward = ob.Bolt.BoltSpeed_Forward;
                    prevBoltSpringStiffness = ob.Bolt.BoltSpringStiffness;
                    m_hasStoredDefaults = true;
                    LogDebug($"Cached OpenBoltReceiver. Forward: {prevBoltSpeedForward}, Rearward: {prevBoltSpeedBackwards}");
                }
                break;
            case 2: // ClosedBoltWeapon
                if (cb.Bolt != null)
                {
                    prevBoltSpeedBackwards = cb.Bolt.Speed_Rearward;
                    prevBoltSpeedForward = cb.Bolt.Speed_Forward;
                    prevBoltSpringStiffness = cb.Bolt.SpringStiffness;
                    m_hasStoredDefaults = true;
                    LogDebug($"Cached ClosedBoltWeapon. Forward: {prevBoltSpeedForward}, Rearward: {prevBoltSpeedBackwards}");
                }
                break;
            case 3: // Handgun
                if (h.Slide != null)
                {
                    prevBoltSpeedBackwards = h.Slide.Speed_Rearward;
                    prevBoltSpeedForward = h.Slide.Speed_Forward;
                    prevBoltSpringStiffness = h.Slide.SpringStiffness;
                    m_hasStoredDefaults = true;
                    LogDebug($"Cached Handgun Slide. Forward: {prevBoltSpeedForward}, Rearward: {prevBoltSpeedBackwards}");
                }
                break;
        }
        
        // Handles are looked up only once a bolt or slide was found. The true argument includes
        // inactive children.
        if (m_hasStoredDefaults && m_weapon != null)
        {
            m_cbHandles = m_weapon.GetComponentsInChildren<ClosedBoltHandle>(true);
            m_obHandles = m_weapon.GetComponentsInChildren<OpenBoltChargingHandle>(true);
            
            LogDebug($"Handles Found - ClosedBoltHandles: {(m_cbHandles != null ? m_cbHandles.Length : 0)}, OpenBoltChargingHandles: {(m_obHandles != null ? m_obHandles.Length : 0)}");

            if (m_cbHandles != null && m_cbHandles.Length > 0)
            {
                // A null handle leaves its cache slot at 0, but ApplyBoltSpeed skips null handles,
                // so that zero is not written.
                m_prevHandleSpeedsCB = new float[m_cbHandles.Length];
                m_prevHandleStiffnessCB = new float[m_cbHandles.Length];
                for (int i = 0; i < m_cbHandles.Length; i++)
                {
                    if (m_cbHandles[i] != null)
                    {
                        m_prevHandleSpeedsCB[i] = m_cbHandles[i].Speed_Forward;
                        m_prevHandleStiffnessCB[i] = m_cbHandles[i].SpringStiffness;
                        LogDebug($"Cached ClosedBoltHandle [{i}] - Speed: {m_prevHandleSpeedsCB[i]}, Stiffness: {m_prevHandleStiffnessCB[i]}");
                    }
                }
            }
            
            if (m_obHandles != null && m_obHandles.Length > 0)
            {
                m_prevHandleSpeedsOB = new float[m_obHandles.Length];
                for (int i = 0; i < m_obHandles.Length; i++)
                {
                    if (m_obHandles[i] != null)
                    {
                        m_prevHandleSpeedsOB[i] = m_obHandles[i].ForwardSpeed;
                        LogDebug($"Cached OpenBoltChargingHandle [{i}] - ForwardSpeed: {m_prevHandleSpeedsOB[i]}");
                    }
                }
            }
        }
    }

    private void ApplyBoltSpeed(bool useModified)
    {
        if (m_weapon == null || !m_hasStoredDefaults) return;

        GetWepRefs(out int wepType, out OpenBoltReceiver ob, out ClosedBoltWeapon cb, out Handgun h);

        // Starting from the cached defaults means default mode restores them exactly.
        float finalRearward = prevBoltSpeedBackwards;
        float finalForward = prevBoltSpeedForward;
        float finalStiffness = prevBoltSpringStiffness;

        if (useModified)
        {
            if (BoltSpeedModifierType == CapType.SetTo)
            {
                finalRearward = BoltSpeedBackwards;
                finalForward = BoltSpeedForward;
                finalStiffness = BoltSpringStiffness;
            }
            else if (BoltSpeedModifierType == CapType.AddTo)
            {
                // For example, a default stiffness of 100 plus a BoltSpringStiffness of 50 gives
                // 150.
                finalRearward = prevBoltSpeedBackwards + BoltSpeedBackwards;
                finalForward = prevBoltSpeedForward + BoltSpeedForward;
                finalStiffness = prevBoltSpringStiffness + BoltSpringStiffness;
            }
        }
        
        LogDebug($"Applying Bolt Values - Forward: {finalForward}, Rear: {finalRearward}, Stiffness: {finalStiffness}");

        // Apply directly to reference classes properties
        if (ChangesBoltSpeedRearward)
        {
            // The wepType from GetWepRefs picks which component and property to write, because
            // each weapon kind names its speeds differently.
            switch (wepType)
            {
                case 1: if (ob.Bolt != null) ob.Bolt.BoltSpeed_Rearward = finalRearward; break;
                case 2: if (cb.Bolt != null) cb.Bolt.Speed_Rearward = finalRearward; break;
                case 3: if (h.Slide != null) h.Slide.Speed_Rearward = finalRearward; break;
            }
        }

        if (ChangesBoltSpeedForward)
        {
            switch (wepType)
            {
                case 1: if (ob.Bolt != null) ob.Bolt.BoltSpeed_Forward = finalForward; break;
                case 2: if (cb.Bolt != null) cb.Bolt.Speed_Forward = finalForward; break;
                case 3: if (h.Slide != null) h.Slide.Speed_Forward = finalForward; break;
            }
        }

        if (ChangesBoltSpeedStiffness)
        {
            switch (wepType)
            {
                case 1: if (ob.Bolt != null) ob.Bolt.BoltSpringStiffness = finalStiffness; break;
                case 2: if (cb.Bolt != null) cb.Bolt.SpringStiffness = finalStiffness; break;
                case 3: if (h.Slide != null) h.Slide.SpringStiffness = finalStiffness; break;
            }
        }

        // --- Apply Charging Handle Constraints ---
        if (m_cbHandles != null && m_cbHandles.Length > 0)
        {
            for (int i = 0; i < m_cbHandles.Length; i++)
            {
                // Skipped handles keep whatever value they already have.
                if (m_cbHandles[i] == null)
                {
                    continue;
                }

                if (ChangesHandleSpeed)
                {
                    // Each handle is restored to, or offset from, its own cached value, so handles
                    // with different defaults stay distinct under AddTo.
                    float finalHandleSpeed = m_prevHandleSpeedsCB[i];
                    if (useModified)
                    {
                        if (BoltSpeedModifierType == CapType.SetTo)
                            finalHandleSpeed = HandleSpeedForward;
                        else if (BoltSpeedModifierType == CapType.AddTo)
                            finalHandleSpeed = m_prevHandleSpeedsCB[i] + HandleSpeedForward;
                    }
                    m_cbHandles[i].Speed_Forward = finalHandleSpeed;
                    LogDebug($"ClosedBoltHandle [{i}] speed adjusted to: {finalHandleSpeed}");
                }

                if (ChangesHandleStiffness)
                {
                    float finalHandleStiffness = m_prevHandleStiffnessCB[i];
                    if (useModified)
                    {
                        if (BoltSpeedModifierType == CapType.SetTo)
                            finalHandleStiffness = HandleSpringStiffness;
                        else if (BoltSpeedModifierType == CapType.AddTo)
                            finalHandleStiffness = m_prevHandleStiffnessCB[i] + HandleSpringStiffness;
                    }
                    m_cbHandles[i].SpringStiffness = finalHandleStiffness;
                    LogDebug($"ClosedBoltHandle [{i}] stiffness adjusted to: {finalHandleStiffness}");
                }
            }
        }

        if (m_obHandles != null && m_obHandles.Length > 0)
        {
            for (int i = 0; i < m_obHandles.Length; i++)
            {
                if (m_obHandles[i] == null)
                {
                    continue;
                }

                // Open bolt handles get only speed changes; ChangesHandleStiffness does not affect
                // them.
                if (ChangesHandleSpeed)
                {
                    float finalHandleSpeed = m_prevHandleSpeedsOB[i];
                    if (useModified)
                    {
                        if (BoltSpeedModifierType == CapType.SetTo)
                            finalHandleSpeed = HandleSpeedForward;
                        else if (BoltSpeedModifierType == CapType.AddTo)
                            finalHandleSpeed = m_prevHandleSpeedsOB[i] + HandleSpeedForward;
                    }
                    m_obHandles[i].ForwardSpeed = finalHandleSpeed;
                    LogDebug($"OpenBoltChargingHandle [{i}] forward speed adjusted to: {finalHandleSpeed}");
                }
            }
        }
    }

    private void GetWepRefs(out int wepType, out OpenBoltReceiver ob, out ClosedBoltWeapon cb, out Handgun h)
    {
        wepType = 0;
        ob = null;
        cb = null;
        h = null;

        // The checks run in this order and the first match wins. A firearm of none of these kinds
        // gives type 0 with every out reference null.
        if (m_weapon is OpenBoltReceiver)
        {
            ob = m_weapon as OpenBoltReceiver;
            wepType = 1;
        }
        else if (m_weapon is ClosedBoltWeapon)
        {
            cb = m_weapon as ClosedBoltWeapon;
            wepType = 2;
        }
        else if (m_weapon is Handgun)
        {
            h = m_weapon as Handgun;
            wepType = 3;
        }
    }
}
