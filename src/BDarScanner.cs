/*
 * Runs a handheld radar that plots nearby Sosigs, health pickups, items and wall hits as UI dots
 * on a flat screen turned to the device's heading. TickScanner runs at most once per frame, though
 * both Update and FVRUpdate call it. Each run it counts down the ping cooldown, recharges the
 * battery, moves the antenna toward its target pose, and redraws the screen: every frame in
 * continuous mode, or only until FadeDuration has passed since a manual ping. ExecutePing spends
 * battery, deploys the antenna, sends a noise alert to the AI and starts that window. UpdateScreen
 * rebuilds a yaw-only reference transform and runs three scans. The Sosig and item scans keep one
 * dot per target in dictionaries, reusing dots across frames and destroying them when the target
 * drops out; wall dots come from a pool indexed by hit order.
 */
using UnityEngine;
using System.Collections.Generic;
using FistVR;
using UnityEngine.UI;

/// <summary>
/// Modular BDar Scanner sensor device script.
/// Handles locating Sosigs, Items, and Walls relative to the player, plotting them onto
/// a 2D UI minimap, animating an antenna/pivot, and playing screen sound FX.
/// </summary>
public class BDarScanner : FVRPhysicalObject
{
    /// <summary>
    /// Drives the whole display: its up vector sets the heading and its rect sets the plot bounds.
    /// When it is null, UpdateScreen does nothing and no dots are drawn.
    /// </summary>
    [Header("Screen & HUD References")]
    [Tooltip("The root RectTransform of the radar screen area (drag HeartbeatSensor_Grid here).")]
    public RectTransform CurrentScreen;

    /// <summary>
    /// Moved to last sibling on every tick, so it draws above any dot cloned onto the screen after
    /// it.
    /// </summary>
    [Tooltip("Persistent UI element representing the player.")]
    public RectTransform PlayerDot;

    [Tooltip("Text component displaying current zoom range.")]
    public Text ZoomText;

    [Tooltip("Text component displaying current battery percentage.")]
    public Text BatteryText;

    /// <summary>
    /// Templates that sit in a loaded scene are hidden in Awake so they never show as dots
    /// themselves. Each clone copies its template's local rotation and scale on every redraw.
    /// </summary>
    [Header("Dot & Wall Templates")]
    [Tooltip("Prefab or Canvas template GameObject for detected Sosigs.")]
    public GameObject PingDotReference;

    /// <summary>
    /// Falls back to ItemDotPrefab when null.
    /// </summary>
    [Tooltip("Prefab or Canvas template GameObject for detected powerups (RW_Powerup).")]
    public GameObject PowerupDotPrefab;

    /// <summary>
    /// Falls back to ItemDotPrefab when null.
    /// </summary>
    [Tooltip("Prefab or Canvas template GameObject for detected health pickups (HealthPickUp).")]
    public GameObject HealthPickupDotPrefab;

    /// <summary>
    /// Falls back to ItemDotPrefab when null.
    /// </summary>
    [Tooltip("Prefab or Canvas template GameObject for detected firearms (FVRFireArm).")]
    public GameObject FirearmDotPrefab;

    /// <summary>
    /// Also the fallback for health, powerup and firearm dots. If it is null as well, those targets
    /// get no dot.
    /// </summary>
    [Tooltip("Prefab or Canvas template GameObject for generic physical items (FVRPhysicalObject).")]
    public GameObject ItemDotPrefab;

    /// <summary>
    /// Wall scanning is skipped while this is null, and any pooled wall dots are destroyed.
    /// </summary>
    [Tooltip("Prefab or Canvas template GameObject for detected walls.")]
    public GameObject WallDotPrefab;

    /// <summary>
    /// Moved toward the deployed pose on a ping, held there for FadeDuration, then returned to rest
    /// by TickScanner.
    /// </summary>
    [Header("Antenna / Mechanical Animation")]
    [Tooltip("Transform that translates and/or rotates when ping is active.")]
    public Transform AnimatedComponent;

    [Tooltip("Rest local position.")]
    public Vector3 RestLocalPos;

    [Tooltip("Deployed active local position.")]
    public Vector3 DeployedLocalPos;

    [Tooltip("Rest local Euler rotation.")]
    public Vector3 RestLocalRot;

    [Tooltip("Deployed active local Euler rotation.")]
    public Vector3 DeployedLocalRot;

    [Header("Audio Events")]
    [Tooltip("Audio played when a ping is activated.")]
    public AudioEvent PingSound;

    [Tooltip("Audio played when cycling zoom levels.")]
    public AudioEvent ZoomSound;

    /// <summary>
    /// Played by TickScanner when the manual-ping window ends and all dots are cleared. Never
    /// played in continuous mode.
    /// </summary>
    [Tooltip("Audio played when manual ping blips finish fading out.")]
    public AudioEvent FadeOutSound;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    // Internal State
    private GameObject _directionReference;
    /// <summary>
    /// Index into ZoomRanges. Starts at 0 and wraps to 0 after the last entry.
    /// </summary>
    private int _currentZoomIndex = 0;
    /// <summary>
    /// Seconds left before the trigger can ping again. Counted down to 0 in TickScanner.
    /// </summary>
    private float _pingCooldownTimer = 0f;
    /// <summary>
    /// Seconds since the last manual ping. Reset by every ping, so pinging again extends the
    /// display by a full FadeDuration.
    /// </summary>
    private float _pingAge = 0f;
    /// <summary>
    /// True while a manual ping is shown. Cleared when the fade completes or ClearAllPings runs.
    /// </summary>
    private bool _isPingActive = false;
    /// <summary>
    /// Counts down from FadeDuration after a ping. When it reaches 0, the antenna targets go back
    /// to rest.
    /// </summary>
    private float _antennaHoldTimer = 0f;

    /// <summary>
    /// Current and target pose kept apart from the transform. Tweening starts from these values,
    /// not from AnimatedComponent's actual pose.
    /// </summary>
    private Vector3 _curPos;
    private Vector3 _tarPos;
    private Vector3 _curRot;
    private Vector3 _tarRot;

    [Header("Scanning Mode")]
    [Tooltip("If enabled, continuously scans every frame without manual pings. If disabled, operates as a manual ping pulse.")]
    public bool ContinuousScanning = false;

    [Header("Orientation Settings")]
    [Tooltip("Inverts the screen forward heading by 180 degrees if the display is mounted backwards.")]
    public bool InvertScreenHeading = false;

    [Header("Radar Scanning & Zoom")]
    [Tooltip("Available scanning zoom ranges in meters.")]
    public float[] ZoomRanges = new float[] { 50f, 30f, 15f };

    /// <summary>
    /// Also sets how long the antenna stays deployed after a ping.
    /// </summary>
    [Tooltip("Duration in seconds that manual ping blips remain visible before clearing.")]
    public float FadeDuration = 4f;

    [Tooltip("Minimum time in seconds required between manual pings.")]
    public float PingCooldown = 1f;

    [Tooltip("If enabled, radial raycasts will scan and render walls.")]
    public bool EnableWallScanning = true;

    /// <summary>
    /// Rays are spread evenly over 360 degrees; 64 gives a 5.625 degree step. Each hit uses one
    /// pooled wall dot.
    /// </summary>
    [Tooltip("Number of radial raycasts cast in a 360-degree circle for wall detection.")]
    public int WallRaycastCount = 64;

    [Tooltip("Layer mask used for detecting walls and obstacles.")]
    public LayerMask WallScanningMask = ~0;

    [Tooltip("Layer mask used for detecting Sosig bodies and links (LatchingMask).")]
    public LayerMask LatchingMask = ~0;

    [Tooltip("Layer mask used for detecting items, weapons, and pickups.")]
    public LayerMask ItemScanningMask = ~0;

    [Tooltip("Enables translation animation.")]
    public bool AnimatesPosition = true;

    [Tooltip("Speed of position translation in meters per second.")]
    public float PositionSpeed = 2f;

    [Tooltip("Enables rotation animation.")]
    public bool AnimatesRotation = true;

    [Tooltip("Speed of rotation in degrees per second.")]
    public float RotationSpeed = 360f;

    [Header("Sosig Gunfire Sound Alert")]
    [Tooltip("Loudness value dispatched to the native AI hearing system when a ping is fired.")]
    public float AlertLoudness = 80f;

    [Header("Battery Settings")]
    [Tooltip("If enabled, manual pinging drains battery which recharges over time.")]
    public bool UsesBattery = false;
    [Tooltip("Maximum battery capacity.")]
    public float MaxBattery = 100f;
    [Tooltip("Amount of battery drained per manual ping.")]
    public float BatteryCostPerPing = 25f;
    [Tooltip("Battery regeneration rate per second.")]
    public float BatteryRegenRate = 5f;

    /// <summary>
    /// Set to MaxBattery in Awake. Stays within 0 and MaxBattery after spends and regeneration.
    /// </summary>
    private float _currentBattery = 100f;
    /// <summary>
    /// Starts at -1 so the first frame is never mistaken for one that already ticked.
    /// </summary>
    private int _lastTickFrame = -1;

    // UI dot pools
    private readonly Dictionary<SosigLink, GameObject> _pingsSosig = new Dictionary<SosigLink, GameObject>();
    private readonly Dictionary<HealthPickUp, GameObject> _pingsHealth = new Dictionary<HealthPickUp, GameObject>();
    private readonly Dictionary<FVRPhysicalObject, GameObject> _pingsItem = new Dictionary<FVRPhysicalObject, GameObject>();
    /// <summary>
    /// Wall dots are not tied to any object. Entry i is reused for the i-th ray hit of each scan.
    /// </summary>
    private readonly List<GameObject> _pingsWalls = new List<GameObject>();

    // Scanner buffers
    private readonly List<SosigLink> _foundSosigsBuffer = new List<SosigLink>();
    private readonly List<Rigidbody> _listOfRBsBuffer = new List<Rigidbody>();
    private readonly List<FVRPhysicalObject> _detectedItemsBuffer = new List<FVRPhysicalObject>();
    private readonly List<HealthPickUp> _detectedHealthBuffer = new List<HealthPickUp>();
    private readonly List<SosigLink> _deadSosigKeys = new List<SosigLink>();
    private readonly List<HealthPickUp> _deadHealthKeys = new List<HealthPickUp>();
    private readonly List<FVRPhysicalObject> _deadItemKeys = new List<FVRPhysicalObject>();

    public override void Awake()
    {
        base.Awake();

        // Created up front so UpdateScreen has a reference transform. UpdateDirectionReference
        // also recreates it if it is missing.
        _directionReference = new GameObject("BDarScanner DirectionReference");
        _directionReference.transform.SetParent(transform);
        _directionReference.transform.localPosition = Vector3.zero;
        _directionReference.transform.localRotation = Quaternion.identity;

        // Keeps MaxBattery positive, which prevents a divide by zero in the battery percentage.
        if (MaxBattery <= 0f)
        {
            MaxBattery = 100f;
        }
        _currentBattery = MaxBattery;

        _currentZoomIndex = 0;
        UpdateZoomDisplay();
        UpdateBatteryDisplay();

        if (PlayerDot != null)
        {
            PlayerDot.gameObject.SetActive(true);
            PlayerDot.SetAsLastSibling();
        }

        // Sets both the tween state and the transform to rest, so the first tick has nothing to
        // animate.
        if (AnimatedComponent != null)
        {
            _curPos = RestLocalPos;
            _tarPos = RestLocalPos;
            _curRot = RestLocalRot;
            _tarRot = RestLocalRot;

            if (AnimatesPosition)
            {
                AnimatedComponent.localPosition = RestLocalPos;
            }
            if (AnimatesRotation)
            {
                AnimatedComponent.localEulerAngles = RestLocalRot;
            }
        }

        // rootCount is non-zero only for objects in a loaded scene, so template assets are left
        // alone and in-scene templates are hidden.
        if (PingDotReference != null && PingDotReference.scene.rootCount != 0) PingDotReference.SetActive(false);
        if (PowerupDotPrefab != null && PowerupDotPrefab.scene.rootCount != 0) PowerupDotPrefab.SetActive(false);
        if (HealthPickupDotPrefab != null && HealthPickupDotPrefab.scene.rootCount != 0) HealthPickupDotPrefab.SetActive(false);
        if (FirearmDotPrefab != null && FirearmDotPrefab.scene.rootCount != 0) FirearmDotPrefab.SetActive(false);
        if (ItemDotPrefab != null && ItemDotPrefab.scene.rootCount != 0) ItemDotPrefab.SetActive(false);
        if (WallDotPrefab != null && WallDotPrefab.scene.rootCount != 0) WallDotPrefab.SetActive(false);
    }

    /// <summary>
    /// Called each frame while a hand holds the object. A ping and a zoom cycle can both happen in
    /// the same frame.
    /// </summary>
    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (hand == null)
            return;

        // Large Trigger -> Ping
        if (hand.Input.TriggerDown && _pingCooldownTimer <= 0f && !ContinuousScanning)
        {
            ExecutePing();
        }

        // Grip or Face buttons -> Zoom cycle
        bool zoomPressed = false;

        // Streamlined controls use either face button for zoom; other modes use a touchpad press.
        if (hand.IsInStreamlinedMode)
        {
            if (hand.Input.AXButtonDown || hand.Input.BYButtonDown)
            {
                zoomPressed = true;
            }
        }
        else
        {
            if (hand.Input.TouchpadDown)
            {
                zoomPressed = true;
            }
        }

        if (zoomPressed)
        {
            CycleZoom();
        }
    }

    /// <summary>
    /// Update and FVRUpdate both forward here. The frame check in TickScanner keeps the per-second
    /// timers from running twice in one frame.
    /// </summary>
    public virtual void Update()
    {
        TickScanner(Time.deltaTime);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();
        TickScanner(Time.deltaTime);
    }

    /// <summary>
    /// Dot clones are parented to CurrentScreen, so they are destroyed here explicitly along with
    /// the reference object.
    /// </summary>
    public override void OnDestroy()
    {
        ClearAllPings();
        if (_directionReference != null)
        {
            Destroy(_directionReference);
        }
        base.OnDestroy();
    }

    [ContextMenu("Test Ping")]
    public void ContextMenu_TestPing()
    {
        ExecutePing();
    }

    [ContextMenu("Cycle Zoom")]
    public void ContextMenu_CycleZoom()
    {
        CycleZoom();
    }

    /// <summary>
    /// Fires a manual scanning pulse. Updates radar screen and plays sounds.
    /// </summary>
    public void ExecutePing()
    {
        // Auto-refill battery if completely empty to guarantee pingability
        if (UsesBattery && _currentBattery <= 0f && MaxBattery > 0f)
        {
            _currentBattery = MaxBattery;
        }

        if (UsesBattery && _currentBattery < BatteryCostPerPing)
        {
            if (EnableDebugLogging) Debug.Log("[BDarScanner] Ping aborted: insufficient battery.");
            return;
        }

        // An aborted ping returns before this line, so it does not start the cooldown.
        _pingCooldownTimer = PingCooldown;

        if (UsesBattery)
        {
            // With the defaults (100 max, 25 per ping), four back-to-back pings take the charge
            // 100, 75, 50, 25, 0.
            _currentBattery -= BatteryCostPerPing;
            if (_currentBattery < 0f) _currentBattery = 0f;
            UpdateBatteryDisplay();
        }

        // Only sets targets and the hold time. TickScanner does the actual movement at
        // PositionSpeed and RotationSpeed.
        if (AnimatedComponent != null)
        {
            _tarPos = DeployedLocalPos;
            _tarRot = DeployedLocalRot;
            _antennaHoldTimer = FadeDuration;
        }

        if (PingSound != null)
        {
            SM.PlayGenericSound(PingSound, transform.position);
        }

        // The alert uses the zoom range in effect at the moment of the ping.
        float currentRange = GetCurrentScanningRange();
        DispatchAcousticAlert(currentRange);

        // Marks the ping window as open and restarts its age. The immediate UpdateScreen means
        // dots appear this frame, so the logged counts reflect this scan.
        _isPingActive = true;
        _pingAge = 0f;
        UpdateScreen();

        if (EnableDebugLogging) Debug.Log("[BDarScanner] Ping executed. Sosigs: " + _pingsSosig.Count + " Items: " + _pingsItem.Count);
    }

    /// <summary>
    /// Changes the screen zoom level and re-scans.
    /// </summary>
    public void CycleZoom()
    {
        // Cycles forward and wraps: with ranges {50, 30, 15}, the index goes 0, 1, 2, 0.
        if (ZoomRanges == null || ZoomRanges.Length == 0)
            return;

        _currentZoomIndex++;
        if (_currentZoomIndex >= ZoomRanges.Length)
        {
            _currentZoomIndex = 0;
        }

        UpdateZoomDisplay();
        // Redraws at once at the new scale while dots are shown; with no ping active the screen
        // stays clear.
        if (ContinuousScanning || _isPingActive) UpdateScreen();

        if (ZoomSound != null)
        {
            SM.PlayGenericSound(ZoomSound, transform.position);
        }

        if (EnableDebugLogging) Debug.Log("[BDarScanner] Zoom cycled to: " + GetCurrentScanningRange() + "m");
    }

    private float GetCurrentScanningRange()
    {
        if (ZoomRanges == null || ZoomRanges.Length == 0)
            return 50f;
        // Relies on _currentZoomIndex being within the array, which CycleZoom's wrap keeps true
        // while the array keeps its length.
        return ZoomRanges[_currentZoomIndex];
    }

    /// <summary>
    /// Recomputes the heading on every redraw, so the map turns with the device.
    /// </summary>
    private void UpdateDirectionReference()
    {
        if (_directionReference == null)
        {
            _directionReference = new GameObject("BDarScanner DirectionReference");
            _directionReference.transform.SetParent(transform);
            _directionReference.transform.localPosition = Vector3.zero;
        }

        Vector3 heading;
        if (CurrentScreen != null)
        {
            // The screen's up vector is treated as "ahead" on the display; the inversion flips it
            // by 180 degrees.
            heading = InvertScreenHeading ? -CurrentScreen.up : CurrentScreen.up;
        }
        else
        {
            heading = InvertScreenHeading ? -transform.forward : transform.forward;
        }

        // Dropping the vertical part means tilting the device does not skew the map. If the
        // heading points nearly straight up or down, its flat length falls below about 0.03 and
        // the object's flattened forward is used instead. Failing that, world forward is used.
        Vector3 projectedHeading = Vector3.ProjectOnPlane(heading, Vector3.up);
        if (projectedHeading.sqrMagnitude < 0.001f)
        {
            projectedHeading = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
        }
        if (projectedHeading.sqrMagnitude < 0.001f)
        {
            projectedHeading = Vector3.forward;
        }

        // Using world up as the up axis gives a rotation around the vertical axis only.
        _directionReference.transform.rotation = Quaternion.LookRotation(projectedHeading.normalized, Vector3.up);
    }

    /// <summary>
    /// Does nothing without scene settings or a player body. The sound is attributed to the
    /// player's IFF and, when present, the first player entity.
    /// </summary>
    private void DispatchAcousticAlert(float scanningRange)
    {
        if (GM.CurrentSceneSettings == null || GM.CurrentPlayerBody == null)
            return;

        FVRSoundEnvironment environment = SM.GetSoundEnvironment(transform.position);
        float travelMult = SM.GetSoundTravelDistanceMultByEnvironment(environment);
        int playerIFF = GM.CurrentPlayerBody.GetPlayerIFF();

        AIEntity sourceEntity = null;
        if (GM.CurrentPlayerBody.PlayerEntities != null && GM.CurrentPlayerBody.PlayerEntities.Count > 0)
        {
            sourceEntity = GM.CurrentPlayerBody.PlayerEntities[0];
        }

        // The alert reaches at least the scan range. Example: loudness 80 with a travel multiplier
        // of 0.5 gives 40; at a 50 m range the alert distance becomes 50.
        float maxAlertDistance = Mathf.Max(AlertLoudness * travelMult, scanningRange);

        GM.CurrentSceneSettings.OnPerceiveableSound(
            AlertLoudness,
            maxAlertDistance,
            transform.position,
            playerIFF,
            sourceEntity
        );

        if (EnableDebugLogging) Debug.Log("[BDarScanner] Sonic alert dispatched at range: " + maxAlertDistance);
    }

    /// <summary>
    /// Positions are in CurrentScreen's local space relative to its pivot. Only targets ahead of
    /// the heading are shown: up to the full rect height forward and half the rect width to either
    /// side.
    /// </summary>
    public void UpdateScreen()
    {
        if (CurrentScreen == null)
            return;

        UpdateDirectionReference();

        float scanningRange = GetCurrentScanningRange();
        float xMax = CurrentScreen.rect.width / 2f;
        float yMax = CurrentScreen.rect.height;
        // The scan range maps onto the larger of the two bounds. Example: a 200x100 rect gives
        // xMax 100, yMax 100, max 100. A Sosig 25 m ahead and 10 m right at a 50 m range plots at
        // (20, 50) and is visible; one behind gets a negative y and is hidden.
        float max = Mathf.Max(xMax, yMax);

        // Scan and display Sosigs
        List<SosigLink> foundSosigs = FindSosigs(scanningRange);
        // Destroys dots for Sosigs no longer found before existing dots are reused or new ones
        // created.
        ClearSosigPings(foundSosigs);

        for (int i = 0; i < foundSosigs.Count; i++)
        {
            SosigLink sosig = foundSosigs[i];
            if (sosig == null)
                continue;

            Vector3 targetPosition = sosig.transform.position;
            Vector3 relativePosition = _directionReference.transform.InverseTransformPoint(targetPosition);

            GameObject ping;
            if (!_pingsSosig.TryGetValue(sosig, out ping))
            {
                // With no template, no dot is made and the Sosig is skipped.
                if (PingDotReference != null)
                {
                    ping = Instantiate(PingDotReference);
                    ping.transform.SetParent(CurrentScreen, false);
                    _pingsSosig.Add(sosig, ping);
                }
            }

            if (ping != null && PingDotReference != null)
            {
                // The tiny negative local z sets the dot just off the screen plane.
                Vector3 pingPos = new Vector3(0, 0, -0.0001f);
                pingPos.x = (relativePosition.x / scanningRange) * max;
                pingPos.y = (relativePosition.z / scanningRange) * max;

                // Out-of-bounds dots are hidden, not destroyed, so they can reappear without being
                // cloned again.
                if (pingPos.y < 0f || pingPos.y > yMax || Mathf.Abs(pingPos.x) > xMax)
                {
                    ping.SetActive(false);
                }
                else
                {
                    ping.SetActive(true);
                }

                ping.transform.localPosition = pingPos;
                ping.transform.localRotation = PingDotReference.transform.localRotation;
                ping.transform.localScale = PingDotReference.transform.localScale;
            }
        }

        // Scan and display items / weapons / pickups
        ScanAndDisplayItems(scanningRange, xMax, yMax, max);

        // Scan and display walls
        ScanAndDisplayWalls(scanningRange, xMax, yMax, max);
    }

    private List<SosigLink> FindSosigs(float range)
    {
        _foundSosigsBuffer.Clear();
        _listOfRBsBuffer.Clear();

        // Only colliders with an attached rigidbody count, and each rigidbody is checked once even
        // when it owns several colliders.
        Collider[] colliders = Physics.OverlapSphere(transform.position, range, LatchingMask);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] != null && colliders[i].attachedRigidbody != null && !_listOfRBsBuffer.Contains(colliders[i].attachedRigidbody))
            {
                _listOfRBsBuffer.Add(colliders[i].attachedRigidbody);
            }
        }

        for (int i = 0; i < _listOfRBsBuffer.Count; i++)
        {
            Rigidbody rb = _listOfRBsBuffer[i];
            if (rb != null)
            {
                // The link may sit on the rigidbody or one of its parents. Dead Sosigs are
                // dropped, and live ones are recorded by their first link, so every link of one
                // Sosig collapses to one entry plotted at that link's position.
                SosigLink link = rb.GetComponent<SosigLink>();
                if (link == null)
                {
                    link = rb.GetComponentInParent<SosigLink>();
                }

                if (link != null && link.S != null)
                {
                    if (link.S.BodyState != Sosig.SosigBodyState.Dead)
                    {
                        if (link.S.Links != null && link.S.Links.Count > 0 && link.S.Links[0] != null)
                        {
                            SosigLink rootLink = link.S.Links[0];
                            if (!_foundSosigsBuffer.Contains(rootLink))
                            {
                                _foundSosigsBuffer.Add(rootLink);
                            }
                        }
                    }
                }
            }
        }

        return _foundSosigsBuffer;
    }

    /// <summary>
    /// Collects keys first and removes them afterwards, because a dictionary cannot be changed
    /// while it is enumerated. Unity's null comparison catches keys whose objects have been
    /// destroyed.
    /// </summary>
    private void ClearSosigPings(List<SosigLink> sosigs)
    {
        _deadSosigKeys.Clear();
        foreach (KeyValuePair<SosigLink, GameObject> pair in _pingsSosig)
        {
            if (pair.Key == null || !sosigs.Contains(pair.Key))
            {
                _deadSosigKeys.Add(pair.Key);
            }
        }

        for (int i = 0; i < _deadSosigKeys.Count; i++)
        {
            SosigLink key = _deadSosigKeys[i];
            if (_pingsSosig.ContainsKey(key))
            {
                if (_pingsSosig[key] != null)
                {
                    Destroy(_pingsSosig[key]);
                }
                _pingsSosig.Remove(key);
            }
        }
    }

    /// <summary>
    /// Same per-target dot handling as the Sosig pass, done twice: once for health pickups and once
    /// for other physical objects.
    /// </summary>
    private void ScanAndDisplayItems(float scanningRange, float xMax, float yMax, float max)
    {
        _detectedItemsBuffer.Clear();
        _detectedHealthBuffer.Clear();

        Collider[] colliders = Physics.OverlapSphere(transform.position, scanningRange, ItemScanningMask);
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider col = colliders[i];
            // Colliders belonging to the scanner itself are skipped.
            if (col == null || col.transform.IsChildOf(transform)) continue;

            // HealthPickUp
            HealthPickUp health = col.GetComponent<HealthPickUp>();
            if (health == null)
            {
                health = col.GetComponentInParent<HealthPickUp>();
            }

            // A collider linked to a HealthPickUp counts only as health and is never also treated
            // as an item.
            if (health != null)
            {
                if (!_detectedHealthBuffer.Contains(health))
                {
                    _detectedHealthBuffer.Add(health);
                }
            }
            else
            {
                // FVRPhysicalObject
                FVRPhysicalObject obj = col.GetComponent<FVRPhysicalObject>();
                if (obj == null)
                {
                    obj = col.GetComponentInParent<FVRPhysicalObject>();
                }

                // Excludes this scanner and any object currently held, so items in the player's
                // hands do not show.
                if (obj != null && obj != this && !obj.IsHeld)
                {
                    if (!_detectedItemsBuffer.Contains(obj))
                    {
                        _detectedItemsBuffer.Add(obj);
                    }
                }
            }
        }

        // Clean up dead/out of range HealthPickUps
        _deadHealthKeys.Clear();
        foreach (KeyValuePair<HealthPickUp, GameObject> pair in _pingsHealth)
        {
            if (pair.Key == null || !_detectedHealthBuffer.Contains(pair.Key))
            {
                _deadHealthKeys.Add(pair.Key);
            }
        }
        for (int i = 0; i < _deadHealthKeys.Count; i++)
        {
            HealthPickUp key = _deadHealthKeys[i];
            if (_pingsHealth.ContainsKey(key))
            {
                if (_pingsHealth[key] != null)
                {
                    Destroy(_pingsHealth[key]);
                }
                _pingsHealth.Remove(key);
            }
        }

        // Display detected HealthPickUps
        for (int i = 0; i < _detectedHealthBuffer.Count; i++)
        {
            HealthPickUp health = _detectedHealthBuffer[i];
            GameObject ping;
            // Health pickups use their own template, or ItemDotPrefab when it is unset.
            GameObject template = HealthPickupDotPrefab != null ? HealthPickupDotPrefab : ItemDotPrefab;

            if (!_pingsHealth.TryGetValue(health, out ping))
            {
                if (template != null)
                {
                    ping = Instantiate(template);
                    ping.transform.SetParent(CurrentScreen, false);
                    _pingsHealth.Add(health, ping);
                }
            }

            if (ping != null && template != null)
            {
                Vector3 relativePosition = _directionReference.transform.InverseTransformPoint(health.transform.position);
                Vector3 pingPos = new Vector3(0, 0, -0.0001f);
                pingPos.x = (relativePosition.x / scanningRange) * max;
                pingPos.y = (relativePosition.z / scanningRange) * max;

                if (pingPos.y < 0f || pingPos.y > yMax || Mathf.Abs(pingPos.x) > xMax)
                {
                    ping.SetActive(false);
                }
                else
                {
                    ping.SetActive(true);
                }

                ping.transform.localPosition = pingPos;
                ping.transform.localRotation = template.transform.localRotation;
                ping.transform.localScale = template.transform.localScale;
            }
        }

        // Clean up dead/out of range FVRPhysicalObjects
        _deadItemKeys.Clear();
        foreach (KeyValuePair<FVRPhysicalObject, GameObject> pair in _pingsItem)
        {
            if (pair.Key == null || !_detectedItemsBuffer.Contains(pair.Key))
            {
                _deadItemKeys.Add(pair.Key);
            }
        }
        for (int i = 0; i < _deadItemKeys.Count; i++)
        {
            FVRPhysicalObject key = _deadItemKeys[i];
            if (_pingsItem.ContainsKey(key))
            {
                if (_pingsItem[key] != null)
                {
                    Destroy(_pingsItem[key]);
                }
                _pingsItem.Remove(key);
            }
        }

        // Display detected FVRPhysicalObjects
        for (int i = 0; i < _detectedItemsBuffer.Count; i++)
        {
            FVRPhysicalObject obj = _detectedItemsBuffer[i];
            GameObject ping;

            // The type check picks powerup first, then firearm, then generic. A matching type
            // whose prefab is unset falls back to ItemDotPrefab. The template is re-chosen each
            // redraw, but an existing dot is kept and only its rotation and scale follow the new
            // choice.
            GameObject template = ItemDotPrefab;
            if (obj is RW_Powerup && PowerupDotPrefab != null)
            {
                template = PowerupDotPrefab;
            }
            else if (obj is FVRFireArm && FirearmDotPrefab != null)
            {
                template = FirearmDotPrefab;
            }

            if (!_pingsItem.TryGetValue(obj, out ping))
            {
                if (template != null)
                {
                    ping = Instantiate(template);
                    ping.transform.SetParent(CurrentScreen, false);
                    _pingsItem.Add(obj, ping);
                }
            }

            if (ping != null && template != null)
            {
                Vector3 relativePosition = _directionReference.transform.InverseTransformPoint(obj.transform.position);
                Vector3 pingPos = new Vector3(0, 0, -0.0001f);
                pingPos.x = (relativePosition.x / scanningRange) * max;
                pingPos.y = (relativePosition.z / scanningRange) * max;

                if (pingPos.y < 0f || pingPos.y > yMax || Mathf.Abs(pingPos.x) > xMax)
                {
                    ping.SetActive(false);
                }
                else
                {
                    ping.SetActive(true);
                }

                ping.transform.localPosition = pingPos;
                ping.transform.localRotation = template.transform.localRotation;
                ping.transform.localScale = template.transform.localScale;
            }
        }
    }

    private void ScanAndDisplayWalls(float scanningRange, float xMax, float yMax, float max)
    {
        // When disabled or without a template, existing wall dots are destroyed rather than
        // hidden.
        if (!EnableWallScanning || WallDotPrefab == null || WallRaycastCount <= 0)
        {
            ClearWallPings();
            return;
        }

        float angleStep = 360f / WallRaycastCount;
        // Rays start 0.1 m above the device. Because the reference's forward is flat, every ray
        // stays horizontal, starting straight ahead and stepping clockwise seen from above.
        Vector3 origin = transform.position + Vector3.up * 0.1f;

        int wallIndex = 0;

        for (int i = 0; i < WallRaycastCount; i++)
        {
            float angle = i * angleStep;
            Vector3 dir = Quaternion.Euler(0f, angle, 0f) * _directionReference.transform.forward;
            dir = dir.normalized;

            RaycastHit hit;
            if (Physics.Raycast(origin, dir, out hit, scanningRange, WallScanningMask))
            {
                // Hits on the scanner's own colliders are ignored and use no dot. Rays that hit
                // nothing within range also produce no dot.
                if (hit.collider != null && !hit.collider.transform.IsChildOf(transform))
                {
                    GameObject wallPing;
                    // Reuses pooled dots in hit order and clones a new one only when this scan has
                    // more hits than any earlier scan.
                    if (wallIndex < _pingsWalls.Count)
                    {
                        wallPing = _pingsWalls[wallIndex];
                    }
                    else
                    {
                        wallPing = Instantiate(WallDotPrefab);
                        wallPing.transform.SetParent(CurrentScreen, false);
                        _pingsWalls.Add(wallPing);
                    }
                    wallIndex++;

                    Vector3 relativePosition = _directionReference.transform.InverseTransformPoint(hit.point);
                    Vector3 pingPos = new Vector3(0, 0, -0.0001f);
                    pingPos.x = (relativePosition.x / scanningRange) * max;
                    pingPos.y = (relativePosition.z / scanningRange) * max;

                    // Hits behind the heading map to a negative y, so roughly half the rays can
                    // never show.
                    if (pingPos.y < 0f || pingPos.y > yMax || Mathf.Abs(pingPos.x) > xMax)
                    {
                        wallPing.SetActive(false);
                    }
                    else
                    {
                        wallPing.SetActive(true);
                    }

                    wallPing.transform.localPosition = pingPos;
                    wallPing.transform.localRotation = WallDotPrefab.transform.localRotation;
                    wallPing.transform.localScale = WallDotPrefab.transform.localScale;
                }
            }
        }

        // Hide unallocated leftover wall pings
        for (int i = wallIndex; i < _pingsWalls.Count; i++)
        {
            if (_pingsWalls[i] != null)
            {
                _pingsWalls[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Destroys every pooled wall dot and empties the pool, so the next wall scan clones afresh.
    /// </summary>
    private void ClearWallPings()
    {
        for (int i = 0; i < _pingsWalls.Count; i++)
        {
            if (_pingsWalls[i] != null)
            {
                Destroy(_pingsWalls[i]);
            }
        }
        _pingsWalls.Clear();
    }

    /// <summary>
    /// Removes every dot and closes the ping window. Called when a ping fades and on destroy.
    /// </summary>
    private void ClearAllPings()
    {
        foreach (KeyValuePair<SosigLink, GameObject> pair in _pingsSosig)
        {
            if (pair.Value != null)
            {
                Destroy(pair.Value);
            }
        }
        _pingsSosig.Clear();

        foreach (KeyValuePair<HealthPickUp, GameObject> pair in _pingsHealth)
        {
            if (pair.Value != null)
            {
                Destroy(pair.Value);
            }
        }
        _pingsHealth.Clear();

        foreach (KeyValuePair<FVRPhysicalObject, GameObject> pair in _pingsItem)
        {
            if (pair.Value != null)
            {
                Destroy(pair.Value);
            }
        }
        _pingsItem.Clear();

        ClearWallPings();
        _isPingActive = false;
    }

    /// <summary>
    /// Order per frame: cooldown, battery, antenna, then redraw. Time steps are in seconds.
    /// </summary>
    private void TickScanner(float deltaTime)
    {
        // Guard against multiple calls per frame (e.g. if both Update() and FVRUpdate() are active)
        if (Time.frameCount == _lastTickFrame)
            return;
        _lastTickFrame = Time.frameCount;

        if (PlayerDot != null)
        {
            PlayerDot.SetAsLastSibling();
        }

        // Clamped at 0 so the trigger check in UpdateInteraction sees an exact 0.
        if (_pingCooldownTimer > 0f)
        {
            _pingCooldownTimer -= deltaTime;
            if (_pingCooldownTimer < 0f) _pingCooldownTimer = 0f;
        }

        // Battery regeneration
        if (UsesBattery)
        {
            if (_currentBattery < MaxBattery)
            {
                _currentBattery += BatteryRegenRate * deltaTime;
                if (_currentBattery > MaxBattery)
                    _currentBattery = MaxBattery;
            }
            UpdateBatteryDisplay();
        }

        // Antenna timer & position/rotation animation
        if (_antennaHoldTimer > 0f)
        {
            _antennaHoldTimer -= deltaTime;
            if (_antennaHoldTimer <= 0f)
            {
                _antennaHoldTimer = 0f;
                _tarPos = RestLocalPos;
                _tarRot = RestLocalRot;
            }
        }

        if (AnimatedComponent != null)
        {
            // Moves at most PositionSpeed meters per second toward the target and stops once
            // within 0.0001.
            if (AnimatesPosition && Vector3.Distance(_curPos, _tarPos) > 0.0001f)
            {
                _curPos = Vector3.MoveTowards(_curPos, _tarPos, deltaTime * PositionSpeed);
                AnimatedComponent.localPosition = _curPos;
            }

            // Euler angles are tweened as a plain vector at RotationSpeed per second, following
            // the numbers as written. Example: (0,0,0) to (90,0,0) at 360 takes 0.25 s.
            if (AnimatesRotation && Vector3.Distance(_curRot, _tarRot) > 0.01f)
            {
                _curRot = Vector3.MoveTowards(_curRot, _tarRot, deltaTime * RotationSpeed);
                AnimatedComponent.localEulerAngles = _curRot;
            }
        }

        // Live scanning refresh
        if (ContinuousScanning)
        {
            UpdateScreen();
        }
        else if (_isPingActive)
        {
            _pingAge += deltaTime;
            // Manual mode redraws each frame until the ping is FadeDuration old, then clears every
            // dot at once.
            if (_pingAge >= FadeDuration)
            {
                _isPingActive = false;
                ClearAllPings();

                if (FadeOutSound != null)
                {
                    SM.PlayGenericSound(FadeOutSound, transform.position);
                }
            }
            else
            {
                UpdateScreen();
            }
        }
    }

    private void UpdateZoomDisplay()
    {
        if (ZoomText != null)
        {
            // "F0" shows whole meters, so 15 becomes "15m".
            ZoomText.text = GetCurrentScanningRange().ToString("F0") + "m";
        }
    }

    private void UpdateBatteryDisplay()
    {
        if (BatteryText != null)
        {
            if (UsesBattery)
            {
                // Example: 62.4 out of 100 displays "62%". Without the battery the text stays at
                // 100%.
                float percent = (_currentBattery / MaxBattery) * 100f;
                BatteryText.text = Mathf.RoundToInt(percent).ToString() + "%";
            }
            else
            {
                BatteryText.text = "100%";
            }
        }
    }
}
