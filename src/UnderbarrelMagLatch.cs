/*
 * Drops an underbarrel weapon's magazine when another held object is swung into this latch's box
 * collider fast enough, and plays a short dip-and-return animation of the latch. Update ticks the
 * cooldown and the animation. While a magazine is loaded and the cooldown has cleared, it scans
 * the collider's world-space box. The scan filters out the weapon's own pieces and calls
 * TriggerRelease on the first qualifying hit.
 */
using FistVR;
using UnityEngine;

public class UnderbarrelMagLatch : MonoBehaviour
{
	[Tooltip("The attachable firearm this latch releases magazines from.")]
	public AttachableFirearm FireArm;

	[Tooltip("The visual transform of the latch that rotates when flicked.")]
	public Transform LatchTransform;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	[Tooltip("The local Euler rotation when the latch is fully depressed.")]
	public Vector3 DepressedLocalEulerAngles = new Vector3(-35f, 0f, 0f);

	[Tooltip("Total duration of the flick animation in seconds.")]
	public float AnimationDuration = 0.12f;

	[Tooltip("Minimum velocity required by the held object to trip the latch.")]
	public float MinHitVelocity = 0.2f;

	[Tooltip("Cooldown period in seconds between latch activations.")]
	public float Cooldown = 0.25f;

	[Tooltip("Layers to scan for held physical objects.")]
	public LayerMask ScanLayers = -1;

	private BoxCollider m_boxCollider;
	private Collider[] m_overlapResults;
	private Quaternion m_restingLocalRotation;
	private bool m_isAnimating = false;
	private float m_animTimer = 0f;
	private float m_cooldownTimer = 0f;

	private void Awake()
	{
		// Fixed buffer of eight colliders: if more overlap, the extras are not seen in that scan.
		m_overlapResults = new Collider[8];

		if (LatchTransform == null)
		{
			LatchTransform = transform;
		}
		// The rest rotation is captured once; the animation always slerps from it and finishes on
		// it.
		m_restingLocalRotation = LatchTransform.localRotation;

		// Verify BoxCollider configuration
		m_boxCollider = GetComponent<BoxCollider>();
		if (m_boxCollider == null)
		{
			Debug.LogError($"[UnderbarrelMagLatch] Missing BoxCollider on {gameObject.name}");
		}

		// Locate parent attachable if not assigned
		if (FireArm == null)
		{
			FireArm = GetComponentInParent<AttachableFirearm>();
		}

		if (FireArm == null)
		{
			Debug.LogError($"[UnderbarrelMagLatch] No AttachableFirearm reference found on or above {gameObject.name}");
		}
	}

	private void Update()
	{
		// Manage animation cooldown
		if (m_cooldownTimer > 0f)
		{
			m_cooldownTimer -= Time.deltaTime;
		}

		// Animate interpolation
		if (m_isAnimating)
		{
			m_animTimer += Time.deltaTime;
			// Example with the default 0.12 s: after 0.03 s, t is 0.25 and the latch is about 71%
			// of the way down. After 0.084 s, t is 0.7 and the return has brought it back to about
			// 46%.
			float t = m_animTimer / AnimationDuration;

			if (t >= 1f)
			{
				LatchTransform.localRotation = m_restingLocalRotation;
				m_isAnimating = false;
			}
			else
			{
				// Two-step ping-pong curve: fast depression in first 35%, smooth return in last 65%
				float curveVal;
				if (t < 0.35f)
				{
					curveVal = t / 0.35f;
				}
				else
				{
					curveVal = 1f - ((t - 0.35f) / 0.65f);
				}

				Quaternion depressedRot = Quaternion.Euler(DepressedLocalEulerAngles);
				LatchTransform.localRotation = Quaternion.Slerp(m_restingLocalRotation, depressedRot, curveVal);
			}
		}

		// Proximity overlap query if cooldown is clear and parent has a magazine loaded
		if (m_cooldownTimer <= 0f && FireArm != null && FireArm.Magazine != null && m_boxCollider != null)
		{
			ScanForCollisions();
		}
	}

	private void ScanForCollisions()
	{
		Vector3 worldCenter = m_boxCollider.transform.TransformPoint(m_boxCollider.center);
		Vector3 scale = m_boxCollider.transform.lossyScale;
		// The overlap call needs world half-extents, so the local size is scaled by lossyScale and
		// made positive. Example: size (0.02, 0.01, 0.03) under scale (1, 1, -1) gives (0.01,
		// 0.005, 0.015).
		Vector3 worldHalfExtents = new Vector3(
			Mathf.Abs(m_boxCollider.size.x * scale.x) * 0.5f,
			Mathf.Abs(m_boxCollider.size.y * scale.y) * 0.5f,
			Mathf.Abs(m_boxCollider.size.z * scale.z) * 0.5f
		);
		Quaternion worldRot = m_boxCollider.transform.rotation;

		// Trigger colliders are included, and the default ScanLayers of -1 covers every layer; the
		// latch's own collider is skipped below.
		int count = Physics.OverlapBoxNonAlloc(
			worldCenter,
			worldHalfExtents,
			m_overlapResults,
			worldRot,
			ScanLayers,
			QueryTriggerInteraction.Collide
		);

		for (int i = 0; i < count; i++)
		{
			Collider col = m_overlapResults[i];
			if (col == null || col == m_boxCollider) continue;

			// Resolve physical identity
			FVRPhysicalObject physObj = col.GetComponent<FVRPhysicalObject>();
			// Lookup order is the collider itself, then its rigidbody's object, then any parent,
			// so child colliders of a held item still resolve to it.
			if (physObj == null && col.attachedRigidbody != null)
			{
				physObj = col.attachedRigidbody.GetComponent<FVRPhysicalObject>();
			}
			if (physObj == null)
			{
				physObj = col.GetComponentInParent<FVRPhysicalObject>();
			}

			if (physObj == null || !physObj.IsHeld) continue;

			// Identity exclusions
			if (physObj == FireArm.Magazine || physObj == FireArm.Attachment) continue;
			// The weapon, its magazine, its attachment and the object owning the attachment's root
			// mount are all excluded, so handling the host gun or the weapon's own pieces cannot
			// trip the latch.
			if (col.transform.IsChildOf(FireArm.transform)) continue;
			if (FireArm.Magazine != null && col.transform.IsChildOf(FireArm.Magazine.transform)) continue;
			if (FireArm.Attachment != null && FireArm.Attachment.curMount != null)
			{
				FVRFireArmAttachmentMount rootMount = FireArm.Attachment.curMount.GetRootMount();
				if (rootMount != null && rootMount.MyObject != null)
				{
					if (physObj == rootMount.MyObject || col.transform.IsChildOf(rootMount.MyObject.transform)) continue;
				}
			}

			// Validate velocity
			Vector3 hitVelocity = Vector3.zero;
			// The collider's own rigidbody velocity is preferred, then the object's root
			// rigidbody. With neither, speed stays zero and the hit is ignored unless
			// MinHitVelocity is zero or less.
			if (col.attachedRigidbody != null)
			{
				hitVelocity = col.attachedRigidbody.velocity;
			}
			else if (physObj.RootRigidbody != null)
			{
				hitVelocity = physObj.RootRigidbody.velocity;
			}

			float speed = hitVelocity.magnitude;
			if (speed < MinHitVelocity) continue;

			if (EnableDebugLogging)
			{
				Debug.Log($"[UnderbarrelMagLatch] Valid physical strike detected from: {physObj.gameObject.name} at speed: {speed:F3}");
			}

			// Trigger release
			TriggerRelease();
			// Only the first qualifying hit acts per scan.
			break;
		}
	}

	private void TriggerRelease()
	{
		// This timer also gates scanning in Update, so the default 0.25 s keeps one swing from
		// firing twice.
		m_cooldownTimer = Cooldown;

		// Trigger visual animation
		m_isAnimating = true;
		m_animTimer = 0f;

		if (EnableDebugLogging)
		{
			Debug.Log("[UnderbarrelMagLatch] Magazine release triggered.");
		}

		// Execute native magazine ejection
		if (FireArm.Magazine != null)
		{
			FireArm.EjectMag(true);
		}
	}
}
