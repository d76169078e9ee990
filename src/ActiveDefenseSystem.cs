/*
 * Implements a grabbable gadget that, once held with its base plate against a surface, snaps flat
 * onto it, primes, and then shoots down nearby thrown Sosig grenades and moving ballistic
 * projectiles with a laser. Mode drives everything. SetMode changes visuals, carry size and
 * physics. FVRUpdate runs the placement test in Placement mode and, once priming has finished, the
 * radar spin, lifetime countdown and scan in Armed mode. Each zap spends one charge and starts a
 * cooldown. Running out of charges or time, or taking projectile damage while armed, calls
 * PowerDownDevice, which switches to Discharged and schedules the object's destruction.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FistVR;
using UnityEngine;

public class ActiveDefenseSystem : FVRPhysicalObject, IFVRDamageable
{
    // Physical visuals
    [Header("Physical Visuals")]
    public Transform FlipPiece;
    /// <summary>
    /// Two local X angles for FlipPiece: x is used in Placement and Discharged, y in Armed.
    /// </summary>
    public Vector2 FlipPieceRots;
    public GameObject Light_Red;
    public GameObject Light_Green;

    [Header("Deploy Base Plate")]
    [Tooltip("Place an empty GameObject exactly on the back/bottom plate of your model. Ensure its Z+ (blue arrow) points straight out of the base.")]
    public Transform AttachmentOrigin;

    // Radar
    [Header("Radar Rotation")]
    [Tooltip("The mesh transform representing the radar head that rotates indefinitely when armed.")]
    public Transform RadarMesh;

    /// <summary>
    /// Layers swept by the overlap sphere in ScanAndIntercept; only colliders on these layers are
    /// ever considered as targets.
    /// </summary>
    public LayerMask InterceptionLayerMask;

    [Header("Effects & Spawn Points")]
    [Tooltip("Assign multiple muzzle points. The script will automatically fire from the one closest to the target.")]
    public List<Transform> InterceptionMuzzles;
    /// <summary>
    /// Drawn as a two-point world-space line and hidden again by FVRUpdate once LaserBeamDuration
    /// has passed.
    /// </summary>
    public LineRenderer LaserBeamEffect;
    public GameObject InterceptionEffectPrefab;

    // Audio
    [Header("Audio")]
    public AudioEvent AudEvent_Flip;
    public AudioEvent AudEvent_ArmButtonClick;
    public AudioEvent AudEvent_Priming;
    public AudioEvent AudEvent_Armed;
    public AudioEvent AudEvent_Zap;
    public AudioEvent AudEvent_HitConfirmation;
    public AudioEvent AudEvent_Discharged; // Audio event for complete discharge

    [Header("Line of Sight & Placement Layers")]
    public LayerMask LM_Attach;

    [Tooltip("The layers (like environments/walls) that block the device's line of sight to projectiles.")]
    public LayerMask LineOfSightObstacleLayers;

    // Logic tracking
    private int m_chargesLeft;
    /// <summary>
    /// Set in Awake only; counts down only while primed and armed, and only when ExpirationTime is
    /// above zero.
    /// </summary>
    private float m_timeRemaining;
    private float m_laserResetTimer;
    /// <summary>
    /// Filled by the raycast in AttachTest and then read for the surface point and normal used to
    /// snap the device in place.
    /// </summary>
    private RaycastHit m_hit;

    // Visual deployment sequence variables
    private bool m_isPriming = false;
    private float m_primeTimer = 0f;
    private bool m_isPrimed = false;
    /// <summary>
    /// Time the base plate has been touching an attach surface without a break; reset to zero
    /// whenever the raycast misses or deployment completes.
    /// </summary>
    private float m_attachTimer = 0f;
    /// <summary>
    /// Seconds until the next scan is allowed; set after every zap and after every failed hit roll.
    /// </summary>
    private float m_zapCooldownTimer = 0f;

    // Reflection caching to support Sosig ticking delay and shattering
    private FieldInfo m_isFuseTickingDownField;
    private MethodInfo m_shatterMethod;

    [Header("Debugging")]
    public bool DebugLogging = false;

    public enum ADSMode
    {
        Placement,
        Armed,
        Discharged
    }

    [Header("Modal Configuration")]
    public ADSMode Mode = ADSMode.Placement;

    [Tooltip("How long (in seconds) you must hold the base plate against a surface before it deploys.")]
    public float AttachmentTime = 0.5f;

    [Tooltip("How long (in seconds) the device takes to prime and arm itself once attached to a surface.")]
    public float PrimingTime = 2.5f;

    [Tooltip("Speed of the radar rotation in degrees per second.")]
    public float RadarRotationSpeed = 90f;

    [Tooltip("The local axis the radar mesh rotates around.")]
    public Axis RadarRotationAxis = Axis.Y;

    [Header("Interception Settings")]
    public float InterceptionRadius = 5f;

    [Tooltip("The minimum time delay (in seconds) between zaps.")]
    public float CooldownBetweenZaps = 0.5f;

    /// <summary>
    /// Compared with Random.value, which lies in 0 to 1. At 0.7, a roll of 0.85 misses and only
    /// costs a cooldown, while a roll of 0.4 zaps.
    /// </summary>
    [Tooltip("The mathematical probability (from 0.0 to 1.0) that each shot hits. Lower values delay destruction.")]
    public float HitChance = 0.7f;

    [Tooltip("Maximum amount of zaps before the gadget is depleted.")]
    public int MaxCharges = 3;

    [Tooltip("How long (in seconds) the gadget stays armed before powering down. Set to 0 for infinite.")]
    public float ExpirationTime = 60f;

    /// <summary>
    /// Passed to Destroy as a delay. PowerDownDevice schedules destruction whenever this is zero or
    /// more, so a negative value keeps the discharged object.
    /// </summary>
    [Tooltip("How long (in seconds) after the gadget powers down before it completely deletes itself.")]
    public float SelfDestructDelay = 2f;

    [Tooltip("Should the gadget intercept enemy Sosig-thrown grenades?")]
    public bool InterceptSosigGrenades = true;

    [Tooltip("Should the gadget intercept rockets, mortars, or slow ballistic projectiles?")]
    public bool InterceptBallisticProjectiles = true;

    /// <summary>
    /// When false, grenades whose SourceIFF, or projectiles whose Source_IFF, equals the player's
    /// IFF are skipped.
    /// </summary>
    [Tooltip("If false, the device will ignore grenades thrown by the player.")]
    public bool InterceptFriendlyProjectiles = false;

    public float LaserBeamDuration = 0.1f;

    /// <summary>
    /// Returns false while Armed, so hands ignore the deployed device; in other modes only the base
    /// checks apply.
    /// </summary>
    public override bool IsInteractable()
    {
        // Can only be interacted with when not active
        return Mode != ADSMode.Armed && base.IsInteractable();
    }

    public override bool IsDistantGrabbable()
    {
        // Prevent line-of-sight interaction in the ready state
        return Mode != ADSMode.Armed && base.IsDistantGrabbable();
    }

    /// <summary>
    /// Charges and lifetime are filled here only, so a device picked up and redeployed keeps what
    /// it had left. The reflection lookups target SosigWeapon's private fuse flag and Shatter
    /// method. A null result is handled later, while an exception is only logged.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        m_chargesLeft = MaxCharges;
        m_timeRemaining = ExpirationTime;

        if (LaserBeamEffect != null)
        {
            LaserBeamEffect.enabled = false;
        }

        // Cache reflection fields for interacting with SosigWeapon private properties
        try
        {
            m_isFuseTickingDownField = typeof(SosigWeapon).GetField("m_isFuseTickingDown", BindingFlags.NonPublic | BindingFlags.Instance);
            m_shatterMethod = typeof(SosigWeapon).GetMethod("Shatter", BindingFlags.NonPublic | BindingFlags.Instance);
        }
        catch (Exception e)
        {
            Debug.LogError("ActiveDefenseSystem: Failed to get reflection fields. " + e.Message);
        }

        // Initialize starting state
        SetMode(ADSMode.Placement);
    }

    /// <summary>
    /// Armed does not make the device live at once: it only starts priming, and FVRUpdate sets
    /// m_isPrimed after PrimingTime. Placement and Discharged both clear priming and make the
    /// rigidbody non-kinematic again.
    /// </summary>
    public void SetMode(ADSMode m)
    {
        Mode = m;
        switch (Mode)
        {
            case ADSMode.Placement:
                if (FlipPiece != null) FlipPiece.localEulerAngles = new Vector3(FlipPieceRots.x, 0, 0);
                if (Light_Red != null) Light_Red.SetActive(false);
                if (Light_Green != null) Light_Green.SetActive(true);
                Size = FVRPhysicalObjectSize.Medium;

                // Ensure the object behaves normally when flipped back to Placement mode
                this.RootRigidbody.isKinematic = false;
                m_isPrimed = false;
                m_isPriming = false;
                break;

            case ADSMode.Armed:
                if (FlipPiece != null) FlipPiece.localEulerAngles = new Vector3(FlipPieceRots.y, 0, 0);
                if (Light_Red != null) Light_Red.SetActive(true);
                if (Light_Green != null) Light_Green.SetActive(false);

                // Start visual rotation up and running
                PrimeDevice();
                Size = FVRPhysicalObjectSize.CantCarryBig;
                break;

            case ADSMode.Discharged:
                if (FlipPiece != null) FlipPiece.localEulerAngles = new Vector3(FlipPieceRots.x, 0, 0);
                if (Light_Red != null) Light_Red.SetActive(false);
                if (Light_Green != null) Light_Green.SetActive(false);
                if (LaserBeamEffect != null) LaserBeamEffect.enabled = false;

                // Stop all rotation and scanning, allow complete physical discharge/deletion
                DetachAndDisarm();
                break;
        }
    }

    /// <summary>
    /// Reached from the Discharged mode, so the device falls under physics and stops all armed
    /// behaviour until it is destroyed.
    /// </summary>
    private void DetachAndDisarm()
    {
        // Release physics constraints to drop onto the ground via physics engine
        this.RootRigidbody.isKinematic = false;
        m_isPrimed = false;
        m_isPriming = false;
    }

    /// <summary>
    /// Restarting the timer at zero means each arming waits the full PrimingTime, even if an
    /// earlier priming was interrupted.
    /// </summary>
    private void PrimeDevice()
    {
        m_isPriming = true;
        m_primeTimer = 0f;
    }

    /// <summary>
    /// Grabbing a deployed or discharged device returns it to Placement before the base handling.
    /// That re-enables physics and, while held, the attach test.
    /// </summary>
    public override void BeginInteraction(FVRViveHand hand)
    {
        if (Mode == ADSMode.Armed || Mode == ADSMode.Discharged)
        {
            LogDebug("Player grabbed deployed device off the wall. Disarming...");
            SetMode(ADSMode.Placement);
        }
        base.BeginInteraction(hand);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        // Handle laser visual time out/fading
        if (LaserBeamEffect != null && LaserBeamEffect.enabled)
        {
            // Counted only while the beam is visible; ZapTarget resets it to LaserBeamDuration on
            // each zap.
            m_laserResetTimer -= Time.deltaTime;
            if (m_laserResetTimer <= 0f)
            {
                LaserBeamEffect.enabled = false;
            }
        }

        // Priming transition step
        if (m_isPriming)
        {
            m_primeTimer += Time.deltaTime;
            // Strictly greater, so with PrimingTime 2.5 the device arms on the first frame after
            // 2.5 s have built up. Clearing m_isPriming makes the armed sound play once.
            if (m_primeTimer > PrimingTime)
            {
                m_isPriming = false;
                m_isPrimed = true;
                SM.PlayCoreSound(FVRPooledAudioType.GunShot, AudEvent_Armed, transform.position);
            }
        }

        // Active Sentry behavior logic
        if (m_isPrimed && Mode == ADSMode.Armed)
        {
            // Spin the radar head
            if (RadarMesh != null)
            {
                // Builds a per-frame Euler step on the chosen local axis only. At 90 degrees per
                // second and a 0.02 s frame, the step is 1.8 degrees.
                Vector3 axisVector = Vector3.zero;
                float rotationStep = RadarRotationSpeed * Time.deltaTime;

                if (RadarRotationAxis == Axis.X) axisVector.x = rotationStep;
                else if (RadarRotationAxis == Axis.Y) axisVector.y = rotationStep;
                else if (RadarRotationAxis == Axis.Z) axisVector.z = rotationStep;

                RadarMesh.Rotate(axisVector, Space.Self);
            }

            // Tick down the zapping timer before evaluating second intercepts
            if (m_zapCooldownTimer > 0f)
            {
                m_zapCooldownTimer -= Time.deltaTime;
            }

            // Tick down gadget lifetime
            if (ExpirationTime > 0f)
            {
                // With ExpirationTime 60, the device powers down after 60 s of primed time. The
                // return skips both the scan and the attach test for that frame.
                m_timeRemaining -= Time.deltaTime;
                if (m_timeRemaining <= 0f)
                {
                    PowerDownDevice();
                    return; // Stop interception code if expired
                }
            }

            // Scan and intercept if cooldown allows
            if (m_zapCooldownTimer <= 0f)
            {
                // The scan runs only once the cooldown is at or below zero, so at most one zap or
                // failed roll happens per cooldown period.
                ScanAndIntercept();
            }
        }

        // Placement base plate attachment sequence tracking
        if (Mode == ADSMode.Placement && QuickbeltSlot == null && IsHeld)
        {
            // Deployment is only tested while the device is in a hand, not in a quickbelt slot.
            AttachTest();
        }
    }

    /// <summary>
    /// Raycasts 0.15 units out from the base plate along its Z+ axis. Any miss resets the timer, so
    /// contact must hold for AttachmentTime seconds in a row. At 0.5 s and 90 fps, that is about 45
    /// frames of contact.
    /// </summary>
    private void AttachTest()
    {
        if (AttachmentOrigin == null)
        {
            Debug.LogError("ActiveDefenseSystem: AttachmentOrigin Transform is not assigned in the inspector!");
            return;
        }

        // Check if touching environment layer in front of the assigned base plate
        if (Physics.Raycast(AttachmentOrigin.position, AttachmentOrigin.forward, out m_hit, 0.15f, LM_Attach, QueryTriggerInteraction.Ignore))
        {
            // Timer start
            m_attachTimer += Time.deltaTime;

            if (m_attachTimer >= AttachmentTime)
            {
                // Rotate object so assigned AttachmentOrigin faces -Normal (flat on surface)
                Quaternion rotationDiff = Quaternion.FromToRotation(AttachmentOrigin.forward, -m_hit.normal);
                // Left-multiplying applies the correction in world space, turning the plate's
                // forward onto the inverted surface normal so the base lies flat.
                transform.rotation = rotationDiff * transform.rotation;

                // Offset position so AttachmentOrigin rests exactly at the hit point
                Vector3 offset = transform.position - AttachmentOrigin.position;
                transform.position = m_hit.point + offset;

                // Play deployment audio sequence
                SM.PlayCoreSound(FVRPooledAudioType.GunShot, AudEvent_Priming, transform.position);
                SetMode(ADSMode.Armed);

                // Force release interaction so user cannot accidentally drag device off wall
                if (IsHeld)
                {
                    ForceBreakInteraction();
                }

                // Immobilize rigid body permanently
                RootRigidbody.isKinematic = true;
                m_attachTimer = 0f;
            }
        }
        else
        {
            m_attachTimer = 0f;
        }
    }

    /// <summary>
    /// Checks the colliders in the order OverlapSphere returns them, not by distance. For each
    /// collider, grenades are tested first, then ballistic projectiles. The first target that
    /// passes every filter ends the loop with either a zap or a failed roll that sets the cooldown.
    /// A filtered-out collider moves on to the next one, skipping any later test for that same
    /// collider.
    /// </summary>
    private void ScanAndIntercept()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, InterceptionRadius, InterceptionLayerMask);

        if (colliders == null || colliders.Length == 0) return;

        for (int i = 0; i < colliders.Length; i++)
        {
            Collider c = colliders[i];

            if (c == null) continue;

            Vector3 targetPos = c.transform.position;

            // Evaluate Sosig thrown grenades
            if (InterceptSosigGrenades)
            {
                SosigWeapon sosigWeapon = c.GetComponent<SosigWeapon>();
                // The component may sit on the rigidbody's object rather than the collider's, so
                // the rigidbody is checked as a fallback.
                if (sosigWeapon == null && c.attachedRigidbody != null)
                {
                    sosigWeapon = c.attachedRigidbody.GetComponent<SosigWeapon>();
                }

                if (sosigWeapon != null && sosigWeapon.GetMyType() == SosigWeapon.SosigWeaponType.Grenade)
                {
                    // Filter out held or stuck items using produced method helpers
                    if (sosigWeapon.O != null && !sosigWeapon.O.IsHeld && !sosigWeapon.IsHeldByBot && sosigWeapon.O.QuickbeltSlot == null)
                    {
                        // Check ticking status via cached reflection
                        bool isTicking = false;
                        // Only grenades whose fuse is already burning are targets; dormant,
                        // hand-held, bot-held or belted grenades are ignored.
                        if (m_isFuseTickingDownField != null)
                        {
                            isTicking = (bool)m_isFuseTickingDownField.GetValue(sosigWeapon);
                        }

                        if (isTicking)
                        {
                            // Filter out team-kills if enabled
                            if (!InterceptFriendlyProjectiles && sosigWeapon.SourceIFF == GM.CurrentPlayerBody.GetPlayerIFF())
                            {
                                continue;
                            }

                            // The muzzle is chosen before the wall check, so line of sight is
                            // tested from the same point the laser will start from.
                            Transform bestMuzzle = GetClosestMuzzle(targetPos);

                            // Verification of line of sight clearance
                            RaycastHit hit;
                            // Linecast returns true when any obstacle-layer collider lies between
                            // muzzle and target, which skips this target. With no muzzle, the
                            // check is skipped.
                            if (bestMuzzle != null && Physics.Linecast(bestMuzzle.position, targetPos, out hit, LineOfSightObstacleLayers, QueryTriggerInteraction.Ignore))
                            {
                                continue; // Blocked by wall
                            }

                            // Evaluate hit chance / delay
                            if (UnityEngine.Random.value > HitChance)
                            {
                                // A failed roll still uses up the scan: the loop stops and the
                                // cooldown starts, so every other target waits too.
                                LogDebug("Interception missed/delayed. Setting cooldown.");
                                m_zapCooldownTimer = CooldownBetweenZaps;
                                break; // Skip zap this frame
                            }

                            ZapTarget(sosigWeapon.gameObject, bestMuzzle);
                            break; // One zap per frame, try again next cycle
                        }
                    }
                }
            }

            // Evaluate ballistic projectiles (like rockets / shells)
            if (InterceptBallisticProjectiles)
            {
                // Same collider-then-rigidbody lookup as for grenades; only projectiles reporting
                // IsMoving are targets.
                BallisticProjectile projectile = c.GetComponent<BallisticProjectile>();
                if (projectile == null && c.attachedRigidbody != null)
                {
                    projectile = c.attachedRigidbody.GetComponent<BallisticProjectile>();
                }

                if (projectile != null && projectile.IsMoving())
                {
                    // Filter out player projectiles if friendly fire prevention is active
                    if (!InterceptFriendlyProjectiles && projectile.Source_IFF == GM.CurrentPlayerBody.GetPlayerIFF())
                    {
                        continue;
                    }

                    Transform bestMuzzle = GetClosestMuzzle(targetPos);

                    // Verification of line of sight clearance
                    RaycastHit hit;
                    if (bestMuzzle != null && Physics.Linecast(bestMuzzle.position, targetPos, out hit, LineOfSightObstacleLayers, QueryTriggerInteraction.Ignore))
                    {
                        continue; // Blocked by wall
                    }

                    // Evaluate hit chance / delay
                    if (UnityEngine.Random.value > HitChance)
                    {
                        LogDebug("Interception missed/delayed. Setting cooldown.");
                        m_zapCooldownTimer = CooldownBetweenZaps;
                        break; // Skip zap this frame
                    }

                    ZapTarget(projectile.gameObject, bestMuzzle);
                    break; // One zap per frame, try again next cycle
                }
            }
        }
    }

    // Helper function to dynamically find whichever muzzle transform is closest to the target
    private Transform GetClosestMuzzle(Vector3 targetPosition)
    {
        // Returns the nearest non-null muzzle, or null when the list is missing, empty or all
        // null. Because the comparison is strict, the earlier entry wins on equal distances.
        Transform bestMuzzle = null;

        if (InterceptionMuzzles != null && InterceptionMuzzles.Count > 0)
        {
            float closestDistance = float.MaxValue;
            for (int m = 0; m < InterceptionMuzzles.Count; m++)
            {
                if (InterceptionMuzzles[m] == null) continue;

                float distToMuzzle = Vector3.Distance(InterceptionMuzzles[m].position, targetPosition);
                if (distToMuzzle < closestDistance)
                {
                    closestDistance = distToMuzzle;
                    bestMuzzle = InterceptionMuzzles[m];
                }
            }
        }

        return bestMuzzle;
    }

    private void ZapTarget(GameObject target, Transform bestMuzzle)
    {
        // With no muzzle there is no effect, charge use or cooldown.
        if (target == null || bestMuzzle == null) return;

        Vector3 hitPos = target.transform.position;
        LogDebug("Intercepting target: " + target.name);

        // Render laser line from the chosen closest muzzle
        if (LaserBeamEffect != null)
        {
            // World space is forced so the two positions below are read as world points.
            LaserBeamEffect.useWorldSpace = true;
            LaserBeamEffect.positionCount = 2;
            LaserBeamEffect.enabled = true;
            m_laserResetTimer = LaserBeamDuration;

            LaserBeamEffect.SetPosition(0, bestMuzzle.position);
            LaserBeamEffect.SetPosition(1, hitPos);
        }

        // Play main zap discharge sound
        SM.PlayCoreSound(FVRPooledAudioType.GunShot, AudEvent_Zap, transform.position);

        // Play optional hit confirmation audio event at target impact
        if (AudEvent_HitConfirmation != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.GunShot, AudEvent_HitConfirmation, hitPos);
        }

        // Spawn optional impact effect
        if (InterceptionEffectPrefab != null)
        {
            Instantiate(InterceptionEffectPrefab, hitPos, Quaternion.identity);
        }

        // Shatter / Destroy target
        SosigWeapon sw = target.GetComponent<SosigWeapon>();
        // Falls back to the rigidbody of the target's collider when the target object itself has
        // no SosigWeapon; without either, the object is destroyed outright.
        if (sw == null && target.GetComponent<Collider>() != null && target.GetComponent<Collider>().attachedRigidbody != null)
        {
            sw = target.GetComponent<Collider>().attachedRigidbody.GetComponent<SosigWeapon>();
        }

        if (sw != null)
        {
            // Damageable weapons take 1000 blunt and kinetic damage tagged with the player's IFF.
            // Others are shattered through the cached private method, or destroyed when that
            // method was not found.
            if (sw.TakesDamage)
            {
                // Heavy damage to destroy the weapon
                Damage dam = new Damage();
                dam.Class = FistVR.Damage.DamageClass.Projectile;
                dam.Dam_Blunt = 1000f;
                dam.Dam_TotalKinetic = 1000f;
                dam.point = hitPos;
                // Normalized direction from muzzle to target, so the hit points away from the
                // device.
                dam.strikeDir = (hitPos - bestMuzzle.position).normalized;
                dam.Source_IFF = GM.CurrentPlayerBody.GetPlayerIFF();

                sw.Damage(dam);
            }
            else
            {
                // Forcefully invoke private Shatter method on SosigWeapon via reflection
                if (m_shatterMethod != null)
                {
                    m_shatterMethod.Invoke(sw, null);
                }
                else
                {
                    Destroy(target);
                }
            }
        }
        else
        {
            Destroy(target);
        }

        // Apply cool down delay
        m_zapCooldownTimer = CooldownBetweenZaps;

        // With MaxCharges 3, the third zap brings this to 0 and powers the device down; a
        // MaxCharges of 0 or less powers down on the first zap.
        m_chargesLeft--;
        if (m_chargesLeft <= 0)
        {
            PowerDownDevice();
        }
    }

    /// <summary>
    /// Called on expiry, when charges run out, or on projectile damage while armed; each call plays
    /// the discharge sound and schedules a Destroy.
    /// </summary>
    private void PowerDownDevice()
    {
        LogDebug("Gadget has run out of power/charges. Discharging...");
        SM.PlayCoreSound(FVRPooledAudioType.GunShot, AudEvent_Discharged, transform.position);

        // Transition to discharged mode - stops rotation, disarms rigidbodies, and keeps body physical
        SetMode(ADSMode.Discharged);

        // Self-destruct object only after elapsed player-set delay
        if (SelfDestructDelay >= 0f)
        {
            Destroy(gameObject, SelfDestructDelay);
        }
    }

    private void LogDebug(string message)
    {
        if (DebugLogging)
        {
            Debug.Log("ActiveDefenseSystem: " + message);
        }
    }

    // IFVRDamageable
    public void Damage(Damage d)
    {
        // Projectile damage while armed powers the gadget down
        if (d.Class == FistVR.Damage.DamageClass.Projectile && Mode == ADSMode.Armed)
        {
            // This includes the priming phase, since Mode is already Armed then; any other damage
            // is ignored.
            PowerDownDevice();
        }
    }
}
