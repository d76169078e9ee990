/*
 * Slides an attachable open-bolt weapon's charging handle along the line between two marker
 * transforms while a hand holds it, reporting how far it is pulled to the bolt, and springs it
 * forward once released. Awake caches the local Z of both ends, UpdateInteraction places the
 * handle at the hand's projection and passes a 0 to 1 fraction to the bolt, and FVRUpdate calls
 * UpdateHandle each frame to move it forward when not held, classify it as Forward, Middle or
 * Rear, and play a receiver sound on reaching either end. m_currentHandleZ is shared by the held
 * path and the spring path.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Custom charging handle component for AttachableOpenBoltWeapon.
/// Projects the holding hand onto the line segment between Point_Fore and Point_Rear in world space,
/// so the handle slides parallel to the slot without sagging or rotating while held.
/// When released, the handle springs back forward along its local Z axis.
/// Optionally swings a rotating latch part depending on the side it is grabbed from.
/// </summary>
public class AttachableOpenBoltChargingHandle : FVRInteractiveObject
{
    [Header("Component Connections")]
    [Tooltip("Reference to the parent attachable open bolt weapon.")]
    public AttachableOpenBoltWeapon Receiver;

    [Tooltip("Reference to the attachable open bolt.")]
    public AttachableOpenBoltReceiverBolt Bolt;

    [Header("Travel Limit Points")]
    [Tooltip("Transform marking the handle's forward resting position.")]
    public Transform Point_Fore;
    [Tooltip("Transform marking the handle's maximum rearward pull position.")]
    public Transform Point_Rear;

    [Header("Rotating Latch Part")]
    [Tooltip("If true, animates a rotating charging handle latch when grabbed.")]
    public bool HasRotatingPart;
    [Tooltip("Transform of the rotating latch piece.")]
    public Transform RotatingPart;

    [Tooltip("Neutral rotation of the latch.")]
    public Vector3 RotatingPartNeutralEulers;
    [Tooltip("Rotated latch orientation when grabbed from the left.")]
    public Vector3 RotatingPartLeftEulers;
    [Tooltip("Rotated latch orientation when grabbed from the right.")]
    public Vector3 RotatingPartRightEulers;

    /// <summary>
    /// Compared with each other in UpdateHandle so sounds play only on a change of position, not
    /// every frame.
    /// </summary>
    public HandlePos CurPos;
    public HandlePos LastPos;

    /// <summary>
    /// Point_Fore.localPosition.z is compared with the handle's own localPosition.z, so the markers
    /// need to share the handle's parent for the values to line up.
    /// </summary>
    private float m_handleZ_forward;
    private float m_handleZ_rear;
    /// <summary>
    /// Written by the held path from the projected position and by the spring path while returning.
    /// </summary>
    private float m_currentHandleZ;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Speed when returning forward under spring tension.")]
    public float ForwardSpeed = 15f;

    public enum HandlePos
    {
        Forward = 0,
        Middle = 1,
        Rear = 2
    }

    public override void Awake()
    {
        base.Awake();
        if (Receiver == null)
        {
            Receiver = GetComponentInParent<AttachableOpenBoltWeapon>();
        }

        if (Bolt == null && Receiver != null)
        {
            Bolt = Receiver.Bolt;
        }

        if (Point_Fore != null)
        {
            m_handleZ_forward = Point_Fore.localPosition.z;
        }
        else
        {
            // Without a fore marker, the handle's starting position is taken as forward.
            m_handleZ_forward = transform.localPosition.z;
        }

        if (Point_Rear != null)
        {
            m_handleZ_rear = Point_Rear.localPosition.z;
        }
        else
        {
            // Backup fallback if Point_Rear is not assigned, shift back 80mm along local Z
            m_handleZ_rear = m_handleZ_forward - 0.08f;
        }

        // Both positions start at Forward, so no sound plays on the first frame.
        m_currentHandleZ = m_handleZ_forward;
        CurPos = HandlePos.Forward;
        LastPos = HandlePos.Forward;
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        // All three references are required to move the handle; without them the latch rotation
        // below still runs.
        if (Point_Fore != null && Point_Rear != null && Bolt != null)
        {
            // 1. Calculate hand projection on the line segment between Fore and Rear in world space
            Vector3 closestPoint = GetClosestPointOnSegment(Point_Fore.position, Point_Rear.position, hand.Input.Pos);

            // 2. Directly set the world position along the line segment.
            // This prevents handle falling, sagging, side-ways detachment, or jittering,
            // and keeps the handle from rotating.
            transform.position = closestPoint;

            // 3. Compute normalized position [0.0 (forward) ... 1.0 (rear)] along the local Z axis.
            m_currentHandleZ = transform.localPosition.z;
            // InverseLerp clamps to 0 to 1; with forward 0 and rear -0.08, a handle at -0.02 gives
            // 0.25.
            float normalized = Mathf.InverseLerp(m_handleZ_forward, m_handleZ_rear, m_currentHandleZ);

            // Pass normalized position to Bolt
            Bolt.ChargingHandleHeld(normalized);
        }

        if (HasRotatingPart && RotatingPart != null)
        {
            Vector3 toHandle = (transform.position - hand.PalmTransform.position).normalized;
            // A positive dot means the palm lies on the handle's negative right side, which
            // selects the left orientation.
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
            // Restored before base handling and before telling the bolt of the release.
            RotatingPart.localEulerAngles = RotatingPartNeutralEulers;
        }

        base.EndInteraction(hand);
        if (Bolt != null)
        {
            Bolt.ChargingHandleReleased();
        }
    }

    public void UpdateHandle()
    {
        // Spring the handle back forward when released
        if (!IsHeld && Mathf.Abs(m_currentHandleZ - m_handleZ_forward) > 0.0005f)
        {
            m_currentHandleZ = Mathf.MoveTowards(m_currentHandleZ, m_handleZ_forward, Time.deltaTime * ForwardSpeed);
            Vector3 localPos = transform.localPosition;
            localPos.z = m_currentHandleZ;
            transform.localPosition = localPos;
        }

        // A 3 mm band marks each end; with forward 0 and rear -0.08, Z of -0.078 is Rear and -0.04
        // is Middle.
        if (Mathf.Abs(m_currentHandleZ - m_handleZ_forward) < 0.003f)
        {
            CurPos = HandlePos.Forward;
        }
        else if (Mathf.Abs(m_currentHandleZ - m_handleZ_rear) < 0.003f)
        {
            CurPos = HandlePos.Rear;
        }
        else
        {
            CurPos = HandlePos.Middle;
        }

        // Entering Middle plays no sound; only arrival at Forward or Rear does.
        if (LastPos != CurPos)
        {
            if (CurPos == HandlePos.Forward)
            {
                if (Receiver != null)
                {
                    Receiver.PlayAudioEvent(FirearmAudioEventType.HandleForward, 1f);
                }
            }
            else if (CurPos == HandlePos.Rear)
            {
                if (Receiver != null)
                {
                    Receiver.PlayAudioEvent(FirearmAudioEventType.HandleBack, 1f);
                }
            }
        }

        LastPos = CurPos;
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();
        UpdateHandle();
    }

    private Vector3 GetClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 ab = b - a;
        float ab2 = ab.sqrMagnitude;
        // A near-zero segment, with both markers in one place, returns the fore point instead of
        // dividing by zero.
        if (ab2 < 0.000001f)
        {
            return a;
        }

        // Projection parameter: with a at the origin, b at (0, 0, -0.08) and the hand at (0.05, 0,
        // -0.02), t is 0.25, giving (0, 0, -0.02).
        float t = Vector3.Dot(point - a, ab) / ab2;
        t = Mathf.Clamp01(t);
        return a + (ab * t);
    }
}
