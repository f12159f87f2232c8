// Stand-in of the Space Graphics Toolkit's SGT_Helper: the small helpers the starfield, asteroid ring and background camera call.
using System.Collections.Generic;
using UnityEngine;

public static class SGT_Helper
{
	/// <summary>Half side of the square inscribed in the unit circle.</summary>
	public static readonly float InscribedBox = Mathf.Sqrt(0.5f);

	/// <summary>Half side of the cube inscribed in the unit sphere.</summary>
	public static readonly float InscribedCube = Mathf.Sqrt(1f / 3f);

	private static readonly Stack<int> savedSeeds = new Stack<int>();

	/// <summary>Seeds Random for a repeatable run; EndRandomSeed puts back the state it replaced.</summary>
	public static void BeginRandomSeed(int newSeed)
	{
		savedSeeds.Push(Random.seed);
		Random.seed = newSeed;
	}

	public static void EndRandomSeed()
	{
		if (savedSeeds.Count > 0)
		{
			Random.seed = savedSeeds.Pop();
		}
	}

	public static bool Approximately(Vector3 a, Vector3 b)
	{
		return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
	}

	public static bool Approximately(Quaternion a, Quaternion b)
	{
		return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z) && Mathf.Approximately(a.w, b.w);
	}

	/// <summary>Clamps v between min and max.</summary>
	public static float Clamp(float v, float min, float max)
	{
		return Mathf.Clamp(v, min, max);
	}

	/// <summary>Maps v from the range a..b onto c..d.</summary>
	public static float Remap(float a, float b, float v, float c, float d)
	{
		if (a == b)
		{
			return c;
		}
		return c + (v - a) / (b - a) * (d - c);
	}

	/// <summary>v turned by angle radians.</summary>
	public static Vector2 Rotate(Vector2 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
	}

	public static Vector3 NewVector3(float xyz)
	{
		return new Vector3(xyz, xyz, xyz);
	}

	public static Vector3 NewVector3(Vector2 xy, float z)
	{
		return new Vector3(xy.x, xy.y, z);
	}

	public static Vector4 NewVector4(Vector3 xyz, float w)
	{
		return new Vector4(xyz.x, xyz.y, xyz.z, w);
	}

	public static Vector3 GetPosition(GameObject gameObject)
	{
		return gameObject != null ? gameObject.transform.position : Vector3.zero;
	}

	/// <summary>A child of parent at its origin, unrotated and unscaled.</summary>
	public static GameObject CreateGameObject(string name, GameObject parent)
	{
		GameObject gameObject = new GameObject(name);
		if (parent != null)
		{
			gameObject.transform.parent = parent.transform;
			gameObject.layer = parent.layer;
		}
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.identity;
		gameObject.transform.localScale = Vector3.one;
		return gameObject;
	}

	public static Material CreateMaterial(string shaderName)
	{
		return new Material(Shader.Find(shaderName));
	}

	public static Material CreateMaterial(string shaderName, int renderQueue)
	{
		Material material = CreateMaterial(shaderName);
		material.renderQueue = renderQueue;
		return material;
	}

	/// <summary>A copy of source, null for none.</summary>
	public static Material CreateMaterial(Material source)
	{
		return source != null ? new Material(source) : null;
	}

	/// <summary>A copy of source's data, null for none.</summary>
	public static Mesh CreateMesh(Mesh source)
	{
		if (source == null)
		{
			return null;
		}
		Mesh mesh = new Mesh();
		mesh.name = source.name;
		mesh.vertices = source.vertices;
		mesh.triangles = source.triangles;
		mesh.normals = source.normals;
		mesh.colors = source.colors;
		mesh.uv = source.uv;
		mesh.uv2 = source.uv2;
		mesh.bounds = source.bounds;
		return mesh;
	}

	public static void DestroyObject<T>(T o) where T : Object
	{
		if (o != null)
		{
			Object.Destroy(o);
		}
	}

	public static void DestroyGameObject(GameObject gameObject)
	{
		if (gameObject != null)
		{
			Object.Destroy(gameObject);
		}
	}

	public static void Enable(Renderer renderer)
	{
		if (renderer != null && !renderer.enabled)
		{
			renderer.enabled = true;
		}
	}

	public static void Disable(Renderer renderer)
	{
		if (renderer != null && renderer.enabled)
		{
			renderer.enabled = false;
		}
	}

	public static void SetLayer(GameObject gameObject, int layer)
	{
		if (gameObject != null && gameObject.layer != layer)
		{
			gameObject.layer = layer;
		}
	}

	public static void SetRenderQueue(Material material, int renderQueue)
	{
		if (material != null && material.renderQueue != renderQueue)
		{
			material.renderQueue = renderQueue;
		}
	}

	/// <summary>Hides a generated object from the editor's hierarchy; there is no editor here.</summary>
	public static void HideGameObject(GameObject gameObject)
	{
	}

	/// <summary>Hides a renderer's selection wireframe in the editor; there is no editor here.</summary>
	public static void HideWireframe(Renderer renderer)
	{
	}
}
