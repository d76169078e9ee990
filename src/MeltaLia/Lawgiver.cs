/*
 * A single-chamber magazine firearm whose dust cover gates loading and firing. The A/X button, or
 * a downward touchpad press, opens or closes the cover, and the magazine lifter moves with it. A
 * magazine is only accepted while the cover is fully open. Closing the cover chambers a round from
 * the magazine, and loading a magazine that holds rounds starts that close. A trigger pull with
 * the cover closed and a live round chambered starts a countdown; the shot fires when the
 * countdown ends, then the next round is chambered unless ammo is infinite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

namespace MeltaLia {
    public class Lawgiver : FVRFireArm
    {
        [Header("Lawgiver - Chamber")]
        public FVRFireArmChamber Chamber;
        [Header("Lawgiver - Magazine Mount")]
        [Tooltip("Fixed mount transform for the magazine. MUST be a sibling of MagLifter — never a child of it. H3VR parents the magazine to the gun root at this position; if MagMountOverride moves with MagLifter, the magazine will not follow.")]
        public Transform MagMountOverride;
        public Transform Trigger;

        [Header("Lawgiver - Dust Cover")]
        [Tooltip("The transform of the dust cover part that moves/rotates.")]
        public Transform DustCover;

        [Header("Lawgiver - Dust Cover Audio")]
        [Tooltip("Sound played when dust cover reaches Point B (open).")]
        public FistVR.AudioEvent DustCoverOpenSound;

        [Tooltip("Sound played when dust cover reaches Point A (closed).")]
        public FistVR.AudioEvent DustCoverCloseSound;

        [Header("Lawgiver - Dust Cover Object Toggles")]
        [Tooltip("Enabled when dust cover is fully open (Point B). Disabled when fully closed (Point A). Add your UniversalAdvancedMagazineGrabTrigger GameObject here.")]
        public GameObject[] DustCoverOpenObjects;

        [Header("Lawgiver - Magazine Lifter")]
        [Tooltip("Purely visual mesh transform. Must NOT contain MagMountOverride or any functional H3VR transform.")]
        public Transform MagLifter;

        [Header("Lawgiver - Trigger Delay (Bolt Simulation)")]
        [Tooltip("Delay in seconds between pulling the trigger and the shot firing, to simulate bolt travel.")]
        public float TriggerDelay = 0.15f;

        [Tooltip("Trigger pull threshold to initiate firing.")]
        public float TriggerFiringThreshold = 0.8f;

        [Tooltip("Trigger release threshold to allow re-firing.")]
        public float TriggerResetThreshold = 0.4f;

        /// <summary>
        /// Opening and Closing are in-between states. Button presses are ignored during them, so a
        /// movement cannot be reversed partway.
        /// </summary>
        private enum DustCoverState 
        { 
            Closed, 
            Opening, 
            Open, 
            Closing 
        }

        [Header("Lawgiver - Trigger Visuals")]
        public bool HasTrigger = true;
        public float Trigger_ForwardValue = 0.0f;
        public float Trigger_RearwardValue = 15f;
        public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        public FVRPhysicalObject.Axis TriggerAxis = FVRPhysicalObject.Axis.X;

        private DustCoverState m_dustCoverState = DustCoverState.Closed;
        /// <summary>
        /// 0 means Point A (closed) and 1 means Point B (open). m_tarDustCoverLerp is the end the
        /// cover is moving toward.
        /// </summary>
        private float m_curDustCoverLerp = 0.0f;
        private float m_tarDustCoverLerp = 0.0f;
        /// <summary>
        /// Starting at -1 guarantees the first update differs by more than 0.001, which writes the
        /// initial pose of the cover and lifter.
        /// </summary>
        private float m_lastDustCoverLerp = -1f;

        /// <summary>
        /// With the default thresholds, pulling the trigger to 0.8 fires, and it must come back to
        /// 0.4 or less before another shot can start.
        /// </summary>
        private bool m_hasTriggerReset = true;
        private float m_triggerFloat = 0.0f;

        private bool m_isFiringDelayed = false;
        private float m_firingDelayRemaining = 0.0f;

        [Tooltip("Local rotation or position value at Point A (closed/locked). Must match the transform's actual resting value on the chosen axis.")]
        public float DustCover_PointA = 0f;

        [Tooltip("Local rotation or position value at Point B (open).")]
        public float DustCover_PointB = 90f;

        [Tooltip("Speed at which the dust cover moves (degrees or units per second).")]
        public float DustCoverSpeed = 180f;

        [Tooltip("Rotation or Translate.")]
        public FVRPhysicalObject.InterpStyle DustCoverInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;

        [Tooltip("Axis the dust cover moves on.")]
        public FVRPhysicalObject.Axis DustCoverAxis = FVRPhysicalObject.Axis.X;

        [Tooltip("Lifter value when dust cover is at Point A (sunken).")]
        public float MagLifter_PointA = 0f;

        [Tooltip("Lifter value when dust cover is at Point B (raised).")]
        public float MagLifter_PointB = 10f;

        [Tooltip("Rotation or Translate.")]
        public FVRPhysicalObject.InterpStyle MagLifterInterpStyle = FVRPhysicalObject.InterpStyle.Translate;

        [Tooltip("Axis the lifter moves on.")]
        public FVRPhysicalObject.Axis MagLifterAxis = FVRPhysicalObject.Axis.Y;

        /// <summary>
        /// These make each open or close sound play once per movement. Each is cleared when its
        /// movement starts.
        /// </summary>
        private bool m_hasPlayedOpenSound = false;
        private bool m_hasPlayedCloseSound = false;

        public override void Awake() {
            base.Awake();
            this.UsesMagazines = true;
            if (Chamber != null)
            {
                this.FChambers.Add(Chamber);
            }
            // The cover starts Closed, so the objects meant only for the open cover start hidden.
            SetDustCoverObjects(false);
        }

        // Fixed mount transform (MagMountOverride) ensures the magazine stays in place,
        // even when MagLifter visual pseudo animation occurs.
        public override Transform GetMagMountingTransform()
        {
            if (MagMountOverride != null)
            {
                return MagMountOverride;
            }
            return base.GetMagMountingTransform();
        }

        public override void FVRUpdate() {
            base.FVRUpdate();
        }

        public override void UpdateInteraction(FVRViveHand hand) 
        {
            base.UpdateInteraction(hand);

            // The cover movement and the shot countdown run only from this method, so they advance
            // only while a hand holds the gun and not by the alt grip.
            if (IsAltHeld) return;
            // The trigger reads as 0 until the base flag m_hasTriggeredUpSinceBegin is set.
            m_triggerFloat = m_hasTriggeredUpSinceBegin ? hand.Input.TriggerFloat : 0.0f;

            // Check Trigger Reset
            if (!m_hasTriggerReset && m_triggerFloat <= TriggerResetThreshold)
            {
                m_hasTriggerReset = true;
                PlayAudioEvent(FirearmAudioEventType.TriggerReset); // Trigger reset click
            }

            // Check firing with sequencing conditions:
            // 1. Dust cover must be fully closed
            // 2. Chamber must be full and unspent
            if (m_hasTriggerReset && m_triggerFloat >= TriggerFiringThreshold && !m_isFiringDelayed)
            {
                bool canFire = false;
                if (m_dustCoverState == DustCoverState.Closed && Chamber != null && Chamber.IsFull && !Chamber.IsSpent)
                {
                    canFire = true;
                }

                if (canFire)
                {
                    // Clearing the reset flag stops a held trigger from queuing another shot. The
                    // chamber is checked again in FireShot when the delay ends, because it can
                    // change meanwhile.
                    m_hasTriggerReset = false;
                    m_isFiringDelayed = true;
                    m_firingDelayRemaining = TriggerDelay;

                    PlayAudioEvent(FirearmAudioEventType.Prefire); // Play trigger pull click
                }
            }

            // Move trigger visual
            if (HasTrigger && Trigger != null)
            {
                SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat), TriggerInterpStyle, TriggerAxis);
            }

            // Quick controls for Dust Cover
            if (hand.IsInStreamlinedMode) 
            {
                if (hand.Input.AXButtonDown)
                {
                    OnDustCoverButtonPressed();
                }
            } 
            else 
            {
                // Touch Pad Down (Down)
                if (hand.Input.TouchpadDown) 
                {
                    Vector2 touchpadAxes = hand.Input.TouchpadAxes;
                    // The press counts only away from the centre and within 45 degrees of straight
                    // down. For example, (0.3, -0.6) is about 27 degrees off and toggles the
                    // cover, while (0.6, -0.3) is about 63 degrees off and does not.
                    if (touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.down) <= 45.0f) 
                    {
                        OnDustCoverButtonPressed();
                    }
                }
            }

            UpdateDustCoverAndLifter();
            UpdateFiringDelay();
        }

        public override void EndInteraction(FVRViveHand hand) {
            // Letting go zeroes the trigger, cancels a pending delayed shot and re-arms the
            // trigger.
            m_triggerFloat = 0f;
            m_isFiringDelayed = false;
            m_hasTriggerReset = true;
            base.EndInteraction(hand);

            // This runs after base.EndInteraction, so the active open-cover objects end this call
            // on the Interactable layer.
            if (m_dustCoverState == DustCoverState.Open)
            {
                // Re-apply the Interactable layer to the active dust cover objects
                for (int i = 0; i < DustCoverOpenObjects.Length; i++)
                {
                    if (DustCoverOpenObjects[i] != null && DustCoverOpenObjects[i].activeSelf)
                    {
                        SetLayerRecursive(DustCoverOpenObjects[i], LayerMask.NameToLayer("Interactable"));
                    }
                }
            }
        }

        private void OnDustCoverButtonPressed()
        {
            // Presses in Opening or Closing match no case and are ignored.
            switch (m_dustCoverState)
            {
                case DustCoverState.Closed:
                    m_dustCoverState = DustCoverState.Opening;
                    m_tarDustCoverLerp = 1.0f;
                    m_hasPlayedOpenSound = false;
                    break;

                case DustCoverState.Open:
                    m_dustCoverState = DustCoverState.Closing;
                    m_tarDustCoverLerp = 0.0f;
                    m_hasPlayedCloseSound = false;
                    break;
            }
        }

        private void UpdateDustCoverAndLifter()
        {
            float totalRange = Mathf.Abs(DustCover_PointB - DustCover_PointA);
            if (totalRange < 0.001f) return;

            // Speed is converted to lerp units per second. With PointA 0, PointB 90 and speed 180,
            // that is 2 per second, so a full travel takes 0.5 s. A range under 0.001 returns
            // early, and nothing moves.
            float speed = DustCoverSpeed * Time.deltaTime / totalRange;
            m_curDustCoverLerp = Mathf.MoveTowards(m_curDustCoverLerp, m_tarDustCoverLerp, speed);

            // Handle state transition and audio events
            if (m_dustCoverState == DustCoverState.Opening)
            {
                if (m_curDustCoverLerp >= 1.0f)
                {
                    m_curDustCoverLerp = 1.0f;
                    m_dustCoverState = DustCoverState.Open;

                    if (!m_hasPlayedOpenSound)
                    {
                        m_hasPlayedOpenSound = true;
                        PlayAudioEventHandling(DustCoverOpenSound);
                    }

                    // The open-cover objects become active only once the cover is fully open, so a
                    // magazine grab cannot happen partway.
                    SetDustCoverObjects(true);
                }
            }
            else if (m_dustCoverState == DustCoverState.Closing)
            {
                if (m_curDustCoverLerp <= 0.0f)
                {
                    m_curDustCoverLerp = 0.0f;
                    m_dustCoverState = DustCoverState.Closed;

                    if (!m_hasPlayedCloseSound)
                    {
                        m_hasPlayedCloseSound = true;
                        PlayAudioEventHandling(DustCoverCloseSound);
                    }

                    SetDustCoverObjects(false);
                    // Reaching Closed chambers a round, but only if the chamber is empty and the
                    // magazine has a round.
                    TryChamberRound();
                }
            }

            // Update only if change is significant
            if (Mathf.Abs(m_curDustCoverLerp - m_lastDustCoverLerp) > 0.001f)
            {
                // Use H3VR API SetAnimatedComponent which actually applies the local rotation/position to Unity
                float dustCoverValue = Mathf.Lerp(DustCover_PointA, DustCover_PointB, m_curDustCoverLerp);
                // The lifter follows the cover's lerp. With the defaults, the cover at 45 degrees
                // puts the lifter at 5.
                float lifterValue = Mathf.Lerp(MagLifter_PointA, MagLifter_PointB, m_curDustCoverLerp);

                if (DustCover != null) SetAnimatedComponent(DustCover, dustCoverValue, DustCoverInterpStyle, DustCoverAxis);
                if (MagLifter != null) SetAnimatedComponent(MagLifter, lifterValue, MagLifterInterpStyle, MagLifterAxis);
            }

            m_lastDustCoverLerp = m_curDustCoverLerp;
        }

        private void SetDustCoverObjects(bool active)
        {
            if (DustCoverOpenObjects == null) return;
            for (int i = 0; i < DustCoverOpenObjects.Length; i++)
            {
                GameObject openObject = DustCoverOpenObjects[i];
                if (openObject == null) continue;

                openObject.SetActive(active);
                // Layers are set only on activation. Deactivating leaves the layers as they are.
                if (active)
                {
                    // Force recursive Interactable layer on all children
                    SetLayerRecursive(openObject, LayerMask.NameToLayer("Interactable"));
                }
            }
        }

        private static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                SetLayerRecursive(go.transform.GetChild(i).gameObject, layer);
            }
        }

        private void TryChamberRound()
        {
            // Only the removed round's RoundClass is used; Autochamber fills the chamber with that
            // class.
            if (Chamber != null && !Chamber.IsFull && Magazine != null && Magazine.HasARound())
            {
                GameObject roundObj = Magazine.RemoveRound(false);
                if (roundObj != null)
                {
                    FVRFireArmRound round = roundObj.GetComponent<FVRFireArmRound>();
                    if (round != null)
                    {
                        Chamber.Autochamber(round.RoundClass);
                    }
                }
            }
        }

        private void UpdateFiringDelay()
        {
            if (m_isFiringDelayed)
            {
                m_firingDelayRemaining -= Time.deltaTime;
                if (m_firingDelayRemaining <= 0.0f)
                {
                    m_isFiringDelayed = false;
                    FireShot();
                }
            }
        }

        private void FireShot()
        {
            // A chamber that was emptied or spent during the trigger delay cancels the shot
            // silently.
            if (Chamber == null || !Chamber.IsFull || Chamber.IsSpent) return;

            Chamber.Fire();
            Fire(Chamber, GetMuzzle(), true, 1f, -1f);
            FireMuzzleSmoke();

            bool isTwoHandStabilized = IsTwoHandStabilized();
            bool hasAltGrip = AltGrip != null;
            bool isShoulderStabilized = IsShoulderStabilized();
            Recoil(isTwoHandStabilized, hasAltGrip, isShoulderStabilized);

            PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment());
            
            // With infinite ammo, the same round is marked unspent and fired again, and nothing is
            // taken from the magazine.
            if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
            {
                Chamber.IsSpent = false;
                Chamber.UpdateProxyDisplay();
            }
            else
            {
                // Otherwise the chamber is emptied and refilled straight from the magazine, so the
                // cover need not cycle between shots while rounds remain.
                Chamber.SetRound(null, false);
                TryChamberRound();
            }
        }

        public override void LoadMag(FVRFireArmMagazine mag) {
            // Magazines are refused unless the cover is fully Open.
            if (m_dustCoverState != DustCoverState.Open) return;

            base.LoadMag(mag);
            // Inserting a magazine with rounds starts the cover closing, and reaching Closed then
            // chambers a round.
            if (Magazine != null && Magazine.HasARound())
            {
                m_dustCoverState = DustCoverState.Closing;
                m_tarDustCoverLerp = 0.0f;
                m_hasPlayedCloseSound = false;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there is no live round.
        /// </summary>
        public override List<FireArmRoundClass> GetChamberRoundList() {
            if (Chamber != null && Chamber.IsFull && !Chamber.IsSpent)
            {
                List<FireArmRoundClass> list = new List<FireArmRoundClass>();
                list.Add(Chamber.GetRound().RoundClass);
                return list;
            }
            return null;
        }

        public override void SetLoadedChambers(List<FireArmRoundClass> rounds) {
            if (rounds.Count > 0 && Chamber != null)
            {
                // Only the first class is used, matching the single chamber.
                Chamber.Autochamber(rounds[0]);
            }
        }
    }
}
