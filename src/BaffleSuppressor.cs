using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

/// <summary>
/// A suppressor whose baffles wear by WearPerShot on every shot. Each OnShot fades out short audio
/// that started near the muzzle within RecentPlayMaxAge, plays its own clips at a volume that rises
/// with wear, and reports a loudness to the scene's perception system. At zero integrity it
/// switches visuals, plays BreakClip and can spawn debris.
/// </summary>
public class BaffleSuppressor : Suppressor
{
    [Header("Suppressor audio (played by this suppressor)")]
    [Tooltip("Clip played as the primary suppressed shot. If null, suppressor will still attempt to mute nearby audio but won't play a replacement.")]
    public AudioClip SuppressedShotClip;
    [Tooltip("Optional tail/ambience clip to complement the suppressed shot.")]
    public AudioClip SuppressedTailClip;

    [Header("Visuals")]
    [Tooltip("GameObject root for intact visual (enable when not broken).")]
    public GameObject IntactVisual;
    [Tooltip("GameObject root for broken visual (enable when broken).")]
    public GameObject BrokenVisual;

    [Header("Feedback")]
    [Tooltip("Clip played when suppressor breaks.")]
    public AudioClip BreakClip;
    [Tooltip("Local audio source used for PlayOneShot; if null PlayClipAtPoint is used.")]
    public AudioSource LocalAudioSource;

    [Header("Debris & Hole visuals")]
    [Tooltip("Optional debris prefab spawned when the suppressor breaks.")]
    public GameObject DebrisPrefab;
    [Tooltip("Optional transform used as an animated 'hole' visual; its scale is driven by damage.")]
    public Transform HoleVisual;

    [Header("Baffle (wear) settings")]
    [Tooltip("Max integrity (brand new).")]
    public int MaxIntegrity = 10;
    [Tooltip("Current integrity (MaxIntegrity = new, 0 = broken).")]
    [Range(0, 100)]
    public int Integrity = 10;
    [Tooltip("Integrity lost per shot.")]
    public int WearPerShot = 1;

    [Tooltip("Multiplier applied to loudness at full integrity (very quiet).")]
    [Range(0f, 1f)]
    public float QuietMultiplierAtFull = 0.12f;
    [Tooltip("Multiplier applied to loudness when fully broken (typically 1).")]
    [Range(0f, 2f)]
    public float LoudMultiplierAtBroken = 1.0f;

    [Tooltip("Base volume multiplier for suppressed shot clip (before applying integrity multiplier).")]
    [Range(0f, 2f)]
    public float SuppressedShotBaseVolume = 1.0f;

    [Tooltip("Base volume multiplier for suppressed tail clip.")]
    [Range(0f, 2f)]
    public float SuppressedTailBaseVolume = 1.0f;

    [Tooltip("If > 0, auto-repair after this many seconds (debugging/testing). 0 = disabled.")]
    public float AutoRepairAfterSeconds = 0f;

    [Header("Audio-silencing tuning (best-effort)")]
    [Tooltip("Radius around muzzle within which playing AudioSources may be considered gunshot audio (meters).")]
    public float MuzzleSilenceRadius = 0.75f;

    [Tooltip("Maximum age (seconds) of a recent AudioSource play to consider it for silencing.")]
    public float RecentPlayMaxAge = 0.2f;

    [Tooltip("Time (seconds) to fade an AudioSource's volume to zero before stopping it.")]
    public float FadeOutTime = 0.04f;

    [Header("Perception / Environment")]
    [Tooltip("How perception is reported to the scene (affects AI hearing/travel distance).")]
    public PerceptionMode PerceptionBehavior = PerceptionMode.Automatic;
    [Tooltip("When PerceptionBehavior == ForceEnvironment, use this environment for travel multiplier lookups.")]
    public FVRSoundEnvironment ForcedEnvironment = (FVRSoundEnvironment)11;
    [Tooltip("When PerceptionBehavior == UseVolumeOnly, scale perceived primary loudness by this multiplier (independent of environment).")]
    [Range(0f, 10f)]
    public float PerceptionVolumeMultiplier = 1f;

    [Tooltip("Spawn debris when the suppressor breaks.")]
    public bool SpawnDebrisOnBreak = true;
    [Tooltip("Min scale applied to spawned debris.")]
    public Vector3 DebrisScaleMin = new Vector3(0.2f, 0.2f, 0.2f);
    [Tooltip("Max scale applied to spawned debris.")]
    public Vector3 DebrisScaleMax = new Vector3(1.5f, 1.5f, 1.5f);
    [Tooltip("Lifetime of spawned debris (0 = no auto-destroy).")]
    public float DebrisLifetime = 5.0f;

    [Tooltip("Scale when intact (usually small or 0).")]
    public Vector3 HoleScaleAtIntact = Vector3.zero;
    [Tooltip("Scale when fully broken.")]
    public Vector3 HoleScaleAtBroken = Vector3.one;
    [Tooltip("How long to animate hole scale changes.")]
    public float HoleScaleAnimTime = 0.15f;

    private bool _isBroken = false;
    /// <summary>
    /// Once true, OnShot skips silencing and replacement audio and ApplyWear stops changing
    /// Integrity, until RepairToFull clears it.
    /// </summary>
    public bool IsBroken => _isBroken;

    /// <summary>
    /// Time each AudioSource is estimated to have started playing, used to judge how recent its
    /// sound is. Entries are dropped when a later scan sees the source stopped or when a fade
    /// finishes.
    /// </summary>
    private readonly Dictionary<AudioSource, float> _audioPlayStart = new Dictionary<AudioSource, float>();
    private FVRFireArm _cachedFirearm = null;
    /// <summary>
    /// Set on every shot so BreakSuppressor can place debris at the muzzle of the firearm that
    /// fired last.
    /// </summary>
    private FVRFireArm _lastShotFirearm = null;

    // coroutine handle for hole animation
    private Coroutine _holeAnimCoroutine = null;

    public override void Awake()
    {
        base.Awake();
        // MaxIntegrity is forced to at least 1 before any integrity fraction is computed, so the
        // divisions in the hole-visual methods cannot divide by zero after Awake.
        MaxIntegrity = Mathf.Max(1, MaxIntegrity);
        Integrity = Mathf.Clamp(Integrity, 0, MaxIntegrity);
        // A suppressor authored with Integrity 0 starts broken, without playing the break sound or
        // spawning debris.
        _isBroken = (Integrity <= 0);
        ApplyVisualState();
        UpdateHoleVisualImmediate();
    }

    /// <summary>
    /// Interpolates between the quiet and loud multipliers by the worn fraction. For example, with
    /// Integrity 7 of 10, wornFrac is 0.3 and the result is Lerp(0.12, 1.0, 0.3) = 0.384. A broken
    /// suppressor returns LoudMultiplierAtBroken directly.
    /// </summary>
    public float GetSuppressionMultiplier()
    {
        // Guards against MaxIntegrity being set to zero or less after Awake has run.
        if (MaxIntegrity <= 0) return LoudMultiplierAtBroken;
        if (IsBroken) return LoudMultiplierAtBroken;
        float wornFrac = 1.0f - ((float)Integrity / (float)MaxIntegrity);
        return Mathf.Lerp(QuietMultiplierAtFull, LoudMultiplierAtBroken, wornFrac);
    }

    public void RepairToFull()
    {
        // Restores integrity and visuals but does not touch the silencing state or any running
        // hole animation. The hole scale is set immediately instead.
        Integrity = MaxIntegrity;
        _isBroken = false;
        ApplyVisualState();
        UpdateHoleVisualImmediate();
    }

    public override void OnShot(FVRFireArm firearm, FVRTailSoundClass tailClass)
    {
        // Exceptions from the base handler are swallowed, so the wear, audio and perception steps
        // below still run.
        try { base.OnShot(firearm, tailClass); } catch { }

        _lastShotFirearm = firearm;

        if (!IsBroken)
        {
            // Silencing runs before this suppressor's own clips are played, so the clips started
            // in this call are never candidates in the same scan.
            AttemptSilenceRecentAudioNearMuzzle(firearm);
            PlaySuppressedAudio(firearm);
        }

        // Perception and wear come after the audio, so the shot that breaks the suppressor is
        // still played and reported at its pre-wear loudness.
        NotifyPerception(firearm, tailClass);
        ApplyWear();
    }

    private void AttemptSilenceRecentAudioNearMuzzle(FVRFireArm firearm)
    {
        Vector3 muzzlePos = transform.position;
        try
        {
            if (firearm != null)
            {
                // Falls back to the suppressor's own position when there is no firearm or no
                // muzzle transform.
                Transform muzzle = firearm.GetMuzzle();
                if (muzzle != null) muzzlePos = muzzle.position;
            }
        }
        catch { }

        // Scans every AudioSource in the scene on each shot, so the cost grows with the number of
        // sources.
        AudioSource[] all = FindObjectsOfType<AudioSource>();
        float now = Time.time;

        // Track starts for playing AudioSources (record time we first saw them playing)
        for (int i = 0; i < all.Length; i++)
        {
            var a = all[i];
            if (a == null) continue;
            bool playing = a.isPlaying;
            bool tracked = _audioPlayStart.ContainsKey(a);
            if (playing && !tracked)
            {
                // A source already playing when first seen started a.time seconds ago; a loop counts as old
                _audioPlayStart[a] = a.loop ? float.NegativeInfinity : now - a.time;
            }
            else if (!playing)
            {
                if (tracked)
                {
                    // drop entries for sources that are no longer playing
                    _audioPlayStart.Remove(a);
                }
            }
        }

        // Collect candidates then stop them
        var toStop = new List<AudioSource>();
        // Candidates are gathered into toStop first because StartCoroutine runs a fade up to its
        // first yield immediately. With FadeOutTime 0 or less, that first step already removes the
        // entry, and removing from the dictionary while enumerating it would throw.
        foreach (var kv in _audioPlayStart)
        {
            AudioSource a = kv.Key;
            float startT = kv.Value;
            if (a == null || !a.isPlaying) continue;
            // Only sources whose start is at most RecentPlayMaxAge seconds ago qualify. With the
            // default of 0.2, the source started at 9.95 is 0.05 old at time 10.00 and passes.
            if ((now - startT) > RecentPlayMaxAge) continue;
            // Excludes the suppressor's own local source so its PlayOneShot clips are never faded.
            if (LocalAudioSource != null && a == LocalAudioSource) continue;
            Vector3 apos = a.transform.position;
            float d = Vector3.Distance(apos, muzzlePos);
            if (d <= MuzzleSilenceRadius)
            {
                // Clips longer than five seconds are left alone even when they are recent and
                // within the radius.
                if (a.clip != null && a.clip.length > 5f) continue;
                toStop.Add(a);
            }
        }

        for (int i = 0; i < toStop.Count; i++)
        {
            AudioSource a = toStop[i];
            StartCoroutine(FadeOutAndStopAudio(a, FadeOutTime));
        }
    }

    /// <summary>
    /// Scales the volume linearly to zero over fadeTime and then stops the source, restoring its
    /// original volume so it can be reused. With fadeTime 0.04 and frames of 0.016 s, the volume
    /// factor goes 0.6, 0.2, then 0, and the loop exits.
    /// </summary>
    private IEnumerator FadeOutAndStopAudio(AudioSource s, float fadeTime)
    {
        if (s == null) yield break;

        float initialVol = s.volume;
        float t = 0f;

        while (t < fadeTime)
        {
            // The source may be destroyed mid-fade. Unity's null check catches that, and the
            // coroutine ends without stopping or restoring anything.
            if (s == null) yield break;
            t += Time.deltaTime;
            float frac = 1f - Mathf.Clamp01(t / fadeTime);
            try { s.volume = initialVol * frac; } catch { }
            yield return null;
        }

        // final stop
        try { s.Stop(); s.volume = initialVol; } catch { }
        if (_audioPlayStart.ContainsKey(s)) _audioPlayStart.Remove(s);
    }

    private void PlaySuppressedAudio(FVRFireArm firearm)
    {
        // The same multiplier scales both clips, so they grow louder together as the baffles wear.
        float multiplier = GetSuppressionMultiplier();
        float fullPower = 1.0f;

        // Play main suppressed shot clip
        if (SuppressedShotClip != null)
        {
            Vector3 pos = transform.position;
            try {
                // Position preference is the muzzle, then the firearm root, then this suppressor.
                // It only matters for PlayClipAtPoint, because the LocalAudioSource path plays
                // from that source's own position.
                if (firearm != null) {
                    Transform m = firearm.GetMuzzle();
                    if (m != null) pos = m.position;
                    else pos = firearm.transform.position;
            }
            } catch { }

            // Clamped to 0..1, so a base volume of 2 with a multiplier of 0.8 gives 1, not 1.6.
            // fullPower is a constant 1 and does not change the result.
            float vol = Mathf.Clamp01(SuppressedShotBaseVolume * multiplier * fullPower);
            if (LocalAudioSource != null)
            {
                LocalAudioSource.PlayOneShot(SuppressedShotClip, vol);
            }
            else
            {
                AudioSource.PlayClipAtPoint(SuppressedShotClip, pos, vol);
            }
        }

        // Play suppressed tail clip (if any)
        if (SuppressedTailClip != null)
        {
            Vector3 tailPos = transform.position;
            try { if (firearm != null) { Transform tailMuzzle = firearm.GetMuzzle(); if (tailMuzzle != null) tailPos = tailMuzzle.position; } } catch { }
            float tailVol = Mathf.Clamp01(SuppressedTailBaseVolume * multiplier * fullPower);
            // The tail always uses PlayClipAtPoint, even when LocalAudioSource is set.
            AudioSource.PlayClipAtPoint(SuppressedTailClip, tailPos, tailVol);
        }
    }

    /// <summary>
    /// Reports one perceivable sound to the scene settings, using the current suppression
    /// multiplier as its loudness. Any exception, including a missing player body, silently skips
    /// the report.
    /// </summary>
    private void NotifyPerception(FVRFireArm firearm, FVRTailSoundClass tailClass)
    {
        try
        {
            Vector3 soundPos = transform.position;
            if (firearm != null)
            {
                Transform muzzle = firearm.GetMuzzle();
                if (muzzle != null) soundPos = muzzle.position;
            }

            float multiplier = GetSuppressionMultiplier();
            FVRSoundEnvironment env = (FVRSoundEnvironment)11;
            float travelMult = 1f;
            int iff = 0;
            // The IFF stays 0 if the player body lookup fails.
            try { iff = GM.CurrentPlayerBody.GetPlayerIFF(); } catch { }

            if (PerceptionBehavior == PerceptionMode.Automatic)
            {
                try { env = GM.CurrentPlayerBody.GetCurrentSoundEnvironment(); } catch { }
                try { travelMult = SM.GetSoundTravelDistanceMultByEnvironment(env); } catch { travelMult = 1f; }
            }
            else if (PerceptionBehavior == PerceptionMode.ForceEnvironment)
            {
                env = ForcedEnvironment;
                try { travelMult = SM.GetSoundTravelDistanceMultByEnvironment(env); } catch { travelMult = 1f; }
            }
            else
            {
                // UseVolumeOnly ignores the environment, so the travel multiplier is fixed at 1.
                travelMult = 1f;
            }

            float loudness = multiplier;
            if (PerceptionBehavior == PerceptionMode.UseVolumeOnly)
            {
                loudness *= PerceptionVolumeMultiplier;
            }
            // Range is half of loudness times the travel multiplier. For example, a loudness of
            // 0.384 with a multiplier of 1 gives 0.192. In UseVolumeOnly with
            // PerceptionVolumeMultiplier 2, the loudness is 0.768 and the range 0.384.
            float range = loudness * travelMult * 0.5f;
            // The sound is attributed to the first of the player's entities.
            GM.CurrentSceneSettings.OnPerceiveableSound(loudness, range, soundPos, iff, GM.CurrentPlayerBody.PlayerEntities[0]);
        }
        catch { }
    }

    // Wear: decrement integrity per shot
    private void ApplyWear()
    {
        // A broken suppressor stops wearing, so Integrity stays at 0 until it is repaired.
        if (IsBroken) return;
        Integrity -= WearPerShot;
        // The clamp keeps Integrity inside 0..MaxIntegrity whatever the sign or size of
        // WearPerShot.
        Integrity = Mathf.Clamp(Integrity, 0, MaxIntegrity);

        // update hole visual with animation
        UpdateHoleVisual();

        // For example, Integrity 1 with WearPerShot 1 drops to 0 on this shot and breaks the
        // suppressor.
        if (Integrity <= 0)
        {
            Integrity = 0;
            BreakSuppressor();
        }
    }

    private void BreakSuppressor()
    {
        // Makes breaking idempotent, so the sound, debris and auto-repair happen once per break.
        if (_isBroken) return;
        _isBroken = true;
        ApplyVisualState();

        // Play break sound
        if (LocalAudioSource != null && BreakClip != null)
        {
            // PlayOneShot without a volume argument plays at full scale on the local source.
            LocalAudioSource.PlayOneShot(BreakClip);
        }
        else if (BreakClip != null)
        {
            AudioSource.PlayClipAtPoint(BreakClip, transform.position, 1.0f);
        }

        // Spawn debris aligned to muzzle (use last-cached firearm transform if available)
        if (SpawnDebrisOnBreak && DebrisPrefab != null)
        {
            Vector3 spawnPos = transform.position;
            Quaternion spawnRot = Quaternion.identity;
            if (_lastShotFirearm != null)
            {
                try {
                    Transform m = _lastShotFirearm.GetMuzzle();
                    if (m != null)
                    {
                        spawnPos = m.position;
                        spawnRot = m.rotation;
                    }
                    else
                    {
                        // When the firearm has no muzzle, the debris uses the firearm's position
                        // but keeps the identity rotation.
                        spawnPos = _lastShotFirearm.transform.position;
                    }
                } catch { }
            }

            // A damage value of 1 makes the debris scale equal DebrisScaleMax.
            SpawnDebrisAt(spawnPos, spawnRot, 1.0f);
        }

        // Auto-repair (optional, for gameplay testing)
        if (AutoRepairAfterSeconds > 0f)
        {
            StartCoroutine(AutoRepairCoroutine(AutoRepairAfterSeconds));
        }
    }

    private IEnumerator AutoRepairCoroutine(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // Runs only if the component is still active, because stopping the object also stops its
        // coroutines.
        RepairToFull();
    }

    protected void ApplyVisualState()
    {
        if (IntactVisual != null) IntactVisual.SetActive(!_isBroken);
        if (BrokenVisual != null) BrokenVisual.SetActive(_isBroken);
    }

    private void SpawnDebrisAt(Vector3 pos, Quaternion rot, float damageT)
    {
        if (DebrisPrefab == null) { return; }
        try
        {
            GameObject g = Instantiate(DebrisPrefab, pos, rot);
            if (g != null)
            {
                // The damage value is clamped to 0..1 before interpolating between the two debris
                // scale vectors.
                Vector3 scale = Vector3.Lerp(DebrisScaleMin, DebrisScaleMax, Mathf.Clamp01(damageT));
                g.transform.localScale = scale;

                if (DebrisLifetime > 0f) Destroy(g, DebrisLifetime);
            }
        }
        catch { }
    }

    // Animate hole visual scale over time
    private IEnumerator AnimateHoleScale(Transform tform, Vector3 target, float duration)
    {
        if (tform == null) yield break;
        Vector3 start = tform.localScale;
        float t = 0f;
        // Interpolates from the scale at the start of the animation, so an interrupted animation
        // continues smoothly from wherever it stopped. A duration of 0 or less skips the loop and
        // jumps straight to the target.
        while (t < duration)
        {
            t += Time.deltaTime;
            float frac = Mathf.Clamp01(t / duration);
            try
            {
                tform.localScale = Vector3.Lerp(start, target, frac);
            }
            catch { }
            yield return null;
        }
        try { tform.localScale = target; } catch { }
        // Clears the handle so UpdateHoleVisual knows no animation is running.
        _holeAnimCoroutine = null;
    }

    // Immediate set of hole visual according to current integrity (no animation)
    private void UpdateHoleVisualImmediate()
    {
        if (HoleVisual == null) return;
        // Uses the same worn fraction as GetSuppressionMultiplier. For example, Integrity 5 of 10
        // gives a scale halfway between the intact and broken scales.
        float wornFrac = 1.0f - ((float)Integrity / (float)MaxIntegrity);
        Vector3 scale = Vector3.Lerp(HoleScaleAtIntact, HoleScaleAtBroken, Mathf.Clamp01(wornFrac));
        try { HoleVisual.localScale = scale; } catch { }
    }

    // Animated update (coroutine) used when applying wear at runtime
    private void UpdateHoleVisual()
    {
        if (HoleVisual == null) return;
        float wornFrac = 1.0f - ((float)Integrity / (float)MaxIntegrity);
        Vector3 target = Vector3.Lerp(HoleScaleAtIntact, HoleScaleAtBroken, Mathf.Clamp01(wornFrac));
        // stop existing animation
        if (_holeAnimCoroutine != null) StopCoroutine(_holeAnimCoroutine);
        _holeAnimCoroutine = StartCoroutine(AnimateHoleScale(HoleVisual, target, HoleScaleAnimTime));
    }

    /// <summary>
    /// After the base attach, finds the owning firearm from the root mount's parent. Otherwise it
    /// walks up the mount's transform parents to the first FVRFireArm, leaving null if none is
    /// found or an exception occurs.
    /// </summary>
    public override void AttachToMount(FVRFireArmAttachmentMount m, bool playSound)
    {
        base.AttachToMount(m, playSound);
        _cachedFirearm = null;
        try
        {
            if (m != null)
            {
                FVRFireArmAttachmentMount root = m.GetRootMount();
                if (root != null && root.Parent is FVRFireArm)
                {
                    _cachedFirearm = root.Parent as FVRFireArm;
                }
                else
                {
                    var t = m.transform;
                    while (t != null)
                    {
                        var fv = t.GetComponent<FVRFireArm>();
                        if (fv != null) { _cachedFirearm = fv; break; }
                        t = t.parent;
                    }
                }
            }
        }
        catch { }
    }

    // PerceptionMode used by NotifyPerception
    public enum PerceptionMode
    {
        /// <summary>
        /// Looks up the travel multiplier from the player's current sound environment.
        /// </summary>
        Automatic,
        /// <summary>
        /// Looks up the travel multiplier from ForcedEnvironment.
        /// </summary>
        ForceEnvironment,
        /// <summary>
        /// Uses a travel multiplier of 1 and scales loudness by PerceptionVolumeMultiplier.
        /// </summary>
        UseVolumeOnly
    }
}
