// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider: shapes in world
// space from the transform (position, rotation, lossyScale), registered with Physics while they exist.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool m_Enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;
		[NonSerialized] PhysicMaterial m_Instance;

		public bool enabled { get { return m_Enabled; } set { if (m_Enabled != value) Physics.s_ActiveDirty = true; m_Enabled = value; } }
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
		public PhysicMaterial material
		{
			get
			{
				if (m_Instance == null || m_Instance != sharedMaterial)
				{
					PhysicMaterial s = sharedMaterial ?? new PhysicMaterial("Default");
					m_Instance = new PhysicMaterial(s.name + " (Instance)") { dynamicFriction = s.dynamicFriction, staticFriction = s.staticFriction,
						bounciness = s.bounciness, frictionCombine = s.frictionCombine, bounceCombine = s.bounceCombine };
					sharedMaterial = m_Instance;
				}
				return m_Instance;
			}
			set { sharedMaterial = m_Instance = value; }
		}

		internal bool Live { get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; } }
		internal virtual Shape GetShape() { return Shape.MakeBox(transform.position, transform.rotation, Vector3.zero); }

		public Bounds bounds { get { return Live ? GetShape().bounds : new Bounds(); } }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!Live) return false;
			Shape s = GetShape(); float t; Vector3 n;
			if (!s.Raycast(ray.origin, ray.direction, maxDistance, out t, out n)) return false;
			hitInfo = new RaycastHit { m_Point = ray.GetPoint(t), m_Normal = n, m_Distance = t, m_Collider = this };
			return true;
		}

		internal override void OnEngineCreated() { Physics.Register(this); }
		internal override void OnEngineDestroyed() { Physics.Unregister(this); }

		internal static float MaxAbs(float a, float b) { return Math.Max(Math.Abs(a), Math.Abs(b)); }
		internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Shape GetShape()
		{
			Transform t = transform;
			return Shape.MakeBox(t.TransformPoint(center), t.rotation, Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override Shape GetShape()
		{
			Transform t = transform; Vector3 s = t.lossyScale; Vector3 c = t.TransformPoint(center);
			return Shape.MakeCapsule(c, c, radius * MaxAbs(MaxAbs(s.x, s.y), s.z));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override Shape GetShape()
		{
			Transform t = transform; Vector3 s = t.lossyScale, axis = Vector3.zero;
			axis[direction] = 1f;
			float r = radius * MaxAbs(s[(direction + 1) % 3], s[(direction + 2) % 3]);
			float half = Math.Max(0f, height * Math.Abs(s[direction]) * 0.5f - r);
			Vector3 c = t.TransformPoint(center), w = t.rotation * axis;
			return Shape.MakeCapsule(c - w * half, c + w * half, r);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;

		// the mesh's local bounds as an oriented box; without a mesh, the MeshFilter's mesh or the renderer's bounds
		internal override Shape GetShape()
		{
			Transform t = transform;
			Mesh m = sharedMesh;
			// Unity's MeshCollider with no sharedMesh collides with nothing, unlike this stub.
			if (m == null) { MeshFilter f = GetComponent<MeshFilter>(); if (f != null) m = f.sharedMesh; }
			if (m == null)
			{
				Renderer r = GetComponent<Renderer>();
				if (r != null) return Shape.MakeBox(r.bounds.center, Quaternion.identity, r.bounds.extents);
				return Shape.MakeBox(t.position, t.rotation, Vector3.zero);
			}
			// Only the mesh's bounding box is used, so convex and the mesh's triangles have no
			// effect here. Unity's MeshCollider collides with the triangles, or with their convex
			// hull when convex is set.
			Bounds b = m.bounds;
			return Shape.MakeBox(t.TransformPoint(b.center), t.rotation, Abs(Vector3.Scale(b.size, t.lossyScale)) * 0.5f);
		}
	}
}
