/*
 * Makes this camera follow a main camera. Each LateUpdate copies its rotation, field of view and
 * aspect, and moves this camera to the main camera's position times positionScale only when that
 * position has changed.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Space Graphics Toolkit/Background Camera")]
public class SGT_BackgroundCamera : SGT_Monobehaviour
{
	[SerializeField]
	private Camera mainCamera;

	[SerializeField]
	private Vector3 expectedPosition;

	/// <summary>
	/// With a scale of 0.01, a main camera at (100, 0, 0) puts this camera at (1, 0, 0).
	/// </summary>
	[SerializeField]
	private float positionScale = 1f;

    /// <summary>Below this is the MainCamera property, which is used to set the main camera that this script will try and emulate.</summary>
    public Camera MainCamera
    {
        get
        {
			return mainCamera;
        }
        set
        {
            if (value != mainCamera)
            {
				mainCamera = value;
				UpdatePosition();
            }
        }
    }

	public float PositionScale
	{
		get
		{
			return positionScale;
		}
		set
		{
			if (value != positionScale)
			{
				positionScale = value;
				UpdatePosition();
			}
		}
	}

    public override Object[] UndoTargets
    {
        get
        {
            return new Object[] { this };
        }
    }

    public void AwakeOriginal()
    {
		mainCamera = Camera.main;
		
		gameObject.layer = SGT_LayerBroadcaster.Find(gameObject);

		UpdatePosition();
    }

	public void LateUpdate()
	{

		// Does nothing until a Camera component and a main camera are both present.
		if (GetComponent<Camera>() != null && mainCamera != null)
        {
			Vector3 position = mainCamera.transform.position;

			// expectedPosition caches the last position seen, so UpdatePosition runs only when the
			// main camera moves.
			if (!SGT_Helper.Approximately(expectedPosition, position))
			{
				expectedPosition = position;
				
				UpdatePosition();
			}

			Quaternion rotation = mainCamera.transform.rotation;

			if (!SGT_Helper.Approximately(transform.rotation, rotation))
			{
				transform.rotation = rotation;
			}
			float fov = mainCamera.fov;

			if (!Mathf.Approximately(GetComponent<Camera>().fov, fov))
			{
				GetComponent<Camera>().fov = fov;
			}
			float aspect = mainCamera.aspect;

			if (!Mathf.Approximately(GetComponent<Camera>().aspect, aspect))
			{
				GetComponent<Camera>().aspect = aspect;
			}
		}
	}

	private void UpdatePosition()
	{
		if (mainCamera != null)
		{
			expectedPosition = mainCamera.transform.position;

			transform.position = expectedPosition * positionScale;
		}
	}
}
