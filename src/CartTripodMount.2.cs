/*
 * Lets a held physical object be locked into a cradle and aimed on a two-axis gimbal. SimpleCart
 * forwards its collisions to CheckMountCollision. When a held, unlocked object touches
 * MountCollider, MountObjectToMe breaks the grab, snaps the object to PivotLockTarget and
 * pivot-locks it. Update then steers the gimbal toward the holding hand and copies the target pose
 * into the object's pivot lock each frame. DeMountMyObject undoes the lock and starts a one-second
 * cooldown that blocks an immediate remount.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Native H3VR script for the Fully-Standalone Tripod Mount.
/// Mounts onto the steel turret bed slot, uses native OnCollisionEnter grabbing/cradle locking,
/// and allows filtered gimbal aiming.
/// </summary>
public class CartTripodMount : MonoBehaviour
{
    [Header("Mounting Anchors")]
    [Tooltip("Solid physical collider on layer Default that detects firearm impacts to mount.")]
    public Collider MountCollider;

    [Tooltip("Transform inside the cradle where the mounted firearm's receiver directly sits.")]
    public Transform PivotLockTarget;

    [Tooltip("Gimbal transform controlling horizontal yaw rotation.")]
    public Transform GimbalT_YAxis;

    [Tooltip("Gimbal transform controlling vertical pitch tilt.")]
    public Transform GimbalT_XAxis;

    [Tooltip("Optional pose handle transform matching Anton's tripod setup.")]
    public Transform PoseHandle;

    [Header("Aiming Clamps & Speed")]
    [Tooltip("Maximum horizontal yaw rotation in degrees (+/-) relative to cart forward.")]
    public float YMagnitudeClamp = 60.0f;

    [Tooltip("Maximum vertical pitch tilt in degrees (+/-).")]
    public float XMagnitudeClamp = 35.0f;

    [Tooltip("Speed at which the gimbal rotates to align the grip directly with the hand.")]
    public float AimTrackingSpeed = 35.0f;

    [Header("Native Audio Events")]
    [Tooltip("H3 AudioEvent played when a weapon locks into the mount.")]
    public AudioEvent AudEvent_Mount;

    [Tooltip("H3 AudioEvent played when a weapon unmounts.")]
    public AudioEvent AudEvent_Unmount;

    /// <summary>
    /// Unity-null once the mounted object is destroyed, while the raw reference stays non-null
    /// until Update clears it.
    /// </summary>
    private FVRPhysicalObject m_mountedObject = null;
    /// <summary>
    /// Seconds left before CheckMountCollision may mount again; only DeMountMyObject sets it, to 1.
    /// </summary>
    private float m_demountCooldown = 0.0f;
    /// <summary>
    /// Includes this object's own colliders and inactive ones. SetCollisionIgnored pairs each with
    /// the mounted object's colliders.
    /// </summary>
    private Collider[] m_cartColliders;

    public bool HasMountedObject => m_mountedObject != null;

    private void Awake()
    {
        m_mountedObject = null;
        m_demountCooldown = 0.0f;
        m_cartColliders = GetComponentsInParent<Collider>(true);
    }

    private void Update()
    {
        if (m_demountCooldown > 0.0f)
        {
            m_demountCooldown -= Time.deltaTime;
        }

        // Unity's overloaded equality treats a destroyed object as null, so ReferenceEquals tells
        // a destroyed object apart from an empty mount.
        if (m_mountedObject == null)
        {
            // A mounted object destroyed in place frees the mount, as a demount would.
            if (!ReferenceEquals(m_mountedObject, null) && MountCollider != null) MountCollider.enabled = true;
            m_mountedObject = null;
            return;
        }

        // Mounted Firearm: Filtered Hand Aiming & Native Pivot Locking
        if (m_mountedObject.IsHeld && m_mountedObject.m_hand != null)
        {
            FVRViveHand hand = m_mountedObject.m_hand;

            if (GimbalT_YAxis != null && GimbalT_XAxis != null)
            {
                // Points from the hand to the yaw pivot, so a hand held behind the mount aims
                // forward: with the hand directly behind it, localDir is (0,0,1), giving yaw 0 and
                // pitch 0.
                Vector3 targetDir = GimbalT_YAxis.position - hand.Input.FilteredPos;
                Vector3 localDir = transform.InverseTransformDirection(targetDir);

                // Skips aiming while the hand is within 0.1 units of the pivot, where the angles
                // would swing wildly.
                if (localDir.sqrMagnitude > 0.01f)
                {
                    // A hand straight to one side gives ±90° here, which the clamp below cuts to
                    // ±60° by default.
                    float yaw = Mathf.Atan2(localDir.x, localDir.z) * Mathf.Rad2Deg;
                    float horizetal = Mathf.Sqrt(localDir.x * localDir.x + localDir.z * localDir.z);
                    float pitch = -Mathf.Atan2(localDir.y, horizetal) * Mathf.Rad2Deg;

                    yaw = Mathf.Clamp(yaw, -YMagnitudeClamp, YMagnitudeClamp);
                    pitch = Mathf.Clamp(pitch, -XMagnitudeClamp, XMagnitudeClamp);

                    Quaternion targetYRot = Quaternion.Euler(0, yaw, 0);
                    Quaternion targetXRot = Quaternion.Euler(pitch, 0, 0);

                    // Slerp clamps t to 1, so at low frame rates, where deltaTime × 35 reaches 1,
                    // the gimbal snaps to the target instead of easing toward it.
                    GimbalT_YAxis.localRotation = Quaternion.Slerp(GimbalT_YAxis.localRotation, targetYRot, Time.deltaTime * AimTrackingSpeed);
                    GimbalT_XAxis.localRotation = Quaternion.Slerp(GimbalT_XAxis.localRotation, targetXRot, Time.deltaTime * AimTrackingSpeed);
                }
            }
        }

        // Force mounted firearm to remain locked inside the cradle
        if (PivotLockTarget != null)
        {
            // Rewritten every frame so the locked object follows the target whenever the cart or
            // gimbal moves it.
            m_mountedObject.PivotLockPos = PivotLockTarget.position;
            m_mountedObject.PivotLockRot = PivotLockTarget.rotation;
        }
    }

    public void CheckMountCollision(Collision col)
    {
        // Checks for a free mount, an assigned collider and an expired cooldown first, so
        // duplicate collisions are ignored while mounted.
        if (m_mountedObject != null || MountCollider == null || m_demountCooldown > 0.0f)
            return;

        if (col.contacts == null || col.contacts.Length == 0)
            return;

        // Only the first contact point is checked, and the object must own a rigidbody.
        if (col.contacts[0].thisCollider == MountCollider && col.contacts[0].otherCollider.attachedRigidbody != null)
        {
            FVRPhysicalObject po = col.contacts[0].otherCollider.attachedRigidbody.GetComponent<FVRPhysicalObject>();
            if (po != null && po.IsHeld && !po.IsPivotLocked)
            {
                MountObjectToMe(po);
            }
        }
    }

    private void MountObjectToMe(FVRPhysicalObject po)
    {
        // Break hand interaction to deploy native mounting
        po.ForceBreakInteraction();

        // Disable solid MountCollider to prevent firearm from popping out under its own ejection force
        if (MountCollider != null)
        {
            MountCollider.enabled = false;
        }

        // Stops the object's colliders from pushing against the cart's colliders while it sits in
        // the cradle.
        SetCollisionIgnored(po, true);

        m_mountedObject = po;
        m_mountedObject.UseFilteredHandPosition = true;
        m_mountedObject.UseSecondStepRotationFiltering = true;

        // Native Standalone Pivot Lock within cradle
        if (PivotLockTarget != null)
        {
            po.transform.position = PivotLockTarget.position;
            po.transform.rotation = PivotLockTarget.rotation;

            if (po.RootRigidbody != null)
            {
                // Sets the rigidbody pose and zeroes its velocities as well as the transform, so
                // leftover momentum does not carry the object out of the cradle.
                po.RootRigidbody.position = PivotLockTarget.position;
                po.RootRigidbody.rotation = PivotLockTarget.rotation;
                po.RootRigidbody.velocity = Vector3.zero;
                po.RootRigidbody.angularVelocity = Vector3.zero;
            }

            po.IsPivotLocked = true;
            po.PivotLockPos = PivotLockTarget.position;
            po.PivotLockRot = PivotLockTarget.rotation;
        }

        // Match pose handle to the object's pose override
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
            // Lets the released object fall clear of MountCollider before it can mount again.
            m_demountCooldown = 1.0f;

            if (AudEvent_Unmount != null)
            {
                SM.PlayCoreSound(FVRPooledAudioType.GenericClose, AudEvent_Unmount, transform.position);
            }

            if (MountCollider != null)
            {
                MountCollider.enabled = true;
            }
        }
    }

    private void SetCollisionIgnored(FVRPhysicalObject po, bool ignore)
    {
        if (po == null || m_cartColliders == null)
            return;

        // Gathered at each call, including inactive children, so colliders added after mounting
        // are still handled on release.
        Collider[] poColliders = po.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < m_cartColliders.Length; i++)
        {
            if (m_cartColliders[i] == null) continue;
            for (int j = 0; j < poColliders.Length; j++)
            {
                if (poColliders[j] != null)
                {
                    Physics.IgnoreCollision(m_cartColliders[i], poColliders[j], ignore);
                }
            }
        }
    }
}
