/*
 * Layers extra feedback onto a FlameThrower found in Awake: ignition and sputter sounds, nozzle
 * drips, controller buzz, a glowing barrel with cooldown smoke, and a fuel gauge needle. Each
 * frame, Update works out two states from the flamethrower, whether fuel is flowing and whether it
 * is burning. It compares them with the previous frame's values to catch ignition and ceasefire
 * edges. LateUpdate recomputes the same states and overrides the fire particles and loop audio:
 * when fuel flows without combustion it silences the flame and plays an unlit spray loop, and
 * during sputter windows opened by Update it cuts emission.
 */
using UnityEngine;
using FistVR;

public class FlameThrowerEnhancer : MonoBehaviour
{
    [Tooltip("Target FlameThrower component. If unassigned, automatically located on this GameObject or parents.")]
    public FlameThrower TargetFlameThrower;

    [Tooltip("Optional reference to the foregrip trigger script controlling pilot ignition.")]
    public FlameThrowerForegripTrigger ForegripTrigger;

    [Header("Unlit Fuel Spray Audio")]
    [Tooltip("Optional AudioSource looped when spraying fuel without a lit pilot flame.")]
    public AudioSource AudSource_UnlitSprayLoop;

    [Header("Thermal Settings (Alloy Compatible)")]
    [Tooltip("Renderer containing the barrel or muzzle shroud material.")]
    public Renderer BarrelRenderer;
    [Tooltip("Particle system for residual smoke wisps emitted while the barrel cools.")]
    public ParticleSystem CooldownSmokeParticles;

    [Header("Fuel Gauge Needle")]
    [Tooltip("Transform representing the physical needle dial.")]
    public Transform GaugeNeedle;
    [Tooltip("AudioEvent played when the flamethrower sputters or misfires.")]
    public AudioEvent AudEvent_Sputter;

    [Header("Nozzle Drip")]
    [Tooltip("Particle system triggered at the muzzle to emit dripping droplets.")]
    public ParticleSystem DripParticles;
    [Tooltip("AudioEvent played at the muzzle when firing ceases.")]
    public AudioEvent AudEvent_Drip;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;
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

    [Header("Haptics Settings")]
    [Tooltip("Interval in seconds between controller haptic pulses while firing.")]
    public float HapticInterval = 0.04f;
    [Tooltip("Scales haptic pulse frequency proportionally with valve lever position.")]
    public bool ScaleHapticsWithValve = true;

    [Tooltip("Sub-material index on the BarrelRenderer to apply emissive glow to.")]
    public int BarrelMaterialIndex = 0;
    [Tooltip("Shader property name used for emission color.")]
    public string EmissionColorPropertyName = "_EmissionColor";
    [Tooltip("Shader keyword to enable emission on the material.")]
    public string EmissionKeyword = "_EMISSION";
    [Tooltip("Emissive color when the barrel is completely cold.")]
    public Color ColdColor = Color.black;
    [Tooltip("Emissive color when the barrel reaches maximum thermal load (HDR recommended).")]
    public Color HotColor = new Color(2.5f, 0.55f, 0.08f, 1f);
    [Tooltip("Heat units accumulated per second of continuous combustion (0 to 1).")]
    public float HeatAccumulationRate = 0.35f;
    [Tooltip("Heat units dissipated per second when idle (0 to 1).")]
    public float HeatCoolingRate = 0.06f;
    [Tooltip("Minimum heat ratio (0 to 1) required to emit cooldown smoke.")]
    public float SmokeMinHeatThreshold = 0.35f;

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

    [Tooltip("Quantity of droplet particles to emit immediately upon releasing the trigger.")]
    public int DripParticleBurstCount = 6;

    // Internal Runtime States
    private Material m_barrelMaterial;
    /// <summary>
    /// Cached shader ID for EmissionColorPropertyName, resolved once in Awake, so changing the
    /// property name at runtime has no effect.
    /// </summary>
    private int m_emissionColorPropertyId;

    /// <summary>
    /// Barrel heat in 0..1, raised while combusting and lowered otherwise by UpdateHeat; it drives
    /// both the emission blend and the smoke threshold.
    /// </summary>
    private float m_currentHeat = 0f;

    /// <summary>
    /// Needle pose captured in Awake; every gauge rotation is applied on top of it, so an angle of
    /// zero reproduces the authored pose.
    /// </summary>
    private Quaternion m_initialNeedleRotation;
    /// <summary>
    /// Smoothed needle angle, starting at AngleEmpty so the needle sweeps up from empty over the
    /// first frames.
    /// </summary>
    private float m_currentNeedleAngle = 0f;
    /// <summary>
    /// Largest fuel amount seen so far, never below DefaultFuelCapacity; it is the gauge's
    /// full-scale reference.
    /// </summary>
    private float m_maxFuelCapacity;

    /// <summary>
    /// Seconds since the last haptic pulse; it is reset to zero at each pulse rather than
    /// decremented, so time left over past the interval is dropped.
    /// </summary>
    private float m_hapticTimer = 0f;
    /// <summary>
    /// Countdown to the next sputter event; it starts at zero, so the first sputter fires on the
    /// first low-fuel combusting frame.
    /// </summary>
    private float m_sputterTimer = 0f;
    /// <summary>
    /// Time left in the current flame choke; while positive, LateUpdate cuts fire emission and loop
    /// volume.
    /// </summary>
    private float m_sputterWindowRemaining = 0f;

    /// <summary>
    /// Previous-frame states, written at the end of Update, used to detect the start of combustion
    /// and the stop of flow.
    /// </summary>
    private bool m_wasFlowingLastFrame = false;
    private bool m_wasCombustingLastFrame = false;

    /// <summary>
    /// Every particle system under FireParticles, inactive ones included, gathered so the unlit
    /// case can silence them all at once.
    /// </summary>
    private ParticleSystem[] m_allFireParticleSystems;

    /// <summary>
    /// Resolves references: the flamethrower is searched on this object, then parents, then
    /// children, and if none is found an error is logged and Update and LateUpdate return at once.
    /// The foregrip is searched under this object and then under the flamethrower. A missing barrel
    /// renderer falls back to whichever Renderer GetComponentInChildren returns first.
    /// </summary>
    private void Awake()
    {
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
            ForegripTrigger = GetComponentInChildren<FlameThrowerForegripTrigger>();
        }
        if (ForegripTrigger == null && TargetFlameThrower != null)
        {
            ForegripTrigger = TargetFlameThrower.GetComponentInChildren<FlameThrowerForegripTrigger>();
        }

        if (BarrelRenderer == null)
        {
            BarrelRenderer = GetComponentInChildren<Renderer>();
        }

        if (TargetFlameThrower != null && TargetFlameThrower.FireParticles != null)
        {
            m_allFireParticleSystems = TargetFlameThrower.FireParticles.GetComponentsInChildren<ParticleSystem>(true);
        }

        m_emissionColorPropertyId = Shader.PropertyToID(EmissionColorPropertyName);
        // Capacity starts at the default and only grows, through UpdateFuelCapacityTracking, as
        // larger fuel amounts are seen.
        m_maxFuelCapacity = DefaultFuelCapacity;

        if (GaugeNeedle != null)
        {
            m_initialNeedleRotation = GaugeNeedle.localRotation;
            m_currentNeedleAngle = AngleEmpty;
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[FlameThrowerEnhancer] Initialized in Awake.");
        }
    }

    /// <summary>
    /// Reading Renderer.materials gives this renderer its own material instances, so the emission
    /// edits below affect only this object; the chosen instance is destroyed in OnDestroy. Start
    /// also sets common emission toggles to 1 where the shader has them, and sets the cold color.
    /// </summary>
    private void Start()
    {
        if (UseBarrelHeat && BarrelRenderer != null)
        {
            Material[] sharedMaterials = BarrelRenderer.materials;
            // An out-of-range index leaves m_barrelMaterial null; UpdateHeat then skips the color
            // but still tracks heat and drives the smoke.
            if (BarrelMaterialIndex >= 0 && BarrelMaterialIndex < sharedMaterials.Length)
            {
                m_barrelMaterial = sharedMaterials[BarrelMaterialIndex];

                if (!string.IsNullOrEmpty(EmissionKeyword))
                {
                    m_barrelMaterial.EnableKeyword(EmissionKeyword);
                }

                if (m_barrelMaterial.HasProperty("_Emission"))
                {
                    m_barrelMaterial.SetFloat("_Emission", 1f);
                }
                if (m_barrelMaterial.HasProperty("_EmissionWeight"))
                {
                    m_barrelMaterial.SetFloat("_EmissionWeight", 1f);
                }

                m_barrelMaterial.SetColor(m_emissionColorPropertyId, ColdColor);
            }
            else
            {
                Debug.LogError("[FlameThrowerEnhancer] BarrelMaterialIndex is out of range on BarrelRenderer!");
            }
        }

        // Smoke starts off; UpdateHeat turns it on only while idle and hot enough.
        if (CooldownSmokeParticles != null)
        {
            var emission = CooldownSmokeParticles.emission;
            emission.enabled = false;
        }
    }

    /// <summary>
    /// Runs the per-frame effects in order; the previous-frame flags are written last, so each edge
    /// test compares against the prior frame.
    /// </summary>
    private void Update()
    {
        if (TargetFlameThrower == null) return;

        bool isFlowing = GetIsFlowing();
        bool isCombusting = GetIsCombusting(isFlowing);
        float valveRatio = GetValveRatio();

        // Capacity is updated before UpdateGauge uses it, so a refill is shown as a ratio of the
        // new maximum in the same frame.
        UpdateFuelCapacityTracking();

        // 1. Ignition Roar Detection
        if (!m_wasCombustingLastFrame && isCombusting)
        {
            // Rising edge of combustion: plays the flamethrower's ignite sound at the muzzle, or
            // at this object if GetMuzzle returns null.
            if (isFlowing)
            {
                Transform muzzle = TargetFlameThrower.GetMuzzle();
                Vector3 ignitePos = (muzzle != null) ? muzzle.position : transform.position;
                
                if (TargetFlameThrower.AudEvent_Ignite != null)
                {
                    SM.PlayGenericSound(TargetFlameThrower.AudEvent_Ignite, ignitePos);
                }
            }
        }

        // 2. Low Fuel Sputter Update
        if (UseLowFuelSputter && isCombusting)
        {
            // Ticks only while burning, so the choke window and the sputter countdown freeze while
            // the flame is out.
            TickSputterTimers();
        }

        // 3. Nozzle Drip Firing-Stop Detection
        if (UseNozzleDrip && m_wasFlowingLastFrame && !isFlowing)
        {
            // Falling edge of flow gives exactly one drip burst per release.
            EmitNozzleDrip();
        }

        // 4. Controller Haptic Pulse
        if (UseHaptics && isFlowing)
        {
            UpdateHaptics(valveRatio);
        }

        // 5. Barrel Thermal & Cooldown Smoke
        if (UseBarrelHeat)
        {
            // Runs every frame whether firing or not, so cooling and smoke continue after release.
            UpdateHeat(isCombusting, valveRatio);
        }

        // 6. Fuel Gauge Needle
        if (UseGaugeNeedle && GaugeNeedle != null)
        {
            UpdateGauge(isFlowing);
        }

        m_wasFlowingLastFrame = isFlowing;
        m_wasCombustingLastFrame = isCombusting;
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so the emission and audio values written
    /// here land after anything set in Update callbacks that frame. It recomputes flow and
    /// combustion instead of reusing Update's values.
    /// </summary>
    private void LateUpdate()
    {
        if (TargetFlameThrower == null) return;

        bool isFlowing = GetIsFlowing();
        bool isCombusting = GetIsCombusting(isFlowing);

        // ---- CASE 1: Standard Flamethrower flowing fuel, but unlit (No Pilot Light) ----
        if (isFlowing && !isCombusting)
        {
            // Disabling emission and clearing removes flame particles already in the air, so unlit
            // fuel shows no fire at all.
            if (m_allFireParticleSystems != null)
            {
                for (int i = 0; i < m_allFireParticleSystems.Length; i++)
                {
                    if (m_allFireParticleSystems[i] != null)
                    {
                        var emission = m_allFireParticleSystems[i].emission;
                        emission.enabled = false;
                        m_allFireParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    }
                }
            }

            // The combustion roar is muted and stopped; the unlit spray loop below takes its
            // place.
            if (TargetFlameThrower.AudSource_FireLoop != null)
            {
                TargetFlameThrower.AudSource_FireLoop.volume = 0f;
                if (TargetFlameThrower.AudSource_FireLoop.isPlaying)
                {
                    TargetFlameThrower.AudSource_FireLoop.Stop();
                }
            }

            if (AudSource_UnlitSprayLoop != null)
            {
                if (!AudSource_UnlitSprayLoop.isPlaying)
                {
                    AudSource_UnlitSprayLoop.Play();
                }
                // Quiet spray level scaled by valve opening: a half-open valve gives 0.35 × 0.5 =
                // 0.175.
                AudSource_UnlitSprayLoop.volume = 0.35f * GetValveRatio();
            }
        }
        // ---- CASE 2: Normal Pilot Lit Combustion ----
        else
        {
            // Covers both lit combustion and no flow at all: the spray loop stops and fire
            // emission is re-enabled, so a later lit shot has its particles back.
            if (AudSource_UnlitSprayLoop != null)
            {
                if (AudSource_UnlitSprayLoop.isPlaying)
                {
                    AudSource_UnlitSprayLoop.Stop();
                }
            }

            if (m_allFireParticleSystems != null)
            {
                for (int i = 0; i < m_allFireParticleSystems.Length; i++)
                {
                    if (m_allFireParticleSystems[i] != null)
                    {
                        var emission = m_allFireParticleSystems[i].emission;
                        emission.enabled = true;
                    }
                }
            }

            // Re-apply Sputter overrides if active
            if (isCombusting && UseLowFuelSputter && m_sputterWindowRemaining > 0f)
            {
                // Forces a constant rate at a fraction of ParticleVolume, e.g. 40 × 0.2 = 8 per
                // second, with both bounds set to the same value. Since GetIsFlowing reads
                // constantMax against 0.05, a choke at that rate still counts as flowing.
                if (TargetFlameThrower.FireParticles != null)
                {
                    var emission = TargetFlameThrower.FireParticles.emission;
                    var rateObj = emission.rateOverTime;
                    rateObj.mode = ParticleSystemCurveMode.Constant;
                    rateObj.constantMax = TargetFlameThrower.ParticleVolume * SputterEmissionDrop;
                    rateObj.constantMin = rateObj.constantMax;
                    emission.rateOverTime = rateObj;
                }

                if (TargetFlameThrower.AudSource_FireLoop != null)
                {
                    // Scales whatever volume the loop currently has by the drop factor for this
                    // frame.
                    TargetFlameThrower.AudSource_FireLoop.volume *= SputterEmissionDrop;
                }
            }
        }
    }

    /// <summary>
    /// Destroys the material instance that reading Renderer.materials created in Start.
    /// </summary>
    private void OnDestroy()
    {
        if (m_barrelMaterial != null)
        {
            Destroy(m_barrelMaterial);
            m_barrelMaterial = null;
        }
    }

    /// <summary>
    /// Fuel counts as flowing if the fire loop is playing, otherwise if the fire particle rate's
    /// constantMax exceeds 0.05; with neither source it reports no flow. Because the unlit case in
    /// LateUpdate stops the loop, the particle rate decides on later frames.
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

    /// <summary>
    /// A foregrip trigger, when present, is the only pilot source; otherwise the flamethrower's
    /// PilotLight object being active in the hierarchy counts as lit.
    /// </summary>
    private bool IsPilotActive()
    {
        if (ForegripTrigger != null)
        {
            return ForegripTrigger.IsPilotLit;
        }
        else if (TargetFlameThrower != null && TargetFlameThrower.PilotLight != null)
        {
            return TargetFlameThrower.PilotLight.gameObject.activeInHierarchy;
        }
        return false;
    }

    /// <summary>
    /// Combustion needs flow, plus a lit pilot when RequirePilotToIgnite is set; with the toggle
    /// off, any flow burns.
    /// </summary>
    private bool GetIsCombusting(bool isFlowing)
    {
        if (!isFlowing) return false;
        if (RequirePilotToIgnite)
        {
            return IsPilotActive();
        }
        return true;
    }

    /// <summary>
    /// Opening fraction in 0..1 from the standard valve first, then the MF2 valve; a flamethrower
    /// with neither reports fully open.
    /// </summary>
    private float GetValveRatio()
    {
        if (TargetFlameThrower.UsesValve && TargetFlameThrower.Valve != null)
        {
            return Mathf.Clamp01(TargetFlameThrower.Valve.ValvePos);
        }
        else if (TargetFlameThrower.UsesMF2Valve && TargetFlameThrower.MF2Valve != null)
        {
            return Mathf.Clamp01(TargetFlameThrower.MF2Valve.Lerp);
        }
        return 1f;
    }

    /// <summary>
    /// Ratchets capacity upward only: with the default 100 and a tank reading 150, full scale
    /// becomes 150 and stays there as fuel drops.
    /// </summary>
    private void UpdateFuelCapacityTracking()
    {
        FVRFireArmMagazine mag = TargetFlameThrower.Magazine;
        if (mag != null)
        {
            if (mag.FuelAmountLeft > m_maxFuelCapacity)
            {
                m_maxFuelCapacity = mag.FuelAmountLeft;
            }
        }
    }

    /// <summary>
    /// Accumulates frame time and buzzes the holding hand once per interval. With scaling on, the
    /// interval lerps from 1.8× to 0.7× HapticInterval as the valve opens: at 0.04 s, a closed
    /// valve gives 0.072 s, half-open gives 0.05 s and fully open gives 0.028 s. No pulse is sent
    /// unless the flamethrower is held and the hand has a buzzer.
    /// </summary>
    private void UpdateHaptics(float valveRatio)
    {
        m_hapticTimer += Time.deltaTime;
        float interval = HapticInterval;
        if (ScaleHapticsWithValve)
        {
            interval = Mathf.Lerp(HapticInterval * 1.8f, HapticInterval * 0.7f, valveRatio);
        }

        if (m_hapticTimer >= interval)
        {
            m_hapticTimer = 0f;
            if (TargetFlameThrower.IsHeld && TargetFlameThrower.m_hand != null)
            {
                if (TargetFlameThrower.m_hand.Buzzer != null)
                {
                    TargetFlameThrower.m_hand.Buzz(TargetFlameThrower.m_hand.Buzzer.Buzz_BeginInteraction);
                }
            }
        }
    }

    /// <summary>
    /// Heats by HeatAccumulationRate × scale per second while burning and cools by HeatCoolingRate
    /// otherwise, clamped to 0..1; scale follows ScaleHapticsWithValve and never drops below 0.4.
    /// With defaults and a fully open valve, heat rises from cold to full in about 2.9 s. From full
    /// it cools to the 0.35 smoke threshold in about 10.8 s and to cold in about 16.7 s.
    /// </summary>
    private void UpdateHeat(bool isCombusting, float valveRatio)
    {
        float scale = 1f;
        if (ScaleHapticsWithValve)
        {
            scale = Mathf.Max(0.4f, valveRatio);
        }

        if (isCombusting)
        {
            m_currentHeat = Mathf.Clamp01(m_currentHeat + (HeatAccumulationRate * scale * Time.deltaTime));
        }
        else
        {
            m_currentHeat = Mathf.Clamp01(m_currentHeat - (HeatCoolingRate * Time.deltaTime));
        }

        if (m_barrelMaterial != null)
        {
            // Emission blends linearly: heat 0.5 with the default colors gives (1.25, 0.275,
            // 0.04).
            Color thermalColor = Color.Lerp(ColdColor, HotColor, m_currentHeat);
            m_barrelMaterial.SetColor(m_emissionColorPropertyId, thermalColor);
        }

        if (CooldownSmokeParticles != null)
        {
            var emission = CooldownSmokeParticles.emission;
            // Smoke shows only while not burning and at or above the threshold, so it appears
            // during cooldown and stops once heat falls below it.
            emission.enabled = (!isCombusting && (m_currentHeat >= SmokeMinHeatThreshold));
        }

        if (EnableDebugLogging)
        {
            if (isCombusting)
            {
                Debug.Log("[FlameThrowerEnhancer] Heat: " + m_currentHeat.ToString("F2") + " | ValveFactor: " + scale.ToString("F2"));
            }
        }
    }

    /// <summary>
    /// Maps fuel left over tracked capacity to an angle between AngleEmpty and AngleFull; 50 of 100
    /// gives 90° with defaults. A missing magazine reads as empty.
    /// </summary>
    private void UpdateGauge(bool isFlowing)
    {
        float fuelRatio = 0f;
        FVRFireArmMagazine mag = TargetFlameThrower.Magazine;
        if (mag != null && m_maxFuelCapacity > 0.001f)
        {
            fuelRatio = Mathf.Clamp01(mag.FuelAmountLeft / m_maxFuelCapacity);
        }

        float targetAngle = Mathf.Lerp(AngleEmpty, AngleFull, fuelRatio);

        if (isFlowing)
        {
            // Jitter is added to the target rather than the needle, so the smoothing below softens
            // it.
            targetAngle += Random.Range(-JitterAmplitude, JitterAmplitude);
        }

        // At 60 fps with speed 10, the needle closes about a sixth of the gap each frame. A frame
        // longer than 0.1 s pushes t past 1, which Mathf.Lerp clamps, so the needle snaps to the
        // target.
        m_currentNeedleAngle = Mathf.Lerp(m_currentNeedleAngle, targetAngle, Time.deltaTime * NeedleLerpSpeed);
        GaugeNeedle.localRotation = m_initialNeedleRotation * Quaternion.AngleAxis(m_currentNeedleAngle, NeedleRotationAxis);
    }

    /// <summary>
    /// Counts down the current choke window first. Then, only while fuel is above zero and at or
    /// below SputterFuelThreshold, it counts down to the next sputter. Each sputter opens a
    /// SputterDropDuration window, picks a fresh random delay between the interval bounds and plays
    /// the sputter sound at the muzzle. An empty or missing tank, or fuel above the threshold,
    /// leaves the countdown where it is.
    /// </summary>
    private void TickSputterTimers()
    {
        if (m_sputterWindowRemaining > 0f)
        {
            m_sputterWindowRemaining -= Time.deltaTime;
        }

        FVRFireArmMagazine mag = TargetFlameThrower.Magazine;
        if (mag == null || mag.FuelAmountLeft > SputterFuelThreshold || mag.FuelAmountLeft <= 0f)
        {
            return;
        }

        m_sputterTimer -= Time.deltaTime;
        if (m_sputterTimer <= 0f)
        {
            m_sputterTimer = Random.Range(SputterAudioMinInterval, SputterAudioMaxInterval);
            m_sputterWindowRemaining = SputterDropDuration;

            if (AudEvent_Sputter != null)
            {
                Transform muzzle = TargetFlameThrower.GetMuzzle();
                Vector3 sputterPos = (muzzle != null) ? muzzle.position : transform.position;
                SM.PlayGenericSound(AudEvent_Sputter, sputterPos);
            }
            
            if (EnableDebugLogging)
            {
                Debug.Log("[FlameThrowerEnhancer] Sputter window triggered.");
            }
        }
    }

    /// <summary>
    /// Moves the drip system to the muzzle before a fixed-size burst, so droplets start at the
    /// nozzle even if the system is not parented there.
    /// </summary>
    private void EmitNozzleDrip()
    {
        Transform muzzle = TargetFlameThrower.GetMuzzle();
        Vector3 dripPos = (muzzle != null) ? muzzle.position : transform.position;

        if (DripParticles != null)
        {
            DripParticles.transform.position = dripPos;
            DripParticles.Emit(DripParticleBurstCount);
        }

        if (AudEvent_Drip != null)
        {
            SM.PlayGenericSound(AudEvent_Drip, dripPos);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[FlameThrowerEnhancer] Ceasefire drip emitted.");
        }
    }
}
