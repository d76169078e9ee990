/*
 * Turns a held object into a pocket watch whose hands follow the system clock and whose lid opens
 * and closes on input. Every frame, Update sets the hand rotations from the current time and eases
 * the lid toward its open or closed rotation. ToggleLid flips the lid state, plays the open or
 * close clip, and starts or stops a coroutine that ticks once per second while the lid is open.
 * UpdateInteraction calls ToggleLid on either button in streamlined mode, or on a vertical
 * touchpad swipe otherwise.
 */
using FistVR;
using UnityEngine;

namespace MeltaLia
{
    public class PocketWatch : FVRPhysicalObject 
    {
        [SerializeField] private GameObject secondsHandle, minutesHandle, hoursHandle;

        public Transform WatchLid;

        [SerializeField] private AudioSource openCloseAudioSource;
        [SerializeField] private AudioClip openClip, closeClip;

        [SerializeField] private AudioSource tickingAudioSource;
        [SerializeField] private AudioClip tickingClip;
        private Coroutine tickingCoroutine;

        private float secondsMultiplier = 1f;

        public float openRotationX = 90f;
        public float openRotationY = 0f;
        public float openRotationZ = 0f;

        public float closeRotationX = 0f;
        public float closeRotationY = 0f;
        public float closeRotationZ = 0f;

        public float rotationSpeed = 5f;
        
        private bool isOpen = false;
        private bool isTouching = false;
        private Vector2 initTouch = Vector2.zero;
        private Vector2 LastTouchPoint = Vector2.zero;

        private void Update()
        {
            System.DateTime now = System.DateTime.Now;
            int sec = now.Second;
            int min = now.Minute;
            int hour = now.Hour;

            // Seconds and minutes each move 6 degrees per step. The minute hand adds 0.1 degree
            // per second, and the hour hand moves 30 degrees per hour plus 0.5 per minute. At
            // 3:15:30 the hands sit at 180, 93 and 97.5 degrees. Hours run from 0 to 23, so 15:00
            // gives 450, the same position as 90.
            float secAngle = sec * 6f;
            float minAngle = min * 6f + sec * 0.1f;
            float hourAngle = hour * 30f + min * 0.5f;

            // The angles are negated and applied about the local X axis.
            secondsHandle.transform.localRotation = Quaternion.Euler(-secAngle, 0f, 0f);
            minutesHandle.transform.localRotation = Quaternion.Euler(-minAngle, 0f, 0f);
            hoursHandle.transform.localRotation = Quaternion.Euler(-hourAngle, 0f, 0f);

            Quaternion targetRotation = isOpen ? Quaternion.Euler(openRotationX, openRotationY, openRotationZ) : Quaternion.Euler(closeRotationX, closeRotationY, closeRotationZ);

            // Using deltaTime times rotationSpeed as the factor eases the lid, moving it a share
            // of the remaining angle each frame.
            WatchLid.localRotation = Quaternion.Lerp(WatchLid.localRotation, targetRotation, Time.deltaTime * rotationSpeed);
        }

        public void ToggleLid()
        {
            isOpen = !isOpen;

            if (isOpen)
            {
                openCloseAudioSource.PlayOneShot(openClip);
                // The null check keeps a second ticking coroutine from starting.
                if (tickingCoroutine == null)
                {
                    tickingCoroutine = StartCoroutine(PlayTickingSound());
                }
            }
            else
            {
                openCloseAudioSource.PlayOneShot(closeClip);
                if (tickingCoroutine != null)
                {
                    StopCoroutine(tickingCoroutine);
                    tickingCoroutine = null;
                }
                // Stopping the source also cuts off a tick that is still playing.
                tickingAudioSource.Stop();
            }
        }

        private System.Collections.IEnumerator PlayTickingSound()
        {
            while (true)
            {
                tickingAudioSource.PlayOneShot(tickingClip);
                yield return new WaitForSeconds(1f);
            }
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
                // The first frame with a non-zero touch records the start point.
                if (hand.Input.TouchpadTouched == true && isTouching == false && hand.Input.TouchpadAxes != Vector2.zero)
                {
                    isTouching = true;
                    initTouch = hand.Input.TouchpadAxes;
                }
                
                if (hand.Input.TouchpadTouchUp && isTouching == true) 
                {
                    isTouching = false;

                    // LastTouchPoint still holds the previous frame's axes here, the last point
                    // before the finger lifted, because it is updated only after this block.
                    Vector2 latestPoint = LastTouchPoint;
                    float relativeY = (latestPoint - initTouch).y;
                    
                    // Only vertical travel counts. A swipe from 0.3 to -0.4 (a difference of -0.7)
                    // toggles the lid, while a tap does not.
                    if (relativeY > 0.5f || relativeY < -0.5f)
                    {
                        ToggleLid();
                    }

                    initTouch = Vector2.zero;
                    latestPoint = Vector2.zero;
                }
                
                LastTouchPoint = hand.Input.TouchpadAxes;
            }
        }
    }
}
