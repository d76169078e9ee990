using System.Collections;
using System.Collections.Generic;
using FistVR;
using UnityEngine;

/// <summary>
/// Attach this to a GameObject with a Trigger Collider. When a non-player GameObject enters the trigger,
/// the script will destroy that object and increase the scale of the designated target object.
/// </summary>
public class DestroyThenScale : MonoBehaviour
{
    [Header("Target & Scaling")]
    [Tooltip("The GameObject whose scale will be increased when objects are destroyed. If left null, this GameObject will be used.")]
    public GameObject target;

    [Tooltip("The amount to add to the target's localScale each time an object is destroyed.")]
    public Vector3 scaleIncrement = new Vector3(0.1f, 0.1f, 0.1f);

    [Tooltip("If true, scaleIncrement's X/Y/Z will be applied uniformly using uniformScaleAmount instead of the Vector3 above.")]
    public bool useUniformScale = false;

    [Tooltip("When useUniformScale is true, this value is added to each axis.")]
    public float uniformScaleAmount = 0.1f;

    [Header("Shrink Back (Optional)")]
    [Tooltip("If true, the target will slowly shrink back to its original scale after being increased.")]
    public bool shrinkBack = true;

    [Tooltip("How long in seconds it should take to shrink back to the original scale. If 0 or negative, the shrink back is instant.")]
    public float shrinkBackDuration = 2f;

    [Tooltip("Optional delay in seconds between the last increase and when shrinking begins.")]
    public float shrinkDelay = 0f;

    [Header("Audio")]
    [Tooltip("Optional H3VR AudioEvent representing the destroy sound.")]
    public AudioEvent destroyAudioEvent;

    [Tooltip("Fallback Unity AudioClip to play if AudioEvent is not used.")]
    public AudioClip destroyClip;

    [Tooltip("Volume for the fallback AudioClip playback (0 to 1).")]
    [Range(0f, 1f)]
    public float destroyClipVolume = 1f;

    [Tooltip("Random pitch variance applied to the fallback AudioClip (+/- value).")]
    [Range(0f, 0.5f)]
    public float randomPitchVariance = 0.05f;

    private Vector3 m_originalScale;
    private Coroutine m_shrinkCoroutine;
    private AudioSource m_audioSource;
    private HashSet<GameObject> m_processedObjects = new HashSet<GameObject>();

    private void Reset()
    {
        // Convenience defaults in the Inspector when the script is added
        scaleIncrement = new Vector3(0.1f, 0.1f, 0.1f);
        uniformScaleAmount = 0.1f;
        shrinkBack = true;
        shrinkBackDuration = 2f;
        shrinkDelay = 0f;
        destroyClipVolume = 1f;
        randomPitchVariance = 0.05f;
    }

    private void Awake()
    {
        // Ensure there's an AudioSource available for fallback clip playback
        m_audioSource = GetComponent<AudioSource>();
        if (m_audioSource == null)
        {
            m_audioSource = gameObject.AddComponent<AudioSource>();
        }

        // Set AudioSource defaults for H3VR
        m_audioSource.spatialBlend = 1f; // 3D
        m_audioSource.playOnAwake = false;
    }

    private void Start()
    {
        if (target == null)
        {
            target = gameObject;
        }

        m_originalScale = target.transform.localScale;
    }

    private void OnValidate()
    {
        // Keep shrink durations non-negative in the editor
        if (shrinkBackDuration < 0f) shrinkBackDuration = 0f;
        if (shrinkDelay < 0f) shrinkDelay = 0f;
        if (destroyClipVolume < 0f) destroyClipVolume = 0f;
        if (destroyClipVolume > 1f) destroyClipVolume = 1f;
    }

    private void OnTriggerEnter(Collider other)
    {
        HandleCandidateCollider(other);
    }

    /// <summary>
    /// Accepts a collider (either trigger or non-trigger), validates it is not the player or this object,
    /// processes the object by increasing the target's scale and destroying the object.
    /// </summary>
    /// <param name="col">The collider to validate and process.</param>
    private void HandleCandidateCollider(Collider col)
    {
        if (col == null) return;

        // Ignore if the collider is part of the player (straightforward ownership test)
        if (FistVR.GM.CurrentPlayerBody != null && col.transform.IsChildOf(FistVR.GM.CurrentPlayerBody.transform))
        {
            return;
        }

        // Extra safety: ignore colliders on FVRViveHand items
        var hand = col.GetComponentInParent<FVRViveHand>();
        if (hand != null)
        {
            return;
        }

        // Determine the object to act on.
        // Only traverse up rigidbodies.
        GameObject root = (col.attachedRigidbody != null) ? col.attachedRigidbody.gameObject : col.gameObject;

        // Avoid processing invalid or trivial cases
        if (root == null || target == null) return;
        if (root == target || root == gameObject) return;

        // Prevent processing the same object instance twice
        m_processedObjects.RemoveWhere(item => item == null);
        if (m_processedObjects.Contains(root)) return;

        // Prefer FVRPhysicalObject for proper unmounting and pickup handling
        var physObj = root.GetComponent<FVRPhysicalObject>();
        if (physObj != null)
        {
            if (physObj.QuickbeltSlot != null || physObj.m_isHardnessed)
            {
                return;
            }
            if (physObj.transform.parent != null)
            {
                return;
            }
            if (physObj.transform.GetComponent<SosigLink>() != null)
            {
                return;
            }
            m_processedObjects.Add(root);

            // Ensure we play our sound before doing the destrouction so it isn't affected by it. Especially since we play the sound at the obj destructions position
            ApplyScaleIncrease();
            PlayDestroySound(root.transform.position);

            // Break an interaction if it's being held (helps avoid residual references)
            if (physObj.IsHeld)
            {
                physObj.ForceBreakInteraction();
            }
            root.SetActive(false);
            Destroy(physObj.gameObject);
        }
        else
        {
            m_processedObjects.Add(root);

            ApplyScaleIncrease();
            PlayDestroySound(root.transform.position);
            root.SetActive(false);
            Destroy(root);
        }
    }

    /// <summary>
    /// Increases the scale of the target object. Optionally coroutines a slow shrink back.
    /// </summary>
    private void ApplyScaleIncrease()
    {
        Vector3 increment = useUniformScale
            ? Vector3.one * uniformScaleAmount
            : scaleIncrement;

        target.transform.localScale += increment;

        if (shrinkBack)
        {
            if (m_shrinkCoroutine != null)
            {
                StopCoroutine(m_shrinkCoroutine);
            }
            m_shrinkCoroutine = StartCoroutine(ShrinkBackCoroutine());
        }
    }

    /// <summary>
    /// Coroutine that linearly shrinks the target back to the original scale over shrinkBackDuration seconds,
    /// with an optional initial delay defined by shrinkDelay.
    /// </summary>
    private IEnumerator ShrinkBackCoroutine()
    {
        // Optional delay before starting to shrink
        if (shrinkDelay > 0f)
        {
            yield return new WaitForSeconds(shrinkDelay);
        }

        // If duration is zero or negative, do an instant snap back and exit.
        if (shrinkBackDuration <= 0f)
        {
            target.transform.localScale = m_originalScale;
            m_shrinkCoroutine = null;
            yield break;
        }

        // Cache starting scale so multiple increases during shrink still complete correctly
        Vector3 startScale = target.transform.localScale;
        float elapsed = 0f;

        while (elapsed < shrinkBackDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / shrinkBackDuration);
            target.transform.localScale = Vector3.Lerp(startScale, m_originalScale, t);
            yield return null;
        }

        // Ensure final exact scale
        target.transform.localScale = m_originalScale;
        m_shrinkCoroutine = null;
    }

    /// <summary>
    /// Plays the destroy sound. Prefers H3VR AudioEvent via SM (SoundManager); falls back to Unity AudioSource with clip.
    /// </summary>
    /// <param name="position">World position to play the sound with.</param>
    private void PlayDestroySound(Vector3 position)
    {
        if (destroyAudioEvent != null)
        {
            try
            {
                FistVR.SM.PlayGenericSound(destroyAudioEvent, position);
                return;
            }
            catch
            {
                // If the H3VR SM call fails for any reason, fall back to Unity audio below.
            }
        }

        if (destroyClip != null && m_audioSource != null)
        {
            float pitch = 1f + Random.Range(-randomPitchVariance, randomPitchVariance);
            m_audioSource.pitch = pitch;
            m_audioSource.PlayOneShot(destroyClip, destroyClipVolume);
        }
    }
}
