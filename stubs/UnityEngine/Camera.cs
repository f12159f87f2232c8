// Stand-in of the engine's Camera: projection maths between screen, viewport and world (orthographic unless set otherwise); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private float m_Aspect = -1f;

		// Cameras here are orthographic unless a layout or script sets this false.
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public RenderTexture targetTexture;

		public float fov
		{
			get { return fieldOfView; }
			set { fieldOfView = value; }
		}

		public float far
		{
			get { return farClipPlane; }
			set { farClipPlane = value; }
		}

		// Width over height of what the camera draws to, unless set.
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; }
			set { m_Aspect = value; }
		}

		public void ResetAspect()
		{
			m_Aspect = -1f;
		}

		public int pixelWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		public int pixelHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		// Nothing is drawn: the target texture keeps what it holds.
		public void Render()
		{
		}

		// The first enabled camera, on an active object, tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.SceneObjects())
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy)
					{
						continue;
					}
					foreach (Component c in go.m_Components)
					{
						Camera cam = c as Camera;
						if (cam != null && cam.enabled && !cam.m_Destroyed)
						{
							return cam;
						}
					}
				}
				return null;
			}
		}

		// The enabled cameras on active objects, in drawing order (depth, then scene order).
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cams = new List<Camera>();
				foreach (GameObject go in Engine.SceneObjects())
				{
					if (!go.activeInHierarchy)
					{
						continue;
					}
					foreach (Component c in go.m_Components)
					{
						Camera cam = c as Camera;
						if (cam != null && cam.enabled && !cam.m_Destroyed)
						{
							cams.Add(cam);
						}
					}
				}
				Camera[] result = new Camera[cams.Count];
				for (int i = 0; i < result.Length; i++)
				{
					int best = 0;
					for (int j = 1; j < cams.Count; j++)
					{
						if (cams[j].depth < cams[best].depth)
						{
							best = j;
						}
					}
					result[i] = cams[best];
					cams.RemoveAt(best);
				}
				return result;
			}
		}

		// Half the view's height at the distance in front of the camera.
		private float HalfHeight(float distance)
		{
			if (orthographic)
			{
				return orthographicSize;
			}
			return distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
		}

		// Screen pixels (x, y) and distance z in front of the camera to a world position.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float half = HalfHeight(position.z);
			float nx = 2f * position.x / pixelWidth - 1f;
			float ny = 2f * position.y / pixelHeight - 1f;
			Vector3 local = new Vector3(nx * half * aspect, ny * half, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Transform.Inverse(transform.rotation) * (position - transform.position);
			float half = HalfHeight(local.z);
			if (half == 0f)
			{
				return new Vector3(pixelWidth * 0.5f, pixelHeight * 0.5f, local.z);
			}
			float nx = local.x / (half * aspect);
			float ny = local.y / half;
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
		}

		// From the near plane through the screen point: along the view when orthographic, from the eye otherwise.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
