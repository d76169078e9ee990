/*
 * Models a single-action revolver with a removable cylinder on top of RevolvingShotgun, firing
 * through its own hammer states: at rest, half-cock, cocking, cocked and easing down.
 * UpdateInteraction reads the holding hand's inputs and then drives UpdateSAHammerAndTrigger and
 * UpdateCylinderVisuals, while FVRFixedUpdate runs the trigger-guard spin physics. Each frame,
 * FVRUpdate enforces the latch and ejector-rod interlock by toggling grab colliders and the load
 * and eject triggers. Firing needs the rod rearward and the latch closed; reloading needs the rod
 * forward, the latch open and, by default, half-cock. A per-chamber fired array outlives the
 * emptied chambers, so an ejected cylinder's speedloader can still show spent caps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;
using OpenScripts2;

public class SARevolverWithCylinderChange : RevolvingShotgun
{
    [Header("Debug Settings")]
    [Tooltip("Enables diagnostic telemetry logging in the Unity console.")]
    public bool EnableDebugLogging = false;

    [Header("Physical Transforms")]
    [Tooltip("The loading lever or cylinder pin transform that slides forward and rearward.")]
    public Transform EjectorRod;
    [Tooltip("The grab collider on the ejector rod. If unassigned, will be searched automatically.")]
    public Collider EjectorRodCollider;
    [Tooltip("The locking latch transform that rotates open and closed.")]
    public Transform CylinderLatch;
    [Tooltip("The grab collider on the cylinder latch. If unassigned, will be searched automatically.")]
    public Collider CylinderLatchCollider;
    [Tooltip("The GameObject or RevolvingShotgunTrigger collider that the player grabs to eject the cylinder.")]
    public GameObject CylinderEjectTrigger;
    [Tooltip("Optional explicit reload well trigger GameObject tagged FVRFireArmReloadTriggerWell.")]
    public GameObject CylinderLoadTrigger;

    [Header("Single Action Configuration")]
    [Tooltip("Transform representing the hammer component.")]
    public Transform Hammer;
    [Tooltip("Allows the weapon to be spun around the trigger finger.")]
    public bool CanSpin = true;
    [Tooltip("Transform used for offhand palm fanning detection. Palm must move across this forward vector.")]
    public Transform HammerFanDir;
    [Tooltip("Pivot transform used when spinning the revolver around the trigger guard.")]
    public Transform PoseSpinHolder;
    /// <summary>
    /// The trigger must stay above half travel for this long, and the time is counted only while
    /// the hammer is fully down and not easing down.
    /// </summary>
    [Tooltip("Time in seconds the trigger must be held while uncocked to initiate a gun spin.")]
    public float TriggerSpinHoldTime = 0.5f;

    [Header("Spinning Audio Configuration")]
    [Tooltip("Custom audio clip played once per full revolution while spinning (whoosh sound).")]
    public AudioClip SpinAudioClip;
    [Tooltip("Volume multiplier for the spinning whoosh sound.")]
    public float SpinAudioMaxVolume = 0.8f;

    [Header("Percussion Cap Sparks")]
    [Tooltip("Particle system emitted at the hammer/nipple recess when the hammer strikes.")]
    public ParticleSystem PSystem_CapSparks;
    [Tooltip("Number of spark particles emitted per cap strike.")]
    public int CapSparksEmitCount = 15;

    /// <summary>
    /// Hammer angles are local X Euler degrees written straight to Hammer. The rod and latch values
    /// are used only when no MovableObjectPart or FVRFoldingStockXAxis is found near those
    /// transforms.
    /// </summary>
    [Header("Fallback Thresholds")]
    [Tooltip("Rotation angle of the hammer when fully uncocked and resting on a chamber.")]
    public float Hammer_Rot_Uncocked = 0f;
    [Tooltip("Rotation angle of the hammer when held at half-cock for safety and loading.")]
    public float Hammer_Rot_Halfcocked = -35f;
    [Tooltip("Rotation angle of the hammer when fully cocked and ready to fire.")]
    public float Hammer_Rot_Cocked = -75f;
    [Tooltip("Trigger pull threshold required to drop the hammer.")]
    public float TriggerThreshold = 0.9f;
    /// <summary>
    /// When false, half-cock drops out of CheckReloadConditions, so a forward rod and an open latch
    /// are enough to reload.
    /// </summary>
    [Tooltip("If true, the hammer must be strictly at half-cock to eject or insert a cylinder.")]
    public bool RequireHalfCockToReload = true;
    /// <summary>
    /// Read only by OnCollisionEnter; when false, a hard impact can fire the live chamber under a
    /// resting hammer.
    /// </summary>
    [Tooltip("If true, the revolver cannot discharge from being dropped on an uncocked hammer.")]
    public bool HasTransferBarSafety = false;
    [Tooltip("Fallback local position of the ejector rod when forward.")]
    public Vector3 EjectorRod_Pos_Forward;
    [Tooltip("Fallback local position of the ejector rod when rearward.")]
    public Vector3 EjectorRod_Pos_Rearward;
    [Tooltip("Allowed distance tolerance in meters for fallback rod position checks.")]
    public float RodDistanceTolerance = 0.02f;
    [Tooltip("Fallback local X Euler angle of the latch when locked shut.")]
    public float Latch_Rot_Closed = 0f;
    [Tooltip("Fallback local X Euler angle of the latch when rotated open.")]
    public float Latch_Rot_Open = 75f;
    [Tooltip("Allowed angle tolerance in degrees for fallback latch angle checks.")]
    public float LatchAngleTolerance = 10f;
    /// <summary>
    /// Compared against the magnitude of the holding hand's local angular velocity, and only while
    /// the cylinder is loaded and reload conditions hold.
    /// </summary>
    [Tooltip("Angular velocity required on controller flick to pop the cylinder out when unlatched.")]
    public float FlickEjectThreshold = 12f;

    [Header("Decocking Settings")]
    [Tooltip("Time in seconds the decock input must be held to ease the hammer down to uncocked.")]
    public float DecockHoldTime = 0.4f;
    [Tooltip("Speed in degrees per second at which the hammer visually lowers when eased down.")]
    public float DecockEaseSpeed = 120f;

    // State variables
    private Quaternion m_storedSpinHolderRot;
    /// <summary>
    /// Set each frame by UpdateInteraction from the spin inputs and read by UpdateSpinning in the
    /// fixed step; cleared whenever the gun is not held.
    /// </summary>
    private bool m_isSpinning;
    /// <summary>
    /// These four hammer flags are kept mutually exclusive by CockHammer, EngageHalfCock,
    /// InitiateEaseDown and DropHammer; all four false means the hammer rests down.
    /// </summary>
    private bool m_isHammerCocking;
    private bool m_isHammerCocked;
    private bool m_isHalfCocked;
    private bool m_isEasingDown;
    /// <summary>
    /// Last angle written to the hammer. Ease-down starts from it, so easing from half-cock begins
    /// at -35 by default and easing from full cock at -75.
    /// </summary>
    private float m_hammerCurrentAngle;
    /// <summary>
    /// Cocking progress from 0 to 1; it sets the hammer angle and how far the proxy cylinder has
    /// turned toward the next chamber.
    /// </summary>
    private float m_hammerCockLerp;
    /// <summary>
    /// Progress per second: a speed of 5 completes cocking in 0.2 s, and the palm-fan speed of 12
    /// in about 0.083 s.
    /// </summary>
    private float m_hammerCockSpeed = 10f;
    private float m_decockHoldTimer;
    private float m_triggerFloat;
    /// <summary>
    /// Seconds since the last impact discharge. It starts at 3 so the first drop can fire, and it
    /// stops counting once it reaches 3.
    /// </summary>
    private float m_timeSinceColFire = 3f;
    private bool m_isTriggerSpinning;
    private float m_triggerSpinHoldTimer;
    /// <summary>
    /// Spin angle in degrees applied to PoseSpinHolder; each unit of m_xSpinVel turns it 5 degrees
    /// per second.
    /// </summary>
    private float m_xSpinRot;
    private float m_xSpinVel;
    private float m_debugLogTimer;
    /// <summary>
    /// Set once the whoosh plays in the current revolution and cleared when the angle leaves the
    /// window, giving at most one play per pass.
    /// </summary>
    private bool m_spinAudioTriggeredThisRev;
    /// <summary>
    /// Previous frame's CylinderLoaded, used by FVRUpdate to detect a cylinder being removed or
    /// inserted.
    /// </summary>
    private bool m_wasCylinderLoaded;
    /// <summary>
    /// Marks chamber positions fired since the last cylinder insert. DropHammer empties fired
    /// chambers, so this array is the only record used to show spent caps on an ejected
    /// speedloader.
    /// </summary>
    private bool[] m_firedChambers;

    // Caches
    private FVRFoldingStockXAxis m_latchStockScript;
    private MovableObjectPart m_rodMovablePart;
    private AudioSource m_spinAudioSource;
    /// <summary>
    /// Every child collider tagged as a reload well, including ones on objects inactive at Awake;
    /// they are enabled only while reloading is allowed.
    /// </summary>
    private List<Collider> m_cachedReloadWellColliders = new List<Collider>();

    // Status indicators
    [Header("Real-Time Status Indicators")]
    [Tooltip("Displays whether the script detects the latch as open.")]
    public bool Status_IsLatchOpen;
    [Tooltip("Displays whether the script detects the latch as closed.")]
    public bool Status_IsLatchClosed;
    [Tooltip("Displays whether the script detects the rod as forward.")]
    public bool Status_IsRodForward;
    [Tooltip("Displays whether the script permits reloading and ejecting.")]
    public bool Status_CanReload;

    public override void Awake()
    {
        base.Awake();

        // Cylinder indexing and recocking are handled by this class's hammer logic, so the base
        // class's automatic rotation, hammer lock and recock are switched off.
        DoesCylinderRotate = false;
        m_isHammerLocked = false;
        m_shouldRecock = false;
        DoesFiringRecock = false;

        // Falls back to six slots when NumChambers is zero or negative, so the array is never
        // empty.
        int chamberCount = (NumChambers <= 0) ? 6 : NumChambers;
        m_firedChambers = new bool[chamberCount];

        // Leaves a single Safe mode at index 0; shots in this class come from DropHammer calling
        // Fire directly.
        FireSelector_Modes = new FireSelectorMode[]
        {
            new FireSelectorMode 
            { 
                ModeType = FireSelectorModeType.Safe, 
                SelectorPosition = 0f 
            }
        };
        m_fireSelectorMode = 0;

        // Looks for the folding-stock script on the latch itself, then its parents, then its
        // children, and keeps the first one found.
        if (CylinderLatch != null)
        {
            m_latchStockScript = CylinderLatch.GetComponent<FVRFoldingStockXAxis>();
            if (m_latchStockScript == null)
                m_latchStockScript = CylinderLatch.GetComponentInParent<FVRFoldingStockXAxis>();
            if (m_latchStockScript == null)
                m_latchStockScript = CylinderLatch.GetComponentInChildren<FVRFoldingStockXAxis>();

            // Fills the collider only when the inspector left it empty: the latch's own collider
            // first, then any child's.
            if (CylinderLatchCollider == null)
            {
                CylinderLatchCollider = CylinderLatch.GetComponent<Collider>();
                if (CylinderLatchCollider == null)
                    CylinderLatchCollider = CylinderLatch.GetComponentInChildren<Collider>();
            }
        }

        if (EjectorRod != null)
        {
            m_rodMovablePart = EjectorRod.GetComponent<MovableObjectPart>();
            if (m_rodMovablePart == null)
                m_rodMovablePart = EjectorRod.GetComponentInParent<MovableObjectPart>();
            if (m_rodMovablePart == null)
                m_rodMovablePart = EjectorRod.GetComponentInChildren<MovableObjectPart>();

            if (EjectorRodCollider == null)
            {
                EjectorRodCollider = EjectorRod.GetComponent<Collider>();
                if (EjectorRodCollider == null)
                    EjectorRodCollider = EjectorRod.GetComponentInChildren<Collider>();
            }
        }

        // The true argument includes inactive children. The first tagged collider becomes
        // CylinderLoadTrigger if none was assigned.
        Collider[] allCols = GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < allCols.Length; i++)
        {
            if (allCols[i].CompareTag("FVRFireArmReloadTriggerWell"))
            {
                m_cachedReloadWellColliders.Add(allCols[i]);
                if (CylinderLoadTrigger == null)
                    CylinderLoadTrigger = allCols[i].gameObject;
            }
        }

        if (PoseSpinHolder != null)
        {
            // Rest rotation that UpdateSpinning returns the holder to when a spin ends.
            m_storedSpinHolderRot = PoseSpinHolder.localRotation;

            // A fully 3D source on the spin pivot, so the whoosh follows the spinning gun. It
            // exists only when PoseSpinHolder is set, and UpdateSpinning null-checks it.
            m_spinAudioSource = PoseSpinHolder.gameObject.AddComponent<AudioSource>();
            m_spinAudioSource.playOnAwake = false;
            m_spinAudioSource.loop = false;
            m_spinAudioSource.spatialBlend = 1.0f;
            m_spinAudioSource.minDistance = 0.5f;
            m_spinAudioSource.maxDistance = 15f;
            m_spinAudioSource.clip = SpinAudioClip;
        }

        m_hammerCurrentAngle = Hammer_Rot_Uncocked;
        // Seeds the edge detector so a cylinder already loaded at spawn is not treated as newly
        // inserted.
        m_wasCylinderLoaded = CylinderLoaded;
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Falling edge, meaning the cylinder has just left the gun. A speedloader in the other
        // hand, or failing that in the gun hand, receives the fired-chamber markers; nothing
        // happens when the gun is not held.
        if (m_wasCylinderLoaded && !CylinderLoaded)
        {
            if (m_hand != null)
            {
                if (m_hand.OtherHand != null && m_hand.OtherHand.CurrentInteractable is Speedloader)
                {
                    ApplyCapVisualsToEjectedSpeedloader(m_hand.OtherHand.CurrentInteractable as Speedloader);
                }
                else if (m_hand.CurrentInteractable is Speedloader)
                {
                    ApplyCapVisualsToEjectedSpeedloader(m_hand.CurrentInteractable as Speedloader);
                }
            }
        }
        else if (!m_wasCylinderLoaded && CylinderLoaded)
        {
            for (int i = 0; i < m_firedChambers.Length; i++)
            {
                m_firedChambers[i] = false;
            }

            if (Chambers != null)
            {
                for (int i = 0; i < Chambers.Length; i++)
                {
                    if (Chambers[i] != null)
                    {
                        if (Chambers[i].IsFull && !Chambers[i].IsSpent)
                        {
                            if (Chambers[i].ShowOnSpent != null) Chambers[i].ShowOnSpent.SetActive(false);
                            if (Chambers[i].ShowOnUnspent != null) Chambers[i].ShowOnUnspent.SetActive(true);
                        }
                        else if (Chambers[i].IsFull && Chambers[i].IsSpent)
                        {
                            if (Chambers[i].ShowOnSpent != null) Chambers[i].ShowOnSpent.SetActive(true);
                            if (Chambers[i].ShowOnUnspent != null) Chambers[i].ShowOnUnspent.SetActive(false);
                        }
                        else
                        {
                            if (Chambers[i].ShowOnSpent != null) Chambers[i].ShowOnSpent.SetActive(false);
                            if (Chambers[i].ShowOnUnspent != null) Chambers[i].ShowOnUnspent.SetActive(false);
                        }
                    }
                }
            }
        }
        m_wasCylinderLoaded = CylinderLoaded;

        bool evalLatchOpen = IsLatchOpen();
        bool evalLatchClosed = IsLatchClosed();
        bool evalRodForward = IsRodForward();
        bool evalRodRearward = IsRodRearward();
        bool evalCanReload = CheckReloadConditions();

        // Interlock: with the latch closed, the rod is grabbable only while forward; with the
        // latch not closed, it is always free. The latch is grabbable only with the rod rearward.
        // Example: latch closed and rod rearward gives rod collider off and latch collider on, so
        // the latch must open before the rod can come forward.
        bool shouldRodBeUnlocked = evalLatchClosed ? evalRodForward : true;
        bool shouldRodColliderBeEnabled = shouldRodBeUnlocked;
        bool shouldLatchColliderBeEnabled = evalRodRearward;

        Status_IsLatchOpen = evalLatchOpen;
        Status_IsLatchClosed = evalLatchClosed;
        Status_IsRodForward = evalRodForward;
        Status_CanReload = evalCanReload;

        // Reassigned every frame that reloading is blocked; nothing in this class restores it once
        // reloading is allowed.
        if (!evalCanReload)
        {
            EjectDelay = 0.5f; // Prevents cylinder popping out automatically
        }

        if (CylinderLatchCollider != null)
        {
            // Compared before assigning, so the enabled flag is written only when it changes.
            if (CylinderLatchCollider.enabled != shouldLatchColliderBeEnabled)
                CylinderLatchCollider.enabled = shouldLatchColliderBeEnabled;
        }

        if (EjectorRodCollider != null)
        {
            if (EjectorRodCollider.enabled != shouldRodColliderBeEnabled)
                EjectorRodCollider.enabled = shouldRodColliderBeEnabled;
        }

        // With no cylinder fitted, any round left in a chamber is removed each frame, so the
        // chambers stay empty until a cylinder is inserted.
        if (!CylinderLoaded && Chambers != null)
        {
            for (int i = 0; i < Chambers.Length; i++)
            {
                if (Chambers[i] != null && Chambers[i].IsFull)
                {
                    Chambers[i].Unload();
                    Chambers[i].UpdateProxyDisplay();
                }
            }
        }

        // The reload wells, the load trigger and the eject trigger all follow evalCanReload.
        for (int i = 0; i < m_cachedReloadWellColliders.Count; i++)
        {
            if (m_cachedReloadWellColliders[i] != null)
            {
                if (m_cachedReloadWellColliders[i].enabled != evalCanReload)
                    m_cachedReloadWellColliders[i].enabled = evalCanReload;
            }
        }
        if (CylinderLoadTrigger != null)
        {
            if (CylinderLoadTrigger.activeSelf != evalCanReload)
                CylinderLoadTrigger.SetActive(evalCanReload);
        }
        if (CylinderEjectTrigger != null)
        {
            if (CylinderEjectTrigger.activeSelf != evalCanReload)
                CylinderEjectTrigger.SetActive(evalCanReload);
        }

        if (EnableDebugLogging)
        {
            // Accumulates frame time and logs every 0.75 s; -999 and NoScript mark a missing latch
            // or rod source.
            m_debugLogTimer += UnityEngine.Time.deltaTime;
            if (m_debugLogTimer >= 0.75f)
            {
                m_debugLogTimer = 0f;
                string latchPos = (m_latchStockScript != null) ? m_latchStockScript.m_curPos.ToString() : "NoScript";
                float xRotDebug = (CylinderLatch != null) ? CylinderLatch.localEulerAngles.x : -999f;
                string rodState = (m_rodMovablePart != null) ? m_rodMovablePart.State.ToString() : "NoScript";
                bool rodColEnabled = (EjectorRodCollider != null && EjectorRodCollider.enabled);
                bool latchColEnabled = (CylinderLatchCollider != null && CylinderLatchCollider.enabled);

                UnityEngine.Debug.Log($"[SARevolver] LatchClosed:{evalLatchClosed} | LatchOpen:{evalLatchOpen} | StockPos:{latchPos} | LatchX:{xRotDebug:F1} | LatchCol:{latchColEnabled} | RodUnlocked:{shouldRodBeUnlocked} | RodCol:{rodColEnabled} | RodForward:{evalRodForward} | RodState:{rodState} | HalfCock:{m_isHalfCocked} | CanReload:{evalCanReload}");
            }
        }
    }

    public override void FVRFixedUpdate()
    {
        base.FVRFixedUpdate();
        // Spin physics advance in the fixed step, where Time.deltaTime returns the fixed timestep.
        UpdateSpinning();

        // Stops growing once it reaches 3 s, which is above the 2.9 s cooldown that
        // OnCollisionEnter checks.
        if (m_timeSinceColFire < 3f)
        {
            m_timeSinceColFire += UnityEngine.Time.deltaTime;
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        // Cleared before the base update every frame, as in Awake, so these flags are false
        // whenever the base update runs.
        m_isHammerLocked = false;
        m_shouldRecock = false;

        base.UpdateInteraction(hand);

        bool holdingSpinToggle = false;

        // Inputs are ignored while the alternate grip is in use, but the hammer, trigger and
        // cylinder updates below still run.
        if (!IsAltHeld)
        {
            bool holdingWeaponAction = false;
            bool weaponActionDown = false;

            // Streamlined controls: an AX press cocks at speed 5, holding the touchpad spins, and
            // BY is the half-cock and decock action.
            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.AXButtonDown)
                {
                    CockHammer(5);
                }
                if (hand.Input.TouchpadPressed)
                {
                    holdingSpinToggle = true;
                }

                holdingWeaponAction = hand.Input.BYButtonPressed;
                weaponActionDown = hand.Input.BYButtonDown;
            }
            else
            {
                // Classic controls split the touchpad into 45-degree sectors: up held spins, down
                // pressed cocks, and left is the half-cock and decock action.
                if (hand.Input.TouchpadPressed && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.up) < 45f)
                {
                    holdingSpinToggle = true;
                }
                if (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f)
                {
                    CockHammer(5);
                }

                holdingWeaponAction = hand.Input.TouchpadPressed && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) < 45f;
                weaponActionDown = hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) < 45f;
            }

            // Trigger spinning is allowed only with the hammer fully down and still; any other
            // state resets the hold timer. Example: with the default 0.5 s, holding the trigger
            // past half travel for 0.5 s starts a spin, and releasing it below half stops the
            // spin.
            if (!m_isHalfCocked && !m_isHammerCocked && !m_isHammerCocking && !m_isEasingDown)
            {
                if (hand.Input.TriggerFloat > 0.5f)
                {
                    m_triggerSpinHoldTimer += UnityEngine.Time.deltaTime;
                    if (m_triggerSpinHoldTimer >= TriggerSpinHoldTime)
                    {
                        m_isTriggerSpinning = true;
                    }
                }
                else
                {
                    m_triggerSpinHoldTimer = 0f;
                    m_isTriggerSpinning = false;
                }
            }
            else
            {
                m_triggerSpinHoldTimer = 0f;
                m_isTriggerSpinning = false;
            }

            m_isSpinning = ((holdingSpinToggle || m_isTriggerSpinning) && CanSpin);

            // Controller models are hidden while spinning and shown again on every other frame.
            if (m_isSpinning)
            {
                SetHandControllerVisibility(hand, false);
            }
            else
            {
                SetHandControllerVisibility(hand, true);
            }

            // A press at rest engages half-cock. Once half-cocked or fully cocked, holding the
            // action for DecockHoldTime eases the hammer down, so a button still held for 0.4 s
            // after the half-cocking press lowers the hammer again.
            if (!m_isHalfCocked && !m_isHammerCocked && !m_isEasingDown)
            {
                if (weaponActionDown)
                {
                    EngageHalfCock();
                }
                m_decockHoldTimer = 0f;
            }
            else if (m_isHalfCocked || m_isHammerCocked)
            {
                if (holdingWeaponAction)
                {
                    m_decockHoldTimer += UnityEngine.Time.deltaTime;
                    if (m_decockHoldTimer >= DecockHoldTime)
                    {
                        InitiateEaseDown();
                    }
                }
                else
                {
                    if (DecockHoldTime <= 0.05f)
                    {
                        if (weaponActionDown)
                        {
                            InitiateEaseDown();
                        }
                    }

                    m_decockHoldTimer = 0f;
                }
            }

            // Flick ejection works only with a loaded cylinder and reload conditions met. The
            // popped speedloader receives the fired markers and is thrown with the hand's velocity
            // plus 0.5 along the gun's right axis.
            if (CylinderLoaded && CheckReloadConditions())
            {
                if (hand.Input.VelAngularLocal.magnitude > FlickEjectThreshold)
                {
                    Speedloader popped = EjectCylinder();
                    if (popped != null)
                    {
                        ApplyCapVisualsToEjectedSpeedloader(popped);

                        if (popped.RootRigidbody != null)
                        {
                            popped.RootRigidbody.velocity = hand.Input.VelLinearWorld + (transform.right * 0.5f);
                        }
                    }
                }
            }
        }

        // Runs every held frame, with or without the alt grip, so hammer motion and the cylinder
        // turn keep animating.
        UpdateSAHammerAndTrigger();
        UpdateCylinderVisuals();

        if (!IsHeld)
        {
            m_isSpinning = false;
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        m_triggerFloat = 0f;
        m_decockHoldTimer = 0f;
        m_triggerSpinHoldTimer = 0f;
        m_isTriggerSpinning = false;

        // A cock still in progress is abandoned and its progress zeroed, so the hammer snaps back
        // to uncocked; a finished cock stays cocked.
        if (m_isHammerCocking && !m_isHammerCocked)
        {
            m_isHammerCocking = false;
            m_hammerCockLerp = 0f;
        }

        m_isSpinning = false;
        SetHandControllerVisibility(hand, true);

        base.EndInteraction(hand);

        // After release, the current spin velocity becomes a local X torque impulse so the gun
        // keeps tumbling. m_xSpinVel is still intact here because UpdateSpinning zeroes it only on
        // its next fixed step.
        if (RootRigidbody != null)
        {
            RootRigidbody.AddRelativeTorque(new Vector3(m_xSpinVel, 0f, 0f), ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Copies fired markers onto a speedloader by index: loader chamber i takes m_firedChambers[i]
    /// and shows the spent object if fired, the unspent one otherwise. Loader chambers past the
    /// array length are left unchanged. Returns at once when the loader, its chambers or this gun's
    /// Chambers are null.
    /// </summary>
    private void ApplyCapVisualsToEjectedSpeedloader(Speedloader loader)
    {
        if (loader == null || loader.Chambers == null || Chambers == null)
            return;

        for (int i = 0; i < loader.Chambers.Count; i++)
        {
            if (loader.Chambers[i] != null && i < m_firedChambers.Length)
            {
                if (m_firedChambers[i])
                {
                    if (loader.Chambers[i].ShowOnSpent != null) loader.Chambers[i].ShowOnSpent.SetActive(true);
                    if (loader.Chambers[i].ShowOnUnspent != null) loader.Chambers[i].ShowOnUnspent.SetActive(false);
                }
                else
                {
                    if (loader.Chambers[i].ShowOnSpent != null) loader.Chambers[i].ShowOnSpent.SetActive(false);
                    if (loader.Chambers[i].ShowOnUnspent != null) loader.Chambers[i].ShowOnUnspent.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Hides each known controller model while spinning. To show them again it calls the hand's
    /// UpdateControllerDefinition instead of reactivating every model, and it is called with true
    /// on every held frame that is not spinning.
    /// </summary>
    private void SetHandControllerVisibility(FVRViveHand hand, bool visible)
    {
        if (hand == null)
            return;

        if (!visible)
        {
            if (hand.Display_Controller != null) hand.Display_Controller.SetActive(false);
            if (hand.Display_Controller_Quest2 != null) hand.Display_Controller_Quest2.SetActive(false);
            if (hand.Display_Controller_Quest3 != null) hand.Display_Controller_Quest3.SetActive(false);
            if (hand.Display_Controller_Touch != null) hand.Display_Controller_Touch.SetActive(false);
            if (hand.Display_Controller_Index != null) hand.Display_Controller_Index.SetActive(false);
            if (hand.Display_Controller_Vive != null) hand.Display_Controller_Vive.SetActive(false);
            if (hand.Display_Controller_WMR != null) hand.Display_Controller_WMR.SetActive(false);
            if (hand.Display_Controller_RiftS != null) hand.Display_Controller_RiftS.SetActive(false);
            if (hand.Display_Controller_Cosmos != null) hand.Display_Controller_Cosmos.SetActive(false);
            if (hand.Display_Controller_HPR2 != null) hand.Display_Controller_HPR2.SetActive(false);
        }
        else
        {
            hand.UpdateControllerDefinition();
        }
    }

    /// <summary>
    /// Runs in this order each held frame: palm fanning, cocking progress, hammer pose, then
    /// trigger reading. A trigger pull is therefore checked against the cocked state reached in the
    /// same frame.
    /// </summary>
    private void UpdateSAHammerAndTrigger()
    {
        // Permits palm fanning strikes while held
        if (IsHeld && !m_isHalfCocked && !m_isHammerCocked && !m_isHammerCocking && !m_isEasingDown && m_hand != null && m_hand.OtherHand != null && HammerFanDir != null)
        {
            Vector3 palmVel = m_hand.OtherHand.Input.VelLinearWorld;
            // Check palm distance to the HammerFanDir transform to ensure actual palm fanning contact
            float palmToFanDirDist = Vector3.Distance(m_hand.OtherHand.PalmTransform.position, HammerFanDir.position);

            // Fanning needs the other palm within 0.15 m of HammerFanDir, moving faster than 1 m/s
            // within 60 degrees of its forward axis; a hit cocks at speed 12.
            if (palmToFanDirDist < 0.15f && Vector3.Angle(palmVel, HammerFanDir.forward) < 60f && palmVel.magnitude > 1f)
            {
                CockHammer(12f);
            }
        }

        if (m_isHammerCocking)
        {
            // Progress can overshoot 1 for one frame. The next frame clamps it, marks the hammer
            // cocked and advances CurChamber one step in the rotation direction, which is also
            // when the proxy cylinder settles on the new chamber.
            if (m_hammerCockLerp < 1f)
            {
                m_hammerCockLerp += UnityEngine.Time.deltaTime * m_hammerCockSpeed;
            }
            else
            {
                m_hammerCockLerp = 1f;
                m_isHammerCocking = false;
                m_isHammerCocked = true;

                if (IsCylinderRotClockwise)
                    CurChamber += 1;
                else
                    CurChamber -= 1;
            }
        }

        if (Hammer != null)
        {
            // Ease-down moves DecockEaseSpeed degrees per second toward the uncocked angle and
            // snaps once within 0.5 degrees, ending with a quieter hammer hit. Example: from -75
            // at 120 degrees per second it takes 0.625 s.
            if (m_isEasingDown)
            {
                m_hammerCurrentAngle = UnityEngine.Mathf.MoveTowards(m_hammerCurrentAngle, Hammer_Rot_Uncocked, UnityEngine.Time.deltaTime * DecockEaseSpeed);
                Hammer.localEulerAngles = new UnityEngine.Vector3(m_hammerCurrentAngle, 0f, 0f);

                if (UnityEngine.Mathf.Abs(m_hammerCurrentAngle - Hammer_Rot_Uncocked) < 0.5f)
                {
                    m_hammerCurrentAngle = Hammer_Rot_Uncocked;
                    Hammer.localEulerAngles = new UnityEngine.Vector3(Hammer_Rot_Uncocked, 0f, 0f);
                    m_isEasingDown = false;
                    PlayAudioEvent(FirearmAudioEventType.HammerHit, 0.6f);
                }
            }
            else if (m_isHalfCocked)
            {
                m_hammerCurrentAngle = Hammer_Rot_Halfcocked;
                Hammer.localEulerAngles = new UnityEngine.Vector3(Hammer_Rot_Halfcocked, 0f, 0f);
            }
            else
            {
                // Outside half-cock the angle follows cocking progress, so when DropHammer resets
                // progress to 0, the hammer returns to uncocked at once.
                m_hammerCurrentAngle = UnityEngine.Mathf.Lerp(Hammer_Rot_Uncocked, Hammer_Rot_Cocked, m_hammerCockLerp);
                Hammer.localEulerAngles = new UnityEngine.Vector3(m_hammerCurrentAngle, 0f, 0f);
            }
        }

        // Trigger input is zeroed first. It is read only after the trigger has come back up since
        // the grab, and never while spinning, half-cocked or easing down.
        m_triggerFloat = 0f;

        if (m_hasTriggeredUpSinceBegin && !m_isSpinning && !m_isHalfCocked && !m_isEasingDown && m_hand != null)
        {
            m_triggerFloat = m_hand.Input.TriggerFloat;
        }

        if (Trigger != null)
        {
            float angle = UnityEngine.Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat);
            Trigger.localEulerAngles = new UnityEngine.Vector3(angle, 0f, 0f);
        }

        // Firing happens only from full cock; at the default 0.9, a pull past 90 percent drops the
        // hammer.
        if (m_triggerFloat > TriggerThreshold && m_isHammerCocked)
        {
            DropHammer();
        }
    }

    /// <summary>
    /// Turns the proxy cylinder between chamber rotations during cocking and shows CurChamber's
    /// rotation otherwise. Example with six chambers: clockwise from chamber 5 the next is 0;
    /// counterclockwise from 0 it is (0 - 1 + 6) % 6 = 5.
    /// </summary>
    private void UpdateCylinderVisuals()
    {
        float timeLerp = m_isHammerCocking ? m_hammerCockLerp : 0f;

        int nextChamber;
        if (IsCylinderRotClockwise)
            nextChamber = (CurChamber + 1) % NumChambers;
        else
            nextChamber = (CurChamber - 1 + NumChambers) % NumChambers;

        if (ProxyCylinder != null && CylinderLoaded)
        {
            ProxyCylinder.localRotation = UnityEngine.Quaternion.Slerp(
                GetLocalRotationFromCylinder(CurChamber),
                GetLocalRotationFromCylinder(nextChamber),
                timeLerp
            );
        }
    }

    /// <summary>
    /// Releases a cocked hammer only when the rod is rearward and the latch closed; otherwise the
    /// hammer stays cocked. The hammer hit sounds even on an empty or spent chamber. Only a
    /// successful chamber Fire leads to sparks, the shot, smoke, recoil and the fired marker.
    /// </summary>
    public void DropHammer()
    {
        if (m_isHammerCocked && CheckFiringConditions())
        {
            m_isHammerCocked = false;
            m_isHammerCocking = false;
            m_hammerCockLerp = 0f;

            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);

            if (CylinderLoaded && Chambers != null && CurChamber >= 0 && CurChamber < Chambers.Length)
            {
                if (Chambers[CurChamber].Fire())
                {
                    if (PSystem_CapSparks != null && CapSparksEmitCount > 0)
                    {
                        PSystem_CapSparks.Emit(CapSparksEmitCount);
                    }

                    if (CurChamber < m_firedChambers.Length)
                    {
                        m_firedChambers[CurChamber] = true;
                    }

                    FVRFireArmChamber firingChamber = Chambers[CurChamber];
                    // With multiple muzzles each chamber uses its own; otherwise the shared muzzle
                    // is used.
                    Transform muzzle = (UsesMultipleMuzzles && Muzzles != null && CurChamber < Muzzles.Count) ? Muzzles[CurChamber] : GetMuzzle();

                    Fire(firingChamber, muzzle, true, 1f, -1f);

                    FireMuzzleSmoke();

                    bool stabilized = IsTwoHandStabilized();
                    bool hasAltHand = (AltGrip != null);
                    bool hasShoulder = IsShoulderStabilized();

                    Recoil(stabilized, hasAltHand, hasShoulder, null, 1f);
                    PlayAudioGunShot(firingChamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

                    // Infinite ammo restores the round and clears its fired marker. Otherwise the
                    // chamber is emptied, leaving m_firedChambers as the only record of the fired
                    // cap.
                    if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
                    {
                        firingChamber.IsSpent = false;
                        firingChamber.UpdateProxyDisplay();
                        if (CurChamber < m_firedChambers.Length)
                        {
                            m_firedChambers[CurChamber] = false;
                        }
                    }
                    else
                    {
                        firingChamber.IsFull = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a timed cock from rest, half-cock or ease-down; calls made while cocking or cocked
    /// are ignored. Speed is floored at 0.1, so the slowest cock takes 10 s.
    /// </summary>
    public void CockHammer(float speed)
    {
        if (!m_isHammerCocked && !m_isHammerCocking)
        {
            m_isHalfCocked = false;
            m_isEasingDown = false;
            m_decockHoldTimer = 0f;
            m_hammerCockLerp = 0f;
            m_hammerCockSpeed = UnityEngine.Mathf.Max(0.1f, speed);
            m_isHammerCocking = true;
            PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
        }
    }

    /// <summary>
    /// Forces half-cock from any state, including mid-cock, which discards the cocking progress.
    /// </summary>
    public void EngageHalfCock()
    {
        m_isHalfCocked = true;
        m_isHammerCocking = false;
        m_isHammerCocked = false;
        m_isEasingDown = false;
        m_hammerCockLerp = 0f;
        m_decockHoldTimer = 0f;
        PlayAudioEvent(FirearmAudioEventType.Prefire, 1.2f);
    }

    /// <summary>
    /// Starts lowering the hammer from its last written angle; UpdateSAHammerAndTrigger carries the
    /// motion through to the end.
    /// </summary>
    public void InitiateEaseDown()
    {
        m_decockHoldTimer = 0f;
        m_isHalfCocked = false;
        m_isHammerCocked = false;
        m_isHammerCocking = false;
        m_hammerCockLerp = 0f;
        m_isEasingDown = true;
        PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1f);
    }

    /// <summary>
    /// Integrates the trigger-guard spin in the fixed step. Hand motion along the gun's up axis
    /// drives the velocity, a small push helps slow spins, and the holder rotates by the result,
    /// with one whoosh and one buzz per revolution.
    /// </summary>
    public void UpdateSpinning()
    {
        if (!IsHeld || !CanSpin)
        {
            m_isSpinning = false;
        }

        if (m_isSpinning)
        {
            Vector3 palmVel = Vector3.zero;
            if (m_hand != null)
            {
                palmVel = m_hand.Input.VelLinearWorld;
            }

            // The dot product of the hand's unit direction is limited by hand speed, so slow hands
            // push less. Example: moving at 0.5 m/s straight along the gun's up axis gives 1,
            // clamped to 0.5, which adds 300 per second.
            float verticalHandComponent = Vector3.Dot(palmVel.normalized, transform.up);
            verticalHandComponent = Mathf.Clamp(verticalHandComponent, -palmVel.magnitude, palmVel.magnitude);

            // Below 90 any push counts. Above 90 only pushes in the spin's own direction are
            // accepted, so hand motion can speed up a fast spin but cannot brake it.
            if (Mathf.Abs(m_xSpinVel) < 90f || Mathf.Sign(verticalHandComponent) == Mathf.Sign(m_xSpinVel))
            {
                m_xSpinVel += verticalHandComponent * UnityEngine.Time.deltaTime * 600f;
            }

            // Slow spins get a 50-per-second nudge: positive when the gun's up axis points
            // downward, negative when it points upward, each only if the spin already runs that
            // way. Mathf.Sign returns 1 for zero, so a stopped spin counts as positive.
            if (Mathf.Abs(m_xSpinVel) < 90f)
            {
                if (Vector3.Dot(transform.up, Vector3.down) >= 0f && Mathf.Sign(m_xSpinVel) >= 0f)
                {
                    m_xSpinVel += UnityEngine.Time.deltaTime * 50f;
                }
                if (Vector3.Dot(transform.up, Vector3.down) < 0f && Mathf.Sign(m_xSpinVel) < 0f)
                {
                    m_xSpinVel -= UnityEngine.Time.deltaTime * 50f;
                }
            }

            // Clamped to ±500, which turns the holder at most 2500 degrees per second.
            m_xSpinVel = Mathf.Clamp(m_xSpinVel, -500f, 500f);
            m_xSpinRot += m_xSpinVel * UnityEngine.Time.deltaTime * 5f;

            if (PoseSpinHolder != null)
            {
                PoseSpinHolder.localEulerAngles = new Vector3(m_xSpinRot, 0f, 0f);
            }

            // The whoosh window is 260 to 280 degrees of each turn and needs a speed above 40.
            // Pitch rises with speed; for example, 250 gives 0.9 + 0.35 * 0.5 = 1.075.
            float rotNorm = Mathf.Repeat(m_xSpinRot, 360f);
            if (rotNorm >= 260f && rotNorm <= 280f)
            {
                if (!m_spinAudioTriggeredThisRev && Mathf.Abs(m_xSpinVel) > 40f)
                {
                    m_spinAudioTriggeredThisRev = true;
                    if (m_spinAudioSource != null && SpinAudioClip != null)
                    {
                        m_spinAudioSource.pitch = Mathf.Lerp(0.9f, 1.25f, Mathf.Abs(m_xSpinVel) / 500f);
                        m_spinAudioSource.volume = 1f; // undo the fade of an earlier stop
                        m_spinAudioSource.PlayOneShot(SpinAudioClip, SpinAudioMaxVolume);
                    }
                    if (m_hand != null)
                    {
                        m_hand.Buzz(m_hand.Buzzer.Buzz_BeginInteraction);
                    }
                }
            }
            else
            {
                m_spinAudioTriggeredThisRev = false;
            }

            // Damps the velocity toward zero by a fraction of 0.6 per second.
            m_xSpinVel = Mathf.Lerp(m_xSpinVel, 0f, UnityEngine.Time.deltaTime * 0.6f);
        }
        else
        {
            // When not spinning, the holder returns to its stored rotation at 500 degrees per
            // second, and m_xSpinRot tracks it so a new spin starts from the current angle. A
            // playing whoosh fades by 4 volume per second and stops at 0.01.
            m_xSpinVel = 0f;
            m_spinAudioTriggeredThisRev = false;
            if (PoseSpinHolder != null)
            {
                PoseSpinHolder.localRotation = Quaternion.RotateTowards(PoseSpinHolder.localRotation, m_storedSpinHolderRot, UnityEngine.Time.deltaTime * 500f);
                m_xSpinRot = PoseSpinHolder.localEulerAngles.x;
            }
            else
            {
                m_xSpinRot = 0f;
            }

            if (m_spinAudioSource != null && m_spinAudioSource.isPlaying)
            {
                m_spinAudioSource.volume = UnityEngine.Mathf.MoveTowards(m_spinAudioSource.volume, 0f, UnityEngine.Time.deltaTime * 4f);
                if (m_spinAudioSource.volume <= 0.01f)
                {
                    m_spinAudioSource.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Prefers the folding-stock position; otherwise it compares the latch's local X angle with
    /// Latch_Rot_Open using DeltaAngle, so wraparound works (355 against 0 is 5 degrees apart).
    /// With neither source, IsLatchOpen and IsLatchClosed both return true, so the latch never
    /// blocks firing or reloading.
    /// </summary>
    public bool IsLatchOpen()
    {
        if (m_latchStockScript != null)
        {
            return m_latchStockScript.m_curPos == FVRFoldingStockXAxis.StockPos.Open;
        }
        else if (CylinderLatch != null)
        {
            float xRot = CylinderLatch.localEulerAngles.x;
            return Mathf.Abs(Mathf.DeltaAngle(xRot, Latch_Rot_Open)) <= LatchAngleTolerance;
        }
        return true;
    }

    /// <summary>
    /// Same lookup as IsLatchOpen, checked against the closed position. With the default fallback
    /// angles and tolerance, 10 to 65 degrees counts as neither open nor closed, which blocks both
    /// reloading and firing.
    /// </summary>
    public bool IsLatchClosed()
    {
        if (m_latchStockScript != null)
        {
            return m_latchStockScript.m_curPos == FVRFoldingStockXAxis.StockPos.Closed;
        }
        else if (CylinderLatch != null)
        {
            float xRot = CylinderLatch.localEulerAngles.x;
            return Mathf.Abs(Mathf.DeltaAngle(xRot, Latch_Rot_Closed)) <= LatchAngleTolerance;
        }
        return true;
    }

    /// <summary>
    /// Forward maps to the movable part's closed state. Without that part, the rod's local position
    /// must lie within RodDistanceTolerance of the forward point. No rod at all means true.
    /// </summary>
    public bool IsRodForward()
    {
        if (m_rodMovablePart != null)
        {
            return m_rodMovablePart.IsClosed;
        }
        else if (EjectorRod != null)
        {
            return Vector3.Distance(EjectorRod.localPosition, EjectorRod_Pos_Forward) <= RodDistanceTolerance;
        }
        return true;
    }

    /// <summary>
    /// Rearward maps to the movable part's open state, with the same distance fallback. With no rod
    /// assigned, forward and rearward both hold.
    /// </summary>
    public bool IsRodRearward()
    {
        if (m_rodMovablePart != null)
        {
            return m_rodMovablePart.IsOpen;
        }
        else if (EjectorRod != null)
        {
            return Vector3.Distance(EjectorRod.localPosition, EjectorRod_Pos_Rearward) <= RodDistanceTolerance;
        }
        return true;
    }

    private bool CheckFiringConditions()
    {
        return IsRodRearward() && IsLatchClosed();
    }

    /// <summary>
    /// Reloading needs the rod forward, the latch open and, when RequireHalfCockToReload is set,
    /// half-cock. The same result gates the reload wells, both triggers and flick ejection.
    /// </summary>
    public bool CheckReloadConditions()
    {
        bool halfCockValid = true;
        if (RequireHalfCockToReload)
        {
            halfCockValid = m_isHalfCocked;
        }

        return IsRodForward() && IsLatchOpen() && halfCockValid;
    }

    /// <summary>
    /// Impact discharge without a transfer bar: hitting a body with no attached rigidbody faster
    /// than 2 m/s fires the current chamber's live round under a resting hammer. It fires at most
    /// once per 2.9 s and only if the firing interlock is met. The hammer is marked cocked first so
    /// DropHammer's check passes.
    /// </summary>
    public override void OnCollisionEnter(Collision col)
    {
        base.OnCollisionEnter(col);

        if (!HasTransferBarSafety && col.collider.attachedRigidbody == null && CylinderLoaded)
        {
            if (Chambers != null && CurChamber >= 0 && CurChamber < Chambers.Length)
            {
                if (Chambers[CurChamber].IsFull && !Chambers[CurChamber].IsSpent)
                {
                    if (!m_isHammerCocked && !m_isHammerCocking && !m_isHalfCocked && !m_isEasingDown)
                    {
                        if (col.relativeVelocity.magnitude > 2f && m_timeSinceColFire > 2.9f && CheckFiringConditions())
                        {
                            m_timeSinceColFire = 0f;
                            m_isHammerCocked = true;
                            DropHammer();
                        }
                    }
                }
            }
        }
    }
}
