using UnityEngine;

/// <summary>
/// Keeps an NGUI widget over a world object: the target's screen point under the main camera is
/// turned into a position under the camera that draws this widget's layer.
/// </summary>
public class NGUIFollower : MonoBehaviour
{
	public Transform target;

	void LateUpdate()
	{
		if (target == null || Camera.main == null)
		{
			return;
		}
		Camera uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		if (uiCamera == null)
		{
			return;
		}
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(target.position);
		Vector3 p = uiCamera.ScreenToWorldPoint(screenPoint);
		p.z = transform.position.z;
		transform.position = p;
	}
}
