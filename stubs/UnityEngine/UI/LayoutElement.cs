// Stand-in for UnityEngine.UI.LayoutElement (the engine cannot be had here): layout options (a plain holder).
namespace UnityEngine.UI
{
	public class LayoutElement : MonoBehaviour
	{
		public bool ignoreLayout { get; set; }
	}
}
