/*
 * Turns a grab on this release into holding the tank: when grabbed, it ejects the attachable
 * firearm's magazine and moves the hand's interaction onto that tank.
 */
using FistVR;
using UnityEngine;

public class UBFlameTankRelease : FVRInteractiveObject
{
    public AttachableFirearm AFireArm;

    /// <summary>
    /// Only offers an interaction while a tank is loaded.
    /// </summary>
    public override bool IsInteractable()
    {
        return AFireArm != null && AFireArm.Magazine != null;
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        if (AFireArm == null) return;

        // Grab the current tank before ejecting!
        if (AFireArm.Magazine != null)
        {
            FVRFireArmMagazine oldTank = AFireArm.Magazine;

            AFireArm.EjectMag(false);

            // Forcing the hand's interactable and then starting the tank's interaction makes the
            // hand hold the tank instead of this release.
            hand.ForceSetInteractable(oldTank);
            oldTank.BeginInteraction(hand);
        }
        else
        {
            return;
        }
    }
}
