// Stand-in for FistVR.PMat (the host game cannot be had here): the physical material an object gives the rounds that hit it (MatDef).
using UnityEngine;

namespace FistVR
{
	public class PMat : MonoBehaviour
	{
		public MatDef MatDef;
	}
}
