/*
 * Flies a released object along a circling path and steers it back toward the player. FixedUpdate
 * detects the step where the object goes from held to released. If the release speed reaches
 * minThrowSpeed, it arms flight, stores the throwing hand and the other hand, picks the curve
 * side, lowers drag and adds spin. Each later physics step adds lift, then a sideways curving
 * acceleration until outboundDuration, and after that a steering acceleration toward the point
 * chosen by GetTargetCatchHand and GetTargetCatchPosition. ResetFlightState ends flight on a
 * catch, slowness, timeout or collision, and restores the saved drag.
 */
using UnityEngine;
using FistVR;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(FVRPhysicalObject))]
public class Boomerang : MonoBehaviour
{
    private Rigidbody _rb;
    private FVRPhysicalObject _phys;
    /// <summary>
    /// Updated on every held physics step, so the release step can still tell which hand threw the
    /// object.
    /// </summary>
    private FVRViveHand _lastHoldingHand;
    /// <summary>
    /// Set only at launch and cleared by ResetFlightState. GetTargetCatchHand chooses between this
    /// and _otherHand, and when both are null the target falls back to the player head.
    /// </summary>
    private FVRViveHand _throwingHand;
    private FVRViveHand _otherHand;

    [Header("Aerodynamic Flight")]
    [Tooltip("Continuous angular velocity applied around the local upward spin axis.")]
    public float spinRate = 120f;
    
    [Tooltip("Horizontal curving strength that defines the radius of the circular flight path.")]
    public float turnRate = 1.2f;
    
    [Tooltip("Multiplier counteracting gravity during flight based on speed.")]
    public float liftFactor = 1.0f;
    
    [Tooltip("Minimum release speed required to trigger the returning flight arc.")]
    public float minThrowSpeed = 3f;

    [Tooltip("Minimum airborne speed below which aerodynamic forces disarm.")]
    public float minAirborneSpeed = 1.5f;
    
    [Tooltip("Duration in seconds the boomerang travels outward before beginning its return.")]
    public float outboundDuration = 2.0f;
    
    [Tooltip("Duration in seconds over which the flight path smoothly transitions into the return heading.")]
    public float returnBlendTime = 1.2f;

    [Header("Homing & Return")]
    [Tooltip("Rate at which the velocity vector steers toward the catch position during the return phase.")]
    public float homingSteerRate = 2.5f;
    
    [Tooltip("Maximum flight duration before aerodynamic forces reset.")]
    public float maxLifetime = 10f;

    [Tooltip("Radius around the target catch position where arrival behaviors trigger.")]
    public float pickupRadius = 0.8f;
    
    [Tooltip("Target speed to decelerate to when gliding through the catch zone.")]
    public float glideCatchSpeed = 2f;

    [Header("Curve Direction")]
    [Tooltip("If true, curves left for right-handed throws and right for left-handed throws.")]
    public bool autoDetectHandCurve = true;
    
    [Tooltip("Manual curve direction used if auto-detection is disabled. True = left, false = right.")]
    public bool curveLeft = true;

    [Header("Catching & Safety")]
    [Tooltip("Automatically snaps the boomerang into an open hand within the catch radius.")]
    public bool autoAttachToHand = false;
    
    [Tooltip("Preferred hand for auto-attachment.")]
    public HandPreference attachPreference = HandPreference.Nearest;
    
    [Tooltip("Disarms returning flight dynamics if a solid obstacle is struck.")]
    public bool disarmOnCollision = true;

    private bool _wasHeldLastFrame = false;
    private bool _isFlying = false;
    private float _flightTimer = 0f;
    /// <summary>
    /// The release speed, kept as the target speed for the return phase and as the base of its 1.2x
    /// speed cap.
    /// </summary>
    private float _currentSpeed = 0f;
    private bool _isCurvingLeft = true;
    private float _origDrag = 0f;
    private float _origAngularDrag = 0.05f;

    public void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _phys = GetComponent<FVRPhysicalObject>();
        
        if (_rb != null)
        {
            // Continuous dynamic detection keeps the fast, spinning object from passing through
            // thin colliders between physics steps.
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            // High limit for safe manipulation
            _rb.maxAngularVelocity = Mathf.Max(_rb.maxAngularVelocity, 250f);
            // Saved here so ResetFlightState can undo the low drag set at launch.
            _origDrag = _rb.drag;
            _origAngularDrag = _rb.angularDrag;
        }
    }

    public void FixedUpdate()
    {
        if (_phys == null || _rb == null) return;

        bool isHeld = _phys.IsHeld;
        if (isHeld) 
        {
            // Recorded while still held, because on the release step the object no longer reports
            // being held.
            _lastHoldingHand = _phys.m_hand;
        }

        // Throw Detection
        if (_wasHeldLastFrame && !isHeld)
        {
            // Measured on the first step after release, so it is the speed the hand gave the
            // object.
            float releaseSpeed = _rb.velocity.magnitude;
            if (releaseSpeed >= minThrowSpeed)
            {
                // Kick off flight sequence
                _isFlying = true;
                _flightTimer = 0f;
                _currentSpeed = releaseSpeed;
                _throwingHand = _lastHoldingHand;
                // The other hand is stored so that either hand can become the catch target.
                _otherHand = _lastHoldingHand != null ? _lastHoldingHand.OtherHand : null;

                // Hand curve sense resolution
                if (autoDetectHandCurve && _throwingHand != null)
                {
                    // A right-hand throw curves left and a left-hand throw curves right. With no
                    // known hand, curveLeft decides.
                    _isCurvingLeft = _throwingHand.IsThisTheRightHand;
                }
                else
                {
                    _isCurvingLeft = curveLeft;
                }

                // Minimal drag so the computed aerodynamics govern trajectory cleanly
                _rb.drag = 0.02f;
                _rb.angularDrag = 0.01f;
                
                // Add initial spin in the upward local axis
                _rb.AddTorque(transform.up * spinRate, ForceMode.VelocityChange);
            }
            else
            {
                // Slow throw or accidental drop, reset standard aerodynamics
                ResetFlightState();
            }
        }

        // Recorded before the early return below, so the held-to-released edge is caught on the
        // very next step.
        _wasHeldLastFrame = isHeld;

        // While flight is armed but the object is held again, no flight forces are applied.
        if (!_isFlying || isHeld) return;

        // Counts only airborne, unheld steps, and it drives the phase switch at outboundDuration.
        _flightTimer += Time.fixedDeltaTime;

        Vector3 currentVel = _rb.velocity;
        float speedMag = currentVel.magnitude;

        // Bail out if moving too slowly or lifetime expired
        if (speedMag < minAirborneSpeed && _flightTimer > outboundDuration)
        {
            // The slow-speed check applies only after the outbound time, so a launch that dips
            // below minAirborneSpeed early keeps flying.
            ResetFlightState();
            return;
        }

        if (_flightTimer > maxLifetime)
        {
            ResetFlightState();
            return;
        }

        // Compute target catch position
        Vector3 targetCatchPos = GetTargetCatchPosition();
        // Recomputed every step, so the target follows the hand as it moves.
        Vector3 dirToTarget = targetCatchPos - _rb.position;
        float distToTarget = dirToTarget.magnitude;

        // ---------------------------------------------------------
        // 1. SPEED-DEPENDENT LIFT & BANKING
        // ---------------------------------------------------------
        
        // Lift factor scales down as speed naturally decays to simulate wing loading
        float liftScale = Mathf.Clamp01(speedMag / Mathf.Max(minAirborneSpeed, 0.01f));
        // With minAirborneSpeed 1.5, any speed of 1.5 or more gives liftScale 1, and with
        // liftFactor 1 that cancels gravity fully. At 0.75 only half of gravity is cancelled, so
        // the object sinks as it slows.
        Vector3 liftForce = -Physics.gravity * liftFactor * liftScale;
        _rb.AddForce(liftForce, ForceMode.Acceleration);

        // Constant spin applied continuously in the local up direction
        _rb.AddTorque(transform.up * (spinRate * 0.1f), ForceMode.Acceleration);

        // ---------------------------------------------------------
        // 2. LATERAL AERODYNAMIC CURVING FORCE
        // ---------------------------------------------------------
        
        // Forward axis relative to the flat horizontal plane
        Vector3 flatVelocity = Vector3.ProjectOnPlane(currentVel, Vector3.up);
        // A nearly vertical velocity (horizontal speed under 0.1) has no usable heading, so the
        // object's own forward axis stands in.
        if (flatVelocity.sqrMagnitude < 0.01f)
        {
            flatVelocity = transform.forward;
        }
        
        Vector3 flatForward = flatVelocity.normalized;
        // Right-hand vector relative to forward
        Vector3 rightVector = Vector3.Cross(Vector3.up, flatForward).normalized;
        
        // Determine lateral pull vector based on direction setting
        Vector3 lateralPull = _isCurvingLeft ? -rightVector : rightVector;

        // The pull stays perpendicular to horizontal velocity, so turnRate acts as a turning rate
        // in radians per second. At speed 10 and turnRate 1.2 the acceleration is 12 and the
        // circle radius is about 10 / 1.2 = 8.3.
        if (_flightTimer < outboundDuration)
        {
            // OUTBOUND CURVE: Apply curving force perpendicular to velocity to maintain an orbit.
            // Centripetal acceleration a = omega * v. We use turnRate as the target angular velocity coefficient.
            Vector3 curveForce = lateralPull * (turnRate * speedMag);
            _rb.AddForce(curveForce, ForceMode.Acceleration);
        }
        else
        {
            // RETURN PHASE: Reorient velocity heading smoothly toward the target catch position.
            float blendFactor = Mathf.Clamp01((_flightTimer - outboundDuration) / Mathf.Max(returnBlendTime, 0.01f));
            
            // Desired return heading direction
            Vector3 homingDir = distToTarget > 0.01f ? dirToTarget.normalized : currentVel.normalized;
            
            // Blend smoothly from outbound heading into target heading
            Vector3 outboundDir = (currentVel + lateralPull * (turnRate * Time.fixedDeltaTime * speedMag)).normalized;
            // blendFactor climbs from 0 to 1 over returnBlendTime after the outbound phase. With
            // returnBlendTime 1.2, at 0.6 seconds past the outbound phase the heading lies halfway
            // between the still-curving outbound direction and the line to the target.
            Vector3 blendedDirection = Vector3.Slerp(outboundDir, homingDir, blendFactor);
            
            // Apply homing steering force
            Vector3 desiredVelocity = blendedDirection * _currentSpeed;
            // The acceleration is proportional to the gap between desired and actual velocity, so
            // it shrinks as they line up. The desired speed is the release speed, not the current
            // speed.
            Vector3 steeringForce = (desiredVelocity - currentVel) * homingSteerRate;
            _rb.AddForce(steeringForce, ForceMode.Acceleration);
            
            // Clamp speed rise to prevent unbounded acceleration
            if (_rb.velocity.magnitude > _currentSpeed * 1.2f)
            {
                // For example, an object released at speed 5 is held to at most 6.
                _rb.velocity = _rb.velocity.normalized * (_currentSpeed * 1.2f);
            }
        }

        // ---------------------------------------------------------
        // 3. SAFE CAUGHT ZONE INTERCEPT
        // ---------------------------------------------------------
        
        if (_flightTimer > outboundDuration && distToTarget <= pickupRadius)
        {
            // Evaluated again here, so with Nearest the hand can differ from the one used for the
            // target position earlier in this step.
            FVRViveHand target = GetTargetCatchHand();
            
            // Snapping happens only when auto-attach is enabled and the chosen hand holds nothing;
            // otherwise the object just slows inside the zone.
            if (autoAttachToHand && target != null && target.CurrentInteractable == null)
            {
                // Auto-attach snap into open hand
                target.RetrieveObject(_phys);
                // Flight ends after the hand-over, so no further flight forces are applied.
                ResetFlightState();
            }
            else
            {
                // No auto-attachment, or hand is occupied / open.
                // Dampen velocity down to glideCatchSpeed so player can catch it safely
                _rb.velocity = Vector3.MoveTowards(_rb.velocity, _rb.velocity.normalized * glideCatchSpeed, Time.fixedDeltaTime * 4f);
                
                // If it travels too far past without being caught, clean up safely
                if (_flightTimer > outboundDuration + 3.0f)
                {
                    // This is checked only while inside pickupRadius, so the 3-second limit ends a
                    // flight that lingers in the zone without being caught.
                    ResetFlightState();
                }
            }
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        // Contacts during the first 0.15 seconds of flight are ignored, so contacts right after
        // release do not cancel the flight.
        if (disarmOnCollision && _isFlying && _flightTimer > 0.15f)
        {
            ResetFlightState();
        }
    }

    /// <summary>
    /// Stops the flight logic in FixedUpdate until the next qualifying throw, drops both hand
    /// references and restores the drag saved in Awake.
    /// </summary>
    private void ResetFlightState()
    {
        _isFlying = false;
        _flightTimer = 0f;
        _currentSpeed = 0f;
        _throwingHand = null;
        _otherHand = null;

        if (_rb != null)
        {
            _rb.drag = _origDrag;
            _rb.angularDrag = _origAngularDrag;
        }
    }

    /// <summary>
    /// Tries in order: the chosen hand's pose override, the hand itself, the player head, then the
    /// object's own position. That last case makes the distance zero, so the return heading falls
    /// back to the current velocity.
    /// </summary>
    private Vector3 GetTargetCatchPosition()
    {
        FVRViveHand targetHand = GetTargetCatchHand();
        if (targetHand != null)
        {
            return targetHand.PoseOverride != null ? targetHand.PoseOverride.position : targetHand.transform.position;
        }
        
        // Default fallback to player head
        if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Head != null)
        {
            return GM.CurrentPlayerBody.Head.position;
        }
        
        return transform.position;
    }

    /// <summary>
    /// With Left or Right, returns whichever stored hand is on that side, or else the throwing
    /// hand. With Nearest, returns the closer of the two stored hands, or whichever one is set.
    /// </summary>
    private FVRViveHand GetTargetCatchHand()
    {
        if (_throwingHand == null && _otherHand == null) return null;

        if (attachPreference == HandPreference.Left)
        {
            if (_throwingHand != null && !_throwingHand.IsThisTheRightHand) return _throwingHand;
            if (_otherHand != null && !_otherHand.IsThisTheRightHand) return _otherHand;
            return _throwingHand; // fallback
        }
        
        if (attachPreference == HandPreference.Right)
        {
            if (_throwingHand != null && _throwingHand.IsThisTheRightHand) return _throwingHand;
            if (_otherHand != null && _otherHand.IsThisTheRightHand) return _otherHand;
            return _throwingHand; // fallback
        }

        // HandPreference.Nearest
        if (_throwingHand != null && _otherHand != null)
        {
            // Squared distances keep the same ordering without taking square roots.
            float distThrow = ((_throwingHand.transform.position - transform.position).sqrMagnitude);
            float distOther = ((_otherHand.transform.position - transform.position).sqrMagnitude);
            return distThrow <= distOther ? _throwingHand : _otherHand;
        }

        return _throwingHand != null ? _throwingHand : _otherHand;
    }

    public enum HandPreference
    {
        Nearest,
        Left,
        Right
    }
}
