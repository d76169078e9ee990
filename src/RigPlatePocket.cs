/*
 * Holds at most one ballistic armor plate in a rig pocket. A plate entering the trigger is
 * remembered as hovered. Update docks it once no hand holds it, then snaps the docked plate to
 * dockTransform every frame and applies the retention flap as a pickup lock. Grabbing a docked
 * plate undocks it. While docked, collisions between the plate and the rig's solid colliders,
 * cached once in Awake, are ignored, and undocking restores them.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;

public class RigPlatePocket : MonoBehaviour
{
    [Tooltip("Reference to the parent ArmoredRig. If unassigned, automatically resolves from parents.")]
    public ArmoredRig rig;

    [Tooltip("Target local transform where the plate sits when docked inside the pocket.")]
    public Transform dockTransform;

    [Tooltip("If false, the retention flap is closed and the plate cannot be grabbed out of the pocket.")]
    public bool isRetentionOpen = false;

    [Tooltip("Audio played when a plate snaps into the pocket.")]
    public AudioEvent insertSound;

    [Tooltip("Audio played when a plate is pulled out of the pocket.")]
    public AudioEvent extractSound;

    /// <summary>
    /// _currentPlate is the docked plate, while _hoveredPlate is a candidate inside the trigger
    /// waiting to be released.
    /// </summary>
    private BallisticArmorPlate _currentPlate;
    private BallisticArmorPlate _hoveredPlate;
    /// <summary>
    /// Filled only in Awake, so solid colliders added to the rig afterwards are not included in
    /// collision ignores.
    /// </summary>
    private List<Collider> _rackColliders = new List<Collider>();

    public BallisticArmorPlate SlottedPlate
    {
        get
        {
            return _currentPlate;
        }
    }

    private void Awake()
    {
        if (rig == null)
        {
            rig = GetComponentInParent<ArmoredRig>();
        }

        if (dockTransform == null)
        {
            dockTransform = transform;
        }

        CacheRigColliders();
    }

    private void CacheRigColliders()
    {
        _rackColliders.Clear();
        if (rig != null)
        {
            Collider[] colliders = rig.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] != null && !colliders[i].isTrigger)
                {
                    _rackColliders.Add(colliders[i]);
                }
            }
        }
    }

    private void Update()
    {
        // Docking happens only while the pocket is empty and the hovered plate is no longer held,
        // so releasing a plate inside the trigger drops it in.
        if (_hoveredPlate != null && _currentPlate == null)
        {
            if (!_hoveredPlate.IsHeld)
            {
                DockPlate(_hoveredPlate);
                _hoveredPlate = null;
            }
        }

        if (_currentPlate != null)
        {
            // A docked plate that becomes held is undocked. With the flap closed its pickup is
            // locked, so this path needs an open flap.
            if (_currentPlate.IsHeld)
            {
                UndockPlate();
            }
            else
            {
                // Re-snapping every frame keeps the plate on the dock as the rig moves, and
                // re-applies the flap state.
                _currentPlate.transform.position = dockTransform.position;
                _currentPlate.transform.rotation = dockTransform.rotation;
                _currentPlate.IsPickUpLocked = !isRetentionOpen;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Entries are ignored while a plate is docked, so no second plate can become a candidate.
        if (other == null || _currentPlate != null) return;
        // The rigidbody's own object is checked first. A collider without one falls back to
        // searching its parents.
        BallisticArmorPlate plate = (other.attachedRigidbody != null) ? other.attachedRigidbody.GetComponent<BallisticArmorPlate>() : other.GetComponentInParent<BallisticArmorPlate>();
        if (plate != null)
        {
            _hoveredPlate = plate;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == null) return;
        BallisticArmorPlate plate = (other.attachedRigidbody != null) ? other.attachedRigidbody.GetComponent<BallisticArmorPlate>() : other.GetComponentInParent<BallisticArmorPlate>();
        // Only the tracked candidate is cleared, so a different plate leaving does not cancel the
        // current one.
        if (plate != null && plate == _hoveredPlate)
        {
            _hoveredPlate = null;
        }
    }

    public void DockPlate(BallisticArmorPlate plate)
    {
        if (plate == null) return;

        _currentPlate = plate;
        // The plate is frozen and its motion cleared. detectCollisions stays on so it can still be
        // hit while docked.
        _currentPlate.SetIsKinematicLocked(true);
        if (_currentPlate.RootRigidbody != null)
        {
            _currentPlate.RootRigidbody.velocity = Vector3.zero;
            _currentPlate.RootRigidbody.angularVelocity = Vector3.zero;
            _currentPlate.RootRigidbody.isKinematic = true;
            _currentPlate.RootRigidbody.detectCollisions = true;
        }

        _currentPlate.transform.position = dockTransform.position;
        _currentPlate.transform.rotation = dockTransform.rotation;
        _currentPlate.IsPickUpLocked = !isRetentionOpen;

        // Ignore collisions between plate and rack
        SetCollisionIgnores(_currentPlate, true);

        if (insertSound != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, insertSound, dockTransform.position);
        }
    }

    public void UndockPlate()
    {
        if (_currentPlate == null) return;

        // Collisions with the rig are restored before physics resumes, so the released plate
        // cannot pass through the rig.
        SetCollisionIgnores(_currentPlate, false);
        _currentPlate.SetIsKinematicLocked(false);
        if (_currentPlate.RootRigidbody != null)
        {
            _currentPlate.RootRigidbody.isKinematic = false;
        }
        _currentPlate.IsPickUpLocked = false;

        if (extractSound != null)
        {
            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, extractSound, dockTransform.position);
        }

        // Cleared last, after the sound, so Update stops snapping the plate from the next frame.
        _currentPlate = null;
    }

    public void ToggleRetentionFlap()
    {
        // The new flap state reaches a docked plate at once rather than waiting for the next
        // Update.
        isRetentionOpen = !isRetentionOpen;
        if (_currentPlate != null)
        {
            _currentPlate.IsPickUpLocked = !isRetentionOpen;
        }
    }

    private void SetCollisionIgnores(BallisticArmorPlate plate, bool ignore)
    {
        if (plate == null) return;
        Collider[] plateColliders = plate.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < _rackColliders.Count; i++)
        {
            Collider rackCol = _rackColliders[i];
            if (rackCol == null) continue;
            for (int j = 0; j < plateColliders.Length; j++)
            {
                Collider plateCol = plateColliders[j];
                // The plate's trigger colliders are skipped, and each remaining plate collider is
                // paired with every cached rig collider.
                if (plateCol == null || plateCol.isTrigger) continue;
                Physics.IgnoreCollision(rackCol, plateCol, ignore);
            }
        }
    }
}
