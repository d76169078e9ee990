/*
 * Turns a grabbing hand into a charging handle position along local Z and feeds the handle's
 * travel to the bolt. While held, FVRUpdate projects the hand onto the segment between the forward
 * and rear markers and chases that point; once released, the handle springs back forward. Each
 * frame the position is clamped, turned into a 0 to 1 fraction for the bolt, and classed as
 * Forward, Mid or Rear so sounds fire on arrival. BeginInteraction and EndInteraction bracket a
 * grab, resetting the rear-sound flag and telling the bolt the handle was let go.
 */
using UnityEngine;
using FistVR;

public class AttachableClosedBoltHandle : FVRInteractiveObject
{
    [Header("Component Connections")]
    [Tooltip("Reference to the parent attachable firearm. Automatically found if null.")]
    public AttachableClosedBoltWeapon Weapon;
    [Tooltip("Reference to the attachable closed bolt. Automatically found if null.")]
    public AttachableClosedBolt Bolt;

    [Header("Travel Limits")]
    [Tooltip("Transform marking the handle's forward resting position.")]
    public Transform Point_Forward;
    [Tooltip("Transform marking the handle's maximum rearward pull position.")]
    public Transform Point_Rear;

    [Header("Movement Speeds")]
    [Tooltip("Speed when returning forward under spring tension.")]
    public float Speed_Forward = 18f;
    [Tooltip("Speed when following VR hand movement.")]
    public float Speed_Held = 25f;

    [Header("Rotating Latch Part")]
    [Tooltip("If true, rotates an AR-15 charging handle latch upon grab.")]
    public bool HasRotatingPart;
    [Tooltip("Transform of the rotating latch piece.")]
    public Transform RotatingPart;
    [Tooltip("Neutral rotation of the latch.")]
    public Vector3 RotatingPartNeutralEulers;
    [Tooltip("Rotated latch orientation when grabbed from the left.")]
    public Vector3 RotatingPartLeftEulers;
    [Tooltip("Rotated latch orientation when grabbed from the right.")]
    public Vector3 RotatingPartRightEulers;

    [Header("Audio Settings")]
    [Tooltip("Plays HandleGrab sound upon grabbing the handle.")]
    public bool UsesSoundOnGrab = true;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    public enum HandlePositionState { Forward, Mid, Rear }
    private HandlePositionState m_curPos = HandlePositionState.Forward;
    /// <summary>
    /// Previous frame's state; comparing it with m_curPos detects arrivals so sounds fire once per
    /// transition.
    /// </summary>
    private HandlePositionState m_lastPos = HandlePositionState.Forward;

    /// <summary>
    /// Local Z values; forward and rear are fixed in Awake, and current is written to the transform
    /// every frame.
    /// </summary>
    private float m_posZ_current;
    private float m_posZ_heldTarget;
    private float m_posZ_forward;
    private float m_posZ_rear;
    /// <summary>
    /// Limits the HandleBack sound to once per grab; BeginInteraction resets it.
    /// </summary>
    private bool m_hasReachedRear = false;

    public override void Awake()
    {
        base.Awake();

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

        if (Point_Forward != null)
        {
            m_posZ_forward = Point_Forward.localPosition.z;
        }
        else
        {
            m_posZ_forward = transform.localPosition.z;
        }

        if (Point_Rear != null)
        {
            m_posZ_rear = Point_Rear.localPosition.z;
        }
        else
        {
            // Without a rear marker the handle travels 0.1 units toward negative Z from forward.
            m_posZ_rear = m_posZ_forward - 0.1f;
        }

        m_posZ_current = m_posZ_forward;
        m_posZ_heldTarget = m_posZ_forward;
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        if (UsesSoundOnGrab && Weapon != null)
        {
            Weapon.PlayAudioEvent(FirearmAudioEventType.HandleGrab, 1f);
        }

        m_hasReachedRear = false;
        base.BeginInteraction(hand);
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (HasRotatingPart && RotatingPart != null)
        {
            // Vector from palm to handle; a positive dot with the handle's right axis means the
            // palm sits on the side opposite that axis, which picks the left latch pose.
            Vector3 toHandle = (transform.position - hand.PalmTransform.position).normalized;
            if (Vector3.Dot(toHandle, transform.right) > 0f)
            {
                RotatingPart.localEulerAngles = RotatingPartLeftEulers;
            }
            else
            {
                RotatingPart.localEulerAngles = RotatingPartRightEulers;
            }
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        if (HasRotatingPart && RotatingPart != null)
        {
            RotatingPart.localEulerAngles = RotatingPartNeutralEulers;
        }

        if (Bolt != null)
        {
            // A release sound plays only when the handle is let go away from forward and the bolt
            // is not locked; the bolt then gets a zero position to end its held state.
            if (!Bolt.IsBoltLocked() && Weapon != null && m_curPos != HandlePositionState.Forward)
            {
                Weapon.PlayAudioEvent(FirearmAudioEventType.BoltRelease, 1f);
            }
            Bolt.UpdateHandleHeldState(false, 0f);
        }

        base.EndInteraction(hand);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Forward may lie at either end of the range, so the bounds are ordered before clamping.
        float min = Mathf.Min(m_posZ_forward, m_posZ_rear);
        float max = Mathf.Max(m_posZ_forward, m_posZ_rear);

        if (IsHeld && m_hand != null)
        {
            // A missing marker stands at its end of the travel fixed in Awake, on the handle's line.
            Transform parent = transform.parent != null ? transform.parent : transform;
            Vector3 local = transform.localPosition;
            Vector3 a = (Point_Forward != null) ? Point_Forward.position : parent.TransformPoint(new Vector3(local.x, local.y, m_posZ_forward));
            Vector3 b = (Point_Rear != null) ? Point_Rear.position : parent.TransformPoint(new Vector3(local.x, local.y, m_posZ_rear));

            // The hand is projected in world space, then brought into the parent's space so its Z
            // matches the local position written below.
            Vector3 closest = GetClosestPointOnSegment(a, b, m_hand.Input.Pos);
            m_posZ_heldTarget = parent.InverseTransformPoint(closest).z;

            m_posZ_current = Mathf.MoveTowards(m_posZ_current, m_posZ_heldTarget, Speed_Held * Time.deltaTime);
        }
        else
        {
            // At Speed_Forward 18 and 60 fps the handle moves 0.3 units per frame, so a 0.1 unit
            // pull returns in one frame.
            m_posZ_current = Mathf.MoveTowards(m_posZ_current, m_posZ_forward, Speed_Forward * Time.deltaTime);
        }

        m_posZ_current = Mathf.Clamp(m_posZ_current, min, max);

        Vector3 finalPos = transform.localPosition;
        finalPos.z = m_posZ_current;
        transform.localPosition = finalPos;

        // Fraction of travel from forward: with forward 0, rear -0.1 and current -0.05 it gives
        // 0.5.
        float tNormalized = Mathf.InverseLerp(m_posZ_forward, m_posZ_rear, m_posZ_current);

        if (Bolt != null && IsHeld)
        {
            // The bolt receives the position only while the handle is held; release is reported
            // once by EndInteraction.
            Bolt.UpdateHandleHeldState(true, tNormalized);
        }

        // Within 0.002 units of an end counts as being at that end; anything between is Mid.
        if (Mathf.Abs(m_posZ_current - m_posZ_forward) < 0.002f)
        {
            m_curPos = HandlePositionState.Forward;
        }
        else if (Mathf.Abs(m_posZ_current - m_posZ_rear) < 0.002f)
        {
            m_curPos = HandlePositionState.Rear;
        }
        else
        {
            m_curPos = HandlePositionState.Mid;
        }

        if (m_curPos == HandlePositionState.Rear && m_lastPos != HandlePositionState.Rear)
        {
            if (!m_hasReachedRear)
            {
                m_hasReachedRear = true;
                if (Weapon != null)
                {
                    Weapon.PlayAudioEvent(FirearmAudioEventType.HandleBack, 1f);
                }
                if (EnableDebugLogging) Debug.Log("[AttachableClosedBoltHandle] Handle reached rear.");
            }
        }

        // Unlike HandleBack, HandleForward plays on every arrival at forward, including the spring
        // return after release.
        if (m_curPos == HandlePositionState.Forward && m_lastPos != HandlePositionState.Forward)
        {
            if (Weapon != null)
            {
                Weapon.PlayAudioEvent(FirearmAudioEventType.HandleForward, 1f);
            }
            if (EnableDebugLogging) Debug.Log("[AttachableClosedBoltHandle] Handle arrived at forward battery.");
        }

        // Must run last so the next frame compares against this frame's state.
        m_lastPos = m_curPos;
    }

    private Vector3 GetClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 lineSegment = b - a;
        float sqrLength = lineSegment.sqrMagnitude;
        // If both markers coincide, for instance both missing so both are the handle's own
        // position, a is returned instead of dividing by near zero.
        if (sqrLength < 1e-6f) return a;

        // Projection fraction along a to b, divided by the squared length: with a at Z 0, b at Z
        // -0.1 and the hand at Z -0.03 it is 0.003 / 0.01 = 0.3, a point 0.03 back; clamping keeps
        // it on the segment.
        float clampedT = Vector3.Dot(point - a, lineSegment) / sqrLength;
        clampedT = Mathf.Clamp01(clampedT);

        return a + lineSegment * clampedT;
    }
}
