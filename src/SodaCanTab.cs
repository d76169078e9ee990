/*
 * Opens the can when the player grabs the tab and pulls it far enough from where the grab began.
 * BeginInteraction records the hand position in the can body's local space, and FVRUpdate compares
 * the current position against it each frame. It turns the tab toward MaxPullEuler in proportion
 * to the pull, and opens once PullDistanceRequired is reached. Opening is one-way: it plays a
 * sound, enables ToggleOnOpen, notifies the SodaCanDrinkable and snaps the tab back after a delay,
 * and IsInteractable then blocks any further grabs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

public class SodaCanTab : FVRInteractiveObject
{
    [Header("References")]
    public Transform CanBody;
    public SodaCanDrinkable Can;

    [Header("Pull Settings")]
    public float PullDistanceRequired = 0.035f;
    public float MaxBackwardPull = 0.01f;

    [Header("Rotation")]
    public Vector3 MaxPullEuler = new Vector3(-45f, 0f, 0f);

    [Header("Snap Back")]
    public float SnapBackDelay = 0.5f;

    [Header("Open Toggle")]
    public GameObject ToggleOnOpen;

    [Header("Audio")]
    public AudioEvent AudioOpen;

    /// <summary>
    /// Grab point in CanBody local space, so moving the whole can while pulling does not count as
    /// pull.
    /// </summary>
    private Vector3 m_pullStartLocal;
    private bool m_isOpened;
    private Quaternion m_originalLocalRotation;
    private Coroutine m_snapRoutine;

    public override void Awake()
    {
        base.Awake();
        m_originalLocalRotation = transform.localRotation;
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);

        if (m_isOpened) return;
        if (CanBody == null) return;

        m_pullStartLocal = CanBody.InverseTransformPoint(hand.Input.FilteredPos);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();

        if (!IsHeld || m_isOpened || m_hand == null || CanBody == null)
            return;

        Vector3 currentLocal = CanBody.InverseTransformPoint(m_hand.Input.FilteredPos);
        Vector3 delta = currentLocal - m_pullStartLocal;

        // Ignore tiny backward motion
        if (delta.y < -MaxBackwardPull)
            return;

        // The distance in every direction counts as pull, so sideways motion also opens the tab.
        // For example, a 0.0175 m pull against 0.035 gives t of 0.5, which turns the tab halfway
        // toward MaxPullEuler.
        float pull = delta.magnitude;
        float t = Mathf.Clamp01(pull / PullDistanceRequired);

        Quaternion targetRot = Quaternion.Euler(MaxPullEuler);
        transform.localRotation = Quaternion.Lerp(m_originalLocalRotation, targetRot, t);

        if (pull >= PullDistanceRequired)
        {
            OpenCan();
        }
    }

    private void OpenCan()
    {
        m_isOpened = true;

        SM.PlayCoreSound(FVRPooledAudioType.GenericClose, AudioOpen, transform.position);

        if (ToggleOnOpen != null)
        {
            ToggleOnOpen.SetActive(true);
        }

        if (Can != null)
        {
            Can.OnCanOpened();
        }

        // Stops an earlier snap-back before starting a new one, so only one coroutine ever writes
        // the rotation.
        if (m_snapRoutine != null)
        {
            StopCoroutine(m_snapRoutine);
        }

        m_snapRoutine = StartCoroutine(SnapBackAfterDelay());
    }

    private IEnumerator SnapBackAfterDelay()
    {
        if (SnapBackDelay > 0f)
        {
            yield return new WaitForSeconds(SnapBackDelay);
        }

        transform.localRotation = m_originalLocalRotation;
    }

    public override bool IsInteractable()
    {
        return !m_isOpened;
    }
}
