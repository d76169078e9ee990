// Stand-in for UnityEngine.Camera (the engine cannot be had here): Camera.main is the first live enabled camera of an
// active object tagged "MainCamera" (Unity's rule).
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}
	}
}
