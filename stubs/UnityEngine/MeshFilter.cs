// Stand-in for UnityEngine.MeshFilter (the engine cannot be had here): holds the mesh (mesh and sharedMesh are the same reference here).
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}
}
