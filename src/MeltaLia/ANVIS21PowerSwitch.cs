/*
 * Provides a clickable switch that toggles an ANVIS21Control's power and rotates itself between
 * off and on angles. m_lerp tracks the switch position from 0 to 1 and moves toward the control's
 * state each frame, so the switch follows power changes from any source.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class ANVIS21PowerSwitch : FVRInteractiveObject
    {
        public ANVIS21Control control;
        public Transform switchTransform;
        public Vector3 offEulerAngles;
        public Vector3 onEulerAngles;
        public float lerpSpeed = 8f;

        /// <summary>
        /// At lerpSpeed 8, a full swing from 0 to 1 takes one eighth of a second.
        /// </summary>
        private float m_lerp;
        protected void Awake()
        {
            base.Awake();
            if (switchTransform == null)
            {
                // Falls back to rotating this object itself.
                switchTransform = this.transform;
            }

            if (control != null)
            {
                // Snaps to the current state at startup so the switch does not animate on load.
                m_lerp = control.IsOn ? 1f : 0f;
                switchTransform.localEulerAngles =
                    Vector3.Lerp(offEulerAngles, onEulerAngles, m_lerp);
            }
        }

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            if (control == null)
                return;

            control.SetPower(!control.IsOn);
        }
        public override void FVRUpdate()
        {
            base.FVRUpdate();

            if (control == null || switchTransform == null)
                return;

            float target = control.IsOn ? 1f : 0f;

            m_lerp = Mathf.MoveTowards(
                m_lerp,
                target,
                Time.deltaTime * lerpSpeed
            );

            switchTransform.localEulerAngles =
                Vector3.Lerp(
                    offEulerAngles,
                    onEulerAngles,
                    m_lerp
                );
        }
    }
}
