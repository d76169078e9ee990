// Stand-in for FistVR.FVRSceneSettings_X (the host game cannot be had here): the scene's settings. A shot fired is a
// sound AI can hear (loudness 150, or 40 through a suppressor, out to loudness x the travel multiplier in metres); each
// such sound is printed.
using UnityEngine;

namespace FistVR
{
	public class FVRSceneSettings_X : MonoBehaviour
	{
		public bool IsAmmoInfinite;

		public void OnPerceiveableSound(float loudness, float range, Vector3 pos, int iff, AIEntity source)
		{
			StandIn.Host.Print("AI: hears loudness " + Num(loudness) + " out to " + Num(range) + " m at " + pos);
		}

		private static string Num(float v) { return v.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture); }

		public void OnPowerupUse(PowerupType a0) { }

		public void OnShotFired(FVRFireArm fa)
		{
			Vector3 pos = fa.GetMuzzle().position;
			float loudness = fa.CurrentSuppressor != null ? 40f : 150f;
			FVRPlayerBody body = GM.CurrentPlayerBody;
			AIEntity source = body != null && body.PlayerEntities.Count > 0 ? body.PlayerEntities[0] : null;
			OnPerceiveableSound(loudness, loudness * SM.GetSoundTravelDistanceMultByEnvironment(SM.GetSoundEnvironment(pos)), pos, body != null ? body.GetPlayerIFF() : 0, source);
		}
	}
}
