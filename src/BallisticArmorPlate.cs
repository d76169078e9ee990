/*
 * Armor plate that soaks incoming damage into a durability pool and switches state once the pool
 * is spent. While durability remains, the plate keeps defaultMatdef on its required PMat and plays
 * an impact sound on each hit. The hit that empties the pool swaps in brokenMatdef and the broken
 * mesh and plays the shatter sound. After that, further damage is ignored until RepairPlate
 * restores the full pool and the intact state.
 */
using UnityEngine;
using FistVR;

[RequireComponent(typeof(PMat))]
public class BallisticArmorPlate : FVRPhysicalObject, IFVRDamageable
{
    [Tooltip("Total kinetic and energetic damage the plate can absorb before shattering.")]
    public float maxDurability = 1500f;
    [Tooltip("PMat definition while the armor plate is intact and stopping projectiles.")]
    public MatDef defaultMatdef;
    [Tooltip("PMat definition once durability reaches zero, allowing bullets to penetrate.")]
    public MatDef brokenMatdef;

    [Tooltip("Audio played when a projectile strikes and is successfully stopped by the plate.")]
    public AudioEvent impactSound;
    [Tooltip("Audio played on the hit that fully shatters and compromises the plate.")]
    public AudioEvent shatterSound;

    [Tooltip("Optional GameObject for the intact plate visual.")]
    public GameObject intactMesh;
    [Tooltip("Optional GameObject for the cracked or shattered plate visual.")]
    public GameObject brokenMesh;

    private float _currentDurability;
    private PMat _pmat;
    private bool _isBroken = false;

    [Tooltip("Enables verbose console logging when taking damage.")]
    public bool debug = false;

    public bool IsBroken { get { return _isBroken; } }
    public float CurrentDurability { get { return _currentDurability; } }
    /// <summary>
    /// Fraction of durability left, clamped to 0..1; 1100 of 1500 gives about 0.73.
    /// </summary>
    public float DurabilityPercentage { get { return Mathf.Clamp01(_currentDurability / maxDurability); } }

    public override void Awake()
    {
        base.Awake();
        _pmat = GetComponent<PMat>();
        _currentDurability = maxDurability;
    }

    /// <summary>
    /// The intact material is applied in Start rather than Awake; Awake only fills durability.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (_pmat != null && defaultMatdef != null)
        {
            _pmat.MatDef = defaultMatdef;
        }
        UpdateVisualState();
    }

    /// <summary>
    /// Kinetic and energetic damage both drain the pool; from 1500, a 400 hit leaves 1100, and a
    /// following 1200 hit reaches -100, which clamps to 0 and breaks the plate.
    /// </summary>
    public void Damage(Damage d)
    {
        if (_isBroken) return;

        float totalDam = d.Dam_TotalKinetic + d.Dam_TotalEnergetic;
        _currentDurability -= totalDam;

        if (debug)
        {
            Debug.Log("BallisticArmorPlate: Took " + totalDam + " damage. Remaining: " + _currentDurability);
        }

        if (_currentDurability <= 0f)
        {
            _currentDurability = 0f;
            _isBroken = true;

            if (_pmat != null && brokenMatdef != null)
            {
                _pmat.MatDef = brokenMatdef;
            }

            UpdateVisualState();

            if (shatterSound != null)
            {
                SM.PlayCoreSound(FVRPooledAudioType.ImpactSoft, shatterSound, transform.position);
            }
        }
        else
        {
            if (impactSound != null)
            {
                SM.PlayCoreSound(FVRPooledAudioType.ImpactSoft, impactSound, transform.position);
            }
        }
    }

    /// <summary>
    /// Restores full durability and the intact material and mesh, whether or not the plate was
    /// broken.
    /// </summary>
    public void RepairPlate()
    {
        _currentDurability = maxDurability;
        _isBroken = false;

        if (_pmat != null && defaultMatdef != null)
        {
            _pmat.MatDef = defaultMatdef;
        }

        UpdateVisualState();
    }

    /// <summary>
    /// Shows exactly one of the two optional meshes according to _isBroken.
    /// </summary>
    private void UpdateVisualState()
    {
        if (intactMesh != null)
        {
            intactMesh.SetActive(!_isBroken);
        }

        if (brokenMesh != null)
        {
            brokenMesh.SetActive(_isBroken);
        }
    }
}
