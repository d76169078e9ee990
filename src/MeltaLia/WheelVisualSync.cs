/*
 * Copies a WheelCollider's simulated world pose onto a visual transform every frame after updates,
 * adding an Euler rotation offset, either in world space or converted into the parent's local
 * space.
 */
using UnityEngine;

namespace MeltaLia
{
    public class WheelVisualSync : MonoBehaviour
    {
        public WheelCollider wheelCollider;
        public Transform wheelVisual;
        
        public Vector3 visualRotationOffset;
        public bool useLocalPose = false;

        void Start()
        {
            if (wheelCollider == null) wheelCollider = GetComponent<WheelCollider>();
            if (wheelVisual == null) wheelVisual = transform;
        }

        void LateUpdate()
        {
            if (wheelCollider == null || wheelVisual == null) return;

            Vector3 hubPos;
            Quaternion hubRot;
            wheelCollider.GetWorldPose(out hubPos, out hubRot);

            Quaternion offsetRot = Quaternion.Euler(visualRotationOffset);

            if (useLocalPose && wheelVisual.parent != null)
            {
                wheelVisual.localPosition = wheelVisual.parent.InverseTransformPoint(hubPos);
                // The inverse parent rotation turns the world rotation into a local one, and the
                // offset is applied last, so it turns the visual about its own axes.
                wheelVisual.localRotation = Quaternion.Inverse(wheelVisual.parent.rotation) * hubRot * offsetRot;
            }
            else
            {
                wheelVisual.position = hubPos;
                wheelVisual.rotation = hubRot * offsetRot;
            }
        }
    }
}
