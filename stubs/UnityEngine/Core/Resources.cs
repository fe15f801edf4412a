// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject: files under the "Resources" folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];
		public TextAsset() { }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			Serialization.FillDefaults(o);
			Messages.Call(o, "Awake");
			Messages.Call(o, "OnEnable");
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	public static class Resources
	{
		static string s_Root;
		static readonly Dictionary<string, Func<string, Type, Object>> s_Loaders = new Dictionary<string, Func<string, Type, Object>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Object> s_Files = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> s_Blanks = new Dictionary<string, Object>();
		static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };

		internal static string RootDirectory
		{
			get { return s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_Root = value; s_Files.Clear(); s_Blanks.Clear(); }
		}

		// other engine parts register their own file formats (e.g. ".controller")
		internal static void RegisterLoader(string extension, Func<string, Type, Object> load)
		{
			s_Loaders[extension.StartsWith(".") ? extension : "." + extension] = load;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			foreach (string file in Candidates(path))
			{
				Object r = Match(LoadFile(file, type), type);
				if (r != null) return r;
			}
			// Unity's Resources.Load returns null when nothing is found. Here, for any concrete
			// Object type other than GameObject, components, TextAsset and ScriptableObject, a
			// blank instance named after the last path part is made instead and reused for the
			// same path and type.
			if (IsArt(type))
			{
				string key = path + "|" + type.FullName;
				Object blank;
				if (!s_Blanks.TryGetValue(key, out blank) || blank == null)
				{
					blank = (Object)Activator.CreateInstance(type, true);
					blank.m_Name = Path.GetFileName(path);
					s_Blanks[key] = blank;
				}
				return blank;
			}
			return null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> r = new List<Object>();
			string dir = Path.Combine(RootDirectory, path);
			if (!Directory.Exists(dir)) return r.ToArray();
			List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
			{
				Object o = Match(LoadFile(f, systemTypeInstance), systemTypeInstance);
				if (o != null) r.Add(o);
			}
			return r.ToArray();
		}

		/// <summary>
		/// Nothing is unloaded here: the operation comes back already done with progress 1, while
		/// Unity's call frees assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true, m_Progress = 1f }; }

		static bool IsArt(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !t.IsAbstract && t != typeof(GameObject)
				&& !typeof(Component).IsAssignableFrom(t) && !typeof(TextAsset).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);
		}

		static Object Match(Object o, Type type)
		{
			if (o == null) return null;
			if (type.IsInstanceOfType(o)) return o;
			GameObject go = o as GameObject;
			if (go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return go.GetComponent(type);
			return null;
		}

		// files "<path>.*" under the root, case-insensitive where the exact name is missing
		static IEnumerable<string> Candidates(string path)
		{
			string dir = RootDirectory;
			string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
			for (int i = 0; i < parts.Length - 1 && dir != null; i++)
			{
				string next = Path.Combine(dir, parts[i]);
				if (!Directory.Exists(next))
					next = Directory.Exists(dir) ? Array.Find(Directory.GetDirectories(dir), d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) : null;
				dir = next;
			}
			if (dir == null || !Directory.Exists(dir)) yield break;
			string name = parts[parts.Length - 1];
			List<string> found = new List<string>();
			foreach (string f in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta")) found.Add(f);
			found.Sort((a, b) => (Path.GetFileNameWithoutExtension(b) == name).CompareTo(Path.GetFileNameWithoutExtension(a) == name));
			foreach (string f in found) yield return f;
		}

		static Object LoadFile(string file, Type requested)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Func<string, Type, Object> loader;
			bool custom = s_Loaders.TryGetValue(ext, out loader);
			string key = custom ? file + "|" + requested.FullName : file;
			Object o;
			if (s_Files.TryGetValue(key, out o) && o != null) return o;
			try
			{
				if (custom) o = loader(file, requested);
				else if (ext == ".prefab") o = PrefabLoader.LoadPrefab(file);
				else if (ext == ".asset") o = PrefabLoader.LoadAsset(file);
				else if (Array.IndexOf(s_TextExtensions, ext) >= 0) o = new TextAsset { m_Bytes = File.ReadAllBytes(file), m_Name = Path.GetFileNameWithoutExtension(file) };
				else return null;
			}
			catch (Exception e) { Debug.LogError("Resources: cannot load " + file + ": " + e.Message); return null; }
			s_Files[key] = o;
			return o;
		}

		internal static void Reset() { s_Files.Clear(); s_Blanks.Clear(); }
	}
}
