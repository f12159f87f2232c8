// Stand-in of the engine's script messaging: finds a script's message methods by name (private too, most-derived declaration) and calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		internal const int Awake = 0;
		internal const int Start = 1;
		internal const int Update = 2;
		internal const int FixedUpdate = 3;
		internal const int LateUpdate = 4;
		internal const int OnGUI = 5;
		internal const int OnEnable = 6;
		internal const int OnDisable = 7;
		internal const int OnDestroy = 8;
		internal const int OnApplicationQuit = 9;

		private static readonly string[] s_Names = { "Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "OnGUI", "OnEnable", "OnDisable", "OnDestroy", "OnApplicationQuit" };
		private static readonly Dictionary<Type, MethodInfo[]> s_Engine = new Dictionary<Type, MethodInfo[]>();
		private static readonly Dictionary<string, MethodInfo[]> s_ByName = new Dictionary<string, MethodInfo[]>();
		private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// The engine's own messages take no arguments.
		internal static object Invoke(MonoBehaviour mb, int message)
		{
			MethodInfo[] methods;
			Type type = mb.GetType();
			if (!s_Engine.TryGetValue(type, out methods))
			{
				methods = new MethodInfo[s_Names.Length];
				for (int i = 0; i < s_Names.Length; i++)
				{
					foreach (MethodInfo m in Find(type, s_Names[i]))
					{
						if (m.GetParameters().Length == 0)
						{
							methods[i] = m;
						}
					}
				}
				s_Engine[type] = methods;
			}
			MethodInfo method = methods[message];
			return method == null ? null : Run(mb, method, new object[0]);
		}

		// The overloads of the name declared by the most-derived class that declares it.
		private static MethodInfo[] Find(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] found;
			if (s_ByName.TryGetValue(key, out found))
			{
				return found;
			}
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				List<MethodInfo> here = new List<MethodInfo>();
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition)
					{
						here.Add(m);
					}
				}
				if (here.Count > 0)
				{
					found = here.ToArray();
					break;
				}
			}
			s_ByName[key] = found;
			return found;
		}

		// Calls the named method of the script (Invoke).
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo method = Pick(mb.GetType(), name, null);
			if (method == null)
			{
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			Run(mb, method, Arguments(method, null));
		}

		// SendMessage to one object: every script of it that has the method; true when one had it.
		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
				{
					continue;
				}
				MethodInfo method = Pick(mb.GetType(), name, value);
				if (method != null)
				{
					received = true;
					Run(mb, method, Arguments(method, value));
				}
			}
			return received;
		}

		private static MethodInfo Pick(Type type, string name, object value)
		{
			MethodInfo none = null;
			MethodInfo one = null;
			foreach (MethodInfo m in Find(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					none = m;
				}
				else if (ps.Length == 1 && (value == null || ps[0].ParameterType.IsInstanceOfType(value)))
				{
					one = m;
				}
			}
			if (value != null)
			{
				return one ?? none;
			}
			return none ?? one;
		}

		private static object[] Arguments(MethodInfo method, object value)
		{
			ParameterInfo[] ps = method.GetParameters();
			if (ps.Length == 0)
			{
				return new object[0];
			}
			Type t = ps[0].ParameterType;
			if (value == null && t.IsValueType)
			{
				value = Activator.CreateInstance(t);
			}
			return new object[] { value };
		}

		// An exception in a script is logged and the frame goes on, as in the engine.
		private static object Run(MonoBehaviour mb, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
			catch (OverflowException e)
			{
				// Mono throws the runtime's own overflow (checked arithmetic, an array size) unwrapped.
				Debug.LogException(e);
				return null;
			}
		}
	}
}
