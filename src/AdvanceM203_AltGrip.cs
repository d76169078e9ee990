/*
 * Slides the launcher's tube when the launcher is used standalone. It projects the holding hand
 * onto the line between the launcher's forward and rearward points and eases the tube toward that
 * spot. A latch pins the tube at Rear until the release input is pressed, and it re-engages once
 * the tube is back at Rear and the input is let go. The resulting Z and its Forward, Mid or Rear
 * state are public, so the launcher can read them each frame and hand them to the mounted grip.
 */
using UnityEngine;
using FistVR;

public class AdvanceM203_AltGrip : FVRAlternateGrip
{
    [Header("Launcher Connections")]
    [Tooltip("Reference to the parent AdvanceM203 launcher.")]
    public AdvanceM203 Launcher;

    [HideInInspector]
    public M203_Fore.ForePos CurPos = M203_Fore.ForePos.Rear;
    [HideInInspector]
    public float CurrentZ = 0f;

    [Header("Barrel Latch Configuration")]
    [Tooltip("If true, requires pressing the release button or trigger to unlock the barrel. If false, slides freely.")]
    public bool LockTubeInBattery = true;

    private bool m_isLatchReleased = false;
    private bool m_hasRattled = false;

    public override void Awake()
    {
        base.Awake();

        if (Launcher == null)
        {
            Launcher = GetComponentInParent<AdvanceM203>();
        }

        Transform localSpace = (Launcher != null) ? Launcher.transform : transform.parent;
        Vector3 startPos = (Launcher != null && Launcher.Point_Rearward != null) ? Launcher.Point_Rearward.position : transform.position;

        // CurrentZ is in the launcher's local space, so writing it to localPosition places the
        // grip correctly when its parent shares that space.
        CurrentZ = localSpace.InverseTransformPoint(startPos).z;
        CurPos = M203_Fore.ForePos.Rear;

        Vector3 lp = transform.localPosition;
        lp.z = CurrentZ;
        transform.localPosition = lp;
    }

    public void SyncState(float z, M203_Fore.ForePos pos)
    {
        CurrentZ = z;
        CurPos = pos;
        Vector3 lp = transform.localPosition;
        lp.z = CurrentZ;
        transform.localPosition = lp;
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        m_isLatchReleased = false;
        m_hasRattled = false;
        base.EndInteraction(hand);
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        bool isReleasePressed = false;

        if (hand.IsInStreamlinedMode)
        {
            if (hand.Input.TouchpadPressed || hand.Input.BYButtonDown || hand.Input.BYButtonPressed || hand.Input.TriggerPressed)
            {
                isReleasePressed = true;
            }
        }
        else
        {
            Vector2 touchpadAxes = hand.Input.TouchpadAxes;
            // && binds tighter than ||, so the trigger alone releases the latch, as does a
            // touchpad press in the lower quarter. For example, axes (0.1, -0.5) have magnitude
            // 0.51 and lie about 11 degrees from down, so they count.
            if (hand.Input.TouchpadPressed && touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.down) < 45f || hand.Input.TriggerPressed)
            {
                isReleasePressed = true;
            }
        }

        // The latch sound and buzz play only on the first frame of release. While the input is up,
        // the latch stays open away from Rear and locks again once the tube is back at Rear.
        if (isReleasePressed && !m_isLatchReleased)
        {
            m_isLatchReleased = true;
            if (Launcher != null)
            {
                Launcher.PlayLatchSound(transform.position);
            }
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }
        else if (!isReleasePressed && CurPos != M203_Fore.ForePos.Rear)
        {
            m_isLatchReleased = true;
        }
        else if (!isReleasePressed && CurPos == M203_Fore.ForePos.Rear)
        {
            m_isLatchReleased = false;
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();
        UpdateSlide();
    }

    public void UpdateSlide()
    {
        if (Launcher == null)
        {
            return;
        }

        Transform launcherSpace = Launcher.transform;

        // Points are projected into Launcher's localized space
        Vector3 pointForwardW = (Launcher.Point_Forward != null) ? Launcher.Point_Forward.position : transform.position;
        Vector3 pointRearwardW = (Launcher.Point_Rearward != null) ? Launcher.Point_Rearward.position : transform.position;

        float forwardZ = launcherSpace.InverseTransformPoint(pointForwardW).z;
        float rearwardZ = launcherSpace.InverseTransformPoint(pointRearwardW).z;

        float minZ = Mathf.Min(rearwardZ, forwardZ);
        float maxZ = Mathf.Max(rearwardZ, forwardZ);

        if (IsHeld && m_hand != null)
        {
            // The hand is projected onto the segment between the two points and then converted to
            // launcher-space Z.
            Vector3 closestPoint = base.GetClosestValidPoint(pointForwardW, pointRearwardW, m_hand.Input.Pos);
            float targetZ = launcherSpace.InverseTransformPoint(closestPoint).z;

            // Barrel latch lock
            if (LockTubeInBattery && CurPos == M203_Fore.ForePos.Rear && !m_isLatchReleased)
            {
                // Pulling more than 0.02 away from rear while locked rattles once per pull, and
                // the rattle resets when the hand comes back within range. The tube stays pinned
                // at Rear either way.
                float targetDiff = Mathf.Abs(targetZ - rearwardZ);

                if (targetDiff > 0.02f)
                {
                    if (!m_hasRattled)
                    {
                        m_hasRattled = true;
                        Launcher.PlayAudioEvent((FirearmAudioEventType)12, 1f);
                        m_hand.Buzz(m_hand.Buzzer.Buzz_OnHoverInteractive);
                    }
                }
                else
                {
                    m_hasRattled = false;
                }

                CurrentZ = rearwardZ;
            }
            else
            {
                m_hasRattled = false;
                // The tube moves at most 15 units per second, so at 90 frames per second each step
                // is about 0.17.
                CurrentZ = Mathf.MoveTowards(CurrentZ, targetZ, 15f * Time.deltaTime);
            }
        }
        else
        {
            m_hasRattled = false;
        }

        // Clamp movement
        CurrentZ = Mathf.Clamp(CurrentZ, minZ, maxZ);

        // Commit local grip Z coordinate
        Vector3 lp = transform.localPosition;
        // The clamp above keeps CurrentZ between the two points, whichever of them has the larger
        // Z.
        lp.z = CurrentZ;
        transform.localPosition = lp;

        // Determine Position Enum
        const float epsilon = 0.005f;
        // Within 0.005 of an end counts as that end. Forward is tested first, so points closer
        // together than that read as Forward.
        if (Mathf.Abs(CurrentZ - forwardZ) < epsilon)
        {
            CurPos = M203_Fore.ForePos.Forward;
        }
        else if (Mathf.Abs(CurrentZ - rearwardZ) < epsilon)
        {
            CurPos = M203_Fore.ForePos.Rear;
        }
        else
        {
            CurPos = M203_Fore.ForePos.Mid;
        }
    }
}
