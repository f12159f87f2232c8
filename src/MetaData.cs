using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named values carried by a GameObject, such as the owner of a ghost or the dialog ID of a
/// "don't show again" checkbox. A key that was never added reads as null.
/// </summary>
public class MetaData : MonoBehaviour
{
	private Dictionary<string,object> data = new Dictionary<string,object>();
	
	/// <summary>
	/// Adding a key that is already present replaces its value.
	/// </summary>
	public void Add(string key, object value)
	{
		data[key] = value;
	}
	
	public object Get(string key)
	{
		object value;
		if(data.TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}
	
	public void Clear()
	{
		data.Clear();
	}
}
