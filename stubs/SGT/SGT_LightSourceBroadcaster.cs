// Stand-in of the Space Graphics Toolkit's SGT_LightSourceBroadcaster: SGT objects below it are lit from its object.
using UnityEngine;

public class SGT_LightSourceBroadcaster : MonoBehaviour
{
	/// <summary>current when set, else the object of the nearest broadcaster on gameObject or above it, else null.</summary>
	public static GameObject Find(GameObject gameObject, GameObject current)
	{
		if (current != null)
		{
			return current;
		}
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			if (t.GetComponent<SGT_LightSourceBroadcaster>() != null)
			{
				return t.gameObject;
			}
		}
		return null;
	}
}
