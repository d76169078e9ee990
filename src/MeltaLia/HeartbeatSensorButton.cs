/*
 * Interactive button that, when used by a hand, forwards to its assigned sensor's power, mute or
 * range method according to Type, then plays a click sound. It also reports whether it is a power
 * button on a running sensor.
 */
using FistVR;
using UnityEngine;

namespace MeltaLia
{
    public class HeartbeatSensorButton : FVRInteractiveObject
    {
        [Header("Button Settings")]
        public HeartbeatSensor TargetSensor;
        public enum ButtonType
        {
            Power,
            Audio,
            RangePlus,
            RangeMinus
        }
        public ButtonType Type;

        public AudioSource ButtonAudioSource;
        public AudioClip ButtonPressClip;

        protected void Awake()
        {
            base.Awake();
        }

        public override void SimpleInteraction(FistVR.FVRViveHand hand)
        {
            base.SimpleInteraction(hand);
            TriggerAction();
        }

        private void TriggerAction()
        {
            // With no sensor assigned it returns early, so no click sound plays either.
            if (TargetSensor == null) return;
            switch (Type)
            {
                case ButtonType.Power:
                    TargetSensor.TogglePower();
                    break;
                case ButtonType.Audio:
                    TargetSensor.ToggleAudio();
                    break;
                case ButtonType.RangePlus:
                    TargetSensor.IncreaseRange();
                    break;
                case ButtonType.RangeMinus:
                    TargetSensor.DecreaseRange();
                    break;
            }

            // Play button click audio
            if (ButtonAudioSource && ButtonPressClip) ButtonAudioSource.PlayOneShot(ButtonPressClip);
        }

        public bool IsToggled
        {
            get
            {
                if (TargetSensor == null) return false;
                // Only a Power button can report toggled. Audio and range buttons always return
                // false.
                return Type == ButtonType.Power && TargetSensor.IsOn;
            }
        }
    }
}
