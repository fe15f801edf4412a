// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and UnityEngine.AsyncOperation.
// Scenes are not files: the start registers a builder per scene name (SceneManager.RegisterScene).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		internal float m_Progress;
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Progress; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		internal override bool KeepWaiting { get { return !m_Done; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData
	{
		internal string name;
		internal int buildIndex;
	}

	public struct Scene
	{
		internal SceneData m_Data;
		internal Scene(SceneData data) { m_Data = data; }
		public string name { get { return m_Data == null ? null : m_Data.name; } }
		public int buildIndex { get { return m_Data == null ? -1 : m_Data.buildIndex; } }
		public bool IsValid() { return m_Data != null; }
		/// <summary>
		/// Only the active scene and the DontDestroyOnLoad scene count as loaded here, so a scene
		/// added with LoadSceneMode.Additive reports false once it is not active, whereas Unity
		/// reports any loaded scene as loaded.
		/// </summary>
		public bool isLoaded { get { return m_Data != null && (m_Data == SceneManager.ActiveSceneData || m_Data == SceneManager.DontDestroyScene); } }
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> r = new List<GameObject>();
			foreach (Transform t in Transform.s_Roots) if (t.m_GameObject.m_Scene == m_Data) r.Add(t.m_GameObject);
			return r.ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
		public override bool Equals(object o) { return o is Scene && ((Scene)o).m_Data == m_Data; }
		public override int GetHashCode() { return m_Data == null ? 0 : m_Data.GetHashCode(); }
	}

	public static class SceneManager
	{
		sealed class Load { public SceneData scene; public Action build; public LoadSceneMode mode; public AsyncOperation op; public int frames; }
		static readonly List<KeyValuePair<string, Action>> s_Registry = new List<KeyValuePair<string, Action>>();
		static readonly List<Load> s_Loads = new List<Load>();
		internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
		internal static SceneData ActiveSceneData = new SceneData { name = "", buildIndex = -1 };

		public static void RegisterScene(string name, Action build)
		{
			s_Registry.RemoveAll(kv => kv.Key == name);
			s_Registry.Add(new KeyValuePair<string, Action>(name, build));
		}

		public static Scene GetActiveScene() { return new Scene(ActiveSceneData); }
		public static int sceneCountInBuildSettings { get { return s_Registry.Count; } }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode, null); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(s_Registry[sceneBuildIndex].Key); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Queue(sceneName, mode, op);
			return op;
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(s_Registry[sceneBuildIndex].Key); }

		static void Queue(string name, LoadSceneMode mode, AsyncOperation op)
		{
			int i = s_Registry.FindIndex(kv => kv.Key == name);
			if (i < 0) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
			s_Loads.Add(new Load { scene = new SceneData { name = name, buildIndex = i }, build = s_Registry[i].Value, mode = mode, op = op });
		}

		// once a frame (after the frame): synchronous loads happen now; async ones climb to 0.9 over a few frames, then activate
		internal static void Process()
		{
			foreach (Load l in s_Loads.ToArray())
			{
				if (l.op != null && (l.frames++ < 3 || !l.op.allowSceneActivation))
				{
					l.op.m_Progress = Math.Min(0.9f, l.frames * 0.3f);
					continue;
				}
				s_Loads.Remove(l);
				Activate(l);
			}
		}

		static void Activate(Load l)
		{
			if (l.mode == LoadSceneMode.Single)
			{
				foreach (Transform t in Transform.s_Roots.ToArray())
					if (t.m_GameObject.m_Scene != DontDestroyScene) Object.DestroyImmediate(t.m_GameObject);
				ActiveSceneData = l.scene;
				Time.s_LevelLoad = Time.s_Time;
			}
			SceneData prev = ActiveSceneData;
			ActiveSceneData = l.scene;
			try { l.build(); } catch (Exception e) { Debug.LogException(e); }
			if (l.mode == LoadSceneMode.Additive) ActiveSceneData = prev;
			if (l.op != null) { l.op.m_Progress = 1f; l.op.m_Done = true; }
		}

		internal static void Reset()
		{
			s_Loads.Clear();
			ActiveSceneData = new SceneData { name = "", buildIndex = -1 };
		}
	}
}
