/*
 * Wearable vest that the player can hold, snap into the body's backpack quickbelt slot, and adjust
 * in fit while worn. While the vest is held, the player's backpack slot hover geometry is scaled
 * up, and it is scaled back when the vest is released or destroyed. Releasing the vest close in
 * front of the chest forces it into that slot. FVRUpdate watches for the move into a slot to play
 * the equip sound and apply the fit. The fit is an offset and a yaw that clamp to inspector
 * limits, move only contentRoot, and persist through PlayerPrefs under saveKey.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;

public class ArmoredRig : PlayerBackPack
{
    [Tooltip("The root child transform holding the vest meshes, pockets, and colliders to move and rotate directly.")]
    public Transform contentRoot;
    [Tooltip("Optional soft armor material for the vest fabric itself to catch shrapnel and low-caliber rounds.")]
    public MatDef baseArmorMatDef;
    [Tooltip("Optional audio played when donning or auto-fitting the rig.")]
    public AudioEvent equipSound;
    [Tooltip("Optional audio played when pulling the emergency cutaway doff release.")]
    public AudioEvent doffSound;
    [Tooltip("Optional audio played when resetting fit to default.")]
    public AudioEvent resetSound;

    /// <summary>
    /// Found on this object in Awake and given baseArmorMatDef when both exist.
    /// </summary>
    private PMat _pmat;

    [Tooltip("If true, holding the vest expands the player's shoulder backpack slot detection size.")]
    public bool enableExpandedShoulderSlot = true;
    [Tooltip("Multiplier for the backpack slot detection size while this rig is held in hand.")]
    public float shoulderSlotScaleMultiplier = 2.5f;
    [Tooltip("If true, releasing the vest in front of your chest automatically equips it into the backpack slot.")]
    public bool enableChestProximityEquip = true;
    [Tooltip("Maximum distance from chest center to trigger chest proximity auto-equip.")]
    public float chestEquipDistance = 0.45f;

    [Tooltip("Maximum allowed vertical offset in meters.")]
    public float maxVerticalOffset = 0.25f;
    [Tooltip("Maximum allowed chest depth offset in meters.")]
    public float maxDepthOffset = 0.15f;
    [Tooltip("Maximum allowed lateral centering offset in meters.")]
    public float maxLateralOffset = 0.1f;
    [Tooltip("Maximum allowed rotation angle around the torso in degrees.")]
    public float maxRotationOffset = 45f;
    [Tooltip("Unique PlayerPrefs key used to persist player fit calibration across game sessions.")]
    public string saveKey = "ArmoredRig_FitConfig";
    [Tooltip("Enables debug logging in the console.")]
    public bool debug = false;

    /// <summary>
    /// Fit relative to contentRoot's starting local pose; x is lateral, y vertical, z depth, each
    /// clamped by its own max field when adjusted.
    /// </summary>
    private Vector3 _currentOffset = Vector3.zero;
    private float _currentRotYaw = 0f;

    /// <summary>
    /// Baseline poses captured once in Awake, before any fit is applied, so ApplyFit can rebuild
    /// from them without accumulating earlier offsets.
    /// </summary>
    private Vector3 _initialPosePos = Vector3.zero;
    private Quaternion _initialPoseRot = Quaternion.identity;
    private Vector3 _initialContentPos = Vector3.zero;
    private Quaternion _initialContentRot = Quaternion.identity;

    /// <summary>
    /// Tracks the worn state so equip handling in FVRUpdate runs once per entry into a slot, not
    /// every frame.
    /// </summary>
    private bool _isWorn = false;
    /// <summary>
    /// Filled by CacheColliders with the non-trigger colliders under this object, inactive ones
    /// included.
    /// </summary>
    private List<Collider> _rackColliders = new List<Collider>();

    // Shoulder slot detect modifiers
    private Vector3 _originalSlotScale = Vector3.one;
    /// <summary>
    /// Guards ExpandBackpackSlot so repeated expand calls do not compound the scale; 1 would become
    /// 2.5 and then 6.25 without it.
    /// </summary>
    private bool _isSlotExpanded = false;
    /// <summary>
    /// Seconds until the next hover buzz; it starts at zero, so the first frame in the chest zone
    /// buzzes at once.
    /// </summary>
    private float _chestBuzzCooldown = 0f;

    /// <summary>
    /// Read-only views of the fit for other code; change it through the Apply*Delta,
    /// AutoCalibrateHeight or ResetFit methods.
    /// </summary>
    public Vector3 CurrentOffset { get { return _currentOffset; } }
    public float CurrentRotYaw { get { return _currentRotYaw; } }

    public override void Awake()
    {
        base.Awake();
        // The baselines must be read before LoadFitConfig runs ApplyFit, or a saved offset would
        // be baked into them.
        if (QBPoseOverride != null)
        {
            _initialPosePos = QBPoseOverride.localPosition;
            _initialPoseRot = QBPoseOverride.localRotation;
        }
        if (contentRoot != null)
        {
            _initialContentPos = contentRoot.localPosition;
            _initialContentRot = contentRoot.localRotation;
        }

        _pmat = GetComponent<PMat>();
        if (_pmat != null && baseArmorMatDef != null)
        {
            _pmat.MatDef = baseArmorMatDef;
        }

        CacheColliders();
        LoadFitConfig();
    }

    private void CacheColliders()
    {
        _rackColliders.Clear();
        Collider[] cols = GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i] != null && !cols[i].isTrigger) _rackColliders.Add(cols[i]);
        }
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        ExpandBackpackSlot(true);
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        // Restore scale first
        ExpandBackpackSlot(false);

        // Check proximity chest equip zone if released in hand
        if (enableChestProximityEquip && IsInChestEquipZone())
        {
            FVRQuickBeltSlot slot = GetPlayerBackpackSlot();
            // The snap also goes ahead when the slot already holds this rig.
            if (slot != null && (slot.CurObject == null || slot.CurObject == this))
            {
                // Snap directly into backpack slot on chest
                ForceObjectIntoInventorySlot(slot);
                ApplyFit();
                _isWorn = true; // already fitted and sounded here, so FVRUpdate does not sound it again

                if (equipSound != null)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.ImpactSoft, equipSound, transform.position);
                }
                base.EndInteraction(hand);
                return;
            }
        }

        base.EndInteraction(hand);
    }

    /// <summary>
    /// Each frame this buzzes the holding hand every 0.2 s while the vest is over the chest zone,
    /// then compares the slot state with _isWorn.
    /// </summary>
    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Haptic feedback cooldown loop while held over chest zone
        if (IsHeld && enableChestProximityEquip && IsInChestEquipZone())
        {
            _chestBuzzCooldown -= Time.deltaTime;
            if (_chestBuzzCooldown <= 0f)
            {
                _chestBuzzCooldown = 0.2f;
                if (m_hand != null)
                {
                    m_hand.Buzz(m_hand.Buzzer.Buzz_OnHoverInventorySlot);
                }
            }
        }

        // Held objects can still report a slot, so being held counts as not worn.
        bool currentlyInSlot = (QuickbeltSlot != null && !IsHeld);

        if (currentlyInSlot && !_isWorn)
        {
            _isWorn = true;
            if (equipSound != null)
            {
                SM.PlayCoreSound(FVRPooledAudioType.ImpactSoft, equipSound, transform.position);
            }
            ApplyFit();
        }
        else if (!currentlyInSlot && _isWorn)
        {
            _isWorn = false;
        }
    }

    /// <summary>
    /// Adds the delta to each axis and clamps per axis; x at 0.08 plus 0.05 gives 0.13, which
    /// clamps to the 0.1 lateral limit.
    /// </summary>
    public void ApplyOffsetDelta(Vector3 localDelta)
    {
        _currentOffset.x = Mathf.Clamp(_currentOffset.x + localDelta.x, -maxLateralOffset, maxLateralOffset);
        _currentOffset.y = Mathf.Clamp(_currentOffset.y + localDelta.y, -maxVerticalOffset, maxVerticalOffset);
        _currentOffset.z = Mathf.Clamp(_currentOffset.z + localDelta.z, -maxDepthOffset, maxDepthOffset);
        ApplyFit();
    }

    /// <summary>
    /// Yaw accumulates and clamps to plus or minus maxRotationOffset degrees before the fit is
    /// reapplied.
    /// </summary>
    public void ApplyRotationDelta(float yawDelta)
    {
        _currentRotYaw = Mathf.Clamp(_currentRotYaw + yawDelta, -maxRotationOffset, maxRotationOffset);
        ApplyFit();
    }

    /// <summary>
    /// Sets the vertical offset to minus half the head-to-slot height gap and saves it; head 1.7,
    /// slot 1.3 gives -0.2, while a 0.6 gap gives -0.3, which clamps to -0.25.
    /// </summary>
    public void AutoCalibrateHeight()
    {
        if (GM.CurrentPlayerBody == null || GM.CurrentPlayerBody.Head == null || QuickbeltSlot == null) return;

        float playerHeadY = GM.CurrentPlayerBody.Head.position.y;
        float slotY = QuickbeltSlot.transform.position.y;

        float verticalErr = playerHeadY - slotY;
        _currentOffset.y = Mathf.Clamp(-verticalErr * 0.5f, -maxVerticalOffset, maxVerticalOffset);
        ApplyFit();
        SaveFitConfig();
    }

    private void ApplyFit()
    {
        if (contentRoot != null)
        {
            contentRoot.localPosition = _initialContentPos + _currentOffset;
            // The yaw is multiplied on the right, so it turns about contentRoot's own starting up
            // axis rather than the parent's.
            contentRoot.localRotation = _initialContentRot * Quaternion.Euler(0f, _currentRotYaw, 0f);
        }

        // The slot pose keeps its own place: the fit moves contentRoot alone, so it applies once while worn
        if (QBPoseOverride != null)
        {
            QBPoseOverride.localPosition = _initialPosePos;
            QBPoseOverride.localRotation = _initialPoseRot;
        }
    }

    /// <summary>
    /// Only acts while in a slot; clearing the slot makes the next FVRUpdate reset _isWorn.
    /// </summary>
    public void EmergencyDoff()
    {
        if (QuickbeltSlot != null)
        {
            SetQuickBeltSlot(null);
            if (doffSound != null)
            {
                SM.PlayCoreSound(FVRPooledAudioType.ImpactSoft, doffSound, transform.position);
            }
        }
    }

    /// <summary>
    /// Zeroes the fit and saves it, so the next session also loads the default.
    /// </summary>
    public void ResetFit()
    {
        _currentOffset = Vector3.zero;
        _currentRotYaw = 0f;
        ApplyFit();
        SaveFitConfig();
        if (resetSound != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.ImpactSoft, resetSound, transform.position);
        }
    }

    /// <summary>
    /// Writes the four values under saveKey with _X, _Y, _Z and _Rot suffixes, then flushes
    /// PlayerPrefs to disk.
    /// </summary>
    public void SaveFitConfig()
    {
        PlayerPrefs.SetFloat(saveKey + "_X", _currentOffset.x);
        PlayerPrefs.SetFloat(saveKey + "_Y", _currentOffset.y);
        PlayerPrefs.SetFloat(saveKey + "_Z", _currentOffset.z);
        PlayerPrefs.SetFloat(saveKey + "_Rot", _currentRotYaw);
        PlayerPrefs.Save();
    }

    public void LoadFitConfig()
    {
        // Only the _X key is checked as the sign of a saved fit; the rotation read falls back to 0
        // when its key is absent.
        if (PlayerPrefs.HasKey(saveKey + "_X"))
        {
            _currentOffset.x = PlayerPrefs.GetFloat(saveKey + "_X");
            _currentOffset.y = PlayerPrefs.GetFloat(saveKey + "_Y");
            _currentOffset.z = PlayerPrefs.GetFloat(saveKey + "_Z");
            _currentRotYaw = PlayerPrefs.GetFloat(saveKey + "_Rot", 0f);
            ApplyFit();
        }
    }

    /// <summary>
    /// Returns the first BackPack-type slot in the player body's list order, or null when there is
    /// no body, no list or no such slot.
    /// </summary>
    private FVRQuickBeltSlot GetPlayerBackpackSlot()
    {
        if (GM.CurrentPlayerBody == null || GM.CurrentPlayerBody.QBSlots_Internal == null) return null;
        for (int i = 0; i < GM.CurrentPlayerBody.QBSlots_Internal.Count; i++)
        {
            var slot = GM.CurrentPlayerBody.QBSlots_Internal[i];
            if (slot != null && slot.Type == FVRQuickBeltSlot.QuickbeltSlotType.BackPack)
            {
                return slot;
            }
        }
        return null;
    }

    private void ExpandBackpackSlot(bool expand)
    {
        if (!enableExpandedShoulderSlot) return;

        FVRQuickBeltSlot slot = GetPlayerBackpackSlot();
        if (slot == null || slot.HoverGeo == null) return;

        if (expand)
        {
            if (!_isSlotExpanded)
            {
                // The unscaled size is stored only on the first expansion, and that value is what
                // the restore puts back.
                _originalSlotScale = slot.HoverGeo.transform.localScale;
                slot.HoverGeo.transform.localScale = _originalSlotScale * shoulderSlotScaleMultiplier;
                _isSlotExpanded = true;
            }
        }
        else
        {
            if (_isSlotExpanded)
            {
                slot.HoverGeo.transform.localScale = _originalSlotScale;
                _isSlotExpanded = false;
            }
        }
    }

    /// <summary>
    /// Tests a point 0.35 m below the head: the vest must lie within chestEquipDistance of it and
    /// in front of the head.
    /// </summary>
    private bool IsInChestEquipZone()
    {
        if (GM.CurrentPlayerBody == null || GM.CurrentPlayerBody.Head == null) return false;

        Vector3 headPos = GM.CurrentPlayerBody.Head.position;
        Vector3 chestPos = headPos - Vector3.up * 0.35f;

        float dist = Vector3.Distance(transform.position, chestPos);
        if (dist > chestEquipDistance) return false;

        // Require the vest to lie in front of the player's head
        Vector3 toVest = (transform.position - headPos).normalized;
        float dot = Vector3.Dot(GM.CurrentPlayerBody.Head.forward, toVest);

        // The dot of two unit vectors is the cosine of their angle, so 0.1 requires the vest to
        // lie within about 84 degrees of the gaze direction.
        return dot > 0.1f;
    }

    public override void OnDestroy()
    {
        // Restores the hover scale in case the vest is destroyed while still held.
        ExpandBackpackSlot(false);
        base.OnDestroy();
    }
}
