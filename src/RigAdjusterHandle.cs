/*
 * Lets a hand adjust an ArmoredRig's fit once the rig is in a quickbelt slot. A hand resting in
 * the trigger builds dwell time with faster and faster haptic buzzes. After dwellDuration the
 * handle unlocks and becomes interactable. While held, each frame turns the change in hand yaw
 * plus touchpad spin into a rig rotation. Hand movement, inverted and limited to the chosen axis,
 * becomes an offset. Holding B/Y resets the fit. Releasing re-locks the handle and saves the fit,
 * and the trigger callbacks and interaction methods share state through _isUnlocked and _isHeld.
 */
using FistVR;
using UnityEngine;

public class RigAdjusterHandle : FVRInteractiveObject
{
    public enum AdjusterAxis
    {
        OmniDirectional, // Moves freely up, down, left, right, forward, backward
        VerticalOnly,    // Moves strictly up and down
        DepthOnly,       // Moves strictly forward and backward
        LateralOnly      // Moves strictly left and right
    }

    [Tooltip("Reference to the ArmoredRig root component. If unassigned, resolves from parent.")]
    public ArmoredRig rig;

    [Tooltip("Determines which axes of movement this handle will adjust on the rig.")]
    public AdjusterAxis axisMode = AdjusterAxis.OmniDirectional;

    [Tooltip("Separate GameObject holding the visual mesh (orb, zipper, or strap). Turned on/off automatically.")]
    public GameObject visualObject;

    [Tooltip("Time in seconds the hand must hover over the handle before it unlocks to grab.")]
    public float dwellDuration = 1.2f;

    [Tooltip("Sensitivity multiplier for movement translation.")]
    public float sensitivity = 1.0f;

    [Tooltip("Rotation speed multiplier when rotating the rig with controller inputs.")]
    public float rotationSensitivity = 60.0f;

    [Tooltip("Time in seconds holding B/Y to reset fit to default.")]
    public float resetHoldDuration = 0.6f;

    [Tooltip("Visual tint when the handle is hovered but still charging dwell.")]
    public Color idleColor = new Color(0.4f, 0.4f, 0.4f, 1f);

    [Tooltip("Visual tint once the dwell timer completes and the handle unlocks.")]
    public Color readyColor = new Color(0f, 0.8f, 1f, 1f);

    [Tooltip("Visual tint while actively being grabbed and dragged.")]
    public Color activeColor = new Color(0.2f, 1f, 0.2f, 1f);

    [Tooltip("Audio played when the hover dwell completes and the handle unlocks.")]
    public AudioEvent unlockSound;

    [Tooltip("Audio played when the handle is released and re-locked.")]
    public AudioEvent lockSound;

    /// <summary>
    /// One block is reused for every renderer. ApplyColor reloads it from each renderer before
    /// writing colors, so values do not leak between renderers.
    /// </summary>
    private MaterialPropertyBlock _propBlock;
    private Renderer[] _cachedRenderers;
    private float _hoverTimer = 0f;
    private float _buzzCooldown = 0f;
    private float _resetHoldTimer = 0f;
    /// <summary>
    /// Gate for IsInteractable and BeginInteraction. Set only by a completed dwell and cleared on
    /// hover exit or release.
    /// </summary>
    private bool _isUnlocked = false;
    /// <summary>
    /// While true, the hover callbacks are ignored so dwell state cannot change during a drag.
    /// </summary>
    private bool _isHeld = false;

    /// <summary>
    /// Baselines for per-frame deltas. They are re-captured at grab and after a reset so motion
    /// from before those moments is not applied.
    /// </summary>
    private Vector3 _lastHandPos = Vector3.zero;
    private float _lastHandYaw = 0f;

    public override void Awake()
    {
        base.Awake();
        if (rig == null)
        {
            rig = GetComponentInParent<ArmoredRig>();
        }

        _propBlock = new MaterialPropertyBlock();
        if (visualObject != null)
        {
            // Inactive children are included because the visual is hidden right after and must
            // still be tintable later.
            _cachedRenderers = visualObject.GetComponentsInChildren<Renderer>(true);
            visualObject.SetActive(false);
        }
    }

    public override bool IsInteractable()
    {
        if (rig == null || rig.QuickbeltSlot == null)
        {
            return false;
        }
        // Requires both a completed dwell and whatever the base class allows.
        return _isUnlocked && base.IsInteractable();
    }

    private void OnTriggerStay(Collider other)
    {
        if (_isHeld || other == null) return;
        if (rig == null || rig.QuickbeltSlot == null)
        {
            return; // Adjuster is disabled until the jacket is properly strapped on
        }
        FVRViveHand hand = other.GetComponentInParent<FVRViveHand>();
        if (hand == null) return;

        // The visual appears on the first hover frame, tinted idle until the dwell completes.
        if (visualObject != null && !visualObject.activeSelf)
        {
            visualObject.SetActive(true);
            ApplyColor(idleColor);
        }

        _hoverTimer += Time.deltaTime;
        _buzzCooldown -= Time.deltaTime;
        if (_buzzCooldown <= 0f)
        {
            // The buzz interval shrinks from 0.2 to 0.05 seconds as dwell progresses. For example,
            // with dwellDuration 1.2 and 0.6 seconds hovered, progress is 0.5 and the next buzz
            // comes after 0.125 seconds.
            float progress = Mathf.Clamp01(_hoverTimer / dwellDuration);
            _buzzCooldown = Mathf.Lerp(0.2f, 0.05f, progress);
            hand.Buzz(hand.Buzzer.Buzz_OnHoverInteractive);
        }

        // The !_isUnlocked check makes the unlock color, buzz and sound fire once per dwell.
        if (_hoverTimer >= dwellDuration && !_isUnlocked)
        {
            _isUnlocked = true;
            ApplyColor(readyColor);
            hand.Buzz(hand.Buzzer.Buzz_OnHoverInteractive);
            if (unlockSound != null)
            {
                SM.PlayCoreSound(FVRPooledAudioType.UIChirp, unlockSound, transform.position);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // A hand leaving while not held discards all dwell progress, so the next hover starts from
        // zero.
        if (_isHeld || other == null) return;
        FVRViveHand hand = other.GetComponentInParent<FVRViveHand>();
        if (hand != null)
        {
            _hoverTimer = 0f;
            _isUnlocked = false;
            if (visualObject != null)
            {
                visualObject.SetActive(false);
            }
        }
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        // A grab before unlock is refused without calling the base, so no interaction starts.
        if (!_isUnlocked) return;

        _isHeld = true;
        _lastHandPos = hand.Input.Pos;
        _lastHandYaw = hand.Input.Rot.eulerAngles.y;
        _resetHoldTimer = 0f;

        if (visualObject != null)
        {
            visualObject.SetActive(true);
        }
        ApplyColor(activeColor);

        base.BeginInteraction(hand);
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);
        if (!_isHeld || rig == null) return;

        // Check quick flat reset hold (B / Y Buttons OR Touchpad Center)
        if (hand.Input.BYButtonPressed || (hand.Input.TouchpadPressed && hand.Input.TouchpadAxes.magnitude < 0.25f))
        {
            _resetHoldTimer += Time.deltaTime;
            hand.Buzz(hand.Buzzer.Buzz_OnHoverInteractive);

            if (_resetHoldTimer >= resetHoldDuration)
            {
                rig.ResetFit();
                _lastHandPos = hand.Input.Pos; // Prevent position carryover snap
                _lastHandYaw = hand.Input.Rot.eulerAngles.y;
                _resetHoldTimer = 0f;
                hand.Buzz(hand.Buzzer.Buzz_OnHoverInteractive);
            }
        }
        else
        {
            _resetHoldTimer = 0f;
        }

        // Calculate yaw rotation (physical twist + thumb-press continuous spin)
        float currentYaw = hand.Input.Rot.eulerAngles.y;
        // DeltaAngle takes the short way around. For example, going from 350 to 10 gives +20, not
        // -340.
        float deltaPhysicalYaw = Mathf.DeltaAngle(_lastHandYaw, currentYaw);
        _lastHandYaw = currentYaw;

        float thumbpadTurnDelta = 0f;
        // A 0.15 deadzone ignores a resting thumb. With x at 1 and the default 60, the rig spins
        // 60 degrees per second.
        if (Mathf.Abs(hand.Input.TouchpadAxes.x) > 0.15f)
        {
            thumbpadTurnDelta = hand.Input.TouchpadAxes.x * rotationSensitivity * Time.deltaTime;
        }

        float totalYawDelta = deltaPhysicalYaw + thumbpadTurnDelta;
        if (Mathf.Abs(totalYawDelta) > 0.001f)
        {
            rig.ApplyRotationDelta(totalYawDelta);
        }

        // Calculate spatial translation delta
        Vector3 worldDelta = hand.Input.Pos - _lastHandPos;
        // Moving the hand delta into rig-local space makes the axis constraints below refer to the
        // rig's own axes rather than world axes.
        Vector3 localDelta = rig.transform.InverseTransformDirection(worldDelta) * sensitivity;

        // Invert the delta so the rig offset moves opposite to the hand motion.
        localDelta.x = -localDelta.x;
        localDelta.y = -localDelta.y;
        localDelta.z = -localDelta.z;

        // Apply optional axis constraints
        if (axisMode == AdjusterAxis.VerticalOnly)
        {
            localDelta.x = 0f;
            localDelta.z = 0f;
        }
        else if (axisMode == AdjusterAxis.DepthOnly)
        {
            localDelta.x = 0f;
            localDelta.y = 0f;
        }
        else if (axisMode == AdjusterAxis.LateralOnly)
        {
            localDelta.y = 0f;
            localDelta.z = 0f;
        }

        rig.ApplyOffsetDelta(localDelta);
        // The baseline moves only after applying, so the next frame adds only new hand motion.
        _lastHandPos = hand.Input.Pos;
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        // Releasing re-locks the handle, so another full dwell is needed before the next grab.
        _isHeld = false;
        _isUnlocked = false;
        _hoverTimer = 0f;
        _resetHoldTimer = 0f;

        if (visualObject != null)
        {
            visualObject.SetActive(false);
        }

        // Save the adjusted fit
        if (rig != null)
        {
            rig.SaveFitConfig();
        }

        if (lockSound != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, lockSound, transform.position);
        }

        base.EndInteraction(hand);
    }

    private void ApplyColor(Color color)
    {
        if (_cachedRenderers == null || _cachedRenderers.Length == 0) return;
        for (int i = 0; i < _cachedRenderers.Length; i++)
        {
            if (_cachedRenderers[i] != null)
            {
                // Reading the renderer's current block first keeps any other properties it holds.
                // Three color names are written so whichever the shader uses is tinted, with
                // emission at 60 percent strength.
                _cachedRenderers[i].GetPropertyBlock(_propBlock);
                _propBlock.SetColor("_Color", color);
                _propBlock.SetColor("_BaseColor", color);
                _propBlock.SetColor("_EmissionColor", color * 0.6f);
                _cachedRenderers[i].SetPropertyBlock(_propBlock);
            }
        }
    }
}
