/*
 * Turns a foregrip into a pilot-light igniter for a FlameThrower: pulling its trigger past a
 * threshold strikes the pilot once per pull, shows the pilot flame and plays an ignite sound.
 * Awake switches off the flamethrower's own pilot-light system, so this grip is the only pilot
 * control. The pilot then stays lit either while the trigger is held past the threshold or for a
 * timed burn counted down in Update, and ExtinguishPilot hides it again. FlameThrowerEnhancer
 * reads IsPilotLit to decide whether flowing fuel ignites.
 */
using UnityEngine;
using FistVR;

public class FlameThrowerForegripTrigger : FVRAlternateGrip
{
    [Tooltip("Reference to the parent FlameThrower firearm. If unassigned, auto-resolved from PrimaryObject.")]
    public FlameThrower FA;

    [Header("Trigger Visual Config")]
    [Tooltip("Transform representing the physical front trigger mesh.")]
    public Transform TriggerMesh;
    [Tooltip("Transform of the pilot flame visual. If unassigned, defaults to FA.PilotLight.")]
    public Transform PilotLightTransform;
    [Tooltip("AudioEvent played when the igniter match is struck.")]
    public AudioEvent AudEvent_Ignite;
    [Tooltip("AudioEvent played when the pilot flame burns out.")]
    public AudioEvent AudEvent_Extinguish;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Interpolation style for trigger motion (Rotation or Translate).")]
    public FVRPhysicalObject.InterpStyle InterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
    [Tooltip("Resting unpulled angle or position offset.")]
    public float TriggerForwardValue = 0f;
    [Tooltip("Fully depressed angle or position offset.")]
    public float TriggerRearwardValue = 25f;
    [Tooltip("Local axis along which the trigger rotates or translates.")]
    public Vector3 TriggerAxis = new Vector3(1f, 0f, 0f);

    [Header("Ignition Config")]
    [Tooltip("Trigger pull depth (0 to 1) required to strike the pilot light.")]
    public float TriggerThreshold = 0.5f;
    [Tooltip("If true, pilot flame stays lit only while holding the trigger. If false, uses a timed pyrotechnic burn.")]
    public bool HoldToKeepPilotLit = false;
    [Tooltip("Duration in seconds the pilot burns after striking (used when HoldToKeepPilotLit is false).")]
    public float TimedBurnDuration = 10f;

    // Public property accessor for IsPilotLit state
    public bool IsPilotLit => m_isPilotLit;

    // Internal Runtime State
    private float m_currentTriggerFloat = 0f;
    private bool m_isPilotLit = false;
    private float m_burnTimer = 0f;
    /// <summary>
    /// Latch allowing one strike per pull; it is cleared when the trigger drops below the threshold
    /// or the grip is released.
    /// </summary>
    private bool m_hasStruckThisPull = false;

    /// <summary>
    /// Rest pose of the trigger mesh, captured in Awake, from which each visual update offsets.
    /// </summary>
    private Vector3 m_initialTriggerLocalPos;
    private Quaternion m_initialTriggerLocalRot;

    /// <summary>
    /// The pilot flame object is hidden at start, so the visual begins unlit to match m_isPilotLit.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if (FA == null && PrimaryObject != null && PrimaryObject is FlameThrower)
        {
            FA = (FlameThrower)PrimaryObject;
        }

        // Disable native native pilot light mechanics on FA to prevent double-sourcing controls
        if (FA != null && FA.UsesPilotLightSystem)
        {
            FA.UsesPilotLightSystem = false;
        }

        if (PilotLightTransform == null && FA != null)
        {
            PilotLightTransform = FA.PilotLight;
        }

        if (TriggerMesh != null)
        {
            m_initialTriggerLocalPos = TriggerMesh.localPosition;
            m_initialTriggerLocalRot = TriggerMesh.localRotation;
        }
        
        if (PilotLightTransform != null)
        {
            PilotLightTransform.gameObject.SetActive(false);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[FlameThrowerForegripTrigger] Awake complete.");
        }
    }

    /// <summary>
    /// Reads the trigger every interaction frame. Crossing TriggerThreshold strikes once, and
    /// holding past it does nothing more until the trigger falls back below, which rearms the latch
    /// and, in hold mode, puts the pilot out. In timed mode each new pull restarts the burn timer.
    /// </summary>
    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);
        m_currentTriggerFloat = hand.Input.TriggerFloat;

        UpdateTriggerVisual(m_currentTriggerFloat);

        // Crossing strike threshold
        if (m_currentTriggerFloat >= TriggerThreshold)
        {
            if (!m_hasStruckThisPull)
            {
                m_hasStruckThisPull = true;
                StrikePilot(hand);
            }
        }
        else
        {
            m_hasStruckThisPull = false;

            // Release pilot flame if set to hold-to-light
            if (HoldToKeepPilotLit && m_isPilotLit)
            {
                ExtinguishPilot();
            }
        }
    }

    /// <summary>
    /// Letting go acts like releasing the trigger: it rearms the latch, returns the mesh to rest
    /// and, in hold mode, extinguishes the pilot; a timed burn keeps running.
    /// </summary>
    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);
        m_currentTriggerFloat = 0f;
        m_hasStruckThisPull = false;
        UpdateTriggerVisual(0f);

        if (HoldToKeepPilotLit && m_isPilotLit)
        {
            ExtinguishPilot();
        }
    }

    /// <summary>
    /// Runs whether or not the grip is held, so a timed burn keeps counting down after release.
    /// </summary>
    private void Update()
    {
        if (m_isPilotLit)
        {
            // Subtle pilot flame flicker scale jitter
            if (PilotLightTransform != null)
            {
                // Scale wobbles each frame by up to 0.05 around one.
                PilotLightTransform.localScale = Vector3.one + (Random.onUnitSphere * 0.05f);
            }

            if (!HoldToKeepPilotLit)
            {
                m_burnTimer -= Time.deltaTime;
                if (m_burnTimer <= 0f)
                {
                    ExtinguishPilot();
                }
            }
        }
    }

    /// <summary>
    /// Maps a pull of 0..1 to a value between the forward and rearward settings; half pull with
    /// defaults gives 12.5. That value is applied as degrees about TriggerAxis or as a distance
    /// along it from the rest pose.
    /// </summary>
    private void UpdateTriggerVisual(float triggerFloat)
    {
        if (TriggerMesh == null) return;

        float clampVal = Mathf.Clamp01(triggerFloat);
        float currentVal = Mathf.Lerp(TriggerForwardValue, TriggerRearwardValue, clampVal);

        if (InterpStyle == FVRPhysicalObject.InterpStyle.Rotation)
        {
            TriggerMesh.localRotation = m_initialTriggerLocalRot * Quaternion.AngleAxis(currentVal, TriggerAxis);
        }
        else if (InterpStyle == FVRPhysicalObject.InterpStyle.Translate)
        {
            TriggerMesh.localPosition = m_initialTriggerLocalPos + (TriggerAxis * currentVal);
        }
    }

    /// <summary>
    /// Lights the pilot and resets the burn timer to the full TimedBurnDuration, so striking while
    /// already lit extends the burn. The grip's own ignite sound takes priority over the
    /// flamethrower's pilot-on sound.
    /// </summary>
    public void StrikePilot(FVRViveHand hand)
    {
        m_isPilotLit = true;
        m_burnTimer = TimedBurnDuration;

        if (PilotLightTransform != null)
        {
            PilotLightTransform.gameObject.SetActive(true);
        }

        if (hand != null && hand.Buzzer != null)
        {
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }

        Vector3 ignitePos = (PilotLightTransform != null) ? PilotLightTransform.position : transform.position;
        
        if (AudEvent_Ignite != null)
        {
            SM.PlayGenericSound(AudEvent_Ignite, ignitePos);
        }
        else if (FA != null && FA.AudEvent_PilotOn != null)
        {
            SM.PlayGenericSound(FA.AudEvent_PilotOn, ignitePos);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[FlameThrowerForegripTrigger] Pilot struck and ignited.");
        }
    }

    /// <summary>
    /// Does not check whether the pilot was lit, so every call hides the flame and plays the
    /// extinguish sound; the grip's sound takes priority over the flamethrower's.
    /// </summary>
    public void ExtinguishPilot()
    {
        m_isPilotLit = false;
        m_burnTimer = 0f;

        if (PilotLightTransform != null)
        {
            PilotLightTransform.gameObject.SetActive(false);
        }

        Vector3 extinguishPos = (PilotLightTransform != null) ? PilotLightTransform.position : transform.position;
        
        if (AudEvent_Extinguish != null)
        {
            SM.PlayGenericSound(AudEvent_Extinguish, extinguishPos);
        }
        else if (FA != null && FA.AudEvent_Extinguish != null)
        {
            SM.PlayGenericSound(FA.AudEvent_Extinguish, extinguishPos);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[FlameThrowerForegripTrigger] Pilot extinguished.");
        }
    }
}
