// Stand-in for UnityEngine.RectTransform (the engine cannot be had here): a Transform with UI layout values; rect is
// sizeDelta placed around the pivot (the parent's size is not stretched into it). GameObject.AddComponent<RectTransform>()
// swaps it in for the plain Transform as Unity does.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMax { get; set; }
		public Vector2 anchorMin { get; set; }
		public Vector2 anchoredPosition { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Rect rect
		{
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}
	}
}
