/*
 * A magazine that keeps shells as data rather than as objects. AddShell accepts a visible shell
 * while below MaxCapacity, locks the caddy to the first shell's round type, records the shell's
 * round class and destroys the shell. RemoveShell pops the last class and spawns a fresh round
 * from the prefab lookup at DisplayContainer. shellCount always equals the list length, and
 * UpdateDisplayMag rebuilds a stacked, physics-free copy of the contents after every change.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace MeltaLia
{
    public class ShellCaddy : FVRFireArmMagazine
    {
        [Header("Caddy Configuration")]
        public int MaxCapacity = 8;
        public Transform DisplayContainer;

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
            storedRoundType = default;
        }

        public override void Start()
        {
            base.Start();
            UpdateDisplayMag();
        }

        public void AddShell(FVRFireArmRound shell)
        {
            if (shell == null || !shell.m_isVisible || shellCount >= MaxCapacity)
            {
                Debug.LogWarning("Invalid shell or caddy is full.");
                return;
            }

            // The first accepted shell fixes the type until ResetCaddy, and every later shell must
            // match it.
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
            // The shell object is destroyed once its class is recorded; RemoveShell spawns a new
            // one. It leaves the world at once, so it is not counted again before the frame's end.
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
            // Last in, first out: the most recently added class is taken.
            FireArmRoundClass roundClass = roundClassData[shellCount - 1];
            roundClassData.RemoveAt(shellCount - 1);
            shellCount--;

    
            // Without a DisplayContainer the count still drops, the display refreshes and null is
            // returned.
            if (!hasRoundType || DisplayContainer == null)
            {
                UpdateDisplayMag();
                return null;
            }
            GameObject spawnedShell = Instantiate(
                AM.GetRoundSelfPrefab(storedRoundType, roundClass).GetGameObject(),
                DisplayContainer.position,
                DisplayContainer.rotation
            );

            UpdateDisplayMag();

            return spawnedShell.GetComponent<FVRFireArmRound>();
        }

        private void UpdateDisplayMag()
        {
            if (displayRoot != null)
            {
                // The display is discarded and rebuilt on every change rather than updated in
                // place.
                GameObject.Destroy(displayRoot);
                displayRoot = null;
            }

            if (shellCount <= 0 || DisplayContainer == null || !hasRoundType)
                return;

    
            displayRoot = new GameObject("ShellCaddyDisplay");
            displayRoot.transform.SetParent(DisplayContainer, false);

            for (int i = 0; i < shellCount; i++)
            {
                GameObject shellObj = Instantiate(
                    AM.GetRoundSelfPrefab(storedRoundType, roundClassData[i]).GetGameObject(),
                    displayRoot.transform
                );

                // Each copy sits 2 cm below the previous one, so the fourth (i = 3) is 6 cm down.
                shellObj.transform.localPosition = Vector3.down * i * 0.02f;
                shellObj.transform.localRotation = Quaternion.identity;

                Rigidbody rb = shellObj.GetComponent<Rigidbody>();

                if (rb != null)
                {
                    // Copies are kinematic and have their colliders off, so they stay fixed in the
                    // stack and take part in no collisions.
                    rb.isKinematic = true;
                    rb.detectCollisions = false;
                }

                Collider[] cols = shellObj.GetComponentsInChildren<Collider>();
                foreach (Collider col in cols)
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
            storedRoundType = default;
            if (displayRoot != null)
            {
                Destroy(displayRoot);
                displayRoot = null;
            }
         
            // displayRoot is already gone and the count is zero, so this returns early.
            UpdateDisplayMag();
        }
        public void HandleCollision(Collider other)
        {
            // GetComponent looks only on the collider's own object, so a collider on a child of a
            // round is not accepted.
            var round = other.GetComponent<FVRFireArmRound>();
            if (round != null)
            {
                AddShell(round);
            }
        }

    }
}
