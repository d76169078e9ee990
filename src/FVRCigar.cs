/*
 * A wearable cigar that lights once and burns for BurnDuration seconds, hurting the player at a
 * fixed interval while it sits in a quickbelt slot. It then switches to a burnt look and removes
 * itself once left alone. Ignite starts the burn, FVRUpdate runs the countdown, damage and cleanup
 * timers, and SetQuickBeltSlot keeps m_isEquipped in step with the slot.
 */
using UnityEngine;
using FistVR;
using OpenScripts2;

public class FVRCigar : QBArmorHelmet
{
	public float BurnDuration = 120f;
	public GameObject FireGO;
	public GameObject LinkedObject;
	public float DestructionDelay = 10f;
	public float damageInterval = 1f;

	private float damageTimer = 0f;
	private bool m_isBurning = false;
	private bool m_hasBeenLit = false;
	private bool m_isEquipped = false;
	private float m_unequippedTimer = 0f;
	private bool m_hasBurntOut = false;

	private float m_burnTimer;
	public float damageAmount = 1f;
	public AudioSource fireAud;
	public MeshFilter cigarMeshFilter;
	public MeshRenderer cigarRenderer;
	public Mesh burntMesh;
	public Material burntMaterial;
	private FVRPlayerBody playerBody;

	public override void Awake()
	{
		base.Awake();

		if (FireGO != null)
		{
			fireAud = FireGO.GetComponent<AudioSource>();
			FireGO.SetActive(false);
		}

		if (LinkedObject != null)
		{
			LinkedObject.SetActive(false);
		}

		// The player body is looked up only once, here; if none is found, no damage is ever dealt.
		playerBody = FindObjectOfType<FVRPlayerBody>();
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		if (m_isBurning)
		{
			m_burnTimer -= Time.deltaTime;

			if (fireAud != null)
			{
				// The factor is deltaTime / BurnDuration, so the fade is very slow: at 60 fps and
				// 120 s, each frame moves the volume about 1/7200 of the way to zero.
				fireAud.volume = Mathf.Lerp(fireAud.volume, 0f, Time.deltaTime / BurnDuration);
			}

			if (m_burnTimer <= 0f)
			{
				StopBurning();
			}

			if (m_isEquipped && playerBody != null)
			{
				damageTimer += Time.deltaTime;

				// For example, with damageInterval 1 and damageAmount 1, a cigar worn for the full
				// 120 s deals about 120 hits.
				if (damageTimer >= damageInterval)
				{
					playerBody.RegisterPlayerHit(damageAmount, false, playerBody.GetPlayerIFF());
					damageTimer = 0f;
				}
			}
		}

		// Any frame in which the cigar is worn or held resets the timer, so cleanup needs
		// DestructionDelay seconds of unbroken neglect.
		if (m_hasBurntOut && !m_isEquipped && !IsHeld)
		{
			m_unequippedTimer += Time.deltaTime;

			if (m_unequippedTimer >= DestructionDelay)
			{
				Debug.Log("Cigar destroyed after being unequipped and left alone.");
				Destroy(gameObject);
			}
		}
		else
		{
			m_unequippedTimer = 0f;
		}
	}

	public void Ignite()
	{
		// m_hasBeenLit is never cleared, so a cigar can only be lit once.
		if (!m_hasBeenLit)
		{
			m_hasBeenLit = true;
			m_isBurning = true;
			m_burnTimer = BurnDuration;

			if (FireGO != null)
			{
				FireGO.SetActive(true);
			}

			if (fireAud != null)
			{
				fireAud.Play();
			}

			if (LinkedObject != null)
			{
				LinkedObject.SetActive(true);
			}
		}
	}

	private void StopBurning()
	{
		m_isBurning = false;
		m_hasBurntOut = true;

		if (FireGO != null)
		{
			FireGO.SetActive(false);
		}

		if (fireAud != null)
		{
			fireAud.Stop();
		}

		if (cigarMeshFilter != null && burntMesh != null)
		{
			cigarMeshFilter.mesh = burntMesh;
		}

		if (cigarRenderer != null && burntMaterial != null)
		{
			cigarRenderer.material = burntMaterial;
		}

		Debug.Log("Cigar has burnt out.");
	}

	public override void SetQuickBeltSlot(FVRQuickBeltSlot slot)
	{
		base.SetQuickBeltSlot(slot);

		if (slot != null)
		{
			m_isEquipped = true;
			m_unequippedTimer = 0f;
		}
		else
		{
			m_isEquipped = false;
		}
	}
}
