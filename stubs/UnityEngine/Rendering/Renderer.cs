// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer and MeshFilter:
// they hold their values; bounds and isVisible are computed from the mesh, transform and cameras.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_Enabled = true;
		[NonSerialized] List<Material> m_Instances;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		public bool receiveShadows = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
		// Reading material(s) gives this renderer its own copies of the shared materials, once.
		public Material material
		{
			get { return m_Materials.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return sharedMaterials; }
			set { sharedMaterials = value; }
		}
		Material Own(int i)
		{
			Material m = m_Materials[i];
			if (m == null) return null;
			if (m_Instances == null) m_Instances = new List<Material>();
			if (m_Instances.Contains(m)) return m;
			m = new Material(m);
			m.name = m_Materials[i].name + " (Instance)";
			m_Instances.Add(m);
			return m_Materials[i] = m;
		}

		internal virtual Mesh BoundsMesh { get { return null; } }
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Mesh mesh = BoundsMesh;
				if (mesh == null || mesh.vertexCount == 0) return new Bounds(t.position, t.lossyScale);
				Bounds lb = mesh.bounds, b = new Bounds(t.TransformPoint(lb.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}
		// Seen by an enabled camera: the bounds' sphere lies at least partly inside the view frustum.
		public bool isVisible
		{
			get
			{
				// This is worked out on each read against the frustum of every enabled camera. In
				// Unity it instead reflects whether any camera, including the Scene view, rendered
				// the object in the last frame.
				if (!m_Enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
				Bounds b = bounds;
				foreach (Camera c in Camera.allCameras)
					if (c.SeesSphere(b.center, b.extents.magnitude)) return true;
				return false;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Mesh BoundsMesh { get { MeshFilter f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		public Transform rootBone;
		List<float> m_BlendShapeWeights = new List<float>();

		internal override Mesh BoundsMesh { get { return sharedMesh; } }
		public float GetBlendShapeWeight(int index) { return index >= 0 && index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f; }
		public void SetBlendShapeWeight(int index, float value)
		{
			if (index < 0) return;
			while (m_BlendShapeWeights.Count <= index) m_BlendShapeWeights.Add(0f);
			m_BlendShapeWeights[index] = value;
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public float startWidth = 1f, endWidth = 1f;
		public Color startColor = Color.white, endColor = Color.white;
		public bool useWorldSpace = true;

		public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, Math.Max(0, value)); } }
		public void SetVertexCount(int count) { positionCount = count; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			m_Positions[index] = position;
		}
		public Vector3 GetPosition(int index) { return m_Positions[index]; }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		[NonSerialized] bool m_Owned;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Owned = false; } }
		// Reading mesh gives this filter its own copy of the shared mesh, once.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && !m_Owned) { m_Mesh = new Mesh(m_Mesh); m_Owned = true; }
				return m_Mesh;
			}
			set { m_Mesh = value; m_Owned = false; }
		}
	}
}
