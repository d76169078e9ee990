/*
 * Single-action revolver with a removable cylinder, worked by two moving parts the player handles:
 * a latch and a loading rod. Each FVRUpdate reads their local pose, turns it into open and at-home
 * states through GetValue and EvaluateState, and uses those states to gate the rod's grab collider
 * and the reload trigger. It also ejects the loaded cylinder as a spawned Speedloader once per rod
 * pull. While held, UpdateInteraction cocks the hammer from buttons or palm fanning, and
 * UpdateTriggerHammer advances the chamber index when cocking completes and fires that chamber on
 * a trigger pull. OnTriggerEnter takes a matching Speedloader back in through LoadCylinder.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

namespace MeltaLia
{
	public class Remington1858 : FVRFireArm
	{
		/// <summary>
		/// Trigger pull for the current frame, from 0 to 1; it stays 0 until
		/// m_hasTriggeredUpSinceBegin is set.
		/// </summary>
		private float m_triggerFloat;

		[Header("Latch Configuration")]
		[Tooltip("The Transform representing the latch's moving mesh.")]
		public Transform LatchTransform;

		[Header("Rod Configuration")]
		[Tooltip("The Transform representing the rod/pin's moving mesh.")]
		public Transform RodTransform;

		[Header("Colliders to Control")]
		[Tooltip("The grab collider on the loading rod. Locked until the Latch is pulled open.")]
		public Collider RodCollider; // The script enables/disables this on the rod GameObject

		[Tooltip("The trigger collider on the gun frame that detects the physical cylinder (Speedloader). Enabled only when the Rod is open.")]
		public Collider CylinderReloadTrigger;

		public Transform ProxyCylinder;

		/// <summary>
		/// Non-null entries are registered with the base FChambers list in Awake. Loading and
		/// ejecting map gun chamber i to speedloader chamber i.
		/// </summary>
		public FVRFireArmChamber[] Chambers;

		public GameObject CylinderPrefab;

		public Transform CylinderMountPoint;

		/// <summary>
		/// Hammer travel from 0 (down) to 1 (fully back); it drives both the hammer angle and how
		/// far the cylinder has turned toward the next chamber.
		/// </summary>
		private float m_hammerCockLerp;

		private bool m_hasTriggerCycled = false;

		private bool m_shouldRecock;

		private float m_triggerCurrentRot;

		private float lastTriggerRot;

		/// <summary>
		/// Runs from 0 to NumChambers - 1 and indexes Chambers directly, so Chambers needs at least
		/// NumChambers entries.
		/// </summary>
		private int m_curChamber;

		/// <summary>
		/// Target and smoothed fraction of the turn from m_curChamber to the next chamber; both
		/// reset to 0 when cocking completes because the index itself has advanced.
		/// </summary>
		private float m_tarChamberLerp;
		private float m_curChamberLerp;

		[Header("Single Action Components")]
		public Transform Hammer;
		public Transform Trigger;
		public Transform HammerFanDir;

		[Header("Debugging")]
		public bool DebugLogging = false;

		public bool LatchUsesRotation = true;
		public FVRPhysicalObject.Axis LatchAxis = FVRPhysicalObject.Axis.X;
		public ComparisonType LatchOpenComparison = ComparisonType.GreaterThan;
		/// <summary>
		/// With the defaults, the latch counts as open once its local X angle exceeds 15 degrees.
		/// </summary>
		public float LatchOpenThreshold = 15.0f;
		public float LatchTolerance = 5.0f;

		public bool RodUsesRotation = false;
		public FVRPhysicalObject.Axis RodAxis = FVRPhysicalObject.Axis.Z;

		// Rod Open Definition
		public ComparisonType RodOpenComparison = ComparisonType.GreaterThan;
		/// <summary>
		/// Rod thresholds are in local position units because RodUsesRotation defaults to false;
		/// between 0.02 and 0.08 the rod is neither open nor home, which leaves a dead band for the
		/// collider and ejection logic.
		/// </summary>
		public float RodOpenThreshold = 0.08f;

		// Rod At Home Definition
		public ComparisonType RodClosedComparison = ComparisonType.LessThan;
		public float RodClosedThreshold = 0.02f;

		public float RodTolerance = 0.01f;

		[Header("Cylinder Configuration")]
		public bool CylinderLoaded = true;
		public bool DoesCylinderRotate = true;
		public bool IsCylinderRotClockwise = true;
		/// <summary>
		/// Sets the angle step per chamber (360 / 6 = 60 degrees) and the point where m_curChamber
		/// wraps.
		/// </summary>
		public int NumChambers = 6;

		[Header("Component Rotation Values")]
		public float Hammer_Rot_Uncocked = 0f;
		public float Hammer_Rot_Cocked = -49f;

		public float Trigger_Rot_Forward = 0f;
		public float Trigger_Rot_Rearward = 30f;
		public float TriggerThreshold = 0.9f;

		// Action State Variables
		private bool m_hasTriggerReset = true;
		private bool m_isHammerCocked = false;
		private bool m_isHammerCocking = false;
		private float m_hammerCockSpeed = 10f;
		/// <summary>
		/// Set after an ejection and cleared only once the rod leaves the open range, so one rod
		/// pull ejects at most once.
		/// </summary>
		private bool m_hasEjectedThisPull = false;

		public enum ComparisonType
		{
			GreaterThan,
			LessThan,
			EqualTo
		}

		/// <summary>
		/// Previous states used only for change logging; they are updated only while DebugLogging
		/// is on.
		/// </summary>
		private bool m_lastLatchOpen;
		private bool m_lastRodOpen;
		private bool m_lastRodAtHome;

		public override void Awake()
		{
			base.Awake();

			if (Chambers != null)
			{
				for (int i = 0; i < Chambers.Length; i++)
				{
					if (Chambers[i] != null)
					{
						FChambers.Add(Chambers[i]);
					}
				}
			}

			if (ProxyCylinder != null)
			{
				// The visible cylinder mirrors CylinderLoaded from the start, so a gun configured
				// as unloaded shows no cylinder.
				ProxyCylinder.gameObject.SetActive(CylinderLoaded);
			}
		}

		public override void FVRUpdate()
		{
			base.FVRUpdate();

			// Without both transforms, none of the latch, rod, reload-trigger or ejection logic
			// runs.
			if (LatchTransform == null || RodTransform == null)
				return;

			float latchValue = GetValue(LatchTransform, LatchUsesRotation, LatchAxis);
			float rodValue = GetValue(RodTransform, RodUsesRotation, RodAxis);

			bool latchOpen = EvaluateState(latchValue, LatchOpenThreshold, LatchOpenComparison);
			bool rodOpen = EvaluateState(rodValue, RodOpenThreshold, RodOpenComparison);
			bool rodAtHome = EvaluateState(rodValue, RodClosedThreshold, RodClosedComparison);

			// --- Event-Based Debug Logging ---
			if (DebugLogging)
			{
				if (latchOpen != m_lastLatchOpen)
				{
					m_lastLatchOpen = latchOpen;
					Debug.Log($"Remington1858: Latch Open State Changed to: {latchOpen} (Value: {latchValue})");
				}

				if (rodOpen != m_lastRodOpen)
				{
					m_lastRodOpen = rodOpen;
					Debug.Log($"Remington1858: Rod Open State Changed to: {rodOpen} (Value: {rodValue})");
				}

				if (rodAtHome != m_lastRodAtHome)
				{
					m_lastRodAtHome = rodAtHome;
					Debug.Log($"Remington1858: Rod At Home State Changed to: {rodAtHome} (Value: {rodValue})");
				}
			}

			// Lock or unlock the rod collider based on the latch state
			if (latchOpen)
			{
				if (RodCollider != null && !RodCollider.enabled)
				{
					RodCollider.enabled = true;
					LogDebug("Latch is open. Rod is now unlocked.");
				}
			}
			else
			{
				// Keep it locked unless it has been returned home after being opened
				if (rodAtHome && RodCollider != null && RodCollider.enabled)
				{
					// Closing the latch alone does not lock the rod; the collider stays on until
					// the rod is also below RodClosedThreshold, so a rod left extended can still
					// be grabbed and pushed home.
					RodCollider.enabled = false;
					LogDebug("Latch is closed. Rod is now locked.");
				}
			}

			// Enable cylinder reload trigger only when the rod is opened
			if (CylinderReloadTrigger != null)
			{
				// Writes only on change, so the reload trigger is enabled exactly while rodOpen is
				// true.
				if (CylinderReloadTrigger.enabled != rodOpen)
				{
					CylinderReloadTrigger.enabled = rodOpen;
				}
			}

			// Ejection Logic
			if (rodOpen)
			{
				if (CylinderLoaded && !m_hasEjectedThisPull)
				{
					PerformCylinderEjection();
					// The flag is set even if PerformCylinderEjection returned early for a missing
					// prefab or mount point, so there is no retry until the rod goes back in.
					m_hasEjectedThisPull = true;
				}
			}
			else
			{
				// Reset ejection flag exactly when the rod is pushed back in
				m_hasEjectedThisPull = false;
			}
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);

			// When IsAltHeld is true, the method stops after the base update and skips cocking,
			// trigger and cylinder visuals.
			if (IsAltHeld)
				return;

			Vector2 touchpadAxes = hand.Input.TouchpadAxes;

			// --- COCKING INTERACTIONS ---
			if (hand.IsInStreamlinedMode)
			{
				if (hand.Input.AXButtonDown && !m_isHammerCocked && !m_isHammerCocking)
				{
					CockHammer(10f); // Fast cock in streamlined mode
				}
			}
			else
			{
				// Quick-cock from touchpad down if not fully cocked
				if (hand.Input.TouchpadDown && Vector2.Angle(touchpadAxes, Vector2.down) < 45f && !m_isHammerCocked && !m_isHammerCocking)
				{
					// A touchpad press counts only within 45 degrees of straight down. At speed 5
					// the hammer takes about 0.2 s to reach full cock (1 / 5), against about 0.1 s
					// at speed 10.
					CockHammer(5f); // Slower manual cock
				}
			}

			// If held, check for palm-fanning the hammer
			if (IsHeld && !m_isHammerCocked && !m_isHammerCocking && hand.OtherHand != null)
			{
				Vector3 otherHandVelocity = hand.OtherHand.Input.VelLinearWorld;
				float distanceToHammer = Vector3.Distance(hand.OtherHand.PalmTransform.position, HammerFanDir.position);

				// Fanning needs the other hand's palm within 0.15 units of HammerFanDir, moving
				// faster than 1 unit per second and within 60 degrees of HammerFanDir.forward.
				if (distanceToHammer < 0.15f && Vector3.Angle(otherHandVelocity, HammerFanDir.forward) < 60f && otherHandVelocity.magnitude > 1f)
				{
					CockHammer(10f); // Fast cock via fanning
				}
			}

			// --- VISUALS & FIRING ---
			UpdateTriggerHammer();
			// Runs after UpdateTriggerHammer so the cylinder uses this frame's cock progress and
			// chamber index.
			UpdateCylinderRot();
		}

		private void CockHammer(float speed)
		{
			// A new cock is ignored while the hammer is already cocking or cocked, so repeated
			// inputs cannot restart the hammer or replay the sound.
			if (!m_isHammerCocked && !m_isHammerCocking)
			{
				m_hammerCockSpeed = speed;
				m_isHammerCocking = true;
				PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
			}
		}

		private void DropHammer()
		{
			// Firing happens only from a fully cocked hammer; pulling the trigger during or before
			// cocking does nothing.
			if (m_isHammerCocked)
			{
				m_isHammerCocked = false;
				m_isHammerCocking = false;
				m_hammerCockLerp = 0f;

				PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
				TryFireActiveChamber(); // Fire the revolver chamber
			}
		}

		private void TryFireActiveChamber()
		{
			// Needs a loaded cylinder and a full, unspent round in the chamber under the hammer;
			// otherwise only the HammerHit sound plays.
			if (CylinderLoaded && Chambers[m_curChamber].IsFull && !Chambers[m_curChamber].IsSpent)
			{
				Chambers[m_curChamber].Fire();

				FVRFireArmChamber chamber = Chambers[m_curChamber];
				Transform muzzle = GetMuzzle();

				Fire(chamber, muzzle, true, 1f, -1f);
				FireMuzzleSmoke();

				// Recoil
				bool isTwoHanded = IsTwoHandStabilized();
				bool hasAltGrip = AltGrip != null;
				bool isShouldered = IsShoulderStabilized();

				Recoil(isTwoHanded, hasAltGrip, isShouldered, null, 1f);
				PlayAudioGunShot(chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

				// Ammo Infinite check
				if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
				{
					// With infinite ammo the round stays in place and is marked unspent again, so
					// the same chamber fires on every pass.
					chamber.IsSpent = false;
					chamber.UpdateProxyDisplay();
				}
				else
				{
					// Otherwise the chamber's round is cleared.
					chamber.SetRound(null, false);
				}
			}
		}

		private void UpdateTriggerHammer()
		{
			if (m_isHammerCocking)
			{
				if (m_hammerCockLerp < 1f)
				{
					// Progress grows by deltaTime times speed and can pass 1 for one frame; the
					// else branch then clamps it and completes the cock on the next frame.
					// Mathf.Lerp clamps t, so the hammer angle never overshoots.
					m_hammerCockLerp += Time.deltaTime * m_hammerCockSpeed;
				}
				else
				{
					m_hammerCockLerp = 1f;
					m_isHammerCocking = false;
					m_isHammerCocked = true;

					// Increment or decrement chamber on completion
					if (IsCylinderRotClockwise)
					{
						// Completing the cock is what brings a new chamber under the hammer: with
						// 6 chambers, index 5 wraps to 0 clockwise, and 0 wraps to 5
						// counter-clockwise.
						m_curChamber = (m_curChamber + 1) % NumChambers;
					}
					else
					{
						m_curChamber--;
						if (m_curChamber < 0) m_curChamber = NumChambers - 1;
					}

					m_curChamberLerp = 0f;
					m_tarChamberLerp = 0f;
				}
			}

			if (Hammer != null)
			{
				Hammer.localEulerAngles = new Vector3(Mathf.Lerp(Hammer_Rot_Uncocked, Hammer_Rot_Cocked, m_hammerCockLerp), 0, 0);
			}

			m_triggerFloat = 0f;
			if (this.m_hasTriggeredUpSinceBegin)
			{
				// Until m_hasTriggeredUpSinceBegin is set, the trigger counts as fully forward.
				m_triggerFloat = this.m_hand.Input.TriggerFloat;
			}

			if (Trigger != null)
			{
				Trigger.localEulerAngles = new Vector3(Mathf.Lerp(Trigger_Rot_Forward, Trigger_Rot_Rearward, m_triggerFloat), 0, 0);
			}

			if (m_triggerFloat > TriggerThreshold)
			{
				// Past TriggerThreshold (0.9 by default), DropHammer is called every frame, but it
				// acts only when the hammer is cocked.
				DropHammer();
			}
		}

		private void UpdateCylinderRot()
		{
			if (m_isHammerCocking)
			{
				// During cocking the cylinder turns in step with the hammer; afterwards the target
				// returns to 0, which is the new chamber's own angle because the index has already
				// advanced.
				m_tarChamberLerp = m_hammerCockLerp;
			}
			else
			{
				m_tarChamberLerp = 0f; // Smoothly snaps back to the active chamber base rotation
			}

			// Exponential smoothing toward the target at a rate of 16 per second.
			m_curChamberLerp = Mathf.Lerp(m_curChamberLerp, m_tarChamberLerp, Time.deltaTime * 16.0f);

			// C# % keeps the sign, so counter-clockwise from chamber 0 gives -1;
			// GetLocalRotationFromCylinder wraps it through Mathf.Repeat to 60 degrees, the same
			// angle as chamber 5.
			int nextChamber = !IsCylinderRotClockwise ? (m_curChamber - 1) % NumChambers : (m_curChamber + 1) % NumChambers;

			if (DoesCylinderRotate && ProxyCylinder != null)
			{
				ProxyCylinder.localRotation = Quaternion.Slerp(GetLocalRotationFromCylinder(m_curChamber), GetLocalRotationFromCylinder(nextChamber), m_curChamberLerp);
			}
		}

		public bool LoadCylinder(Speedloader s)
		{
			// Refuses when a cylinder is already in or no speedloader is given; it returns true
			// only when it loads.
			if (CylinderLoaded || s == null)
				return false;

			CylinderLoaded = true;

			if (ProxyCylinder != null)
			{
				ProxyCylinder.gameObject.SetActive(true);
				ProxyCylinder.localRotation = GetLocalRotationFromCylinder(m_curChamber); // Match active cylinder index
			}

			PlayAudioEvent(FirearmAudioEventType.MagazineIn, 1f);
			m_curChamber = 0; // Reset to first chamber when loading

			// Gun chamber i takes speedloader chamber i, with spent state carried over so fired
			// cases stay fired; gun chambers beyond the speedloader's count are unloaded.
			for (int i = 0; i < Chambers.Length; i++)
			{
				if (i < s.Chambers.Count && s.Chambers[i].IsLoaded)
				{
					Chambers[i].Autochamber(s.Chambers[i].LoadedClass);
					Chambers[i].IsSpent = s.Chambers[i].IsSpent;
				}
				else
				{
					Chambers[i].Unload();
				}

				Chambers[i].UpdateProxyDisplay();
			}

			return true;
		}

		public void PerformCylinderEjection()
		{
			if (CylinderPrefab == null || CylinderMountPoint == null)
				return;

			LogDebug("Auto-ejecting cylinder...");

			// The ejected cylinder is a new Speedloader instance at the mount point; if it has a
			// Rigidbody, it gets 0.5 units per second of velocity backward along the gun's forward
			// axis.
			var cylinderObj = Instantiate(CylinderPrefab, CylinderMountPoint.position, CylinderMountPoint.rotation);
			var speedloaderScript = cylinderObj.GetComponent<Speedloader>();

			// Play the ejection sound
			PlayAudioEvent(FirearmAudioEventType.MagazineOut, 1f);

			var rb = cylinderObj.GetComponent<Rigidbody>();
			if (rb != null)
			{
				rb.velocity = -transform.forward * 0.5f;
			}

			// Walks the speedloader's chambers. Indices the gun also has receive the gun's round
			// class and spent state, or are unloaded if the gun chamber is empty, and the gun
			// chamber is then cleared. Extra speedloader slots only get UpdateViz.
			for (int i = 0; i < speedloaderScript.Chambers.Count; i++)
			{
				// Check array boundary before transferring to prevent errors if prefab slot counts vary
				if (i < Chambers.Length)
				{
					if (!Chambers[i].IsFull)
					{
						speedloaderScript.Chambers[i].Unload();
					}
					else
					{
						speedloaderScript.Chambers[i].Load(Chambers[i].GetRound().RoundClass, false);
						speedloaderScript.Chambers[i].IsSpent = Chambers[i].IsSpent;
					}

					Chambers[i].SetRound(null, false);
					Chambers[i].UpdateProxyDisplay();
				}

				speedloaderScript.Chambers[i].UpdateViz();
			}

			// Clearing CylinderLoaded is what lets OnTriggerEnter and LoadCylinder accept a
			// cylinder again.
			CylinderLoaded = false;
			if (ProxyCylinder != null)
			{
				ProxyCylinder.gameObject.SetActive(false);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			float rodValue = GetValue(RodTransform, RodUsesRotation, RodAxis);
			// Rod state is read again here rather than taken from FVRUpdate, so insertion is
			// judged at the moment of contact.
			bool rodOpen = EvaluateState(rodValue, RodOpenThreshold, RodOpenComparison);

			if (!CylinderLoaded && rodOpen)
			{
				Speedloader cylinder = other.GetComponent<Speedloader>();
				// The Speedloader may be on the collider itself or on its attached Rigidbody's
				// object.
				if (cylinder == null && other.attachedRigidbody != null)
				{
					cylinder = other.attachedRigidbody.GetComponent<Speedloader>();
				}

				// Only the first chamber's round type is compared with the gun's RoundType.
				if (cylinder != null && cylinder.Chambers[0].Type == RoundType)
				{
					// Both of LoadCylinder's refusal cases are already excluded here, so it loads
					// and the source object is then destroyed after being released from its hand.
					if (cylinder.IsHeld)
					{
						cylinder.EndInteraction(cylinder.m_hand);
					}

					LoadCylinder(cylinder);
					Destroy(cylinder.gameObject);
				}
			}
		}

		public override List<FireArmRoundClass> GetChamberRoundList()
		{
			bool atLeastOneIsFull = false;
			List<FireArmRoundClass> list = new List<FireArmRoundClass>();

			for (int i = 0; i < Chambers.Length; i++)
			{
				if (Chambers[i].IsFull)
				{
					list.Add(Chambers[i].GetRound().RoundClass);
					atLeastOneIsFull = true;
				}
			}

			// Returns null rather than an empty list when no chamber holds a round.
			return !atLeastOneIsFull ? null : list;
		}

		public override void SetLoadedChambers(List<FireArmRoundClass> rounds)
		{
			// Rounds fill chambers from index 0; chambers past rounds.Count keep their contents,
			// and an empty list changes nothing.
			if (rounds.Count > 0)
			{
				for (int i = 0; i < Chambers.Length; i++)
				{
					if (i < rounds.Count)
					{
						Chambers[i].Autochamber(rounds[i]);
					}
				}
			}
		}

		public Quaternion GetLocalRotationFromCylinder(int cylinder)
		{
			// Chamber n sits at -n * 360 / NumChambers degrees about Z, wrapped into 0 to 360:
			// with 6 chambers, chamber 2 gives -120, stored as 240.
			float rot = cylinder * (360f / NumChambers) * -1f;
			rot = Mathf.Repeat(rot, 360f);
			return Quaternion.Euler(new Vector3(0f, 0f, rot));
		}

		// Helper to dynamically extract and format positional or rotational values to a standard -180 to 180 degree domain
		private float GetValue(Transform t, bool usesRotation, FVRPhysicalObject.Axis axis)
		{
			if (t == null)
				return 0f;

			// Unity returns Euler angles in 0 to 360, so 350 becomes -10 below; positions pass
			// through unchanged.
			Vector3 localValues = usesRotation ? t.localEulerAngles : t.localPosition;
			float raw = 0f;

			switch (axis)
			{
				case FVRPhysicalObject.Axis.X: raw = localValues.x; break;
				case FVRPhysicalObject.Axis.Y: raw = localValues.y; break;
				case FVRPhysicalObject.Axis.Z: raw = localValues.z; break;
			}

			if (usesRotation && raw > 180.0f)
			{
				raw -= 360.0f;
			}

			return raw;
		}

		// Logical comparator function utilizing the internal enum reference
		private bool EvaluateState(float value, float threshold, ComparisonType comp)
		{
			switch (comp)
			{
				case ComparisonType.GreaterThan: return value > threshold;
				case ComparisonType.LessThan: return value < threshold;
				// EqualTo uses a fixed 0.01 band: 15.005 against a threshold of 15 counts as
				// equal, 15.02 does not.
				case ComparisonType.EqualTo: return Mathf.Abs(value - threshold) <= 0.01f;
			}
			return false;
		}

		private void LogDebug(string message)
		{
			if (DebugLogging)
			{
				Debug.Log("Remington1858: " + message);
			}
		}
	}
}
