// Stand-in for UnityEngine.Camera: holds its settings; projections are real perspective (or orthographic)
// math from the camera's transform, fieldOfView and the screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_Cameras = new List<Camera>();

		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
		public int cullingMask = -1;
		public bool orthographic;
		public float orthographicSize = 5f;
		float m_Aspect = -1f;

		internal override void OnEngineCreated() { if (!s_Cameras.Contains(this)) s_Cameras.Add(this); }
		internal override void OnEngineDestroyed() { s_Cameras.Remove(this); }

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> r = new List<Camera>();
				foreach (Camera c in s_Cameras) if (c != null && !c.gameObject.IsAsset && c.isActiveAndEnabled) r.Add(c);
				r.Sort((a, b) => a.depth.CompareTo(b.depth));
				return r.ToArray();
			}
		}
		public static int allCamerasCount { get { return allCameras.Length; } }
		public static Camera main
		{
			get
			{
				foreach (Camera c in s_Cameras)
					if (c != null && !c.gameObject.IsAsset && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		/// <summary>
		/// This is always the full screen size here, while Unity scales it by the camera's viewport
		/// rect, which this stub does not have.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { m_Aspect = value; }
		}
		public void ResetAspect() { m_Aspect = -1f; }

		// Half extents of the view at distance z (camera space, +z forward).
		Vector2 HalfSize(float z)
		{
			float h = orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}
		Vector3 ToLocal(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = ToLocal(position);
			Vector2 h = HalfSize(l.z);
			if (h.x == 0f || h.y == 0f) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(0.5f + 0.5f * l.x / h.x, 0.5f + 0.5f * l.y / h.y, l.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 h = HalfSize(position.z);
			Vector3 l = new Vector3((position.x - 0.5f) * 2f * h.x, (position.y - 0.5f) * 2f * h.y, position.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(o, orthographic ? transform.forward : o - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewport(position)); }
		Vector3 ScreenToViewport(Vector3 p)
		{
			return new Vector3(pixelWidth > 0 ? p.x / pixelWidth : 0f, pixelHeight > 0 ? p.y / pixelHeight : 0f, p.z);
		}

		// Sphere against the view frustum, in camera space.
		internal bool SeesSphere(Vector3 center, float radius)
		{
			Vector3 l = ToLocal(center);
			if (l.z < nearClipPlane - radius || l.z > farClipPlane + radius) return false;
			if (orthographic)
			{
				Vector2 o = HalfSize(0f);
				return Math.Abs(l.x) <= o.x + radius && Math.Abs(l.y) <= o.y + radius;
			}
			Vector2 t = HalfSize(1f);
			float nx = MathF.Sqrt(1f + t.x * t.x), ny = MathF.Sqrt(1f + t.y * t.y);
			return (Math.Abs(l.x) - l.z * t.x) / nx <= radius && (Math.Abs(l.y) - l.z * t.y) / ny <= radius;
		}
	}
}
