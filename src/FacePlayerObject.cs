/*
 * Each physics step this turns the object toward a head transform, chosen from OverrideTarget,
 * then the player body's head, then the main camera. It turns either continuously or in cycles of
 * pausing and then turning until aligned. While the object is held or in a quickbelt slot, the
 * whole step is skipped, and so is the interval timer. m_timer and m_isWaiting carry the interval
 * state between steps, and Start seeds the first pause. If a Rigidbody is present, rotation is
 * read and written through it; otherwise the transform is used.
 */
using UnityEngine;
using FistVR;

public class FacePlayerObject : MonoBehaviour
{
    [Tooltip("Optional custom target transform. If null, automatically targets GM.CurrentPlayerBody.Head or Camera.main.")]
    public Transform OverrideTarget;

    [Tooltip("Determines whether rotation tracks on all axes (Full3D) or locks vertical tilt (YawOnly).")]
    public LookAtAxisMode AxisMode = LookAtAxisMode.YawOnly;

    [Tooltip("Inverts the forward vector 180 degrees for models whose visual front is aligned with -Z.")]
    public bool InvertForward = false;

    [Tooltip("Maximum rotation speed in degrees per second.")]
    public float TurnSpeed = 90f;

    [Tooltip("If enabled, the object holds rotation for a random duration, then rotates toward the player until aligned.")]
    public bool UseIntervalTurns = false;
    [Tooltip("Minimum pause duration in seconds before initiating a turn when interval mode is active.")]
    public float MinWaitTime = 2.0f;
    [Tooltip("Maximum pause duration in seconds before initiating a turn when interval mode is active.")]
    public float MaxWaitTime = 5.0f;
    [Tooltip("Angular threshold in degrees to consider alignment complete when using interval turning.")]
    public float AngleThreshold = 3.0f;

    public enum LookAtAxisMode { Full3D, YawOnly }

    /// <summary>
    /// When present, the current rotation is read from this Rigidbody and the next one is applied
    /// with MoveRotation instead of writing to the transform.
    /// </summary>
    private Rigidbody m_rigidbody;
    private FVRPhysicalObject m_physicalObject;
    /// <summary>
    /// Seconds left in the current pause, counted down by fixedDeltaTime only while m_isWaiting is
    /// true.
    /// </summary>
    private float m_timer;
    private bool m_isWaiting;

    private void Awake()
    {
        m_rigidbody = GetComponent<Rigidbody>();
        m_physicalObject = GetComponent<FVRPhysicalObject>();
    }

    private void Start()
    {
        if (UseIntervalTurns)
        {
            m_isWaiting = true;
            m_timer = Random.Range(MinWaitTime, MaxWaitTime);
        }
    }

    private void FixedUpdate()
    {
        // A held or quickbelted object keeps whatever rotation the hand or slot gives it, and the
        // pause countdown stays frozen until it is released.
        if (m_physicalObject != null && (m_physicalObject.IsHeld || m_physicalObject.QuickbeltSlot != null))
        {
            return;
        }

        Transform playerHead = OverrideTarget;
        if (playerHead == null)
        {
            if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Head != null)
            {
                playerHead = GM.CurrentPlayerBody.Head;
            }
            else if (Camera.main != null)
            {
                playerHead = Camera.main.transform;
            }
        }

        // With no override, no player head and no main camera, the object does not rotate at all.
        if (playerHead == null) return;

        Vector3 directionToPlayer = playerHead.position - transform.position;

        if (AxisMode == LookAtAxisMode.YawOnly)
        {
            // Flattening the height difference limits the turn to the vertical axis, so a target
            // straight overhead gives a near-zero vector that the next check rejects.
            directionToPlayer.y = 0f;
        }

        // A squared length of 0.0001 means the flattened target is within 0.01 units of the
        // object, where the look direction is undefined.
        if (directionToPlayer.sqrMagnitude < 0.0001f) return;

        Quaternion targetRotation = Quaternion.LookRotation(directionToPlayer.normalized, Vector3.up);

        if (InvertForward)
        {
            // Multiplying on the right spins the result 180 degrees about the object's own up axis
            // after it faces the target.
            targetRotation = targetRotation * Quaternion.Euler(0f, 180f, 0f);
        }

        Quaternion currentRotation = (m_rigidbody != null) ? m_rigidbody.rotation : transform.rotation;

        if (UseIntervalTurns)
        {
            if (m_isWaiting)
            {
                m_timer -= Time.fixedDeltaTime;
                if (m_timer <= 0f)
                {
                    // Once the pause runs out, this same step falls through and starts turning;
                    // the alignment check first runs on the next step.
                    m_isWaiting = false;
                }
                else
                {
                    return; // Pausing, hold current rotation state natively
                }
            }
            else
            {
                // In the turning phase, coming within AngleThreshold starts a new random pause;
                // for example, with a 3 degree threshold, a 2.5 degree gap stops the turn.
                float absoluteAngle = Quaternion.Angle(currentRotation, targetRotation);
                if (absoluteAngle <= AngleThreshold)
                {
                    m_isWaiting = true;
                    m_timer = Random.Range(MinWaitTime, MaxWaitTime);
                    return;
                }
            }
        }

        // RotateTowards never overshoots the target; at 90 degrees per second and a 0.02 second
        // fixed step, each step turns at most 1.8 degrees.
        Quaternion nextRotation = Quaternion.RotateTowards(currentRotation, targetRotation, TurnSpeed * Time.fixedDeltaTime);

        if (m_rigidbody != null)
        {
            m_rigidbody.MoveRotation(nextRotation);
        }
        else
        {
            transform.rotation = nextRotation;
        }
    }
}
