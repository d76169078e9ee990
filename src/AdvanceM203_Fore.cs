/*
 * Slides the launcher's tube while it is mounted on a rifle, extending the base underbarrel fore.
 * At startup it takes over the launcher's forward and rearward points. Each frame it projects the
 * holding hand onto the line between them and moves the tube toward that spot, unless the barrel
 * latch pins it at Rear. The launcher reads CurrentZ and CurPos every frame, and copies them to or
 * from the standalone grip when the mount state changes.
 */
using UnityEngine;
using FistVR;

public class AdvanceM203_Fore : M203_Fore
{
    [Header("Launcher Connections")]
    [Tooltip("Reference to the parent AdvanceM203 launcher. Automatically found if null.")]
    public AdvanceM203 AdvanceLauncher;

    [HideInInspector]
    public float CurrentZ = 0f;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Barrel Latch Configuration")]
    [Tooltip("If true, requires pressing the release button or trigger to unlock the barrel. If false, slides freely.")]
    public bool LockTubeInBattery = true;

    private bool m_isLatchReleased = false;
    private bool m_hasRattled = false;

    public override void Awake()
    {
        base.Awake();

        if (AdvanceLauncher == null)
        {
            AdvanceLauncher = GetComponentInParent<AdvanceM203>();
        }

        // Map the base class's reference points to this slider instance
        if (AdvanceLauncher != null)
        {
            if (AdvanceLauncher.Point_Forward != null)
            {
                // The inherited points are replaced by the launcher's, so both grips slide between
                // the same ends; a null launcher point keeps the one already assigned.
                Point_Forward = AdvanceLauncher.Point_Forward;
            }
            if (AdvanceLauncher.Point_Rearward != null)
            {
                Point_Rearward = AdvanceLauncher.Point_Rearward;
            }
        }

        // Calculate start Z coordinate according to parent launch space
        Transform localSpace = (AdvanceLauncher != null) ? AdvanceLauncher.transform : transform.parent;
        Vector3 startPos = (Point_Rearward != null) ? Point_Rearward.position : transform.position;

        // The start Z comes from Point_Rearward in the launcher's space. It falls back to this
        // object's own position and its parent's space when no launcher is found.
        CurrentZ = localSpace.InverseTransformPoint(startPos).z;
        CurPos = M203_Fore.ForePos.Rear;
        // LastPos is reset as well, so the previous and current positions agree at Rear from the
        // start.
        LastPos = M203_Fore.ForePos.Rear;

        // Commit initial local Z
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
            // The release input matches the standalone grip: the trigger, or a touchpad press more
            // than 0.2 from centre and within 45 degrees of straight down.
            if (hand.Input.TouchpadPressed && touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.down) < 45f || hand.Input.TriggerPressed)
            {
                isReleasePressed = true;
            }
        }

        // Feedback fires once per press. Letting go keeps the latch open while the tube is away
        // from Rear and closes it again at Rear, so the tube relocks each time it returns to
        // battery.
        if (isReleasePressed && !m_isLatchReleased)
        {
            m_isLatchReleased = true;
            if (AdvanceLauncher != null)
            {
                AdvanceLauncher.PlayLatchSound(transform.position);
            }
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);

            if (EnableDebugLogging)
            {
                Debug.Log("[AdvanceM203_Fore] Barrel latch unlocked via input.");
            }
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
        if (AdvanceLauncher == null)
        {
            return;
        }

        Transform launcherSpace = AdvanceLauncher.transform;

        Vector3 pointForwardW = (Point_Forward != null) ? Point_Forward.position : transform.position;
        Vector3 pointRearwardW = (Point_Rearward != null) ? Point_Rearward.position : transform.position;

        float forwardZ = launcherSpace.InverseTransformPoint(pointForwardW).z;
        float rearwardZ = launcherSpace.InverseTransformPoint(pointRearwardW).z;

        float minZ = Mathf.Min(rearwardZ, forwardZ);
        float maxZ = Mathf.Max(rearwardZ, forwardZ);

        if (IsHeld && m_hand != null)
        {
            // The closest point on the segment between the two ends becomes the target, expressed
            // as launcher-space Z.
            Vector3 closestPoint = base.GetClosestValidPoint(pointForwardW, pointRearwardW, m_hand.Input.Pos);
            float targetZ = launcherSpace.InverseTransformPoint(closestPoint).z;

            // The latch pins the tube only when it starts the frame at Rear with no release. Once
            // the tube leaves Rear, the latch stays open until the tube comes back.
            if (LockTubeInBattery && CurPos == M203_Fore.ForePos.Rear && !m_isLatchReleased)
            {
                float targetDiff = Mathf.Abs(targetZ - rearwardZ);
                if (targetDiff > 0.02f)
                {
                    if (!m_hasRattled)
                    {
                        m_hasRattled = true;
                        AdvanceLauncher.PlayAudioEvent((FirearmAudioEventType)12, 1f);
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
                // The tube follows the hand at up to 15 units per second, so a target 0.3 away is
                // reached in 0.02 seconds.
                CurrentZ = Mathf.MoveTowards(CurrentZ, targetZ, 15f * Time.deltaTime);
            }
        }
        else
        {
            m_hasRattled = false;
        }

        // Clamping keeps the tube between the two ends even if the ends are swapped in Z.
        CurrentZ = Mathf.Clamp(CurrentZ, minZ, maxZ);

        Vector3 lp = transform.localPosition;
        lp.z = CurrentZ;
        transform.localPosition = lp;

        const float epsilon = 0.005f;
        // The state is chosen with a 0.005 tolerance, checking Forward before Rear; everything
        // else is Mid.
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

    public void CloseEvent()
    {
    }

    public void OpenEvent()
    {
    }

    public void EjectEvent()
    {
    }
}
