// Stand-in for Unity's player loop: one frame = input, fixed steps, Update, coroutines, LateUpdate, end of frame, Destroy.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// physics integrates and fires trigger/collision messages here
		internal static event Action FixedStepEnded;
		internal static event Action UpdateEnded;
		internal static event Action FrameEnded;

		static void Raise(Action a)
		{
			if (a == null) return;
			foreach (Action h in a.GetInvocationList())
				try { h(); } catch (Exception e) { Debug.LogException(e); }
		}

		public static void Step(float dt)
		{
			Time.frameCount++;
			Time.s_UnscaledDelta = dt;
			Time.s_Unscaled += dt;
			float d = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
			Time.s_Delta = d;
			Time.s_Smooth = Time.frameCount == 1 ? d : Time.s_Smooth + (d - Time.s_Smooth) * 0.2f;
			Time.s_Time += d;
			Object.ProcessDestroyQueue(); // what code between frames destroyed is gone before this frame's scripts
			Input.Update(dt);
			Lifecycle.RunStarts();
			// The 1e-7 slack lets a fixed step run when rounding leaves the summed frame time a
			// hair below the next fixed time; a long frame runs several fixed steps in a row until
			// fixed time catches up.
			while (Time.fixedDeltaTime > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-7)
			{
				Time.s_FixedTime += Time.fixedDeltaTime;
				Time.s_InFixed = true;
				try
				{
					Lifecycle.Run("FixedUpdate");
					Raise(FixedStepEnded);
					Coroutines.ResumeFixed();
				}
				finally { Time.s_InFixed = false; }
			}
			Lifecycle.Run("Update");
			Invokes.Run();
			Coroutines.ResumeUpdate();
			Raise(UpdateEnded);
			Lifecycle.Run("LateUpdate");
			Raise(FrameEnded);
			Coroutines.ResumeEndOfFrame();
			Object.ProcessDestroyQueue();
			SceneManager.Process();
			Lifecycle.Sweep();
		}

		public static void RunFrames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) Step(dt); }
		public static void RunSeconds(float s, float dt = 1f / 60f)
		{
			double end = Time.s_Unscaled + s - 1e-6;
			while (Time.s_Unscaled < end) Step(dt);
		}

		// real-time loop (~60 fps); typed commands run between frames, each followed by at least one frame;
		// ends on "quit", Application.Quit() or the end of the input
		public static void Run(TextReader commands)
		{
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string l;
				try { while ((l = commands.ReadLine()) != null) lines.Add(l); } catch (Exception) { }
				lines.Add(null);
			});
			reader.IsBackground = true;
			reader.Start();
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0, frame = 1.0 / 60.0;
			bool eof = false;
			Application.s_QuitRequested = false;
			while (!Application.s_QuitRequested)
			{
				string line;
				// At most one typed command runs per frame, and none runs until the time set by
				// wait has passed on the unscaled clock.
				if (!eof && Time.s_Unscaled >= Commands.s_WaitUntil && lines.TryTake(out line))
				{
					if (line == null) { eof = true; Application.Quit(); break; }
					Commands.Execute(line);
				}
				if (Application.s_QuitRequested) break;
				double now = clock.Elapsed.TotalSeconds;
				Step((float)Math.Max(now - last, 1e-4));
				last = now;
				double sleep = frame - (clock.Elapsed.TotalSeconds - now);
				if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
			}
			Lifecycle.Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		// destroys everything and clears the engine's statics (tests, between runs)
		public static void Reset()
		{
			foreach (Transform t in Transform.s_Roots.ToArray()) Object.DestroyImmediate(t.m_GameObject);
			foreach (Object o in Object.FindObjectsOfTypeAll(typeof(GameObject)))
				if (((GameObject)o).m_Transform.m_Parent == null) Object.DestroyImmediate(o);
			Transform.s_Roots.Clear();
			Object.ResetRegistry();
			Lifecycle.s_Behaviours.Clear();
			Coroutines.Reset();
			Invokes.Reset();
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			LayerMask.Reset();
			SceneManager.Reset();
			PlayerPrefs.Reset();
			Commands.s_WaitUntil = 0;
			Application.s_QuitRequested = false;
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
		}
	}
}
