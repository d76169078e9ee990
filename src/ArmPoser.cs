/*
 * Lets a hand drag a jointed arm so that a pivot transform aims its chosen local axis at the hand,
 * optionally held inside a cone around a neutral direction. While the arm is held,
 * UpdateInteraction recomputes the aim each frame. Once released, FVRUpdate either keeps the pose
 * or swings the axis toward world down at a fixed angular speed, through the same cone clamp.
 * GetNeutralForward supplies the cone centre to both paths, and m_wasAtLimit makes the limit sound
 * play once per entry into the limit rather than every frame. Awake and Start pull this object's
 * colliders out of the nearest enclosing FVRPhysicalObject so that the two do not collide.
 */
using UnityEngine;
using System.Collections.Generic;
using FistVR;

/// <summary>
/// Manages interactive manipulation of a modular doll arm joint.
/// Allows dual-axis rotation (single joint) with optional conical angle limits.
/// </summary>
public class ArmPoser : FVRInteractiveObject
{
    [Tooltip("The pivot transform representing the shoulder or joint center that rotates.")]
    public Transform PivotTransform;

    [Tooltip("Local axis on PivotTransform that points outward along the arm length.")]
    public Vector3 ArmPointingAxis = Vector3.forward;

    [Tooltip("Reference transform defining the neutral pointing direction. Defaults to PivotTransform parent if unassigned.")]
    public Transform NeutralReference;

    [Tooltip("When true, the arm stays frozen wherever it is let go. When false, it falls under gravity.")]
    public bool IsKinematicLocked = true;

    [Tooltip("When true, restricts the arm to rotate within a conical limit from the neutral reference.")]
    public bool UseConeLimits = false;

    [Tooltip("Maximum allowed cone angle in degrees relative to the neutral forward direction.")]
    [Range(0f, 180f)]
    public float MaxConeAngle = 75f;

    [Tooltip("Angular speed in degrees per second at which the arm falls toward gravity.")]
    public float GravityFallSpeed = 180f;

    [Tooltip("Audio played when grabbing the arm.")]
    public FistVR.AudioEvent GrabAudio;

    [Tooltip("Audio played when releasing the arm.")]
    public FistVR.AudioEvent ReleaseAudio;

    [Tooltip("Audio played when hitting the cone limit.")]
    public FistVR.AudioEvent LimitHitAudio;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    /// <summary>
    /// Pivot local rotation captured in Awake and restored by ResetToInitialPose.
    /// </summary>
    private Quaternion m_initialPivotLocalRot;
    /// <summary>
    /// True while the last held frame was clamped. It is cleared when the hand returns inside the
    /// cone and on release, so each new excursion past the limit plays LimitHitAudio once.
    /// </summary>
    private bool m_wasAtLimit = false;
    /// <summary>
    /// Nearest FVRPhysicalObject on this object or its ancestors. The first
    /// DeregisterFromParentPhysicalObject call caches it, and the call from Start reuses it.
    /// </summary>
    private FVRPhysicalObject m_parentPhys;

    public override void Awake()
    {
        base.Awake();

        if (PivotTransform == null)
        {
            Debug.LogError("[ArmPoser] PivotTransform is not assigned on " + gameObject.name);
            // Without a pivot the rest of Awake is skipped, so the axis is not normalized, no
            // Rigidbody is set up and colliders are not separated; the later methods return early
            // on their own null checks.
            return;
        }

        m_initialPivotLocalRot = PivotTransform.localRotation;

        // FromToRotation needs a usable direction, so a near-zero axis falls back to forward and
        // any other length is reduced to a unit vector.
        if (ArmPointingAxis.sqrMagnitude < 0.001f)
        {
            ArmPointingAxis = Vector3.forward;
        }
        else
        {
            ArmPointingAxis = ArmPointingAxis.normalized;
        }

        // Ensure a Rigidbody exists and is configured for kinematic/non-gravity control
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
        }
        // Kinematic with gravity off keeps the physics engine from moving the object, so the pose
        // changes only when the pivot rotation is set directly.
        rb.isKinematic = true;
        rb.useGravity = false;

        DeregisterFromParentPhysicalObject();
    }

    public override void Start()
    {
        base.Start();
        // Start runs after every Awake, so the filter is applied again to whatever the parent's
        // collider list holds by then. Colliders already removed are not re-added, so a second
        // pass only re-issues IgnoreCollision.
        DeregisterFromParentPhysicalObject();
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);

        if (GrabAudio != null)
        {
            SM.PlayGenericSound(GrabAudio, transform.position);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[ArmPoser] BeginInteraction on " + gameObject.name);
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (PivotTransform == null) return;

        // m_handPos comes from the base interaction class, and the arm aims from the pivot toward
        // it.
        Vector3 targetDir = m_handPos - PivotTransform.position;
        // Skips frames where the hand is within 1 cm of the pivot (squared length 0.0001), where
        // the direction would be unstable.
        if (targetDir.sqrMagnitude < 0.0001f) return;

        targetDir = targetDir.normalized;

        Vector3 neutralDir = GetNeutralForward();

        if (UseConeLimits)
        {
            float angle = Vector3.Angle(neutralDir, targetDir);
            if (angle > MaxConeAngle)
            {
                // RotateTowards with a step of MaxConeAngle in radians and a zero length change
                // yields a unit vector exactly MaxConeAngle from neutral, in the plane of the hand
                // direction. For example, a hand 100 degrees off a 75 degree limit is pulled back
                // to 75 degrees on the same side.
                targetDir = Vector3.RotateTowards(neutralDir, targetDir, Mathf.Deg2Rad * MaxConeAngle, 0f);
                if (!m_wasAtLimit)
                {
                    m_wasAtLimit = true;
                    if (LimitHitAudio != null)
                    {
                        SM.PlayGenericSound(LimitHitAudio, PivotTransform.position);
                    }
                    if (EnableDebugLogging)
                    {
                        Debug.Log("[ArmPoser] Reached cone limit on " + gameObject.name);
                    }
                }
            }
            else
            {
                m_wasAtLimit = false;
            }
        }

        // Apply rotation
        if (PivotTransform.parent != null)
        {
            // localRotation is relative to the parent, so the target is converted into parent
            // space first. FromToRotation takes the shortest turn from the pointing axis, so twist
            // about the arm's own length is not kept between frames.
            Vector3 localDir = PivotTransform.parent.InverseTransformDirection(targetDir);
            PivotTransform.localRotation = Quaternion.FromToRotation(ArmPointingAxis, localDir);
        }
        else
        {
            PivotTransform.rotation = Quaternion.FromToRotation(ArmPointingAxis, targetDir);
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);
        // Reset so that the next grab which starts past the limit plays the limit sound again.
        m_wasAtLimit = false;

        if (ReleaseAudio != null)
        {
            SM.PlayGenericSound(ReleaseAudio, transform.position);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[ArmPoser] EndInteraction on " + gameObject.name);
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // While held, the hand drives the pose. When locked, the released pose is kept.
        if (IsHeld) return;
        if (IsKinematicLocked) return;
        if (PivotTransform == null) return;

        // Current world direction of the arm's pointing axis.
        Vector3 currentDir = PivotTransform.rotation * ArmPointingAxis;
        Vector3 targetDir = Vector3.down;

        if (UseConeLimits)
        {
            Vector3 neutralDir = GetNeutralForward();
            // With limits on, down is clamped into the cone when it lies outside it, so the arm
            // settles on the cone edge nearest world down rather than straight down.
            float angleToDown = Vector3.Angle(neutralDir, targetDir);
            if (angleToDown > MaxConeAngle)
            {
                targetDir = Vector3.RotateTowards(neutralDir, targetDir, Mathf.Deg2Rad * MaxConeAngle, 0f);
            }
        }

        float currentAngle = Vector3.Angle(currentDir, targetDir);
        // Stops within 0.1 degrees to avoid endless tiny corrections. Each frame moves
        // GravityFallSpeed times deltaTime degrees: at 180 degrees per second and 60 frames per
        // second that is 3 degrees per frame, so a horizontal arm reaches down in about half a
        // second.
        if (currentAngle > 0.1f)
        {
            Vector3 nextDir = Vector3.RotateTowards(currentDir, targetDir, Mathf.Deg2Rad * GravityFallSpeed * Time.deltaTime, 0f);

            if (PivotTransform.parent != null)
            {
                Vector3 localNextDir = PivotTransform.parent.InverseTransformDirection(nextDir);
                PivotTransform.localRotation = Quaternion.FromToRotation(ArmPointingAxis, localNextDir);
            }
            else
            {
                PivotTransform.rotation = Quaternion.FromToRotation(ArmPointingAxis, nextDir);
            }
        }
    }

    public void SetKinematicLocked(bool isLocked)
    {
        // Only flips the flag read by FVRUpdate; the Rigidbody stays kinematic either way.
        IsKinematicLocked = isLocked;

        if (EnableDebugLogging)
        {
            Debug.Log("[ArmPoser] SetKinematicLocked: " + isLocked);
        }
    }

    public void ResetToInitialPose()
    {
        if (PivotTransform != null)
        {
            // Restores the pose captured in Awake, undoing any posing or falling since then.
            PivotTransform.localRotation = m_initialPivotLocalRot;
            if (EnableDebugLogging)
            {
                Debug.Log("[ArmPoser] ResetToInitialPose executed on " + gameObject.name);
            }
        }
    }

    private void DeregisterFromParentPhysicalObject()
    {
        if (m_parentPhys == null)
        {
            m_parentPhys = GetComponentInParent<FVRPhysicalObject>();
        }

        // Both collider arrays are required. With no FVRPhysicalObject above, or with either list
        // null, nothing changes.
        if (m_parentPhys != null && m_parentPhys.m_colliders != null && m_colliders != null)
        {
            // Rebuilds the parent's list without this object's colliders and without null slots.
            List<Collider> newParentColliders = new List<Collider>();
            for (int i = 0; i < m_parentPhys.m_colliders.Length; i++)
            {
                Collider c = m_parentPhys.m_colliders[i];
                if (c != null)
                {
                    bool isOurCollider = false;
                    for (int j = 0; j < m_colliders.Length; j++)
                    {
                        if (c == m_colliders[j])
                        {
                            isOurCollider = true;
                            break;
                        }
                    }
                    if (!isOurCollider)
                    {
                        newParentColliders.Add(c);
                    }
                }
            }
            m_parentPhys.m_colliders = newParentColliders.ToArray();

            // Ignore collisions between parent and our colliders
            for (int i = 0; i < m_parentPhys.m_colliders.Length; i++)
            {
                for (int j = 0; j < m_colliders.Length; j++)
                {
                    if (m_parentPhys.m_colliders[i] != null && m_colliders[j] != null)
                    {
                        // Every remaining parent collider is paired with every arm collider, so
                        // the two sets do not push against each other while the arm rotates inside
                        // the parent.
                        Physics.IgnoreCollision(m_parentPhys.m_colliders[i], m_colliders[j], true);
                    }
                }
            }
        }
    }

    private Vector3 GetNeutralForward()
    {
        // Cone centre priority: NeutralReference's forward, else the pivot parent's forward, else
        // world forward.
        if (NeutralReference != null)
        {
            return NeutralReference.forward;
        }
        else if (PivotTransform.parent != null)
        {
            return PivotTransform.parent.forward;
        }
        return Vector3.forward;
    }
}
