/*
 * Turns a thrown prop into a returning boomerang by applying its own forces in FixedUpdate. A
 * change from held to released faster than minThrowSpeed arms the flight and records the hand that
 * threw it. From then on FixedUpdate adds lift and spin, curves sideways for outboundDuration
 * seconds, then steers back toward that hand's palm, slowing and vibrating the hand inside
 * hapticRadius. A catch comes from reaching pickupRadius or from OnCollisionEnter touching the
 * player, and goes through ExecuteCatch. Every exit path (catch, stall, timeout or obstacle hit)
 * goes through ResetFlightState, which clears the shared flight fields and restores the drag
 * values cached in Awake.
 */
using FistVR;
using UnityEngine;

[RequireComponent(typeof(FVRPhysicalObject))]
public class Boomerang : MonoBehaviour
{
    private Rigidbody _rb;
    private FVRPhysicalObject _phys;
    /// <summary>
    /// Updated on every step while held, so at release it still names the hand that let go.
    /// </summary>
    private FVRViveHand _lastHoldingHand;
    /// <summary>
    /// Set only when a flight is armed and cleared by ResetFlightState; when null, grip checks
    /// return false and the return target falls back to the headset.
    /// </summary>
    private FVRViveHand _throwingHand;

    // State tracking
    private bool _wasHeldLastFrame = false;
    private bool _isFlying = false;
    private float _flightTimer = 0f;
    /// <summary>
    /// Release speed, kept fixed for the whole flight as the reference for the glide slowdown, the
    /// return steering and the 1.2× speed cap.
    /// </summary>
    private float _currentSpeed = 0f;
    /// <summary>
    /// True for a right-hand throw, which curves to the left of travel; a left-hand throw curves
    /// right.
    /// </summary>
    private bool _isCurvingLeft = true;

    [Header("Aerodynamic Flight")]
    [Tooltip("Continuous angular velocity applied around the local upward spin axis.")]
    public float spinRate = 120f;

    [Tooltip("Horizontal curving strength that defines the radius of the circular flight path.")]
    public float turnRate = 1.2f;

    [Tooltip("Multiplier counteracting gravity during flight based on forward speed.")]
    public float liftFactor = 1f;

    [Tooltip("Minimum release speed required to trigger the returning flight arc.")]
    public float minThrowSpeed = 1.8f;

    [Tooltip("Minimum airborne speed below which aerodynamic forces disarm.")]
    public float minAirborneSpeed = 1.5f;

    [Tooltip("Duration in seconds the boomerang travels outward before beginning its return.")]
    public float outboundDuration = 2.0f;

    [Tooltip("Duration in seconds over which the flight path smoothly transitions into the return heading.")]
    public float returnBlendTime = 1.2f;

    [Header("Homing & Return")]
    [Tooltip("Rate at which the velocity vector steers toward the throwing hand during the return phase.")]
    public float homingSteerRate = 3.0f;

    [Tooltip("Maximum flight duration before aerodynamic forces reset.")]
    public float maxLifetime = 10.0f;

    [Tooltip("Radius around the throwing palm where the catch will snap into your hand.")]
    public float pickupRadius = 0.75f;

    [Tooltip("Radius around the hand where proximity haptic vibration begins.")]
    public float hapticRadius = 3.5f;

    [Tooltip("Target speed to decelerate to when entering the terminal catch zone.")]
    public float glideCatchSpeed = 3.0f;

    [Header("Catching & Feedback")]
    [Tooltip("Optional audio event played when successfully catching the boomerang.")]
    public AudioEvent CatchSound;

    [Tooltip("If true, you must hold grip or trigger to catch; if false, it snaps automatically.")]
    public bool requireHoldToCatch = true;

    [Tooltip("Disarms returning flight dynamics if a solid obstacle is struck.")]
    public bool disarmOnCollision = true;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    // Cached drag presets to restore after flight
    private float _origDrag = 0f;
    private float _origAngularDrag = 0.05f;

    public void Awake()
    {
        _phys = GetComponent<FVRPhysicalObject>();
        if (_phys != null && _phys.RootRigidbody != null)
        {
            _rb = _phys.RootRigidbody;
        }
        else
        {
            _rb = GetComponent<Rigidbody>();
        }

        if (_rb != null)
        {
            // Continuous collision keeps a fast boomerang from passing through thin colliders
            // between steps, and the angular velocity limit of at least 250 rad/s leaves room for
            // the 120 rad/s throw spin.
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            _rb.maxAngularVelocity = Mathf.Max(_rb.maxAngularVelocity, 250f);
            // These cached values are what ResetFlightState puts back after each flight.
            _origDrag = _rb.drag;
            _origAngularDrag = _rb.angularDrag;
        }
    }

    public void FixedUpdate()
    {
        if (_phys == null) return;

        // If Awake found no rigidbody, it is taken from RootRigidbody once that exists, and each
        // step is skipped until then.
        if (_rb == null)
        {
            if (_phys.RootRigidbody != null)
            {
                _rb = _phys.RootRigidbody;
                _origDrag = _rb.drag;
                _origAngularDrag = _rb.angularDrag;
            }
            else
            {
                return;
            }
        }

        bool isHeldNow = _phys.IsHeld;

        // Capture latest holding hand
        if (isHeldNow)
        {
            _lastHoldingHand = _phys.m_hand;
        }

        // Detect Throw Release
        if (_wasHeldLastFrame && !isHeldNow)
        {
            // Runs only on the step where the object goes from held to not held; with default
            // settings a release at 1.8 m/s or more arms the flight, and anything slower resets
            // it.
            float releaseSpeed = _rb.velocity.magnitude;
            if (releaseSpeed >= minThrowSpeed)
            {
                _isFlying = true;
                _flightTimer = 0f;
                _currentSpeed = releaseSpeed;
                _throwingHand = _lastHoldingHand;

                // Determine curve direction based on throwing hand handedness
                if (_throwingHand != null)
                {
                    // The right hand sets curving left; with no recorded hand the flight also
                    // curves left.
                    _isCurvingLeft = _throwingHand.IsThisTheRightHand;
                }
                else
                {
                    _isCurvingLeft = true;
                }

                // Reduce Unity drag to let our custom aerodynamics drive flight
                _rb.drag = 0.02f;
                _rb.angularDrag = 0.01f;

                // Apply initial spin around the local up axis
                _rb.AddTorque(transform.up * spinRate, ForceMode.VelocityChange);

                if (EnableDebugLogging)
                    Debug.Log($"[Boomerang] Throw initiated at speed: {releaseSpeed}");
            }
            else
            {
                // This warning is logged on every slow release, whether or not EnableDebugLogging
                // is set.
                Debug.LogWarning($"[Boomerang] Throw release speed ({releaseSpeed:F2} m/s) was below minThrowSpeed ({minThrowSpeed:F2} m/s). Flight not armed.");
                ResetFlightState();
            }
        }

        // Must be stored before the early return below, otherwise it would stop updating whenever
        // no flight is active and later releases would be missed.
        _wasHeldLastFrame = isHeldNow;

        // Core Flight Phases
        if (!_isFlying || isHeldNow) return;

        // The timer advances only while flying and not held, so grabbing the boomerang mid-air
        // pauses its phases until the next release re-arms or resets it.
        _flightTimer += Time.fixedDeltaTime;

        Vector3 currentVelocity = _rb.velocity;
        // Low speed disarms only after the outbound phase, so a slow moment early in the arc does
        // not end the flight; maxLifetime (10 s by default) ends it regardless of speed.
        float speed = currentVelocity.magnitude;

        // Disarm checks
        if (speed < minAirborneSpeed && _flightTimer > outboundDuration)
        {
            if (EnableDebugLogging) Debug.Log($"[Boomerang] Disarmed due to low speed: {speed}");
            ResetFlightState();
            return;
        }

        if (_flightTimer > maxLifetime)
        {
            if (EnableDebugLogging) Debug.Log("[Boomerang] Disarmed due to max lifetime expiration.");
            ResetFlightState();
            return;
        }

        // Calculate target catch position
        Vector3 targetPosition = GetTargetCatchPosition();
        // The target is recomputed every step, so the return follows the hand as it moves.
        Vector3 toTarget = targetPosition - _rb.position;
        float distanceToHand = toTarget.magnitude;

        // 1. Lift forces (counteract gravity based on speed to keep flight level)
        float speedRatio = Mathf.Clamp01(speed / Mathf.Max(minAirborneSpeed, 0.01f));
        // speedRatio reaches 1 at minAirborneSpeed: with the default 1.5 m/s, any speed from 1.5
        // up gets full lift, which with liftFactor 1 exactly cancels gravity, while 0.75 m/s gets
        // half.
        Vector3 antiGravityForce = -Physics.gravity * liftFactor * speedRatio;
        _rb.AddForce(antiGravityForce, ForceMode.Acceleration);

        // Maintain spin around the local up axis during flight
        _rb.AddTorque(transform.up * (spinRate * 0.1f), ForceMode.Acceleration);

        // 2. Compute curving lateral deviation force
        Vector3 horizontalVel = Vector3.ProjectOnPlane(currentVelocity, Vector3.up);
        // When velocity is almost vertical (horizontal speed under 0.1 m/s) its direction is
        // unreliable, so the object's forward axis stands in for the heading.
        if (horizontalVel.sqrMagnitude < 0.01f)
        {
            horizontalVel = transform.forward;
        }
        Vector3 horizontalDir = horizontalVel.normalized;
        // Cross(up, heading) points to the right of travel in Unity's coordinates, and curveDir
        // takes that side or its opposite according to handedness.
        Vector3 rightDir = Vector3.Cross(Vector3.up, horizontalDir).normalized;
        Vector3 curveDir = _isCurvingLeft ? -rightDir : rightDir;

        if (_flightTimer < outboundDuration)
        {
            // Outbound Phase: Curve left/right with constant radius perpendicular to velocity
            Vector3 curveAccel = curveDir * (turnRate * speed);
            // A sideways acceleration of turnRate × speed turns the heading at turnRate rad/s at
            // any speed, with a radius of speed / turnRate: at 6 m/s and 1.2 that is a 5 m radius,
            // and over the 2 s outbound phase the heading swings about 2.4 rad, roughly 137
            // degrees.
            _rb.AddForce(curveAccel, ForceMode.Acceleration);
        }
        else
        {
            // Return Phase and Proximity Phase
            Vector3 targetDir = (distanceToHand > 0.01f) ? toTarget.normalized : currentVelocity.normalized;

            // Check if within haptic radius
            if (distanceToHand <= hapticRadius)
            {
                // proximityRatio is 0 at the haptic edge and 1 at the target: at 1.75 m inside a
                // 3.5 m radius it is 0.5.
                float proximityRatio = Mathf.Clamp01(1.0f - (distanceToHand / hapticRadius));

                // Homing steering: Lean orientation towards hand
                Vector3 steeredOrientation = Vector3.Slerp(currentVelocity.normalized, targetDir, proximityRatio * Time.fixedDeltaTime * 12.0f);
                
                // Deceleration glide speed based on proximity
                float desiredGlideSpeed = Mathf.Lerp(_currentSpeed, glideCatchSpeed, proximityRatio * 0.7f);
                
                // Velocity is overwritten here rather than pushed by a force. With a 0.02 s step
                // and ratio 0.5, the heading turns 12% of the way toward the hand, and a release
                // speed of 8 m/s becomes Lerp(8, 3, 0.35) = 6.25 m/s.
                _rb.velocity = steeredOrientation * desiredGlideSpeed;

                // Constant hand vibration execution
                bool gripHeld = IsGrabHeld(_throwingHand);
                // Vibration plays only while the throwing hand is empty and gripping, because
                // IsGrabHeld is false otherwise; at ratio 0.5 the amplitude is 0.45 and the
                // frequency 110.
                if (gripHeld && _throwingHand != null && _throwingHand.Vibration != null)
                {
                    // Amplitude ranges from 0.15 (far) to 1.0 (close)
                    float amplitude = Mathf.Clamp(proximityRatio * 0.9f, 0.15f, 1.0f);
                    float frequency = Mathf.Lerp(60f, 160f, proximityRatio);
                    _throwingHand.Vibration.Execute(0f, Time.fixedDeltaTime, frequency, amplitude, _throwingHand.HandSource);
                }

                // Evaluate terminal catch distance or grab intersection
                if (distanceToHand <= pickupRadius)
                {
                    // Inside pickupRadius, proximity alone catches unless requireHoldToCatch is
                    // set, in which case the boomerang keeps gliding until the empty hand grips.
                    if (!requireHoldToCatch || gripHeld)
                    {
                        ExecuteCatch();
                    }
                }
            }
            else
            {
                // Outside Haptic Radius but in return phase: blend heading towards hand
                float blendAlpha = Mathf.Clamp01((_flightTimer - outboundDuration) / Mathf.Max(returnBlendTime, 0.01f));
                
                // Target outbound path steering curve
                Vector3 outboundHeading = (currentVelocity + curveDir * (turnRate * Time.fixedDeltaTime * speed)).normalized;
                // blendAlpha rises from 0 at the end of the outbound phase to 1 after
                // returnBlendTime: 0.6 s into the return with a 1.2 s blend gives 0.5, halfway
                // between continuing the curve and pointing at the target.
                Vector3 blendedHeading = Vector3.Slerp(outboundHeading, targetDir, blendAlpha);
                
                // The desired velocity keeps the release speed; only its direction is blended.
                Vector3 steeredVelocity = blendedHeading * _currentSpeed;
                
                // Force acceleration towards curved velocity
                Vector3 steeringForce = (steeredVelocity - currentVelocity) * homingSteerRate;
                // The pull is the velocity error times homingSteerRate, so a larger gap steers
                // harder.
                _rb.AddForce(steeringForce, ForceMode.Acceleration);

                // Clamp maximum speed to prevent runaway acceleration
                if (_rb.velocity.magnitude > _currentSpeed * 1.2f)
                {
                    // Caps speed at 1.2 times the release speed: a throw at 8 m/s is held to 9.6
                    // m/s.
                    _rb.velocity = _rb.velocity.normalized * (_currentSpeed * 1.2f);
                }
            }
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        // Only flights past their first 0.15 s react to contacts; earlier contacts neither catch
        // nor disarm.
        if (!_isFlying || _flightTimer <= 0.15f) return;

        bool isHitByPlayer = false;

        // 1. Check if grazing the throwing hand
        if (_throwingHand != null)
        {
            // Touching any child of the throwing hand also counts as a hit by the player.
            if (collision.transform == _throwingHand.transform || collision.transform.IsChildOf(_throwingHand.transform))
            {
                isHitByPlayer = true;
            }
        }

        // 2. Check if striking the player's helmet / headset / body
        if (!isHitByPlayer && GM.CurrentPlayerBody != null)
        {
            if (collision.transform == GM.CurrentPlayerBody.transform || collision.transform.IsChildOf(GM.CurrentPlayerBody.transform))
            {
                isHitByPlayer = true;
            }
        }

        // A player touch that fails the catch conditions leaves the flight running; only
        // non-player hits can disarm it.
        if (isHitByPlayer)
        {
            // The catch needs an empty throwing hand, the same condition IsGrabHeld applies.
            if (_throwingHand != null && _throwingHand.CurrentInteractable == null)
            {
                if (!requireHoldToCatch || IsGrabHeld(_throwingHand))
                {
                    ExecuteCatch();
                }
            }
        }
        else if (disarmOnCollision)
        {
            if (EnableDebugLogging)
                Debug.Log($"[Boomerang] Collision detected with obstacle: {collision.gameObject.name}. Disarming flight.");
            ResetFlightState();
        }
    }

    // Evaluates grab input actions on the hand, without raycasting the physical boomerang
    private bool IsGrabHeld(FVRViveHand hand)
    {
        // Returns false for a null hand or one already holding something, so an occupied hand
        // never makes a hold-required catch; a trigger pull past 0.25 also counts as a grab.
        if (hand == null) return false;
        if (hand.CurrentInteractable != null) return false;

        if (hand.Input.IsGrabbing || hand.Input.GripPressed || hand.Input.TriggerPressed || hand.Input.TriggerFloat > 0.25f)
        {
            return true;
        }
        return false;
    }

    private void ExecuteCatch()
    {
        if (EnableDebugLogging)
            Debug.Log("[Boomerang] Successfully caught by throwing hand.");

        if (_throwingHand != null)
        {
            // Gives the boomerang's physical object to the throwing hand, so the boomerang ends up
            // held.
            _throwingHand.RetrieveObject(_phys);
            if (_throwingHand.Buzzer != null)
            {
                _throwingHand.Buzz(_throwingHand.Buzzer.Buzz_BeginInteraction);
            }
        }

        if (CatchSound != null)
        {
            SM.PlayGenericSound(CatchSound, transform.position);
        }

        // The reset comes last because it clears _throwingHand, which the steps above still use.
        ResetFlightState();
    }

    private void ResetFlightState()
    {
        // Every disarm and catch path ends here; _wasHeldLastFrame is left alone so release
        // detection keeps working.
        _isFlying = false;
        _flightTimer = 0f;
        _currentSpeed = 0f;
        _throwingHand = null;

        if (_rb != null)
        {
            // Restore original drags when returning to ground / held control
            _rb.drag = _origDrag;
            _rb.angularDrag = _origAngularDrag;
        }
    }

    private Vector3 GetTargetCatchPosition()
    {
        // The target falls back from the palm, to the hand transform, to the headset, to the
        // boomerang's own position.
        if (_throwingHand != null)
        {
            if (_throwingHand.PalmTransform != null)
            {
                return _throwingHand.PalmTransform.position;
            }
            return _throwingHand.transform.position;
        }

        if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Head != null)
        {
            return GM.CurrentPlayerBody.Head.position;
        }

        // The boomerang's own position gives a distance of zero, so the return phase treats it as
        // already inside pickupRadius; with requireHoldToCatch off, ExecuteCatch then only resets
        // the flight, since there is no hand.
        return transform.position;
    }
}
