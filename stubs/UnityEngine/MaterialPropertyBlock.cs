// Stand-in for UnityEngine.MaterialPropertyBlock (the engine cannot be had here): per-renderer property values.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Stores colors and floats by name; a name that is unset or holds the other type reads as
	/// zero.
	/// </summary>
	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public void SetFloat(string name, float value) { m_Values[name] = value; }

		public Color GetColor(string name)
		{
			object v;
			return m_Values.TryGetValue(name, out v) && v is Color ? (Color)v : default(Color);
		}

		public float GetFloat(string name)
		{
			object v;
			return m_Values.TryGetValue(name, out v) && v is float ? (float)v : 0f;
		}
	}
}
