using System.Collections.Generic;
using FistVR;
using UnityEngine;

public class Sheath_Weapon : FVRPhysicalObject
{
    [Header("Sheath Geometry")]
    [Tooltip("Transform at the mouth (opening) of the sheath.")]
    public Transform SheathMouth;
    [Tooltip("Transform at the inner end of the sheath (where the tip rests).")]
    public Transform SheathEnd;
    [Header("Sheath Audio")]
    public AudioClip HitEndClip;
    public AudioClip FullSheathClip;
    public AudioClip DrawClip;
    public AudioSource SheathAudioSource;
    private FVRMeleeWeapon _currentSword;
    private bool _isSwordFullySheathed = false;
    private float _lastDepth = 0f;
    private float _depthVel = 0f;
    private float _sheathLength = 0f;
    private bool _hasPlayedEndStop;

    Collider[] _sheathedColliders;
    bool[] _sheathedCollidersOrigIsTrigger;


    [Header("Sword Matching")]
    [Tooltip("If empty, any FVRMeleeWeapon can be sheathed. Otherwise, only swords whose ItemID matches an entry in this list are accepted.")]
    public List<string> AcceptedSwordItemIDs = new List<string>();

    [Tooltip("Distance from mouth along sheath axis that counts as fully sheathed (meters).")]
    public float FullySheathedDistance = 0.7f;

    [Tooltip("Distance from mouth along sheath axis that triggers the end-stop sound (meters).")]
    public float EndStopDistance = 0.65f;

    [Header("Behavior")]
    [Tooltip("Minimum inward speed (m/s) required to play the full sheath sound.")]
    public float DramaticSheathSpeed = 1.5f;

    protected void Awake()
    {
        base.Awake();
        if (SheathAudioSource == null)
        {
            if (CollisionSound != null && CollisionSound.m_audioCollision != null)
                SheathAudioSource = CollisionSound.m_audioCollision;
            else
                SheathAudioSource = GetComponent<AudioSource>();
        }
        CacheSheathLength();
    }

    private void CacheSheathLength()
    {
        if (SheathMouth != null && SheathEnd != null)
            _sheathLength = Vector3.Distance(SheathMouth.position, SheathEnd.position);
        else
            _sheathLength = 0f;
    }

    void Update()
    {
        if (_currentSword == null || SheathMouth == null || SheathEnd == null)
            return;

        if (_sheathLength <= 0.0001f)
            return;

        if (_isSwordFullySheathed)
        {
            if (_currentSword.IsHeld && IsHeld)
            {
                DrawSword();
            }
        }
        else
        {
            // While not fully sheathed:
            // - Track depth along the axis from mouth → end.
            // - Play end-stop sound when crossing EndStopDistance.
            // - Snap to end when crossing FullySheathedDistance.

            Vector3 tipPos = GetSwordTipWorldPos(_currentSword);
            float depth = GetDepthAlongSheath(tipPos);
            float prevDepth = _lastDepth;
            _lastDepth = depth;

            _depthVel =
                (depth - prevDepth) / Mathf.Max(Time.deltaTime, 0.0001f);

            // End-stop trigger:
            float endStopDist = Mathf.Clamp(EndStopDistance, 0f, _sheathLength);
            float fullDist = Mathf.Clamp(FullySheathedDistance, 0f, _sheathLength);

            if (!_hasPlayedEndStop && prevDepth < endStopDist && depth >= endStopDist)
            {
                // Play hit end sound once when we pass the end-stop distance
                PlaySheathSound(HitEndClip, 1f);
                _hasPlayedEndStop = true;
            }

            // Snap into fully sheathed when we cross the threshold (a sword caught that deep is being drawn)
            if (prevDepth < fullDist && depth >= fullDist)
            {
                SheatheCompletely();
            }
        }
    }

    private void SheatheCompletely()
    {
        if (_currentSword == null)
            return;

        // Play dramatic sound if inward speed is high
        if (Mathf.Abs(_depthVel) >= DramaticSheathSpeed)
            PlaySheathSound(FullSheathClip, 1f);

        _isSwordFullySheathed = true;

        _currentSword.ForceBreakInteraction();

        if (_currentSword.RootRigidbody != null)
        {
            _currentSword.RootRigidbody.isKinematic = true;
            _currentSword.RootRigidbody.velocity = Vector3.zero;
            _currentSword.RootRigidbody.angularVelocity = Vector3.zero;
        }

        // Make all sword colliders triggers so they stop interacting with the world
        CacheAndSetSwordCollidersToTrigger(_currentSword);

        // Snap sword transform to the end transform, its tip resting at the end
        _currentSword.transform.SetParent(SheathEnd, true);
        _currentSword.transform.localPosition = Vector3.zero;
        _currentSword.transform.localRotation = Quaternion.identity;
        _currentSword.transform.position += SheathEnd.position - GetSwordTipWorldPos(_currentSword);

        // Hide sword visually once we’re sheathed, unless the sheath is held
        SetSwordRenderersEnabled(_currentSword, IsHeld);
    }

    private void DrawSword()
    {
        if (_currentSword == null)
            return;

        PlaySheathSound(DrawClip, 1f);

        // Detach sword from sheath so it exists independently in the world
        _currentSword.transform.SetParent(null, true);

        // Restore original collider trigger settings
        RestoreSwordColliders();

        // Re-enable physics on the sword
        if (_currentSword.RootRigidbody != null)
            _currentSword.RootRigidbody.isKinematic = false;

        // Show the sword again
        SetSwordRenderersEnabled(_currentSword, true);

        _isSwordFullySheathed = false;
        _currentSword = null;
    }

    private void SetSwordRenderersEnabled(FVRMeleeWeapon sword, bool enabled)
    {
        if (sword == null) return;

        var rends = sword.GetComponentsInChildren<Renderer>(true);
        foreach (var r in rends)
            r.enabled = enabled;
    }

    private void CacheAndSetSwordCollidersToTrigger(FVRMeleeWeapon sword)
    {
        if (sword == null) return;

        _sheathedColliders = sword.GetComponentsInChildren<Collider>(true);
        if (_sheathedColliders == null || _sheathedColliders.Length == 0)
            return;

        _sheathedCollidersOrigIsTrigger = new bool[_sheathedColliders.Length];
        for (int i = 0; i < _sheathedColliders.Length; i++)
        {
            if (_sheathedColliders[i] == null)
            {
                continue;
            }
            _sheathedCollidersOrigIsTrigger[i] = _sheathedColliders[i].isTrigger;
            _sheathedColliders[i].isTrigger = true;
        }
    }

    private void RestoreSwordColliders()
    {
        if (_sheathedColliders == null || _sheathedCollidersOrigIsTrigger == null)
            return;

        int count = Mathf.Min(_sheathedColliders.Length, _sheathedCollidersOrigIsTrigger.Length);
        for (int i = 0; i < count; i++)
        {
            if (_sheathedColliders[i] == null)
            {
                continue;
            }
            _sheathedColliders[i].isTrigger = _sheathedCollidersOrigIsTrigger[i];
        }

        _sheathedColliders = null;
        _sheathedCollidersOrigIsTrigger = null;
    }

    private Vector3 GetSwordTipWorldPos(FVRMeleeWeapon sword)
    {
        // Prefer FVR's engaged end point if available
        if (sword.MP.EndPoint != null)
            return sword.MP.EndPoint.position;

        // Fallback: approximate tip with some forward offset
        return sword.transform.position + sword.transform.forward * 0.5f;
    }

    /// <summary>
    /// Distance from the mouth along the sheath axis (0 at mouth, _sheathLength at end),
    /// clamped to the sheath length.
    /// </summary>
    private float GetDepthAlongSheath(Vector3 worldPos)
    {
        if (SheathMouth == null || SheathEnd == null || _sheathLength <= 0.0001f)
            return 0f;

        Vector3 axis = (SheathEnd.position - SheathMouth.position).normalized;
        float dist = Vector3.Dot(worldPos - SheathMouth.position, axis);
        return Mathf.Clamp(dist, 0f, _sheathLength);
    }

    public void SheathTriggerStay(Collider other)
    {
        if (_isSwordFullySheathed) return;

        FVRMeleeWeapon sword = null;

        if (other != null)
        {
            // Try exact collider → sword mapping first
            sword = other.GetComponentInParent<FVRMeleeWeapon>();
            if (sword == null && other.attachedRigidbody != null)
                sword = other.attachedRigidbody.GetComponentInParent<FVRMeleeWeapon>();
        }

        // If we got a valid sword from the collider, just accept/reject that:
        if (sword != null && IsSwordAcceptable(sword))
        {
            if (_currentSword != null && _currentSword != sword)
                return; // already locked to a different sword
            if (_currentSword == null)
            {
                _currentSword = sword;
                _isSwordFullySheathed = false;
                _hasPlayedEndStop = false;
                _lastDepth = GetDepthAlongSheath(GetSwordTipWorldPos(sword));
            }
            return;
        }

        // No direct sword hit: fall back to sphere check at the mouth for automatic catch.
        if (SheathMouth == null) return;

        float catchRadius = Mathf.Max(
            0.12f,
            _sheathLength * 0.25f
        );

        const int queryMask = ~0;

        Collider[] hits = Physics.OverlapSphere(
            SheathMouth.position,
            catchRadius,
            queryMask,
            QueryTriggerInteraction.Collide
        );

        FVRMeleeWeapon bestSword = null;
        float bestDist = float.MaxValue;
        Vector3 mouthPos = SheathMouth.position;

        for (int i = 0; i < hits.Length; i++)
        {
            var hit = hits[i];
            if (hit == null)
            {
                continue;
            }
            var s = hit.GetComponentInParent<FVRMeleeWeapon>();
            if (s == null)
            {
                continue;
            }
            if (!IsSwordAcceptable(s))
            {
                continue;
            }

            Vector3 tip = GetSwordTipWorldPos(s);
            float d = Vector3.Distance(tip, mouthPos);
            if (d < bestDist)
            {
                bestDist = d;
                bestSword = s;
            }
        }

        if (bestSword != null && bestDist <= 0.25f)
        {
            if (_currentSword != null && _currentSword != bestSword)
                return; // already locked to another sword

            if (_currentSword == null)
            {
                _currentSword = bestSword;
                _isSwordFullySheathed = false;
                _hasPlayedEndStop = false;
                _lastDepth = GetDepthAlongSheath(GetSwordTipWorldPos(bestSword));
            }
        }

    }

    public void SheathTriggerExit(Collider other)
    {
        if (_isSwordFullySheathed) return;

        var sword = other.GetComponentInParent<FVRMeleeWeapon>();
        if (sword != null && sword == _currentSword)
        {
            // Let it slide out; we’ll drop the lock
            _currentSword = null;
            _hasPlayedEndStop = false;
        }
    }

    /// <summary>
    /// Decide whether a given sword should be allowed to sheath here.
    /// If AcceptedSwordItemIDs is empty, any FVRMeleeWeapon is allowed.
    /// Otherwise, only swords whose FVRObject.ItemID matches an entry are accepted.
    /// </summary>
    private bool IsSwordAcceptable(FVRMeleeWeapon sword)
    {
        if (sword == null) return false;

        if (AcceptedSwordItemIDs == null || AcceptedSwordItemIDs.Count == 0)
            return true;

        if (sword.IDSpawnedFrom == null)
            return false;

        string swordID = sword.IDSpawnedFrom.ItemID;

        for (int i = 0; i < AcceptedSwordItemIDs.Count; i++)
        {
            if (AcceptedSwordItemIDs[i] == swordID)
                return true;
        }

        return false;
    }

    private void PlaySheathSound(AudioClip clip, float vol)
    {
        if (clip == null) return;

        if (SheathAudioSource != null)
            SheathAudioSource.PlayOneShot(clip, vol);
        else
            AudioSource.PlayClipAtPoint(clip, transform.position, vol);
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);

        // When we pick up the sheath, show a sheathed sword if present.
        if (_isSwordFullySheathed && _currentSword != null)
            SetSwordRenderersEnabled(_currentSword, true);
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);

        // When we drop the sheath, hide the sheathed sword again (if still fully sheathed).
        if (_isSwordFullySheathed && _currentSword != null && !IsHeld)
            SetSwordRenderersEnabled(_currentSword, false);
    }
}
