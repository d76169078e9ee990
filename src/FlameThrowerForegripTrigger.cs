/*
 * Turns an alternate grip into the pilot igniter. While the grip is held, the hand's trigger pull
 * moves a trigger mesh, and each pull that crosses TriggerThreshold strikes the pilot. The pilot
 * then burns for a fixed time counted down in Update. With HoldToKeepPilotLit it burns only until
 * the trigger drops below the threshold or the grip is released. Awake takes pilot handling over
 * from the FlameThrower and hides the pilot visual, and IsPilotLit exposes the state that
 * FlameThrowerEnhancer reads.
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
    [Tooltip("Transform of the pilot flame visual. If unassigned, defaults to FA.PilotLight.")]
    public Transform PilotLightTransform;
    [Tooltip("AudioEvent played when the igniter match is struck.")]
    public AudioEvent AudEvent_Ignite;
    [Tooltip("AudioEvent played when the pilot flame burns out.")]
    public AudioEvent AudEvent_Extinguish;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    /// <summary>
    /// This is the only view other code has of the pilot state; it changes only through StrikePilot
    /// and ExtinguishPilot.
    /// </summary>
    public bool IsPilotLit => m_isPilotLit;

    private float m_currentTriggerFloat = 0f;
    private bool m_isPilotLit = false;
    private float m_burnTimer = 0f;
    /// <summary>
    /// Latch that allows one strike per pull: it is set on crossing the threshold and cleared when
    /// the trigger drops back or the grip is released.
    /// </summary>
    private bool m_hasStruckThisPull = false;
    private Vector3 m_initialTriggerLocalPos;
    private Quaternion m_initialTriggerLocalRot;

    public override void Awake()
    {
        base.Awake();

        // FA is taken from PrimaryObject only when that object is a FlameThrower; otherwise it
        // stays unassigned and the firearm's sound fallbacks are skipped.
        if (FA == null && PrimaryObject != null && PrimaryObject is FlameThrower)
        {
            FA = (FlameThrower)PrimaryObject;
        }

        if (FA != null && FA.UsesPilotLightSystem)
        {
            // The firearm's UsesPilotLightSystem flag is cleared, so from here the pilot state
            // lives in m_isPilotLit.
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
            // The pilot always starts unlit, whatever state the visual was authored in.
            PilotLightTransform.gameObject.SetActive(false);
        }

        if (EnableDebugLogging) Debug.Log("[FlameThrowerForegripTrigger] Awake complete.");
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        m_currentTriggerFloat = hand.Input.TriggerFloat;

        UpdateTriggerVisual(m_currentTriggerFloat);

        // Holding the trigger past the threshold strikes only once; the trigger must drop below
        // the threshold and be pulled again to re-strike.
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
            if (HoldToKeepPilotLit && m_isPilotLit)
            {
                ExtinguishPilot();
            }
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);
        // State is reset so the next grab starts a fresh pull with the trigger mesh at rest.
        m_currentTriggerFloat = 0f;
        m_hasStruckThisPull = false;
        UpdateTriggerVisual(0f);

        if (HoldToKeepPilotLit && m_isPilotLit)
        {
            ExtinguishPilot();
        }
    }

    private void Update()
    {
        if (m_isPilotLit)
        {
            if (PilotLightTransform != null)
            {
                // The pilot flickers by scaling each axis randomly within about ±0.05 of 1 every
                // frame.
                PilotLightTransform.localScale = Vector3.one + Random.onUnitSphere * 0.05f;
            }

            if (!HoldToKeepPilotLit)
            {
                // The burn countdown runs only in timed mode and continues after the grip is
                // released.
                m_burnTimer -= Time.deltaTime;
                if (m_burnTimer <= 0f)
                {
                    ExtinguishPilot();
                }
            }
        }
    }

    private void UpdateTriggerVisual(float triggerFloat)
    {
        if (TriggerMesh == null) return;

        float clamped = Mathf.Clamp01(triggerFloat);
        // With the default 0 to 25 range, a half pull of 0.5 rotates the trigger mesh 12.5 degrees
        // from its authored pose.
        float targetVal = Mathf.Lerp(TriggerForwardValue, TriggerRearwardValue, clamped);

        if (InterpStyle == FVRPhysicalObject.InterpStyle.Rotation)
        {
            TriggerMesh.localRotation = m_initialTriggerLocalRot * Quaternion.AngleAxis(targetVal, TriggerAxis);
        }
        else if (InterpStyle == FVRPhysicalObject.InterpStyle.Translate)
        {
            TriggerMesh.localPosition = m_initialTriggerLocalPos + (TriggerAxis * targetVal);
        }
    }

    public void StrikePilot(FVRViveHand hand)
    {
        m_isPilotLit = true;
        // Striking while already lit restarts the full burn time and plays the ignite sound again.
        m_burnTimer = TimedBurnDuration;

        if (PilotLightTransform != null)
        {
            PilotLightTransform.gameObject.SetActive(true);
        }

        if (hand != null && hand.Buzzer != null)
        {
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }

        Vector3 pos = (PilotLightTransform != null) ? PilotLightTransform.position : transform.position;
        // This component's sound plays first; the firearm's pilot-on sound is used only when none
        // is assigned here.
        if (AudEvent_Ignite != null)
        {
            SM.PlayGenericSound(AudEvent_Ignite, pos);
        }
        else if (FA != null && FA.AudEvent_PilotOn != null)
        {
            SM.PlayGenericSound(FA.AudEvent_PilotOn, pos);
        }

        if (EnableDebugLogging) Debug.Log("[FlameThrowerForegripTrigger] Pilot struck and ignited.");
    }

    public void ExtinguishPilot()
    {
        m_isPilotLit = false;
        // The timer is zeroed so a later strike is the only way to relight; the extinguish sound
        // follows the same fallback order as ignition.
        m_burnTimer = 0f;

        if (PilotLightTransform != null)
        {
            PilotLightTransform.gameObject.SetActive(false);
        }

        Vector3 pos = (PilotLightTransform != null) ? PilotLightTransform.position : transform.position;
        if (AudEvent_Extinguish != null)
        {
            SM.PlayGenericSound(AudEvent_Extinguish, pos);
        }
        else if (FA != null && FA.AudEvent_Extinguish != null)
        {
            SM.PlayGenericSound(FA.AudEvent_Extinguish, pos);
        }

        if (EnableDebugLogging) Debug.Log("[FlameThrowerForegripTrigger] Pilot extinguished.");
    }
}
