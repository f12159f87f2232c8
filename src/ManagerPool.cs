using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of one prefab's instances (packets, mist). count instances are made at once; Get hands
/// out a pooled one, or makes a new one when none is free, and Pool takes it back.
/// </summary>
public class ManagerPool<T> where T : Component
{
	private string prefabName;
	private Object prefab;
	private Stack<T> free = new Stack<T>();
	private List<T> active = new List<T>();
	
	public ManagerPool(string prefabName, int count)
	{
		this.prefabName = prefabName;
		prefab = Resources.Load(prefabName);
		if(prefab == null)
		{
			Debug.LogWarning("ManagerPool: no prefab " + prefabName);
			return;
		}
		for(int i = 0; i < count; i++)
		{
			T t = Create();
			if(t != null)
			{
				free.Push(t);
			}
		}
	}
	
	private T Create()
	{
		if(prefab == null)
		{
			return null;
		}
		GameObject go = (GameObject)Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
		go.name = prefabName;
		return go.GetComponent<T>();
	}
	
	public T Get()
	{
		T t = null;
		while(free.Count > 0 && t == null)
		{
			t = free.Pop();
		}
		if(t == null)
		{
			t = Create();
		}
		if(t != null)
		{
			active.Add(t);
		}
		return t;
	}
	
	public void Pool(T t)
	{
		if(active.Remove(t))
		{
			free.Push(t);
		}
	}
	
	/// <summary>A copy, so managers may pool themselves while the caller walks it.</summary>
	public T[] GetActiveManagers()
	{
		return active.ToArray();
	}
}
