/*
 * Holds loose rounds in fixed slot transforms. A round entering a trigger on the holder, or one
 * passed in by a separate reload trigger, goes to TryPlace, which picks the lowest free slot and
 * hands off to PlaceAtIndex. PlaceAtIndex releases the round from the hand, moves and aligns it
 * through PlaceAtSlot, holds it kinematic under its slot and records it in _storedRounds, until
 * RemoveAt lets it go (as it does for a round the player takes out by hand). _storedRounds is
 * indexed the same way as BulletSlots and NumRounds counts its non-null entries. Awake must run
 * before any placement because it sizes that array.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace MeltaLia
{
    public class Bulletholder : FVRPhysicalObject
    {
        [Header("Bullet Slots")]
        [Tooltip("Positions where rounds will be placed. Order defines fill order.")]
        public List<Transform> BulletSlots = new List<Transform>();

        [Header("Visuals (optional)")]
        public MeshRenderer SlotHighlight;

        [Header("Behaviors")]
        public bool ClearVelocityOnPlace = true;

        [Header("Capacity")]
        public int capacity = 8;
        #region Vars

        private FVRFireArmRound[] _storedRounds;

        public int NumRounds { get; private set; }
        #endregion

        #region Unity
        protected void Awake()
        {
            base.Awake();
            if (BulletSlots == null) BulletSlots = new List<Transform>();
            // Capacity is clamped to the slot count: 8 with 6 slots becomes 6, and 0 or a negative
            // value also becomes 6, so every index below capacity has a slot entry.
            if (capacity <= 0 || capacity > BulletSlots.Count) capacity = BulletSlots.Count;

            _storedRounds = new FVRFireArmRound[capacity];
            NumRounds = 0;
            UpdateBulletDisplay();
        }


        public bool TryPlace(FVRFireArmRound round)
        {
            if (round == null || NumRounds >= capacity || capacity <= 0) {
                Debug.Log("TryPlace failed: round is null or holder is full.");
                return false; }

            // Slots are filled in list order, and a null slot transform is skipped rather than
            // filled.
            int freeIndex = FindFirstFreeSlot();
            if (freeIndex < 0)
            {
                Debug.Log("TryPlace failed: no free slot found.");
                return false;
            }

            Debug.Log($"TryPlace: placing round at slot {freeIndex}");
            return PlaceAtIndex(round, freeIndex);
        }

        public bool PlaceAtIndex(FVRFireArmRound round, int index)
        {
            // The index must be below both capacity and the slot count, the slot must exist and
            // be empty, and the round must not be held already; any failure returns false and
            // leaves the round untouched.
            if (round == null || index < 0 || index >= capacity || index >= BulletSlots.Count)
            {
                Debug.Log("PlaceAtIndex failed: invalid round or index " + index);
                return false;
            }

            if (BulletSlots[index] == null)
            {
                Debug.Log($"PlaceAtIndex failed: slot {index} is null");
                return false;
            }

            if (_storedRounds[index] != null)
            {
                Debug.Log($"PlaceAtIndex failed: slot {index} already occupied");
                return false;
            }

            if (System.Array.IndexOf(_storedRounds, round) >= 0)
            {
                Debug.Log("PlaceAtIndex failed: round is already held");
                return false;
            }

            // Break hand interaction first, so the hand's velocity is not handed on to a placed round
            if (round != null) round.ForceBreakInteraction();

            // The round is positioned before it is recorded and counted, and held there, kinematic
            // under its slot, so it rides with the holder instead of falling out.
            PlaceAtSlot(round, BulletSlots[index]);
            if (round.RootRigidbody != null) round.RootRigidbody.isKinematic = true;
            round.transform.SetParent(BulletSlots[index], true);
            _storedRounds[index] = round;
            NumRounds += 1;
            UpdateBulletDisplay();
            Debug.Log($"PlaceAtIndex: round placed at slot {index}");
            return true;
        }

        public FVRFireArmRound RemoveAt(int index)
        {
            // Returns the stored round without moving it, let go of by its slot; an empty slot or an
            // out-of-range index returns null and leaves NumRounds unchanged.
            if (index < 0 || index >= capacity) return null;
            var r = _storedRounds[index];
            if (r != null)
            {
                _storedRounds[index] = null;
                r.transform.SetParent(null, true);
                if (r.RootRigidbody != null) r.RootRigidbody.isKinematic = false;
                NumRounds -= 1;
                UpdateBulletDisplay();
            }
            return r;
        }

        public FVRFireArmRound GetAt(int index)
        {
            if (index < 0 || index >= capacity) return null;
            return _storedRounds[index];
        }

        public void ClearAll()
        {
            // Lets go of every round; the rounds themselves stay where they are.
            for (int i = 0; i < capacity; i++) RemoveAt(i);
            NumRounds = 0;
            UpdateBulletDisplay();
        }

        // ------------------------------------------------------------------------
        // Internals
        // ------------------------------------------------------------------------
        private void PlaceAtSlot(FVRFireArmRound round, Transform slot)
        {
            if (slot == null) return;
            Vector3 holderUp = transform.up;

            // Reset velocities
            Rigidbody rb = round.RootRigidbody != null ? round.RootRigidbody : round.GetComponent<Rigidbody>();
            // Velocities are zeroed only when ClearVelocityOnPlace is set.
            if (rb != null && ClearVelocityOnPlace)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }


            // Points the round's forward along the holder's forward and its up along the holder's
            // up, so every round stands along the holder's up axis.
            round.transform.rotation = Quaternion.LookRotation(transform.forward, holderUp);


            // Without a collider the round's pivot is placed on the slot instead.
            if (TryGetBaseAndTipAlongUp(round, holderUp, out float baseAlongUp, out float tipAlongUp))
            {
                // currentBaseAlongUp before move
                float slotAlongUp = Vector3.Dot(slot.position, holderUp);
                // Moves the round along up so the lowest point of its collider bounds sits level
                // with the slot: a slot at 0.10 and a base at 0.13 give -0.03, a 3 cm drop.
                float deltaAxial = slotAlongUp - baseAlongUp;
                round.transform.position += holderUp * deltaAxial;

                // Lateral centering: match XZ with collider center projection
                Collider col = round.GetComponentInChildren<Collider>();
                Bounds b = col.bounds;
                Vector3 slotOnPlane = Vector3.ProjectOnPlane(slot.position, holderUp);
                Vector3 centerOnPlane = Vector3.ProjectOnPlane(b.center, holderUp);
                // The bounds centre is then slid sideways onto the slot, leaving the height set by
                // the previous step unchanged.
                Vector3 lateralCorrection = slotOnPlane - centerOnPlane;
                round.transform.position += lateralCorrection;
            }
            else
            {
                // Fallback
                round.transform.position = slot.position;
            }

            if (SlotHighlight != null)
            {
                // The highlight follows the most recently filled slot.
                SlotHighlight.transform.position = slot.position;
            }
        }

        private bool TryGetBaseAndTipAlongUp(FVRFireArmRound round, Vector3 up, out float baseAlongUp, out float tipAlongUp)
        {
            baseAlongUp = tipAlongUp = 0f;
            Collider col = round.GetComponentInChildren<Collider>();
            if (col == null) return false;

            Bounds b = col.bounds;
            // The lowest and highest projections of the world-space bounds corners onto up, whichever
            // corners they are; returns false, with both values zero, when the round has no collider
            // in its hierarchy.
            float reach = Vector3.Dot(b.extents, new Vector3(Mathf.Abs(up.x), Mathf.Abs(up.y), Mathf.Abs(up.z)));
            baseAlongUp = Vector3.Dot(b.center, up) - reach;
            tipAlongUp = Vector3.Dot(b.center, up) + reach;
            return true;
        }

        private int FindFirstFreeSlot()
        {
            for (int i = 0; i < capacity; i++)
            {
                // Indices without a slot transform are never offered, and -1 means every usable
                // slot is taken.
                if (i >= BulletSlots.Count || BulletSlots[i] == null)
                {
                    continue;
                }
                if (_storedRounds[i] == null) return i;
            }
            return -1;
        }

        

        public void UpdateBulletDisplay()
        {
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            // A round the player takes out by hand leaves its slot.
            for (int i = 0; i < capacity; i++)
                if (_storedRounds[i] != null && _storedRounds[i].IsHeld) RemoveAt(i);
        }

        private void OnTriggerEnter(Collider other)
        {
            // GetComponentInParent lets a collider on a child of a round trigger placement.
            var round = other.GetComponentInParent<FVRFireArmRound>();
            if (round == null) return;
            TryPlace(round);
        }
        #endregion
    }
}
