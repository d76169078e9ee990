/*
 * Grabbing this part pulls the magazine out of the attachable firearm and passes it straight into
 * the grabbing hand; it is interactable only while a magazine is loaded.
 */
using FistVR;
using UnityEngine;

public class UBFlameTankRelease : FVRInteractiveObject {
    public AttachableFirearm AFireArm;

    public override bool IsInteractable() {
        return AFireArm != null && AFireArm.Magazine != null;
    }

    public override void BeginInteraction(FVRViveHand hand) {
        if (AFireArm == null) {
            return;
        }
        if (AFireArm.Magazine != null) {
            FVRFireArmMagazine mag = AFireArm.Magazine;
            AFireArm.EjectMag(false);
            hand.ForceSetInteractable(mag);
            mag.BeginInteraction(hand);
        } else {
            return;
        }
	}
}
