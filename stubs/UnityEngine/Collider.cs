// Stand-in for the Unity engine: Collider, the shape Physics and Collider.Raycast test rays against.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>Distance s along the local ray origin + s * direction where it first meets the shape.</summary>
		internal virtual bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance)
		{
			distance = 0f;
			return false;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Transform t = transform;
			if (t == null)
				return false;
			// The ray in local space keeps its parameter: local point at s is the world point at distance s.
			Vector3 origin = t.InverseTransformPoint(ray.origin);
			Vector3 direction = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
			float distance;
			if (!RaycastLocal(origin, direction, out distance) || distance > maxDistance)
				return false;
			hitInfo.collider = this;
			hitInfo.distance = distance;
			return true;
		}

		/// <summary>Slab test against an axis-aligned box.</summary>
		internal static bool RaycastBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance)
		{
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(direction[i]) < 1E-12f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
						return false;
					continue;
				}
				float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
			}
			if (tMax < tMin || tMax < 0f)
				return false;
			distance = Math.Max(tMin, 0f);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; }
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 extents { get { return size * 0.5f; } }

		internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance)
		{
			Bounds b = new Bounds(center, size);
			return RaycastBox(origin, direction, b.min, b.max, out distance);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>The nearest triangle the ray crosses (Moller-Trumbore), either winding.</summary>
		internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance)
		{
			distance = float.PositiveInfinity;
			if (sharedMesh == null)
				return false;
			Vector3[] v = sharedMesh.VerticesNoCopy;
			int[] tris = sharedMesh.TrianglesNoCopy;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 p = Vector3.Cross(direction, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1E-12f)
					continue;
				Vector3 s = origin - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f)
					continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(direction, q) / det;
				if (w < 0f || u + w > 1f)
					continue;
				float t = Vector3.Dot(e2, q) / det;
				if (t >= 0f && t < distance)
					distance = t;
			}
			return !float.IsPositiveInfinity(distance);
		}
	}
}
