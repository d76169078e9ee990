/*
 * Stores shells of a single round type as a list of round classes rather than as objects. AddShell
 * records a shell's class and destroys the shell; RemoveShell pops the last class and spawns a new
 * round at DisplayContainer. The first shell added fixes the round type until ResetCaddy clears
 * it. After each change, UpdateDisplayMag rebuilds a stack of non-physical copies, and
 * ShellCaddy_Reception feeds colliders in its trigger into HandleCollision.
 */
using System.Collections;
using FistVR;
using System.Collections.Generic;
using UnityEngine;

namespace MeltaLia
{
    public class ShellCaddy : FVRFireArmMagazine
    {
        [Header("Caddy Configuration")]
        public int MaxCapacity = 8;
        public Transform DisplayContainer;

        /// <summary>
        /// Kept equal to roundClassData.Count, since both change together.
        /// </summary>
        private int shellCount;
        private bool hasRoundType;
        private FireArmRoundType storedRoundType;
        private readonly List<FireArmRoundClass> roundClassData = new List<FireArmRoundClass>();
        private GameObject displayRoot;

        public override void Awake()
        {
            base.Awake();
            roundClassData.Clear();
            shellCount = 0;
            hasRoundType = false;
            storedRoundType = default(FireArmRoundType);
        }

        public override void Start()
        {
            base.Start();
            UpdateDisplayMag(); // Ensure visuals are updated on initialization
        }
        public void AddShell(FVRFireArmRound shell)
        {
            // Rejects shells whose m_isVisible is false and any shell once MaxCapacity is reached.
            if (shell == null || !shell.m_isVisible || shellCount >= MaxCapacity)
            {
                Debug.LogWarning("Invalid shell or caddy is full.");
                return;
            }

            // The first shell sets the type, so the mismatch check below always passes for it.
            // Later shells must match that type until ResetCaddy.
            if (!hasRoundType)
            {
                hasRoundType = true;
                storedRoundType = shell.RoundType;
            }

            if (shell.RoundType != storedRoundType)
            {
                Debug.LogWarning("Shell type mismatch.");
                return;
            }

            roundClassData.Add(shell.RoundClass);
            shellCount++;
            // Deactivated before Destroy, which takes effect only at the end of the frame, so the
            // shell disappears and stops touching the trigger at once.
            shell.gameObject.SetActive(false);
            Destroy(shell.gameObject);
            UpdateDisplayMag();
        }

        public FVRFireArmRound RemoveShell()
        {
            if (shellCount == 0)
            {
                Debug.LogWarning("No shells to remove.");
                return null;
            }

            // Last in, first out: the class added most recently comes out first.
            FireArmRoundClass roundclass = roundClassData[shellCount - 1];
            roundClassData.RemoveAt(shellCount - 1);
            shellCount--;

            // The count still drops here even though no round is spawned.
            if (!hasRoundType || DisplayContainer == null)
            {
                UpdateDisplayMag();
                return null;
            }

            GameObject poppedShell = Instantiate(AM.GetRoundSelfPrefab(storedRoundType, roundclass).GetGameObject(), DisplayContainer.position, DisplayContainer.rotation);
            UpdateDisplayMag();
            return poppedShell.GetComponent<FVRFireArmRound>();
        }

        private void UpdateDisplayMag()
        {
            // Destroy existing display
            if (displayRoot != null)
            {
                Destroy(displayRoot);
                displayRoot = null;
            }

            if (shellCount <= 0 || DisplayContainer == null || !hasRoundType) return;

            displayRoot = new GameObject("ShellCaddyDisplay");
            displayRoot.transform.SetParent(DisplayContainer, false);

            for (int i = 0; i < shellCount; i++)
            {
                // Rebuilt from scratch on every change, one copy per stored class. Each copy sits
                // 0.02 lower than the previous one, so index 3 lands 0.06 below the container.
                GameObject visual = Instantiate(AM.GetRoundSelfPrefab(storedRoundType, roundClassData[i]).GetGameObject(), displayRoot.transform);
                
                // Stack shells along local -Y
                visual.transform.localPosition = Vector3.down * i * 0.02f;
                visual.transform.localRotation = Quaternion.identity;

                // Display copies are made kinematic and have their colliders disabled, so they
                // stay in place and register no contacts.
                var rb = visual.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = true;
                    rb.detectCollisions = false;
                }

                foreach (var col in visual.GetComponentsInChildren<Collider>())
                {
                    col.enabled = false;
                }
            }
        }

        public void ResetCaddy()
        {
            roundClassData.Clear();
            shellCount = 0;
            hasRoundType = false;
            storedRoundType = default(FireArmRoundType);

            if (displayRoot != null)
            {
                Destroy(displayRoot);
                displayRoot = null;
            }

            UpdateDisplayMag();
        }

        // Minimal collider forwarder
        public void HandleCollision(Collider other)
        {
            // Looks only on the collider's own object, so rounds whose collider sits on a child
            // object are not picked up.
            var shell = other.GetComponent<FVRFireArmRound>();
            if (shell != null)
            {
                AddShell(shell);
            }
        }
    }

    public class ShellCaddy_Reception : MonoBehaviour
    {
        public ShellCaddy caddy;

        /// <summary>
        /// Fires on every physics step for each collider inside the trigger, so a shell refused
        /// because the caddy is full is offered again every step.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            caddy.HandleCollision(other);
        }
    }
}
