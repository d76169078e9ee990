// Stand-in for UnityEngine.UI.Graphic (the engine cannot be had here): a UI element's colour (a plain holder).
using UnityEngine;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}
}
