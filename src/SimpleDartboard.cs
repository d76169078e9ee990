/*
 * Reacts to damage reported through the game's damage interface. A hit that passes the class
 * filter and the damage thresholds plays a delayed impact sound. An overlap search around the hit
 * point then picks one loose physical object to pin. Pinning attaches a nested helper that records
 * the object's trigger and kinematic flags, then freezes the rigidbody, turns its colliders into
 * triggers and parents the object under the board. The helper checks every frame and puts the
 * recorded flags back once the object leaves the board's hierarchy, is held, or the helper is
 * destroyed.
 */
using UnityEngine;
using FistVR;

public class SimpleDartboard : MonoBehaviour, IFVRDamageable
{
    [Header("Audio")]
	public AudioEvent HitEvent;

	/// <summary>
	/// Seconds left before another hit sound may play; set from HitSoundRefire and counted down in
	/// Update.
	/// </summary>
	private float m_refireTick = 0;

	/// <summary>
	/// The physical object this board belongs to, found in Awake; candidates that are it, inside it
	/// or above it are skipped so the board never pins itself.
	/// </summary>
	private FVRPhysicalObject _myFvrObject;

    [Header("Dartboard Settings")]
    public float minSharpDamage = 10f;

    [Header("Damage Thresholds")]
    // Minimum blunt damage required to stick (0 = disabled).
    [Tooltip("Minimum blunt damage required to consider sticking (0 disables blunt threshold).")]
    public float MinBlunt = 0f;
    [Tooltip("Minimum cutting damage required to consider sticking (0 disables cutting threshold).")]
    public float MinCutting = 0f;
    [Tooltip("Minimum piercing damage required to consider sticking (0 disables piercing threshold).")]
    public float MinPiercing = 10f;
    [Tooltip("Minimum total kinetic damage required to consider sticking (0 disables total threshold).")]
    public float MinTotal = 0f;
    [Tooltip("If true, stick when ANY threshold is met. If false, require Dam_TotalKinetic >= MinTotal.")]
    public bool AcceptIfAnyThreshold = true;

    [Header("Damage Classes")]
    [Tooltip("If true, accept Melee damage.")]
    public bool AcceptMelee = true;
    [Tooltip("If true, accept Projectile damage.")]
    public bool AcceptProjectile = true;
    [Tooltip("If true, accept other damage classes.")]
    public bool AcceptOtherDamageClasses = true;

    [Header("Damage Type Filters")]
    [Tooltip("If true, include blunt damage checks when evaluating thresholds.")]
    public bool AcceptBluntDamage = true;
    [Tooltip("If true, include cutting damage checks when evaluating thresholds.")]
    public bool AcceptCuttingDamage = true;
    [Tooltip("If true, include piercing damage checks when evaluating thresholds.")]
    public bool AcceptPiercingDamage = true;
    [Tooltip("If true, include total kinetic damage checks when evaluating thresholds.")]
    public bool AcceptTotalDamage = true;

    [Header("Sticking Settings")]
    [Tooltip("Radius (meters) around hit point to search for candidate objects to stick.")]
    public float StickSearchRadius = 0.6f; // search radius
    [Tooltip("Preferred maximum distance from hit point to object's collider closest point for easy sticking.")]
    public float StickMaxClosestDist = 0.25f; // prefer very close
    [Tooltip("If true, allow sticking objects that are currently held (will force break).")]
    public bool AllowStickingHeldObjects = false;

    public FVRPooledAudioType PoolType = FVRPooledAudioType.Generic;
    /// <summary>
    /// Minimum seconds between hit sounds; with 0.1, at most about ten sounds play per second.
    /// </summary>
    public float HitSoundRefire = 0.1f;

    void Awake()
    {
        _myFvrObject = GetComponentInParent<FVRPhysicalObject>();
    }

    void Update()
    {
        if (m_refireTick > 0) m_refireTick -= Time.deltaTime;
    }

    /// <summary>
    /// The volume factor is total kinetic damage divided by 20, clamped to 0.05 to 1: 10 gives 0.5,
    /// 40 gives 1, 0 gives 0.05. The sound plays before the search, so an accepted hit is heard
    /// even when nothing gets pinned.
    /// </summary>
    void IFVRDamageable.Damage(Damage d)
    {
        // Filter by damage class
        if (!IsDamageClassAccepted(d.Class)) return;

        // Evaluate whether this damage should make the object stick
        if (!EvaluateDamageThresholds(d)) return;

        // play sound - scale the clip volume by the damage
        PlayHitSound(Mathf.Clamp((d.Dam_TotalKinetic) / 20f, 0.05f, 1f));

        // Search for nearby FVRPhysicalObject colliders near the hit point
        Collider[] nearby = Physics.OverlapSphere(d.point, StickSearchRadius, ~0, QueryTriggerInteraction.Collide);

        // The search mask ~0 covers every layer, and trigger colliders are included in the
        // results.
        FVRPhysicalObject best = null;
        // Holds the surface distance of the chosen candidate; starting at float.MaxValue lets the
        // first valid candidate always win.
        float bestScore = float.MaxValue;
        // Without a physical object above it, the board itself is what candidates are checked against.
        Transform board = _myFvrObject != null ? _myFvrObject.transform : transform;

        // iterate through the objects looking for a reasonable candidate
        for (int i = 0; i < nearby.Length; i++)
        {
            Collider c = nearby[i];
            if (c == null) continue;

            // Several colliders of one object map to the same FVRPhysicalObject, so an object may
            // be scored more than once; only its smallest distance can be kept.
            FVRPhysicalObject obj = c.GetComponentInParent<FVRPhysicalObject>();
            if (obj == null) continue;

            // ignore ourselves and anything that is already a child of this dartboard
            if (obj == _myFvrObject || obj.transform.IsChildOf(board) || board.IsChildOf(obj.transform))
                continue;

            // optionally skip objects currently held
            if (obj.IsHeld && !AllowStickingHeldObjects)
                continue;

            // compute distance from hit point to collider surface; we prefer colliders whose surface is near hit point
            Vector3 closestPoint = c.ClosestPoint(d.point);
            float dist = Vector3.Distance(closestPoint, d.point); // distance from point to candidate collider surface

            // ideal: very close to the hit point (StickMaxClosestDist)
            if (dist <= StickMaxClosestDist)
            {
                best = obj;
                bestScore = dist;
                // The first candidate within StickMaxClosestDist ends the search even if a later
                // one is closer; with 0.25, a surface at 0.2 found first beats one at 0.05 found
                // later.
                break;
            }

            // otherwise, choose the nearest candidate if nothing else found
            if (dist < bestScore)
            {
                bestScore = dist;
                best = obj;
            }
        }

        // Accepts the candidate when its surface distance is at most 1.5 times StickSearchRadius,
        // which is 0.9 m with the default 0.6.
        if (best != null && bestScore <= StickSearchRadius * 1.5f)
        {
            StickObject(best);
        }
    }

    bool IsDamageClassAccepted(Damage.DamageClass cls)
    {
        // Every class other than Melee and Projectile is governed by the single
        // AcceptOtherDamageClasses flag.
        switch (cls)
        {
            case Damage.DamageClass.Melee:
                return AcceptMelee;
            case Damage.DamageClass.Projectile:
                return AcceptProjectile;
            default:
                return AcceptOtherDamageClasses;
        }
    }

    bool EvaluateDamageThresholds(Damage d)
    {
        // If using any-threshold mode, accept when any enabled type passes.
        if (AcceptIfAnyThreshold)
        {
            // A threshold of zero or less is skipped here rather than treated as passing; with the
            // defaults only piercing counts, so 12 piercing sticks and 8 does not.
            if (AcceptPiercingDamage && MinPiercing > 0f && d.Dam_Piercing >= MinPiercing) return true;
            if (AcceptCuttingDamage && MinCutting > 0f && d.Dam_Cutting >= MinCutting) return true;
            if (AcceptBluntDamage && MinBlunt > 0f && d.Dam_Blunt >= MinBlunt) return true;
            if (AcceptTotalDamage && MinTotal > 0f && d.Dam_TotalKinetic >= MinTotal) return true;

            // fall back to minSharpDamage when all thresholds are disabled
            if (MinBlunt <= 0 && MinCutting <= 0 && MinPiercing <= 0 && MinTotal <= 0)
            {
                // Reached only when all four Min values are disabled; for example 6 piercing plus
                // 5 cutting gives 11, which passes the default minSharpDamage of 10.
                float sharpCombined = 0f;
                if (AcceptPiercingDamage) sharpCombined += d.Dam_Piercing;
                if (AcceptCuttingDamage) sharpCombined += d.Dam_Cutting;
                // With both sharp types excluded the sum would stay 0, so the hit is refused
                // instead of passing whenever minSharpDamage is zero or less.
                if (!AcceptPiercingDamage && !AcceptCuttingDamage) return false;
                return sharpCombined >= minSharpDamage;
            }

            return false;
        }
        else
        {
            // require total kinetic threshold if configured
            if (MinTotal > 0f && AcceptTotalDamage)
                return d.Dam_TotalKinetic >= MinTotal;

            // When no total threshold applies, this mode ignores MinPiercing, MinCutting and
            // MinBlunt and uses only the sharp sum.
            float sharpCombined = 0f;
            if (AcceptPiercingDamage) sharpCombined += d.Dam_Piercing;
            if (AcceptCuttingDamage) sharpCombined += d.Dam_Cutting;
            if (!AcceptPiercingDamage && !AcceptCuttingDamage) return false;
            return sharpCombined >= minSharpDamage;
        }
    }

    void StickObject(FVRPhysicalObject obj)
    {
        if (obj == null) return;
        // Releases a held object before its physics are changed; a held object only reaches this
        // point when AllowStickingHeldObjects is true.
        if (obj.IsHeld) obj.ForceBreakInteraction();

        // clear quickbelt state
        obj.ClearQuickbeltState();


        // determine gameObject & rigidbody
        Rigidbody rb = obj.RootRigidbody;
        // The helper goes on the rigidbody's object when there is one, so its collider snapshot
        // covers that object's children.
        GameObject targetGO = rb != null ? rb.gameObject : obj.gameObject;

        // Add restore helper so this object can be detached and restored later
        StuckRestore restore = targetGO.AddComponent<StuckRestore>();
        // store restore state BEFORE we disable colliders/set kinematic so we can restore later
        restore.Initialize(rb, transform);

        // freeze if possible and set kinematic so it doesn't fall
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // Velocities are zeroed first so no motion carries over, and kinematic keeps the
            // object from falling or being pushed while pinned.
            rb.isKinematic = true;
        }

        // disable physical colliders so the object can't collide while stuck
        Collider[] allCols = obj.GetComponentsInChildren<Collider>();
        for (int i = 0; i < allCols.Length; i++)
        {
            // Every child collider becomes a trigger, including ones that already were; the
            // helper's saved flags let the originals come back.
            if (allCols[i] != null) allCols[i].isTrigger = true;
        }

        // Parent the visible object to the dartboard so it moves with it
        obj.transform.SetParent(transform);
    }

    void PlayHitSound(float soundMultiplier)
	{
		if (m_refireTick <= 0)
		{
			if (HitEvent != null)
			{
				// The cooldown restarts only when a sound is actually queued.
				m_refireTick = HitSoundRefire;

				// With no player head available, the distance stays 0 and only the fixed 0.04 s
				// delay applies.
				float dist = 0f;
				if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Head != null)
				{
					dist = Vector3.Distance(transform.position, GM.CurrentPlayerBody.Head.position);
				}

				// 343 is the speed of sound in air in metres per second; a board 10 m away gives
				// about 0.029 s, plus 0.04 s, about 0.069 s in total.
				float delay = dist / 343f;
				SM.PlayCoreSoundDelayedOverrides(PoolType, HitEvent, transform.position, HitEvent.VolumeRange * soundMultiplier, HitEvent.PitchRange, delay + 0.04f);
			}
		}
    }

    // small helper component that restores object state when detached
    class StuckRestore : MonoBehaviour
    {
        /// <summary>
        /// Parallel arrays: index i of _origIsTrigger is the saved flag for collider i.
        /// </summary>
        Collider[] _colliders;
        bool[] _origIsTrigger;
        Rigidbody _rb;
        bool _origKinematic;
        Transform _boardTransform;
        /// <summary>
        /// Set once restoration has run, so Update, Restore and OnDestroy restore at most once.
        /// </summary>
        bool _restored;

        public void Initialize(Rigidbody rootRigidbody, Transform boardTransform)
        {
            _boardTransform = boardTransform;
            _rb = rootRigidbody;
            _colliders = GetComponentsInChildren<Collider>();
            _origIsTrigger = new bool[_colliders.Length];
            for (int i = 0; i < _colliders.Length; i++)
            {
                _origIsTrigger[i] = _colliders[i] != null ? _colliders[i].isTrigger : false;
            }
            if (_rb != null) _origKinematic = _rb.isKinematic;
            else _origKinematic = false;
            _restored = false;
        }

        /// <summary>
        /// Runs every frame while the object is stuck; removing it from under the board in any way,
        /// or grabbing it, triggers Restore.
        /// </summary>
        void Update()
        {
            if (_restored) return;
            // if we've been unparented (detached) from the board, restore
            if (!transform.IsChildOf(_boardTransform))
            {
                Restore();
            }
            else
            {
                // if the object became held, restore so it can be used normally
                var fvr = GetComponentInParent<FVRPhysicalObject>();
                if (fvr != null && fvr.IsHeld)
                {
                    Restore();
                }
            }
        }

        void Restore()
        {
            if (_restored) return;
            // Set before Destroy so the OnDestroy that Destroy causes does not run Restore a
            // second time.
            _restored = true;

            // restore collider flags
            if (_colliders != null && _origIsTrigger != null)
            {
                // Taking the smaller length keeps both arrays in range; null entries cover
                // colliders destroyed while the object was stuck.
                int len = Mathf.Min(_colliders.Length, _origIsTrigger.Length);
                for (int i = 0; i < len; i++)
                {
                    if (_colliders[i] == null)
                    {
                        continue;
                    }
                    _colliders[i].isTrigger = _origIsTrigger[i];
                }
            }

            // restore rigidbody kinematic
            if (_rb != null)
            {
                // Restore leaves the parent unchanged; only the flags recorded in Initialize are
                // put back.
                _rb.isKinematic = _origKinematic;
            }

            // Removing the helper ends the per-frame checks; pinning the object again adds a fresh
            // helper with a new snapshot.
            Destroy(this);
        }

        void OnDestroy()
        {
            // Covers the helper being destroyed before it restored anything, such as when the
            // object itself is destroyed.
            if (!_restored) Restore();
        }
    }
}
