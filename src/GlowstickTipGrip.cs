using UnityEngine;
using FistVR;

/// <summary>
/// Helper script for glowstick tip grip interactables.
/// Calls extendable hooks on RealisticGlowstick for grab behaviors.
/// </summary>
public class GlowstickTipGrip : FVRInteractiveObject
{
    [Tooltip("Reference to the parent RealisticGlowstick script. If null, automatically found in parent.")]
    public RealisticGlowstick Glowstick;

    private RealisticGlowstick m_glowstick;

    public override void Awake()
    {
        base.Awake();
        // Find the glowstick reference
        m_glowstick = Glowstick != null ? Glowstick : GetComponentInParent<RealisticGlowstick>();
        
        // Make grab release if hand too far
        EndInteractionIfDistant = true;
        EndInteractionDistance = 0.35f;
    }

    public override bool IsInteractable()
    {
        if (m_glowstick == null)
        {
            return false;
        }

        if (!m_glowstick.IsHeld || m_glowstick.IsCracked)
        {
            return false;
        }

        return base.IsInteractable();
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        if (m_glowstick != null)
        {
            m_glowstick.OnTipGrabBegin(hand);
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);
        if (m_glowstick != null)
        {
            m_glowstick.OnTipGrabUpdate(hand);
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        if (m_glowstick != null)
        {
            m_glowstick.OnTipGrabEnd(hand);
        }
        base.EndInteraction(hand);
    }

    public override void TestHandDistance()
    {
        if (EndInteractionIfDistant && m_hand != null)
        {
            if (Vector3.Distance(m_handPos, Transform.position) >= EndInteractionDistance)
            {
                ForceBreakInteraction();
            }
        }
    }
}

/// <summary>
/// One selectable glowstick colour: the light colour and the glow material (RealisticGlowstick.Colors).
/// </summary>
[System.Serializable]
public class GlowStickColor
{
    public Color LightColor;
    public Material Mat;
}
