// Stand-in for UnityEngine.LayerMask (the engine cannot be had here): a bit mask of layers; NameToLayer knows Unity's
// built-in layer names and the project's named layers (fixed indices from 8 up); unknown names give -1.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Names = {
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"Interactable", "NoCol" };

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static int NameToLayer(string layerName)
		{
			return layerName == null ? -1 : System.Array.IndexOf(s_Names, layerName);
		}

		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
	}
}
