// Stand-in for FistVR.ManagerSingleton<T> (the host game cannot be had here): a manager's single instance, made on first use (again after a reset has destroyed it).
using UnityEngine;

namespace FistVR
{
	public class ManagerSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T s_instance;

		public static T Instance
		{
			get
			{
				if (s_instance == null) s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				return s_instance;
			}
		}
	}
}
