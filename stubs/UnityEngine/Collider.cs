// Stand-in for the Unity engine: Collider, the shape Physics and Collider.Raycast test rays against.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>World-space box around the shape.</summary>
		public Bounds bounds { get { return ToWorld(transform, LocalBounds()); } }

		internal virtual Bounds LocalBounds() { return new Bounds(); }

		/// <summary>Distance s along the local ray origin + s * direction where it first meets the shape.</summary>
		internal virtual bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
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
			Vector3 normal;
			if (!RaycastLocal(origin, direction, out distance, out normal) || distance > maxDistance)
				return false;
			hitInfo.collider = this;
			hitInfo.distance = distance;
			hitInfo.point = ray.GetPoint(distance);
			hitInfo.normal = t.TransformDirection(normal).normalized;
			return true;
		}

		/// <summary>The world-space box around a local box of a transform.</summary>
		internal static Bounds ToWorld(Transform t, Bounds local)
		{
			Vector3 lo = local.min, hi = local.max;
			Bounds result = new Bounds(t.TransformPoint(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
				result.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
			return result;
		}

		/// <summary>Slab test against an axis-aligned box; the normal is that of the face entered.</summary>
		internal static bool RaycastBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
		{
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			normal = Vector3.zero;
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
				float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
				if (near > tMin)
				{
					tMin = near;
					normal = Vector3.zero;
					normal[i] = direction[i] > 0f ? -1f : 1f;
				}
				tMax = Math.Min(tMax, far);
			}
			if (tMax < tMin || tMax < 0f)
				return false;
			distance = Math.Max(tMin, 0f);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }

		internal override Bounds LocalBounds() { return new Bounds(center, size); }

		internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			Bounds b = LocalBounds();
			return RaycastBox(origin, direction, b.min, b.max, out distance, out normal);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * (radius * 2f)); }

		internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 m = origin - center;
			float a = Vector3.Dot(direction, direction);
			float b = Vector3.Dot(m, direction);
			float c = Vector3.Dot(m, m) - radius * radius;
			float disc = b * b - a * c;
			if (a == 0f || disc < 0f || (c > 0f && b > 0f))
				return false;
			distance = Math.Max(0f, (-b - (float)Math.Sqrt(disc)) / a);
			normal = (origin + direction * distance - center).normalized;
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		internal override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); }

		/// <summary>The nearest triangle the ray crosses (Moller-Trumbore), either winding.</summary>
		internal override bool RaycastLocal(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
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
				{
					distance = t;
					normal = Vector3.Cross(e1, e2).normalized;
				}
			}
			return !float.IsPositiveInfinity(distance);
		}
	}
}
