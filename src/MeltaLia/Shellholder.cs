/*
 * A slot that takes in a round on trigger contact, keeps a reference to it, and shows a generated
 * proxy mesh in its place. Awake builds the proxy object under this transform. SetRound stores the
 * round, sets IsFull and refreshes the proxy through UpdateProxyDisplay. A grab passes the round
 * into the hand when the holder allows manual extraction and is accessible.
 */
using UnityEngine;
using FistVR;

namespace MeltaLia
{
    public class Shellholder : FVRInteractiveObject
    {
        [Header("Shellholder Config")]
        public bool IsManuallyExtractable;
        public bool IsAccessible;
        /// <summary>
        /// Mirrors whether m_round is set. SetRound keeps the two in step, and OnTriggerEnter
        /// ignores rounds while this is true.
        /// </summary>
        public bool IsFull;

        private FVRFireArmRound m_round;
        /// <summary>
        /// The round last handed out, not taken in again until it has left the trigger.
        /// </summary>
        private FVRFireArmRound m_handedOut;

        [Header("Proxy Display")]
        public Transform ProxyRound;
        public MeshFilter ProxyMesh;
        public MeshRenderer ProxyRenderer;

        private ObjectTemperature geoTemp;

        public FVRFireArmRound GetRound()
        {
            return m_round;
        }

        /// <summary>
        /// Any ProxyRound, ProxyMesh or ProxyRenderer assigned in the inspector is replaced here by
        /// a new child object at zero offset and unit scale.
        /// </summary>
        protected void Awake()
        {
            base.Awake();

            // Set up the proxy round game object
            var proxyObject = new GameObject("Proxy");
            ProxyRound = proxyObject.transform;
            ProxyRound.SetParent(this.transform);
            ProxyRound.localPosition = Vector3.zero;
            ProxyRound.localEulerAngles = Vector3.zero;
            ProxyRound.localScale = Vector3.one;

            ProxyMesh = proxyObject.AddComponent<MeshFilter>();
            ProxyRenderer = proxyObject.AddComponent<MeshRenderer>();

            geoTemp = ProxyRound.gameObject.AddComponent<ObjectTemperature>();
            geoTemp.renderers.Add(ProxyRenderer);
        }

        public void UpdateProxyDisplay()
        {
            if (m_round == null)
            {
                ProxyMesh.mesh = null;
                ProxyRenderer.material = null;
                ProxyRenderer.enabled = false;
            }
            else
            {
                // The proxy copies the round's fired-state mesh and material. With no
                // FiredRenderer, the proxy is enabled but has nothing to draw.
                if (m_round.FiredRenderer != null)
                {
                    ProxyMesh.mesh = m_round.FiredRenderer.gameObject.GetComponent<MeshFilter>().sharedMesh;
                    ProxyRenderer.material = m_round.FiredRenderer.sharedMaterial;
                }
                else
                {
                    ProxyMesh.mesh = null;
                    ProxyRenderer.material = null;
                }

                ProxyRenderer.enabled = true;
            }
        }

        public void SetRound(FVRFireArmRound round)
        {
            if (round == null)
            {
                Debug.LogWarning("Attempting to set a null round in Shellholder.");
            }

            m_round = round;
            IsFull = round != null;

            UpdateProxyDisplay();  // Update the visual proxy
        }

        public void Unload()
        {
            SetRound(null);  // Simply clear the round and update the display
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            if (IsManuallyExtractable && IsAccessible && IsFull)
            {
                // The reference is kept before SetRound(null) clears m_round, so the hand can
                // still be given the round.
                FVRFireArmRound extractedRound = m_round;  // Store temporarily

                SetRound(null);  // Clear the round from the shellholder, but this doesn't destroy it

                if (extractedRound != null)  // Ensure the actual round is extracted
                {
                    m_handedOut = extractedRound;
                    extractedRound.gameObject.SetActive(true);
                    extractedRound.BeginInteraction(hand);
                    hand.ForceSetInteractable(extractedRound);
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            FVRFireArmRound round = other.GetComponent<FVRFireArmRound>();
            // A second round that arrives while the holder is full is left untouched.
            if (round != null && !IsFull && round != m_handedOut)
            {
                // SetRound runs before the round is hidden, so the proxy reads the round's mesh and
                // material while the round is still shown.
                SetRound(round);
                round.ForceBreakInteraction();
                round.gameObject.SetActive(false);  // Hides the round object, kept for extraction; only the proxy display remains
                Debug.Log("Round stored in shellholder (proxy only).");
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (m_handedOut != null && other.GetComponent<FVRFireArmRound>() == m_handedOut)
            {
                m_handedOut = null;
            }
        }
    }
}
