/*
 * Moves a bolt along its local Z axis between forward, sear-lock and rear stops, driven by the
 * hand, a charging handle, a spring or a firing impulse. Awake caches the Z stops and the start
 * state. UpdateBolt steps the bolt by one frame of Time.deltaTime, so it is meant to be called
 * once per frame. It sorts the new Z into a BoltPos and compares it with LastPos to trigger
 * chambering, firing, ejection and sounds on the receiver. The rotating safety is steered in
 * UpdateInteraction, snapped to a stop on release, and freezes the bolt behind the safety catch.
 */
using FistVR;
using System;
using System.Linq;
using UnityEngine;

public class AttachableOpenBoltReceiverBolt : FVRInteractiveObject
{

    /// <summary>
    /// Values run front to back, so UpdateBolt uses &lt; and &gt;= on them to tell whether the bolt
    /// is ahead of or behind the sear lock.
    /// </summary>
    public enum BoltPos : int
    {
        Forward = 0,
        ForwardToMid = 1,
        Locked = 2,
        LockedToRear = 3,
        Rear = 4,
    }

    [Header("Component Connections")]
    [Tooltip("Reference to the parent attachable open bolt weapon.")]
    public AttachableOpenBoltWeapon Receiver;

    [Header("Travel Limit Points")]
    [Tooltip("Transform marking the bolt's forward battery position.")]
    public Transform Point_Bolt_Forward;
    [Tooltip("Transform marking the bolt's rearward sear lock position.")]
    public Transform Point_Bolt_LockPoint;
    [Tooltip("Transform marking the bolt's maximum rearward recoil travel.")]
    public Transform Point_Bolt_Rear;
    [Tooltip("Point along the receiver where the safety notch is cut.")]
    public Transform Point_Bolt_SafetyCatch;
    [Tooltip("Z position forward of which the bolt cannot be rotated.")]
    public Transform Point_Bolt_SafetyRotLimit;

    public BoltPos CurPos;
    public BoltPos LastPos;

    /// <summary>
    /// Signed speed in units per second: positive moves toward m_boltZ_forward, negative is the
    /// rearward recoil set by ImpartFiringImpulse.
    /// </summary>
    private float m_curBoltSpeed;
    /// <summary>
    /// The Z values below are local Z and are cached in Awake; the code assumes forward &gt; lock
    /// &gt; rear.
    /// </summary>
    private float m_boltZ_current;
    /// <summary>
    /// Updated only while the hand or charging handle holds the bolt, so it keeps its last value
    /// otherwise.
    /// </summary>
    private float m_boltZ_heldTarget;
    private float m_boltZ_forward;
    private float m_boltZ_lock;
    private float m_boltZ_rear;
    private float m_boltZ_safetyCatch;
    private float m_boltZ_safetyrotLimit;
    private bool m_hasSafetyCatch;
    private float m_currentBoltRot;
    private bool m_isChargingHandleHeld;
    /// <summary>
    /// Pull fraction where 0 maps to the forward stop and 1 to the rear stop in UpdateBolt.
    /// </summary>
    private float m_chargingHandleLerp;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Safety Catch Notch Config")]
    [Tooltip("Enables twisting the bolt handle into a safety notch (Sten / Grease Gun style).")]
    public bool UsesRotatingSafety = true;
    [Tooltip("Inverts the hand twist direction for safety rotation. Useful if the model is rotated 180 degrees or mounted upside down.")]
    public bool InvertSafetyRotation = false;
    [Tooltip("Angular offset in degrees added to the raw hand twist angle before clamping.")]
    public float BaseRotOffset = 0f;
    [Tooltip("Local Z-axis rotation angle in normal firing position.")]
    public float BoltRot_Standard = 0f;
    [Tooltip("Local Z-axis rotation angle when twisted into the safe notch.")]
    public float BoltRot_Safe = -45f;
    [Tooltip("Rotational tolerance to engage the safety notch.")]
    public float BoltRot_SlipDistance = 5f;

    [Header("Bolt Movement Speeds")]
    [Tooltip("Forward speed under main spring tension.")]
    public float BoltSpeed_Forward = 6f;
    [Tooltip("Rearward recoil impulse speed upon firing.")]
    public float BoltSpeed_Rearward = -8f;
    [Tooltip("Speed when following physical VR hand movement.")]
    public float BoltSpeed_Held = 25f;
    [Tooltip("Spring acceleration rate.")]
    public float BoltSpringStiffness = 50f;

    [Tooltip("If true, the bolt locks back when an empty magazine follower stops it.")]
    public bool HasLastRoundBoltHoldOpen = false;
    [Tooltip("If true, the weapon spawns with the bolt cocked back onto the sear, ready to fire.")]
    public bool SpawnsCocked = true;

    public override void Awake()
    {
        base.Awake();

        if (Receiver == null)
        {
            // When the field is not assigned, the nearest AttachableOpenBoltWeapon up the
            // hierarchy is used.
            Receiver = GetComponentInParent<AttachableOpenBoltWeapon>();
        }

        if (Point_Bolt_Forward != null)
            m_boltZ_forward = Point_Bolt_Forward.localPosition.z;
        else
            m_boltZ_forward = transform.localPosition.z;

        // Without markers the lock point sits 0.05 and the rear 0.08 behind forward, which keeps
        // the forward > lock > rear order that UpdateBolt's classification relies on.
        if (Point_Bolt_LockPoint != null)
            m_boltZ_lock = Point_Bolt_LockPoint.localPosition.z;
        else
            m_boltZ_lock = m_boltZ_forward - 0.05f;

        if (Point_Bolt_Rear != null)
            m_boltZ_rear = Point_Bolt_Rear.localPosition.z;
        else
            m_boltZ_rear = m_boltZ_forward - 0.08f;

        // The safety needs both the flag and the catch marker; otherwise m_hasSafetyCatch stays
        // false and all rotation code is skipped.
        if (Point_Bolt_SafetyCatch != null && UsesRotatingSafety)
        {
            m_boltZ_safetyCatch = Point_Bolt_SafetyCatch.localPosition.z;
            if (Point_Bolt_SafetyRotLimit != null)
                m_boltZ_safetyrotLimit = Point_Bolt_SafetyRotLimit.localPosition.z;
            else
                m_boltZ_safetyrotLimit = m_boltZ_safetyCatch + 0.01f;

            m_hasSafetyCatch = true;
            m_currentBoltRot = BoltRot_Standard;
        }

        if (SpawnsCocked)
        {
            // Setting both CurPos and LastPos to Locked means the first UpdateBolt sees no
            // transition, so no catch or eject event fires at spawn.
            m_boltZ_current = m_boltZ_lock;
            CurPos = BoltPos.Locked;
            LastPos = BoltPos.Locked;
            
            // Engage the sear so the weapon spawns ready to fire.
            if (Receiver != null)
            {
                Receiver.EngageSeer();
            }
        }
        else
        {
            m_boltZ_current = m_boltZ_forward;
            CurPos = BoltPos.Forward;
            LastPos = BoltPos.Forward;
        }

        // Only Z is written, so the bolt keeps its authored X and Y.
        Vector3 p = transform.localPosition;
        p.z = m_boltZ_current;
        transform.localPosition = p;
    }

    /// <summary>
    /// UpdateBolt reads the fraction on its next call to set the held target.
    /// </summary>
    public void ChargingHandleHeld(float l)
    {
        m_isChargingHandleHeld = true;
        m_chargingHandleLerp = l;
    }

    public void ChargingHandleReleased()
    {
        m_isChargingHandleHeld = false;
        m_chargingHandleLerp = 0f;
    }

    /// <summary>
    /// InverseLerp clamps to 0..1: with forward 0 and lock -0.05, a bolt at -0.025 gives 0.5.
    /// </summary>
    public float GetBoltLerpBetweenLockAndFore()
    {
        return Mathf.InverseLerp(m_boltZ_lock, m_boltZ_forward, m_boltZ_current);
    }

    public void ImpartFiringImpulse()
    {
        // This only sets the speed. The spring leaves a negative speed alone while CurPos is ahead
        // of Locked, so the bolt travels back freely.
        m_curBoltSpeed = BoltSpeed_Rearward;
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (m_hasSafetyCatch && Receiver != null)
        {
            // Near battery the handle cannot be turned; twisting works only behind the rotation
            // limit.
            if (m_boltZ_current < m_boltZ_safetyrotLimit)
            {
                Vector3 handDir = hand.Input.Pos - transform.position;
                // The hand offset is flattened onto the plane across the bolt axis, which gives a
                // direction around the bolt measured against the receiver's up.
                handDir = Vector3.ProjectOnPlane(handDir, transform.forward).normalized;

                Vector3 localUp = Receiver.transform.up;
                float crossTerm = Vector3.Dot(transform.forward, Vector3.Cross(localUp, handDir));
                if (InvertSafetyRotation)
                {
                    crossTerm = -crossTerm;
                }

                // Atan2 of the cross term and the dot term gives a signed angle from -180 to 180.
                // With defaults of 0 and -45, a hand at -60 clamps to -45.
                float angle = Mathf.Atan2(crossTerm, Vector3.Dot(localUp, handDir)) * Mathf.Rad2Deg;
                angle += BaseRotOffset;
                angle = Mathf.Clamp(angle, Mathf.Min(BoltRot_Standard, BoltRot_Safe), Mathf.Max(BoltRot_Standard, BoltRot_Safe));

                m_currentBoltRot = angle;
                transform.localEulerAngles = new Vector3(0f, 0f, m_currentBoltRot);
            }
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);

        if (m_hasSafetyCatch)
        {
            // The rotation snaps to the nearer stop. With 0 and -45, a rotation of -30 gives
            // InverseLerp 0.333, which is ≤ 0.5 and selects -45.
            float safeVal = Mathf.InverseLerp(Mathf.Min(BoltRot_Standard, BoltRot_Safe), Mathf.Max(BoltRot_Standard, BoltRot_Safe), m_currentBoltRot);
            if (safeVal <= 0.5f)
                m_currentBoltRot = Mathf.Min(BoltRot_Standard, BoltRot_Safe);
            else
                m_currentBoltRot = Mathf.Max(BoltRot_Standard, BoltRot_Safe);

            transform.localEulerAngles = new Vector3(0f, 0f, m_currentBoltRot);
        }
    }

    public void UpdateBolt()
    {
        bool isManual = IsHeld || m_isChargingHandleHeld;

        if (IsHeld && Receiver != null && m_hand != null)
        {
            Vector3 worldForward = (Point_Bolt_Forward != null) ? Point_Bolt_Forward.position : transform.position;
            Vector3 worldRear = (Point_Bolt_Rear != null) ? Point_Bolt_Rear.position : transform.position;

            // The hand is projected onto the forward–rear segment, and its Z in receiver space
            // becomes the target.
            Vector3 closestPtWorld = GetClosestPointOnSegment(worldForward, worldRear, m_hand.Input.Pos);
            m_boltZ_heldTarget = Receiver.transform.InverseTransformPoint(closestPtWorld).z;
        }
        else if (m_isChargingHandleHeld)
        {
            m_boltZ_heldTarget = Mathf.Lerp(m_boltZ_forward, m_boltZ_rear, m_chargingHandleLerp);
        }

        // x is the rearmost and y the foremost allowed Z; by default the bolt can travel the full
        // rail.
        Vector2 zLimits = new Vector2(m_boltZ_rear, m_boltZ_forward);

        // With the catch engaged and the bolt at or behind the lock, forward travel stops at the
        // lock point, which is how the sear holds the bolt open.
        if (m_boltZ_current <= m_boltZ_lock && Receiver != null && Receiver.IsBoltCatchEngaged())
        {
            zLimits = new Vector2(m_boltZ_rear, m_boltZ_lock);
        }

        bool safetyCatchEngaged = false;
        if (m_hasSafetyCatch)
        {
            // Snapping every unheld frame keeps the angle exactly on one of the two stops.
            if (!IsHeld && !m_isChargingHandleHeld)
            {
                float safeVal = Mathf.InverseLerp(Mathf.Min(BoltRot_Standard, BoltRot_Safe), Mathf.Max(BoltRot_Standard, BoltRot_Safe), m_currentBoltRot);
                if (safeVal <= 0.5f)
                    m_currentBoltRot = Mathf.Min(BoltRot_Standard, BoltRot_Safe);
                else
                    m_currentBoltRot = Mathf.Max(BoltRot_Standard, BoltRot_Safe);

                transform.localEulerAngles = new Vector3(0f, 0f, m_currentBoltRot);
            }

            // Within BoltRot_SlipDistance of the safe angle, the forward limit moves to the safety
            // catch and the bolt is frozen. This replaces any bolt-catch limit set above.
            float distToSafeNotch = Mathf.Abs(m_currentBoltRot - BoltRot_Safe);
            if (distToSafeNotch < BoltRot_SlipDistance)
            {
                zLimits = new Vector2(m_boltZ_rear, m_boltZ_safetyCatch);
                safetyCatchEngaged = true;
            }
        }

        // Manual control and the safety zero the speed, so a released bolt starts from rest. The
        // spring accelerates only forward-moving bolts or bolts at or behind Locked. At 90 fps
        // with stiffness 50, a speed of -8 gains about 0.56 per frame.
        if (isManual || safetyCatchEngaged)
            m_curBoltSpeed = 0f;
        else if (m_curBoltSpeed >= 0f || CurPos >= BoltPos.Locked)
            m_curBoltSpeed = Mathf.MoveTowards(m_curBoltSpeed, BoltSpeed_Forward, Time.deltaTime * BoltSpringStiffness);

        float targetBoltZ = m_boltZ_current;
        if (isManual)
        {
            // Capped at BoltSpeed_Held per second: 25 × 1/90 ≈ 0.28 per frame, so a fast hand is
            // followed over several frames.
            targetBoltZ = Mathf.MoveTowards(m_boltZ_current, m_boltZ_heldTarget, BoltSpeed_Held * Time.deltaTime);
        }
        else if (!safetyCatchEngaged)
        {
            targetBoltZ = m_boltZ_current + m_curBoltSpeed * Time.deltaTime;
        }

        // Reaching a limit does not zero m_curBoltSpeed; the clamp alone holds the bolt at a stop.
        targetBoltZ = Mathf.Clamp(targetBoltZ, zLimits.x, zLimits.y);

        if (Mathf.Abs(targetBoltZ - m_boltZ_current) > 0.0001f)
        {
            m_boltZ_current = targetBoltZ;
            Vector3 p = transform.localPosition;
            p.z = m_boltZ_current;
            transform.localPosition = p;
        }

        // A bolt within 0.002 of a stop counts as at that stop. Between stops, the zone depends on
        // which side of the lock the bolt is.
        if (Mathf.Abs(m_boltZ_current - m_boltZ_forward) < 0.002f)
            CurPos = BoltPos.Forward;
        else if (Mathf.Abs(m_boltZ_current - m_boltZ_lock) < 0.002f)
            CurPos = BoltPos.Locked;
        else if (Mathf.Abs(m_boltZ_current - m_boltZ_rear) < 0.002f)
            CurPos = BoltPos.Rear;
        else if (m_boltZ_current > m_boltZ_lock)
            CurPos = BoltPos.ForwardToMid;
        else
            CurPos = BoltPos.LockedToRear;

        // Event Travel & Action Trigger Checks
        if (CurPos == BoltPos.Rear && LastPos != BoltPos.Rear)
        {
            BoltEvent_BoltSmackRear();
        }

        if (CurPos == BoltPos.Locked && LastPos != BoltPos.Locked)
        {
            BoltEvent_BoltCaught();
        }

        // Fires once per rearward stroke, when the bolt first reaches or passes the lock point.
        if (CurPos >= BoltPos.Locked && LastPos < BoltPos.Locked)
        {
            BoltEvent_EjectRound();
        }

        // Fires when the bolt moves from Locked or further back to anywhere ahead of the lock.
        if (CurPos < BoltPos.Locked && LastPos > BoltPos.ForwardToMid)
        {
            BoltEvent_BeginChambering();
        }

        if (CurPos == BoltPos.Forward && LastPos != BoltPos.Forward)
        {
            BoltEvent_ArriveAtFore();
        }

        LastPos = CurPos;
    }

    private void BoltEvent_ArriveAtFore()
    {
        if (Receiver != null)
        {
            // Chambering and then firing at once gives the open-bolt cycle. If Fire reports a
            // shot, the firing impulse sends the bolt rearward again.
            Receiver.ChamberRound();

            bool roundFired = Receiver.Fire(false);
            if (roundFired)
            {
                ImpartFiringImpulse();
            }

            if (IsHeld || m_isChargingHandleHeld)
            {
                Receiver.PlayAudioEvent(FirearmAudioEventType.BoltSlideForwardHeld, 1f);
            }
            else
            {
                Receiver.PlayAudioEvent(FirearmAudioEventType.BoltSlideForward, 1f);
            }
        }
    }

    private void BoltEvent_BoltCaught()
    {
        // A forward stroke can land within the lock tolerance while passing, so the catch sound
        // plays only when the catch is engaged.
        if (Receiver != null && Receiver.IsBoltCatchEngaged())
        {
            Receiver.PlayAudioEvent(FirearmAudioEventType.CatchOnSmack, 1f);
        }
    }

    private void BoltEvent_EjectRound()
    {
        if (Receiver != null)
        {
            Receiver.EjectExtractedRound();
            Receiver.PlayAudioEvent(FirearmAudioEventType.ChamberManual, 1f);
        }
    }

    private void BoltEvent_BeginChambering()
    {
        if (Receiver != null)
        {
            Receiver.BeginChamberingRound();
        }
    }

    private void BoltEvent_BoltSmackRear()
    {
        if (Receiver != null)
        {
            if (IsHeld || m_isChargingHandleHeld)
            {
                Receiver.PlayAudioEvent(FirearmAudioEventType.BoltSlideBackHeld, 1f);
            }
            else
            {
                Receiver.PlayAudioEvent(FirearmAudioEventType.BoltSlideBack, 1f);
            }
        }
    }

    private Vector3 GetClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 ab = b - a;
        float sqMag = ab.sqrMagnitude;
        // If both ends are the same point, for example when both markers fall back to the bolt
        // position, a is returned to avoid dividing by zero.
        if (sqMag < 0.000001f)
            return a;

        // With a=(0,0,0), b=(0,0,-0.1) and a point at (0.02,0,-0.03), t=0.003/0.01=0.3, which
        // returns (0,0,-0.03).
        float t = Vector3.Dot(point - a, ab) / sqMag;
        t = Mathf.Clamp01(t);
        return a + ab * t;
    }
}
