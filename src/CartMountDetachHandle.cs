/*
 * A grab handle that releases its mount's object. Grabbing it while the mount holds something
 * calls DeMountMyObject and then drops the hand at once, so the handle never stays held.
 */
using UnityEngine;
using FistVR;

public class CartMountDetachHandle : FVRInteractiveObject
{
    [Tooltip("Reference to the parent CartTripodMount. If null, automatically found in parent.")]
    public CartTripodMount Mount;

    private CartTripodMount m_mount;

    public override void Awake()
    {
        base.Awake();
        m_mount = Mount != null ? Mount : GetComponentInParent<CartTripodMount>();
        EndInteractionIfDistant = true;
        EndInteractionDistance = 0.25f;
    }

    public override bool IsInteractable()
    {
        if (m_mount == null || !m_mount.HasMountedObject)
        {
            return false;
        }
        return base.IsInteractable();
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        if (m_mount != null)
        {
            m_mount.DeMountMyObject();
        }
        // Drops the hand right after starting the grab, so the grab only triggers the release.
        ForceBreakInteraction();
    }
}
