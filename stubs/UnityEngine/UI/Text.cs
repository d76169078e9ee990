// Stand-in for UnityEngine.UI.Text (the engine cannot be had here): the shown string (a plain holder).
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}
}
