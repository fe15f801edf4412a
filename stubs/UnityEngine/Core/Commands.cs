// Stand-in for screen, keyboard and mouse: typed commands, one a line (wait, key, axis, mouse, tree, show, quit; others registered).
// Paths name active objects from a root, "Name[N]" the N-th of same-named siblings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class Commands
	{
		static readonly Dictionary<string, Action<string[]>> s_Handlers = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "wait", a => s_WaitUntil = Time.s_Unscaled + F(a[0]) },
			{ "key", a => Input.PressKey(Key(a[0]), a.Length > 1 ? F(a[1]) : 0f) },
			{ "axis", a => Input.SetAxis(a[0], F(a[1]), a.Length > 2 ? F(a[2]) : 0f) },
			{ "mouse", a => Input.MoveMouse(F(a[0]), F(a[1])) },
			{ "tree", a => Tree(a.Length > 0 ? a[0] : null) },
			{ "show", a => Show(a[0]) },
			{ "quit", a => Application.Quit() },
		};
		internal static double s_WaitUntil;

		public static void Register(string verb, Action<string[]> handler) { lock (s_Handlers) s_Handlers[verb] = handler; }

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
		static KeyCode Key(string s)
		{
			KeyCode k;
			// Enum.TryParse also accepts a digit string as a raw number, so a name that starts
			// with a digit, such as "1", goes to Input.KeyFromName instead of becoming the KeyCode
			// with that numeric value.
			return Enum.TryParse(s, true, out k) && !char.IsDigit(s[0]) ? k : Input.KeyFromName(s);
		}
		static void Out(string s) { Console.Out.WriteLine(s); }

		// splits on spaces; "double quotes" keep spaces inside one argument
		internal static List<string> Split(string line)
		{
			List<string> r = new List<string>();
			StringBuilder cur = null;
			bool quoted = false;
			foreach (char c in line)
			{
				if (c == '"') { quoted = !quoted; cur = cur ?? new StringBuilder(); continue; }
				if (char.IsWhiteSpace(c) && !quoted) { if (cur != null) r.Add(cur.ToString()); cur = null; continue; }
				(cur = cur ?? new StringBuilder()).Append(c);
			}
			if (cur != null) r.Add(cur.ToString());
			return r;
		}

		public static void Execute(string line)
		{
			List<string> parts = Split(line.Trim());
			if (parts.Count == 0 || parts[0].StartsWith("#")) return;
			Action<string[]> h;
			lock (s_Handlers) s_Handlers.TryGetValue(parts[0], out h);
			if (h == null) { Out("Unknown command: " + parts[0]); return; }
			try { h(parts.GetRange(1, parts.Count - 1).ToArray()); }
			catch (Exception e) { Out("Command failed: " + line + ": " + e.Message); }
		}

		// "Root/Child/Grandchild" among active objects; a segment "Name[N]" is the N-th active object of that name
		// among its siblings, counted from 0 in hierarchy order, and a plain name the first that leads on
		public static GameObject FindByPath(string path)
		{
			Transform t = Walk(Transform.s_Roots, path.Trim('/').Split('/'), 0);
			return t != null ? t.m_GameObject : null;
		}
		static Transform Walk(List<Transform> siblings, string[] parts, int i)
		{
			string name = parts[i];
			int index = -1, open = name.LastIndexOf('[');
			if (name.EndsWith("]") && open > 0 && int.TryParse(name.Substring(open + 1, name.Length - open - 2), NumberStyles.None, CultureInfo.InvariantCulture, out index))
				name = name.Substring(0, open);
			else
				index = -1;
			int n = 0;
			foreach (Transform c in siblings.ToArray())
			{
				// With an index, only the N-th same-named active sibling is followed, and the
				// search stops there even when its subtree has no match (Name[1]/X with no X under
				// it gives null, and Name[2] is not tried); without an index, the next same-named
				// sibling is tried.
				if (c.m_GameObject.name != name || !c.m_GameObject.m_ActiveSelf || (index >= 0 && n++ != index)) continue;
				Transform r = i + 1 == parts.Length ? c : Walk(c.m_Children, parts, i + 1);
				if (r != null || index >= 0) return r;
			}
			return null;
		}

		static void Tree(string path)
		{
			if (path == null) { Tree(Transform.s_Roots, 0); return; }
			GameObject go = FindByPath(path);
			if (go == null) Out("No active object at " + path);
			else { Out(go.name); Tree(go.m_Transform.m_Children, 1); }
		}
		// a name that repeats among the active siblings gets its index, as a path takes it
		static void Tree(List<Transform> siblings, int depth)
		{
			List<Transform> active = siblings.FindAll(c => c.m_GameObject.m_ActiveSelf);
			foreach (Transform c in active)
			{
				string name = c.m_GameObject.name;
				List<Transform> same = active.FindAll(x => x.m_GameObject.name == name);
				Out(new string(' ', depth * 2) + name + (same.Count > 1 ? "[" + same.IndexOf(c) + "]" : ""));
				Tree(c.m_Children, depth + 1);
			}
		}

		static void Show(string path)
		{
			GameObject go = FindByPath(path);
			if (go == null) { Out("No active object at " + path); return; }
			Out(go.name + " tag=" + go.tag + " layer=" + LayerMask.LayerToName(go.layer));
			foreach (Component c in go.m_Components.ToArray())
			{
				Behaviour b = c as Behaviour;
				Out("  " + c.GetType().FullName + (b != null && !b.enabled ? " (disabled)" : ""));
				if (c is Transform)
				{
					Transform t = (Transform)c;
					Out("    position = " + t.position + ", localPosition = " + t.localPosition + ", localEulerAngles = " + t.localEulerAngles + ", localScale = " + t.localScale);
					continue;
				}
				for (Type ty = c.GetType(); ty != null && ty != typeof(MonoBehaviour) && ty != typeof(Behaviour) && ty != typeof(Component); ty = ty.BaseType)
					foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) Out("    " + f.Name + " = " + Format(f.GetValue(c), 0));
			}
		}
		static string Format(object v, int depth)
		{
			if (v is Object) return (Object)v == null ? "null" : ((Object)v).name + " (" + v.GetType().Name + ")";
			if (v == null) return "null";
			if (v is string) return "\"" + v + "\"";
			if (v is IEnumerable && depth < 2)
			{
				List<string> items = new List<string>();
				int n = 0;
				foreach (object e in (IEnumerable)v) if (n++ < 10) items.Add(Format(e, depth + 1));
				return "[" + string.Join(", ", items) + (n > 10 ? ", ... (" + n + ")" : "") + "]";
			}
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}
	}
}
