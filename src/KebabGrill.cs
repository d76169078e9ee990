/*
 * A grabbable spawner puts a new copy of a loaded item into the grabbing hand. It has an optional
 * limited stock: a visual shrinks as the stock drops and can refill over time. Awake starts the
 * item load, and BeginInteraction forces it to finish before spawning. ToggleGrill flips the
 * on/off state and sets a button target. Update reads both each frame to spin an object and ease
 * the button between its off and on poses.
 */
using System.Collections;
using FistVR;
using UnityEngine;

/// <summary>
/// Forwards its simple interaction to the grill's ToggleGrill, so pressing this button or the grill
/// itself flips the same state.
/// </summary>
public class GrillButton : FVRInteractiveObject
{
    public KebabGrill grill;

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        if (grill != null)
            grill.ToggleGrill();
    }
}

[RequireComponent(typeof(Collider))]
public class KebabGrill : FVRInteractiveObject
{
    [Header("Spawner params")]
    public string itemID;

    [Tooltip("How many objects can be taken from this spawner before it runs out")]
    public int objectCapacity;
    /// <summary>
    /// Decremented only when isInfinite is false. It starts at objectCapacity.
    /// </summary>
    private int objectsRemaining;

    private AnvilCallback<GameObject> itemLoader;

    [Header("Audio")]
    public AudioSource audioSource;      // One-shot SFX
    public AudioClip emptyClip;
    public AudioClip grillOnClip;
    public AudioClip grillOffClip;

    public AudioSource grillLoopSource;  // <-- Looping SFX source
    public AudioClip grillLoopClip;      // <-- SFX when ON

    [Header("Scaling")]
    public Transform visualToScale;

    [Header("Grill Visuals")]
    public Renderer grillRenderer;
    public Material grillOnMaterial;
    public Material grillOffMaterial;

    [Header("Rotating Object")]
    public GameObject spinnyThing;

    [Header("Grill Toggle Object")]
    public GameObject grillToggleObject;

    [Header("Button Animation")]
    public Transform buttonTransform;
    public Vector3 buttonOnPosition;
    public Vector3 buttonOffPosition;
    public Vector3 buttonOnRotation;
    public Vector3 buttonOffRotation;

    private Coroutine regenCoroutine;
    public bool isInfinite = true;

    public Vector3 fullScale = Vector3.one;
    public Vector3 emptyScale = new Vector3(0.2f, 0.2f, 0.2f);

    [Header("Regeneration")]
    public bool enableRegeneration = false;
    public float regenTime = 10f;
    public float spinRate = 180f;
    public int spinAxis = 1;

    public bool animateButtonTranslation = true;
    public float buttonAnimSpeed = 8f;

    private bool grillOn = false;
    private float buttonAnimLerp = 0f;
    private float buttonAnimTarget = 0f;

    public override void Awake()
    {
        base.Awake();
        // The load starts here so it is usually finished by the first grab. BeginInteraction
        // completes it on demand otherwise.
        itemLoader = IM.OD[itemID].GetGameObjectAsync();

        objectsRemaining = objectCapacity;

        if (visualToScale != null)
            visualToScale.localScale = fullScale;

        SetGrillMaterial(false);

        if (grillToggleObject != null)
            grillToggleObject.SetActive(false);

        // Make sure the grill loop source is set up as a looping audio source
        if (grillLoopSource != null)
        {
            grillLoopSource.loop = true;
            grillLoopSource.clip = grillLoopClip;
            grillLoopSource.Stop();
        }

        if (buttonTransform != null)
        {
            buttonTransform.localPosition = buttonOffPosition;
            buttonTransform.localEulerAngles = buttonOffRotation;
        }
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        // Returning before base.BeginInteraction means an empty, finite spawner cannot be grabbed
        // at all.
        if (!isInfinite && objectsRemaining < 1)
            return;

        base.BeginInteraction(hand);

        if (!itemLoader.IsCompleted)
            itemLoader.CompleteNow();

        GameObject spawnedObject = Instantiate(
            original: itemLoader.Result,
            position: hand.transform.position,
            rotation: hand.transform.rotation);

        var physObj = spawnedObject.GetComponent<FVRPhysicalObject>();
        if (physObj != null)
        {
            // The hand is switched to the spawned object, so the player ends up holding the new
            // item instead of the spawner.
            hand.ForceSetInteractable(physObj);
            physObj.BeginInteraction(hand);
        }

        // Infinite spawners never touch stock, scale or regeneration.
        if (isInfinite) return;
        objectsRemaining--;
        UpdateVisualScale();

        if (objectsRemaining < 1)
        {
            PlayEmptySound();

            // The null check keeps a second refill loop from starting while one is already
            // running.
            if (enableRegeneration && regenCoroutine == null)
                regenCoroutine = StartCoroutine(Regenerate());
        }
    }

    private void PlayEmptySound()
    {
        if (audioSource != null && emptyClip != null)
            audioSource.PlayOneShot(emptyClip);
    }

    private void UpdateVisualScale()
    {
        if (visualToScale == null)
            return;

        // The zero-capacity guard avoids dividing by zero. For example, capacity 4 with 1
        // remaining gives t = 0.25, and with the default scales each axis becomes 0.2 + 0.8 × 0.25
        // = 0.4.
        float t = (objectCapacity <= 0) ? 0f : Mathf.Clamp01((float)objectsRemaining / objectCapacity);
        visualToScale.localScale = Vector3.Lerp(emptyScale, fullScale, t);
    }

    private IEnumerator Regenerate()
    {
        while (objectsRemaining < objectCapacity)
        {
            // Each item takes regenTime / objectCapacity seconds, so a refill from empty takes
            // regenTime. With 10 s and capacity 5, one item returns every 2 s. Grabs during the
            // loop just lengthen it.
            yield return new WaitForSeconds(regenTime / objectCapacity);
            objectsRemaining++;
            UpdateVisualScale();
        }
        // Cleared so a new refill loop can start the next time the stock runs out.
        regenCoroutine = null;
    }

    private void Update()
    {
        // Spin object only if grill is ON
        if (grillOn && spinnyThing != null)
        {
            Vector3 rot = Vector3.zero;
            // spinAxis selects x, y or z (0–2), and values outside that range make the Vector3
            // indexer throw. spinRate is in degrees per second.
            rot[spinAxis] = spinRate * Time.deltaTime;
            spinnyThing.transform.Rotate(rot);
        }

        // Button animation
        if (buttonTransform != null)
        {
            // Moves at buttonAnimSpeed per second toward 0 or 1. At 8, a full press takes 0.125 s.
            buttonAnimLerp = Mathf.MoveTowards(buttonAnimLerp, buttonAnimTarget,
                                               Time.deltaTime * buttonAnimSpeed);

            if (animateButtonTranslation)
                buttonTransform.localPosition = Vector3.Lerp(buttonOffPosition, buttonOnPosition, buttonAnimLerp);

            // Rotation is always animated, while translation depends on animateButtonTranslation.
            buttonTransform.localEulerAngles = Vector3.Lerp(buttonOffRotation, buttonOnRotation, buttonAnimLerp);
        }
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        ToggleGrill();
    }

    public void ToggleGrill()
    {
        grillOn = !grillOn;
        SetGrillMaterial(grillOn);

        if (grillToggleObject != null)
            grillToggleObject.SetActive(grillOn);

        // Update eases the button toward this target instead of snapping it.
        buttonAnimTarget = grillOn ? 1f : 0f;

        // One-shot toggle sounds
        if (audioSource != null)
            audioSource.PlayOneShot(grillOn ? grillOnClip : grillOffClip);

        // Looping grill audio
        if (grillLoopSource != null && grillLoopClip != null)
        {
            if (grillOn)
            {
                // Checking isPlaying keeps a repeated call from restarting the loop clip from its
                // beginning.
                if (!grillLoopSource.isPlaying)
                    grillLoopSource.Play();
            }
            else
            {
                grillLoopSource.Stop();
            }
        }
    }

    private void SetGrillMaterial(bool on)
    {
        if (grillRenderer != null)
            grillRenderer.material = on ? grillOnMaterial : grillOffMaterial;
    }
}
