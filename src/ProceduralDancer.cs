/*
 * Animates a set of limb transforms as a dance while music plays, then eases them back to their
 * rest pose. The dance is toggled by an interaction or by a hand entering a trigger. Awake records
 * each part's resting local pose and prepares the audio source. ToggleDancing serves both entry
 * points, is gated by one cooldown, and switches between StartDancing and StopDancing. FVRUpdate
 * ticks that cooldown each frame; while IsDancing is set it advances the dance clock and layers
 * sine and Perlin offsets on the recorded pose, otherwise it walks each part back toward that pose
 * at fixed rates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

public class ProceduralDancer : FVRInteractiveObject
{
	public enum MotionMode
	{
		SmoothRhythmic,
		CartoonJiggle,
		Both
	}

	/// <summary>
	/// Describes one animated limb: its transform, the rest pose captured in Awake, and amplitudes
	/// for whichever motion Mode selects. Offsets are rebuilt from the captured pose every frame,
	/// so they never accumulate.
	/// </summary>
	[Serializable]
	public class DancePart
	{
		[Tooltip("The limb or bone Transform to animate.")]
		public Transform TargetTransform;

		[NonSerialized]
		public Vector3 InitialLocalPosition;

		[NonSerialized]
		public Quaternion InitialLocalRotation;

		[Tooltip("The procedural motion style for this specific part.")]
		public MotionMode Mode = MotionMode.SmoothRhythmic;

		[Header("Smooth Rhythmic Motion")]
		[Tooltip("Local position translation amplitude (X = sway, Y = bounce, Z = fore/aft).")]
		public Vector3 PositionAmplitude = Vector3.zero;

		[Tooltip("Speed multiplier for rhythmic position oscillation.")]
		public float PositionSpeed = 5f;

		[Tooltip("Phase offset in radians for rhythmic position.")]
		public float PositionPhase = 0f;

		[Tooltip("Local rotation amplitude in Euler degrees (X = pitch, Y = yaw, Z = roll).")]
		public Vector3 RotationAmplitude = Vector3.zero;

		[Tooltip("Speed multiplier for rhythmic rotation oscillation.")]
		public float RotationSpeed = 5f;

		[Tooltip("Phase offset in radians for rhythmic rotation.")]
		public float RotationPhase = 0f;

		[Header("Cartoon Jiggle Motion")]
		[Tooltip("Randomized local position displacement amplitude for rapid vibration.")]
		public Vector3 JigglePositionAmplitude = Vector3.zero;

		[Tooltip("Randomized local rotation displacement amplitude in Euler degrees for rapid vibration.")]
		public Vector3 JiggleRotationAmplitude = Vector3.zero;

		[Tooltip("Frequency and speed of the high-frequency jiggle.")]
		public float JiggleSpeed = 30f;

		[Tooltip("Seed offset to ensure unique noise patterns per limb.")]
		public float NoiseSeed = 0f;
	}

	[Header("Music Configuration")]
	[Tooltip("The 3D AudioSource that plays the music. Ensure Spatial Blend is set to 1 for 3D falloff.")]
	public AudioSource DanceAudioSource;

	[Tooltip("Optional music track to play. If unassigned, uses whatever clip is on the AudioSource.")]
	public AudioClip DanceClip;

	[Header("H3VR Native Audio Feedback")]
	[Tooltip("Optional tactile audio event played when patted (e.g. tap/pat sound).")]
	public AudioEvent Audio_PatFeedback;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	[Header("Dancer State")]
	[Tooltip("Whether the object is currently dancing.")]
	public bool IsDancing = false;

	[Tooltip("List of all limbs or sub-transforms that participate in the dance.")]
	public List<DancePart> Parts = new List<DancePart>();

	[Tooltip("If true, the song will loop continuously until patted again.")]
	public bool LoopSong = false;

	[Tooltip("If true, dancing automatically stops when the song finishes playing (ignored if looping).")]
	public bool StopWhenSongEnds = true;

	[Header("Return To Rest Configuration")]
	[Tooltip("Speed at which parts return to their resting local position when dancing stops.")]
	public float RestReturnPositionSpeed = 4f;

	[Tooltip("Speed in degrees per second at which parts return to their resting local rotation when dancing stops.")]
	public float RestReturnRotationSpeed = 360f;

	[Header("Interaction & Trigger Settings")]
	[Tooltip("Cooldown in seconds between trigger toggles to prevent double activation.")]
	public float ToggleCooldown = 0.5f;

	[Tooltip("If true, delivers haptic feedback to the hand when toggling the dance.")]
	public bool UseHaptics = true;

	private float m_toggleCooldownTimer = 0f;
	/// <summary>
	/// Seconds of dance time fed into every wave and noise lookup. It is never reset, so a new
	/// dance picks the waves up where the previous one left off.
	/// </summary>
	private float m_danceTimer = 0f;

	public override void Awake()
	{
		base.Awake();

		// Cache initial resting transforms
		for (int i = 0; i < Parts.Count; i++)
		{
			DancePart part = Parts[i];
			if (part != null && part.TargetTransform != null)
			{
				// The rest pose is read once here, and both update paths offset from or return to
				// it. A part added to Parts after Awake keeps default values as its rest.
				part.InitialLocalPosition = part.TargetTransform.localPosition;
				part.InitialLocalRotation = part.TargetTransform.localRotation;
				
				// Auto-assign a unique noise seed if left at default 0
				if (Mathf.Approximately(part.NoiseSeed, 0f))
				{
					// Example: the part at index 2 gets seed 34.62, so its noise lookups sample a
					// different column of the Perlin field than its neighbours. Index 0 still ends
					// up with 0.
					part.NoiseSeed = i * 17.31f;
				}
			}
		}

		// Ensure music source is configured
		if (DanceAudioSource == null)
		{
			DanceAudioSource = GetComponent<AudioSource>();
		}

		if (DanceAudioSource != null)
		{
			DanceAudioSource.playOnAwake = false;
			DanceAudioSource.loop = LoopSong;
			if (DanceClip != null)
			{
				DanceAudioSource.clip = DanceClip;
			}
		}

		if (EnableDebugLogging)
		{
			Debug.Log($"[ProceduralDancer] Initialized on {gameObject.name} with {Parts.Count} parts.");
		}
	}

	public override void SimpleInteraction(FVRViveHand hand)
	{
		base.SimpleInteraction(hand);
		ToggleDancing(hand);
	}

	public void OnTriggerEnter(Collider other)
	{
		// OnTriggerEnter runs only when a collider first enters, so a hand resting inside does not
		// retrigger. The early cooldown check also skips the component lookups while toggling is
		// blocked.
		if (m_toggleCooldownTimer > 0f) return;

		FVRViveHand hand = other.GetComponent<FVRViveHand>();
		if (hand == null)
		{
			// The hand component may sit on a parent of the touching collider, so the lookup
			// climbs the hierarchy when the collider itself has none.
			hand = other.GetComponentInParent<FVRViveHand>();
		}

		if (hand != null)
		{
			ToggleDancing(hand);
		}
	}

	public void ToggleDancing(FVRViveHand hand)
	{
		if (m_toggleCooldownTimer > 0f) return;

		// Both the trigger and SimpleInteraction funnel through here. With the default 0.5 s
		// cooldown, a pat that fires both within half a second toggles only once.
		m_toggleCooldownTimer = ToggleCooldown;

		if (IsDancing)
		{
			StopDancing(hand);
		}
		else
		{
			StartDancing(hand);
		}
	}

	public void StartDancing(FVRViveHand hand = null)
	{
		IsDancing = true;

		if (DanceAudioSource != null)
		{
			if (DanceClip != null)
			{
				DanceAudioSource.clip = DanceClip;
			}
			DanceAudioSource.loop = LoopSong;
			// Rewinding to zero restarts the track from the top on every start rather than
			// resuming.
			DanceAudioSource.time = 0f;
			DanceAudioSource.Play();
		}

		if (Audio_PatFeedback != null)
		{
			SM.PlayGenericSound(Audio_PatFeedback, transform.position);
		}

		if (UseHaptics && hand != null)
		{
			hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
		}

		if (EnableDebugLogging)
		{
			Debug.Log("[ProceduralDancer] Started dancing.");
		}
	}

	public void StopDancing(FVRViveHand hand = null)
	{
		IsDancing = false;

		if (DanceAudioSource != null && DanceAudioSource.isPlaying)
		{
			DanceAudioSource.Stop();
		}

		if (Audio_PatFeedback != null)
		{
			SM.PlayGenericSound(Audio_PatFeedback, transform.position);
		}

		if (UseHaptics && hand != null)
		{
			hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
		}

		if (EnableDebugLogging)
		{
			Debug.Log("[ProceduralDancer] Stopped dancing.");
		}
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		if (m_toggleCooldownTimer > 0f)
		{
			m_toggleCooldownTimer -= Time.deltaTime;
		}

		if (IsDancing)
		{
			// Check if song finished while dancing
			if (StopWhenSongEnds && !LoopSong && DanceAudioSource != null && !DanceAudioSource.isPlaying)
			{
				StopDancing();
			}
			else
			{
				m_danceTimer += Time.deltaTime;
				UpdateDancingParts();
			}
		}
		else
		{
			UpdateRestingParts();
		}
	}

	private void UpdateDancingParts()
	{
		for (int i = 0; i < Parts.Count; i++)
		{
			DancePart part = Parts[i];
			if (part == null || part.TargetTransform == null) continue;

			Vector3 posOffset = Vector3.zero;
			Vector3 rotOffset = Vector3.zero;

			// 1. Calculate Smooth Rhythmic Oscillations
			if (part.Mode == MotionMode.SmoothRhythmic || part.Mode == MotionMode.Both)
			{
				// Position oscillation (e.g. sway, bounce, forward/back)
				float posWave = m_danceTimer * part.PositionSpeed + part.PositionPhase;
				// One sine drives all three position axes, so a part moves back and forth along
				// the line given by PositionAmplitude. Example: speed 5, phase 0 and timer 0.1 s
				// give sin(0.5) ≈ 0.479, so a Y amplitude of 0.02 yields a 0.0096 bounce.
				posOffset.x += Mathf.Sin(posWave) * part.PositionAmplitude.x;
				posOffset.y += Mathf.Sin(posWave) * part.PositionAmplitude.y;
				posOffset.z += Mathf.Sin(posWave) * part.PositionAmplitude.z;

				// Rotation oscillation (e.g. pitch, yaw, roll)
				float rotWave = m_danceTimer * part.RotationSpeed + part.RotationPhase;
				// Rotation has its own speed and phase, so bobbing and tilting can run out of
				// step; its three Euler components again share one sine.
				rotOffset.x += Mathf.Sin(rotWave) * part.RotationAmplitude.x;
				rotOffset.y += Mathf.Sin(rotWave) * part.RotationAmplitude.y;
				rotOffset.z += Mathf.Sin(rotWave) * part.RotationAmplitude.z;
			}

			// 2. Add High-Frequency Cartoon Jiggle
			if (part.Mode == MotionMode.CartoonJiggle || part.Mode == MotionMode.Both)
			{
				// PerlinNoise returns roughly 0 to 1, and subtracting 0.5 then doubling centres
				// it, so 0.75 becomes 0.5 and 0.25 becomes -0.5. Each axis adds its own constant
				// to the seed so the axes wander independently, while JiggleSpeed scales how fast
				// the time coordinate scrolls.
				float jigTime = m_danceTimer * part.JiggleSpeed;

				// Multi-axis Perlin noise for high-frequency vibration
				float jigPosX = (Mathf.PerlinNoise(part.NoiseSeed, jigTime) - 0.5f) * 2f;
				float jigPosY = (Mathf.PerlinNoise(part.NoiseSeed + 13.37f, jigTime) - 0.5f) * 2f;
				float jigPosZ = (Mathf.PerlinNoise(part.NoiseSeed + 27.71f, jigTime) - 0.5f) * 2f;

				posOffset.x += jigPosX * part.JigglePositionAmplitude.x;
				posOffset.y += jigPosY * part.JigglePositionAmplitude.y;
				posOffset.z += jigPosZ * part.JigglePositionAmplitude.z;

				// Secondary rapid rotation jitter
				float jigRotX = (Mathf.PerlinNoise(part.NoiseSeed + 41.13f, jigTime) - 0.5f) * 2f;
				float jigRotY = (Mathf.PerlinNoise(part.NoiseSeed + 59.91f, jigTime) - 0.5f) * 2f;
				float jigRotZ = (Mathf.PerlinNoise(part.NoiseSeed + 73.47f, jigTime) - 0.5f) * 2f;

				rotOffset.x += jigRotX * part.JiggleRotationAmplitude.x;
				rotOffset.y += jigRotY * part.JiggleRotationAmplitude.y;
				rotOffset.z += jigRotZ * part.JiggleRotationAmplitude.z;
			}

			// 3. Apply transforms
			part.TargetTransform.localPosition = part.InitialLocalPosition + posOffset;
			// The Euler offset is multiplied on the right, so the wobble turns about the part's
			// own rest axes. Both lines assign values built fresh from the rest pose, so results
			// never drift from frame to frame.
			part.TargetTransform.localRotation = part.InitialLocalRotation * Quaternion.Euler(rotOffset);
		}
	}

	private void UpdateRestingParts()
	{
		for (int i = 0; i < Parts.Count; i++)
		{
			DancePart part = Parts[i];
			if (part == null || part.TargetTransform == null) continue;

			// Smoothly interpolate rest offsets back to zero using linear step
			if (part.TargetTransform.localPosition != part.InitialLocalPosition)
			{
				// MoveTowards steps a fixed distance rather than a fraction, so the return time
				// grows with how far the part strayed. At 90 fps with speed 4, each frame moves at
				// most about 0.044 units.
				part.TargetTransform.localPosition = Vector3.MoveTowards(
					part.TargetTransform.localPosition,
					part.InitialLocalPosition,
					Time.deltaTime * RestReturnPositionSpeed
				);
			}

			if (part.TargetTransform.localRotation != part.InitialLocalRotation)
			{
				// Speed here is in degrees per second, so at 90 fps the default 360 turns a part
				// at most 4 degrees per frame toward rest.
				part.TargetTransform.localRotation = Quaternion.RotateTowards(
					part.TargetTransform.localRotation,
					part.InitialLocalRotation,
					Time.deltaTime * RestReturnRotationSpeed
				);
			}
		}
	}
}
