// Stand-in of the engine's renderers, mesh filters and text meshes: what an object would draw with (data only).
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		[NonSerialized]
		private Material m_Instance;

		// The object's own copy of its material, made on first use as in the engine.
		public Material material
		{
			get
			{
				if (sharedMaterial != null && !ReferenceEquals(sharedMaterial, m_Instance))
				{
					sharedMaterial = m_Instance = (Material)Cloner.Instance(sharedMaterial, " (Instance)");
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = m_Instance = value;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[NonSerialized]
		private Mesh m_Instance;

		// The object's own copy of its mesh, made on first use (a new empty mesh when it has none).
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
				{
					sharedMesh = m_Instance = new Mesh();
				}
				else if (!ReferenceEquals(sharedMesh, m_Instance))
				{
					sharedMesh = m_Instance = (Mesh)Cloner.Instance(sharedMesh, " Instance");
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = m_Instance = value;
			}
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
		public TextAnchor anchor = TextAnchor.UpperLeft;
	}
}
