// Stand-in for the Unity engine: Camera, keeping its settings and doing the screen/viewport/world maths; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		/// <summary>
		/// Field of view, near clip plane, depth and the viewport rect are fixed and read-only
		/// here, and aspect only follows the pixel size, where Unity lets each of them be set.
		/// </summary>
		public float fieldOfView { get; } = 60f;
		public float nearClipPlane { get; } = 0.3f;
		public float depth { get; }
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		/// <summary>Normalized viewport rectangle on the screen.</summary>
		public Rect rect { get; } = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera cam in allCameras)
					if (cam.gameObject.tag == "MainCamera")
						return cam;
				return null;
			}
		}

		/// <summary>The enabled cameras on active objects, by depth.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera cam = (Camera)o;
					if (cam.isActiveAndEnabled)
						cameras.Add(cam);
				}
				cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
				return cameras.ToArray();
			}
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		/// <summary>No pixels are produced; the render target keeps what it had.</summary>
		public void Render()
		{
		}

		// Camera space: the camera's position and rotation (its scale ignored), looking along +z.
		Vector3 ToCameraSpace(Vector3 world)
		{
			Transform t = transform;
			return Quaternion.Inverse(t.rotation) * (world - t.position);
		}

		Vector3 FromCameraSpace(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		/// <summary>Half the view's height at a distance along the view.</summary>
		float HalfHeightAt(float distance)
		{
			return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = ToCameraSpace(position);
			float halfH = HalfHeightAt(local.z);
			float halfW = halfH * aspect;
			if (halfH == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3((local.x / halfW + 1f) * 0.5f, (local.y / halfH + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z);
			float halfW = halfH * aspect;
			return FromCameraSpace(new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
