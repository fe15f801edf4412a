// Stand-in for Unity's prefab/asset import: reads the JSON prefab and asset files under Resources.
//
// Prefab (Resources/<path>.prefab):
// { "name": "Player", "tag": "Player", "layer": "Default" or 0, "active": true,
//   "components": [
//     { "type": "UnityEngine.Transform", "fields": { "localPosition": [0,1,0], "localEulerAngles": [0,90,0], "localScale": [1,1,1] } },
//     { "type": "UnityEngine.BoxCollider", "fields": { "size": [1,2,1], "isTrigger": true } },
//     { "type": "jalbevik.creatures.entity.PlayerController", "enabled": true, "fields": {
//         "speed": 3.5, "mode": "Walking",                       // enum by name (or number)
//         "inventory": { "ref": "Hands/Bag", "component": "jalbevik.creatures.items.Inventory" },  // object in this prefab, path from the root ("" = root); no "component" = the GameObject (or the field type's component)
//         "itemPrefab": { "resource": "Prefabs/Item" },        // another resource (component optional)
//         "names": ["a", "b"], "stats": { "hp": 3 },           // arrays/lists, [Serializable] classes as objects
//         "onClick": { "listeners": [ { "target": { "ref": "", "component": "X" }, "method": "Play", "arg": 3 } ] },
//         "treeJson": { "any": "json" }                         // a string field given an object/array gets the raw JSON text
//     } } ],
//   "children": [ { "name": "Hands", ... } ] }
// A "UnityEngine.RectTransform" component gives the GameObject a RectTransform. A field name is looked up as a field
// first (any access), then as a property with a setter. Type names are full names (short names when unique; nested
// types with '+' or '.'). Vector2/3/4, Quaternion [x,y,z,w], Color [r,g,b,a], Rect [x,y,w,h] are arrays; LayerMask a
// number or layer name(s).
// Asset (Resources/<path>.asset): { "type": "jalbevik.creatures.GameData", "fields": { ... } } (refs: "resource" only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class PrefabLoader
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static Dictionary<string, Type> s_Types;
		static int s_AssemblyCount;

		internal static GameObject LoadPrefab(string file)
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
				GameObject root = Build(doc.RootElement, Path.GetFileNameWithoutExtension(file), pending);
				foreach (KeyValuePair<Component, JsonElement> p in pending) ApplyFields(p.Key, p.Value, root);
				foreach (KeyValuePair<Component, JsonElement> p in pending) Serialization.FillDefaults(p.Key);
				foreach (KeyValuePair<Component, JsonElement> p in pending)
					try { p.Key.OnEngineCreated(); } catch (Exception e) { Debug.LogException(e, p.Key); }
				return root;
			}
		}

		static GameObject Build(JsonElement e, string defaultName, List<KeyValuePair<Component, JsonElement>> pending)
		{
			JsonElement v, comps;
			bool hasComps = e.TryGetProperty("components", out comps);
			bool rect = false;
			if (hasComps) foreach (JsonElement c in comps.EnumerateArray()) rect |= FindType(c.GetProperty("type").GetString()) == typeof(RectTransform);
			GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName, true, rect);
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (e.TryGetProperty("layer", out v)) go.layer = v.ValueKind == JsonValueKind.Number ? v.GetInt32() : LayerMask.NameToLayer(v.GetString());
			if (e.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
			if (hasComps)
				foreach (JsonElement c in comps.EnumerateArray())
				{
					string tn = c.GetProperty("type").GetString();
					Type t = FindType(tn);
					if (t == null) { Debug.LogError("Prefab " + go.name + ": unknown component type " + tn); continue; }
					Component comp = typeof(Transform).IsAssignableFrom(t) ? go.m_Transform : (Component)Activator.CreateInstance(t, true);
					if (comp != go.m_Transform) go.AttachComponent(comp);
					if (c.TryGetProperty("enabled", out v))
					{
						if (comp is Behaviour) ((Behaviour)comp).m_Enabled = v.GetBoolean();
						else SetMember(comp, "enabled", v, go);
					}
					pending.Add(new KeyValuePair<Component, JsonElement>(comp, c.TryGetProperty("fields", out v) ? v : default(JsonElement)));
				}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement ce in v.EnumerateArray())
				{
					GameObject child = Build(ce, "GameObject", pending);
					child.m_Transform.m_Parent = go.m_Transform;
					go.m_Transform.m_Children.Add(child.m_Transform);
				}
			return go;
		}

		internal static Object LoadAsset(string file)
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				JsonElement e = doc.RootElement, f;
				Type t = FindType(e.GetProperty("type").GetString());
				if (t == null) { Debug.LogError("Asset " + file + ": unknown type"); return null; }
				Object o = (Object)Serialization.NewInstance(t);
				o.m_Name = Path.GetFileNameWithoutExtension(file);
				if (e.TryGetProperty("fields", out f)) ApplyFields(o, f, null);
				Serialization.FillDefaults(o);
				if (o is ScriptableObject) { Messages.Call(o, "Awake"); Messages.Call(o, "OnEnable"); }
				return o;
			}
		}

		// sets each JSON property on the object's field (any access) or property with a setter
		internal static void ApplyFields(object target, JsonElement fields, GameObject root)
		{
			if (fields.ValueKind != JsonValueKind.Object) return;
			foreach (JsonProperty p in fields.EnumerateObject()) SetMember(target, p.Name, p.Value, root);
		}

		/// <summary>
		/// Sets the named instance field whatever its access or attributes, so a private field
		/// without [SerializeField] or a [NonSerialized] field is filled too. If there is no such
		/// field, it falls back to a property with a setter. Unity's serializer writes only
		/// serialized fields and never goes through properties.
		/// </summary>
		static void SetMember(object target, string name, JsonElement value, GameObject root)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
			}
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(name, Any);
				if (p != null && p.GetSetMethod(true) != null) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
			}
			Debug.LogWarning("Prefab data: " + target.GetType().Name + " has no field " + name);
		}

		internal static object Convert(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null || v.ValueKind == JsonValueKind.Undefined) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(object)) return v.GetRawText();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : Enum.Parse(t, v.GetString(), true);
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsPrimitive) return System.Convert.ChangeType(t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte) ? (object)v.GetInt64() : v.GetDouble(), t);
			if (t == typeof(LayerMask))
			{
				if (v.ValueKind == JsonValueKind.Number) return (LayerMask)v.GetInt32();
				if (v.ValueKind == JsonValueKind.String) return (LayerMask)LayerMask.GetMask(v.GetString());
				List<string> names = new List<string>();
				foreach (JsonElement n in v.EnumerateArray()) names.Add(n.GetString());
				return (LayerMask)LayerMask.GetMask(names.ToArray());
			}
			if (typeof(Object).IsAssignableFrom(t)) return Reference(v, t, root);
			if (t.IsArray)
			{
				Type et = t.GetElementType();
				Array a = Array.CreateInstance(et, v.GetArrayLength());
				int i = 0;
				foreach (JsonElement e in v.EnumerateArray()) a.SetValue(Convert(e, et, root), i++);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (JsonElement e in v.EnumerateArray()) l.Add(Convert(e, t.GetGenericArguments()[0], root));
				return l;
			}
			if (v.ValueKind == JsonValueKind.Array && t.IsValueType)
			{
				int n = v.GetArrayLength();
				foreach (ConstructorInfo c in t.GetConstructors())
				{
					ParameterInfo[] ps = c.GetParameters();
					if (ps.Length != n || !Array.TrueForAll(ps, p => p.ParameterType.IsPrimitive)) continue;
					object[] args = new object[n];
					int i = 0;
					foreach (JsonElement e in v.EnumerateArray()) { args[i] = Convert(e, ps[i].ParameterType, root); i++; }
					return c.Invoke(args);
				}
				throw new FormatException("No " + n + "-number form for " + t.Name);
			}
			object obj = Serialization.NewInstance(t);
			if (obj is UnityEventBase)
			{
				JsonElement ls;
				if (v.TryGetProperty("listeners", out ls))
					foreach (JsonElement l in ls.EnumerateArray())
					{
						JsonElement tg, m, arg;
						((UnityEventBase)obj).AddPersistentListener(l.TryGetProperty("target", out tg) ? (Object)Reference(tg, typeof(Object), root) : null,
							l.TryGetProperty("method", out m) ? m.GetString() : "", l.TryGetProperty("arg", out arg) ? JsonArg(arg) : null);
					}
				return obj;
			}
			ApplyFields(obj, v, root);
			return obj;
		}

		static object JsonArg(JsonElement a)
		{
			switch (a.ValueKind)
			{
				case JsonValueKind.String: return a.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number: return a.TryGetInt32(out int i) ? (object)i : a.GetSingle();
				case JsonValueKind.Object: return Reference(a, typeof(Object), null);
			}
			return null;
		}

		// { "ref": "path/in/prefab", "component": "Type" } or { "resource": "path", "component": "Type" }
		static object Reference(JsonElement v, Type t, GameObject root)
		{
			JsonElement p, c;
			Type ct = v.TryGetProperty("component", out c) ? FindType(c.GetString()) : null;
			Object o;
			if (v.TryGetProperty("ref", out p))
			{
				Transform tr = root == null ? null : p.GetString() == "" ? root.m_Transform : root.m_Transform.Find(p.GetString());
				if (tr == null) { Debug.LogError("Prefab " + (root == null ? "" : root.name) + ": no object at " + p.GetString()); return null; }
				o = tr.m_GameObject;
			}
			else if (v.TryGetProperty("resource", out p))
				o = Resources.Load(p.GetString(), ct != null || typeof(Component).IsAssignableFrom(t) ? typeof(GameObject) : t);
			else return null;
			GameObject go = o as GameObject;
			if (go != null && ct != null) return go.GetComponent(ct);
			if (go != null && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
			return o;
		}

		internal static Type FindType(string name)
		{
			Type t;
			if (s_Types == null || (!s_Types.TryGetValue(name, out t) && AppDomain.CurrentDomain.GetAssemblies().Length != s_AssemblyCount))
			{
				try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
				Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
				s_AssemblyCount = all.Length;
				Dictionary<string, Type> full = new Dictionary<string, Type>(), shorts = new Dictionary<string, Type>();
				foreach (Assembly a in all)
				{
					if (a != Serialization.Engine && !Array.Exists(a.GetReferencedAssemblies(), r => r.Name == "UnityEngine")) continue;
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, x => x != null); }
					foreach (Type x in types)
					{
						full[x.FullName] = x;
						if (x.FullName.Contains("+")) full[x.FullName.Replace('+', '.')] = x;
						shorts[x.Name] = shorts.ContainsKey(x.Name) && shorts[x.Name] != x ? null : x;
					}
				}
				foreach (KeyValuePair<string, Type> kv in shorts) if (kv.Value != null && !full.ContainsKey(kv.Key)) full[kv.Key] = kv.Value;
				s_Types = full;
			}
			return s_Types.TryGetValue(name, out t) ? t : null;
		}
	}
}
