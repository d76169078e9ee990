/*
 * While mounted on a firearm whose root object is held, this reactivates the player's InfiniteAmmo
 * powerup every RefreshInterval seconds with a short duration. When SuppressHandEffect is set, it
 * invokes a non-public player-body method by reflection right after each activation, passing the
 * stored index. The reflection lookup is cached per instance after the first success.
 */
using FistVR;
using System.Reflection;
using UnityEngine;

namespace MeltaLia
{
    public class InfiniteAmmoAttachment : FVRFireArmAttachment
    {
        /// <summary>
        /// Stays null if the lookup fails, in which case the lookup is retried on each refresh.
        /// </summary>
        private MethodInfo m_deactivateBuffMethod;

        [Header("Infinite Ammo Attachment")]
        [Tooltip("How often (in seconds) the InfiniteAmmo powerup is refreshed while mounted and held.")]
        public float RefreshInterval = 0.5f;

        [Tooltip("Suppresses the built-in hand particle effect that ActivatePower spawns for InfiniteAmmo.")]
        public bool SuppressHandEffect = true;

        private float m_refreshTimer = 0f;
        /// <summary>
        /// One argument array, shared by all instances, reused for every Invoke call.
        /// </summary>
        private static readonly object[] k_infiniteAmmoBuffIndex = { 2 }; // PowerupType.InfiniteAmmo

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            // Only run when actually mounted to a firearm.
            if (curMount == null) return;

            // Resolve player body.
            if (GM.CurrentPlayerBody == null) return;

            // Resolve root object and check if it's held.
            FVRPhysicalObject root = GetRootObject();
            if (root == null || !root.IsHeld) return;

            // Accumulate refresh timer and act when expired.
            m_refreshTimer -= Time.deltaTime;
            if (m_refreshTimer <= 0f)
            {
                // Resetting to the full interval, rather than adding to the remainder, means a
                // long frame never triggers catch-up activations.
                m_refreshTimer = RefreshInterval;

                // Activate infinite ammo powerup on the player body
                GM.CurrentPlayerBody.ActivatePower(
                    PowerupType.InfiniteAmmo,
                    PowerUpIntensity.High,
                    PowerUpDuration.Blip,
                    false,
                    false,
                    -1f
                );

                if (SuppressHandEffect)
                {
                    if (m_deactivateBuffMethod == null)
                    {
                        m_deactivateBuffMethod = typeof(FVRPlayerBody).GetMethod(
                            "DeActivateBuff",
                            BindingFlags.NonPublic | BindingFlags.Instance 
                        );
                    }
                    // If the method is not found, the powerup is still activated and only the
                    // suppression step is skipped.
                    if (m_deactivateBuffMethod != null)
                    {
                        m_deactivateBuffMethod.Invoke(GM.CurrentPlayerBody, k_infiniteAmmoBuffIndex);
                    }
                }
            }
        }
    }
}
