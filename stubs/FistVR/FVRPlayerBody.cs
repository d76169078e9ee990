// Stand-in for FistVR.FVRPlayerBody (the host game cannot be had here): the player's head, torso, hands and quickbelt slots, health (hits and heals printed),
// and power-ups that run for their duration (activation, hand effect off and end printed). StandIn.Player.Create builds one.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
	public class FVRPlayerBody : MonoBehaviour
	{
		public List<AIEntity> PlayerEntities = new List<AIEntity>();
		public List<FVRQuickBeltSlot> QBSlots_Added = new List<FVRQuickBeltSlot>();
		public List<FVRQuickBeltSlot> QBSlots_Internal = new List<FVRQuickBeltSlot>();
		public Transform Head;
		public Transform Torso;
		public Transform LeftHand;
		public Transform RightHand;
		public bool IsInfiniteAmmo;
		public float Health = 100f;
		public float MaxHealth = 100f;
		// Seconds left of each power-up that is on, and which of them show their hand effect.
		public Dictionary<PowerupType, float> ActivePowers = new Dictionary<PowerupType, float>();
		private readonly HashSet<int> m_buffEffects = new HashSet<int>();

		public FVRSoundEnvironment GetCurrentSoundEnvironment() { return SM.GetSoundEnvironment(Head != null ? Head.position : transform.position); }

		// The player's team.
		public int GetPlayerIFF() { return 0; }

		public void RegisterPlayerHit(float damage, bool fromSelf, int iff)
		{
			if (Health <= 0f) return;
			Health = Mathf.Max(0f, Health - damage);
			StandIn.Host.Print("Player: hurt " + Num(damage) + " (health " + Num(Health) + "/" + Num(MaxHealth) + ")");
			if (Health <= 0f) StandIn.Host.Print("Player: killed");
		}

		public void HealPercent(float fraction)
		{
			float before = Health;
			Health = Mathf.Min(MaxHealth, Health + MaxHealth * fraction);
			if (Health > before) StandIn.Host.Print("Player: healed " + Num(Health - before) + " (health " + Num(Health) + "/" + Num(MaxHealth) + ")");
		}

		// seconds <= 0 takes the duration's own length.
		public void ActivatePower(PowerupType type, PowerUpIntensity intensity, PowerUpDuration duration, bool isPuke, bool isInverted, float seconds = -1f)
		{
			if (seconds <= 0f) seconds = duration == PowerUpDuration.Blip ? 1f : duration == PowerUpDuration.Short ? 5f : 10f;
			ActivePowers[type] = seconds;
			if (type == PowerupType.InfiniteAmmo) IsInfiniteAmmo = true;
			m_buffEffects.Add((int)type);
			StandIn.Host.Print("Player: power " + type + " (" + intensity + (isInverted ? ", inverted" : "") + (isPuke ? ", puke" : "") + ") for " + Num(seconds) + " s");
		}

		// Turns off the hand effect shown for power-up number i; the power itself runs on.
		private void DeActivateBuff(int i)
		{
			if (m_buffEffects.Remove(i)) StandIn.Host.Print("Player: power " + (PowerupType)i + " hand effect off");
		}

		private void Update()
		{
			foreach (PowerupType type in new List<PowerupType>(ActivePowers.Keys))
			{
				float left = ActivePowers[type] - Time.deltaTime;
				if (left > 0f) { ActivePowers[type] = left; continue; }
				ActivePowers.Remove(type);
				m_buffEffects.Remove((int)type);
				if (type == PowerupType.InfiniteAmmo) IsInfiniteAmmo = false;
				StandIn.Host.Print("Player: power " + type + " over");
			}
		}

		private static string Num(float v) { return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }
	}
}
