using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

/// <summary>
/// Native H3VR Shopping Cart / Mobile Ammo Cart.
/// Features grounded 4-wheel roll physics without side-slipping/sliding.
/// Supports standard shopping cart swiveling casters or rigid fixed wheels.
/// Front handles are draggable pull/push handles. Grabbing the cart body works automatically when flipped over.
/// </summary>
public class SimpleCart : FVRPhysicalObject
{
    [Header("Mount Integration")]
    [Tooltip("Optional reference to the CartTripodMount component. Automatically found in children if unassigned.")]
    public CartTripodMount TripodMount;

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

    [Header("Casters & Wheels")]
    [Tooltip("List of swivel casters that turn left/right and roll (like shopping cart front wheels).")]
    public SwivelCaster[] SwivelCasters;

    [Tooltip("Optional list of fixed-axis wheels that only spin forward/back without swiveling.")]
    public Transform[] FixedRollingWheels;

    [Header("Righting & Recovery")]
    [Tooltip("Allows grabbing the cart body directly only when flipped over onto its side or upside-down.")]
    public bool AllowBodyGrabWhenFlipped = true;

    [Tooltip("Tilt angle in degrees beyond which the cart is considered flipped and can be grabbed directly to right it.")]
    public float FlippedAngleThreshold = 45.0f;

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

    [Header("Native H3 Audio")]
    [Tooltip("Optional H3 AudioEvent played periodically while rolling.")]
    public AudioEvent RollingAudioEvent;

    [Serializable]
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

    private List<ActiveGrabInfo> m_activeGrabs;
    private float m_originalDrag = 0.05f;
    private float m_audioRollingTimer = 0.0f;
    private float m_smoothedSpeed = 0.0f;

    public override void Awake()
    {
        base.Awake();
        this.Size = FVRPhysicalObject.FVRPhysicalObjectSize.CantCarryBig;
        m_activeGrabs = new List<ActiveGrabInfo>();
        m_smoothedSpeed = 0.0f;
        m_audioRollingTimer = 0.0f;

        // Lower center of mass for physical stability
        if (RootRigidbody != null)
        {
            m_originalDrag = RootRigidbody.drag;
            RootRigidbody.centerOfMass = new Vector3(0, CenterOfMassYOffset, 0);
        }

        if (TripodMount == null)
        {
            TripodMount = GetComponentInChildren<CartTripodMount>();
        }
    }

    // Allow direct body grabbing only when flipped over (for easy righting/recovery)
    public override bool IsInteractable()
    {
        if (AllowBodyGrabWhenFlipped)
        {
            float upAngle = Vector3.Angle(Vector3.up, transform.up);
            if (upAngle >= FlippedAngleThreshold)
            {
                return base.IsInteractable();
            }
        }
        return false;
    }

    public override void OnCollisionEnter(Collision col)
    {
        base.OnCollisionEnter(col);
        if (TripodMount != null)
        {
            TripodMount.CheckMountCollision(col);
        }
    }

    public override void FVRFixedUpdate()
    {
        if (RootRigidbody == null)
            return;

        float currentUpAngle = Vector3.Angle(Vector3.up, transform.up);

        // If flipped and held, use the standard physical object behaviour to right it
        if (currentUpAngle >= FlippedAngleThreshold)
        {
            if (IsHeld)
            {
                base.FVRFixedUpdate();
                return;
            }
        }

        bool canMove = true;

        // Wheelbarrow / Tilt Mode physics branch (On Ground vs Lifted off Ground)
        if (IsWheelbarrow)
        {
            // Parking brake engages unless lifted past the minimum lift angle
            canMove = currentUpAngle >= MinLiftAngle;
            RootRigidbody.drag = canMove ? m_originalDrag : RestingBrakeDrag;
        }
        else
        {
            // Standard Shopping Cart: Apply upright stabilization torque to keep the cart safely upright on its 4 wheels
            ApplyUprightStabilization();
        }

        if (m_activeGrabs.Count == 0 || !canMove)
        {
            // Smoothly slow down rolling speed on coast
            m_smoothedSpeed = Mathf.MoveTowards(m_smoothedSpeed, 0.0f, Acceleration * 1.5f * Time.fixedDeltaTime);
            
            // Still eliminate lateral drifting slide so handles remain easy to grip and stable
            ApplyAntiDrift();
            UpdateWheelAndCasterVisuals();
        }
        else
        {
            float targetLinearInput = 0.0f;
            float targetYawInput = 0.0f;

            float currentInstantaneousSpeed = 0.0f;

            if (GM.CurrentMovementManager != null)
            {
                Vector3 handVel = GM.CurrentMovementManager.GetFilteredVel();
                currentInstantaneousSpeed = Vector3.Dot(handVel, transform.forward);
            }

            if (m_activeGrabs.Count >= 2)
            {
                // User dragging two handles simultaneously
                ActiveGrabInfo g1 = m_activeGrabs[0];
                ActiveGrabInfo g2 = m_activeGrabs[1];

                // Identify which handle is mapped to local negative X (Appears Left when standing looking at front)
                ActiveGrabInfo leftGrab = (g1.Handle.transform.localPosition.x < g2.Handle.transform.localPosition.x) ? g1 : g2;
                ActiveGrabInfo rightGrab = (leftGrab == g1) ? g2 : g1;

                Vector3 leftDragVector = leftGrab.Hand.Input.Pos - leftGrab.Handle.transform.position;
                Vector3 rightDragVector = rightGrab.Hand.Input.Pos - rightGrab.Handle.transform.position;

                float leftAlongCart = Vector3.Dot(leftDragVector, transform.forward);
                float rightAlongCart = Vector3.Dot(rightDragVector, transform.forward);

                // Linear input: average forward/backward drag distances
                float averageDrag = (leftAlongCart + rightAlongCart) * 0.5f;
                targetLinearInput = currentInstantaneousSpeed + (averageDrag * PushResponsiveness);

                // Turn input: difference in drag distances (Right drag forward & Left drag back => Turn Left)
                float differenceDrag = leftAlongCart - rightAlongCart;
                targetYawInput = differenceDrag * TurnSpeed * 3.5f; // Amplified for responsive turning
            }
            else if (m_activeGrabs.Count == 1)
            {
                // Only one hand dragging
                ActiveGrabInfo g = m_activeGrabs[0];
                Vector3 dragVector = g.Hand.Input.Pos - g.Handle.transform.position;
                float alongCart = Vector3.Dot(dragVector, transform.forward);
                float alongRight = Vector3.Dot(dragVector, transform.right);

                targetLinearInput = currentInstantaneousSpeed + (alongCart * PushResponsiveness);
                targetYawInput = alongRight * TurnSpeed * 2.5f;
            }

            targetLinearInput = Mathf.Clamp(targetLinearInput, -MaxMoveSpeed, MaxMoveSpeed);
            targetYawInput = Mathf.Clamp(targetYawInput, -TurnSpeed, TurnSpeed);

            // Smooth acceleration and deceleration
            m_smoothedSpeed = Mathf.MoveTowards(m_smoothedSpeed, targetLinearInput, Acceleration * Time.fixedDeltaTime);
            Vector3 newVel = transform.forward * m_smoothedSpeed;
            Vector3 currentVertVel = new Vector3(0, RootRigidbody.velocity.y, 0);
            RootRigidbody.velocity = newVel + currentVertVel;

            // Precise eliminate all sideways drifting/slipping velocity
            ApplyAntiDrift();

            // Apply grounded yaw turn
            Vector3 avel = RootRigidbody.angularVelocity;
            Vector3 targetYawVel = new Vector3(avel.x, targetYawInput * Mathf.Deg2Rad, avel.z);
            RootRigidbody.angularVelocity = Vector3.MoveTowards(RootRigidbody.angularVelocity, targetYawVel, TurnSpeed * Time.fixedDeltaTime);

            // Update visual wheel and caster orientations & rotations
            UpdateWheelAndCasterVisuals();

            // Update grounded rolling audio based on speed
            UpdateRollingAudio();
        }
    }

    private void ApplyAntiDrift()
    {
        // Project current velocity onto local right axis and eliminate it (prevents sideways sliding)
        Vector3 localRightVel = Vector3.Project(RootRigidbody.velocity, transform.right);
        RootRigidbody.velocity -= localRightVel * Mathf.Clamp01(Time.fixedDeltaTime * AntiDriftFriction);
    }

    private void ApplyUprightStabilization()
    {
        // Compute local uprightness vector by comparing up-direction to world-up
        Vector3 upVec = Quaternion.AngleAxis(RootRigidbody.angularVelocity.magnitude * Mathf.Rad2Deg * 0.1f, RootRigidbody.angularVelocity) * transform.up;
        Vector3 torqueDir = Vector3.Cross(upVec, Vector3.up);

        // Only adjust horizontal tilt/pitch/roll, let the cart spin around its Y yaw freely
        torqueDir.y = 0.0f;
        RootRigidbody.AddTorque(torqueDir * UprightStabilizationStrength * UprightStabilizationStrength, ForceMode.Acceleration);
    }

    private void UpdateWheelAndCasterVisuals()
    {
        if (RootRigidbody == null || WheelRadius <= 0.01f)
            return;

        // 1. Update swivel casters: turn to aim forward with rolling forward spin
        if (SwivelCasters != null && SwivelCasters.Length > 0)
        {
            for (int i = 0; i < SwivelCasters.Length; i++)
            {
                SwivelCaster caster = SwivelCasters[i];
                if (caster == null || caster.SwivelPivot == null)
                    continue;

                // Point velocity at swivel pivot world position
                Vector3 casterVel = RootRigidbody.GetPointVelocity(caster.SwivelPivot.position);
                Vector3 localCasterVel = transform.InverseTransformDirection(casterVel);
                localCasterVel.y = 0.0f; // Flatten vertical

                // Turn swivel pivot to align with movement heading only if moving
                if (localCasterVel.sqrMagnitude > 0.02f)
                {
                    Vector3 worldHeading = transform.TransformDirection(localCasterVel);
                    Quaternion targetRot = Quaternion.LookRotation(worldHeading, transform.up);
                    caster.SwivelPivot.rotation = Quaternion.Slerp(caster.SwivelPivot.rotation, targetRot, Time.fixedDeltaTime * CasterSwivelSpeed);
                }

                // Roll the wheel child around its local X-axis based on forward velocity
                if (caster.RollingWheel != null)
                {
                    float linearSpeed = Vector3.Dot(casterVel, caster.SwivelPivot.forward);
                    float angularDegreesPerSecond = (linearSpeed / (2.0f * Mathf.PI * WheelRadius)) * 360.0f;
                    caster.RollingWheel.Rotate(angularDegreesPerSecond * Time.fixedDeltaTime, 0, 0, Space.Self);
                }
            }
        }

        // 2. Update fixed rigid wheels: roll only forward/backward
        if (FixedRollingWheels != null && FixedRollingWheels.Length > 0)
        {
            float forwardVel = Vector3.Dot(RootRigidbody.velocity, transform.forward);
            float angDegPerSec = (forwardVel / (2.0f * Mathf.PI * WheelRadius)) * 360.0f;

            for (int i = 0; i < FixedRollingWheels.Length; i++)
            {
                if (FixedRollingWheels[i] != null)
                {
                    FixedRollingWheels[i].Rotate(angDegPerSec * Time.fixedDeltaTime, 0, 0, Space.Self);
                }
            }
        }
    }

    private void UpdateRollingAudio()
    {
        if (RollingAudioEvent == null)
            return;

        float absSpeed = Mathf.Abs(m_smoothedSpeed);
        if (absSpeed > 0.2f && m_activeGrabs.Count > 0)
        {
            m_audioRollingTimer -= Time.fixedDeltaTime;
            if (m_audioRollingTimer <= 0.0f)
            {
                // Faster speed -> more frequent roll sound
                float interval = Mathf.Clamp(0.5f - (absSpeed * 0.08f), 0.15f, 0.5f);
                m_audioRollingTimer = interval;

                SM.PlayGenericSound(
                    RollingAudioEvent, 
                    transform.position
                );
            }
        }
    }

    // Grab callbacks triggered by SimpleCartHandle instances
    public void OnHandleGrabBegin(SimpleCartHandle handle, FVRViveHand hand)
    {
        ActiveGrabInfo info = new ActiveGrabInfo();
        info.Handle = handle;
        info.Hand = hand;
        m_activeGrabs.Add(info);
    }

    public void OnHandleGrabUpdate(SimpleCartHandle handle, FVRViveHand hand)
    {
        // Updated inside FVRFixedUpdate continuously
    }

    public void OnHandleGrabEnd(SimpleCartHandle handle, FVRViveHand hand)
    {
        for (int i = m_activeGrabs.Count - 1; i >= 0; i--)
        {
            if (m_activeGrabs[i].Handle == handle || m_activeGrabs[i].Hand == hand)
            {
                m_activeGrabs.RemoveAt(i);
            }
        }
    }
}
