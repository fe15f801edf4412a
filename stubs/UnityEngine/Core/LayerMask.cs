// Stand-in for UnityEngine.LayerMask; layer names come from ProjectSettings/TagManager.json.
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;
		static string[] s_Layers;

		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		internal static string[] Layers
		{
			get
			{
				if (s_Layers != null) return s_Layers;
				s_Layers = new string[32];
				string file = Path.Combine(Resources.RootDirectory, "ProjectSettings", "TagManager.json");
				// Without this file every layer name stays empty, so NameToLayer("Default") gives
				// -1 here, while Unity always gives 0.
				if (File.Exists(file))
					using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
					{
						int i = 0;
						foreach (JsonElement e in doc.RootElement.GetProperty("layers").EnumerateArray()) if (i < 32) s_Layers[i++] = e.GetString();
					}
				return s_Layers;
			}
		}
		internal static void Reset() { s_Layers = null; }

		public static int NameToLayer(string layerName)
		{
			string[] l = Layers;
			for (int i = 0; i < 32; i++) if (!string.IsNullOrEmpty(l[i]) && l[i] == layerName) return i;
			return -1;
		}
		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? Layers[layer] ?? "" : ""; }
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}
}
