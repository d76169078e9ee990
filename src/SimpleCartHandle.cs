/*
 * Acts as a grab handle on a SimpleCart: it reports grab begin, update and end to that cart, which
 * turns the hand positions into motion. It also ends the grab once the hand is 0.65 units or more
 * from the handle.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Draggable native H3VR handle for a shopping cart. Forwarding hand updates to parent SimpleCart.
/// </summary>
public class SimpleCartHandle : FVRInteractiveObject
{
    [Tooltip("Reference to the parent SimpleCart script. If null, automatically found in parent.")]
    public SimpleCart Cart;

    private SimpleCart m_cart;

    public override void Awake()
    {
        base.Awake();
        // An assigned Cart takes priority over the parent search.
        m_cart = (Cart != null) ? Cart : GetComponentInParent<SimpleCart>();
        this.EndInteractionIfDistant = true;
        this.EndInteractionDistance = 0.65f;
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        if (m_cart != null)
        {
            m_cart.OnHandleGrabBegin(this, hand);
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);
        if (m_cart != null)
        {
            m_cart.OnHandleGrabUpdate(this, hand);
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        // Reports to the cart before the base teardown, so the cart drops this handle's grab entry
        // first.
        if (m_cart != null)
        {
            m_cart.OnHandleGrabEnd(this, hand);
        }
        base.EndInteraction(hand);
    }

    public override void TestHandDistance()
    {
        if (this.EndInteractionIfDistant && m_hand != null)
        {
            // Measures from m_handPos to the handle's position.
            if (Vector3.Distance(m_handPos, this.Transform.position) >= this.EndInteractionDistance)
            {
                ForceBreakInteraction();
            }
        }
    }
}
