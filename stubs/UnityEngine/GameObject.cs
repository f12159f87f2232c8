// Stand-in of the engine's GameObject: a named object of the scene holding components, with tag, layer and activity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;
		private Transform m_Transform;
		private string m_Tag = "Untagged";
		private int m_Layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
			Engine.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			Engine.Register(this);
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// Made by the layout loader and the cloner: registered by them, no messages yet.
		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			m_IsAsset = isAsset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored; Unity throws when the tag is not defined in the project's tag
			// list.
			set { m_Tag = value; }
		}

		public int layer
		{
			get { return m_Layer; }
			// Any int is stored; Unity accepts only layers 0 to 31 and logs an error otherwise.
			set { m_Layer = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf)
				{
					return false;
				}
				Transform parent = m_Transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		// The 4.x property: reads activeInHierarchy, sets the object's own state.
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			Engine.ChangeActivity(this, delegate { m_ActiveSelf = value; });
		}

		// Sets this object and every descendant on or off.
		public void SetActiveRecursively(bool state)
		{
			Engine.ChangeActivity(this, delegate { SetSelfRecursively(state); });
		}

		private void SetSelfRecursively(bool state)
		{
			m_ActiveSelf = state;
			foreach (Transform child in m_Transform.m_Children)
			{
				child.gameObject.SetSelfRecursively(state);
			}
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType, true);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if ((c.GetType().Name == type || c.GetType().FullName == type) && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			return Cast<T>(GetComponents(typeof(T)));
		}

		// Itself first, then its children depth first; only active objects.
		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy)
			{
				return null;
			}
			Component c = GetComponent(type);
			if (c != null)
			{
				return c;
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				c = child.gameObject.GetComponentInChildren(type);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			found.AddRange(GetComponents(type));
			foreach (Transform child in m_Transform.m_Children)
			{
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		internal static T[] Cast<T>(Component[] components)
		{
			T[] result = new T[components.Length];
			for (int i = 0; i < components.Length; i++)
			{
				result[i] = (T)(object)components[i];
			}
			return result;
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// The first active object with the name, or with the path ("A/B/C"; "/A/B" starts at a root).
		public static GameObject Find(string name)
		{
			string[] parts = null;
			bool rooted = false;
			if (name.IndexOf('/') >= 0)
			{
				rooted = name.StartsWith("/");
				parts = name.Trim('/').Split('/');
			}
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (parts == null)
				{
					if (go.name == name)
					{
						return go;
					}
				}
				else if (go.MatchesPath(parts, rooted))
				{
					return go;
				}
			}
			return null;
		}

		internal bool MatchesPath(string[] parts, bool rooted)
		{
			Transform t = m_Transform;
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.name != parts[i])
				{
					return false;
				}
				t = t.parent;
			}
			return !rooted || t == null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				// A tag that no object has just gives an empty array here; Unity throws when the
				// tag is not defined in the project.
				if (go.activeInHierarchy && go.m_Tag == tag)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}
	}
}
