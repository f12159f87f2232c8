// Stand-in of the engine's Resources: assets from the Resources folder (prefab layouts, text assets, images), loaded once each.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// Name.prefab -> GameObject (kept outside the scene, no messages), Name.txt/.bytes -> TextAsset,
		// Name.png/.jpg -> Texture2D, Name.guiskin -> GUISkin, Name.mat -> Material; the first that exists and fits the type; null when none does.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = (GameObject)Load(path, typeof(GameObject));
				return prefab == null ? null : prefab.GetComponent(type);
			}
			string basePath = Path.Combine(Path.Combine(Engine.Root ?? ".", "Resources"), path);
			string[][] kinds =
			{
				new string[] { ".prefab" },
				new string[] { ".txt", ".bytes" },
				new string[] { ".png", ".jpg" },
				new string[] { ".guiskin" },
				new string[] { ".mat" }
			};
			Type[] kindTypes = { typeof(GameObject), typeof(TextAsset), typeof(Texture2D), typeof(GUISkin), typeof(Material) };
			for (int k = 0; k < kinds.Length; k++)
			{
				if (!type.IsAssignableFrom(kindTypes[k]))
				{
					continue;
				}
				foreach (string extension in kinds[k])
				{
					string file = basePath + extension;
					if (!File.Exists(file))
					{
						continue;
					}
					Object asset;
					if (s_Loaded.TryGetValue(file, out asset) && asset != null)
					{
						return asset;
					}
					asset = Read(file, k, Path.GetFileName(path));
					s_Loaded[file] = asset;
					return asset;
				}
			}
			return null;
		}

		private static Object Read(string file, int kind, string name)
		{
			if (kind == 0)
			{
				GameObject root;
				Layout.Build(file, true, out root);
				return root;
			}
			if (kind == 3)
			{
				// Name.guiskin -> a GUISkin with the default styles (the file's text is only a note).
				GUISkin skin = new GUISkin();
				skin.name = name;
				return skin;
			}
			if (kind == 4)
			{
				// Name.mat -> a Material of the shader its first line names.
				Material material = new Material(Shader.Find(File.ReadAllLines(file)[0].Trim()));
				material.name = name;
				return material;
			}
			byte[] bytes = File.ReadAllBytes(file);
			Object asset;
			if (kind == 1)
			{
				asset = new TextAsset(bytes);
			}
			else
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(bytes);
				asset = texture;
			}
			asset.name = name;
			return asset;
		}

		// Every object of the type: the scene's, inactive ones included, then the loaded assets (prefab objects too).
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<GameObject> objects = new List<GameObject>(Engine.SceneObjects());
			List<Object> found = new List<Object>();
			foreach (Object asset in s_Loaded.Values)
			{
				if (asset is GameObject)
				{
					AddTree(((GameObject)asset).transform, objects);
				}
				else if (asset != null && type.IsInstanceOfType(asset))
				{
					found.Add(asset);
				}
			}
			List<Object> result = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					{
						result.Add(c);
					}
				}
			}
			result.AddRange(found);
			return result.ToArray();
		}

		private static void AddTree(Transform t, List<GameObject> objects)
		{
			objects.Add(t.gameObject);
			foreach (Transform child in t.m_Children)
			{
				AddTree(child, objects);
			}
		}

		// Nothing is held that is not in use.
		public static void UnloadUnusedAssets()
		{
		}

		internal static void Reset()
		{
			s_Loaded.Clear();
		}
	}
}
