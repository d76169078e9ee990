// Stand-in for FistVR.PowerUp_Cloud (the host game cannot be had here): a power-up cloud keeping its radius and the power-up it gives.
using UnityEngine;

namespace FistVR
{
	public class PowerUp_Cloud : MonoBehaviour
	{
		public float CloudRadius;
		public PowerupType PowerUpType;
		public PowerUpIntensity PowerUpIntensity;
		public PowerUpDuration PowerUpDuration;
		public bool IsPuke;
		public bool IsInverted;
		public void SetParams(PowerupType type, PowerUpIntensity intensity, PowerUpDuration duration, bool isPuke, bool isInverted)
		{
			PowerUpType = type;
			PowerUpIntensity = intensity;
			PowerUpDuration = duration;
			IsPuke = isPuke;
			IsInverted = isInverted;
		}
	}
}
