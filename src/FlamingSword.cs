/*
 * Turns a melee weapon's fire effect on and off while it is held, using a downward touchpad press
 * or, in streamlined mode, the BY button. Setting the fire state switches the visuals, particles,
 * emissive glow and audio together. Audio plays the start clip, then a coroutine switches to the
 * looping clip once the start clip has finished, but only if the fire is still on. Letting go
 * while lit starts a delayed extinguish, and grabbing the weapon again before the delay ends
 * cancels it.
 */
using System.Collections;
using FistVR;
using UnityEngine;

public class FlamingSword : FVRMeleeWeapon
{
    [Header("Fire Effects")]
    public GameObject fireVisuals;
    public ParticleSystem fireParticles;
    public AudioSource audioSource;
    public AudioClip startClip;
    public AudioClip loopClip;
    public AudioClip endClip;

    [Header("Glow Emission")]
    public Renderer glowRenderer;
    public Color glowColor = Color.red;
    public float glowIntensity = 2f;

    [Header("Timing")]
    public float extinguishDelay = 2f;

    private bool isOn = false;
    private Coroutine extinguishCoroutine;
    private Coroutine loopCoroutine;

    protected new void Start()
    {
        // Begins unlit and silent, skipping the end clip.
        SetFireState(false, false);
    }

    void Update()
    {
        if (!IsHeld || m_hand == null)
        {
            if (isOn && extinguishCoroutine == null)
            {
                extinguishCoroutine = StartCoroutine(ExtinguishAfterDelay());
            }
            return;
        }

        // Being held again cancels the pending extinguish, so the flame stays lit.
        if (extinguishCoroutine != null)
        {
            StopCoroutine(extinguishCoroutine);
            extinguishCoroutine = null;
        }

        FistVR.HandInput input = m_hand.Input;

        bool hadInput = false;
        if (m_hand.IsInStreamlinedMode)
        {
            hadInput = input.BYButtonDown;
        }
        else
        {
            // Only presses more than 0.2 from the centre and within 45 degrees of straight down
            // count: (0.1,-0.9) toggles, while (0.9,-0.1), about 84 degrees off, does not.
            hadInput = input.TouchpadDown && input.TouchpadAxes.magnitude > 0.2f &&
                Vector2.Angle(input.TouchpadAxes, Vector2.down) < 45f;
        }

        if (hadInput)
        {
            isOn = !isOn;
            SetFireState(isOn);
        }
    }

    void SetFireState(bool on, bool playEndSound = true)
    {
        if (fireVisuals != null) fireVisuals.SetActive(on);

        if (fireParticles != null)
        {
            if (on) fireParticles.Play();
            else fireParticles.Stop();
        }

        if (glowRenderer != null)
        {
            if (on)
            {
                glowRenderer.material.EnableKeyword("_EMISSION");
                // With the defaults, red times 2 gives an HDR emission of RGB (2,0,0).
                glowRenderer.material.SetColor("_EmissionColor", glowColor * glowIntensity);
            }
            else
            {
                glowRenderer.material.DisableKeyword("_EMISSION");
                glowRenderer.material.SetColor("_EmissionColor", Color.black);
            }
        }

        if (audioSource != null)
        {
            audioSource.Stop();
            // Stopping the old start timer stops a quick off-then-on toggle from switching to the
            // loop clip early.
            if (loopCoroutine != null) StopCoroutine(loopCoroutine);

            if (on && startClip != null)
            {
                audioSource.clip = startClip;
                audioSource.loop = false;
                audioSource.Play();
                loopCoroutine = StartCoroutine(PlayLoopAfterDelay(startClip.length));
            }
            else if (!on && playEndSound && endClip != null)
            {
                audioSource.clip = endClip;
                audioSource.loop = false;
                audioSource.Play();
            }
        }
    }

    IEnumerator PlayLoopAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Rechecking isOn means the loop clip never starts if the fire has gone out in the
        // meantime.
        if (isOn && loopClip != null)
        {
            audioSource.clip = loopClip;
            audioSource.loop = true;
            audioSource.Play();
        }
    }

    IEnumerator ExtinguishAfterDelay()
    {
        yield return new WaitForSeconds(extinguishDelay);
        isOn = false;
        SetFireState(false);
        // Clearing the handle lets Update schedule another extinguish after a later release.
        extinguishCoroutine = null;
    }
}
