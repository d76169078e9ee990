using UnityEngine;
using System.Collections;
using FistVR;

namespace MeltaLia
{
    /// <summary>
    /// When stabbed into a Sosig whose GameObject name contains one of NameSubstrings (case-insensitive),
    /// this component will: stun (and optionally confuse and shudder) the target Sosig, attempt to lodge into it,
    /// then kill it after the stun duration and optionally destroy this weapon.
    /// </summary>
    public class Stake : FVRPhysicalObject
    {
        [Header("Stun VFX")]
        [Tooltip("Optional particle prefab to spawn when stun is applied")]
        public GameObject StunVfxPrefab;
        [Tooltip("Optional transform on this weapon to use as the VFX spawn point and parent (e.g. the tip). If null, uses this weapon's transform.")]
        public Transform StunVfxSpawnPoint;
        // If this component created a joint and/or reparented, keep references so we can undo later.
        private FixedJoint _createdLodgeJoint = null;
        private Transform _lodgeParentTransform = null;
        [Header("Target matching")]
        [Tooltip("Case-insensitive substrings to match Sosig GameObject name.")]
        public string[] NameSubstrings = new string[] { "zozig", "zosig" };

        [Tooltip("Minimum collision relative velocity magnitude for effect to trigger")]
        public float MinCollisionVelocity = 1.0f;

        [Tooltip("If true, only trigger while this weapon is held")]
        public bool OnlyWhenHeld = true;

        [Header("Stun then kill")]
        [Tooltip("How long to stun the Zozig before killing it (seconds)")]
        public float StunDuration = 2.0f;
        [Tooltip("If true, also apply Confusion for the same duration (this is what shows the spinning icon above the Sosig head)")]
        public bool AlsoConfuse = true;
        [Tooltip("If true, also apply Shudder to knock the Sosig into ragdoll briefly")]
        public bool AlsoShudder = true;
        [Tooltip("Shudder intensity (higher = longer ragdoll recovery)")]
        public float ShudderAmount = 1.5f;
        [Tooltip("If true, attempt to lodge into the sosig link before/while stunned")]
        public bool AttemptLodge = true;
        [Tooltip("If true destroy this weapon after KillDestroyDelay seconds")]
        public bool DestroyWeaponAfter = true;
        [Tooltip("Delay before destroying this weapon after kill (seconds)")]
        public float KillDestroyDelay = 0.5f;
        [Tooltip("Delay in seconds before the stun VFX prefab is spawned after impact (0 = immediate)")]
        public float StunVfxDelay = 0.0f;
        [Tooltip("If > 0, auto-destroy the spawned VFX after this many seconds")]
        public float StunVfxLifetime = 5.0f;
        [Tooltip("Debug logging")]
        public bool DebugLogOnAction = false;

        [Header("Stab filter")]
        [Tooltip("If true, only trigger the stun/kill when the base melee system recognises this as a stab (MP.IsJointedToObject). Requires CanNewStab and stab colliders to be configured on this weapon.")]
        public bool RequireStab = true;

        private bool m_hasTriggered = false;

        public override void OnCollisionEnter(Collision col)
        {
            base.OnCollisionEnter(col);
            if (m_hasTriggered) return;
            if (OnlyWhenHeld && !IsHeld) return;
            if (col.relativeVelocity.magnitude < MinCollisionVelocity) return;

            // Only proceed when the melee-weapon system flags this as a stab (MeleeWeapon.IsJointedToObject).
            if (RequireStab && !MP.IsJointedToObject)
            {
                if (DebugLogOnAction) Debug.Log("Stake: RequireStab is true but MP.IsJointedToObject is false — ignoring collision.");
                return;
            }

            // Inspect every contact of the collision and try each contact's collider to find the Sosig.
            var contacts = col.contacts;
            foreach (var contact in contacts)
            {
                Collider hitCollider = contact.otherCollider ?? contact.thisCollider ?? col.collider;
                if (hitCollider == null) continue;

                if (TryTriggerOnCollider(hitCollider, col, contact.point, contact.normal))
                {
                    break;
                }
            }

            // Fallback: if none of contact colliders matched, try the top-level collider and its ancestors.
            if (!m_hasTriggered && col.collider != null)
            {
                Vector3 fallbackPoint = contacts.Length > 0 ? contacts[0].point : col.collider.ClosestPoint(transform.position);
                Vector3 fallbackNormal = contacts.Length > 0 ? contacts[0].normal : (transform.position - col.collider.transform.position).normalized;
                TryTriggerOnCollider(col.collider, col, fallbackPoint, fallbackNormal);
            }
        }

        private bool TryTriggerOnCollider(Collider hitCollider, Collision col, Vector3 contactPoint, Vector3 contactNormal)
        {
            if (hitCollider == null) return false;

            // Try common ways to find a Sosig from a collider:
            SosigLink linkComp = hitCollider.GetComponentInParent<SosigLink>();
            Sosig sos = null;
            Rigidbody targetRB = null;
            Transform linkTransform = null;

            if (linkComp != null)
            {
                sos = linkComp.S;
                targetRB = linkComp.R;
                linkTransform = linkComp.transform;
            }
            else
            {
                sos = hitCollider.GetComponentInParent<Sosig>();
                // If there's no direct link, try to find a Sosig-level link and use its rigidbody
                if (sos != null)
                {
                    SosigLink linkInSos = sos.GetComponentInChildren<SosigLink>();
                    if (linkInSos != null)
                    {
                        targetRB = linkInSos.R;
                        linkTransform = linkInSos.transform;
                    }
                }
            }

            // If still not found, give up for this collider
            if (sos == null) return false;

            // Check name match: compare lowercase against the sosig root GameObject name
            string sosigName = (sos.gameObject.name ?? string.Empty ).ToLowerInvariant();
            bool nameMatches = false;
            foreach (string s in NameSubstrings)
            {
                if (string.IsNullOrEmpty(s)) continue;
                if (sosigName.IndexOf(s.ToLowerInvariant(), System.StringComparison.Ordinal) >= 0) { nameMatches = true; break; }
            }
            if (!nameMatches) return false;

            // Passed name match. Now attempt stun/lodge.
            m_hasTriggered = true;

            // Attempt to set IFF damage source (nice-to-have)
            try
            {
                if (GM.CurrentPlayerBody != null)
                {
                    sos.SetLastIFFDamageSource(GM.CurrentPlayerBody.GetPlayerIFF());
                }
            }
            catch (System.Exception e)
            {
                if (DebugLogOnAction) Debug.LogWarning("Stake: set IFF failed: " + e);
            }

            // Use contact info if not zero, otherwise fallback to nearest point and direction
            if (contactPoint == Vector3.zero && hitCollider != null) contactPoint = hitCollider.ClosestPoint(transform.position);
            if (contactNormal == Vector3.zero && hitCollider != null) contactNormal = (transform.position - contactPoint).normalized;

            // 1) Stun immediately so the sosig stops moving/aggroing.
            try
            {
                sos.Stun(StunDuration);
                if (DebugLogOnAction) Debug.Log($"Stake: stunned '{sos.gameObject.name}' for {StunDuration}s");
            }
            catch (System.Exception e)
            {
                Debug.LogError("Stake: stun exception: " + e);
            }

            // 2) Optionally confuse — this is the effect that shows the spinning icon above the Sosig.
            if (AlsoConfuse)
            {
                try
                {
                    sos.Confuse(StunDuration);
                    if (DebugLogOnAction) Debug.Log($"Stake: confused '{sos.gameObject.name}' for {StunDuration}s");
                }
                catch (System.Exception e)
                {
                    if (DebugLogOnAction) Debug.LogWarning("Stake: confuse failed: " + e);
                }
            }

            // 3) Optionally shudder — knocks the Sosig into ragdoll for a short time.
            if (AlsoShudder)
            {
                try
                {
                    sos.Shudder(ShudderAmount);
                    if (DebugLogOnAction) Debug.Log($"Stake: shuddered '{sos.gameObject.name}' with amount {ShudderAmount}");
                }
                catch (System.Exception e)
                {
                    if (DebugLogOnAction) Debug.LogWarning("Stake: shudder failed: " + e);
                }
            }

            // Spawn stun VFX effect at the weapon if a prefab is provided.
            if (StunVfxPrefab != null)
            {
                if (StunVfxDelay <= 0f)
                {
                    SpawnStunVfxOnWeapon();
                }
                else
                {
                    StartCoroutine(SpawnStunVfxOnWeaponDelayed(StunVfxDelay));
                }
            }

            // 4) Attempt lodge parenting: create a FixedJoint to the target's rigidbody so the weapon moves with it.
            bool lodged = false;
            if (AttemptLodge && targetRB != null)
            {
                try
                {
                    lodged = TryLodgeIntoTarget(targetRB, linkTransform, contactPoint, contactNormal);
                }
                catch (System.Exception e)
                {
                    if (DebugLogOnAction) Debug.LogWarning("Stake: lodge failed: " + e);
                    lodged = false;
                }
            }

            // 5) Kill the Sosig after delay. KillAfterDelayCoroutine always runs and will optionally
            // destroy the weapon if `DestroyWeaponAfter` is true — note `TryRemoveLodgeJoint()` is only
            // called inside the destroy path, so if `DestroyWeaponAfter` is false the weapon remains
            // joined/parented to the Sosig part (stuck/lodged). Adjust the setting as needed.
            StartCoroutine(KillAfterDelayCoroutine(sos, targetRB, linkTransform, contactPoint, contactNormal, StunDuration));

            return true;
        }

        private void SpawnStunVfxOnWeapon()
        {
            try
            {
                Transform spawnPoint = StunVfxSpawnPoint != null ? StunVfxSpawnPoint : this.transform;

                // Instantiate the prefab at the spawn point position and keep it parented to the
                // spawn point so it follows/lodges with the weapon.
                var vfxGO = GameObject.Instantiate(StunVfxPrefab, spawnPoint.position, spawnPoint.rotation);
                vfxGO.transform.SetParent(spawnPoint, true);
                vfxGO.transform.localPosition = Vector3.zero;
                vfxGO.transform.localRotation = Quaternion.identity;

                if (StunVfxLifetime > 0f)
                {
                    GameObject.Destroy(vfxGO, StunVfxLifetime);
                }

                if (DebugLogOnAction) Debug.Log("Stake: VFX spawned on weapon at " + spawnPoint.name);
            }
            catch (System.Exception e)
            {
                if (DebugLogOnAction) Debug.LogWarning("Stake: spawn stun vfx failed: " + e);
            }
        }

        private IEnumerator SpawnStunVfxOnWeaponDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (this != null && this.gameObject != null)
            {
                SpawnStunVfxOnWeapon();
            }
            yield break;
        }

        private IEnumerator KillAfterDelayCoroutine(Sosig sos, Rigidbody targetRB, Transform linkTransform, Vector3 contactPoint, Vector3 contactNormal, float delay)
        {
            // Wait the stun duration before killing so we actually get the "stunned then killed" beat.
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            // If we did not lodge earlier, try again right now; this handles the case where the sosig was already moving
            // when first hit and we delayed the lodge until after stun completes.
            if (sos != null)
            {
                if (AttemptLodge && targetRB != null && _createdLodgeJoint == null)
                {
                    try
                    {
                        TryLodgeIntoTarget(targetRB, linkTransform, contactPoint, contactNormal);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    sos.SosigDies(FistVR.Damage.DamageClass.Melee, FistVR.Sosig.SosigDeathType.JointSever);
                    if (DebugLogOnAction) Debug.Log($"Stake: killed '{sos.gameObject.name}' after stun");
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Stake: kill exception: " + e);
                }

                // Now that we've killed (or attempted to kill) the sosig, weapon can be destroyed if requested
                if (DestroyWeaponAfter)
                {
                    if (KillDestroyDelay > 0f)
                    {
                        yield return new WaitForSeconds(KillDestroyDelay);
                    }
                    else
                    {
                        yield return null;
                    }
                    // Remove lodge joint (and reattach transform if it was reparented) before destroying
                    TryRemoveLodgeJoint();
                    Destroy(gameObject);
                }
            }

            yield break;
        }

        private bool TryLodgeIntoTarget(Rigidbody targetRB, Transform linkTransform, Vector3 contactPoint, Vector3 contactNormal)
        {
            if (targetRB == null) return false;

            // Must have a RootRigidbody to attach a joint component.
            if (RootRigidbody == null)
            {
                if (DebugLogOnAction) Debug.LogWarning("Stake: no RootRigidbody to lodge with.");
                return false;
            }

            // If FixedJoint already exists, don't duplicate.
            if (_createdLodgeJoint != null) return true;

            // Snap the weapon's position to the contact (optional)
            if (contactPoint != Vector3.zero) transform.position = contactPoint;
            // rotate to point away from surface (so weapon tip sticks out)
            if (contactNormal != Vector3.zero) transform.rotation = Quaternion.LookRotation(-contactNormal, Vector3.up);

            // If a link transform exists, parent nicely so the weapon moves with the limb.
            // Record that we changed the parent so we can reliably undo it later.
            if (linkTransform != null)
            {
                transform.SetParent(linkTransform, true);
                _lodgeParentTransform = linkTransform;
            }

            // Create a joint on the target object
            try
            {
                _createdLodgeJoint = targetRB.gameObject.AddComponent<FixedJoint>();
                _createdLodgeJoint.enableCollision = false;
                _createdLodgeJoint.connectedBody = RootRigidbody;
            }
            catch (System.Exception e)
            {
                if (DebugLogOnAction) Debug.LogWarning("Stake: failed to create FixedJoint: " + e);
                _createdLodgeJoint = null;
                return false;
            }

            // Make our rigidbody kinematic so physics doesn't push it away
            try
            {
                RootRigidbody.isKinematic = true;
                RootRigidbody.velocity = Vector3.zero;
                RootRigidbody.angularVelocity = Vector3.zero;
            }
            catch (System.Exception e)
            {
                if (DebugLogOnAction) Debug.LogWarning("Stake: couldn't set kinematic on RootRigidbody: " + e);
            }

            return true;
        }

        /// <summary>
        /// Attempts to tidy up any lodging actions made by this weapon: remove created joints and
        /// restore the transform parent to world if we reparented it.
        /// Safe to call multiple times or when nothing was lodged.
        /// </summary>
        private void TryRemoveLodgeJoint()
        {
            // Destroy any joint we created (Unity will clean it up).
            if (_createdLodgeJoint != null)
            {
                try
                {
                    Destroy(_createdLodgeJoint);
                    _createdLodgeJoint = null;
                }
                catch
                {
                    // ignore destruction errors
                }
            }

            // If we reparented the weapon, undo it; only reset if we were the one who changed the parent.
            if (_lodgeParentTransform != null)
            {
                try
                {
                    if (transform != null && transform.IsChildOf(_lodgeParentTransform))
                        transform.SetParent(null, true);
                }
                catch
                {
                    // ignore parenting errors
                }
                _lodgeParentTransform = null;
            }
        }
    }
}
