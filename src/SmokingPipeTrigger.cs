/*
 * Any collider entering this trigger lights the pipe if it is not already burning. The trigger
 * then disables its collider and moves to the NoCol layer for ResetDelay seconds before re-arming
 * on Default.
 */
using System.Collections;
using UnityEngine;

public class SmokingPipeTrigger : MonoBehaviour
{
    public FVRSmokingPipe SmokingPipe;
    public Collider collider;
    public float ResetDelay = 2f;

    private bool isActive = true;

    private void OnTriggerEnter(Collider col)
    {
        // The isActive flag blocks repeats during the reset delay, and IsBurning blocks relighting
        // a lit pipe.
        if (!isActive || SmokingPipe.IsBurning) return;

        isActive = false;
        SmokingPipe.Ignite();

        collider.enabled = false;
        gameObject.layer = LayerMask.NameToLayer("NoCol");
        StartCoroutine(ResetTriggerAfterDelay());
    }

    private IEnumerator ResetTriggerAfterDelay()
    {
        yield return new WaitForSeconds(ResetDelay);

        collider.enabled = true;
        gameObject.layer = LayerMask.NameToLayer("Default");
        isActive = true;
    }
}
