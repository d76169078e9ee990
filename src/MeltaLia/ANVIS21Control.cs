/*
 * Drives a pair of night-vision picture-in-picture scopes from an on/off state. SetPower changes
 * the state and plays the matching sound. Each Update eases both scopes' brightness and gain
 * toward 1 when on or 0 when off, and copies one arm transform's local pose onto another. Start
 * zeroes both scopes, so a device that begins on still fades in.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class ANVIS21Control : MonoBehaviour
    {
        public Transform armreal;
        public Transform armfake;
        public PIPScope scopeL;
        public PIPScope scopeR;
        public AudioEvent powerOn;
        public AudioEvent powerOff;
        /// <summary>
        /// SmoothDamp smooth times in seconds, used for fading in and fading out respectively.
        /// </summary>
        public float onspeed = 0.5f;
        public float offspeed = 0.5f;
        public bool isOn;

        public bool IsOn
        {
            get { return isOn; }
        }


        /// <summary>
        /// Each smoothed value keeps its own SmoothDamp velocity between frames.
        /// </summary>
        private float gainVelL = 0f;
        private float gainVelR = 0f;
        private float brightVelL = 0f;
        private float brightVelR = 0f;

        void Start()
        {
            SetScopesImmediate(0f);
        }
        void Update()
        {
            SyncArms();
            UpdateNVG();
        }


        public void SetPower(bool value)
        {
            // Ignoring a repeated value means the sound plays only on a real change.
            if (isOn == value)
            {
                return;
            }

            isOn = value;

            // play sound
            if (isOn)
            {
                if (powerOn != null)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.UIChirp, powerOn, transform.position);
                }
            }
            else
            {
                if (powerOff != null)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.UIChirp, powerOff, transform.position);
                }
            }

        }

        void SyncArms()
        {
            if (armreal == null || armfake == null)
                return;

            // Copies local, not world, pose, so armfake follows armreal relative to its own
            // parent.
            armfake.localPosition = armreal.localPosition;
            armfake.localRotation = armreal.localRotation;
        }

        void UpdateNVG()
        {
            float targetBrightness = isOn ? 1f : 0f;
            // The smooth time follows the current state, so switching off mid-fade continues with
            // offspeed from wherever the values are.
            float speed = isOn ? onspeed : offspeed;

            if (scopeL != null)
            {
                scopeL.nvDef.nightVisionTargetBrightness =
                    Mathf.SmoothDamp(
                        scopeL.nvDef.nightVisionTargetBrightness,
                        targetBrightness, ref brightVelL,
                        speed
                    );
                scopeL.nightVisionManualGainFactor =
                    Mathf.SmoothDamp(
                        scopeL.nightVisionManualGainFactor,
                        targetBrightness, ref gainVelL,
                        speed
                    );
                // The scope is re-enabled and its parameters pushed every frame, even when fully
                // off.
                scopeL.enabled = true;
                scopeL.UpdateParameters();
            }

            if (scopeR != null)
            {
                scopeR.nvDef.nightVisionTargetBrightness =
                    Mathf.SmoothDamp(
                        scopeR.nvDef.nightVisionTargetBrightness,
                        targetBrightness, ref brightVelR,
                        speed
                    );

                scopeR.nightVisionManualGainFactor =
                    Mathf.SmoothDamp(
                        scopeR.nightVisionManualGainFactor,
                        targetBrightness, ref gainVelR,
                        speed
                    );
                scopeR.enabled = true;
                scopeR.UpdateParameters();
            }
        }

        /// <summary>
        /// Writes the values directly, leaving the SmoothDamp velocities alone and without calling
        /// UpdateParameters.
        /// </summary>
        private void SetScopesImmediate(float value)
        {
            if (scopeL != null)
            {
                scopeL.nvDef.nightVisionTargetBrightness = value;
                scopeL.nightVisionManualGainFactor = value;
            }

            if (scopeR != null)
            {
                scopeR.nvDef.nightVisionTargetBrightness = value;
                scopeR.nightVisionManualGainFactor = value;
            }
        }

    }
}
