// Stand-in of the Space Graphics Toolkit's SGT_LayerBroadcaster: SGT objects below it take its object's layer.
using UnityEngine;

public class SGT_LayerBroadcaster : MonoBehaviour
{
	/// <summary>Layer of the nearest broadcaster on gameObject or above it; gameObject's own layer when there is none.</summary>
	public static int Find(GameObject gameObject)
	{
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			if (t.GetComponent<SGT_LayerBroadcaster>() != null)
			{
				return t.gameObject.layer;
			}
		}
		return gameObject.layer;
	}

	public static void FindAndSet(GameObject gameObject)
	{
		SGT_Helper.SetLayer(gameObject, Find(gameObject));
	}
}
