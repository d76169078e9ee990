/*
 * Locks a held firearm onto the cart when it strikes the mount collider, then lets the player aim
 * it by moving the hand that holds it. The cart body forwards its collisions to
 * CheckMountCollision, which snaps the object onto the contact point, pivot-locks it and disables
 * the mount collider. Each frame, Update turns the hand's movement since the grab began into
 * clamped yaw and pitch on the two gimbals, then copies the pivot target's pose to the object. The
 * detach handle calls DeMountMyObject, which restores the object's physics and starts a one-second
 * cooldown.
 */
using FistVR;
using UnityEngine;

public class CartTripodMount : MonoBehaviour
{
    [Header("Mounting Anchors")]
    [Tooltip("Solid physical collider on layer Default that detects firearm impacts to mount.")]
    public Collider MountCollider;
    [Tooltip("Transform that the mounted firearm locks its position and rotation to.")]
    public Transform PivotLockTarget;
    [Tooltip("Gimbal transform controlling horizontal yaw rotation.")]
    public Transform GimbalT_YAxis;
    [Tooltip("Gimbal transform controlling vertical pitch tilt.")]
    public Transform GimbalT_XAxis;
    [Tooltip("Optional forward clamp limit for contact point sliding.")]
    public Transform ColClamp1;
    [Tooltip("Optional rearward clamp limit for contact point sliding.")]
    public Transform ColClamp2;
    [Tooltip("Optional pose handle transform matching Anton's tripod setup.")]
    public Transform PoseHandle;

    [Header("Native Audio Events")]
    [Tooltip("H3 AudioEvent played when a weapon locks into the mount.")]
    public AudioEvent AudEvent_Mount;
    [Tooltip("H3 AudioEvent played when a weapon unmounts.")]
    public AudioEvent AudEvent_Unmount;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Aiming Clamps & Sensitivity")]
    [Tooltip("Maximum horizontal yaw rotation in degrees (+/-) relative to cart forward.")]
    public float YMagnitudeClamp = 60f;
    [Tooltip("Maximum vertical pitch tilt in degrees (+/-).")]
    public float XMagnitudeClamp = 35f;
    [Tooltip("Aim sensitivity in degrees of rotation per meter of hand movement.")]
    public float AimSensitivity = 120f;

    /// <summary>
    /// The firearm currently locked here; while null, Update only counts down the cooldown (and
    /// frees the mount if the firearm was destroyed in it).
    /// </summary>
    private FVRPhysicalObject m_mountedObject;
    /// <summary>
    /// Remembers whether the previous Update saw the object held, so the first held frame records a
    /// starting hand position instead of rotating.
    /// </summary>
    private bool m_isMountedObjectHeld = false;
    private Vector3 m_grabHandStartPos = Vector3.zero;
    private float m_grabStartYaw = 0f;
    private float m_grabStartPitch = 0f;
    /// <summary>
    /// Current yaw and pitch in degrees; they persist between grabs, so a new grab continues from
    /// the last aim.
    /// </summary>
    private float m_rotAngleY = 0f;
    private float m_rotAngleX = 0f;
    /// <summary>
    /// Seconds left before CheckMountCollision accepts another mount; it is set to 1 on demount and
    /// counted down in Update.
    /// </summary>
    private float m_demountCooldown = 0f;
    private Collider[] m_cartColliders;

    public bool HasMountedObject => m_mountedObject != null;

    private void Awake()
    {
        m_mountedObject = null;
        m_isMountedObjectHeld = false;
        m_grabHandStartPos = Vector3.zero;
        m_grabStartYaw = 0f;
        m_grabStartPitch = 0f;
        m_rotAngleY = 0f;
        m_rotAngleX = 0f;
        m_demountCooldown = 0f;
        // Includes inactive colliders on this object and its parents; they are collected once so
        // that SetCollisionIgnored can toggle them against the firearm.
        m_cartColliders = GetComponentsInParent<Collider>(true);
    }

    private void Update()
    {
        if (m_demountCooldown > 0f) m_demountCooldown -= Time.deltaTime;
        if (m_mountedObject == null)
        {
            // A mounted object destroyed in place frees the mount, as a demount would.
            if (!ReferenceEquals(m_mountedObject, null) && MountCollider != null) MountCollider.enabled = true;
            m_mountedObject = null;
            m_isMountedObjectHeld = false;
            return;
        }

        if (m_mountedObject.IsHeld && m_mountedObject.m_hand != null)
        {
            FVRViveHand hand = m_mountedObject.m_hand;
            if (!m_isMountedObjectHeld)
            {
                m_isMountedObjectHeld = true;
                m_grabHandStartPos = hand.Input.FilteredPos;
                m_grabStartYaw = m_rotAngleY;
                m_grabStartPitch = m_rotAngleX;
            }
            else
            {
                Vector3 deltaWorld = hand.Input.FilteredPos - m_grabHandStartPos;
                // Working in cart-local space makes left/right and up/down follow the cart's
                // facing rather than the world axes.
                Vector3 deltaCart = transform.InverseTransformDirection(deltaWorld);
                // Example with AimSensitivity 120: moving the hand 0.1 m toward the cart's right
                // gives yaw = start − 12°, clamped to ±60 by default. Moving it 0.1 m up gives
                // pitch = start + 12°, clamped to ±35.
                m_rotAngleY = Mathf.Clamp(m_grabStartYaw - (deltaCart.x * AimSensitivity), -YMagnitudeClamp, YMagnitudeClamp);
                m_rotAngleX = Mathf.Clamp(m_grabStartPitch + (deltaCart.y * AimSensitivity), -XMagnitudeClamp, XMagnitudeClamp);

                if (GimbalT_YAxis != null) GimbalT_YAxis.localRotation = Quaternion.Euler(0f, m_rotAngleY, 0f);
                if (GimbalT_XAxis != null) GimbalT_XAxis.localRotation = Quaternion.Euler(m_rotAngleX, 0f, 0f);
            }
        }
        else
        {
            // Clearing this makes the next grab take a fresh start position, so the aim does not
            // jump.
            m_isMountedObjectHeld = false;
        }

        // Refreshed every frame so the locked object follows the gimbals and the moving cart.
        if (PivotLockTarget != null)
        {
            m_mountedObject.PivotLockPos = PivotLockTarget.position;
            m_mountedObject.PivotLockRot = PivotLockTarget.rotation;
        }
    }

    public void CheckMountCollision(Collision col)
    {
        // Rejects the contact when something is already mounted, when no mount collider is set, or
        // during the post-demount cooldown.
        if (m_mountedObject != null || MountCollider == null || m_demountCooldown > 0f) return;
        if (col.contacts == null || col.contacts.Length == 0) return;

        // Only the first contact point is checked; it must be on the mount collider, and the other
        // collider must belong to a rigidbody.
        if (col.contacts[0].thisCollider == MountCollider && col.contacts[0].otherCollider.attachedRigidbody != null)
        {
            FVRPhysicalObject po = col.contacts[0].otherCollider.attachedRigidbody.GetComponent<FVRPhysicalObject>();
            // Only an object currently in a hand, and not already pivot-locked, can mount.
            if (po != null && po.IsHeld && !po.IsPivotLocked)
            {
                MountObjectToMe(po, col.contacts[0].point);
            }
        }
    }

    private void MountObjectToMe(FVRPhysicalObject po, Vector3 contactPoint)
    {
        po.ForceBreakInteraction();

        // The contact is projected onto the segment between the clamps. Example with clamps 0.4 m
        // apart: a projection of 0.5 becomes ColClamp2, −0.1 becomes ColClamp1, and 0.2 becomes
        // the point 0.2 m from ColClamp1.
        if (ColClamp1 != null && ColClamp2 != null)
        {
            Vector3 clampA = ColClamp1.position;
            Vector3 clampB = ColClamp2.position;
            Vector3 toContact = contactPoint - clampA;
            Vector3 clampDir = (clampB - clampA).normalized;
            float clampDist = Vector3.Distance(clampA, clampB);
            float dot = Vector3.Dot(clampDir, toContact);
            if (dot <= 0f) contactPoint = clampA;
            else if (dot >= clampDist) contactPoint = clampB;
            else contactPoint = clampA + (clampDir * dot);
        }

        // Disabling the mount collider and ignoring cart–firearm collisions stops the locked
        // object from colliding with the cart it sits on.
        if (MountCollider != null) MountCollider.enabled = false;
        SetCollisionIgnored(po, true);

        m_mountedObject = po;
        m_mountedObject.UseFilteredHandPosition = true;
        m_mountedObject.UseSecondStepRotationFiltering = true;

        // Zeroing local x centers the object sideways on the contact, while its fore-aft and
        // vertical offsets to the contact are kept.
        Vector3 localContact = po.transform.InverseTransformPoint(contactPoint);
        localContact.x = 0f;

        if (GimbalT_XAxis != null)
        {
            // The rotation is set first, so that the position correction below uses the new
            // orientation.
            po.transform.rotation = GimbalT_XAxis.rotation;
        }

        // Shifts the object so that its adjusted local contact point lands exactly on the clamped
        // world contact point.
        po.transform.position += contactPoint - po.transform.TransformPoint(localContact);

        if (po.RootRigidbody != null)
        {
            // Syncing the rigidbody stops physics from pulling the object back to its old
            // location.
            po.RootRigidbody.position = po.transform.position;
        }

        po.IsPivotLocked = true;

        if (PivotLockTarget != null)
        {
            // The pivot target takes the object's mount-time pose, which becomes the reference
            // that Update keeps copying.
            PivotLockTarget.position = po.transform.position;
            PivotLockTarget.rotation = po.transform.rotation;
            po.PivotLockPos = PivotLockTarget.position;
            po.PivotLockRot = PivotLockTarget.rotation;
        }

        if (PoseHandle != null && po.PoseOverride != null)
        {
            PoseHandle.position = po.PoseOverride.position;
            PoseHandle.rotation = po.PoseOverride.rotation;
        }

        if (AudEvent_Mount != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.GenericClose, AudEvent_Mount, transform.position);
        }
    }

    /// <summary>
    /// Restores collisions, pivot lock, kinematic state and hand filtering before clearing the
    /// reference; does nothing when the mount is empty.
    /// </summary>
    public void DeMountMyObject()
    {
        if (m_mountedObject != null)
        {
            SetCollisionIgnored(m_mountedObject, false);
            m_mountedObject.IsPivotLocked = false;
            m_mountedObject.RootRigidbody.isKinematic = false;
            m_mountedObject.UseFilteredHandPosition = false;
            m_mountedObject.UseSecondStepRotationFiltering = false;
            m_mountedObject = null;
            m_isMountedObjectHeld = false;
            // The cooldown keeps the freed firearm, which may still be touching the mount, from
            // remounting at once.
            m_demountCooldown = 1f;

            if (AudEvent_Unmount != null)
            {
                SM.PlayCoreSound(FVRPooledAudioType.GenericClose, AudEvent_Unmount, transform.position);
            }

            if (MountCollider != null) MountCollider.enabled = true;
        }
    }

    /// <summary>
    /// Pairs every cart collider with every collider under the object, including inactive ones, so
    /// the cost is the product of the two counts.
    /// </summary>
    private void SetCollisionIgnored(FVRPhysicalObject po, bool ignore)
    {
        if (po == null || m_cartColliders == null) return;
        Collider[] firearmColliders = po.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < m_cartColliders.Length; i++)
        {
            if (m_cartColliders[i] == null) continue;
            for (int j = 0; j < firearmColliders.Length; j++)
            {
                if (firearmColliders[j] != null)
                {
                    Physics.IgnoreCollision(m_cartColliders[i], firearmColliders[j], ignore);
                }
            }
        }
    }
}

/// <summary>
/// A grab target that frees the mounted firearm: touching it demounts at once and then drops the
/// handle interaction.
/// </summary>
public class CartMountDetachHandle : FVRInteractiveObject
{
    [Tooltip("Reference to the parent CartTripodMount. If null, automatically found in parent.")]
    public CartTripodMount Mount;

    private CartTripodMount m_mount;

    public override void Awake()
    {
        base.Awake();
        // Uses the assigned mount if set, otherwise the nearest CartTripodMount on this object or
        // its parents.
        m_mount = (Mount != null) ? Mount : GetComponentInParent<CartTripodMount>();
        EndInteractionIfDistant = true;
        EndInteractionDistance = 0.25f;
    }

    public override bool IsInteractable()
    {
        // Grabbable only while something is mounted, so it never takes grabs meant for an empty
        // mount.
        if (m_mount == null || !m_mount.HasMountedObject) return false;
        return base.IsInteractable();
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        if (m_mount != null)
        {
            m_mount.DeMountMyObject();
        }
        // Ending the interaction at once leaves the hand free to take hold of the released
        // firearm.
        ForceBreakInteraction();
    }
}
