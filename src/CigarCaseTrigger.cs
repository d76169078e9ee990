/*
 * A grab point on the case. When the case is open and still holds cigars, a grab lowers the count
 * and puts a newly spawned cigar straight into the hand; when the case is closed, the grab opens
 * it instead.
 */
using UnityEngine;
using FistVR;
using MeltaLia;

public class CigarCaseTrigger : FVRInteractiveObject
{
    // References to CigarCase script
    public CigarCase cigarCase;
    public GameObject cigarPrefab;

    /// <summary>
    /// At zero cigars the trigger cannot be grabbed at all, so the branch that opens the case never
    /// runs then either.
    /// </summary>
    public override bool IsInteractable()
    {
        return cigarCase.HasADing() && base.IsInteractable();  // Check if there is a ding to remove and if the trigger is usable
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        // Call the modified SimpleInteraction method
        SimpleInteraction(hand);
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);

        if (cigarCase.IsOpen())
        {
            cigarCase.RemoveDing();

            // Instantiate an object and hand it to the player
            GameObject spawnedObject = Instantiate(cigarPrefab, hand.Input.Pos, hand.Input.Rot);
            FVRPhysicalObject interactive = spawnedObject.GetComponent<FVRPhysicalObject>();
            hand.ForceSetInteractable(interactive);
            interactive.BeginInteraction(hand);
        }
        else
        {
            cigarCase.Open();
        }
    }
}
