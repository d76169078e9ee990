/*
 * Drives a handheld compass: a lid that eases between two Euler poses and a needle that turns
 * toward NorthDirection with damping and a small sine wobble. ToggleLid flips the lid state and
 * plays a sound. UpdateInteraction calls it from a face-button press in streamlined mode, or
 * otherwise from a vertical touchpad swipe.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Standalone native H3VR Compass script.
/// Features lid toggle via buttons or touchpad swipe, native ViveHand streamline interface handling,
/// and smooth needle dynamics.
/// </summary>
public class Compass : FVRPhysicalObject
{
    [Header("Compass Lid")]
    public Transform Lid;
    public AudioSource openCloseAudioSource;
    public AudioClip openClip;
    public AudioClip closeClip;

    [Header("Compass Needle")]
    public Transform Needle;
    public float openRotationX = 90.0f;
    public float openRotationY = 0.0f;
    public float openRotationZ = 0.0f;
    public float closeRotationX = 0.0f;
    public float closeRotationY = 0.0f;
    public float closeRotationZ = 0.0f;
    public float lidRotationSpeed = 5f;

    [Tooltip("The direction that is considered North. Default is (0,0,1) (Z+).")]
    public Vector3 NorthDirection = Vector3.forward;
    public float needleSmoothTime = 0.5f;
    public float needleWobbleAmount = 2f;
    public float needleWobbleSpeed = 5f;

    private bool isOpen = false;
    private bool isTouching = false;
    private Vector2 initTouch = Vector2.zero;
    private Vector2 lastTouchPoint = Vector2.zero;
    private float currentNeedleAngle = 0.0f;
    private float needleVelocity = 0.0f;

    private void Update()
    {
        Quaternion targetRotation = isOpen
            ? Quaternion.Euler(openRotationX, openRotationY, openRotationZ)
            : Quaternion.Euler(closeRotationX, closeRotationY, closeRotationZ);

        if (Lid != null)
        {
            // Moves a fraction (deltaTime × lidRotationSpeed) of the remaining rotation each
            // frame, so the lid slows as it nears its pose.
            Lid.localRotation = Quaternion.Lerp(Lid.localRotation, targetRotation, Time.deltaTime * lidRotationSpeed);
        }

        if (Needle != null)
        {
            Vector3 normalizedNorth = NorthDirection.normalized;
            Vector3 forwardOnPlane = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
            Vector3 targetDirOnPlane = Vector3.ProjectOnPlane(normalizedNorth, Vector3.up);

            // Signed angle between the compass forward and north on the horizontal plane
            float rawTargetAngle = Mathf.Atan2(Vector3.Cross(forwardOnPlane, targetDirOnPlane).y, Vector3.Dot(forwardOnPlane, targetDirOnPlane)) * Mathf.Rad2Deg;

            // Apply directional fluid wobble
            float wobble = Mathf.Sin(Time.time * needleWobbleSpeed) * needleWobbleAmount;
            // Adds up to ±needleWobbleAmount degrees, repeating every 2π / needleWobbleSpeed
            // seconds, about 1.26 s at the default 5.
            rawTargetAngle += wobble;

            // Smoothly damp the angle using continuous shortest-path angle
            currentNeedleAngle = Mathf.SmoothDampAngle(currentNeedleAngle, rawTargetAngle, ref needleVelocity, needleSmoothTime);

            // Set local rotation Y only
            Needle.localRotation = Quaternion.Euler(0, currentNeedleAngle, 0);
        }
    }

    public void ToggleLid()
    {
        isOpen = !isOpen;
        if (openCloseAudioSource != null)
        {
            openCloseAudioSource.PlayOneShot(isOpen ? openClip : closeClip);
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (hand.IsInStreamlinedMode)
        {
            if (hand.Input.BYButtonDown || hand.Input.AXButtonDown)
            {
                ToggleLid();
            }
        }
        else
        {
            // Records the swipe start only on the first non-zero touch, ignoring a (0,0) reading.
            if (hand.Input.TouchpadTouched && !isTouching && hand.Input.TouchpadAxes != Vector2.zero)
            {
                isTouching = true;
                initTouch = hand.Input.TouchpadAxes;
            }

            if (hand.Input.TouchpadTouchUp && isTouching)
            {
                isTouching = false;
                // Uses lastTouchPoint, which was stored on the previous frame because the
                // assignment below runs after this check. A swipe from y = -0.4 to y = 0.3 gives
                // 0.7 and toggles the lid.
                Vector2 delta = (lastTouchPoint - initTouch);
                float dUpDown = delta.y;

                if (dUpDown > 0.5f || dUpDown < -0.5f)
                {
                    ToggleLid();
                }

                initTouch = Vector2.zero;
                lastTouchPoint = Vector2.zero;
            }

            lastTouchPoint = hand.Input.TouchpadAxes;
        }
    }
}
