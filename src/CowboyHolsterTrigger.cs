/*
 * Decides whether a held object touching the holster's trigger should be inserted, and if so,
 * passes it to the CowboyHolster along with a reversed-orientation flag. An object must pass these
 * filters in order: holster free and not cooling down, object held and not already stored, size
 * within the limit, and position close enough to the holster mouth. It must then pass a
 * category-specific type, round-type and alignment test. All state and settings live on the shared
 * CowboyHolster. This component only reads them, then calls SetObjectReversed before
 * MountObjectForInsertion.
 */
using FistVR;
using UnityEngine;

public class CowboyHolsterTrigger : MonoBehaviour
{
    [Tooltip("Reference to the CowboyHolster helper managing this trigger.")]
    public CowboyHolster Holster;

    [Tooltip("Directional alignment dot product threshold required to allow holstering.")]
    public float AlignmentThreshold = 0.78f; // ~40 degrees alignment cone

    private void OnTriggerEnter(Collider other)
    {
        // Only a Free holster that is not cooling down reacts, so an occupied or just-emptied
        // holster ignores contacts.
        if (Holster == null) return;
        if (Holster.CurrentState != CowboyHolster.HolsterState.Free) return;
        if (Holster.IsOnCooldown()) return;

        // Searching parents lets a collider on any child part resolve to the object's root
        // FVRPhysicalObject.
        FVRPhysicalObject obj = other.GetComponentInParent<FVRPhysicalObject>();
        // Only objects currently held by a hand qualify. The already-stored object is skipped so
        // its own colliders cannot re-trigger a mount.
        if (obj == null || !obj.IsHeld || obj == Holster.StoredObject) return;

        // Check Object Size constraints
        if (obj.Size > Holster.MaxAllowedSize)
        {
            if (Holster.EnableDebugLogging) Debug.LogWarning("[CowboyHolsterTrigger] Object size exceeds container limit.");
            return;
        }

        // Proximity distance safety net filter (ignores lingering controller colliders)
        float maxDist = (obj is FVRFireArmRound) ? 0.05f : 0.15f;
        if (Vector3.Distance(obj.transform.position, Holster.HolsterMouth.position) > maxDist)
        {
            return;
        }

        // Check Category & Alignment Cones
        bool isPhysicallyHoldable = false;
        bool isReversed = false;

        // Categories are tested in order: round, then magazine, clip or speedloader, then melee,
        // then firearm. Each later block runs only if nothing earlier accepted the object, so with
        // Any the first matching category wins.
        CowboyHolster.ContainerType targetType = Holster.TargetCategory;

        // --- Custom FVR Cartridge Detection ---
        if (targetType == CowboyHolster.ContainerType.Round || targetType == CowboyHolster.ContainerType.Any)
        {
            FVRFireArmRound round = obj as FVRFireArmRound;
            if (round != null)
            {
                if (!Holster.FilterByRoundType || round.RoundType == Holster.AllowedRoundType)
                {
                    // Rounds are measured along their forward axis. Magazines and clips below use
                    // their up axis instead.
                    float dotForward = Vector3.Dot(Holster.HolsterMouth.forward, round.transform.forward);
                    if (dotForward > AlignmentThreshold)
                    {
                        isPhysicallyHoldable = true;
                        isReversed = false;
                    }
                    else if (Holster.AllowBiDirectionalInsertion && dotForward < -AlignmentThreshold)
                    {
                        isPhysicallyHoldable = true;
                        isReversed = true;
                    }
                }
            }
        }

        // --- Custom FVR Magazine & Clip Detection ---
        if (!isPhysicallyHoldable && (targetType == CowboyHolster.ContainerType.Magazine || targetType == CowboyHolster.ContainerType.Any))
        {
            if (obj is FVRFireArmMagazine mag)
            {
                if (!Holster.FilterByRoundType || mag.RoundType == Holster.AllowedRoundType)
                {
                    float dotUp = Vector3.Dot(Holster.HolsterMouth.forward, mag.transform.up);
                    if (dotUp > AlignmentThreshold)
                    {
                        isPhysicallyHoldable = true;
                        isReversed = false;
                    }
                    else if (Holster.AllowBiDirectionalInsertion && dotUp < -AlignmentThreshold)
                    {
                        isPhysicallyHoldable = true;
                        isReversed = true;
                    }
                }
            }
            else if (obj is FVRFireArmClip clip)
            {
                if (!Holster.FilterByRoundType || clip.RoundType == Holster.AllowedRoundType)
                {
                    float dotUp = Vector3.Dot(Holster.HolsterMouth.forward, clip.transform.up);
                    if (dotUp > AlignmentThreshold)
                    {
                        isPhysicallyHoldable = true;
                        isReversed = false;
                    }
                    else if (Holster.AllowBiDirectionalInsertion && dotUp < -AlignmentThreshold)
                    {
                        isPhysicallyHoldable = true;
                        isReversed = true;
                    }
                }
            }
            else if (obj is Speedloader speedloader)
            {
                // A speedloader's round type comes from its first chamber. An empty chamber list
                // or a null first chamber rejects it outright.
                if (speedloader.Chambers.Count > 0 && speedloader.Chambers[0] != null)
                {
                    if (!Holster.FilterByRoundType || speedloader.Chambers[0].Type == Holster.AllowedRoundType)
                    {
                        float dotForward = Vector3.Dot(Holster.HolsterMouth.forward, speedloader.transform.forward);
                        if (dotForward > AlignmentThreshold)
                        {
                            isPhysicallyHoldable = true;
                            isReversed = false;
                        }
                        else if (Holster.AllowBiDirectionalInsertion && dotForward < -AlignmentThreshold)
                        {
                            isPhysicallyHoldable = true;
                            isReversed = true;
                        }
                    }
                }
            }
        }

        // --- Custom Blade & Melee Weapon Detection ---
        if (!isPhysicallyHoldable && (targetType == CowboyHolster.ContainerType.Melee || targetType == CowboyHolster.ContainerType.Any))
        {
            if (!(obj is FVRFireArm)) // Safeguard: Prevent drawing loaded guns halfway into a blade sheath!
            {
                if (obj is FVRMeleeWeapon || obj is AttachableMeleeWeapon || (obj.MP != null && obj.MP.IsMeleeWeapon))
                {
                    // Melee and firearm checks have no reversed branch, so isReversed stays false
                    // for them.
                    float dot = Vector3.Dot(Holster.HolsterMouth.forward, obj.transform.forward);
                    if (dot > AlignmentThreshold) 
                    {
                        isPhysicallyHoldable = true;
                    }
                }
            }
        }

        // --- Custom Firearm Detection ---
        if (!isPhysicallyHoldable && (targetType == CowboyHolster.ContainerType.Firearm || targetType == CowboyHolster.ContainerType.Any))
        {
            FVRFireArm gun = obj as FVRFireArm;
            if (gun != null)
            {
                float dot = Vector3.Dot(Holster.HolsterMouth.forward, gun.transform.forward);
                if (dot > AlignmentThreshold) 
                {
                    isPhysicallyHoldable = true;
                }
            }
        }

        // Mount if target matches!
        if (isPhysicallyHoldable)
        {
            // The reversed flag is set before mounting so the holster already knows the
            // orientation when insertion begins.
            Holster.SetObjectReversed(isReversed);
            Holster.MountObjectForInsertion(obj);
        }
    }
}
