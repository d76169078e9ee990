/*
 * Turns a PIPScope's thermal and night-vision modes off or on together on each simple interaction,
 * with a click sound.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class NVGPowerSwitch : FVRInteractiveObject
    {
        public PIPScope Scope;
        /// <summary>
        /// True means the next press turns both modes off; since it starts true, the first press
        /// switches them off.
        /// </summary>
        [HideInInspector]
        public bool Toggle = true;
        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);
            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, ManagerSingleton<SM>.Instance.AudioEvent_AttachmentClick_Minor, this.transform.position);
            if (Toggle)
            {
                Scope.enableThermal = Scope.enableNightvision = false;
            }
            else
            {
                Scope.enableThermal = Scope.enableNightvision = true;
            }
            Toggle = !Toggle;
        }
    }
}
