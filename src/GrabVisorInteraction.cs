/*
 * Lets the player grab a head attachment's visor and swing it by hand. While the visor is held,
 * the hand's position around this object's pivot becomes an angle, which is mapped to a 0–1
 * articulation value and written straight into the attachment's animated transform. Removal inputs
 * are ignored for the first 0.3 s of a grab. On release, the visor is sent to the closing state if
 * it was left below halfway, and to the opening state otherwise.
 */
using FistVR;
using UnityEngine;

[HelpURL("https://h3vr-modding.github.io/wiki/docs/h3vr/GrabVisorInteraction.html")]
public class GrabVisorInteraction : HeadAttachmentInteraction
{
    [Header("Physical Drag Tuning")]
    [Tooltip("The local angle (in degrees) that maps to the visor being fully pulled down over the eyes.")]
    public float MinDragAngle = -15.0f;

    [Tooltip("The local angle (in degrees) that maps to the visor being flipped fully up.")]
    public float MaxDragAngle = 75.0f;

    private float _grabTime = 0.0f;
    private float _removeInputLockout = 0.3f;
    
    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        // Resetting here makes the removal lockout count from each new grab.
        _grabTime = 0.0f;
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        _grabTime += Time.deltaTime;
        if (_grabTime > _removeInputLockout)
        {
            // Standard removal mechanics: Touchpad up / Y button
            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.BYButtonDown)
                {
                    Remove(hand);
                    return;
                }
            }
            else if (hand.Input.TouchpadDown)
            {
                Vector2 touchpadAxes = hand.Input.TouchpadAxes;
                // Only a touchpad press within 45 degrees of straight up removes the attachment.
                if (Vector2.Angle(touchpadAxes, Vector2.up) <= 45f)
                {
                    Remove(hand);
                    return;
                }
            }
            
        }

        if (Attachment != null)
        {
            // Hand position relative to the pivot
            Vector3 localPos = transform.InverseTransformPoint(hand.Input.Pos);

            // Map hand position to rotational angle
            float rawAngle = Mathf.Atan2(localPos.y, localPos.z) * Mathf.Rad2Deg;

            // Clamp and normalize to 0.0 - 1.0 interval
            float clampedAngle = Mathf.Clamp(rawAngle, MinDragAngle, MaxDragAngle);
            // The angle runs from local +z toward +y: a hand at local y 1, z 1 gives 45 degrees,
            // and with the default range of -15 to 75 that maps to (45+15)/90 ≈ 0.67.
            float lerpValue = Mathf.InverseLerp(MinDragAngle, MaxDragAngle, clampedAngle);

            // Store state locally and blend the 3D transform
            Attachment.m_mountArticulationLerp = lerpValue;
            // The stored lerp drives the same down/up values the attachment uses, so the dragged
            // pose matches its own articulation range.
            Attachment.SetAnimatedComponent(
                Attachment.MountArticulationTransform,
                Mathf.Lerp(Attachment.MountArticulationValuesDownUp.x, Attachment.MountArticulationValuesDownUp.y, lerpValue),
                Attachment.MountArticulationInterp,
                Attachment.MountArticulationAxis);

            // Lock processing state so VR scene doesn't snap-close it
            Attachment.MAState = HeadAttachment.MountArticulationState.MAState_Opening;
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);
        if (Attachment != null)
        {
            // Evaluate where the visor settled
            if (Attachment.m_mountArticulationLerp < 0.5f)
            {
                // Uses the lerp left by the last drag frame: 0.4 closes, and exactly 0.5 opens.
                Attachment.SetArticulationState(HeadAttachment.MountArticulationState.MAState_Closing);
            }
            else
            {
                Attachment.SetArticulationState(HeadAttachment.MountArticulationState.MAState_Opening);
            }
        }
    }
}
