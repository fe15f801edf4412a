// Stand-in for Behavior Designer's BehaviorTree component (BehaviorDesigner.Runtime). The tree comes from prefab
// data: the string field treeData holds (the prefab may give it as a JSON object, which arrives as its raw text)
//   { "variables": { "<name>": { "type": "SharedFloat", "value": 2.5 }, "controller": { "type": "SharedCreatureController" } },
//     "root": { "type": "Sequence", "name": "optional friendly name", "fields": { ... }, "children": [ { "type": ... }, ... ] } }
// "type" is a Task or SharedVariable class name, full or short. A task's "fields" set its fields (then properties) by name:
// numbers, strings, booleans, enums by name or number, [x,y,z(,w)] for vectors/quaternions/colours, arrays and lists.
// A SharedVariable field is given { "name": "<variable>" } to share the tree's variable of that name, or a plain value
// for its own unnamed variable. Building a task: construct, give null SharedVariable fields a new instance, OnReset
// (as the editor does when a task is added), again fill nulls, then apply "fields". Children go to Composites and
// Decorators (one child). The tree is built on first use; OnAwake runs on the first EnableBehavior.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public class BehaviorTree : MonoBehaviour
	{
		public int Group;
		public string behaviorName = "Behavior";
		public string treeData;
		public bool startWhenEnabled = true;
		public bool restartWhenComplete;

		Dictionary<string, SharedVariable> variables;
		Task root;
		bool awoken;
		public TaskStatus ExecutionStatus { get; private set; }

		void Start()
		{
			if (startWhenEnabled) EnableBehavior();
		}

		void OnDestroy()
		{
			if (BehaviorManager.current != null && BehaviorManager.current.IsBehaviorEnabled(this)) DisableBehavior();
		}

		public SharedVariable GetVariable(string name)
		{
			Load();
			SharedVariable v;
			return variables.TryGetValue(name, out v) ? v : null;
		}

		public void SetVariableValue(string name, object value)
		{
			SharedVariable v = GetVariable(name);
			if (v == null) { Debug.LogWarning("BehaviorTree " + behaviorName + " on " + gameObject.name + ": no variable named " + name); return; }
			v.SetValue(value);
		}

		public void EnableBehavior()
		{
			Load();
			BehaviorManager manager = BehaviorManager.instance;
			if (manager.IsBehaviorEnabled(this)) return;
			if (!awoken)
			{
				awoken = true;
				if (root != null) root.ForEach(t => t.OnAwake());
			}
			ExecutionStatus = TaskStatus.Running;
			manager.Add(this);
		}

		public void DisableBehavior()
		{
			if (BehaviorManager.current != null) BehaviorManager.current.Remove(this);
			if (root == null || ExecutionStatus != TaskStatus.Running) return;
			root.Abort();
			ExecutionStatus = TaskStatus.Inactive;
			root.ForEach(t => t.OnBehaviorComplete());
		}

		// one tick: runs the tasks from the root down to the running ones
		internal void Tick()
		{
			if (root == null) { BehaviorManager.current.Remove(this); return; }
			TaskStatus s = root.Run();
			if (s == TaskStatus.Running || restartWhenComplete) return;
			ExecutionStatus = s;
			BehaviorManager.current.Remove(this);
			root.ForEach(t => t.OnBehaviorComplete());
		}

		void OnDrawGizmos()
		{
			if (root != null) root.ForEach(t => t.OnDrawGizmos());
		}

		void Load()
		{
			if (variables != null) return;
			variables = new Dictionary<string, SharedVariable>();
			if (string.IsNullOrEmpty(treeData)) return;
			using (JsonDocument doc = JsonDocument.Parse(treeData))
			{
				JsonElement e;
				if (doc.RootElement.TryGetProperty("variables", out e))
					foreach (JsonProperty p in e.EnumerateObject())
					{
						SharedVariable v = (SharedVariable)Activator.CreateInstance(FindType(p.Value.GetProperty("type").GetString(), typeof(SharedVariable)));
						v.Name = p.Name;
						JsonElement val;
						if (p.Value.TryGetProperty("value", out val)) v.SetValue(Convert(val, ValueType(v.GetType())));
						variables[p.Name] = v;
					}
				if (doc.RootElement.TryGetProperty("root", out e)) root = Build(e);
			}
		}

		Task Build(JsonElement e)
		{
			Type type = FindType(e.GetProperty("type").GetString(), typeof(Task));
			Task task = (Task)Activator.CreateInstance(type);
			task.Bind(this);
			FillShared(task);
			task.OnReset();
			FillShared(task);
			JsonElement x;
			if (e.TryGetProperty("name", out x)) task.FriendlyName = x.GetString();
			if (e.TryGetProperty("fields", out x))
				foreach (JsonProperty p in x.EnumerateObject()) SetMember(task, p.Name, p.Value);
			if (e.TryGetProperty("children", out x))
			{
				ParentTask parent = task as ParentTask;
				if (parent == null) throw new FormatException("task " + type.Name + " takes no children");
				foreach (JsonElement c in x.EnumerateArray())
				{
					if (parent.Children.Count >= parent.MaxChildren()) throw new FormatException("task " + type.Name + " takes " + parent.MaxChildren() + " child");
					parent.AddChild(Build(c));
				}
			}
			return task;
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		static void FillShared(Task task)
		{
			foreach (FieldInfo f in Fields(task.GetType()))
				if (typeof(SharedVariable).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(task) == null)
					f.SetValue(task, Activator.CreateInstance(f.FieldType));
		}

		void SetMember(Task task, string name, JsonElement value)
		{
			FieldInfo field = null;
			foreach (FieldInfo f in Fields(task.GetType())) if (f.Name == name) { field = f; break; }
			PropertyInfo prop = field == null ? task.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
			if (field == null && (prop == null || !prop.CanWrite)) throw new FormatException("task " + task.GetType().Name + " has no field " + name);
			Type t = field != null ? field.FieldType : prop.PropertyType;
			object v;
			if (typeof(SharedVariable).IsAssignableFrom(t))
			{
				JsonElement n;
				if (value.ValueKind == JsonValueKind.Object && value.TryGetProperty("name", out n))
				{
					SharedVariable sv;
					if (!variables.TryGetValue(n.GetString(), out sv)) throw new FormatException("tree has no variable " + n.GetString());
					v = sv;
				}
				else
				{
					SharedVariable own = (SharedVariable)Activator.CreateInstance(t);
					own.SetValue(Convert(value, ValueType(t)));
					v = own;
				}
			}
			else v = Convert(value, t);
			if (field != null) field.SetValue(task, v); else prop.SetValue(task, v);
		}

		static Type ValueType(Type sharedType)
		{
			PropertyInfo p = sharedType.GetProperty("Value");
			return p != null ? p.PropertyType : typeof(object);
		}

		static Dictionary<string, Type> types;

		static Type FindType(string name, Type baseType)
		{
			if (types == null)
			{
				types = new Dictionary<string, Type>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] all;
					try { all = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types; }
					foreach (Type t in all)
						if (t != null && !t.IsAbstract && (typeof(Task).IsAssignableFrom(t) || typeof(SharedVariable).IsAssignableFrom(t)))
						{
							types[t.FullName] = t;
							if (!types.ContainsKey(t.Name)) types[t.Name] = t;
						}
				}
			}
			Type found;
			if (!types.TryGetValue(name, out found) || !baseType.IsAssignableFrom(found)) throw new FormatException("unknown " + baseType.Name + " type " + name);
			return found;
		}

		static object Convert(JsonElement e, Type t)
		{
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (e.ValueKind == JsonValueKind.Null) return null;
			if (t == typeof(bool)) return e.GetBoolean();
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive) return System.Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color))
			{
				float[] f = new float[4];
				int i = 0;
				foreach (JsonElement x in e.EnumerateArray()) f[i++] = x.GetSingle();
				if (t == typeof(Vector2)) return new Vector2(f[0], f[1]);
				if (t == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
				if (t == typeof(Vector4)) return new Vector4(f[0], f[1], f[2], f[3]);
				if (t == typeof(Quaternion)) return new Quaternion(f[0], f[1], f[2], f[3]);
				return new Color(f[0], f[1], f[2], i > 3 ? f[3] : 1f);
			}
			if (t.IsArray)
			{
				Array a = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in e.EnumerateArray()) a.SetValue(Convert(x, t.GetElementType()), i++);
				return a;
			}
			if (t.IsGenericType && typeof(IList).IsAssignableFrom(t))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in e.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0]));
				return list;
			}
			throw new FormatException("no data form for a value of type " + t.Name);
		}
	}
}
