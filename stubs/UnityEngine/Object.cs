// Stand-in of the engine's Object: base of every engine object (name, Instantiate, Destroy, null when destroyed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_PendingDestroy;
		private static int s_NextId;
		private int m_InstanceId = ++s_NextId;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value;
		}

		public int GetInstanceID()
		{
			return m_InstanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>
		/// An argument that is not an Object is taken as null here, so a destroyed object equals
		/// any non-null value that is not an Object (a string, say). The engine returns false
		/// whenever the argument is not an Object.
		/// </summary>
		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		// Destroyed objects compare equal to null, as in the engine.
		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.m_Destroyed;
			bool yNull = (object)y == null || y.m_Destroyed;
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return exists != null;
		}

		public static Object Instantiate(Object original)
		{
			CheckOriginal(original);
			if (original is GameObject)
			{
				return Cloner.CloneGameObject((GameObject)original, false, Vector3.zero, Quaternion.identity);
			}
			if (original is Component)
			{
				return Cloner.CloneComponentOwner((Component)original, false, Vector3.zero, Quaternion.identity);
			}
			return Cloner.CloneAsset(original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			CheckOriginal(original);
			if (original is GameObject)
			{
				return Cloner.CloneGameObject((GameObject)original, true, position, rotation);
			}
			if (original is Component)
			{
				return Cloner.CloneComponentOwner((Component)original, true, position, rotation);
			}
			// Here the position and rotation go unused for any original that is neither a
			// GameObject nor a Component. The engine throws an ArgumentException instead when the
			// original is a ScriptableObject.
			return Cloner.CloneAsset(original);
		}

		private static void CheckOriginal(Object original)
		{
			if (original == null)
			{
				throw new ArgumentException("The thing you want to instantiate is null.");
			}
		}

		// Destroyed at the end of the current frame (or of the next one, when called between frames).
		public static void Destroy(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			Engine.QueueDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if (go != null)
			{
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
			}
		}

		// Objects of the type on active objects of the scene (prefabs and other assets are not part of it).
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsAssignableFrom(typeof(GameObject)))
				{
					found.Add(go);
				}
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					{
						found.Add(c);
					}
				}
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				result[i] = (T)all[i];
			}
			return result;
		}

		internal Object ShallowClone()
		{
			Object clone = (Object)MemberwiseClone();
			clone.m_InstanceId = ++s_NextId;
			return clone;
		}
	}
}
