// Stand-in of the engine's colliders and ray casts: BoxCollider boxes in world space, hit by rays (Physics.RaycastAll, Collider.Raycast).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public Transform transform
		{
			get { return collider == null ? null : collider.transform; }
		}
	}

	public class Collider : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		// The world-space box around the collider.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		// Only this collider, when it is on and its object active.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			if (!m_Enabled || !gameObject.activeInHierarchy)
			{
				hitInfo = new RaycastHit();
				return false;
			}
			return Intersect(ray, distance, out hitInfo);
		}

		internal virtual bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		private Vector3 m_Center = Vector3.zero;
		private Vector3 m_Size = Vector3.one;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3(
						m_Center.x + ((i & 1) == 0 ? -0.5f : 0.5f) * m_Size.x,
						m_Center.y + ((i & 2) == 0 ? -0.5f : 0.5f) * m_Size.y,
						m_Center.z + ((i & 4) == 0 ? -0.5f : 0.5f) * m_Size.z);
					Vector3 w = transform.TransformPoint(corner);
					min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
					max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		// The ray is taken into the box's own space (its transform's position, rotation and scale), crossed
		// with the box, and the entry point brought back. A ray starting inside the box does not hit it.
		internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float lo = m_Center[i] - m_Size[i] * 0.5f;
				float hi = m_Center[i] + m_Size[i] * 0.5f;
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo || o[i] > hi)
					{
						return false;
					}
					continue;
				}
				float t1 = (lo - o[i]) / d[i];
				float t2 = (hi - o[i]) / d[i];
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > enter)
				{
					enter = t1;
					axis = i;
				}
				exit = Math.Min(exit, t2);
			}
			if (axis < 0 || enter > exit + 1e-6f || enter < 0f)
			{
				return false;
			}
			Vector3 point = transform.TransformPoint(o + d * enter);
			float distance = (point - ray.origin).magnitude;
			if (distance > maxDistance)
			{
				return false;
			}
			Vector3 localNormal = Vector3.zero;
			localNormal[axis] = d[axis] > 0f ? -1f : 1f;
			hit.collider = this;
			hit.point = point;
			hit.normal = transform.rotation * localNormal;
			hit.distance = distance;
			return true;
		}
	}

	public static class Physics
	{
		private const int IgnoreRaycastLayer = 2;

		// Every enabled collider of an active object (but on the Ignore Raycast layer) that the ray crosses, in scene order.
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy || go.layer == IgnoreRaycastLayer)
				{
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					Collider collider = c as Collider;
					RaycastHit hit;
					if (collider != null && collider.enabled && !collider.m_Destroyed && collider.Intersect(ray, float.PositiveInfinity, out hit))
					{
						hits.Add(hit);
					}
				}
			}
			return hits.ToArray();
		}
	}
}
