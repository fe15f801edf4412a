// Stand-in for Unity's serialization of component fields: which fields are serialized, default filling, and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		internal static readonly Assembly Engine = typeof(Object).Assembly;
		internal static readonly object Skip = new object();

		static bool IsFramework(Type t) { return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.") || t.Namespace.StartsWith("Microsoft.")); }

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// An array or List whose elements are themselves arrays or Lists counts as
			// serializable here, while Unity's serializer skips such nested collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || IsFramework(t)) return false;
			return t.Assembly == Engine && t.IsValueType || t.IsSerializable;
		}

		// serialized instance fields of a type (engine-declared: all but [NonSerialized] and delegates)
		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] r;
			if (s_Fields.TryGetValue(type, out r)) return r;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (t.Assembly == Engine) { list.Add(f); continue; }
					if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializableType(f.FieldType)) continue;
					list.Add(f);
				}
			return s_Fields[type] = list.ToArray();
		}

		// a null string becomes "", a null [Serializable] class a new instance, null arrays/lists empty
		internal static void FillDefaults(object obj) { FillDefaults(obj, 0); }
		static void FillDefaults(object obj, int depth)
		{
			// Nested serializable objects are filled only down to depth 7, fewer levels than the
			// depth of 10 that Unity's serializer allows.
			if (depth > 7) return;
			foreach (FieldInfo f in Fields(obj.GetType()))
			{
				Type t = f.FieldType;
				if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || !IsSerializableType(t)) continue;
				object v = f.GetValue(obj);
				if (v != null) { if (!t.IsArray && !(v is IList) && !(v is string)) FillDefaults(v, depth + 1); continue; }
				if (t == typeof(string)) v = "";
				else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsClass && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					v = Activator.CreateInstance(t, true);
					if (!(v is IList)) FillDefaults(v, depth + 1);
				}
				if (v != null) f.SetValue(obj, v);
			}
		}

		internal static object NewInstance(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			object o = RuntimeHelpers.GetUninitializedObject(t);
			if (o is Object) { ((Object)o).m_Name = ""; ((Object)o).InitIdentity(); }
			return o;
		}

		// copies the serialized fields of src into dst; Object references found in map are re-pointed
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				object v = CopyValue(f.GetValue(src), map, depth);
				if (v != Skip) f.SetValue(dst, v);
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Delegate) return Skip;
			if (depth > 10) return null;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v, r = (IList)Activator.CreateInstance(t);
				foreach (object e in l) r.Add(CopyValue(e, map, depth + 1));
				return r;
			}
			if (t.IsValueType) return v;
			if (!IsSerializableType(t)) return v;
			object copy = NewInstance(t);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}

	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Action<Transform> place)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (srcRoot == null)
			{
				Object o = (Object)Serialization.NewInstance(original.GetType());
				map[original] = o;
				Serialization.CopyFields(original, o, map, 0);
				o.m_Name = original.name + "(Clone)";
				return o;
			}
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcRoot, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs) Serialization.CopyFields(p.Key, p.Value, map, 0);
			root.m_Name = srcRoot.m_Name + "(Clone)";
			Transform rt = root.m_Transform, st = srcRoot.m_Transform;
			if (parent == null || worldPositionStays)
			{
				rt.m_LocalPosition = st.position; rt.m_LocalRotation = st.rotation; rt.m_LocalScale = st.lossyScale;
			}
			SetScene(root.m_Transform, parent != null ? parent.root.m_GameObject.m_Scene : SceneManagement.SceneManager.ActiveSceneData);
			if (parent != null)
			{
				if (worldPositionStays) { Transform.s_Roots.Add(rt); rt.SetParentSilently(parent, true); }
				else { rt.m_Parent = parent; parent.m_Children.Add(rt); }
			}
			else Transform.s_Roots.Add(rt);
			if (place != null) place(rt);
			foreach (KeyValuePair<Component, Component> p in pairs)
				try { p.Value.OnEngineCreated(); } catch (Exception e) { Debug.LogException(e, p.Value); }
			if (root.activeInHierarchy) Lifecycle.ActivationChanged(root, true);
			object result;
			return map.TryGetValue(original, out result) ? (Object)result : root;
		}

		static void SetScene(Transform t, SceneManagement.SceneData scene)
		{
			t.m_GameObject.m_IsAsset = false;
			t.m_GameObject.m_Scene = scene;
			foreach (Transform c in t.m_Children) SetScene(c, scene);
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.m_Name, true, src.m_Transform is RectTransform);
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = dst;
			foreach (Component c in src.m_Components)
			{
				if (c.m_Destroyed) continue;
				Component d = c is Transform ? dst.m_Transform : (Component)Activator.CreateInstance(c.GetType(), true);
				if (!(c is Transform)) dst.AttachComponent(d);
				map[c] = d;
				pairs.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				GameObject cd = CloneTree(child.m_GameObject, map, pairs);
				cd.m_Transform.m_Parent = dst.m_Transform;
				dst.m_Transform.m_Children.Add(cd.m_Transform);
			}
			return dst;
		}
	}
}
