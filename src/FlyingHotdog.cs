/*
 * Spawns and flies a flock of hotdogs. A spawner instance waits, clones the prefab several times
 * at clear points near itself, then destroys itself. Each clone climbs straight to a height chosen
 * by raycasts against GeometryMask, then wanders in random, smoothly blended directions. All
 * movement goes through a kinematic Rigidbody that coroutines move once per physics step, and
 * FlyRoutine has to finish its climb before FlockFlyRoutine starts. Wing flapping runs separately
 * every frame and only rotates the wing transforms about their stored starting rotations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

public class FlyingHotdog : MonoBehaviour
{
    [Header("Flock Settings")]
    [Tooltip("Prefab of the hotdog to spawn.")]
    public GameObject hotdogPrefab;

    [Tooltip("Seconds to wait before the hotdog starts flying.")]
    public float waitTime = 2f;

    [Header("Speed Settings")]
    [Tooltip("Minimum speed the hotdog can fly.")]
    public float minFlySpeed = 3f;
    [Tooltip("Maximum speed the hotdog can fly.")]
    public float maxFlySpeed = 7f;

    [Tooltip("How often the hotdog changes direction (seconds).")]
    public float directionChangeInterval = 1f;
    [Tooltip("How much the hotdog can move up or down per direction change.")]
    public float verticalVariance = 2f;
    [Tooltip("How quickly the hotdog turns toward its new direction. Higher = snappier.")]
    public float turnSpeed = 1.2f;

    [Tooltip("Minimum number of hotdogs in a flock.")]
    public int minFlockSize = 3;
    [Tooltip("Maximum number of hotdogs in a flock.")]
    public int maxFlockSize = 8;
    [Tooltip("Spawn radius for flock members.")]
    public float flockRadius = 2f;

    /// <summary>
    /// These bounds are absolute world Y values, not heights above ground: FlockFlyRoutine clamps
    /// every step into them, and ComputeTargetHeight clamps its result into them.
    /// </summary>
    [Tooltip("Minimum flying height (Y axis).")]
    public float minFlyHeight = 15f;
    [Tooltip("Maximum flying height (Y axis).")]
    public float maxFlyHeight = 25f;

    /// <summary>
    /// Cleared on every clone by SpawnFlockWithDelay, so only the placed object spawns, and a
    /// spawner never flies itself.
    /// </summary>
    [Tooltip("If true, this object is a flock spawner.")]
    public bool isSpawner = true;
    [Tooltip("Delay before spawning the rest of the flock (seconds).")]
    public float flockSpawnDelay = 1f;

    [Header("Wing Flapping")]
    [Tooltip("Left wing mesh transform.")]
    public Transform leftWing;
    [Tooltip("Right wing mesh transform.")]
    public Transform rightWing;
    [Tooltip("Axis to rotate wings around.")]
    public FlapAxis flapAxis = FlapAxis.Z;
    public enum FlapAxis { X, Y, Z }
    [Tooltip("Maximum angle (degrees) for wing flap (from center to top/bottom).")]
    public float flapAngle = 45f;
    [Tooltip("Flap speed in cycles per second.")]
    public float flapSpeed = 2f;

    /// <summary>
    /// Wing rotations are captured in Start, and each flap is applied on top of them, so flapping
    /// never accumulates drift.
    /// </summary>
    private Quaternion leftWingBaseRot;
    private Quaternion rightWingBaseRot;
    /// <summary>
    /// Flap phase in radians; it grows without bound and is only fed to Mathf.Sin.
    /// </summary>
    private float wingFlapTime = 0f;

    [Header("Geometry / Raycast")]
    [Tooltip("Layers considered world geometry for ceiling/ground detection and spawn overlap checks.\nDefault = Everything. Set this to the world geometry layer(s) to avoid hitting sky, triggers, or NPC layers.")]
    public LayerMask GeometryMask = ~0;

    private Rigidbody rb;
    /// <summary>
    /// flyDirection is the unit heading actually moved along, and targetDirection is what it turns
    /// toward.
    /// </summary>
    private Vector3 flyDirection;
    private Vector3 targetDirection;
    private float currentFlySpeed;
    /// <summary>
    /// Speed blend factor, reset to 0 at each direction change and rising to 1 over
    /// directionChangeInterval.
    /// </summary>
    private float velocityLerp = 0f;
    private bool isFlying = false;
    private float targetFlyHeight;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
        }
        // Kinematic with no gravity, so the body goes only where MovePosition puts it, and forces
        // or collisions don't push it.
        rb.useGravity = false;
        rb.isKinematic = true;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic; // smoother for fast objects
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.WakeUp();

        if (leftWing != null) leftWingBaseRot = leftWing.localRotation;
        if (rightWing != null) rightWingBaseRot = rightWing.localRotation;

        // A spawner with no prefab falls through to the else branch and flies as an ordinary
        // hotdog.
        if (isSpawner && hotdogPrefab != null)
        {
            StartCoroutine(SpawnFlockWithDelay());
        }
        else
        {
            currentFlySpeed = minFlySpeed;
            // Determine/compute a flying target height factoring geometry
            targetFlyHeight = ComputeTargetHeight(transform.position);
            SetInitialDirection();
            // Starting heading equals the target, so the first Slerp has nothing to turn.
            flyDirection = targetDirection;
            StartCoroutine(FlyRoutine());
        }
    }

    private void Update()
    {
        AnimateWings();
    }

    private void AnimateWings()
    {
        if (leftWing == null && rightWing == null) return;
        // One cycle is 2π radians, so with flapSpeed 2 the phase covers 4π a second, which is two
        // full up-down flaps.
        wingFlapTime += Time.deltaTime * flapSpeed * 2f * Mathf.PI;

        float angle = Mathf.Sin(wingFlapTime) * flapAngle;

        float leftRotAngle = angle;
        // The right wing gets the negated angle so the wings mirror each other; with flapAngle 45,
        // each swings between -45 and +45 degrees.
        float rightRotAngle = -angle;

        // Choose rotation axis
        Vector3 axis = Vector3.forward;
        switch (flapAxis)
        {
            case FlapAxis.X: axis = Vector3.right; break;
            case FlapAxis.Y: axis = Vector3.up; break;
            case FlapAxis.Z: axis = Vector3.forward; break;
        }

        if (leftWing != null)
            leftWing.localRotation = leftWingBaseRot * Quaternion.AngleAxis(leftRotAngle, axis);
        if (rightWing != null)
            rightWing.localRotation = rightWingBaseRot * Quaternion.AngleAxis(rightRotAngle, axis);
    }

    IEnumerator SpawnFlockWithDelay()
    {
        yield return new WaitForSeconds(flockSpawnDelay);
        // The int overload of Random.Range excludes its upper bound, hence the +1: the defaults
        // give 3 to 8 hotdogs.
        int flockSize = Random.Range(minFlockSize, maxFlockSize + 1);
        for (int i = 0; i < flockSize; i++)
        {
            Vector3 offset = Random.insideUnitSphere * flockRadius;
            Vector3 spawnPos = transform.position + offset;
            // Resolve spawn position against world geometry and player body
            spawnPos = ResolveSpawnPosition(spawnPos, 8, 0.2f);
            // Before this, the spawn spot is nudged out of non-player geometry with up to 8 checks
            // and 0.2 steps.
            GameObject hotdog = Instantiate(hotdogPrefab, spawnPos, Quaternion.identity);
            hotdog.SetActive(true);
            // Make sure new instance isn't spawner
            var clone = hotdog.GetComponent<FlyingHotdog>();
            if (clone != null)
            {
                // Cleared before the clone's Start runs on a later frame; otherwise the clone
                // would spawn a flock of its own.
                clone.isSpawner = false;
                // Place the target at a height estimated from geometry
                clone.targetFlyHeight = clone.ComputeTargetHeight(spawnPos);
            }
        }
        // The spawner removes itself once every clone exists, so it never reaches FlyRoutine.
        Destroy(gameObject);
    }

    /// <summary>
    /// Takeoff: after waitTime the hotdog moves straight up or down, keeping x and z, until it is
    /// within 0.1 of targetFlyHeight.
    /// </summary>
    IEnumerator FlyRoutine()
    {
        yield return new WaitForSeconds(waitTime);
        while (Mathf.Abs(transform.position.y - targetFlyHeight) > 0.1f)
        {
            float dt = Time.fixedDeltaTime;
            Vector3 currentPos = rb.position;
            // Always the midpoint of the speed range: the defaults give 5 units/s, which is 0.1
            // per physics step of 0.02 s.
            float flySpeed = Mathf.Lerp(minFlySpeed, maxFlySpeed, 0.5f);
            // Move up/down toward the precomputed target height
            float newY = Mathf.MoveTowards(currentPos.y, targetFlyHeight, flySpeed * dt);
            Vector3 newPos = new Vector3(currentPos.x, newY, currentPos.z);

            if (rb == null) rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.MovePosition(newPos);
            }
            yield return new WaitForFixedUpdate();
        }

        // After takeoff, start flying in random directions and speeds
        isFlying = true;
        // Wandering starts only once the climb loop ends.
        StartCoroutine(FlockFlyRoutine());
    }

    /// <summary>
    /// Runs forever. Each round picks a new direction and speed, then blends toward them over
    /// directionChangeInterval seconds of physics steps.
    /// </summary>
    IEnumerator FlockFlyRoutine()
    {
        if (rb == null) rb = GetComponent<Rigidbody>();
        if (rb == null) yield break;
        while (true)
        {
            // Pick new target direction and speed
            SetTargetDirection();
            float targetSpeed = Random.Range(minFlySpeed, maxFlySpeed);
            float timer = 0f;
            velocityLerp = 0f;
            while (timer < directionChangeInterval)
            {
                float dt = Time.fixedDeltaTime;
                // Interpolate between directions
                velocityLerp += dt / directionChangeInterval;
                // velocityLerp rises by dt/interval each step and serves as the lerp factor
                // against the already-blended speed, so the speed reaches targetSpeed exactly when
                // the factor hits 1 at the end of the interval; with interval 1 and dt 0.02, the
                // factors run 0.02, 0.04, and so on.
                currentFlySpeed = Mathf.Lerp(currentFlySpeed, targetSpeed, velocityLerp);
                // Each step the Slerp covers dt*turnSpeed of the remaining angle, 0.024 with the
                // defaults, so after a 1 s interval the turn is only about 70% complete.
                flyDirection = Vector3.Slerp(flyDirection, targetDirection, dt * turnSpeed).normalized;
                Vector3 move = flyDirection * currentFlySpeed * dt;
                // Y is clamped after the move, so a heading that points past the height limits
                // slides along them instead.
                Vector3 newPos = rb.position + move;
                // Keep within height limits
                newPos.y = Mathf.Clamp(newPos.y, minFlyHeight, maxFlyHeight);
                // Collision check: if originating path intersects geometry, reflect direction
                RaycastHit hit;
                // The ray looks one step plus 0.5 ahead from the current position.
                if (Physics.Raycast(rb.position, flyDirection, out hit, move.magnitude + 0.5f, GeometryMask.value, QueryTriggerInteraction.Ignore))
                {
                    // reflect the direction off surface
                    Vector3 reflected = Vector3.Reflect(flyDirection, hit.normal).normalized;
                    // small random perturbation to avoid infinite bouncing in corners
                    float jitter = Random.Range(-45f, 45f);
                    // Rotating about the surface normal leaves the reflected heading's normal
                    // component unchanged, so the jittered heading still points away from the
                    // surface.
                    Quaternion q = Quaternion.AngleAxis(jitter, hit.normal);
                    flyDirection = (q * reflected).normalized;
                    // targetDirection is overwritten too, so the remaining Slerp steps in this
                    // interval don't turn back into the surface.
                    targetDirection = flyDirection;
                }
                if (rb == null) rb = GetComponent<Rigidbody>();
                if (rb != null) rb.MovePosition(newPos);
                timer += dt;
                yield return new WaitForFixedUpdate();
            }
        }
    }

    void SetInitialDirection()
    {
        // Fly in random horizontal direction
        Vector2 rand2D = Random.insideUnitCircle.normalized * 0.5f;
        // The second normalize undoes the 0.5 scale, giving a unit horizontal heading.
        targetDirection = new Vector3(rand2D.x, 0, rand2D.y).normalized;
    }

    void SetTargetDirection()
    {
        Vector2 rand2DRaw = Random.insideUnitCircle.normalized;
        // yOffset is a delta from current position; positive means up.
        float yOffset = Random.Range(-verticalVariance, verticalVariance);
        // The vertical part is limited so the aim stays inside the height band: at y 24 with max
        // 25, an offset of +2 becomes a delta of 1, and (x,1,z) with unit x,z normalizes to about
        // 45 degrees up.
        float yDelta = Mathf.Clamp(transform.position.y + yOffset, minFlyHeight, maxFlyHeight) - transform.position.y;
        targetDirection = new Vector3(rand2DRaw.x, yDelta, rand2DRaw.y).normalized;
    }

    // Compute a reasonable target height based on raycasting and geometry.
    public float ComputeTargetHeight(Vector3 pos)
    {
        // Picks a takeoff height in three tiers: just under a downward-facing ceiling; otherwise
        // the highest ground hit plus the middle of the range; otherwise the player's head plus
        // minFlyHeight. Each result is clamped to the absolute band.
        float minH = minFlyHeight;
        float maxH = maxFlyHeight;
        int mask = GeometryMask.value;

        // 1) If there's a ceiling above within our flying range, fly just under it
        RaycastHit hit;
        // The ceiling ray starts 2 above pos and reaches the band's span plus 2, which is 12 with
        // the defaults and never less than 2.
        float upCheckDist = Mathf.Max(2f, maxH - minH + 2f);
        Vector3 upOrigin = pos + Vector3.up * 2f;
        if (Physics.Raycast(upOrigin, Vector3.up, out hit, upCheckDist, mask, QueryTriggerInteraction.Ignore))
        {
            // If we hit something above within our altitude range and it's a reasonable surface (not sky/trigger), target slightly below it
            if (hit.point.y > pos.y + 0.5f && hit.normal.y < -0.3f)
            {
                // Only surfaces above pos that face mostly downward count: a ceiling at 20 gives
                // 19, and one at 10 gives 9, clamped up to 15.
                float ceilingTarget = hit.point.y - 1f;
                return Mathf.Clamp(ceilingTarget, minH, maxH);
            }
        }

        // 2) Terrain / ground: raycast multiple points from above and pick robust candidates
        float bestGroundY = float.NegativeInfinity;
        bool found = false;
        // Five downward rays start maxFlyHeight+2 above pos, in a plus shape 0.5 apart along this
        // object's own axes, and each is long enough to reach 4 below pos.
        float origOffset = maxH + 2f;
        Vector3[] origins = new Vector3[]
        {
            pos + Vector3.up * origOffset,
            pos + Vector3.up * origOffset + transform.right * 0.5f,
            pos + Vector3.up * origOffset - transform.right * 0.5f,
            pos + Vector3.up * origOffset + transform.forward * 0.5f,
            pos + Vector3.up * origOffset - transform.forward * 0.5f
        };
        foreach (var rayO in origins)
        {
            RaycastHit groundHit;
            if (Physics.Raycast(rayO, Vector3.down, out groundHit, origOffset + 4f, mask, QueryTriggerInteraction.Ignore))
            {
                // ignore possible sky hits which are often very low y or far
                if (groundHit.point.y < (pos.y - 200f))
                    continue;
                // The highest surviving hit wins, so a ledge or roof beside the centre point
                // raises the result.
                if (groundHit.point.y > bestGroundY)
                {
                    bestGroundY = groundHit.point.y;
                    found = true;
                }
            }
        }

        if (found)
        {
            // Compute target as ground + a reasonable ambient height, inside min/max range
            float desired = bestGroundY + Mathf.Clamp((minH + maxH) * 0.5f, minH, maxH);
            // For a valid band the clamp on the midpoint does nothing: ground 0 gives 20, ground 3
            // gives 23, and ground 8 gives 28, clamped to 25.
            desired = Mathf.Clamp(desired, minH, maxH);
            return desired;
        }

        // 3) Fallback: use player's head height when available, else use provided min/max
        if (FistVR.GM.CurrentPlayerBody != null && FistVR.GM.CurrentPlayerBody.Head != null)
        {
            float playerHeadY = FistVR.GM.CurrentPlayerBody.Head.position.y;
            // Clamp(minH, minH, maxH) is just minH for a valid band, so a head at 1.7 gives 16.7.
            float fromHead = playerHeadY + Mathf.Clamp(minH, minH, maxH);
            return Mathf.Clamp(fromHead, minH, maxH);
        }

        // Final fallback: keep current Y clipped to range
        float clampedY = Mathf.Clamp(pos.y, minH, maxH);
        if (clampedY < minH || clampedY > maxH) clampedY = Mathf.Lerp(minH, maxH, 0.5f);
        return clampedY;
    }

    // Resolve spawn position to avoid being inside geometry (or colliding with player body).
    private Vector3 ResolveSpawnPosition(Vector3 desired, int maxAttempts = 12, float stepUp = 0.25f)
    {
        // Tests a 0.25 sphere at the spot and raises it a little more on each attempt until
        // nothing but triggers or the player's own colliders overlaps it. If every attempt fails,
        // a long ray places the spot minFlyHeight above the ground.
        Vector3 trial = desired;
        float radius = 0.25f; // small sphere for checking, not very large; adapt as needed
        int mask = GeometryMask.value;
        for (int attempt = 0; attempt < maxAttempts; attempt++)
        {
            Collider[] overlaps = Physics.OverlapSphere(trial, radius, mask, QueryTriggerInteraction.Ignore);
            bool blocked = false;
            for (int i = 0; i < overlaps.Length; i++)
            {
                var c = overlaps[i];
                if (c == null) continue;
                // ignore triggers
                if (c.isTrigger) continue;
                // ignore player body colliders
                if (FistVR.GM.CurrentPlayerBody != null && c.transform.IsChildOf(FistVR.GM.CurrentPlayerBody.transform)) continue;
                // if it hits world geometry or something else, we consider it bad
                blocked = true;
                // One blocking collider is enough to reject this trial.
                break;
            }

            if (!blocked)
            {
                return trial; // Not inside; we're OK
            }

            // Nudge upward and retry
            float tryElevate = stepUp * (1f + attempt * 0.25f);
            // The step grows by a quarter of stepUp each attempt: with stepUp 0.2 and 8 attempts
            // the steps are 0.2, 0.25 … 0.55, 3.0 in total, though the position after the last
            // step is never tested.
            trial += Vector3.up * tryElevate;
        }

        // As a last resort, find a ground hit and set to ambient fly height above it
        RaycastHit hit;
        Vector3 longOrigin = desired + Vector3.up * (maxFlyHeight + 5f);
        // The ray starts maxFlyHeight+5 above the original spot and is maxFlyHeight+20 long, so it
        // reaches 15 below that spot.
        if (Physics.Raycast(longOrigin, Vector3.down, out hit, maxFlyHeight + 20f, mask, QueryTriggerInteraction.Ignore))
        {
            float ground = hit.point.y;
            float minH = minFlyHeight;
            float maxH = maxFlyHeight;
            // Keeps the desired x and z; with the defaults, ground at 2 gives 17.
            float fallbackY = ground + Mathf.Clamp(minH, minH, maxH);
            return new Vector3(desired.x, Mathf.Clamp(fallbackY, minH, maxH), desired.z);
        }

        // If all else fails, just return the desired position
        return desired;
    }
}
