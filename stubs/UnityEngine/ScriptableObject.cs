// Stand-in for UnityEngine.ScriptableObject (the engine cannot be had here): base of data assets (made with new here).
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
