/*
 * Handheld radar that drains a battery while on and recharges while off, drawing nearby targets
 * and wall colliders as markers on a UI Screen rect. Each frame Update spends battery and calls
 * UpdateScreen, which finds SosigMask colliders in a sphere, keeps those within a height band
 * around the player's torso, and projects them through a yaw-only reference child into screen
 * units. UpdateWalls then does the same for WallMask colliders, using the same band and half
 * extents. Markers live in dictionaries keyed by the detected object and are destroyed once it is
 * no longer found. The public toggle and range methods are what the button class calls.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MeltaLia
{
    public class HeartbeatSensor : FVRPhysicalObject
    {
        [Header("UI & Audio")]
        public RectTransform Screen;
        public GameObject PingDotPrefab;
        public GameObject WallRectPrefab; // optional prefab for wall visuals
        public AudioSource BeepAudio;
        public Image BatteryBar;
        public Text BatteryText;

        [Header("Button Audio")]
        public AudioSource ButtonAudioSource;
        public AudioClip ButtonPressClip;

        [Header("Sensor Settings")]
        public float[] ScanningRanges = { 5f, 10f, 20f }; // meters
        /// <summary>
        /// UpdateScreen clamps this when reading it, so an out-of-range value set in the inspector
        /// still selects the nearest end of the array.
        /// </summary>
        public int CurrentRangeIndex = 0;
        /// <summary>
        /// This is both the full charge and the divisor for the displayed fraction. One second
        /// powered on costs one unit, so a full battery lasts this many seconds.
        /// </summary>
        public float BatteryLifeSeconds = 60f; // seconds
        /// <summary>
        /// While off, the battery gains this many battery-seconds per real second. At 10, an empty
        /// 60 s battery refills in about 6 s.
        /// </summary>
        public float RechargeRate = 10f; // per second

        [Header("Audio Ping")]
        public float PingInterval = 1f;
        private float _pingTimer = 0f;

        [Header("Radar Filtering")]
        public float MaxPingHeight = 2f; // meters above/below player

        [Header("Battery Blink")]
        [Range(0f, 1f)] public float LowBatteryThreshold = 0.25f;
        public Color LowBatteryColor = Color.red;
        public float BlinkSpeed = 4f;

        [Header("Enemy Floor Detection")]
        public float SameFloorHeightThreshold = 0.75f; // meters

        [Header("Detection")]
        public LayerMask SosigMask;
        public LayerMask WallMask;

        [Header("Radar Options")]
        [Tooltip("Hide pings that are off-screen. Turn off for debugging.")]
        public bool ClipToScreen = true;
        [Header("Debug")]
        public bool DebugLog = false;

        [Header("Runtime Tweaks")]
        [Tooltip("Flip vertical mapping if pings appear on the bottom.")]
        public bool InvertY = false;

        [Header("Forward Mapping")]
        [Tooltip("Invert the forward direction used to map world positions to the radar. Enable if the radar appears reversed.")]
        public bool InvertForward = true;

        [Header("Wall Detection / Visualization")]
        [Tooltip("Height (meters) to sample walls at. Use ~1.8 for full-height walls.")]
        public float WallSamplingHeight = 1.0f;
        [Tooltip("Use collider.bounds to estimate lateral width for the wall visual.")]
        public bool UseWallBoundsForWidth = true;
        [Tooltip("Minimum UI pixel width for wall rects. (Kept for compatibility; prefer WallMinWidthUnits)")]
        public float WallMinPixels = 6f;
        [Tooltip("Wall visual thickness in UI pixels (vertical thickness of the rect on the radar). (Kept for compatibility; prefer WallThicknessUnits)")]
        public float WallThicknessPixels = 6f;
        [Tooltip("Maximum lateral wall width to consider (meters) to avoid enormous bounds values.")]
        public float MaxWallWidthMeters = 3f;
        [Tooltip("Minimum vertical size (meters) required for a collider to be considered a wall.")]
        public float MinWallHeightMeters = 0.5f;

        [Tooltip("Minimum wall width in UI local units (same units as Screen.rect.width). Use this to avoid mixing pixels/units.")]
        public float WallMinWidthUnits = 0.005f;
        [Tooltip("Wall thickness in UI local units (vertical height of the rect).")]
        public float WallThicknessUnits = 0.005f;

        [Header("Filtering")]
        [Tooltip("If true, ignore the player's own colliders so the center dot doesn't appear.")]
        public bool IgnorePlayer = true;

        /// <summary>
        /// Entries whose transform was not hit this scan, or was destroyed, are removed together
        /// with their dot at the end of UpdateScreen.
        /// </summary>
        private Dictionary<Transform, GameObject> _pings = new Dictionary<Transform, GameObject>();
        /// <summary>
        /// Pruned the same way as _pings at the end of UpdateWalls.
        /// </summary>
        private Dictionary<Collider, GameObject> _wallRects = new Dictionary<Collider, GameObject>();
        private bool _isOn = false;
        private Color _batteryTextNormalColor;
        private Coroutine _blinkRoutine;
        private bool _isBlinking = false;
        /// <summary>
        /// Recomputed on every UpdateScreen call and read by Update right afterwards to decide on
        /// beeping.
        /// </summary>
        private bool _enemyOnSameFloor = false;

        /// <summary>
        /// Remaining charge in seconds of on time.
        /// </summary>
        private float _battery;
        /// <summary>
        /// Child sitting at the sensor's origin. Each scan it is re-rotated to a yaw-only heading,
        /// so projected positions ignore the device's pitch and roll.
        /// </summary>
        private Transform _direction_reference;

        public bool IsOn { get { return _isOn; } }

        protected void Start()
        {
            _battery = BatteryLifeSeconds;
            // The sensor starts switched off, so the screen starts hidden.
            if (Screen != null) Screen.gameObject.SetActive(false);
            if (BatteryText != null) _batteryTextNormalColor = BatteryText.color;


            //Create our direction reference object which we will use for position reflection and clipping.
            GameObject go = new GameObject("DirectionReference");
            // The zero local offset keeps its position equal to the sensor's. Only its rotation is
            // overwritten later, in UpdateScreen.
            _direction_reference = go.transform;
            _direction_reference.parent = transform;
            _direction_reference.localPosition = Vector3.zero;
            _direction_reference.localRotation = Quaternion.identity;

            // Missing references are only logged. Later methods return early on null instead of
            // failing.
            ValidateAssignments();
            UpdateUI();
        }



        private void Update()
        {
            if (_isOn)
            {
                _battery -= Time.deltaTime;
                // An empty battery forces power off and returns. No scan or beep runs this frame,
                // and TogglePowerOff refreshes the UI itself.
                if (_battery <= 0f)
                {
                    _battery = 0f;
                    TogglePowerOff();
                    return;
                }

                // The scan runs before the beep check so that _enemyOnSameFloor reflects this
                // frame's targets.
                UpdateScreen();

                // Ping beep on interval
                _pingTimer += Time.deltaTime;
                if (_pingTimer >= PingInterval && _enemyOnSameFloor)
                {
                    if (BeepAudio != null && !BeepAudio.mute && BeepAudio.clip != null)
                        BeepAudio.PlayOneShot(BeepAudio.clip);
                    // The timer reset sits outside the audio check, so a muted or clipless sensor
                    // still restarts its interval.
                    _pingTimer = 0f;
                }
            }
            else
            {
                // Recharge only runs while off.
                if (_battery < BatteryLifeSeconds) _battery += Time.deltaTime * RechargeRate;

                // Stop audio if off
                if (BeepAudio != null && BeepAudio.isPlaying) BeepAudio.Stop();
                // Keeping the timer at zero while off makes the first beep after power-on wait a
                // full interval.
                _pingTimer = 0f;
            }

            UpdateUI();
        }

        /// <summary>
        /// Requires Screen, the ping prefab and at least one range. Otherwise it returns before
        /// touching _enemyOnSameFloor, which keeps its last value.
        /// </summary>
        private void UpdateScreen()
        {
            if (Screen == null || PingDotPrefab == null) return;
            if (ScanningRanges == null || ScanningRanges.Length == 0) return;

            float range = ScanningRanges[Mathf.Clamp(CurrentRangeIndex, 0, ScanningRanges.Length - 1)];

            // Compute local half extents for clamping using Screen.rect (local units)
            float screenW = Screen.rect.width;
            float screenH = Screen.rect.height;
            float halfW = screenW * 0.5f;
            float halfH = screenH * 0.5f;

            if (DebugLog) Debug.Log($"Screen size (local): {screenW}x{screenH}");

            // Player floor reference (torso Y approximation)
            float playerFloorY = transform.position.y; // fallback
            if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Torso != null)
                playerFloorY = GM.CurrentPlayerBody.Torso.position.y + 0.3f; // add some height for the torso position to not be on the floor/center.

            // Example: torso at 1.2 gives a reference of 1.5. With MaxPingHeight 2, the band is
            // [0.5, 2.5].
            float minY = playerFloorY - MaxPingHeight * 0.5f;
            float maxY = playerFloorY + MaxPingHeight * 0.5f;

            // The sphere measures 3D distance from the sensor, so its radius limits vertical reach
            // as well as horizontal.
            Collider[] hits = Physics.OverlapSphere(transform.position, range, SosigMask, QueryTriggerInteraction.Ignore);
            if (DebugLog) Debug.Log($"Sosigs found by OverlapSphere: {hits.Length} (range {range})");

            HashSet<Transform> currentHits = new HashSet<Transform>();
            _enemyOnSameFloor = false;

            // orient the direction reference using the flattened forward
            Vector3 forward = InvertForward ? -transform.forward : transform.forward;
            Vector3 flatForward = Vector3.ProjectOnPlane(forward, Vector3.up);
            
            // When the device points straight up or down, the flattened vector is near zero and
            // LookRotation would have no usable direction, so world forward is used instead.
            if (flatForward.sqrMagnitude < 0.0001f) flatForward = Vector3.forward;
            _direction_reference.rotation = Quaternion.LookRotation(flatForward, Vector3.up);


            for (int i = 0; i < hits.Length; i++)
            {
                Collider col = hits[i];
                if (col == null) continue;

                // Skip any collider that belongs to the player's body (so the player doesn't register as a target)
                if (IgnorePlayer && GM.CurrentPlayerBody != null && col.transform.IsChildOf(GM.CurrentPlayerBody.transform))
                    continue;

                Transform t = col.transform;
                if (t == null) continue;

                float y = t.position.y;
                // The band test uses the collider transform's pivot height, not the collider
                // bounds.
                if (y < minY || y > maxY) continue; // skip different floors

                // Recorded before the ping is created or reused so the stale-ping pass below keeps
                // this entry.
                currentHits.Add(t);

                GameObject ping;
                // The null check also catches a dot that was destroyed elsewhere, causing it to be
                // recreated.
                if (!_pings.TryGetValue(t, out ping) || ping == null)
                {
                    ping = Instantiate(PingDotPrefab);
                    ConfigureRadarRect(ping, PingDotPrefab);
                    ping.name = "Ping_" + t.name;
                    _pings[t] = ping;
                }

                // flatten heights: map enemy into the reference's local XZ plane
                Vector3 local = _direction_reference.InverseTransformPoint(t.position);

                if (DebugLog) Debug.LogFormat("Projected for {0}: x={1:F3}, z={2:F3}, range={3:F3}", t.name, local.x, local.z, range);

                // Example: range 10, halfW 50, local.x 4 gives 4/10 × 50 = 20 units right of
                // centre.
                float pxLocal = (local.x / range) * halfW;
                float pyLocal = (local.z / range) * halfH;
                if (InvertY) pyLocal = -pyLocal;

                if (DebugLog) Debug.LogFormat("Mapped px/py for {0}: pxLocal={1:F3}, pyLocal={2:F3} (halfW={3:F3}, halfH={4:F3})", t.name, pxLocal, pyLocal, halfW, halfH);

                // Apply to RectTransform if available using anchored positions (UI-safe)
                RectTransform pingRT = ping.GetComponent<RectTransform>();
                if (pingRT != null)
                {
                    
                    // Anchors and pivot are forced to the centre every frame, so the anchored
                    // position is measured from the screen's middle.
                    pingRT.anchorMin = new Vector2(0.5f, 0.5f);
                    pingRT.anchorMax = new Vector2(0.5f, 0.5f);
                    pingRT.pivot = new Vector2(0.5f, 0.5f);

                    //Ensure sizeDelta computed (use prefab's size as fallback if needed)
                    try { LayoutRebuilder.ForceRebuildLayoutImmediate(pingRT); } catch { }
                    RectTransform prefabRT = PingDotPrefab.GetComponent<RectTransform>();
                    Vector2 pingSize = pingRT.rect.size;
                    // A zero-size rect falls back to the prefab's size, or to zero, in which case
                    // the dot is clamped by its centre only.
                    if (pingSize.sqrMagnitude <= 0.0001f) {
                        if (prefabRT != null && prefabRT.rect.size.sqrMagnitude > 0.0001f) pingSize = prefabRT.rect.size;
                        else pingSize = Vector2.zero;
                    }
                    Vector2 pingScale = new Vector2(Mathf.Abs(pingRT.localScale.x), Mathf.Abs(pingRT.localScale.y));
                    if (Mathf.Approximately(pingScale.x, 0f) || Mathf.Approximately(pingScale.y, 0f))
                    {
                        if (PingDotPrefab != null) pingScale = new Vector2(Mathf.Abs(PingDotPrefab.transform.localScale.x), Mathf.Abs(PingDotPrefab.transform.localScale.y));
                    }
                    // The clamp keeps the whole dot inside. With halfW 50 and a 10-unit dot at
                    // scale 1, x is limited to ±45.
                    Vector2 pingHalf = new Vector2(pingSize.x * 0.5f * pingScale.x, pingSize.y * 0.5f * pingScale.y);
                    float maxX = Mathf.Max(0f, halfW - pingHalf.x);
                    float limitY = Mathf.Max(0f, halfH - pingHalf.y);
                    float clampedX = Mathf.Clamp(pxLocal, -maxX, maxX);
                    float clampedY = Mathf.Clamp(pyLocal, -limitY, limitY);
                    if (clampedX != pxLocal || clampedY != pyLocal)
                    {
                        if (DebugLog) Debug.LogFormat("Clamped ping for {0} from ({1:F3},{2:F3}) to ({3:F3},{4:F3}) limits ({5:F3},{6:F3})",
                            t.name, pxLocal, pyLocal, clampedX, clampedY, maxX, limitY);
                    }

                    // The position uses the clamped values, but visibility below uses the
                    // unclamped ones.
                    pingRT.anchoredPosition = new Vector2(clampedX, clampedY);
                    // copy local transform of prefab so rotation/scale (including 90° Z) are preserved
                    pingRT.localRotation = PingDotPrefab.transform.localRotation;
                    // The prefab's scale is reapplied after measuring, so the next frame's
                    // measurement reads the prefab scale again.
                    pingRT.localScale = PingDotPrefab.transform.localScale;
                }
                else
                {
                    // fallback: legacy transform positioning but scaled by lossyScale
                    float outX = pxLocal * Mathf.Abs(Screen.lossyScale.x);
                    float outY = pyLocal * Mathf.Abs(Screen.lossyScale.y);
                    ping.transform.localPosition = new Vector3(outX, outY, 0f);
                    // preserve prefab transform on legacy path as well
                    ping.transform.localRotation = PingDotPrefab.transform.localRotation;
                    ping.transform.localScale = PingDotPrefab.transform.localScale;
                }

                // With ClipToScreen off, an out-of-range dot stays visible, pinned at the clamped
                // edge.
                bool pingVisible = Mathf.Abs(pxLocal) <= halfW && Mathf.Abs(pyLocal) <= halfH;
                ping.SetActive(ClipToScreen ? pingVisible : true);

                // Uses the same height and reference as the band. For example, a target 0.5 m from
                // the reference with a 0.75 threshold enables the beep.
                if (Mathf.Abs(y - playerFloorY) <= SameFloorHeightThreshold) _enemyOnSameFloor = true;
            }

            // Remove stale pings
            List<Transform> toRemove = new List<Transform>(_pings.Keys);
            for (int i = 0; i < toRemove.Count; i++)
            {
                Transform key = toRemove[i];
                // A destroyed transform compares equal to null, so its dot is removed along with
                // those not hit this scan.
                if (key == null || !currentHits.Contains(key))
                {
                    if (_pings[key] != null) Destroy(_pings[key]);
                    _pings.Remove(key);
                }
            }

            // Update walls (uses discovered wall colliders)
            UpdateWalls(range, minY, maxY, halfW, halfH);
        }

        /// <summary>
        /// Runs only when both the wall prefab and the screen exist. Otherwise existing wall rects
        /// are left as they are.
        /// </summary>
        private void UpdateWalls(float range, float yMin, float yMaxWorld, float halfW, float halfH)
        {
            if (WallRectPrefab == null || Screen == null) return;

            // Choose a sampling height (use player's torso-ish height if available)
            float samplingY = transform.position.y;
            if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Torso != null)
                samplingY = GM.CurrentPlayerBody.Torso.position.y + (WallSamplingHeight - 0.3f);

            // A separate sphere query on WallMask, with the same radius as the target query.
            Collider[] hits = Physics.OverlapSphere(transform.position, range, WallMask, QueryTriggerInteraction.Ignore);
            HashSet<Collider> current = new HashSet<Collider>();

            for (int i = 0; i < hits.Length; i++)
            {
                Collider col = hits[i];
                if (col == null) continue;

                // don't consider the player's own geometry
                if (IgnorePlayer && GM.CurrentPlayerBody != null && col.transform.IsChildOf(GM.CurrentPlayerBody.transform))
                    continue;

                Bounds b = col.bounds;
                float height = b.size.y;
                // must be tall enough to be a wall (not a small prop)
                if (height < MinWallHeightMeters) continue;

                // lateral width: use smaller of X/Z extents
                float width = Mathf.Min(b.extents.x, b.extents.z);
                if (width > MaxWallWidthMeters) {
                    // too wide on both axes to be a wall
                    continue;
                }

                // Sample a point for the wall probe: use an XZ of base.transform but sample height at samplingY
                Vector3 samplePoint = new Vector3(transform.position.x, samplingY, transform.position.z);
                Vector3 closest = col.ClosestPoint(samplePoint);

                // skip if outside vertical band (floor filter)
                if (closest.y < yMin || closest.y > yMaxWorld) continue;

                // ensure it's horizontally within range
                Vector3 horizDiff = closest - transform.position;
                horizDiff.y = 0f;
                if (horizDiff.magnitude > range) continue;

                current.Add(col);

                GameObject rect;
                if (!_wallRects.TryGetValue(col, out rect) || rect == null)
                {
                    rect = Instantiate(WallRectPrefab);
                    ConfigureRadarRect(rect, WallRectPrefab);
                    rect.name = "Wall_" + col.name;
                    _wallRects[col] = rect;
                }

                // Project closest point into reference local space
                Vector3 local = _direction_reference.InverseTransformPoint(closest);
                // The Max call keeps a zero range from dividing by zero.
                float pxLocal = (local.x / Mathf.Max(range, 0.0001f)) * halfW;
                float pyLocal = (local.z / Mathf.Max(range, 0.0001f)) * halfH;
                if (InvertY) pyLocal = -pyLocal;

                // Estimate lateral width in local units (meters -> local units)
                float localWidthMeters = 0.5f; // fallback
                if (UseWallBoundsForWidth)
                {
                    // compute the maximum lateral span on local X (reference right/left)
                    Vector3 c = b.center;
                    Vector3 e = b.extents;
                    // The eight world-space corners of the collider's axis-aligned bounds.
                    Vector3[] corners = new Vector3[8] {
                        new Vector3(c.x + e.x, c.y + e.y, c.z + e.z),
                        new Vector3(c.x + e.x, c.y + e.y, c.z - e.z),
                        new Vector3(c.x + e.x, c.y - e.y, c.z + e.z),
                        new Vector3(c.x + e.x, c.y - e.y, c.z - e.z),
                        new Vector3(c.x - e.x, c.y + e.y, c.z + e.z),
                        new Vector3(c.x - e.x, c.y + e.y, c.z - e.z),
                        new Vector3(c.x - e.x, c.y - e.y, c.z + e.z),
                        new Vector3(c.x - e.x, c.y - e.y, c.z - e.z)
                    };
                    // Each corner is projected onto the reference's right axis, and the spread is
                    // the width as seen across the radar. A box 4 m long in world X gives about 4
                    // when facing world +Z, and about 0.2 after turning 90°.
                    float minLocalX = float.MaxValue, maxLocalX = float.MinValue;
                    for (int c_i = 0; c_i < corners.Length; c_i++)
                    {
                        Vector3 lc = _direction_reference.InverseTransformPoint(corners[c_i]);
                        if (lc.x < minLocalX) minLocalX = lc.x;
                        if (lc.x > maxLocalX) maxLocalX = lc.x;
                    }
                    localWidthMeters = Mathf.Abs(maxLocalX - minLocalX);
                }
                else
                {
                    localWidthMeters = 0.5f;
                }

                // The width is kept between 0.01 m and MaxWallWidthMeters before conversion.
                localWidthMeters = Mathf.Clamp(localWidthMeters, 0.01f, MaxWallWidthMeters);

                // Convert meters -> local UI units by multiplying by halfW/range (consistent with pxLocal mapping)
                float widthPx_local = (localWidthMeters / Mathf.Max(range, 0.0001f)) * halfW;

                // enforce minimum/maximum width in the local UI units to avoid mixing units
                float minWidthUnits = Mathf.Max(WallMinWidthUnits, Mathf.Abs(widthPx_local));
                float maxWidthUnits = halfW * 2f;
                // The width is capped just under the full screen width (99.999 for halfW 50),
                // unless WallMinWidthUnits is itself larger.
                minWidthUnits = Mathf.Min(minWidthUnits, Mathf.Max(WallMinWidthUnits, maxWidthUnits - 0.001f));

                RectTransform rt = rect.GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    rt.pivot = new Vector2(0.5f, 0.5f);

                    // Clamp anchored position to the radar's half extents.
                    float clampedX = Mathf.Clamp(pxLocal, (-halfW), halfW);
                    float clampedY = Mathf.Clamp(pyLocal, (-halfH), halfH);
                    rt.anchoredPosition = new Vector2(clampedX, clampedY);


                    // Size in the same local UI units as the anchored positions
                    rt.sizeDelta = new Vector2(minWidthUnits, WallThicknessUnits);
                    // preserve prefab orientation and scale (which may include 90° Z rotation on the prefab)
                    rt.localRotation = WallRectPrefab.transform.localRotation;
                    rt.localScale = WallRectPrefab.transform.localScale;
                }
                else
                {
                    // Fallback: use local position scaled by lossyScale (won't respect clipping)
                    float outX = pxLocal * Mathf.Abs(Screen.lossyScale.x);
                    float outY = pyLocal * Mathf.Abs(Screen.lossyScale.y);
                    rect.transform.localPosition = new Vector3(outX, outY, 0f);
                    // preserve prefab orientation and scale on the legacy path as well
                    rect.transform.localRotation = WallRectPrefab.transform.localRotation;
                    rect.transform.localScale = WallRectPrefab.transform.localScale;
                }

                // As with pings, the unclamped position decides visibility.
                bool visible = Mathf.Abs(pxLocal) <= halfW && Mathf.Abs(pyLocal) <= halfH;
                rect.SetActive(ClipToScreen ? visible : true);

            }

            // remove stale wall rects
            List<Collider> toRemove = new List<Collider>(_wallRects.Keys);
            for (int i = 0; i < toRemove.Count; i++)
            {
                Collider k = toRemove[i];
                if (k == null || !current.Contains(k))
                {
                    if (_wallRects[k] != null) Destroy(_wallRects[k]);
                    _wallRects.Remove(k);
                }
            }
        }

        // Ensure instantiated ping/wall objects participate in the UI layout (anchored, parented to Screen)
        private void ConfigureRadarRect(GameObject go, GameObject referencePrefab)
        {
            if (Screen == null || go == null) return;

            go.transform.SetParent(Screen, false);

            // Ignore layout so LayoutGroups don't override our anchoredPosition
            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            le.ignoreLayout = true;

            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = Vector2.zero;
            }

            // copy local transform data from reference prefab so rotation/scale are preserved
            go.transform.localRotation = referencePrefab != null ? referencePrefab.transform.localRotation : Quaternion.identity;
            go.transform.localScale = referencePrefab != null ? referencePrefab.transform.localScale : Vector3.one;
        }

        /// <summary>
        /// Used when the battery empties. Markers stay in their dictionaries under the hidden
        /// screen and are reused or pruned on the next scan.
        /// </summary>
        private void TogglePowerOff()
        {
            _isOn = false;
            if (Screen != null) Screen.gameObject.SetActive(false);
            UpdateUI();
        }

        /// <summary>
        /// Only logs: a missing wall prefab is a warning because UpdateWalls simply skips walls.
        /// </summary>
        private void ValidateAssignments()
        {
            if (PingDotPrefab == null) Debug.LogError("PingDotPrefab is not assigned!");
            if (WallRectPrefab == null) Debug.LogWarning("WallRectPrefab is not assigned!");
            if (Screen == null) Debug.LogError("Screen RectTransform is not assigned!");
        }

        private void UpdateUI()
        {
            // The guard keeps a zero or negative life from dividing. Example: 45 of 60 gives 0.75,
            // shown as 75%.
            float frac = BatteryLifeSeconds > 0f ? _battery / BatteryLifeSeconds : 0f;
            if (BatteryBar != null) BatteryBar.fillAmount = frac;
            if (BatteryText != null) BatteryText.text = Mathf.RoundToInt(frac * 100f) + "%";
        }

        /// <summary>
        /// Update checks this mute flag before each beep, so muting suppresses future beeps without
        /// changing the timer logic.
        /// </summary>
        public void ToggleAudio()
        {
            if (BeepAudio != null)
                BeepAudio.mute = !BeepAudio.mute;
        }

        public void TogglePower()
        {
            // Toggle power
            if (_isOn)
            {
                // Turning OFF: no battery requirement
                _isOn = false;
            }
            else
            {
                // Turning ON: require battery to already be above zero
                _isOn = _battery > 0f;
            }

            if (Screen != null) Screen.gameObject.SetActive(_isOn);
            UpdateUI();
        }

        public void IncreaseRange()
        {
            if (ScanningRanges == null || ScanningRanges.Length == 0) return;
            // Stepping stops at the ends with no wrap-around. Ranges run from index 0 up to
            // Length-1.
            CurrentRangeIndex = Mathf.Min(ScanningRanges.Length - 1, CurrentRangeIndex + 1);
        }

        public void DecreaseRange()
        {
            if (ScanningRanges == null || ScanningRanges.Length == 0) return;
            CurrentRangeIndex = Mathf.Max(0, CurrentRangeIndex - 1);
        }
    }
}
