/*
 * Makes a FistVR physical object act as a glowstick that stays inert until it is cracked, then
 * glows for a fixed lifespan. It can be cracked by a trigger squeeze, by a two-handed twist or
 * pull, or by a hard collision. Update branches each frame on two flags. Uncracked frames handle
 * color cycling, squeeze bending and squeeze cracking. Cracked frames that are not yet depleted
 * advance chemical mixing, the lifespan timer and the light intensity. The public OnTipGrab
 * methods form a begin, update and end sequence: Begin records the baseline hand angle and
 * distance that Update measures against. Every crack path goes through Crack, which runs only
 * once, and the light's AIManager registration is undone in Deplete or OnDestroy.
 */
using System;
using UnityEngine;
using FistVR;

/// <summary>
/// A realistic, stateful glowstick script.
/// 
/// Features:
/// - Wrist Twist-Snap Cracking: Snap the glowstick by twisting your dominant wrist
///   after grabbing the tip with your offhand, plus a physical pull-apart distance.
/// - Squeeze Snap Cracking: Optional one-handed trigger squeeze to crack the vial internally.
/// - Impact Cracking: Hard collisions crack the vial.
/// - Chemical Mixing: Shake the stick with your dominant hand to mix the chemicals vigorously.
///   Light behavior: dim right after cracking, brightens with mixing, gradual flare-down, fades as it decays.
/// - Native H3 Audio Integration: Uses FistVR.AudioEvents for snap sounds and color-switching clicks.
/// - Native H3 Haptic Integration: Buzzes the hands on color switching and snapping.
/// - Technical Blendshape Bending: Smoothly interpolates SkinnedMeshRenderer blendshape weights.
/// - Native FistVR.AIManager Support: Registers Unity light into H3 AI Manager for enemy perception.
/// </summary>
public class RealisticGlowstick : MonoBehaviour
{
    /// <summary>
    /// This script drives the light's enabled state and intensity. Before cracking it is off, apart
    /// from the color preview. After cracking it is animated by UpdateActiveState.
    /// </summary>
    [Header("Core Components")]
    [Tooltip("Point light component emitting the glow.")]
    public Light Light;

    [Tooltip("Mesh renderer displaying the glowstick tube material.")]
    public Renderer Rend;

    [Tooltip("Optional SkinnedMeshRenderer for tube bending animation.")]
    public SkinnedMeshRenderer SkinnedMesh;

    [Tooltip("Index of the bend blendshape on the SkinnedMeshRenderer.")]
    public int BendBlendShapeIndex = 0;

    [Tooltip("Reference to the secondary tip grip component.")]
    public GlowstickTipGrip TipGrip;

    [Header("Color Configurations")]
    [Tooltip("Array of available light colors and lit materials.")]
    public GlowStickColor[] Colors;

    [Tooltip("Material used before the glowstick is cracked (milky/unlit).")]
    public Material UnlitMaterial;

    [Tooltip("Allows pressing touchpad or AX/BY buttons to cycle colors before cracking.")]
    public bool AllowColorCycling = true;

    [Tooltip("Shows a faint glow while held uncracked so the player can preview the color in the dark.")]
    public bool EnableColorPreviewLight = true;

    /// <summary>
    /// Applied when the player cycles colors while holding the stick. The preview stays lit until
    /// the stick is released or cracked.
    /// </summary>
    [Tooltip("Intensity of the faint color preview light.")]
    public float PreviewLightIntensity = 0.04f;

    [Header("Native H3 Audio Events")]
    [Tooltip("H3 AudioEvent played when the internal glass vial cracks.")]
    public AudioEvent AudioEvent_Snap;

    [Tooltip("H3 AudioEvent played when cycling between colors.")]
    public AudioEvent AudioEvent_ColorSwitch;

    [Header("Two-Handed Cracking")]
    [Tooltip("Degrees of wrist twist beyond the initial grab angle required to crack the vial.")]
    public float SnapAngleThreshold = 20f;

    [Tooltip("Physical pull-apart distance in meters between hands that forces a snap.")]
    public float SnapPullDistance = 0.07f;

    [Tooltip("Allows also snapping one-handed via trigger squeeze.")]
    public bool AllowOneHandedSnap = true;

    /// <summary>
    /// The stick also cracks on any frame where TriggerDown is reported, whatever the squeeze
    /// depth.
    /// </summary>
    [Tooltip("Trigger squeeze depth (0 to 1) required to crack the internal vial one-handed.")]
    public float TriggerSnapThreshold = 0.85f;

    [Tooltip("Minimum collision impact velocity in m/s to crack the stick by slapping/throwing it.")]
    public float ImpactCrackVelocity = 2.5f;

    [Tooltip("Maximum bend weight (0 to 100) applied during bend gestures.")]
    public float MaxBendWeight = 100f;

    [Tooltip("Residual bend weight (0 to 100) kept after cracking to show a permanent flex.")]
    public float RestingBentWeight = 5f;

    [Header("Lifespan & Chemical Mix")]
    [Tooltip("Controller shake velocity in m/s required to accelerate chemical mixing.")]
    public float ShakeVelocityThreshold = 1.8f;

    [Tooltip("Target steady-state light intensity.")]
    public float SteadyIntensity = 1.2f;

    [Tooltip("Initial peak flare-up light intensity immediately after full mixing.")]
    public float FlareIntensity = 2.2f;

    /// <summary>
    /// Over this period the target intensity falls linearly from FlareIntensity to SteadyIntensity.
    /// </summary>
    [Tooltip("Duration in seconds of the initial bright flare-up phase.")]
    public float FlareDuration = 30f;

    /// <summary>
    /// End-of-life decay starts at 70% of this value. With 600, the light fades from 420 s to 600 s
    /// and is then switched off.
    /// </summary>
    [Tooltip("Total active lifespan in seconds before the light completely degrades.")]
    public float LifespanSeconds = 600f;

    private FVRPhysicalObject m_physicalObject;
    private bool m_isCracked = false;
    private bool m_isDepleted = false;
    /// <summary>
    /// Prevents registering the light twice and makes sure deregistration happens only after a
    /// matching registration.
    /// </summary>
    private bool m_isRegisteredWithAI = false;

    private int m_selectedColorIndex = 0;
    /// <summary>
    /// Ranges from 0 to 1. Crack sets it to 0.25, and it scales intensity between 35% and 100%.
    /// </summary>
    private float m_mixProgress = 0f;
    private float m_activeTimer = 0f;
    /// <summary>
    /// Set to 1 on crack and counted down at 8 per second, so the snap bend relaxes in about 0.125
    /// s.
    /// </summary>
    private float m_snapBlendTimer = 0f;
    private float m_currentIntensity = 0f;

    private float m_twoHandBendWeight = 0f;
    /// <summary>
    /// Baselines captured when the tip is grabbed; OnTipGrabUpdate measures changes relative to
    /// them.
    /// </summary>
    private float m_initialRelativeAngle = 0f;
    private float m_initialHandDistance = 0f;

    public bool IsCracked => m_isCracked;
    public bool IsHeld => m_physicalObject != null && m_physicalObject.IsHeld;

    private void Awake()
    {
        m_physicalObject = GetComponent<FVRPhysicalObject>();
        m_isCracked = false;
        m_isDepleted = false;
        m_isRegisteredWithAI = false;
        m_twoHandBendWeight = 0f;
        m_mixProgress = 0f;
        m_activeTimer = 0f;
        m_snapBlendTimer = 0f;
        m_currentIntensity = 0f;
        m_initialRelativeAngle = 0f;
        m_initialHandDistance = 0f;

        if (TipGrip == null)
        {
            TipGrip = GetComponentInChildren<GlowstickTipGrip>();
        }

        if (Colors != null && Colors.Length > 0)
        {
            // ApplySelectedColor(false) applies the tinted unlit material without turning on the
            // preview light.
            m_selectedColorIndex = UnityEngine.Random.Range(0, Colors.Length);
            ApplySelectedColor(false);
        }
        else if (Rend != null && UnlitMaterial != null)
        {
            // Fallback when there are no colors, so the tube still shows the uncracked look.
            Rend.material = UnlitMaterial;
        }

        if (Light != null)
        {
            Light.enabled = false;
            Light.intensity = 0f;
        }

        if (SkinnedMesh != null)
        {
            SkinnedMesh.SetBlendShapeWeight(BendBlendShapeIndex, 0f);
        }
    }

    private void Start()
    {
        // Guarded by m_isCracked so that a stick already cracked before Start keeps its light.
        if (Light != null && !m_isCracked)
        {
            Light.enabled = false;
            Light.intensity = 0f;
        }

        // When colors exist, ApplySelectedColor has already set a tinted unlit material, so that
        // tint is not overwritten here.
        if (Rend != null && !m_isCracked && UnlitMaterial != null && (Colors == null || Colors.Length == 0))
        {
            Rend.material = UnlitMaterial;
        }
    }

    private void Update()
    {
        // Once depleted, neither branch runs and the light stays off for good.
        if (!m_isCracked)
        {
            UpdateUncrackedState();
        }
        else if (!m_isDepleted)
        {
            UpdateActiveState();
        }
    }

    private void UpdateUncrackedState()
    {
        // Input is only read while the stick is held by a hand; otherwise the bend and any preview
        // are cleared.
        if (m_physicalObject != null && m_physicalObject.IsHeld && m_physicalObject.m_hand != null)
        {
            FVRViveHand mainHand = m_physicalObject.m_hand;

            // Color Cycling
            if (AllowColorCycling && Colors != null && Colors.Length > 1)
            {
                if (mainHand.Input.AXButtonDown || mainHand.Input.BYButtonDown || mainHand.Input.TouchpadDown)
                {
                    // Advances one entry per button press and wraps around; with 3 colors, index 2
                    // goes back to 0.
                    m_selectedColorIndex = (m_selectedColorIndex + 1) % Colors.Length;
                    ApplySelectedColor(true);

                    if (AudioEvent_ColorSwitch != null)
                    {
                        SM.PlayGenericSound(AudioEvent_ColorSwitch, transform.position);
                    }

                    if (mainHand.Buzzer != null)
                    {
                        mainHand.Buzz(mainHand.Buzzer.Buzz_OnHoverInteractive);
                    }
                }
            }

            // Single-handed squeeze preview
            float bendWeightFromSqueeze = 0f;
            if (AllowOneHandedSnap)
            {
                float squeezeDepth = mainHand.Input.TriggerFloat;
                // The squeeze bends the tube in proportion to depth: a 0.5 squeeze with
                // MaxBendWeight 100 gives a weight of 50.
                bendWeightFromSqueeze = Mathf.Lerp(0f, MaxBendWeight, squeezeDepth);

                if (squeezeDepth >= TriggerSnapThreshold || mainHand.Input.TriggerDown)
                {
                    Crack(mainHand, null);
                    // Returning skips the bend update below; from the next frame the snap-blend in
                    // UpdateActiveState takes over the bend.
                    return;
                }
            }

            // Apply bend blendshapes
            if (SkinnedMesh != null)
            {
                // Whichever gesture bends more wins, so squeezing during a two-hand bend never
                // reduces the shown bend.
                float targetWeight = Mathf.Max(bendWeightFromSqueeze, m_twoHandBendWeight);
                SkinnedMesh.SetBlendShapeWeight(BendBlendShapeIndex, targetWeight);
            }
        }
        else
        {
            // Letting go clears the two-hand bend, so the tube shows straight until it is grabbed
            // again.
            m_twoHandBendWeight = 0f;

            if (SkinnedMesh != null)
            {
                SkinnedMesh.SetBlendShapeWeight(BendBlendShapeIndex, 0f);
            }

            if (Light != null && !m_isCracked)
            {
                Light.enabled = false;
                Light.intensity = 0f;
            }
        }
    }

    /// <summary>
    /// Callback executed when the offhand grabs the secondary tip grip.
    /// </summary>
    public void OnTipGrabBegin(FVRViveHand offHand)
    {
        m_twoHandBendWeight = 0f;

        if (m_physicalObject != null && m_physicalObject.IsHeld && m_physicalObject.m_hand != null)
        {
            FVRViveHand dominantHand = m_physicalObject.m_hand;
            // Vector3.Angle is unsigned (0 to 180) and compares the two hands' forward directions.
            // If the stick is not held, the previous baselines remain.
            m_initialRelativeAngle = Vector3.Angle(dominantHand.Input.Forward, offHand.Input.Forward);
            m_initialHandDistance = Vector3.Distance(dominantHand.Input.Pos, offHand.Input.Pos);
        }
    }

    /// <summary>
    /// Callback executed while the offhand tip grip is held.
    /// </summary>
    public void OnTipGrabUpdate(FVRViveHand offHand)
    {
        if (m_isCracked || m_physicalObject == null || !m_physicalObject.IsHeld || m_physicalObject.m_hand == null)
        {
            return;
        }

        FVRViveHand dominantHand = m_physicalObject.m_hand;

        // Bend Calculation
        float currentRelativeAngle = Vector3.Angle(dominantHand.Input.Forward, offHand.Input.Forward);
        // The absolute difference means turning in either direction counts toward the threshold.
        float deltaAngle = Mathf.Abs(currentRelativeAngle - m_initialRelativeAngle);

        float currentHandDistance = Vector3.Distance(dominantHand.Input.Pos, offHand.Input.Pos);
        float handPullDelta = Mathf.Abs(currentHandDistance - m_initialHandDistance);

        // Compute bend weight from 0 to 100 proportional to wrist twist angle
        m_twoHandBendWeight = Mathf.Clamp01(deltaAngle / SnapAngleThreshold) * MaxBendWeight;

        // Trigger Crack
        if (deltaAngle >= SnapAngleThreshold || handPullDelta >= SnapPullDistance)
        {
            // Passing both hands makes both buzz. Crack also force-breaks the tip grip, so the
            // offhand lets go.
            Crack(dominantHand, offHand);
        }
    }

    public void OnTipGrabEnd(FVRViveHand offHand)
    {
        // Ending the grip without cracking lets the tube straighten on the next held uncracked
        // frame.
        m_twoHandBendWeight = 0f;
    }

    private void UpdateActiveState()
    {
        // Smooth out snap blend bend weight
        if (m_snapBlendTimer > 0f)
        {
            // The timer overshoots below zero on its last step, and the clamp then sets the bend
            // to exactly RestingBentWeight.
            m_snapBlendTimer -= Time.deltaTime * 8f;
            if (SkinnedMesh != null)
            {
                float persistentBend = Mathf.Lerp(RestingBentWeight, MaxBendWeight, Mathf.Clamp01(m_snapBlendTimer));
                SkinnedMesh.SetBlendShapeWeight(BendBlendShapeIndex, persistentBend);
            }
        }

        // Chemical Mixing via vigorous shaking
        if (m_physicalObject != null && m_physicalObject.IsHeld && m_physicalObject.m_hand != null)
        {
            float handVelocity = m_physicalObject.m_hand.Input.VelLinearWorld.magnitude;
            if (handVelocity >= ShakeVelocityThreshold)
            {
                // Shaking adds 1.5 per second on top of the passive 0.1. From 0.25, full mix takes
                // about 0.47 s of steady shaking, or 7.5 s with no shaking.
                m_mixProgress = Mathf.MoveTowards(m_mixProgress, 1.0f, Time.deltaTime * 1.5f);
            }
        }

        // Even without shaking, chemicals mix slowly on their own
        m_mixProgress = Mathf.MoveTowards(m_mixProgress, 1.0f, Time.deltaTime * 0.1f);

        // Update lifespan timer
        m_activeTimer += Time.deltaTime;

        if (m_activeTimer >= LifespanSeconds)
        {
            // Deplete sets m_isDepleted, so this method is not called again.
            Deplete();
        }
        else
        {
            // Real behavior curve: Flare up then gradual decay
            float targetIntensity = SteadyIntensity;
            if (m_activeTimer <= FlareDuration)
            {
                // Flare up phase
                float flareDeclineRatio = 1.0f - (m_activeTimer / FlareDuration);
                // With a FlareDuration of 30, at 15 s the ratio is 0.5, giving 1.7 between 1.2 and
                // 2.2.
                targetIntensity = Mathf.Lerp(SteadyIntensity, FlareIntensity, flareDeclineRatio);
            }
            else if (m_activeTimer > LifespanSeconds * 0.7f)
            {
                // End-of-life decay phase
                float decayRatio = (m_activeTimer - (LifespanSeconds * 0.7f)) / (LifespanSeconds * 0.3f);
                // With a 600 s lifespan, at 510 s the ratio is (510 - 420) / 180 = 0.5, giving
                // 0.6. Between the flare and decay phases the target stays at SteadyIntensity.
                targetIntensity = Mathf.Lerp(SteadyIntensity, 0f, decayRatio);
            }

            // Mixing boost multiplies intensity (0.35 baseline up to 1.0 full)
            targetIntensity *= Mathf.Lerp(0.35f, 1.0f, m_mixProgress);

            // Smooth interpolation
            m_currentIntensity = Mathf.MoveTowards(m_currentIntensity, targetIntensity, Time.deltaTime * 2.5f);

            if (Light != null)
            {
                Light.intensity = m_currentIntensity;
            }
        }
    }

    private void ApplySelectedColor(bool isPreview)
    {
        // Bounds guard covering both an empty array and an index beyond its length.
        if (Colors == null || Colors.Length <= m_selectedColorIndex)
        {
            return;
        }

        GlowStickColor selectedColor = Colors[m_selectedColorIndex];

        // Update Light color
        if (Light != null)
        {
            Light.color = selectedColor.LightColor;
        }

        // Update Mesh Renderer
        if (!m_isCracked)
        {
            if (Rend != null && UnlitMaterial != null)
            {
                Rend.material = UnlitMaterial;
                // Reading Renderer.material gives this renderer its own material instance, so the
                // 60% tint toward the light color does not affect other sticks.
                Rend.material.color = Color.Lerp(Color.white, selectedColor.LightColor, 0.6f);
            }

            // Preview light
            if (Light != null)
            {
                // Only an actual color switch enables the preview; the initial color applied in
                // Awake leaves the light off.
                if (isPreview && EnableColorPreviewLight)
                {
                    Light.enabled = true;
                    Light.intensity = PreviewLightIntensity;
                }
                else
                {
                    Light.enabled = false;
                    Light.intensity = 0f;
                }
            }
        }
        else
        {
            // The cracked path swaps in the lit material for the selected color.
            if (Rend != null && selectedColor.Mat != null)
            {
                Rend.material = selectedColor.Mat;
            }
        }
    }

    private void Crack(FVRViveHand hand1, FVRViveHand hand2)
    {
        if (m_isCracked)
        {
            // Guard so that snap sounds, haptics, timer resets and AI registration happen only
            // once, whichever path cracks first.
            return;
        }

        m_isCracked = true;
        // Starts the lifespan clock, a partial mix and the snap-bend blend that UpdateActiveState
        // consumes.
        m_activeTimer = 0f;
        m_mixProgress = 0.25f;
        m_snapBlendTimer = 1.0f;

        // Break secondary joint
        if (TipGrip != null)
        {
            TipGrip.ForceBreakInteraction();
        }

        // Play native H3 audio
        if (AudioEvent_Snap != null)
        {
            SM.PlayGenericSound(AudioEvent_Snap, transform.position);
        }

        // Play haptics
        if (hand1 != null && hand1.Buzzer != null)
        {
            hand1.Buzz(hand1.Buzzer.Buzz_GunShot);
        }

        if (hand2 != null && hand2.Buzzer != null)
        {
            hand2.Buzz(hand2.Buzzer.Buzz_GunShot);
        }

        // Switch material
        if (Colors != null && Colors.Length > m_selectedColorIndex && Rend != null)
        {
            Rend.material = Colors[m_selectedColorIndex].Mat;
        }

        // Enable light
        if (Light != null)
        {
            Light.enabled = true;
            // Starts at 30% of SteadyIntensity, and m_currentIntensity is synced to it so the
            // MoveTowards ramp starts from this dim value.
            Light.intensity = SteadyIntensity * 0.3f;
            m_currentIntensity = Light.intensity;

            // Register lamp with H3 AIManager
            if (GM.CurrentAIManager != null && !m_isRegisteredWithAI)
            {
                // Registration happens only when a light exists; Deplete and OnDestroy undo it.
                GM.CurrentAIManager.RegisterPointLight(Light);
                m_isRegisteredWithAI = true;
            }
        }
    }

    private void Deplete()
    {
        m_isDepleted = true;

        if (Light != null)
        {
            Light.intensity = 0f;
            Light.enabled = false;

            // Deregisters only if this stick registered the light, which keeps the pair balanced.
            if (GM.CurrentAIManager != null && m_isRegisteredWithAI)
            {
                GM.CurrentAIManager.DeregisterPointLight(Light);
                m_isRegisteredWithAI = false;
            }
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        if (!m_isCracked)
        {
            // Crack on high impact velocity collisions (drops/slaps)
            if (col.relativeVelocity.magnitude >= ImpactCrackVelocity)
            {
                FVRViveHand handToBuzz = null;
                if (m_physicalObject != null && m_physicalObject.IsHeld)
                {
                    // A held stick buzzes its holding hand; a stick cracked while loose buzzes no
                    // hand.
                    handToBuzz = m_physicalObject.m_hand;
                }
                Crack(handToBuzz, null);
            }
        }
    }

    private void OnDestroy()
    {
        // Deregisters on destruction if the stick is destroyed while still glowing.
        if (Light != null && GM.CurrentAIManager != null && m_isRegisteredWithAI)
        {
            GM.CurrentAIManager.DeregisterPointLight(Light);
            m_isRegisteredWithAI = false;
        }
    }
}
