/*
 * Animates a dust cover between a closed and an open value on one local axis, by sliding or
 * rotating it. Each frame FVRUpdate pops the cover open whenever the bolt leaves forward, then
 * eases the current value toward the target at the speed set by the last Open or Close call. A
 * simple interaction toggles the cover, but closing is refused while the bolt is off forward. Open
 * and Close share the open flag, target and speed, and ApplyTransformValue writes the result onto
 * the geometry.
 */
using UnityEngine;
using FistVR;

public class AttachableClosedBoltDustCover : FVRInteractiveObject
{
    [Header("Component Connections")]
    [Tooltip("Reference to the parent attachable firearm. Automatically found if null.")]
    public AttachableClosedBoltWeapon Weapon;
    [Tooltip("Reference to the attachable closed bolt. Automatically found if null.")]
    public AttachableClosedBolt Bolt;
    [Tooltip("Moving transform of the dust cover.")]
    public Transform DustCoverGeo;

    [Header("Audio Events")]
    [Tooltip("Sound played when the dust cover snaps open.")]
    public AudioEvent AudEvent_CoverOpen;
    [Tooltip("Sound played when the dust cover slides or clicks closed.")]
    public AudioEvent AudEvent_CoverClose;

    [Header("Motion Configuration")]
    [Tooltip("Determines whether the dust cover translates linearly or rotates open.")]
    public CoverInterpMode Mode = CoverInterpMode.Rotate;
    [Tooltip("Local axis along which the dust cover moves or rotates.")]
    public CoverAxis MotionAxis = CoverAxis.X;
    [Tooltip("Position or angle when fully closed.")]
    public float ClosedVal = 0f;
    [Tooltip("Position or angle when fully open.")]
    public float OpenVal = 90f;
    [Tooltip("Speed when popping open automatically from bolt movement.")]
    public float OpenSpeed = 1900f;
    [Tooltip("Speed when closing manually.")]
    public float CloseSpeed = 800f;
    [Tooltip("If true, the dust cover initializes in the open state upon scene load.")]
    public bool StartsOpen = false;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    public enum CoverInterpMode { Translate, Rotate }
    public enum CoverAxis { X, Y, Z }

    private bool m_isOpen = false;
    /// <summary>
    /// Value now applied to the geometry, in local units or degrees depending on Mode; FVRUpdate
    /// moves it toward m_tarVal.
    /// </summary>
    private float m_curVal;
    private float m_tarVal;
    /// <summary>
    /// Units per second used by MoveTowards, copied from OpenSpeed or CloseSpeed by whichever call
    /// last set the target.
    /// </summary>
    private float m_curSpeed;

    /// <summary>
    /// Captured once in Awake so ApplyTransformValue can rebuild the pose and change only the
    /// chosen axis.
    /// </summary>
    private Vector3 m_initialLocalPos;
    private Vector3 m_initialLocalRot;

    public override void Awake()
    {
        base.Awake();

        // Bolt is taken from the weapon first and searched in parents only if still missing; with
        // no bolt the cover never auto-opens and can always be closed.
        if (Weapon == null)
        {
            Weapon = GetComponentInParent<AttachableClosedBoltWeapon>();
        }
        if (Bolt == null && Weapon != null)
        {
            Bolt = Weapon.Bolt;
        }
        if (Bolt == null)
        {
            Bolt = GetComponentInParent<AttachableClosedBolt>();
        }
        if (DustCoverGeo == null)
        {
            DustCoverGeo = transform;
        }

        // Must be read before ApplyTransformValue runs below, or the other two axes would not be
        // kept.
        m_initialLocalPos = DustCoverGeo.localPosition;
        m_initialLocalRot = DustCoverGeo.localEulerAngles;

        if (StartsOpen)
        {
            m_isOpen = true;
            m_curVal = OpenVal;
            m_tarVal = OpenVal;
            m_curSpeed = OpenSpeed;
        }
        else
        {
            m_isOpen = false;
            m_curVal = ClosedVal;
            m_tarVal = ClosedVal;
            m_curSpeed = CloseSpeed;
        }

        // Snaps the cover to its starting state at once, because current and target are already
        // equal and FVRUpdate would not move it.
        ApplyTransformValue(m_curVal);
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);

        if (m_isOpen)
        {
            if (Bolt == null || Bolt.CurPos == AttachableClosedBolt.BoltPos.Forward)
            {
                Close();
            }
            else if (EnableDebugLogging)
            {
                Debug.Log("[AttachableClosedBoltDustCover] Cannot close dust cover while bolt is open.");
            }
        }
        else
        {
            Open();
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        if (Bolt != null)
        {
            // Only the closed-to-open edge is handled here; the cover never closes itself when the
            // bolt returns, that takes a SimpleInteraction.
            if (!m_isOpen && Bolt.CurPos != AttachableClosedBolt.BoltPos.Forward)
            {
                Open();
            }
        }

        // Skips work once within 0.0005 of the target. With OpenSpeed 1900 and a 90 degree swing,
        // each 60 fps frame moves about 31.7 degrees, so the cover opens in three frames;
        // CloseSpeed 800 takes seven.
        if (Mathf.Abs(m_tarVal - m_curVal) > 0.0005f)
        {
            m_curVal = Mathf.MoveTowards(m_curVal, m_tarVal, Time.deltaTime * m_curSpeed);
            ApplyTransformValue(m_curVal);
        }
    }

    public void Open()
    {
        if (!m_isOpen)
        {
            m_isOpen = true;
            m_tarVal = OpenVal;
            m_curSpeed = OpenSpeed;

            // Routes the sound through the weapon when one was found, otherwise plays it as a
            // generic sound at the cover.
            if (Weapon != null && AudEvent_CoverOpen != null)
            {
                Weapon.PlayAudioAsHandling(AudEvent_CoverOpen, transform.position);
            }
            else if (AudEvent_CoverOpen != null)
            {
                SM.PlayGenericSound(AudEvent_CoverOpen, transform.position);
            }

            if (EnableDebugLogging) Debug.Log("[AttachableClosedBoltDustCover] Cover Opened.");
        }
    }

    public void Close()
    {
        if (m_isOpen)
        {
            m_isOpen = false;
            m_tarVal = ClosedVal;
            m_curSpeed = CloseSpeed;

            if (Weapon != null && AudEvent_CoverClose != null)
            {
                Weapon.PlayAudioAsHandling(AudEvent_CoverClose, transform.position);
            }
            else if (AudEvent_CoverClose != null)
            {
                SM.PlayGenericSound(AudEvent_CoverClose, transform.position);
            }

            if (EnableDebugLogging) Debug.Log("[AttachableClosedBoltDustCover] Cover Closed.");
        }
    }

    private void ApplyTransformValue(float val)
    {
        if (DustCoverGeo == null) return;

        if (Mode == CoverInterpMode.Translate)
        {
            // In Translate mode the value replaces the axis coordinate outright, so ClosedVal and
            // OpenVal are absolute local positions, not offsets from the starting one.
            Vector3 pos = m_initialLocalPos;
            if (MotionAxis == CoverAxis.X) pos.x = val;
            else if (MotionAxis == CoverAxis.Y) pos.y = val;
            else pos.z = val;
            DustCoverGeo.localPosition = pos;
        }
        else
        {
            // In Rotate mode the value is written as a local Euler angle in degrees on the chosen
            // axis.
            Vector3 rot = m_initialLocalRot;
            if (MotionAxis == CoverAxis.X) rot.x = val;
            else if (MotionAxis == CoverAxis.Y) rot.y = val;
            else rot.z = val;
            DustCoverGeo.localEulerAngles = rot;
        }
    }
}
