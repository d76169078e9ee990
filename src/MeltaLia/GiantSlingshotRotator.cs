/*
 * A grab handle that turns a mounted GiantSlingshot: on grab it passes the filtered hand position
 * to BeginHandAdjust, then on each update to UpdateHandAdjust, which turns the slingshot
 * horizontally or vertically by the angle swept.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class GiantSlingshotRotator : FVRInteractiveObject
    {
        [Tooltip("Reference to the GiantSlingshot this rotator controls.")]
        public GiantSlingshot Slingshot;
        
        [Tooltip("If true, this rotator adjusts horizontally; otherwise, vertically.")]
        public bool IsHorizontal = true;

        /// <summary>
        /// Grabbable only while the slingshot is mounted and not in a hand, matching the check
        /// UpdateHandAdjust makes.
        /// </summary>
        public override bool IsInteractable()
        {
            return Slingshot != null && !Slingshot.IsHeld && Slingshot.m_isCol 
                && base.IsInteractable();
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            if (Slingshot != null)
            {
                Slingshot.BeginHandAdjust(hand.Input.FilteredPos, IsHorizontal);
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            if (Slingshot != null)
            {
                Slingshot.UpdateHandAdjust(hand.Input.FilteredPos, IsHorizontal);
            }
        }
    }
}
