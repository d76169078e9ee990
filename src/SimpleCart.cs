/*
 * Drives a pushable cart from the hands on its handles instead of from direct grabbing. Handles
 * register and drop grabs through OnHandleGrabBegin and OnHandleGrabEnd. Each physics step,
 * FVRFixedUpdate reads how far each hand leads its handle, adds the player's own forward movement,
 * and sets a smoothed forward speed and a yaw rate directly on the rigidbody. Sideways velocity is
 * damped, the body is torqued upright unless it is in wheelbarrow mode, and casters and wheels are
 * rotated to match the motion. The body is grabbable only when tipped past a threshold, and
 * collisions are passed on to the tripod mount.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

public class SimpleCart : FVRPhysicalObject
{
    [Header("Mount Integration")]
    [Tooltip("Optional reference to the CartTripodMount component. Automatically found in children if unassigned.")]
    public CartTripodMount TripodMount;

    [Header("Casters & Wheels")]
    [Tooltip("List of swivel casters that turn left/right and roll (like shopping cart front wheels).")]
    public SwivelCaster[] SwivelCasters;
    [Tooltip("Optional list of fixed-axis wheels that only spin forward/back without swiveling.")]
    public Transform[] FixedRollingWheels;

    [Header("Native H3 Audio")]
    [Tooltip("Optional H3 AudioEvent played periodically while rolling.")]
    public AudioEvent RollingAudioEvent;

    [Header("Movement Dynamics")]
    [Tooltip("Maximum forward and backward rolling speed.")]
    public float MaxMoveSpeed = 4.0f;
    [Tooltip("Steering turn speed in degrees per second.")]
    public float TurnSpeed = 60.0f;
    [Tooltip("Responsiveness to hand physical lead ahead of handles.")]
    public float PushResponsiveness = 10.0f;
    [Tooltip("Acceleration responsiveness when starting or stopping.")]
    public float Acceleration = 12.0f;
    [Tooltip("Damping factor that eliminates sideways sliding/drifting like wheels on rails.")]
    public float AntiDriftFriction = 20.0f;

    [Header("Stability & Anti-Flip")]
    [Tooltip("Vertical center of mass offset. Lowering this to axle level physically prevents the cart from flipping.")]
    public float CenterOfMassYOffset = -0.35f;
    [Tooltip("Upright stabilization strength that keeps the cart planted on its 4 wheels.")]
    public float UprightStabilizationStrength = 35.0f;

    [Header("Righting & Recovery")]
    [Tooltip("Allows grabbing the cart body directly only when flipped over onto its side or upside-down.")]
    public bool AllowBodyGrabWhenFlipped = true;
    [Tooltip("Tilt angle in degrees beyond which the cart is considered flipped and can be grabbed directly to right it.")]
    public float FlippedAngleThreshold = 45f;

    [Header("Wheelbarrow / Tilt Mode")]
    [Tooltip("If enabled, cart acts as a wheelbarrow: resting on legs brakes movement; lifting handles allows rolling. Keep false for shopping carts.")]
    public bool IsWheelbarrow = false;
    [Tooltip("Minimum lift angle in degrees from resting to disengage the parking brake.")]
    public float MinLiftAngle = 8.0f;
    [Tooltip("Linear drag applied when resting parked on support legs.")]
    public float RestingBrakeDrag = 20.0f;

    [Tooltip("Radius of the rolling wheels in meters for accurate rotational speed.")]
    public float WheelRadius = 0.08f;
    [Tooltip("Speed at which the swivel casters turn to align with the cart's movement heading.")]
    public float CasterSwivelSpeed = 14.0f;

    [System.Serializable]
    public class SwivelCaster
    {
        [Tooltip("The vertical bracket/pin transform that swivels left and right to face movement direction.")]
        public Transform SwivelPivot;
        [Tooltip("The child wheel mesh that spins around its local X-axis.")]
        public Transform RollingWheel;
    }

    public class ActiveGrabInfo
    {
        public SimpleCartHandle Handle;
        public FVRViveHand Hand;
    }

    /// <summary>
    /// One entry per hand on a handle, kept in the order the grabs arrived; FVRFixedUpdate reads
    /// only the first two.
    /// </summary>
    private List<ActiveGrabInfo> m_activeGrabs;
    /// <summary>
    /// The drag saved at Awake, so that wheelbarrow mode can switch between it and the brake drag.
    /// </summary>
    private float m_originalDrag;
    private float m_audioRollingTimer = 0f;
    /// <summary>
    /// The forward speed actually applied, in m/s, ramped toward the target at Acceleration per
    /// second.
    /// </summary>
    private float m_smoothedSpeed = 0f;

    public override void Awake()
    {
        base.Awake();
        Size = FVRPhysicalObjectSize.CantCarryBig;
        m_activeGrabs = new List<ActiveGrabInfo>();
        m_smoothedSpeed = 0f;
        m_audioRollingTimer = 0f;

        if (RootRigidbody != null)
        {
            m_originalDrag = RootRigidbody.drag;
            // Moves the centre of mass down by the offset (−0.35 m by default) along local Y,
            // which makes tipping harder.
            RootRigidbody.centerOfMass = new Vector3(0f, CenterOfMassYOffset, 0f);
        }

        if (TripodMount == null)
        {
            TripodMount = GetComponentInChildren<CartTripodMount>();
        }
    }

    public override bool IsInteractable()
    {
        if (AllowBodyGrabWhenFlipped)
        {
            // Tilt is the angle between world up and the cart's up: 0 upright, 90 on its side, 180
            // upside down. Below the threshold this returns false, so normally only the handles
            // can be grabbed.
            float angle = Vector3.Angle(Vector3.up, transform.up);
            if (angle >= FlippedAngleThreshold) return base.IsInteractable();
        }
        return false;
    }

    public override void OnCollisionEnter(Collision col)
    {
        base.OnCollisionEnter(col);
        if (TripodMount != null)
        {
            // Every collision is offered to the mount, which filters for contacts on its own mount
            // collider.
            TripodMount.CheckMountCollision(col);
        }
    }

    public override void FVRFixedUpdate()
    {
        if (RootRigidbody == null) return;

        float currentTiltAngle = Vector3.Angle(Vector3.up, transform.up);
        // While the cart is flipped and held by its body, ordinary physical-object handling runs
        // and steering and stabilization are skipped, so the player can right it.
        if (currentTiltAngle >= FlippedAngleThreshold && IsHeld)
        {
            base.FVRFixedUpdate();
            return;
        }

        bool isLifted = true;
        if (IsWheelbarrow)
        {
            // In wheelbarrow mode tilt acts as a brake: below MinLiftAngle (8° by default) the
            // cart rests on its legs, takes RestingBrakeDrag, and counts as not lifted.
            isLifted = currentTiltAngle >= MinLiftAngle;
            RootRigidbody.drag = !isLifted ? RestingBrakeDrag : m_originalDrag;
        }
        else
        {
            ApplyUprightStabilization();
        }

        // With no hands on the handles or the brake engaged, speed decays at 1.5 × Acceleration
        // (18 m/s² by default), while drift damping and wheel visuals keep running.
        if (m_activeGrabs.Count == 0 || !isLifted)
        {
            m_smoothedSpeed = Mathf.MoveTowards(m_smoothedSpeed, 0f, Acceleration * 1.5f * Time.fixedDeltaTime);
            ApplyAntiDrift();
            UpdateWheelAndCasterVisuals();
            return;
        }

        float targetMoveSpeed = 0f;
        float targetTurnSpeed = 0f;

        float currentForwardVel = 0f;
        if (GM.CurrentMovementManager != null)
        {
            Vector3 filteredVel = GM.CurrentMovementManager.GetFilteredVel();
            // The player's locomotion velocity along the cart's forward is added, so the cart
            // keeps pace when the player walks with it.
            currentForwardVel = Vector3.Dot(filteredVel, transform.forward);
        }

        if (m_activeGrabs.Count >= 2)
        {
            ActiveGrabInfo g1 = m_activeGrabs[0];
            ActiveGrabInfo g2 = m_activeGrabs[1];
            // Left and right come from the handles' local x, so they do not depend on which hand
            // grabbed first.
            ActiveGrabInfo leftGrab = (g1.Handle.transform.localPosition.x < g2.Handle.transform.localPosition.x) ? g1 : g2;
            ActiveGrabInfo rightGrab = (leftGrab == g1) ? g2 : g1;

            // Each displacement is how far a hand sits from its handle; a hand ahead of its handle
            // gives a positive forward lead.
            Vector3 leftDisplacement = leftGrab.Hand.Input.Pos - leftGrab.Handle.transform.position;
            Vector3 rightDisplacement = rightGrab.Hand.Input.Pos - rightGrab.Handle.transform.position;

            float leftFwd = Vector3.Dot(leftDisplacement, transform.forward);
            float rightFwd = Vector3.Dot(rightDisplacement, transform.forward);
            float avgFwd = (leftFwd + rightFwd) * 0.5f;

            // Example: both hands leading by 0.1 m, with PushResponsiveness 10 and no walking,
            // gives a target of 1 m/s.
            targetMoveSpeed = currentForwardVel + (avgFwd * PushResponsiveness);

            float diffFwd = leftFwd - rightFwd;
            // Uneven pushing steers: the left hand 0.1 m further ahead than the right gives 0.1 ×
            // 60 × 3.5 = 21°/s of positive yaw, turning the cart to the right.
            targetTurnSpeed = diffFwd * TurnSpeed * 3.5f;
        }
        else
        {
            ActiveGrabInfo gSingle = m_activeGrabs[0];
            // With one hand, sideways offset steers instead of a push difference: 0.1 m to the
            // cart's right gives 0.1 × 60 × 2.5 = 15°/s.
            Vector3 singleDisplacement = gSingle.Hand.Input.Pos - gSingle.Handle.transform.position;

            float singleFwd = Vector3.Dot(singleDisplacement, transform.forward);
            targetMoveSpeed = currentForwardVel + (singleFwd * PushResponsiveness);

            float singleSide = Vector3.Dot(singleDisplacement, transform.right);
            targetTurnSpeed = singleSide * TurnSpeed * 2.5f;
        }

        // The speed target is limited to ±MaxMoveSpeed and the turn rate to ±TurnSpeed degrees per
        // second.
        targetMoveSpeed = Mathf.Clamp(targetMoveSpeed, -MaxMoveSpeed, MaxMoveSpeed);
        targetTurnSpeed = Mathf.Clamp(targetTurnSpeed, -TurnSpeed, TurnSpeed);

        m_smoothedSpeed = Mathf.MoveTowards(m_smoothedSpeed, targetMoveSpeed, Acceleration * Time.fixedDeltaTime);

        Vector3 rollingVel = transform.forward * m_smoothedSpeed;
        // Horizontal velocity is replaced by the cart-forward speed, while vertical velocity is
        // kept so gravity and ground contact still act.
        Vector3 currentVertVel = new Vector3(0f, RootRigidbody.velocity.y, 0f);
        RootRigidbody.velocity = rollingVel + currentVertVel;

        ApplyAntiDrift();

        // Only the yaw rate is driven; pitch and roll angular velocity stay with the stabilizer
        // and physics. The change per step is capped at TurnSpeed × fixedDeltaTime.
        Vector3 targetAngVel = new Vector3(RootRigidbody.angularVelocity.x, targetTurnSpeed * Mathf.Deg2Rad, RootRigidbody.angularVelocity.z);
        RootRigidbody.angularVelocity = Vector3.MoveTowards(RootRigidbody.angularVelocity, targetAngVel, TurnSpeed * Time.fixedDeltaTime);

        UpdateWheelAndCasterVisuals();
        UpdateRollingAudio();
    }

    private void ApplyAntiDrift()
    {
        // Eliminates sideways physics drifting to keep the cart tracking in a straight line like wheels on rails
        Vector3 sideVel = Vector3.Project(RootRigidbody.velocity, transform.right);
        // With a 0.02 s step and the default 20, 40% of sideways speed is removed each step;
        // Clamp01 caps the removal at the full sideways speed.
        RootRigidbody.velocity -= sideVel * Mathf.Clamp01(Time.fixedDeltaTime * AntiDriftFriction);
    }

    private void ApplyUprightStabilization()
    {
        // Predicts where up will point shortly by rotating it by a tenth of the angular velocity,
        // which damps overshoot; the cross product with world up gives the axis back toward
        // upright.
        Vector3 whatIsUp = Quaternion.AngleAxis(RootRigidbody.angularVelocity.magnitude * Mathf.Rad2Deg * 0.1f, RootRigidbody.angularVelocity) * transform.up;
        Vector3 rotToUpright = Vector3.Cross(whatIsUp, Vector3.up);
        // Removing the yaw part keeps stabilization from fighting the steering.
        rotToUpright.y = 0f;
        // The strength is squared, so the default of 35 scales the torque by 1225;
        // ForceMode.Acceleration ignores the body's mass.
        RootRigidbody.AddTorque(rotToUpright * UprightStabilizationStrength * UprightStabilizationStrength, ForceMode.Acceleration);
    }

    private void UpdateWheelAndCasterVisuals()
    {
        // Returns early when the radius is 0.01 m or less, keeping the spin divisor away from
        // zero.
        if (RootRigidbody == null || WheelRadius <= 0.01f) return;

        if (SwivelCasters != null && SwivelCasters.Length > 0)
        {
            for (int i = 0; i < SwivelCasters.Length; i++)
            {
                SwivelCaster caster = SwivelCasters[i];
                if (caster == null || caster.SwivelPivot == null) continue;

                // Velocity at each caster's pivot includes the body's rotation, so casters at
                // different points around the turning centre point in different directions.
                Vector3 pointVel = RootRigidbody.GetPointVelocity(caster.SwivelPivot.position);
                Vector3 localVel = transform.InverseTransformDirection(pointVel);
                localVel.y = 0f;

                // Below about 0.14 m/s, a caster keeps its last heading rather than swinging
                // around on small velocities.
                if (localVel.sqrMagnitude > 0.02f)
                {
                    Vector3 targetWorldVel = transform.TransformDirection(localVel);
                    Quaternion targetRot = Quaternion.LookRotation(targetWorldVel, transform.up);
                    // Each step moves dt × CasterSwivelSpeed of the remaining angle; with a 0.02 s
                    // step and 14, that is 28%.
                    caster.SwivelPivot.rotation = Quaternion.Slerp(caster.SwivelPivot.rotation, targetRot, Time.fixedDeltaTime * CasterSwivelSpeed);
                }

                if (caster.RollingWheel != null)
                {
                    float localForwardVel = Vector3.Dot(pointVel, caster.SwivelPivot.forward);
                    // Spin is the distance travelled divided by the circumference, in degrees. At
                    // 1 m/s with radius 0.08 m, the circumference is about 0.503 m, so the wheel
                    // turns about 716°/s, or 14.3° per 0.02 s step.
                    float spinDegrees = (localForwardVel / (2f * Mathf.PI * WheelRadius)) * 360f * Time.fixedDeltaTime;
                    caster.RollingWheel.Rotate(spinDegrees, 0f, 0f, Space.Self);
                }
            }
        }

        if (FixedRollingWheels != null && FixedRollingWheels.Length > 0)
        {
            // All fixed wheels share the body's forward speed, so they spin in step.
            float bodyForwardVel = Vector3.Dot(RootRigidbody.velocity, transform.forward);
            float spinDegrees = (bodyForwardVel / (2f * Mathf.PI * WheelRadius)) * 360f * Time.fixedDeltaTime;
            for (int i = 0; i < FixedRollingWheels.Length; i++)
            {
                if (FixedRollingWheels[i] != null)
                {
                    FixedRollingWheels[i].Rotate(spinDegrees, 0f, 0f, Space.Self);
                }
            }
        }
    }

    private void UpdateRollingAudio()
    {
        if (RollingAudioEvent == null) return;
        float currentSpeed = Mathf.Abs(m_smoothedSpeed);
        // The sound plays only while hands are on the handles and the speed exceeds 0.2 m/s.
        if (currentSpeed > 0.2f && m_activeGrabs.Count > 0)
        {
            m_audioRollingTimer -= Time.fixedDeltaTime;
            if (m_audioRollingTimer <= 0f)
            {
                // The interval shrinks as speed rises: 0.5 − 0.08 × speed, clamped to 0.15–0.5 s,
                // giving 0.34 s at 2 m/s and 0.18 s at 4 m/s.
                m_audioRollingTimer = Mathf.Clamp(0.5f - (currentSpeed * 0.08f), 0.15f, 0.5f);
                SM.PlayGenericSound(RollingAudioEvent, transform.position);
            }
        }
    }

    public void OnHandleGrabBegin(SimpleCartHandle handle, FVRViveHand hand)
    {
        ActiveGrabInfo info = new ActiveGrabInfo();
        info.Handle = handle;
        info.Hand = hand;
        m_activeGrabs.Add(info);
    }

    public void OnHandleGrabUpdate(SimpleCartHandle handle, FVRViveHand hand)
    {
        // Processed in FVRFixedUpdate
    }

    public void OnHandleGrabEnd(SimpleCartHandle handle, FVRViveHand hand)
    {
        // Iterating backwards keeps RemoveAt from skipping entries; any entry matching either the
        // handle or the hand is dropped.
        for (int i = m_activeGrabs.Count - 1; i >= 0; i--)
        {
            if (m_activeGrabs[i].Handle == handle || m_activeGrabs[i].Hand == hand)
            {
                m_activeGrabs.RemoveAt(i);
            }
        }
    }
}

/// <summary>
/// A handle interaction that reports grab begin and end to its cart, which does the actual
/// movement.
/// </summary>
public class SimpleCartHandle : FVRInteractiveObject
{
    [Tooltip("Reference to the parent SimpleCart script. If null, automatically found in parent.")]
    public SimpleCart Cart;

    private SimpleCart m_cart;

    public override void Awake()
    {
        base.Awake();
        // Uses the assigned cart if set, otherwise the nearest SimpleCart on this object or its
        // parents.
        m_cart = (Cart != null) ? Cart : GetComponentInParent<SimpleCart>();
        EndInteractionIfDistant = true;
        EndInteractionDistance = 0.65f;
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        if (m_cart != null)
        {
            m_cart.OnHandleGrabBegin(this, hand);
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);
        if (m_cart != null)
        {
            m_cart.OnHandleGrabUpdate(this, hand);
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        if (m_cart != null)
        {
            m_cart.OnHandleGrabEnd(this, hand);
        }
        base.EndInteraction(hand);
    }

    /// <summary>
    /// Measures from the tracked hand position to the handle's own transform, and ends the grab at
    /// or beyond EndInteractionDistance (0.65 m).
    /// </summary>
    public override void TestHandDistance()
    {
        if (EndInteractionIfDistant && m_hand != null)
        {
            float dist = Vector3.Distance(m_handPos, Transform.position);
            if (dist >= EndInteractionDistance)
            {
                ForceBreakInteraction();
            }
        }
    }
}
