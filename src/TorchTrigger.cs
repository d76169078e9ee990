/*
 * Lights the linked cigar on first trigger contact, then disables its collider so it fires only
 * once.
 */
using UnityEngine;

public class TorchTrigger : MonoBehaviour
{
	public FVRCigar Torch;
	public Collider collider;

	private void OnTriggerEnter(Collider col)
    {
		collider.enabled = false;
		collider.gameObject.layer = LayerMask.NameToLayer("NoCol");
        Torch.Ignite();
    }
}
