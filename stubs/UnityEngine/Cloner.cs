// Stand-in of the engine's Instantiate: deep copies of object hierarchies with their components, references inside the copy pointing into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class Cloner
	{
		/// <summary>
		/// Private fields are copied whether or not they carry SerializeField, unlike Unity, whose
		/// Instantiate copies only public fields and those marked SerializeField, leaving other
		/// private fields as the constructor set them.
		/// </summary>
		private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private const int MaxDepth = 7;

		private class ByReference : IEqualityComparer<Object>
		{
			public bool Equals(Object x, Object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(Object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}

		internal static GameObject CloneGameObject(GameObject original, bool place, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map;
			return Clone(original, place, position, rotation, out map);
		}

		internal static Component CloneComponentOwner(Component original, bool place, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map;
			Clone(original.gameObject, place, position, rotation, out map);
			return (Component)map[original];
		}

		// The copy has no parent, is named "<name>(Clone)", and its active scripts are woken once it is complete.
		private static GameObject Clone(GameObject original, bool place, Vector3 position, Quaternion rotation, out Dictionary<Object, Object> map)
		{
			map = new Dictionary<Object, Object>(new ByReference());
			List<GameObject> created = new List<GameObject>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root;
			Engine.s_Quiet++;
			try
			{
				root = CloneTree(original, null, map, created, pairs);
				root.name = original.name + "(Clone)";
				root.transform.localPosition = place ? position : original.transform.position;
				root.transform.localRotation = place ? rotation : original.transform.rotation;
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			finally
			{
				Engine.s_Quiet--;
			}
			Engine.Wake(created);
			return root;
		}

		private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<GameObject> created, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(original.name, false);
			Engine.Register(go);
			created.Add(go);
			go.tag = original.tag;
			go.layer = original.layer;
			go.m_ActiveSelf = original.m_ActiveSelf;
			go.transform.CopyLocal(original.transform);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			map[original] = go;
			map[original.transform] = go.transform;
			foreach (Component c in original.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in original.transform.m_Children)
			{
				CloneTree(child.gameObject, go.transform, map, created, pairs);
			}
			return go;
		}

		// The fields the engine would keep (public and private): values, engine objects (mapped into the
		// copy), arrays and lists of them, serializable classes; delegates, [NonSerialized], readonly fields
		// and other classes keep what the new component's constructor gave them.
		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			Behaviour b = from as Behaviour;
			if (b != null)
			{
				((Behaviour)to).m_Enabled = b.m_Enabled;
			}
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				CopyDeclared(t, from, to, map, 0);
			}
		}

		private static void CopyDeclared(Type t, object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in t.GetFields(Fields))
			{
				object value;
				if (f.IsInitOnly || f.IsNotSerialized || !TryCopy(f.FieldType, f.GetValue(from), map, depth, out value))
				{
					continue;
				}
				f.SetValue(to, value);
			}
		}

		private static bool TryCopy(Type type, object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if (typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			if (value == null)
			{
				// A null field of a [Serializable] class of the game stays null in the copy,
				// unlike Unity, whose serializer never keeps such fields null and hands the copy a
				// new instance instead.
				return type.IsArray || typeof(Object).IsAssignableFrom(type) || type == typeof(string) || IsList(type) || IsSerializableClass(type);
			}
			// Any struct is copied whole, [Serializable] or not, and engine objects inside it keep
			// pointing at the original's, unlike Unity, which copies only serializable structs and
			// maps their references into the copy.
			if (type.IsValueType || type == typeof(string))
			{
				return true;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				copy = Map((Object)value, map);
				return true;
			}
			if (type.IsArray)
			{
				// Multidimensional arrays are cloned here, and nested arrays and lists are copied
				// too, unlike Unity, which serializes neither and leaves such fields as the
				// constructor set them.
				Array array = (Array)((Array)value).Clone();
				Type element = type.GetElementType();
				if (!element.IsValueType && array.Rank == 1)
				{
					for (int i = 0; i < array.Length; i++)
					{
						object item;
						if (TryCopy(element, array.GetValue(i), map, depth + 1, out item))
						{
							array.SetValue(item, i);
						}
					}
				}
				copy = array;
				return true;
			}
			if (IsList(type))
			{
				Type element = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object itemCopy;
					list.Add(TryCopy(element, item, map, depth + 1, out itemCopy) ? itemCopy : item);
				}
				copy = list;
				return true;
			}
			if (IsSerializableClass(type) && depth < MaxDepth)
			{
				object instance = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					CopyDeclared(t, value, instance, map, depth + 1);
				}
				copy = instance;
				return true;
			}
			return false;
		}

		private static bool IsList(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}

		// A [Serializable] class of the game or a package (not of the framework's own libraries).
		private static bool IsSerializableClass(Type type)
		{
			string assembly = type.Assembly.GetName().Name;
			return type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
				&& type.Assembly != typeof(object).Assembly && !assembly.StartsWith("System") && assembly != "netstandard";
		}

		private static Object Map(Object value, Dictionary<Object, Object> map)
		{
			Object mapped;
			return map.TryGetValue(value, out mapped) ? mapped : value;
		}

		// An asset (texture, mesh, material...): a copy with its own arrays, named "<name>(Clone)".
		internal static Object CloneAsset(Object original)
		{
			return Instance(original, "(Clone)");
		}

		internal static Object Instance(Object original, string suffix)
		{
			Object copy = original.ShallowClone();
			for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					object value = f.GetValue(copy);
					if (value is Array)
					{
						f.SetValue(copy, ((Array)value).Clone());
					}
					else if (value != null && IsList(f.FieldType))
					{
						f.SetValue(copy, Activator.CreateInstance(f.FieldType, value));
					}
				}
			}
			copy.name = original.name + suffix;
			return copy;
		}
	}
}
