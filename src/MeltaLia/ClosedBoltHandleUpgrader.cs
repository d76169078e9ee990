using UnityEngine;
using FistVR;

namespace MeltaLia
{
    /// <summary>
    /// A custom ClosedBoltHandle that redirects interactions to the current parent 
    /// ClosedBoltWeapon, supporting handles that sit on attachable closed bolt weapons.
    /// </summary>
    public class AttachableClosedBoltHandle : ClosedBoltHandle
    {
        /// <summary>
        /// Underlying MonoBehaviour lifecycle hook. Resolves the parent weapon from the hierarchy.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // Force hierarchical resolution at runtime
            AttachableClosedBoltWeapon attachable = GetComponentInParent<AttachableClosedBoltWeapon>();
            if (attachable != null)
            {
                ClosedBoltWeapon parentWeapon = attachable.GetComponentInParent<ClosedBoltWeapon>();
                if (parentWeapon != null)
                {
                    Weapon = parentWeapon;
                }
            }
            else
            {
                // Standard fallback if handle is mounted directly on a standard weapon
                ClosedBoltWeapon standardWeapon = GetComponentInParent<ClosedBoltWeapon>();
                if (standardWeapon != null)
                {
                    Weapon = standardWeapon;
                }
            }
        }

        /// <summary>
        /// Virtual to allow MonoBehaviour lifecycle hook override in derived classes.
        /// </summary>
        protected virtual void OnValidate()
        {
            if (Weapon == null)
            {
                AttachableClosedBoltWeapon attachable = GetComponentInParent<AttachableClosedBoltWeapon>();
                if (attachable != null)
                {
                    ClosedBoltWeapon parentWeapon = attachable.GetComponentInParent<ClosedBoltWeapon>();
                    if (parentWeapon != null)
                    {
                        Weapon = parentWeapon;
                    }
                }
                else
                {
                    ClosedBoltWeapon standardWeapon = GetComponentInParent<ClosedBoltWeapon>();
                    if (standardWeapon != null)
                    {
                        Weapon = standardWeapon;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drop this script onto any attachable barrel/repeater prefab that has a 
    /// Closed Bolt Handle as a child. It scrapes the standard handle components, 
    /// removes it, and replaces it with the dynamic attachable variant.
    /// </summary>
    public class AttachableClosedBoltHandleInstaller : MonoBehaviour
    {
        /// <summary>
        /// Underlying MonoBehaviour lifecycle hook.
        /// </summary>
        private void Start()
        {
            // Find all attachable closed bolt weapons (like repeating barrels)
            AttachableClosedBoltWeapon[] attachableWeapons = UnityEngine.Object.FindObjectsOfType<AttachableClosedBoltWeapon>();

            foreach (AttachableClosedBoltWeapon weapon in attachableWeapons)
            {
                TryUpgradeHandle(weapon);
            }
        }

        /// <summary>
        /// Adds an AttachableClosedBoltHandle to the existing handle's GameObject, copies the
        /// public fields over, and destroys the outdated ClosedBoltHandle.
        /// </summary>
        private void TryUpgradeHandle(AttachableClosedBoltWeapon weapon)
        {
            if (weapon == null) return;

            // Get the existing handle game object
            ClosedBoltHandle existingHandle = weapon.Handle;
            if (existingHandle == null) return;

            // Skip if already upgraded
            if (existingHandle is AttachableClosedBoltHandle) return;

            // Attach our redirecting component script onto that handle's game object
            AttachableClosedBoltHandle newHandle = existingHandle.gameObject.AddComponent<AttachableClosedBoltHandle>();

            // Copy the variables from the existing handle to our new handle using reflection
            try
            {
                System.Reflection.FieldInfo[] fields = typeof(ClosedBoltHandle).GetFields(
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance
                );

                foreach (System.Reflection.FieldInfo field in fields)
                {
                    // Awake (run by AddComponent) already pointed Weapon at the parent gun; keep it.
                    if (field.Name == "Weapon" && newHandle.Weapon != null) continue;
                    try
                    {
                        field.SetValue(newHandle, field.GetValue(existingHandle));
                    }
                    catch { }
                }

                // Update the barrel's reference to point to our new component
                weapon.Handle = newHandle;

                // Destroy the original, outdated ClosedBoltHandle
                UnityEngine.Object.Destroy(existingHandle);

                Debug.Log($"[AttachableClosedBoltHandleInstaller] Upgraded handle for weapon '{weapon.name}'.");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[AttachableClosedBoltHandleInstaller] Failed to upgrade handle on '{weapon.name}': {e}");
            }
        }
    }
}
