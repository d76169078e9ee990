/*
 * Releases an attachable closed-bolt weapon's locked-back bolt when its paddle is poked or
 * interacted with. It also moves the paddle geometry to show whether the bolt is caught. Poke and
 * SimpleInteraction share AttemptBoltRelease. FVRUpdate reads IsBoltLocked each frame to pick a
 * target, steps the paddle toward it, and writes the result to one chosen rotation or position
 * axis.
 */
using UnityEngine;
using FistVR;

public class AttachableClosedBoltBoltRelease : FVRInteractiveObject
{
	public enum ButtonInterpMode
	{
		Rotation,
		Translation
	}

	public enum ButtonAxis
	{
		X,
		Y,
		Z
	}

	[Header("Component Connections")]
	[Tooltip("Reference to the parent attachable closed bolt weapon. Automatically found if null.")]
	public AttachableClosedBoltWeapon Weapon;

	[Tooltip("Transform of the physical bolt catch / ping-pong paddle mesh.")]
	public Transform ButtonGeo;

	[Header("Visual Animation Options")]
	[Tooltip("Determines whether the paddle rotates or translates when the bolt is locked back.")]
	public ButtonInterpMode InterpMode = ButtonInterpMode.Rotation;

	[Tooltip("Local axis along which the paddle animates.")]
	public ButtonAxis Axis = ButtonAxis.Z;

	[Tooltip("Angle or position of the paddle when the bolt is forward in battery.")]
	public float Position_Released = 0f;

	[Tooltip("Angle or position of the paddle when the bolt is locked back on empty.")]
	public float Position_Caught = 15f;

	[Tooltip("Speed of visual paddle movement.")]
	public float AnimSpeed = 25f;

	[Header("Audio Options")]
	[Tooltip("Optional sound played when physically slapping the bolt catch paddle.")]
	public AudioEvent AudEvent_Slap;

	[Tooltip("Enables verbose console logging for debugging.")]
	public bool EnableDebugLogging = false;

	private float m_curVal;
	private float m_tarVal;
	private Vector3 m_initialLocalPos;
	private Vector3 m_initialLocalRot;

	public override void Awake()
	{
		base.Awake();

		if (Weapon == null)
		{
			Weapon = GetComponentInParent<AttachableClosedBoltWeapon>();
		}

		if (ButtonGeo == null)
		{
			ButtonGeo = transform;
		}

		m_initialLocalPos = ButtonGeo.localPosition;
		// These captured values hold the two unchosen axes fixed; ApplyTransformValue overwrites
		// only the selected one.
		m_initialLocalRot = ButtonGeo.localEulerAngles;

		m_curVal = Position_Released;
		m_tarVal = Position_Released;
		// Current and target start equal, so the paddle appears at rest on spawn instead of
		// animating into place.
		ApplyTransformValue(m_curVal);
	}

	public override void Poke(FVRViveHand hand)
	{
		base.Poke(hand);
		AttemptBoltRelease(hand);
	}

	public override void SimpleInteraction(FVRViveHand hand)
	{
		base.SimpleInteraction(hand);
		AttemptBoltRelease(hand);
	}

	private void AttemptBoltRelease(FVRViveHand hand)
	{
		if (Weapon == null || Weapon.Bolt == null) return;

		// Execute bolt release if bolt is locked back
		bool isLoading = false;
		// A hand matching the one stored in Weapon.Attachment.m_hand is treated as loading, and
		// the call does nothing for it.
		if (Weapon.Attachment != null && Weapon.Attachment.m_hand != null && hand == Weapon.Attachment.m_hand)
		{
			isLoading = true;
		}
		if (!isLoading)
		{
			// The release happens only when the bolt reports locked; otherwise the interaction is
			// silent, with no buzz or sound.
			if (Weapon.Bolt.IsBoltLocked())
			{
				Weapon.Bolt.ReleaseBolt();

				if (hand != null)
				{
					hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
				}

				if (AudEvent_Slap != null)
				{
					Weapon.PlayAudioAsHandling(AudEvent_Slap, transform.position);
				}
				if (EnableDebugLogging)
				{
					Debug.Log("[AttachableClosedBoltBoltRelease] Bolt released via physical paddle slap.");
				}
			}
		}
	}

	public override void FVRUpdate()
	{
		base.FVRUpdate();

		// Query bolt state to drive visuals
		if (Weapon != null && Weapon.Bolt != null)
		{
			if (Weapon.Bolt.IsBoltLocked())
			{
				m_tarVal = Position_Caught;
			}
			else
			{
				m_tarVal = Position_Released;
			}
		}

		// Interpolate
		if (Mathf.Abs(m_tarVal - m_curVal) > 0.001f)
		{
			// The paddle moves at AnimSpeed units or degrees per second, so going from 0 to the
			// default 15 at speed 25 takes 0.6 s. Updates stop once it is within 0.001 of the
			// target.
			m_curVal = Mathf.MoveTowards(m_curVal, m_tarVal, Time.deltaTime * AnimSpeed);
			ApplyTransformValue(m_curVal);
		}
	}

	private void ApplyTransformValue(float val)
	{
		if (ButtonGeo == null) return;

		if (InterpMode == ButtonInterpMode.Rotation)
		{
			Vector3 euler = m_initialLocalRot;
			// The value replaces the axis rather than adding to it. With Axis Z and Released 0,
			// the paddle's Z is set to 0 whatever it was in the scene.
			if (Axis == ButtonAxis.X) euler.x = val;
			else if (Axis == ButtonAxis.Y) euler.y = val;
			else euler.z = val;

			ButtonGeo.localEulerAngles = euler;
		}
		else
		{
			Vector3 pos = m_initialLocalPos;
			if (Axis == ButtonAxis.X) pos.x = val;
			else if (Axis == ButtonAxis.Y) pos.y = val;
			else pos.z = val;

			ButtonGeo.localPosition = pos;
		}
	}
}
