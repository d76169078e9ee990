// Stand-in for UnityEngine.UI.Image (the engine cannot be had here): sprite and fill amount (a plain holder).
using UnityEngine;

namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
	}
}
