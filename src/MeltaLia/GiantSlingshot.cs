/*
 * A mountable slingshot whose basket catches a held physics object, follows it while the hand
 * pulls back, and launches it toward the centroid when the hand lets go. OnCollisionEnter either
 * captures an object touching the basket collider or, when the held slingshot strikes static or
 * kinematic geometry, mounts it onto the surface below. FVRFixedUpdate then drives the basket
 * through three states: empty, drawn while the object is still held, and in flight after release.
 * Every physics step ends by re-stretching both string meshes from their anchors to the basket.
 * While mounted, GiantSlingshotRotator handles call BeginHandAdjust and UpdateHandAdjust to turn
 * it, and lifting or triggering the hand that holds it dismounts it.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

namespace MeltaLia
{
    public class GiantSlingshot : FVRFireArm
    {
        [Header("Slingshot")]
        public Transform Basket;
        public Transform String_Left;
        public Transform String_Right;
        public Transform Centroid;
        public Transform String_LeftTarget;
        public Transform String_RightTarget;
        public GameObject ColGO_Upper;
        public GameObject ColGO_Basket;
        public Collider Col_Basket;

        [Header("Controls")]
        public List<GameObject> Controls;

        [Header("Mounting")]
        public Collider Col;
        /// <summary>
        /// Layers the downward mount raycast in ColOn can hit.
        /// </summary>
        public LayerMask LM_CTest;

        [Header("Basket Rotation")]
        [Tooltip("Local rotation offset applied after LookRotation (degrees).")]
        public Vector3 BasketRotationOffsetEuler = Vector3.zero;
        [Tooltip("Use the basket's initial local rotation as an offset (keeps X=90 meshes aligned).")]
        public bool UseBasketInitialRotationOffset = true;
        [Tooltip("Which local axis represents the basket's forward direction.")]
        public AxisDirection BasketForwardAxis = AxisDirection.Y;

        [Header("String Settings")]
        [Tooltip("Local rotation offset applied after LookRotation (degrees).")]
        public Vector3 StringRotationOffsetEuler = Vector3.zero;
        [Tooltip("Base scale for strings (use to preserve mesh width/height).")]
        public Vector3 StringBaseScale = Vector3.one;
        [Tooltip("Which axis should be scaled to match string length.")]
        public StringScaleAxis StringScaleAxisMode = StringScaleAxis.Z;
        [Tooltip("Scale relative to rest length so resting scale starts at 1.")]
        public bool ScaleStringsFromRestLength = true;
        [Tooltip("Which axis of the string mesh points along the string direction.")]
        public AxisDirection StringForwardAxis = AxisDirection.Z;

        [Header("String Behavior Options")]
        [Tooltip("If true, position string meshes at the midpoint between their anchor and the basket (useful when string pivot is centered).")]
        public bool UseMidpointForStrings = false;
        [Tooltip("If true, parent string transforms to the Basket so they follow basket movement/rotation directly. Use carefully.")]
        public bool ParentStringsToBasket = false;

        [Header("Debug Gizmos")]
        public bool ShowDebugGizmos = true;
        public bool ShowGizmoLabels = true;
        public Color GizmoColorLeft = Color.cyan;
        public Color GizmoColorRight = Color.magenta;
        public float GizmoSphereRadius = 0.02f;

        [Header("Audio")]
        public AudioEvent AudEvent_Mount;
        public AudioEvent AudEvent_Fire;

        /// <summary>
        /// Maximum length of the downward raycast from the slingshot's origin when mounting; with
        /// no hit inside it, no mount happens.
        /// </summary>
        public float MountRaycastDistance = 0.2f;

        [Header("Slingshot Settings")]
        public float maxSlingVel = 20f;
        public float maxSlingDistance = 0.5f;

        /// <summary>
        /// Object currently in the basket; set on capture and cleared when it is lost or its flight
        /// ends.
        /// </summary>
        private FVRPhysicalObject m_slungObject;
        /// <summary>
        /// False while the basket is empty or the captured object is still in a hand; true from the
        /// step after release until the flight ends.
        /// </summary>
        private bool isSlungObjectBeingSlinged;
        /// <summary>
        /// Basket position in the slung object's local space at capture, so the basket keeps the
        /// same spot on the object as it moves and turns.
        /// </summary>
        private Vector3 m_basketLocalOffset = Vector3.zero;
        private Vector3 m_basketWorldVel = Vector3.zero;
        /// <summary>
        /// Last hand points seen by the rotators, one per axis; each UpdateHandAdjust call turns by
        /// the angle since the stored point and then replaces it.
        /// </summary>
        private Vector3 m_initHandPointAdjust_Horizontal = Vector3.zero;
        private Vector3 m_initHandPointAdjust_Vertical = Vector3.zero;

        /// <summary>
        /// True while mounted. Public so GiantSlingshotRotator can allow interaction only while
        /// mounted.
        /// </summary>
        public bool m_isCol = false;
        /// <summary>
        /// Seconds left before another mount or dismount may happen; ColOn and ColOff set it to 1
        /// and FVRFixedUpdate counts it down.
        /// </summary>
        private float m_colChange = 0f;
        private RaycastHit m_hit;

        /// <summary>
        /// Basket local rotation captured in Awake and multiplied into every GetBasketRotation
        /// result.
        /// </summary>
        private Quaternion m_basketInitialLocalRotation = Quaternion.identity;
        /// <summary>
        /// Anchor-to-basket distances at rest, filled by CacheRestStringLengths; they stay 1 if any
        /// transform it needs is missing.
        /// </summary>
        private float m_leftRestLength = 1f;
        private float m_rightRestLength = 1f;
        public bool IsMounted => m_isCol;

        /// <summary>
        /// Returns the base scale with one axis, chosen by StringScaleAxisMode, replaced by the
        /// string length, or by length over rest length when ScaleStringsFromRestLength is set. For
        /// example, a rest length of 0.4 stretched to 0.6 gives 1.5 on that axis. Lengths under
        /// 0.01 are raised to 0.01 so the mesh never collapses to zero scale.
        /// </summary>
        private Vector3 ApplyScaleAxis(Vector3 baseScale, float length, float restLength)
        {
            Vector3 scale = new Vector3(baseScale.x, baseScale.y, baseScale.z);
            float safeLength = Mathf.Max(0.01f, length);
            float axisValue = safeLength;
            // A rest length cached at its 0.0001 floor fails this test, so the raw length is used
            // instead of a ratio.
            if (ScaleStringsFromRestLength && restLength > 0.0001f)
            {
                axisValue = safeLength / restLength;
            }

            switch (StringScaleAxisMode)
            {
                case StringScaleAxis.X:
                    scale.x = axisValue;
                    break;
                case StringScaleAxis.Y:
                    scale.y = axisValue;
                    break;
                default:
                    scale.z = axisValue;
                    break;
            }

            return scale;
        }

        /// <summary>
        /// Names a local axis, negative values meaning the opposite direction; GetAxisVector turns
        /// it into a unit vector.
        /// </summary>
        public enum AxisDirection
        {
            X,
            Y,
            Z,
            NegativeX,
            NegativeY,
            NegativeZ
        }

        /// <summary>
        /// Axis of the string scale that ApplyScaleAxis replaces; the other two keep their
        /// StringBaseScale values.
        /// </summary>
        public enum StringScaleAxis
        {
            X,
            Y,
            Z
        }

        public override void Awake()
        {
            base.Awake();
            if (Basket != null)
            {
                // Captured before anything turns the basket, because GetBasketRotation multiplies
                // this value into every later rotation.
                m_basketInitialLocalRotation = Basket.localRotation;
            }

            if (ParentStringsToBasket)
            {
                if (String_Left != null)
                {
                    // Reparenting keeps the current world pose, so the strings do not jump.
                    String_Left.SetParent(Basket, true);
                }

                if (String_Right != null)
                {
                    String_Right.SetParent(Basket, true);
                }
            }

            // Order matters: the basket is first moved to the centroid so rest lengths are
            // measured from there, and NormalizeStringsAtRest then overwrites the scales and
            // rotations that UpdateStrings set inside ResetBasketToCentroid while the rest lengths
            // were still the default 1.
            ResetBasketToCentroid();
            CacheRestStringLengths();
            NormalizeStringsAtRest();
        }

        /// <summary>
        /// Puts both strings into a rest pose: local rotation reset to identity unless they are
        /// parented to the basket, and a scale computed with length equal to rest length, which
        /// gives 1 on the scaled axis when ScaleStringsFromRestLength is on. The next UpdateStrings
        /// call re-aims them at the basket.
        /// </summary>
        private void NormalizeStringsAtRest()
        {
            if (String_Left != null && !ParentStringsToBasket)
            {
                String_Left.localRotation = Quaternion.identity;
            }

            if (String_Right != null && !ParentStringsToBasket)
            {
                String_Right.localRotation = Quaternion.identity;
            }

            if (String_Left != null)
            {
                String_Left.localScale = ApplyScaleAxis(StringBaseScale, m_leftRestLength, m_leftRestLength);
            }

            if (String_Right != null)
            {
                String_Right.localScale = ApplyScaleAxis(StringBaseScale, m_rightRestLength, m_rightRestLength);
            }
        }

        /// <summary>
        /// Returns the basket to the centroid, facing the slingshot's forward flattened onto the
        /// plane of its own up axis, then updates the collider and strings. Does nothing unless
        /// both Basket and Centroid are set.
        /// </summary>
        private void ResetBasketToCentroid()
        {
            if (Basket == null || Centroid == null)
            {
                return;
            }

            Basket.position = Centroid.position;
            Vector3 flatForward = Vector3.ProjectOnPlane(transform.forward, transform.up);
            Basket.rotation = GetBasketRotation(flatForward);
            SyncBasketCollider();
            UpdateStrings();
        }

        /// <summary>
        /// Stores the hand's starting point for one axis of adjustment; the stored point for the
        /// other axis is left alone.
        /// </summary>
        public void BeginHandAdjust(Vector3 v, bool isHorizontal)
        {
            if (isHorizontal)
            {
                m_initHandPointAdjust_Horizontal = v;
                return;
            }
            else
            {
                m_initHandPointAdjust_Vertical = v;
            }
        }

        /// <summary>
        /// Turns the slingshot by the angle the hand has swept around it since the last stored
        /// point. The signed angle is atan2 of the cross product's component along the hinge axis
        /// over the dot product; forward is turned by it around the same axis, the result becomes
        /// PivotLockRot so the pivot lock holds it, and the new point is stored, so each call
        /// applies only the change since the previous one.
        /// </summary>
        public void UpdateHandAdjust(Vector3 v, bool isHorizontal)
        {
            // Ignored while the slingshot itself is in a hand, so the rotators only turn it when
            // it stands on its own.
            if (IsHeld)
            {
                return;
            }

            Vector3 startPoint = isHorizontal ? m_initHandPointAdjust_Horizontal : m_initHandPointAdjust_Vertical;
            if (isHorizontal)
            {
                // Both vectors run from the pivot to the hand points and are flattened onto the
                // horizontal plane, so only swing around world up counts. Example: a point at +X
                // moving to +Z gives a cross product along -Y and a dot of 0, so the angle is -90
                // degrees and forward turns by the same quarter turn the hand swept.
                Vector3 a = Vector3.ProjectOnPlane(startPoint - this.transform.position, Vector3.up);
                Vector3 b = Vector3.ProjectOnPlane(v - this.transform.position, Vector3.up);
                float angle = Mathf.Atan2(Vector3.Dot(Vector3.up, Vector3.Cross(a, b)), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
                Vector3 forward = this.transform.forward;
                forward = Quaternion.AngleAxis(angle, Vector3.up) * forward;
                base.PivotLockRot = Quaternion.LookRotation(forward, Vector3.up);
                this.transform.rotation = base.PivotLockRot;
                m_initHandPointAdjust_Horizontal = v;
            }
            else
            {
                // Vertical adjustment uses the slingshot's right axis as the hinge; LookRotation
                // with world up keeps the result free of roll.
                Vector3 a = Vector3.ProjectOnPlane(startPoint - this.transform.position, base.transform.right);
                Vector3 b = Vector3.ProjectOnPlane(v - this.transform.position, base.transform.right);
                float angle = Mathf.Atan2(Vector3.Dot(base.transform.right, Vector3.Cross(a, b)), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
                Vector3 forward = this.transform.forward;
                forward = Quaternion.AngleAxis(angle, base.transform.right) * forward;
                base.PivotLockRot = Quaternion.LookRotation(forward, Vector3.up);
                this.transform.rotation = base.PivotLockRot;
                m_initHandPointAdjust_Vertical = v;
            }
            
        }

        /// <summary>
        /// Only the first contact point is inspected. Capture and mounting are tested separately,
        /// so one collision can reach both checks.
        /// </summary>
        public override void OnCollisionEnter(Collision collision)
        {
            base.OnCollisionEnter(collision);
            // While the basket holds an object the whole handler returns here, so neither capture
            // nor mounting happens.
            if (m_slungObject != null)
            {
                return;
            }

            if (collision.contacts[0].thisCollider == Col_Basket
                && collision.contacts[0].otherCollider.attachedRigidbody != null
                && collision.contacts[0].otherCollider.attachedRigidbody.gameObject.GetComponent<FVRPhysicalObject>() != null){
                
                FVRPhysicalObject physObj = collision.contacts[0].otherCollider.attachedRigidbody.gameObject.GetComponent<FVRPhysicalObject>();
                // Only an object that is in a hand and not kinematic is captured, so the basket
                // can follow the hand's pull.
                if (physObj.IsHeld && !physObj.RootRigidbody.isKinematic)
                {
                    m_slungObject = physObj;

                    // Records where the basket sits relative to the object so FVRFixedUpdate can
                    // keep it at that spot.
                    m_basketLocalOffset = physObj.transform.InverseTransformPoint(Basket.position);

                    // The upper and basket colliders stay off from capture until the object is
                    // lost or its flight ends.
                    if (ColGO_Upper != null)
                    {
                        ColGO_Upper.SetActive(false);
                    }

                    if (ColGO_Basket != null)
                    {
                        ColGO_Basket.SetActive(false);
                    }

                    SM.PlayCoreSound(FVRPooledAudioType.GenericClose, AudEvent_Mount, Basket.position);
                }
            }

            // Mounting needs the cooldown elapsed, the slingshot unmounted and held, an impact
            // faster than 1 unit per second on Col, and a contact with something static or
            // kinematic, so striking loose physics props does not mount it.
            if (CanMakeColChange() && !m_isCol && IsHeld && collision.relativeVelocity.magnitude > 1f && 
                collision.contacts[0].thisCollider == Col && (collision.contacts[0].otherCollider.attachedRigidbody == null || collision.contacts[0].otherCollider.attachedRigidbody.isKinematic))
            {
                ColOn();
            }
        }

        public override void FVRFixedUpdate()
        {
            // The reference itself is tested, since a destroyed object compares equal to null
            if ((object)m_slungObject != null)
            {
                // The captured object is let go when destroyed, missing its rigidbody, deactivated
                // or placed in a quickbelt slot, and the basket returns to rest.
                if (m_slungObject == null || m_slungObject.RootRigidbody == null || !m_slungObject.gameObject.activeSelf
                    || m_slungObject.QuickbeltSlot != null)
                {
                    m_slungObject = null;

                    if (ColGO_Upper != null)
                    {
                        ColGO_Upper.SetActive(true);
                    }

                    if (ColGO_Basket != null)
                    {
                        ColGO_Basket.SetActive(true);
                    }

                    ResetBasketToCentroid();
                }
            }

            if (m_slungObject == null)
            {
                isSlungObjectBeingSlinged = false;
            }
            else
            {
                if (!isSlungObjectBeingSlinged)
                {
                    if (m_slungObject.IsHeld)
                    {
                        // While drawn, the basket stays at its captured spot on the object and
                        // points from itself toward the centroid, the launch direction.
                        Vector3 predictedPos = m_slungObject.transform.TransformPoint(m_basketLocalOffset);
                        Basket.position = predictedPos;

                        Vector3 handleToBasket = Centroid.position - Basket.position;
                        if (handleToBasket.magnitude > 0.001f)
                        {
                            Basket.rotation = GetBasketRotation(handleToBasket);
                        }

                        SyncBasketCollider();
                    }
                    else
                    {
                        // The first step after the hand lets go fires the object. Draw distance
                        // over maxSlingDistance, clamped to 0..1, picks the speed between 0.1 and
                        // maxSlingVel: with the defaults, a 0.25 draw gives ratio 0.5 and speed
                        // 10.05. The same ratio raises volume from 0.1 to 0.4 and adds up to 0.4
                        // to a random pitch of 0.7 to 0.75.
                        isSlungObjectBeingSlinged = true;
                        Vector3 fromBasketToHandle = Centroid.position - Basket.position;
                        float drawDistance = (Centroid.position - Basket.position).magnitude;
                        float drawRatio = Mathf.Clamp(drawDistance / maxSlingDistance, 0f, 1f);
                        float launchSpeed = Mathf.Lerp(0.1f, maxSlingVel, drawRatio);
                        m_slungObject.RootRigidbody.velocity = fromBasketToHandle.normalized * launchSpeed;
                        // Spin is cleared so the launch starts without leftover rotation from the
                        // hand.
                        m_slungObject.RootRigidbody.angularVelocity = Vector3.zero;
                        float volume = 0.1f + 0.3f * drawRatio;
                        float pitch = UnityEngine.Random.Range(0.7f, 0.75f) + drawRatio * 0.4f;
                        SM.PlayCoreSoundOverrides(FVRPooledAudioType.GenericClose, AudEvent_Fire, Basket.position, new Vector2(volume, volume), new Vector2(pitch, pitch));
                        m_basketWorldVel = Vector3.zero;
                    }
                }
                else
                {
                    // During flight the centroid is turned to face the object's velocity, so the
                    // local z tested below measures how far the object has travelled past it along
                    // its path.
                    Centroid.rotation = Quaternion.LookRotation(m_slungObject.RootRigidbody.velocity);
                    // Flight ends once the object is 0.3 local units ahead of the centroid along
                    // its path, or its speed falls below 0.1 (squared speed under 0.01); the
                    // colliders then return and the basket snaps back to the centroid.
                    if (Centroid.InverseTransformPoint(m_slungObject.transform.position).z >= 0.3f
                        || m_slungObject.RootRigidbody.velocity.sqrMagnitude < 0.01f)
                    {
                        isSlungObjectBeingSlinged = false;
                        m_slungObject = null;

                        if (ColGO_Upper != null)
                        {
                            ColGO_Upper.SetActive(true);
                        }

                        if (ColGO_Basket != null)
                        {
                            ColGO_Basket.SetActive(true);
                        }

                        Basket.position = Centroid.position;
                        Basket.rotation = GetBasketRotation(transform.forward);
                        SyncBasketCollider();
                    }
                    else
                    {
                        // Until then the basket rides along at its captured spot, turned along the
                        // object's velocity.
                        Vector3 attachPoint = m_slungObject.transform.TransformPoint(m_basketLocalOffset);
                        Basket.position = attachPoint;
                        Vector3 slungVel = m_slungObject.RootRigidbody.velocity;
                        Basket.rotation = GetBasketRotation(slungVel.normalized);
                        SyncBasketCollider();
                    }
                }
            }
            // Strings are updated after the basket has moved this step, so they never lag it.
            UpdateStrings();
            if (m_colChange > 0f)
            {
                // Inside a fixed step Time.deltaTime equals the fixed time step, so the cooldown
                // counts down in seconds.
                m_colChange -= Time.deltaTime;
            }
            base.FVRFixedUpdate();
        }

        /// <summary>
        /// While held and mounted, moving the hand upward faster than 0.5 units per second or
        /// pressing the trigger dismounts, once the cooldown allows.
        /// </summary>
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            if ((hand.Input.VelLinearWorld.y > 0.5f || hand.Input.TriggerPressed) && m_isCol && CanMakeColChange())
            {
                ColOff();
            }
        }

        /// <summary>
        /// Stretches each string mesh from its anchor target to the basket, either pivoted at the
        /// anchor or, with UseMidpointForStrings, centred halfway. Nothing changes unless all five
        /// transforms are set.
        /// </summary>
        private void UpdateStrings()
        {
            if (String_Left == null || String_Right == null ||
                String_LeftTarget == null || String_RightTarget == null ||
                Basket == null)
            {
                return;
            }

            if (!UseMidpointForStrings)
            {
                String_Left.position = String_LeftTarget.position;
                String_Right.position = String_RightTarget.position;

                Vector3 toLeft = Basket.position - String_Left.position;
                Vector3 toRight = Basket.position - String_Right.position;
                float lenLeft = toLeft.magnitude;
                float lenRight = toRight.magnitude;

                // Rotation is skipped when the basket sits on the anchor, where the direction is
                // meaningless; scale still updates and is floored at 0.01 by ApplyScaleAxis.
                if (lenLeft > 0.001f)
                {
                    String_Left.rotation = GetStringRotation(toLeft);
                }

                if (lenRight > 0.001f)
                {
                    String_Right.rotation = GetStringRotation(toRight);
                }

                String_Left.localScale = ApplyScaleAxis(StringBaseScale, lenLeft, m_leftRestLength);
                String_Right.localScale = ApplyScaleAxis(StringBaseScale, lenRight, m_rightRestLength);
            }
            else
            {
                Vector3 leftA = String_LeftTarget.position;
                Vector3 rightA = String_RightTarget.position;
                Vector3 leftDir = Basket.position - leftA;
                Vector3 rightDir = Basket.position - rightA;
                float leftLen = leftDir.magnitude;
                float rightLen = rightDir.magnitude;
                // The midpoint lets a mesh with a centred pivot span the full anchor-to-basket
                // distance.
                Vector3 leftMid = (leftA + Basket.position) * 0.5f;
                Vector3 rightMid = (rightA + Basket.position) * 0.5f;

                String_Left.position = leftMid;
                String_Right.position = rightMid;

                if (leftLen > 0.001f)
                {
                    String_Left.rotation = GetStringRotation(leftDir);
                }

                if (rightLen > 0.001f)
                {
                    String_Right.rotation = GetStringRotation(rightDir);
                }

                String_Left.localScale = ApplyScaleAxis(StringBaseScale, leftLen, m_leftRestLength);
                String_Right.localScale = ApplyScaleAxis(StringBaseScale, rightLen, m_rightRestLength);
            }
        }

        /// <summary>
        /// Rotates the chosen mesh forward axis onto the direction, then applies
        /// StringRotationOffsetEuler in the string's own frame, since it is multiplied on the
        /// right.
        /// </summary>
        private Quaternion GetStringRotation(Vector3 dir)
        {
            Vector3 forwardAxis = GetAxisVector(StringForwardAxis);
            Quaternion rot = Quaternion.FromToRotation(forwardAxis, dir.normalized);
            if (StringRotationOffsetEuler != Vector3.zero)
            {
                rot *= Quaternion.Euler(StringRotationOffsetEuler);
            }

            return rot;
        }

        /// <summary>
        /// Builds the basket rotation the same way, with two more rules: a near-zero forward falls
        /// back to the slingshot's forward, and with UseBasketInitialRotationOffset the rotation
        /// captured in Awake is multiplied in last, so a mesh modelled at an angle such as X=90
        /// keeps that angle relative to the aiming direction.
        /// </summary>
        private Quaternion GetBasketRotation(Vector3 forward)
        {
            if (forward.sqrMagnitude < 0.0001f)
            {
                forward = transform.forward;
            }

            Vector3 forwardAxis = GetAxisVector(BasketForwardAxis);
            Quaternion rot = Quaternion.FromToRotation(forwardAxis, forward.normalized);
            if (BasketRotationOffsetEuler != Vector3.zero)
            {
                rot *= Quaternion.Euler(BasketRotationOffsetEuler);
            }
            if (UseBasketInitialRotationOffset)
            {
                rot = rot * m_basketInitialLocalRotation;
            }

            return rot;
        }

        /// <summary>
        /// Measures each anchor-to-basket distance, floored at 0.0001; Awake runs it after the
        /// basket is placed at the centroid, so these become the rest lengths ApplyScaleAxis
        /// divides by.
        /// </summary>
        private void CacheRestStringLengths()
        {
            if (String_Left == null || String_Right == null ||
                Basket == null || String_LeftTarget == null ||
                String_RightTarget == null)
            {
                return;
            }

            Vector3 toLeft = Basket.position - String_LeftTarget.position;
            Vector3 toRight = Basket.position - String_RightTarget.position;
            m_leftRestLength = Mathf.Max(0.0001f, toLeft.magnitude);
            m_rightRestLength = Mathf.Max(0.0001f, toRight.magnitude);
        }

        /// <summary>
        /// Any value not matched by the first five cases, NegativeZ included, maps to back.
        /// </summary>
        private Vector3 GetAxisVector(AxisDirection axis)
        {
            switch (axis)
            {
                case AxisDirection.X:
                    return Vector3.right;
                case AxisDirection.Y:
                    return Vector3.up;
                case AxisDirection.Z:
                    return Vector3.forward;
                case AxisDirection.NegativeX:
                    return Vector3.left;
                case AxisDirection.NegativeY:
                    return Vector3.down;
                default:
                    return Vector3.back;
            }
        }

        /// <summary>
        /// Keeps the catch collider on the basket's pose, so the capture test in OnCollisionEnter
        /// fires where the basket is shown.
        /// </summary>
        private void SyncBasketCollider()
        {
            if (Col_Basket != null)
            {
                Col_Basket.transform.position = Basket.position;
                Col_Basket.transform.rotation = Basket.rotation;
            }
        }

        private bool CanMakeColChange()
        {
            return m_colChange <= 0f;
        }

        /// <summary>
        /// Mounts the slingshot on the surface below. It is refused unless forward is within 80
        /// degrees of world up, and nothing changes, cooldown included, when the downward raycast
        /// finds no hit within MountRaycastDistance.
        /// </summary>
        private void ColOn()
        {
            Vector3 vPos = this.transform.position;
            Quaternion qRot = this.transform.rotation;

            if (Vector3.Angle(Vector3.up, transform.forward) > 80)
            {
                return;
            }

            if (Physics.Raycast(base.transform.position, Vector3.down, out m_hit, this.MountRaycastDistance, this.LM_CTest, QueryTriggerInteraction.Ignore))
            {
                // Sits the slingshot 0.022 above the hit and faces it toward the holding hand;
                // m_hand is set because ColOn is only reached while held.
                vPos = m_hit.point + Vector3.up * 0.022f;
                qRot = Quaternion.LookRotation(m_hand.Input.Pos - vPos, Vector3.up);
                m_isCol = true;
                if (this.Col != null)
                {
                    this.Col.enabled = false;
                }
                m_colChange = 1f;
                this.transform.position = vPos;
                this.transform.rotation = qRot;
                // Kinematic body plus pivot lock at this pose keep the slingshot in place once let
                // go; UpdateHandAdjust later changes PivotLockRot to turn it.
                base.RootRigidbody.isKinematic = true;
                base.IsPivotLocked = true;
                base.PivotLockPos = vPos;
                base.PivotLockRot = base.transform.rotation;

                if (Controls != null)
                {
                    for (int i = 0; i < Controls.Count; i++)
                    {
                        if (Controls[i] != null)
                        {
                            Controls[i].SetActive(true);
                        }
                    }
                }

                SM.PlayImpactSound(ImpactType.FlyingDebris, MatSoundType.Metal, AudioImpactIntensity.Hard, this.transform.position, FVRPooledAudioType.GenericFarAway, 10f);
            }
        }

        /// <summary>
        /// Undoes ColOn: Col and physics come back, the pivot lock is released, controls are hidden
        /// and the cooldown restarts. Returns at once if not mounted.
        /// </summary>
        private void ColOff()
        {
            if (m_isCol == false)
            {
                return;
            }
            m_isCol = false;
            m_colChange = 1f;
            if (this.Col != null)
            {
                this.Col.enabled = true;
            }
            base.RootRigidbody.isKinematic = false;
            base.IsPivotLocked = false;
            if (Controls != null)
            {
                for (int i = 0; i < Controls.Count; i++)
                {
                    if (Controls[i] != null)
                    {
                        Controls[i].SetActive(false);
                    }
                }
            }

            SM.PlayImpactSound(ImpactType.FlyingDebris, MatSoundType.Metal, AudioImpactIntensity.Medium, transform.position, FVRPooledAudioType.GenericFarAway, 10f);
        }

        private void OnDrawGizmos()
        {
            if (!ShowDebugGizmos)
            {
                return;
            }

            DrawStringGizmos(false);
        }

        private void OnDrawGizmosSelected()
        {
            if (!ShowDebugGizmos)
            {
                return;
            }

            DrawStringGizmos(true);
        }

        /// <summary>
        /// Draws a line from each anchor to the basket with spheres at the anchor and midpoint, for
        /// checking string placement in the editor. Nothing is drawn unless both anchors and the
        /// basket are set.
        /// </summary>
        private void DrawStringGizmos(bool selected)
        {
            if (String_LeftTarget == null || String_RightTarget == null || Basket == null)
            {
                return;
            }

            Vector3 leftA = String_LeftTarget.position;
            Vector3 rightA = String_RightTarget.position;
            Vector3 basket = Basket.position;

            Vector3 leftToBasket = basket - leftA;
            Vector3 rightToBasket = basket - rightA;
            float leftLen = leftToBasket.magnitude;
            float rightLen = rightToBasket.magnitude;

            Vector3 leftMid = (leftA + basket) * 0.5f;
            Vector3 rightMid = (rightA + basket) * 0.5f;

            Gizmos.color = GizmoColorLeft;
            Gizmos.DrawLine(leftA, basket);
            Gizmos.DrawWireSphere(leftA, GizmoSphereRadius);
            Gizmos.DrawWireSphere(leftMid, GizmoSphereRadius * 0.8f);
            Gizmos.DrawWireSphere(basket, GizmoSphereRadius * 0.6f);

            Gizmos.color = GizmoColorRight;
            Gizmos.DrawLine(rightA, basket);
            Gizmos.DrawWireSphere(rightA, GizmoSphereRadius);
            Gizmos.DrawWireSphere(rightMid, GizmoSphereRadius * 0.8f);
        }
    }
}
