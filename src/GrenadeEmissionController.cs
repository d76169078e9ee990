/*
 * Makes a capped grenade glow once its caps are off, ramping emission from black to emissionColor
 * times maxIntensity over duration seconds. Start finds the grenade and the renderers, makes one
 * material instance per renderer and zeroes its emission. Update polls the cap state until the
 * ramp begins, or triggerOnStart begins it at once. The LerpEmission coroutine writes each frame's
 * colour through ApplyEmission. OnDestroy destroys the material instances.
 */
using System.Collections;
using FistVR;
using UnityEngine;

/// <summary>
/// Lerps grenade renderer emission from 0 to maxIntensity once the grenade's caps/pin are removed.
/// Requires a Material that supports emission (e.g. Standard shader) on the renderer(s).
/// Attach to the same GameObject as the FVRCappedGrenade, or assign references directly.
/// </summary>
public class GrenadeEmissionController : MonoBehaviour
{
    [Tooltip("If left empty, will try to find an FVRCappedGrenade in parents.")]
    public FVRCappedGrenade grenade;

    [Tooltip("Renderers whose materials' emission will be animated.")]
    public Renderer[] renderers;

    public Color emissionColor = Color.red;

    [Tooltip("Final emission intensity multiplier (0..n). Use values > 1 for bloom glow.")]
    public float maxIntensity = 3f;

    [Tooltip("Seconds to ramp emission from 0 to maxIntensity.")]
    public float duration = 1f;

    [Tooltip("If true, ignores grenade state and triggers immediately on Start. Useful for testing.")]
    public bool triggerOnStart = false;

    [Tooltip("Logs diagnostic info to the console. Disable after confirming it works.")]
    public bool debugMode = true;

    /// <summary>
    /// Index-matched to renderers; a null renderer leaves a null slot here, which ApplyEmission and
    /// OnDestroy skip.
    /// </summary>
    private Material[] m_materialInstances;
    /// <summary>
    /// Set once, when the ramp begins, and never cleared, so the glow starts at most once and
    /// Update stops polling after that.
    /// </summary>
    private bool m_started = false;
    /// <summary>
    /// Shared by both cap branches in Update; it starts at 0, so the first frame logs at once, and
    /// then it limits logging to once per k_debugLogInterval seconds.
    /// </summary>
    private float m_debugLogTimer = 0f;
    private const float k_debugLogInterval = 1f;

    private void Start()
    {
        Log("Start called.");

        // Resolve grenade reference
        if (grenade == null)
        {
            // GetComponentInParent also checks this GameObject itself before walking up the
            // parents.
            grenade = GetComponentInParent<FVRCappedGrenade>();
            if (grenade != null)
                Log("Found FVRCappedGrenade on parent: " + grenade.gameObject.name);
            else
                LogWarn("No FVRCappedGrenade found in parents and none assigned. Emission will never trigger unless triggerOnStart is true.");
        }
        else
        {
            Log("FVRCappedGrenade assigned manually: " + grenade.gameObject.name);
        }

        // Fall back to self renderer if none assigned
        if (renderers == null || renderers.Length == 0)
        {
            // The fallback only applies when the array is null or empty; an array that holds null
            // entries is kept as assigned.
            var selfRenderer = GetComponent<Renderer>();
            if (selfRenderer != null)
            {
                renderers = new Renderer[] { selfRenderer };
                Log("No renderers assigned — using Renderer on this GameObject: " + selfRenderer.name);
            }
            else
            {
                LogWarn("No renderers assigned and no Renderer found on this GameObject. Nothing will glow.");
            }
        }
        else
        {
            Log($"Renderers assigned in Inspector: {renderers.Length} renderer(s).");
        }

        // Get material instances and zero out emission
        if (renderers != null && renderers.Length > 0)
        {
            m_materialInstances = new Material[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null)
                {
                    LogWarn($"Renderer at index {i} is null — skipping.");
                    continue;
                }

                // Reading Renderer.material gives this renderer its own copy of its first
                // material, so other renderers sharing the asset are not changed; any further
                // material slots on the renderer are left alone.
                Material mat = renderers[i].material; // unique instance
                Log($"Renderer[{i}] ({renderers[i].name}) — shader: {mat.shader.name}");

                // Missing support only produces a warning; the keyword and colour are still set
                // below.
                if (!mat.HasProperty("_EmissionColor"))
                {
                    LogWarn($"Renderer[{i}] material '{mat.name}' does not have _EmissionColor. This shader does not support emission via this script. Use the Standard shader.");
                }

                // The keyword is enabled up front so that later colour changes take effect, and
                // black keeps the material dark until the ramp starts.
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", Color.black);
                m_materialInstances[i] = mat;
                Log($"Renderer[{i}] material instance created and emission zeroed.");
            }
        }

        if (triggerOnStart)
        {
            Log("triggerOnStart is true — starting emission ramp immediately.");
            m_started = true;
            // This path ignores the grenade entirely, so it works even when no FVRCappedGrenade
            // was found.
            StartCoroutine(LerpEmission(0f, maxIntensity, duration));
        }
        else
        {
            Log("Waiting for grenade cap conditions in Update.");
        }
    }

    private void Update()
    {
        if (m_started || grenade == null) return;

        bool shouldStart;

        // A grenade with a secondary cap needs both caps removed; otherwise the primary cap alone
        // is enough.
        if (grenade.UsesSecondaryCap)
        {
            shouldStart = grenade.IsPrimaryCapRemoved && grenade.IsSecondaryCapRemoved;
            // The countdown runs even when debugMode is off; only the logging itself is gated.
            m_debugLogTimer -= Time.deltaTime;
            if (debugMode && m_debugLogTimer <= 0f)
            {
                m_debugLogTimer = k_debugLogInterval;
                Debug.Log($"[GrenadeEmission] UsesSecondaryCap=true | IsPrimaryCapRemoved={grenade.IsPrimaryCapRemoved} | IsSecondaryCapRemoved={grenade.IsSecondaryCapRemoved}", this);
            }
        }
        else
        {
            shouldStart = grenade.IsPrimaryCapRemoved;
            m_debugLogTimer -= Time.deltaTime;
            if (debugMode && m_debugLogTimer <= 0f)
            {
                m_debugLogTimer = k_debugLogInterval;
                Debug.Log($"[GrenadeEmission] UsesSecondaryCap=false | IsPrimaryCapRemoved={grenade.IsPrimaryCapRemoved}", this);
            }
        }

        if (shouldStart)
        {
            Log("Cap condition met — starting emission ramp.");
            m_started = true;
            StartCoroutine(LerpEmission(0f, maxIntensity, duration));
        }
    }

    private IEnumerator LerpEmission(float from, float to, float dur)
    {
        Log($"LerpEmission started — from {from} to {to} over {dur}s.");
        float t = 0f;
        // With a duration of 1 and 0.25 second frames, t goes 0.25, 0.5, 0.75, 1, giving
        // intensities 0.75, 1.5, 2.25 and 3 for a maxIntensity of 3. A zero or negative duration
        // skips the loop.
        while (t < dur)
        {
            t += Time.deltaTime;
            float intensity = Mathf.Lerp(from, to, dur <= 0f ? 1f : t / dur);
            ApplyEmission(intensity);
            yield return null;
        }

        // Sets the exact end value, since Mathf.Lerp clamps and the last frame's t may overshoot
        // dur; after a zero duration, this is the only write.
        ApplyEmission(to);
        Log($"LerpEmission complete — final intensity: {to} | final color: {emissionColor * to}");
    }

    private void ApplyEmission(float intensity)
    {
        if (m_materialInstances == null) return;

        // The scale also applies to alpha; Color.red times 3 gives (3, 0, 0, 3), and values above
        // 1 are what drive bloom.
        Color c = emissionColor * intensity;
        for (int i = 0; i < m_materialInstances.Length; i++)
        {
            if (m_materialInstances[i] == null)
            {
                continue;
            }

            m_materialInstances[i].SetColor("_EmissionColor", c);
        }
    }

    private void OnDestroy()
    {
        // The copies made through Renderer.material are not released when the renderers go away,
        // so they are destroyed here.
        if (m_materialInstances == null) return;
        for (int i = 0; i < m_materialInstances.Length; i++)
        {
            if (m_materialInstances[i] != null)
                Destroy(m_materialInstances[i]);
        }
    }

    private void Log(string msg)
    {
        if (debugMode) Debug.Log("[GrenadeEmission] " + msg, this);
    }

    private void LogWarn(string msg)
    {
        // Warnings are logged whether or not debugMode is on.
        Debug.LogWarning("[GrenadeEmission] " + msg, this);
    }
}
