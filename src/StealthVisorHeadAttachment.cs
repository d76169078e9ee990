/*
 * Makes a head attachment act as a stealth visor. Each frame it checks whether the visor is fully
 * lowered, hides the listed renderers while it is, and requests the configured player power-up
 * again for PowerupDurationSeconds. The visor is put into the opened state on its first frame, and
 * OnDisable turns every listed renderer back on.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;

[HelpURL("https://h3vr-modding.github.io/wiki/docs/h3vr/StealthVisorHeadAttachment.html")]
public class StealthVisorHeadAttachment : HeadAttachment
{
    [Header("Camouflage Tuning")]
    [Tooltip("The visual renderers of the visor that will vanish when active.")]
    public List<Renderer> RenderersToHide = new List<Renderer>();
    
    [Tooltip("H3VR's native power-up type for player camouflage.")]
    public PowerupType StealthPowerupType = PowerupType.Invisibility;
    
    [Tooltip("The intensity of the stealth effect.")]
    public PowerUpIntensity StealthIntensity = PowerUpIntensity.Light;
    
    [Tooltip("The duration flag of the powerup.")]
    public PowerUpDuration StealthDuration = PowerUpDuration.Duration10;

    [Tooltip("Duration in seconds of the stealth power-up per frame update.")]
    public float PowerupDurationSeconds = 0.2f;

    private bool _isFirstFrame = true;

    public void Update()
    {
        base.Update();

        // Runs once, after base.Update, so the visor starts raised.
        if (_isFirstFrame)
        {
            _isFirstFrame = false;
            // By default: Opened
            SetArticulationState(MountArticulationState.MAState_Opened);
        }

        UpdateStealthMechanics();
    }

    /// <summary>
    /// The visor counts as lowered when the state is Closed or the lerp is at most 0.01, so
    /// dragging it down to 0.005 already counts before any Closed state is set.
    /// </summary>
    private void UpdateStealthMechanics()
    {
        // Fully folded down = index 0, Closed - Lerp value 0
        bool isStealthCondition = MAState == MountArticulationState.MAState_Closed || m_mountArticulationLerp <= 0.01f;

        // Hide the visor renderers while stealthed
        if (RenderersToHide != null)
        {
            for (int i = 0; i < RenderersToHide.Count; i++)
            {
                if (RenderersToHide[i] != null)
                {
                    bool show = !isStealthCondition;
                    // Writes only on change, so renderers are toggled once per transition rather
                    // than every frame.
                    if (RenderersToHide[i].enabled != show)
                    {
                        RenderersToHide[i].enabled = show;
                    }
                }
            }
        }

        if ((isStealthCondition) && GM.CurrentPlayerBody != null)
        {
            // Trigger H3VR native stealth / camouflage effects on player body
            GM.CurrentPlayerBody.ActivatePower(
                StealthPowerupType, StealthIntensity, StealthDuration,
                false, false, PowerupDurationSeconds);
        }
    }

    /// <summary>
    /// Without this, a visor disabled while lowered would stay invisible.
    /// </summary>
    private void OnDisable()
    {
        // Failsafe: re-enable geometry if destroyed or un-equipped
        if (RenderersToHide != null)
        {
            for (int i = 0; i < RenderersToHide.Count; i++)
            {
                if (RenderersToHide[i] != null)
                {
                    RenderersToHide[i].enabled = true;
                }
            }
        }
    }
}
