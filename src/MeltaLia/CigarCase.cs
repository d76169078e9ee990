/*
 * A hand-held case with a lid that eases toward an open or closed rotation, and cigar models that
 * show how many cigars are left. In streamlined mode either face button flips isOpen and sets a
 * new lid target; otherwise a vertical swipe on the touchpad does the same, and Update then eases
 * the lid toward that target each frame. Open and Close, also called by the trigger, set the flag,
 * the lid target and the light, play a sound and refresh the display, while RemoveDing lowers the
 * count. The count m_numDings and the Dings list are shared state: the first m_numDings entries
 * are shown and the rest are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;  // Import FistVR for interactability

namespace MeltaLia
{
    public class CigarCase : FVRPhysicalObject
    {
        public Transform CaseLid;
        public AudioSource audioSource;
        public AudioClip openSound;
        public AudioClip closeSound;
        public GameObject objectToToggle;
        public List<Transform> Dings;
        /// <summary>
        /// Number of cigars left. HasADing reports whether any remain, and the trigger refuses
        /// interaction at zero. This class never increases it.
        /// </summary>
        public int m_numDings;
        public CigarCaseTrigger cigarCaseTrigger;  // Linked CigarCaseTrigger script
        private bool isOpen = false;
        /// <summary>
        /// Rotation that Update eases the lid toward; Start, Open and Close change it.
        /// </summary>
        private Quaternion targetRotation;
        private bool isTouching = false;
        /// <summary>
        /// Touchpad point where the current touch began, compared with LastTouchPoint on release to
        /// detect a swipe.
        /// </summary>
        private Vector2 initTouch = Vector2.zero;
        private Vector2 LastTouchPoint = Vector2.zero;
        public float openRotationX = 90f;
        public float openRotationY = 0f;
        public float openRotationZ = 0f;
        public float closeRotationX = 0f;
        public float closeRotationY = 0f;
        public float closeRotationZ = 0f;
        public float rotationSpeed = 5f;

        /// <summary>
        /// Snaps the lid closed and makes that the target, so the first Update has no gap to ease
        /// across.
        /// </summary>
        public override void Start()
        {
            CaseLid.localRotation = Quaternion.Euler(closeRotationX, closeRotationY, closeRotationZ);
            targetRotation = CaseLid.localRotation;
        }

        /// <summary>
        /// Lerp covers a fixed share of the remaining gap each frame, so the lid slows as it nears
        /// the target. At 60 fps with rotationSpeed 5, about 8% of the remaining angle is closed
        /// per frame. Lerp clamps its factor, so a factor above 1 snaps the lid straight to the
        /// target.
        /// </summary>
        private void Update()
        {
            // Smoothly interpolate to target rotation
            CaseLid.localRotation = Quaternion.Lerp(CaseLid.localRotation, targetRotation, Time.deltaTime * rotationSpeed);
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.BYButtonDown || hand.Input.AXButtonDown)
                {
                    ToggleLid();
                }
            }
            else
            {
                // Handle touch interactions
                if (hand.Input.TouchpadTouched && !isTouching && hand.Input.TouchpadAxes != Vector2.zero)
                {
                    // The start point is taken once per touch and never from a zero reading, so a
                    // later non-zero frame becomes the start.
                    isTouching = true;
                    initTouch = hand.Input.TouchpadAxes;
                }

                if (hand.Input.TouchpadTouchUp && isTouching)
                {
                    isTouching = false;
                    // LastTouchPoint still holds the previous frame's axes here, because it is
                    // updated only after this block. For example, start y -0.6 and last y 0.2 give
                    // delta 0.8, which counts as a swipe.
                    Vector2 touchDelta = LastTouchPoint - initTouch;  // Calculate the difference

                    // Only vertical movement of more than 0.5 either way counts; horizontal
                    // movement is ignored.
                    if (touchDelta.y > 0.5f || touchDelta.y < -0.5f)  // Swipe up or down detected
                    {
                        ToggleLid();
                    }

                    initTouch = Vector2.zero;
                    LastTouchPoint = Vector2.zero;
                }

                // Stored every frame, so the release frame compares against the last position read
                // while the pad was still touched.
                LastTouchPoint = hand.Input.TouchpadAxes;
            }
        }

        private void ToggleLid()
        {
            if (isOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        public bool IsOpen()
        {
            return isOpen;
        }

        public bool HasADing()
        {
            return m_numDings > 0;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
        }

        public void Open()
        {
            isOpen = true;
            targetRotation = Quaternion.Euler(openRotationX, openRotationY, openRotationZ);

            if (objectToToggle != null)
            {
                objectToToggle.SetActive(true);
            }

            if (audioSource != null && openSound != null)
            {
                audioSource.PlayOneShot(openSound);
            }

            UpdateDingDisplay();
        }

        public void Close()
        {
            isOpen = false;
            targetRotation = Quaternion.Euler(closeRotationX, closeRotationY, closeRotationZ);

            if (objectToToggle != null)
            {
                objectToToggle.SetActive(false);
            }

            if (audioSource != null && closeSound != null)
            {
                audioSource.PlayOneShot(closeSound);
            }

            UpdateDingDisplay();
        }

        public void RemoveDing()
        {
            if (m_numDings > 0)
            {
                m_numDings--;
                UpdateDingDisplay();
            }
        }

        /// <summary>
        /// Shows a prefix of the list. With m_numDings 2 and four Dings, entries 0 and 1 are active
        /// and entries 2 and 3 are hidden. A count larger than the list simply shows every entry.
        /// </summary>
        private void UpdateDingDisplay()
        {
            for (int i = 0; i < Dings.Count; i++)
            {
                if (i < m_numDings)
                {
                    Dings[i].gameObject.SetActive(true);
                }
                else
                {
                    Dings[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
