using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of managers made from several prefabs. Get hands out a pooled manager of the named prefab,
/// or instantiates the prefab when none is waiting; Pool takes a manager back for reuse.
/// </summary>
public class MultiManagerPool<T> where T : Component
{
	private Dictionary<string, Stack<T>> pooled = new Dictionary<string, Stack<T>>();
	private Dictionary<T, string> prefabNames = new Dictionary<T, string>();
	private List<T> activeManagers = new List<T>();

	public T Get(string prefabName)
	{
		T manager = null;
		Stack<T> stack;
		if (pooled.TryGetValue(prefabName, out stack) && stack.Count > 0)
		{
			manager = stack.Pop();
		}
		else
		{
			GameObject go = (GameObject)Object.Instantiate(Resources.Load(prefabName));
			manager = go.GetComponent<T>();
			prefabNames[manager] = prefabName;
		}
		activeManagers.Add(manager);
		return manager;
	}

	/// <summary>
	/// A manager handed back twice is pooled once.
	/// </summary>
	public void Pool(T manager)
	{
		if (!activeManagers.Remove(manager))
		{
			return;
		}
		string prefabName = prefabNames[manager];
		Stack<T> stack;
		if (!pooled.TryGetValue(prefabName, out stack))
		{
			stack = new Stack<T>();
			pooled[prefabName] = stack;
		}
		stack.Push(manager);
	}

	/// <summary>
	/// A copy, so managers may be pooled while the caller walks it.
	/// </summary>
	public T[] GetActiveManagers()
	{
		return activeManagers.ToArray();
	}
}
