// Stand-in for UnityEngine.Transform and UnityEngine.RectTransform (plain: no layout).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		// scene root transforms, in order
		internal static readonly List<Transform> s_Roots = new List<Transform>();
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();
		[NonSerialized] internal bool m_Destroying;
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		[NonSerialized] bool m_HasChanged = true;

		internal Transform() { }

		void Changed() { m_HasChanged = true; }
		public bool hasChanged { get { return m_HasChanged; } set { m_HasChanged = value; } }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; Changed(); } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; Changed(); } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; Changed(); } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		static Vector3 Inv(Vector3 s) { return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z); }
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent == null ? r : m_Parent.TransformPoint(r);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			return Vector3.Scale(Inv(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition));
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
		public Vector3 TransformVector(Vector3 v)
		{
			Vector3 r = m_LocalRotation * Vector3.Scale(m_LocalScale, v);
			return m_Parent == null ? r : m_Parent.TransformVector(r);
		}
		public Vector3 TransformVector(float x, float y, float z) { return TransformVector(new Vector3(x, y, z)); }
		public Vector3 InverseTransformVector(Vector3 v)
		{
			if (m_Parent != null) v = m_Parent.InverseTransformVector(v);
			return Vector3.Scale(Inv(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * v);
		}
		public Vector3 InverseTransformVector(float x, float y, float z) { return InverseTransformVector(new Vector3(x, y, z)); }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		// the old form: world axis through the own position, angle in radians
		[Obsolete] public void RotateAround(Vector3 axis, float angle) { rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.Self ? TransformDirection(translation) : translation; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation; }

		// ---- hierarchy ----
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == (object)m_Parent || p == (object)this) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot parent a transform under its own child"); return; }
			bool was = m_GameObject.activeInHierarchy;
			SetParentSilently(p, worldPositionStays);
			if (m_GameObject.activeInHierarchy != was) Lifecycle.ActivationChanged(m_GameObject, !was);
		}
		// reparents without activation messages
		internal void SetParentSilently(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			Detach();
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			else if (!m_GameObject.m_IsAsset) s_Roots.Add(this);
			if (worldPositionStays)
			{
				localPosition = p == null ? pos : p.InverseTransformPoint(pos);
				localRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
				localScale = p == null ? scale : Vector3.Scale(scale, Inv(p.lossyScale));
			}
			if (p != null && !p.m_GameObject.m_IsAsset && m_GameObject.m_IsAsset) MarkScene(this);
			Changed();
		}
		static void MarkScene(Transform t)
		{
			t.m_GameObject.m_IsAsset = false;
			foreach (Transform c in t.m_Children) MarkScene(c);
		}
		// removes this from its parent's children (or from the scene roots)
		internal void Detach()
		{
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else s_Roots.Remove(this);
			m_Parent = null;
		}
		// puts another Transform (e.g. a RectTransform) in this one's place
		internal void ReplaceWith(Transform t)
		{
			t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
			t.m_Parent = m_Parent;
			t.m_Children = m_Children;
			foreach (Transform c in m_Children) c.m_Parent = t;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
			else { int i = s_Roots.IndexOf(this); if (i >= 0) s_Roots[i] = t; }
			GameObject go = m_GameObject;
			go.m_Components[go.m_Components.IndexOf(this)] = t;
			t.m_GameObject = go;
			go.m_Transform = t;
			m_Destroyed = true;
			Unregister();
		}

		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.m_Parent) if (t == (object)p) return true;
			return false;
		}
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.m_Children) if (c.m_GameObject.m_Name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		[Obsolete] public Transform FindChild(string name) { return Find(name); }
		List<Transform> Siblings { get { return m_Parent != null ? m_Parent.m_Children : s_Roots; } }
		public int GetSiblingIndex() { return Siblings.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = Siblings;
			s.Remove(this);
			s.Insert(Mathf.Clamp(index, 0, s.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void DetachChildren() { foreach (Transform c in m_Children.ToArray()) c.SetParent(null, true); }
		/// <summary>
		/// Enumerates a copy of the child list taken at the start, so reparenting children inside
		/// the loop skips none of them; Unity's enumerator reads GetChild by index as it goes, so
		/// children can be skipped there.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		internal void CollectTree(List<GameObject> r)
		{
			r.Add(m_GameObject);
			foreach (Transform c in m_Children) c.CollectTree(r);
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		/// <summary>
		/// Treated as plain localPosition x and y in this stub, with anchors and the parent's rect
		/// ignored; in Unity it is measured from the anchor reference point, so the two differ
		/// whenever the anchors are not at the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 d = value - offsetMin;
				m_SizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 d = value - offsetMax;
				m_SizeDelta += d;
				anchoredPosition += Vector2.Scale(d, m_Pivot);
			}
		}
		Vector2 ParentSize { get { RectTransform p = parent as RectTransform; return p == null ? Vector2.zero : p.rect.size; } }
		public Rect rect
		{
			get
			{
				Vector2 s = m_SizeDelta + Vector2.Scale(ParentSize, m_AnchorMax - m_AnchorMin);
				return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 s = m_SizeDelta;
			s[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = s;
		}
		/// <summary>
		/// The order is bottom-left, top-left, top-right, bottom-right, as in Unity. A null array
		/// or one shorter than four throws here, where Unity logs an error and returns.
		/// </summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
