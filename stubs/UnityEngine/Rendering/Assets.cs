// Stand-in for UnityEngine.Mesh, Material, Shader, Texture, Texture2D and Sprite: assets that hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;
		string[] blendShapeNames = new string[0];

		public Mesh() { }
		internal Mesh(Mesh src)
		{
			m_Vertices = (Vector3[])src.m_Vertices.Clone(); m_Normals = (Vector3[])src.m_Normals.Clone();
			m_Triangles = (int[])src.m_Triangles.Clone(); m_Bounds = src.m_Bounds;
			blendShapeNames = (string[])src.blendShapeNames.Clone();
			name = src.name;
		}

		public int vertexCount { get { return m_Vertices.Length; } }
		/// <summary>
		/// Assigning vertices recalculates the bounds here, while assigning triangles neither does
		/// so nor checks the indices. Unity recalculates bounds when triangles are assigned and
		/// rejects indices that point past the vertex array.
		/// </summary>
		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
		public int blendShapeCount { get { return blendShapeNames.Length; } }
		public string GetBlendShapeName(int index) { return blendShapeNames[index]; }

		public void Clear() { m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Triangles = new int[0]; m_Bounds = new Bounds(); }
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			m_Bounds = b;
		}
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
				Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_PropertyIDs = new Dictionary<string, int>();

		// Every shader name is known; one instance per name, so shaders compare by name.
		public static Shader Find(string name)
		{
			Shader s;
			if (name == null) return null;
			// Unity returns null for a shader name it cannot find, but here any name creates a
			// shader.
			if (!s_Shaders.TryGetValue(name, out s) || s == null) { s = new Shader(); s.name = name; s_Shaders[name] = s; }
			return s;
		}
		/// <summary>
		/// This does nothing here, whereas Unity loads all shaders up front.
		/// </summary>
		public static void WarmupAllShaders() { }
		public static int PropertyToID(string name)
		{
			int id;
			if (!s_PropertyIDs.TryGetValue(name, out id)) s_PropertyIDs[name] = id = s_PropertyIDs.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		string m_ShaderName = "Standard";
		int m_RenderQueue = -1;
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		List<string> m_Keywords = new List<string>();

		internal Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			m_ShaderName = source.m_ShaderName; m_RenderQueue = source.m_RenderQueue;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Keywords = new List<string>(source.m_Keywords);
			name = source.name;
		}

		public Shader shader { get { return Shader.Find(m_ShaderName); } set { m_ShaderName = value == null ? null : value.name; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// An unset (negative) queue gives Geometry (2000) whatever the shader is, while Unity
		/// gives the shader's own queue.
		/// </summary>
		public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : (int)Rendering.RenderQueue.Geometry; } set { m_RenderQueue = value; } }
		public string[] shaderKeywords { get { return m_Keywords.ToArray(); } set { m_Keywords = new List<string>(value); } }

		/// <summary>
		/// This reports only properties that were set, plus _Color and _MainTex, whereas Unity asks
		/// the material's shader.
		/// </summary>
		public bool HasProperty(string name) { return m_Floats.ContainsKey(name) || m_Colors.ContainsKey(name) || m_Textures.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public float GetFloat(string name) { float v; return m_Floats.TryGetValue(name, out v) ? v : 0f; }
		public void SetInt(string name, int value) { m_Floats[name] = value; }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : (name == "_Color" ? Color.white : Color.clear); }
		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
		public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
		public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite();
			s.texture = texture; s.rect = rect; s.pivot = pivot;
			return s;
		}
	}
}
