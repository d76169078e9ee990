/*
 * Grabbable flare head that passes its events to the owning FlareBody: a grab or losing its parent
 * detaches it, and collisions and trigger entries become strike attempts.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class FlareHead : FVRPhysicalObject
    {
        [Header("Owner")]
        public FlareBody Body;

        [Header("Strike Collider")]
        public Collider StrikeCollider;

        public override void Awake()
        {
            base.Awake();
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);

            if (Body != null)
            {
                Body.DetachHead();
            }
        }

        public void ReturnToBody()
        {
            if (Body == null) return;

            // A held head stays loose; the body's return coroutine waits for release before
            // calling this.
            if (IsHeld)
                return;

            Body.AttachHead();
        }

        private void OnTransformParentChanged()
        {
            // Fires on any reparent, but only unparenting detaches; attaching sets a non-null
            // parent.
            if (Body != null && transform.parent == null)
            {
                Body.DetachHead();
            }
        }
		
		// Main strike path: collision-based
		public override void OnCollisionEnter(Collision col)
        {
            base.OnCollisionEnter(col);
			
			// Needs both Body and StrikeCollider; without them, contacts never count as strikes.
			if (Body != null && StrikeCollider != null)
            {
                Body.TryStrikeFromHead(StrikeCollider, col);
            }
		}
		
		// Fallback: trigger-based strike
        private void OnTriggerEnter(Collider other)
        {
            if (Body != null && StrikeCollider != null)
            {
                Body.TryStrikeFromHead(StrikeCollider, other);
            }
        }
    }
}
