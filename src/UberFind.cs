using UnityEngine;

/// <summary>
/// Finds a descendant by name, inactive objects included (GameObject.Find only sees active
/// ones).
/// </summary>
public class UberFind
{
	/// <summary>
	/// The first object named childName under the object named rootName (active or not), or
	/// null.
	/// </summary>
	public static GameObject Find(string rootName, string childName)
	{
		Object[] all = Resources.FindObjectsOfTypeAll(typeof(GameObject));
		foreach(Object o in all)
		{
			GameObject go = o as GameObject;
			if(go != null && go.name == rootName)
			{
				GameObject found = Find(go, childName);
				if(found != null)
				{
					return found;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// The first object named childName below root (active or not), depth first, or null.
	/// </summary>
	public static GameObject Find(GameObject root, string childName)
	{
		if(root == null)
		{
			return null;
		}
		Transform t = Find(root.transform, childName);
		return t == null ? null : t.gameObject;
	}
	
	private static Transform Find(Transform parent, string childName)
	{
		for(int i=0;i<parent.childCount;i++)
		{
			Transform child = parent.GetChild(i);
			if(child.name == childName)
			{
				return child;
			}
			Transform found = Find(child, childName);
			if(found != null)
			{
				return found;
			}
		}
		return null;
	}
}
