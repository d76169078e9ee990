/*
 * Gives a helmet-derived item a timed burn. Ignite turns on the fire object, audio and linked
 * object and starts a countdown from BurnDuration. FVRUpdate counts down each frame and calls
 * StopBurning at zero, which turns everything off and reactivates RelightTrigger.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;

public class FVRSmokingPipe : QBArmorHelmet
{
    public GameObject FireGO;
    public GameObject LinkedObject;
    public AudioSource fireAud;
    private float m_burnTimer;

    public bool IsBurning
    {
        get
        {
            return m_isBurning;
        }
    }

    [Header("Trigger Reset")]
    public GameObject RelightTrigger;

    public float BurnDuration = 120f;
    private bool m_isBurning = false;

    public override void Awake()
    {
        base.Awake();
        // The fire and linked objects start hidden until the first Ignite.
        if(FireGO != null) FireGO.SetActive(false);
        if(LinkedObject != null) LinkedObject.SetActive(false);
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();
        if (m_isBurning)
        {
            m_burnTimer -= Time.deltaTime;
            // With the default 120, the pipe burns out after roughly 120 seconds of frames.
            if (m_burnTimer <= 0f)
            {
                StopBurning();
            }
        }
    }

    public void Ignite()
    {
        // Igniting while already burning does nothing, so the remaining timer is not refilled.
        if (!m_isBurning)
        {
            m_isBurning = true;
            m_burnTimer = BurnDuration;
            if(FireGO != null) FireGO.SetActive(true);
            if(fireAud != null) fireAud.Play();
            if(LinkedObject != null) LinkedObject.SetActive(true);
        }
    }

    private void StopBurning()
    {
        m_isBurning = false;
        if(FireGO != null) FireGO.SetActive(false);
        if(fireAud != null) fireAud.Stop();
        if(LinkedObject != null) LinkedObject.SetActive(false);
        if (RelightTrigger != null)
        {
            RelightTrigger.SetActive(true);
        }
        Debug.Log("Pipe burnt out. Ready to be reignited.");
    }
}
