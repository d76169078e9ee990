using System.Collections.Generic;
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class Bulletholder : FVRPhysicalObject
    {
        [Header("Visuals (optional)")]
        public MeshRenderer SlotHighlight;
        private FVRFireArmRound[] _storedRounds;

        [Header("Bullet Slots")]
        [Tooltip("Positions where rounds will be placed. Order defines fill order.")]
        public List<Transform> BulletSlots = new List<Transform>();

        [Header("Behaviors")]
        public bool ClearVelocityOnPlace = true;

        [Header("Capacity")]
        public int capacity = 8;

        public int NumRounds { get; private set; }


        protected void Awake()
        {
            base.Awake();
            if (BulletSlots == null) BulletSlots = new List<Transform>();
            if (capacity <= 0 || capacity > BulletSlots.Count) capacity = BulletSlots.Count;
            _storedRounds = new FVRFireArmRound[capacity];
            NumRounds = 0;
            UpdateBulletDisplay();
        }

        public bool TryPlace(FVRFireArmRound round)
        {
            if (round == null || NumRounds >= capacity || capacity <= 0)
            {
                Debug.Log("TryPlace failed: round is null or holder is full.");
                return false;
            }

            int targetIndex = FindFirstFreeSlot();
            if (targetIndex < 0)
            {
                Debug.Log("TryPlace failed: no free slot found.");
                return false;
            }

            Debug.Log("TryPlace: placing round at slot " + targetIndex);
            return PlaceAtIndex(round, targetIndex);
        }

        public bool PlaceAtIndex(FVRFireArmRound round, int index)
        {
            if (round == null || index < 0 || index >= capacity || index >= BulletSlots.Count)
            {
                Debug.Log("PlaceAtIndex failed: invalid round or index " + index);
                return false;
            }

            if (BulletSlots[index] == null)
            {
                Debug.Log("PlaceAtIndex failed: slot " + index + " is null");
                return false;
            }

            if (_storedRounds[index] != null)
            {
                Debug.Log("PlaceAtIndex failed: slot " + index + " already occupied");
                return false;
            }

            if (System.Array.IndexOf(_storedRounds, round) >= 0)
            {
                Debug.Log("PlaceAtIndex failed: round is already held");
                return false;
            }

            PlaceAtSlot(round, BulletSlots[index]);
            _storedRounds[index] = round;
            NumRounds++;
            UpdateBulletDisplay();
            
            // Release the round from any hand currently holding it
            FVRInteractiveObject iobj = round;
            if (iobj != null)
            {
                iobj.ForceBreakInteraction();
            }

            // Hold the round in its slot, kinematic under it, so it rides with the holder
            if (round.RootRigidbody != null) round.RootRigidbody.isKinematic = true;
            round.transform.SetParent(BulletSlots[index], true);
            
            Debug.Log("PlaceAtIndex: round placed at slot " + index);
            return true;
        }

            public FVRFireArmRound RemoveAt(int index)
        {
            if (index < 0 || index >= capacity) return null;
            var removed = _storedRounds[index];
            if (removed != null)
            {
                _storedRounds[index] = null;
                removed.transform.SetParent(null, true);
                if (removed.RootRigidbody != null) removed.RootRigidbody.isKinematic = false;
                NumRounds--;
                UpdateBulletDisplay();
            }
            return removed;
        }

        public FVRFireArmRound GetAt(int index)
        {
            if (index < 0 || index >= capacity) return null;
            return _storedRounds[index];
        }

        public void ClearAll()
        {
            for (int i = 0; i < capacity; i++) RemoveAt(i);
            NumRounds = 0;
            UpdateBulletDisplay();
        }

        private void PlaceAtSlot(FVRFireArmRound round, Transform slot)
        {
            if (slot == null) return;

            Vector3 up = this.transform.up; // axis of rounds

            Rigidbody rb = round.RootRigidbody != null
                ? round.RootRigidbody
                : round.GetComponent<Rigidbody>();

            // Optional: stop physics from yeeting the round away
            if (rb != null && ClearVelocityOnPlace)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            // Align round forward with holder forward and round up with holder up
            round.transform.rotation = Quaternion.LookRotation(transform.forward, up);


            // First step: lengthwise alignment via up direction
            float baseAlongUp;
            float tipAlongUp;
            if (TryGetBaseAndTipAlongUp(round, up, out baseAlongUp, out tipAlongUp))
            {
                // Where we want the base to go, along holder up
                float targetAlongUp = Vector3.Dot(slot.position, up);

                // Move round along up so base sits at targetAlongUp
                float deltaUp = targetAlongUp - baseAlongUp;
                round.transform.position += up * deltaUp;

                // Second step: the bbox is axis-aligned, so after rotation the center is not
                // exactly on the bullet axis. Correct only the in-plane offset perpendicular to up,
                // keeping the current height along up so the base stays lined up.

                Collider col = round.GetComponentInChildren<Collider>();
                Bounds b = col.bounds;

                // Project "center" and "slot" onto the plane perpendicular to holder up
                Vector3 slotPlane = Vector3.ProjectOnPlane(slot.position, up);
                Vector3 centerPlane = Vector3.ProjectOnPlane(b.center, up);

                // This is how far off we are in the XZ plane (perpendicular to up)
                Vector3 deltaPlane = slotPlane - centerPlane;

                // Apply only that in-plane correction, leaving vertical component alone
                round.transform.position += deltaPlane;
            }
            else
            {
                // Fallback: just snap the transform to the slot, no XZ magic
                round.transform.position = slot.position;
            }

            if (SlotHighlight != null)
            {
                SlotHighlight.transform.position = slot.position;
            }
        }

        private bool TryGetBaseAndTipAlongUp(FVRFireArmRound round, Vector3 up, out float baseAlongUp, out float tipAlongUp)
        {
            baseAlongUp = tipAlongUp = 0f;

            Collider col = round.GetComponentInChildren<Collider>();
            if (col == null) return false;

            Bounds b = col.bounds;
            // Lowest and highest projections of the bounds corners onto up, whichever corners they are
            float reach = Vector3.Dot(b.extents, new Vector3(Mathf.Abs(up.x), Mathf.Abs(up.y), Mathf.Abs(up.z)));

            float d0 = Vector3.Dot(b.center, up) - reach;
            float d1 = Vector3.Dot(b.center, up) + reach;

            baseAlongUp = d0;
            tipAlongUp = d1;

            return true;
        }

        // Find first free slot index (used by TryPlace)
        private int FindFirstFreeSlot()
        {
            for (int i = 0; i < capacity; i++)
            {
                if (i >= BulletSlots.Count || BulletSlots[i] == null)
                {
                    // skip invalid slot entries
                    continue;
                }
                if (_storedRounds[i] == null) return i;
            }
            return -1;
        }

        public void UpdateBulletDisplay()
        {
            for (int i = 0; i < BulletSlots.Count; i++)
            {
                if (BulletSlots[i] != null)
                {
                }
            }
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            // A round the player takes out by hand leaves its slot
            for (int i = 0; i < capacity; i++)
                if (_storedRounds[i] != null && _storedRounds[i].IsHeld) RemoveAt(i);
        }

        private void OnTriggerEnter(Collider other)
        {
            var round = other.GetComponentInParent<FVRFireArmRound>();
            if (round == null) return;
            TryPlace(round);
        }
    }
}
