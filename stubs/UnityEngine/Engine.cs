// Stand-in of the engine's player loop, driven by the host: the scene registry, the frame (messages, coroutines, invokes), scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Engine
	{
		private static string s_Root;
		private static readonly List<string> s_Log = new List<string>();
		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Scripts = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		private static readonly List<Object> s_DestroyQueue = new List<Object>();
		internal static int s_Quiet;
		internal static string s_PendingLevel;

		private class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public int frame;
		}

		// Debug.Log lines (warnings and errors with a prefix) and scene loads, oldest first.
		public static List<string> Log
		{
			get { return s_Log; }
		}

		// When true, every Log line is also written to the console.
		public static bool Echo { get; set; }

		// The folder holding Scenes/ and Resources/: by default the first src/ with a Scenes folder found
		// walking up from the current directory, then from this assembly's folder.
		public static string Root
		{
			get
			{
				if (s_Root == null)
				{
					s_Root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(Path.GetDirectoryName(typeof(Engine).Assembly.Location));
				}
				return s_Root;
			}
			set { s_Root = value; }
		}

		private static string FindRoot(string dir)
		{
			for (DirectoryInfo d = dir == null ? null : new DirectoryInfo(dir); d != null; d = d.Parent)
			{
				string src = Path.Combine(d.FullName, "src");
				if (Directory.Exists(Path.Combine(src, "Scenes")))
				{
					return src;
				}
				if (d.Name == "src" && Directory.Exists(Path.Combine(d.FullName, "Scenes")))
				{
					return d.FullName;
				}
			}
			return null;
		}

		internal static void AddLog(string line)
		{
			s_Log.Add(line);
			if (Echo)
			{
				Console.WriteLine(line);
			}
		}

		// Destroys every object (their OnDisable/OnDestroy run) and resets time, input, IMGUI, the log and the engine's statics.
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			s_Objects.Clear();
			s_Scripts.Clear();
			s_PendingStart.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_Quiet = 0;
			s_PendingLevel = null;
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Application.Reset();
			QualitySettings.Reset();
			Resources.Reset();
			GUI.Reset();
			s_Log.Clear();
		}

		// Unloads the scene's objects (but those kept by DontDestroyOnLoad) and builds Scenes/<name>.scene now.
		public static void LoadScene(string name)
		{
			string file = Path.Combine(Path.Combine(Root ?? ".", "Scenes"), name + ".scene");
			if (!File.Exists(file))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.transform.parent == null && !go.m_DontDestroyOnLoad && !go.m_Destroyed)
				{
					DestroyNow(go);
				}
			}
			Application.s_LoadedLevelName = name;
			AddLog("Loaded scene " + name);
			GameObject root;
			Layout.Build(file, false, out root);
		}

		// The scene Application.LoadLevel asked for, built at the end of the frame; null for none.
		public static string PendingLevel
		{
			get { return s_PendingLevel; }
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Frame();
			}
		}

		// One frame of 1/30 s: FixedUpdate (per fixed step), Update, invokes, coroutines, LateUpdate, OnGUI,
		// destruction of destroyed objects, then a scene load asked for by Application.LoadLevel.
		public static void Frame()
		{
			ProcessDestroyQueue();
			Time.BeginFrame();
			RunPendingStarts();
			while (Time.NextFixedStep())
			{
				RunPhase(Messages.FixedUpdate);
			}
			Time.EndFixedSteps();
			RunPendingStarts();
			RunPhase(Messages.Update);
			ProcessInvokes();
			ProcessCoroutines();
			ProcessDestroyQueue();
			RunPendingStarts();
			RunPhase(Messages.LateUpdate);
			// Nothing is rendered between LateUpdate and OnGUI, unlike Unity, which draws its
			// cameras there.
			GUI.BeginFrame();
			try
			{
				// OnGUI runs once a frame here, unlike Unity, which calls it once for each GUI
				// event, so at least twice a frame (layout, then repaint) in a script that draws
				// anything.
				RunPhase(Messages.OnGUI);
			}
			finally
			{
				GUI.EndFrame();
			}
			ProcessDestroyQueue();
			if (s_PendingLevel != null)
			{
				string level = s_PendingLevel;
				s_PendingLevel = null;
				LoadScene(level);
			}
		}

		// Sends OnApplicationQuit to every script; false when one of them called Application.CancelQuit.
		public static bool Quit()
		{
			Application.s_QuitCancelled = false;
			foreach (MonoBehaviour mb in s_Scripts.ToArray())
			{
				if (!mb.m_Destroyed)
				{
					Messages.Invoke(mb, Messages.OnApplicationQuit);
				}
			}
			if (Application.s_QuitCancelled)
			{
				Application.quitRequested = false;
				return false;
			}
			return true;
		}

		internal static List<GameObject> SceneObjects()
		{
			return s_Objects;
		}

		internal static void Register(GameObject go)
		{
			if (!go.m_IsAsset)
			{
				s_Objects.Add(go);
			}
		}

		private static bool Live(GameObject go)
		{
			return !go.m_IsAsset && !go.m_Destroyed && s_Quiet == 0;
		}

		internal static Component AddComponent(GameObject go, Type type, bool sendMessages)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.Name));
				return null;
			}
			if (type == typeof(Transform))
			{
				return go.transform;
			}
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (needed != null && go.GetComponent(needed) == null)
					{
						AddComponent(go, needed, sendMessages);
					}
				}
			}
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw e.InnerException;
			}
			c.m_GameObject = go;
			go.m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (sendMessages && mb != null && Live(go) && go.activeInHierarchy)
			{
				Wake(mb);
			}
			return c;
		}

		// Awake (and OnEnable when enabled) for the scripts of the active objects among these, in order.
		internal static void Wake(List<GameObject> objects)
		{
			foreach (GameObject go in objects)
			{
				if (!Live(go) || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.m_Awoken && !mb.m_Destroyed && go.activeInHierarchy)
					{
						Wake(mb);
					}
				}
			}
		}

		private static void Wake(MonoBehaviour mb)
		{
			mb.m_Awoken = true;
			s_Scripts.Add(mb);
			s_PendingStart.Add(mb);
			Messages.Invoke(mb, Messages.Awake);
			if (!mb.m_Destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy)
			{
				Messages.Invoke(mb, Messages.OnEnable);
			}
		}

		// Runs a change of activity or parent, then tells the scripts of every object whose
		// activeInHierarchy changed (OnDisable, or Awake the first time and OnEnable).
		internal static void ChangeActivity(GameObject go, Action change)
		{
			if (!Live(go))
			{
				change();
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			bool[] was = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++)
			{
				was[i] = tree[i].activeInHierarchy;
			}
			change();
			for (int i = 0; i < tree.Count; i++)
			{
				if (was[i] && !tree[i].activeInHierarchy)
				{
					Deactivated(tree[i]);
				}
			}
			for (int i = 0; i < tree.Count; i++)
			{
				if (!was[i] && tree[i].activeInHierarchy)
				{
					Activated(tree[i]);
				}
			}
		}

		private static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.m_Children)
			{
				Collect(child.gameObject, tree);
			}
		}

		private static void Activated(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (!mb.m_Awoken)
				{
					Wake(mb);
				}
				else if (mb.m_Enabled)
				{
					Messages.Invoke(mb, Messages.OnEnable);
				}
			}
		}

		private static void Deactivated(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed || !mb.m_Awoken)
				{
					continue;
				}
				StopCoroutines(mb);
				if (mb.m_Enabled)
				{
					Messages.Invoke(mb, Messages.OnDisable);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_GameObject == null || !Live(mb.m_GameObject) || !mb.m_Awoken || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
			{
				return;
			}
			Messages.Invoke(mb, mb.m_Enabled ? Messages.OnEnable : Messages.OnDisable);
		}

		private static void RunPendingStarts()
		{
			if (s_PendingStart.Count == 0)
			{
				return;
			}
			foreach (MonoBehaviour mb in s_PendingStart.ToArray())
			{
				if (mb.m_Destroyed)
				{
					RemoveRef(s_PendingStart, mb);
				}
				else if (mb.m_Enabled && mb.gameObject.activeInHierarchy && !mb.m_Started)
				{
					mb.m_Started = true;
					RemoveRef(s_PendingStart, mb);
					object result = Messages.Invoke(mb, Messages.Start);
					if (result is IEnumerator && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
					{
						StartCoroutine(mb, (IEnumerator)result);
					}
				}
			}
		}

		private static void RunPhase(int message)
		{
			foreach (MonoBehaviour mb in s_Scripts.ToArray())
			{
				if (mb.m_Started && mb.m_Enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
				{
					Messages.Invoke(mb, message);
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = owner;
			e.method = method;
			e.due = Time.s_Time + time;
			e.frame = Time.frameCount;
			s_Invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		private static void ProcessInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e))
				{
					continue;
				}
				if (e.owner.m_Destroyed)
				{
					s_Invokes.Remove(e);
					continue;
				}
				if (e.frame >= Time.frameCount || Time.s_Time < e.due)
				{
					continue;
				}
				s_Invokes.Remove(e);
				Messages.Call(e.owner, e.method);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		private static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_Done)
			{
				return;
			}
			if (!more)
			{
				Finish(co);
				return;
			}
			co.m_Waiting = co.m_Routine.Current;
			co.m_LastFrame = Time.frameCount;
			WaitForSeconds wait = co.m_Waiting as WaitForSeconds;
			if (wait != null)
			{
				co.m_ResumeTime = Time.s_Time + wait.m_Seconds;
			}
		}

		// A finished coroutine resumes, at once, the coroutines that yielded it.
		private static void Finish(Coroutine co)
		{
			co.m_Done = true;
			s_Coroutines.Remove(co);
			foreach (Coroutine waiting in s_Coroutines.ToArray())
			{
				if (!waiting.m_Done && waiting.m_Waiting == co)
				{
					Step(waiting);
				}
			}
		}

		private static void ProcessCoroutines()
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_LastFrame >= Time.frameCount)
				{
					continue;
				}
				if (co.m_Owner.m_Destroyed)
				{
					co.m_Done = true;
					s_Coroutines.Remove(co);
					continue;
				}
				if (Ready(co))
				{
					Step(co);
				}
			}
		}

		private static bool Ready(Coroutine co)
		{
			object w = co.m_Waiting;
			if (w is WaitForSeconds)
			{
				return Time.s_Time >= co.m_ResumeTime;
			}
			if (w is Coroutine)
			{
				return ((Coroutine)w).m_Done;
			}
			if (w is WWW)
			{
				return ((WWW)w).isDone;
			}
			return true;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Owner == (object)owner)
				{
					co.m_Done = true;
					s_Coroutines.Remove(co);
				}
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			s_DestroyQueue.Add(obj);
		}

		private static void ProcessDestroyQueue()
		{
			if (s_DestroyQueue.Count == 0)
			{
				return;
			}
			Object[] due = s_DestroyQueue.ToArray();
			s_DestroyQueue.Clear();
			foreach (Object obj in due)
			{
				if (!obj.m_Destroyed)
				{
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				DestroyComponent(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			if (!go.m_IsAsset && go.activeInHierarchy)
			{
				foreach (GameObject g in tree)
				{
					if (g.activeInHierarchy)
					{
						Deactivated(g);
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_Awoken && !mb.m_Destroyed)
					{
						Messages.Invoke(mb, Messages.OnDestroy);
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components)
				{
					Forget(c);
				}
				g.m_Destroyed = true;
				RemoveRef(s_Objects, g);
			}
			Transform parent = go.transform.parent;
			if (parent != null)
			{
				RemoveRef(parent.m_Children, go.transform);
			}
		}

		private static void DestroyComponent(Component c)
		{
			if (c is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.m_Awoken)
			{
				StopCoroutines(mb);
				if (mb.m_Enabled && mb.gameObject.activeInHierarchy)
				{
					Messages.Invoke(mb, Messages.OnDisable);
				}
				Messages.Invoke(mb, Messages.OnDestroy);
			}
			Forget(c);
			if (c.m_GameObject != null)
			{
				RemoveRef(c.m_GameObject.m_Components, c);
			}
		}

		// Removes by reference: destroyed objects compare equal to each other.
		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (ReferenceEquals(list[i], item))
				{
					list.RemoveAt(i);
					return;
				}
			}
		}

		private static void Forget(Component c)
		{
			c.m_Destroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				RemoveRef(s_Scripts, mb);
				RemoveRef(s_PendingStart, mb);
				StopCoroutines(mb);
				CancelInvoke(mb, null);
			}
		}
	}
}
