/*
 * Passes each round whose collider, or a parent of it, enters this trigger to the assigned holder,
 * which decides whether it fits. It does nothing without a holder.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class BulletholderReloadTrigger : MonoBehaviour
    {
        public Bulletholder Holder;

        private void OnTriggerEnter(Collider other)
        {
            if (Holder == null)
            {
                Debug.LogWarning("BulletholderReloadTrigger: Holder not assigned.");
                return;
            }

            FVRFireArmRound round = other.GetComponentInParent<FVRFireArmRound>();
            if (round != null)
            {
                Holder.TryPlace(round);
            }
        }
    }
}
