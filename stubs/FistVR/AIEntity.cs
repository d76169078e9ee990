// Stand-in for FistVR.AIEntity (skeleton: the real one cannot be had here).
using UnityEngine;

namespace FistVR
{
	public class AIEntity : MonoBehaviour
	{
	}
}
