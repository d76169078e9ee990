/*
 * Parents the phys object to the player's head and pins it to the head's local origin on every
 * physics step. FixedUpdate retries the head lookup when Start found none, so binding starts once
 * a head exists.
 */
using UnityEngine;
using FistVR;

public class ForceBindToHead : MonoBehaviour
{
    [Tooltip("The object that should follow the player's head (e.g. NVG physical root).")]
    public GameObject phys;

    private Transform headTransform;
    [Tooltip("Optional: if true, runs even when not equipped.")]
    public bool alwaysFollow = true;

    void Start()
    {
        if (GM.CurrentMovementManager != null && GM.CurrentMovementManager.Head != null)
        {
            headTransform = GM.CurrentMovementManager.Head.transform;
        }
        else
        {
            Debug.LogWarning("[ForceBindToHead] Could not find head transform.");
        }
    }

    void FixedUpdate()
    {
        // With alwaysFollow false, a head missing at Start is never looked up again, so phys stays
        // unbound.
        if (phys == null || (!alwaysFollow && headTransform == null))
            return;

        if (headTransform == null && GM.CurrentMovementManager != null && GM.CurrentMovementManager.Head != null)
        {
            headTransform = GM.CurrentMovementManager.Head.transform;
        }
        if (headTransform == null)
            return;

        // Reparents only when needed; zeroing local position and angles then snaps phys exactly
        // onto the head.
        if (phys.transform.parent != headTransform)
            phys.transform.SetParent(headTransform);

        phys.transform.localPosition = Vector3.zero;
        phys.transform.localEulerAngles = Vector3.zero;
    }
}
