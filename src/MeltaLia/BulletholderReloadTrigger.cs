/*
 * Passes rounds entering a separate trigger collider to the assigned Bulletholder's TryPlace, so
 * the loading zone can sit apart from the holder itself.
 */
using FistVR;
using UnityEngine;

namespace MeltaLia
{
    public class BulletholderReloadTrigger : MonoBehaviour
    {
        public Bulletholder Holder;

        private void OnTriggerEnter(Collider other)
        {
            if(Holder == null)
            {
                Debug.LogWarning("BulletholderReloadTrigger: Holder not assigned.");
                return;
            }

            var round = other.GetComponentInParent<FVRFireArmRound>();
            if (round != null)
            {
                Holder.TryPlace(round);
            }
        }
    }
}
