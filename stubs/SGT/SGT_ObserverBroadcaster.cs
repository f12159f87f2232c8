// Stand-in of the Space Graphics Toolkit's SGT_ObserverBroadcaster: SGT objects below it are seen by its camera.
using UnityEngine;

public class SGT_ObserverBroadcaster : MonoBehaviour
{
	public Camera observer;

	/// <summary>current when set, else the camera of the nearest broadcaster on gameObject or above it, else null.</summary>
	public static Camera Find(GameObject gameObject, Camera current)
	{
		if (current != null)
		{
			return current;
		}
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			SGT_ObserverBroadcaster b = t.GetComponent<SGT_ObserverBroadcaster>();
			if (b != null)
			{
				return b.observer != null ? b.observer : b.GetComponent<Camera>();
			}
		}
		return null;
	}
}
