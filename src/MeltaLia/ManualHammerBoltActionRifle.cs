/*
 * Extends the bolt-action rifle with a hammer that goes to half-cock when the bolt closes and to
 * full cock on a button press, and animates that hammer itself. FVRUpdate runs the base update,
 * watches for the frame the bolt becomes closed, reads hand input for manual cocking, then moves
 * the hammer toward the pose for its current state. The half-cock flag exists only in this class,
 * while full cock comes from the base IsHammerCocked and CockHammer.
 */
using FistVR;
using UnityEngine;

namespace MeltaLia
{
    public class ManualHammerBoltActionRifle : BoltActionRifle
    {
        /// <summary>
        /// With the handle forward, a BoltLerp at or below this value counts as closed.
        /// </summary>
        private const float kBoltClosedThreshold = 0.05f;

        [Header("Manual Hammer Settings")]
        public float HammerHalfCocked = 0.5f;
        public float HammerHalfCockedRot = 30f;
        
        public bool HammerUsesRotation = false;
        public FVRPhysicalObject.Axis HammerRotationAxis = FVRPhysicalObject.Axis.Z;
        public float HammerUncockedRot = 0f;
        public float HammerCockedRot = 60f;

        [Header("Hammer Animation Speed")]
        [Tooltip("Controls how fast the hammer moves to its target position/rotation.")]
        public float HammerAnimationSpeed = 15f;

        private bool m_isHammerHalfCocked = false;
        private bool m_wasBoltClosed = false;

        public override void Awake()
        {
            // Disable base class automatic hammer animation to prevent fighting
            CockType = (BoltActionRifle.HammerCockType)99;
            base.Awake();
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            // Monitor bolt closure to trigger half-cock automatically
            bool isClosed = CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Forward && BoltLerp <= kBoltClosedThreshold;
            // Acts only on the frame the bolt goes from open to closed, so half-cock is applied
            // once per closing, not every frame.
            if (!m_wasBoltClosed && isClosed)
            {
                SetHammerHalfCock();
            }
            m_wasBoltClosed = isClosed;

            if (m_hand != null)
            {
                if (m_hand.IsInStreamlinedMode)
                {
                    // AX button controls hammer manual cocking in streamlined mode
                    if (m_hand.Input.AXButtonDown)
                    {
                        TryManualCock();
                    }
                }
                else
                {
                    // Touchpad Down cock in default mode
                    Vector2 touchpad = m_hand.Input.TouchpadAxes;
                    // A press counts only when the touch point lies within 45 degrees of straight
                    // down.
                    if (m_hand.Input.TouchpadDown && Vector2.Angle(touchpad, Vector2.down) < 45f)
                    {
                        TryManualCock();
                    }
                }
            }

            UpdateHammerVisual();
        }

        /// <summary>
        /// Does nothing unless the bolt handle is forward. Pressing again on a hammer that is
        /// already cocked plays no sound.
        /// </summary>
        private void TryManualCock()
        {
            // Bolt must be closed to manually cock the hammer
            if (CurBoltHandleState != BoltActionRifle_Handle.BoltActionHandleState.Forward)
                return;

            if (IsHammerCocked)
            {
                m_isHammerHalfCocked = false;
            }
            else
            {
                base.CockHammer();
                m_isHammerHalfCocked = false;
                PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
            }
        }

        /// <summary>
        /// Snaps the hammer to its half-cock pose instead of easing it, so it is in place the
        /// moment the bolt closes.
        /// </summary>
        private void SetHammerHalfCock()
        {
            if (IsHammerCocked)
            {
                m_isHammerHalfCocked = false;
            }
            else
            {
                m_isHammerHalfCocked = true;
                PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
                UpdateHammerVisualImmediate();
            }
        }

        private void UpdateHammerVisual()
        {
            if (!HasVisualHammer || Hammer == null) return;

            if (HammerUsesRotation)
            {
                // Target priority is full cock, then half-cock, then uncocked.
                float targetRot = HammerUncockedRot;
                if (IsHammerCocked)
                    targetRot = HammerCockedRot;
                else if (m_isHammerHalfCocked)
                    targetRot = HammerHalfCockedRot;

                Vector3 euler = Hammer.localEulerAngles;
                if (HammerRotationAxis == FVRPhysicalObject.Axis.X)
                    euler.x = Mathf.LerpAngle(euler.x, targetRot, Time.deltaTime * HammerAnimationSpeed);
                else if (HammerRotationAxis == FVRPhysicalObject.Axis.Y)
                    euler.y = Mathf.LerpAngle(euler.y, targetRot, Time.deltaTime * HammerAnimationSpeed);
                else
                    euler.z = Mathf.LerpAngle(euler.z, targetRot, Time.deltaTime * HammerAnimationSpeed);

                Hammer.localEulerAngles = euler;
            }
            else
            {
                float targetPos = HammerUncocked;
                if (IsHammerCocked)
                    targetPos = HammerCocked;
                else if (m_isHammerHalfCocked)
                    targetPos = HammerHalfCocked;

                Vector3 pos = Hammer.localPosition;
                // In translation mode only the local z position moves.
                pos.z = Mathf.Lerp(pos.z, targetPos, Time.deltaTime * HammerAnimationSpeed);
                Hammer.localPosition = pos;
            }
        }

        private void UpdateHammerVisualImmediate()
        {
            if (!HasVisualHammer || Hammer == null) return;

            if (HammerUsesRotation)
            {
                float targetRot = m_isHammerHalfCocked ? HammerHalfCockedRot : (IsHammerCocked ? HammerCockedRot : HammerUncockedRot);
                Vector3 euler = Hammer.localEulerAngles;
                if (HammerRotationAxis == FVRPhysicalObject.Axis.X)
                    euler.x = targetRot;
                else if (HammerRotationAxis == FVRPhysicalObject.Axis.Y)
                    euler.y = targetRot;
                else
                    euler.z = targetRot;
                Hammer.localEulerAngles = euler;
            }
            else
            {
                float targetPos = m_isHammerHalfCocked ? HammerHalfCocked : (IsHammerCocked ? HammerCocked : HammerUncocked);
                Vector3 pos = Hammer.localPosition;
                pos.z = targetPos;
                Hammer.localPosition = pos;
            }
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            
            // Clear half-cock state when hammer is fully cocked
            if (IsHammerCocked)
            {
                m_isHammerHalfCocked = false;
            }
        }
    }
}
