/*
 * Layers extra behaviour over a FlameThrower by reading its state each frame rather than driving
 * it. Flow is inferred from the fire loop audio or the particle emission rate, combustion from
 * flow plus the pilot state, and the valve ratio from whichever valve is in use. Update uses those
 * readings for the ignition sound, low-fuel sputter timing, release drip, haptics, barrel heat and
 * gauge needle. It then stores this frame's flow and combustion flags so the next frame can detect
 * edges. LateUpdate runs after every Update and overrides the firearm's visible output: it hides
 * the flame and mutes the roar when fuel sprays unlit, or cuts emission during a sputter window
 * that Update opened.
 */
using UnityEngine;
using FistVR;

public class FlameThrowerEnhancer : MonoBehaviour
{
    [Tooltip("Target FlameThrower component. If unassigned, automatically located on this GameObject or parents.")]
    public FlameThrower TargetFlameThrower;

    [Tooltip("Optional reference to the foregrip trigger script controlling pilot ignition.")]
    public FlameThrowerForegripTrigger ForegripTrigger;

    [Header("Feature Toggles")]
    [Tooltip("Requires the pilot light to be lit to produce flame particles and combustion roar.")]
    public bool RequirePilotToIgnite = true;

    [Tooltip("Enables continuous controller haptic pulses while fuel is discharging.")]
    public bool UseHaptics = true;

    [Tooltip("Enables barrel thermal accumulation, material emission glow, and residual smoke.")]
    public bool UseBarrelHeat = true;

    [Tooltip("Enables rotating a physical gauge needle mapped to remaining tank fuel.")]
    public bool UseGaugeNeedle = true;

    [Tooltip("Enables flame sputtering, audio pops, and flame choking when tank fuel is low.")]
    public bool UseLowFuelSputter = true;

    [Tooltip("Enables dripping particles and sizzle audio at the muzzle upon releasing the trigger.")]
    public bool UseNozzleDrip = true;

    [Header("Unlit Fuel Spray Audio")]
    [Tooltip("Optional AudioSource looped when spraying fuel without a lit pilot flame.")]
    public AudioSource AudSource_UnlitSprayLoop;

    [Header("Haptics Settings")]
    [Tooltip("Interval in seconds between controller haptic pulses while firing.")]
    public float HapticInterval = 0.04f;
    [Tooltip("Scales haptic pulse frequency proportionally with valve lever position.")]
    public bool ScaleHapticsWithValve = true;

    [Header("Thermal Settings (Alloy EmissionWeight System)")]
    [Tooltip("Renderer containing the heated barrel or muzzle shroud mesh.")]
    public Renderer BarrelRenderer;
    [Tooltip("Heat added per second of continuous flame combustion (0 to 1).")]
    public float HeatAccumulationRate = 0.25f;
    [Tooltip("Heat dissipated per second when idle (0 to 1).")]
    public float CooldownRate = 0.05f;
    [Tooltip("Exponential curve power applied to heat to calculate emission weight (Anton standard is 2).")]
    public float HeatExponent = 2f;
    [Range(0f, 1f)]
    [Tooltip("Current heat level of the weapon barrel.")]
    public float Heat = 0f;
    [Tooltip("Heat level at which cooldown smoke starts appearing.")]
    public float SmokeHeatThreshold = 0.25f;
    [Tooltip("Particle system for residual smoke wisps emitted while the barrel cools.")]
    public ParticleSystem CooldownSmokeParticles;

    [Header("Fuel Gauge Needle")]
    [Tooltip("Transform representing the physical needle dial.")]
    public Transform GaugeNeedle;
    [Tooltip("Local axis around which the needle rotates.")]
    public Vector3 NeedleRotationAxis = new Vector3(0f, 0f, 1f);
    [Tooltip("Local angle in degrees when the tank is empty.")]
    public float AngleEmpty = 0f;
    [Tooltip("Local angle in degrees when the tank is full.")]
    public float AngleFull = 180f;
    [Tooltip("Interpolation speed for smoothing needle rotation.")]
    public float NeedleLerpSpeed = 10f;
    [Tooltip("Random angular vibration applied to the needle while actively firing.")]
    public float JitterAmplitude = 1.5f;
    [Tooltip("Default maximum fuel value used if no initial capacity can be derived.")]
    public float DefaultFuelCapacity = 100f;

    [Header("Low Fuel Sputter")]
    [Tooltip("Fuel threshold below which flame begins sputtering and choking.")]
    public float SputterFuelThreshold = 8f;
    [Tooltip("Duration in seconds of each individual flame choke drop.")]
    public float SputterDropDuration = 0.1f;
    [Tooltip("Minimum delay in seconds between sputter events.")]
    public float SputterAudioMinInterval = 0.2f;
    [Tooltip("Maximum delay in seconds between sputter events.")]
    public float SputterAudioMaxInterval = 0.5f;
    [Tooltip("Emission multiplier applied to fire particles during a sputter drop.")]
    public float SputterEmissionDrop = 0.2f;
    [Tooltip("AudioEvent played when the flamethrower sputters or misfires.")]
    public AudioEvent AudEvent_Sputter;

    [Header("Nozzle Drip")]
    [Tooltip("Particle system triggered at the muzzle to emit dripping droplets.")]
    public ParticleSystem DripParticles;
    [Tooltip("Quantity of droplet particles to emit immediately upon releasing the trigger.")]
    public int DripParticleBurstCount = 6;
    [Tooltip("AudioEvent played at the muzzle when firing ceases.")]
    public AudioEvent AudEvent_Drip;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    /// <summary>
    /// One reused block lets the barrel's emission weight change per renderer without creating a
    /// material instance.
    /// </summary>
    private MaterialPropertyBlock m_propBlock;
    private Quaternion m_initialNeedleRotation;
    private float m_currentNeedleAngle;
    /// <summary>
    /// Largest fuel amount seen so far, starting at DefaultFuelCapacity, and never lowered. The
    /// gauge divides by it, so with the default of 100 a magazine holding 60 reads 60% until a
    /// fuller one is seen.
    /// </summary>
    private float m_maxFuelCapacity;
    private float m_hapticTimer = 0f;
    private float m_sputterTimer = 0f;
    /// <summary>
    /// Seconds left in the current sputter drop. LateUpdate cuts flame emission and roar volume
    /// while this is above zero.
    /// </summary>
    private float m_sputterWindowRemaining = 0f;
    /// <summary>
    /// Previous-frame flags; comparing them with this frame's values gives the start and end edges
    /// of flow and combustion.
    /// </summary>
    private bool m_wasFlowingLastFrame = false;
    private bool m_wasCombustingLastFrame = false;
    /// <summary>
    /// Cached once in Awake, including inactive children, so LateUpdate can hide and clear the
    /// flame without searching every frame.
    /// </summary>
    private ParticleSystemRenderer[] m_fireRenderers;
    private ParticleSystem[] m_fireSystems;

    private const string c_EmissionWeightProperty = "_EmissionWeight";

    private void Awake()
    {
        Heat = 0f;

        // Search order is this object, then parents, then children; the first FlameThrower found
        // wins.
        if (TargetFlameThrower == null)
        {
            TargetFlameThrower = GetComponent<FlameThrower>();
        }
        if (TargetFlameThrower == null)
        {
            TargetFlameThrower = GetComponentInParent<FlameThrower>();
        }
        if (TargetFlameThrower == null)
        {
            TargetFlameThrower = GetComponentInChildren<FlameThrower>();
        }
        if (TargetFlameThrower == null)
        {
            Debug.LogError("[FlameThrowerEnhancer] Missing TargetFlameThrower component reference!");
        }

        if (ForegripTrigger == null)
        {
            // The trigger is looked for under this object first, then under the firearm. With no
            // trigger found, IsPilotActive falls back to the firearm's PilotLight object.
            ForegripTrigger = GetComponentInChildren<FlameThrowerForegripTrigger>();
        }
        if (ForegripTrigger == null && TargetFlameThrower != null)
        {
            ForegripTrigger = TargetFlameThrower.GetComponentInChildren<FlameThrowerForegripTrigger>();
        }

        if (BarrelRenderer == null)
        {
            // Falls back to the first Renderer on this object or below it, which may not be the
            // barrel mesh.
            BarrelRenderer = GetComponentInChildren<Renderer>();
        }

        if (TargetFlameThrower != null && TargetFlameThrower.FireParticles != null)
        {
            m_fireRenderers = TargetFlameThrower.FireParticles.GetComponentsInChildren<ParticleSystemRenderer>(true);
            m_fireSystems = TargetFlameThrower.FireParticles.GetComponentsInChildren<ParticleSystem>(true);
        }

        if (CooldownSmokeParticles != null)
        {
            // Smoke starts hidden; UpdateHeat turns it on only when the barrel is hot and not
            // firing.
            CooldownSmokeParticles.gameObject.SetActive(false);
        }

        m_propBlock = new MaterialPropertyBlock();
        m_maxFuelCapacity = DefaultFuelCapacity;

        if (GaugeNeedle != null)
        {
            m_initialNeedleRotation = GaugeNeedle.localRotation;
            // The needle starts at the empty angle, so it sweeps up to the real reading over the
            // first frames.
            m_currentNeedleAngle = AngleEmpty;
        }

        if (EnableDebugLogging) Debug.Log("[FlameThrowerEnhancer] Awake complete.");
    }

    private void Start()
    {
        if (BarrelRenderer != null && m_propBlock != null)
        {
            // The block is read before writing so that other values already set on this renderer
            // are kept.
            BarrelRenderer.GetPropertyBlock(m_propBlock);
            m_propBlock.SetFloat(c_EmissionWeightProperty, 0f);
            BarrelRenderer.SetPropertyBlock(m_propBlock);
        }
    }

    private void Update()
    {
        if (TargetFlameThrower == null) return;

        // Flags are computed once here and passed down, so every feature sees the same state this
        // frame.
        bool isFlowing = GetIsFlowing();
        bool isCombusting = GetIsCombusting(isFlowing);
        float valveRatio = GetValveRatio();

        // This runs before UpdateGauge so a refill that raises capacity is used in the same
        // frame's reading.
        UpdateFuelCapacityTracking();

        // Rising edge of combustion. Lighting the pilot while already spraying, or pulling while
        // lit, plays the firearm's ignite sound once.
        if (!m_wasCombustingLastFrame && isCombusting && isFlowing)
        {
            Transform muzzle = TargetFlameThrower.GetMuzzle();
            Vector3 pos = (muzzle != null) ? muzzle.position : transform.position;
            if (TargetFlameThrower.AudEvent_Ignite != null)
            {
                SM.PlayGenericSound(TargetFlameThrower.AudEvent_Ignite, pos);
            }
        }

        // Sputter timers tick only while combusting. Unlit spray never sputters, and an open
        // window pauses until combustion resumes.
        if (UseLowFuelSputter && isCombusting)
        {
            TickSputterTimers();
        }

        // Falling edge of flow, meaning the frame the spray stops, produces one drip burst.
        if (UseNozzleDrip && m_wasFlowingLastFrame && !isFlowing)
        {
            EmitNozzleDrip();
        }

        if (UseHaptics && isFlowing)
        {
            UpdateHaptics(valveRatio);
        }

        if (UseBarrelHeat)
        {
            UpdateHeat(isCombusting, valveRatio);
        }

        if (UseGaugeNeedle && GaugeNeedle != null)
        {
            UpdateGauge(isFlowing);
        }

        // These are stored last so that every edge check above compared this frame with the
        // previous one.
        m_wasFlowingLastFrame = isFlowing;
        m_wasCombustingLastFrame = isCombusting;
    }

    private void LateUpdate()
    {
        if (TargetFlameThrower == null) return;

        bool isFlowing = GetIsFlowing();
        bool isCombusting = GetIsCombusting(isFlowing);

        // Fuel flows but the pilot is out, so the unlit-spray look and sound replace the flame.
        if (isFlowing && !isCombusting)
        {
            if (m_fireRenderers != null)
            {
                for (int i = 0; i < m_fireRenderers.Length; i++)
                {
                    if (m_fireRenderers[i] != null) m_fireRenderers[i].enabled = false;
                }
            }
            if (m_fireSystems != null)
            {
                for (int i = 0; i < m_fireSystems.Length; i++)
                {
                    // Clear removes particles already alive, and the renderers stay off, so
                    // nothing emitted this frame shows.
                    if (m_fireSystems[i] != null) m_fireSystems[i].Clear();
                }
            }
            if (TargetFlameThrower.AudSource_FireLoop != null)
            {
                // Muting leaves the loop playing, so GetIsFlowing still sees it next frame and
                // this branch stays active while the spray continues.
                TargetFlameThrower.AudSource_FireLoop.mute = true;
            }
            if (AudSource_UnlitSprayLoop != null)
            {
                if (!AudSource_UnlitSprayLoop.isPlaying)
                {
                    AudSource_UnlitSprayLoop.Play();
                }
                // Unlit volume is 0.35 times the valve ratio; a half-open valve gives 0.175.
                AudSource_UnlitSprayLoop.volume = 0.35f * GetValveRatio();
            }
        }
        else
        {
            // Combusting or idle: the renderers and roar are restored and the unlit loop stops.
            if (m_fireRenderers != null)
            {
                for (int i = 0; i < m_fireRenderers.Length; i++)
                {
                    if (m_fireRenderers[i] != null) m_fireRenderers[i].enabled = true;
                }
            }
            if (TargetFlameThrower.AudSource_FireLoop != null)
            {
                TargetFlameThrower.AudSource_FireLoop.mute = false;
            }
            if (AudSource_UnlitSprayLoop != null && AudSource_UnlitSprayLoop.isPlaying)
            {
                AudSource_UnlitSprayLoop.Stop();
            }

            // The sputter drop applies only while combusting and during the window opened by
            // TickSputterTimers.
            if (isCombusting && UseLowFuelSputter && m_sputterWindowRemaining > 0f)
            {
                if (TargetFlameThrower.FireParticles != null)
                {
                    var emission = TargetFlameThrower.FireParticles.emission;
                    ParticleSystem.MinMaxCurve curve = emission.rateOverTime;
                    curve.mode = ParticleSystemCurveMode.Constant;
                    // The emission rate is fixed at ParticleVolume times SputterEmissionDrop; with
                    // 0.2 the flame drops to a fifth of its volume.
                    curve.constantMax = TargetFlameThrower.ParticleVolume * SputterEmissionDrop;
                    curve.constantMin = curve.constantMax;
                    emission.rateOverTime = curve;
                }
                if (TargetFlameThrower.AudSource_FireLoop != null)
                {
                    // Scales whatever volume the fire loop holds this frame by the same drop
                    // factor.
                    TargetFlameThrower.AudSource_FireLoop.volume *= SputterEmissionDrop;
                }
            }
        }
    }

    /// <summary>
    /// Flow is read from the firearm's outputs: the fire loop playing, or an emission rate above
    /// 0.05, which treats a near-zero rate as stopped.
    /// </summary>
    private bool GetIsFlowing()
    {
        if (TargetFlameThrower.AudSource_FireLoop != null && TargetFlameThrower.AudSource_FireLoop.isPlaying)
        {
            return true;
        }
        if (TargetFlameThrower.FireParticles != null)
        {
            return TargetFlameThrower.FireParticles.emission.rateOverTime.constantMax > 0.05f;
        }
        return false;
    }

    private bool IsPilotActive()
    {
        // The foregrip trigger's state takes priority; otherwise the pilot counts as lit when the
        // PilotLight object is active in the hierarchy.
        if (ForegripTrigger != null)
        {
            return ForegripTrigger.IsPilotLit;
        }
        if (TargetFlameThrower != null && TargetFlameThrower.PilotLight != null)
        {
            return TargetFlameThrower.PilotLight.gameObject.activeInHierarchy;
        }
        return false;
    }

    private bool GetIsCombusting(bool isFlowing)
    {
        // Combustion always requires flow. With RequirePilotToIgnite off, any flow counts as
        // burning.
        if (!isFlowing) return false;
        if (RequirePilotToIgnite)
        {
            return IsPilotActive();
        }
        return true;
    }

    private float GetValveRatio()
    {
        // The valve kinds are checked in order and the first one present wins. With no valve the
        // ratio is 1, treated as fully open.
        if (TargetFlameThrower.UsesValve && TargetFlameThrower.Valve != null)
        {
            return Mathf.Clamp01(TargetFlameThrower.Valve.ValvePos);
        }
        if (TargetFlameThrower.UsesMF2Valve && TargetFlameThrower.MF2Valve != null)
        {
            return Mathf.Clamp01(TargetFlameThrower.MF2Valve.Lerp);
        }
        return 1f;
    }

    private void UpdateFuelCapacityTracking()
    {
        FVRFireArmMagazine mag = TargetFlameThrower.Magazine;
        // Capacity only grows, so draining fuel never shrinks the gauge's scale.
        if (mag != null && mag.FuelAmountLeft > m_maxFuelCapacity)
        {
            m_maxFuelCapacity = mag.FuelAmountLeft;
        }
    }

    private void UpdateHaptics(float valveRatio)
    {
        m_hapticTimer += Time.deltaTime;
        float threshold = HapticInterval;
        if (ScaleHapticsWithValve)
        {
            // The pulse interval shrinks as the valve opens. With HapticInterval 0.04: closed
            // gives 0.072 s, half-open 0.05 s, fully open 0.028 s.
            threshold = Mathf.Lerp(HapticInterval * 1.8f, HapticInterval * 0.7f, valveRatio);
        }

        if (m_hapticTimer >= threshold)
        {
            // The timer is reset to zero rather than reduced by the threshold, so time left over
            // in a frame is dropped.
            m_hapticTimer = 0f;
            // Pulses go only to the hand holding the firearm, using the begin-interaction buzz
            // profile.
            if (TargetFlameThrower.IsHeld && TargetFlameThrower.m_hand != null)
            {
                if (TargetFlameThrower.m_hand.Buzzer != null)
                {
                    TargetFlameThrower.m_hand.Buzz(TargetFlameThrower.m_hand.Buzzer.Buzz_BeginInteraction);
                }
            }
        }
    }

    private void UpdateHeat(bool isCombusting, float valveRatio)
    {
        // The heat rate follows the valve only when ScaleHapticsWithValve is set, with a floor of
        // 0.5. At valve 0.3 that gives 0.25 × 0.5 = 0.125 per second, so the barrel goes from cold
        // to full in 8 s.
        float heatMultiplier = ScaleHapticsWithValve ? Mathf.Max(0.5f, valveRatio) : 1f;

        if (isCombusting)
        {
            Heat += HeatAccumulationRate * heatMultiplier * Time.deltaTime;
        }
        else if (Heat > 0f)
        {
            // Cooling is linear and ignores the valve: at 0.05 per second, full heat takes 20 s to
            // fall to zero.
            Heat -= CooldownRate * Time.deltaTime;
        }

        Heat = Mathf.Clamp01(Heat);

        if (BarrelRenderer != null && m_propBlock != null)
        {
            // Glow rises along a curve: with exponent 2, heat 0.5 gives weight 0.25 and the smoke
            // threshold 0.25 gives 0.0625.
            float emissionWeight = Mathf.Pow(Heat, HeatExponent);
            BarrelRenderer.GetPropertyBlock(m_propBlock);
            m_propBlock.SetFloat(c_EmissionWeightProperty, emissionWeight);
            BarrelRenderer.SetPropertyBlock(m_propBlock);
        }

        if (CooldownSmokeParticles != null)
        {
            // Smoke shows only while not combusting and at or above the threshold. SetActive is
            // called only when the state changes.
            bool showSmoke = !isCombusting && Heat >= SmokeHeatThreshold;
            if (CooldownSmokeParticles.gameObject.activeSelf != showSmoke)
            {
                CooldownSmokeParticles.gameObject.SetActive(showSmoke);
            }
        }

        if (EnableDebugLogging) if ((isCombusting || Heat > 0.01f)) Debug.Log("[FlameThrowerEnhancer] Heat: " + Heat.ToString("F2") + " | Combusting: " + isCombusting);
    }

    private void UpdateGauge(bool isFlowing)
    {
        // With no magazine, or a capacity near zero, the needle targets the empty angle.
        float fuelRatio = 0f;
        FVRFireArmMagazine mag = TargetFlameThrower.Magazine;
        if (mag != null && m_maxFuelCapacity > 0.001f)
        {
            fuelRatio = Mathf.Clamp01(mag.FuelAmountLeft / m_maxFuelCapacity);
        }

        // With angles 0 to 180, a ratio of 0.6 targets 108 degrees.
        float targetAngle = Mathf.Lerp(AngleEmpty, AngleFull, fuelRatio);
        if (isFlowing)
        {
            // Fresh jitter each flowing frame shakes the needle by up to ±JitterAmplitude degrees
            // around its target.
            targetAngle += Random.Range(-JitterAmplitude, JitterAmplitude);
        }

        // Each frame the needle closes a Time.deltaTime × NeedleLerpSpeed share of the gap; at 90
        // fps with speed 10 that is about 11%.
        m_currentNeedleAngle = Mathf.Lerp(m_currentNeedleAngle, targetAngle, Time.deltaTime * NeedleLerpSpeed);
        // The angle is applied on top of the needle's authored rotation, so AngleEmpty and
        // AngleFull are offsets from that pose.
        GaugeNeedle.localRotation = m_initialNeedleRotation * Quaternion.AngleAxis(m_currentNeedleAngle, NeedleRotationAxis);
    }

    private void TickSputterTimers()
    {
        // The window counts down on every tick, even once fuel is above the threshold or empty.
        if (m_sputterWindowRemaining > 0f)
        {
            m_sputterWindowRemaining -= Time.deltaTime;
        }

        FVRFireArmMagazine mag = TargetFlameThrower.Magazine;
        // Sputter events occur only with fuel in the range above 0 up to SputterFuelThreshold; a
        // full or dry tank returns here.
        if (mag == null || mag.FuelAmountLeft > SputterFuelThreshold || mag.FuelAmountLeft <= 0f)
        {
            return;
        }

        // The timer starts at zero, so the first sputter fires on the first tick inside the
        // low-fuel range.
        m_sputterTimer -= Time.deltaTime;
        if (m_sputterTimer <= 0f)
        {
            // The next event is 0.2–0.5 s away by default, and each event opens a 0.1 s drop
            // window.
            m_sputterTimer = Random.Range(SputterAudioMinInterval, SputterAudioMaxInterval);
            m_sputterWindowRemaining = SputterDropDuration;

            if (AudEvent_Sputter != null)
            {
                Transform muzzle = TargetFlameThrower.GetMuzzle();
                Vector3 pos = (muzzle != null) ? muzzle.position : transform.position;
                SM.PlayGenericSound(AudEvent_Sputter, pos);
            }
            if (EnableDebugLogging) Debug.Log("[FlameThrowerEnhancer] Sputter window triggered.");
        }
    }

    private void EmitNozzleDrip()
    {
        Transform muzzle = TargetFlameThrower.GetMuzzle();
        Vector3 pos = (muzzle != null) ? muzzle.position : transform.position;

        if (DripParticles != null)
        {
            // The drip system is moved to the muzzle before the burst, so droplets appear where
            // the nozzle is at release.
            DripParticles.transform.position = pos;
            DripParticles.Emit(DripParticleBurstCount);
        }

        if (AudEvent_Drip != null)
        {
            SM.PlayGenericSound(AudEvent_Drip, pos);
        }

        if (EnableDebugLogging) Debug.Log("[FlameThrowerEnhancer] Ceasefire drip emitted.");
    }
}
