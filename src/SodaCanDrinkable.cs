/*
 * Turns an opened can into a timed pour that heals the player while the can is held near the
 * mouth. SodaCanTab calls OnCanOpened, and only then does Update start checking tilt each frame.
 * Pour spends a fixed budget from TotalHealAmount at DrinkRate per second: it heals when
 * CanDrinkNow passes and wastes the liquid otherwise. Drip particles are emitted in proportion to
 * the amount poured. UpdateInteraction separately grants an optional powerup once while the opened
 * can is held near the mouth, whether or not it is tilted.
 */
using UnityEngine;
using FistVR;

public class SodaCanDrinkable : FVRPhysicalObject
{
    [Header("Particles")]
    public ParticleSystem DripParticles;

    [Header("Drink Settings")]
    public float RequiredTiltAngle = 30f;
    /// <summary>
    /// With 0.12 per second and a TotalHealAmount of 0.05, the can empties after about 0.42 s of
    /// continuous pouring.
    /// </summary>
    public float DrinkRate = 0.12f; // amount poured per second while tilted
    public float TotalHealAmount = 0.05f;
    public float RequiredMouthDistance = 0.15f;

    [Header("Pour Direction")]
    [Tooltip("Local direction that should point downward when pouring. Example: (0,1,0) if model up is the spout.")]
    public Vector3 LocalPourDirection = Vector3.up;

    private bool m_isOpened;
    private bool m_isDrinking;
    private bool m_isPouring;
    /// <summary>
    /// Remaining budget of liquid and heal, set once in Awake. Changes to TotalHealAmount after
    /// Awake have no effect on this can.
    /// </summary>
    private float m_healRemaining;
    private float m_nextDebugTime;
    /// <summary>
    /// Carries the leftover poured amount that has not yet reached a full HealPerEmission across
    /// frames, so slow pours still emit particles.
    /// </summary>
    private float m_emitAccumulator;
    public float HealPerEmission = 0.01f;
    public int ParticlesPerEmission = 3;

    public PowerupType PowerupType;
    public PowerUpIntensity PowerupIntensity;
    public PowerUpDuration PowerupDuration;
    [Header("Powerup (Optional)")]
    public bool GrantPowerupOnDrink = false;
    public bool PowerupIsPuke = false;
    public bool PowerupIsInverted = false;
    private bool m_powerupGranted;

    [Header("Audio")]
    public AudioSource DrinkLoopSource;

    [Header("Debug")]
    public bool EnableDebug = false;
    public float DebugInterval = 0.5f;

    public override void Awake()
    {
        base.Awake();
        m_healRemaining = TotalHealAmount;

        if (DripParticles != null)
            DripParticles.Stop();

        if (DrinkLoopSource != null)
            DrinkLoopSource.Stop();
    }

    public void OnCanOpened()
    {
        m_isOpened = true;
        DebugLog("Can opened.");
    }

    private void Update()
    {
        // Stops any active loop or particles every frame until the can is opened, and again once
        // the budget reaches zero.
        if (!m_isOpened || m_healRemaining <= 0f)
        {
            StopDrinking();
            StopPouring();
            return;
        }

        Vector3 worldPourDir = transform.TransformDirection(LocalPourDirection.normalized);

        // For example, with LocalPourDirection up and the can fully upside down, the tilt is 0 and
        // it pours; lying on its side gives 90 and it stops.
        float tilt = Vector3.Angle(worldPourDir, Vector3.down);

        if (tilt <= RequiredTiltAngle)
        {
            Pour();
        }
        else
        {
            StopDrinking();
            StopPouring();
            DebugLog($"Tilt too low. Tilt={tilt:F1}");
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (GrantPowerupOnDrink && !m_powerupGranted && m_isOpened && IsHeld)
        {
            TryGrantPowerup();
        }
    }

    private void Pour()
    {
        if (!m_isPouring)
        {
            m_isPouring = true;
            DebugLog("Pouring started.");
        }

        if (DripParticles != null && !DripParticles.isPlaying)
            DripParticles.Play();

        // At 0.12 per second and an 11 ms frame this is 0.00132. The Min caps the last frame at
        // whatever is left, so the budget never goes below zero.
        float liquidThisFrame = DrinkRate * Time.deltaTime;
        liquidThisFrame = Mathf.Min(liquidThisFrame, m_healRemaining);

        if (liquidThisFrame <= 0f)
        {
            StopDrinking();
            StopPouring();
            return;
        }

        EmitForAmount(liquidThisFrame);

        if (CanDrinkNow())
        {
            Drink(liquidThisFrame);
        }
        else
        {
            // Still pour out if you're not drinking yet
            StopDrinking();
            m_healRemaining -= liquidThisFrame;
        }

        if (m_healRemaining <= 0f)
        {
            DebugLog("Can empty.");
            StopDrinking();
            StopPouring();
        }
    }

    private bool CanDrinkNow()
    {
        if (!IsHeld)
        {
            DebugLog("Not held.");
            return false;
        }

        if (GM.CurrentPlayerBody == null || GM.CurrentPlayerBody.Head == null)
        {
            DebugLog("Player body/head missing.");
            return false;
        }

        Transform head = GM.CurrentPlayerBody.Head;

        // The mouth is taken as 0.2 m below the head along the head's own up axis, so it follows
        // head pitch and roll.
        Vector3 mouthPos = head.position + (head.up * -0.2f);
        float dist = Vector3.Distance(transform.position, mouthPos);

        if (dist > RequiredMouthDistance)
        {
            DebugLog($"Too far from mouth. Dist={dist:F3}");
            return false;
        }

        return true;
    }

    private void Drink(float liquidThisFrame)
    {
        if (!m_isDrinking)
        {
            m_isDrinking = true;

            if (DrinkLoopSource != null)
            {
                DrinkLoopSource.loop = true;
                if (!DrinkLoopSource.isPlaying)
                    DrinkLoopSource.Play();
            }

            DebugLog("Drinking started.");
        }

        if (GM.CurrentPlayerBody != null)
            GM.CurrentPlayerBody.HealPercent(liquidThisFrame);

        m_healRemaining -= liquidThisFrame;
    }
    
    /// <summary>
    /// Can run only once per can. It uses its own mouth point, 0.1 m below the head along world up,
    /// so it can succeed at a slightly different can position than CanDrinkNow.
    /// </summary>
    private void TryGrantPowerup()
    {
        if (m_powerupGranted) return;
        if (GM.CurrentPlayerBody == null) return;
        if (GM.CurrentPlayerBody.Head == null) return;

        Vector3 mouthPos = GM.CurrentPlayerBody.Head.transform.position + (Vector3.up * -0.1f);
        if (Vector3.Distance(transform.position, mouthPos) > RequiredMouthDistance) return;

        // Optional journal hook.
        if (GM.CurrentSceneSettings != null)
            GM.CurrentSceneSettings.OnPowerupUse(PowerupType);

        GM.CurrentPlayerBody.ActivatePower(
            PowerupType,
            PowerupIntensity,
            PowerupDuration,
            PowerupIsPuke,
            PowerupIsInverted,
            -1f
        );

        m_powerupGranted = true;
        DebugLog("Powerup activated: " + PowerupType);
    }

    /// <summary>
    /// With HealPerEmission 0.01 and ParticlesPerEmission 3, an accumulated 0.025 gives emitCount
    /// 2, emits 6 particles and keeps 0.005 for later frames.
    /// </summary>
    private void EmitForAmount(float amountThisFrame)
    {
        if (DripParticles == null || HealPerEmission <= 0f || amountThisFrame <= 0f) return;

        m_emitAccumulator += amountThisFrame;

        int emitCount = Mathf.FloorToInt(m_emitAccumulator / HealPerEmission);
        if (emitCount > 0)
        {
            int particleMult = Mathf.Max(1, ParticlesPerEmission);
            DripParticles.Emit(emitCount * particleMult);
            m_emitAccumulator -= emitCount * HealPerEmission;
        }
    }

    /// <summary>
    /// The early return makes this cheap to call every frame, and Update and Pour do call it
    /// unconditionally.
    /// </summary>
    private void StopDrinking()
    {
        if (!m_isDrinking) return;

        m_isDrinking = false;

        if (DrinkLoopSource != null && DrinkLoopSource.isPlaying)
            DrinkLoopSource.Stop();

        DebugLog("Drinking stopped.");
    }

    private void StopPouring()
    {
        if (!m_isPouring) return;

        m_isPouring = false;

        if (DripParticles != null && DripParticles.isPlaying)
            DripParticles.Stop();

        DebugLog("Pouring stopped.");
    }

    /// <summary>
    /// Throttles by time, not by message: after one line is printed, every other message within
    /// DebugInterval is dropped.
    /// </summary>
    private void DebugLog(string message)
    {
        if (!EnableDebug) return;
        if (Time.time < m_nextDebugTime) return;

        m_nextDebugTime = Time.time + DebugInterval;
        Debug.Log("[SodaCanDrinkable] " + message);
    }
}
