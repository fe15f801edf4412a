// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Store s_Store;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Store S
		{
			get
			{
				if (s_Store == null)
					s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return s_Store;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { int v; return S.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { float v; return S.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { string v; return S.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { DeleteKey(key); S.ints[key] = value; }
		public static void SetFloat(string key, float value) { DeleteKey(key); S.floats[key] = value; }
		public static void SetString(string key, string value) { DeleteKey(key); S.strings[key] = value; }
		public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
		public static void DeleteAll() { s_Store = new Store(); }
		/// <summary>
		/// Nothing in this class writes the file except Save; Unity also writes preferences to disk
		/// by itself when the application quits.
		/// </summary>
		public static void Save() { if (s_Store != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store)); }
		// forgets the in-memory copy (tests, after changing persistentDataPath)
		internal static void Reset() { s_Store = null; }
	}
}
