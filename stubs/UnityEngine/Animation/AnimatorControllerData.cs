// Stand-in for UnityEngine.RuntimeAnimatorController, read from a ".controller" data file (JSON) in Resources:
// {
//   "parameters": [ { "name": "Speed", "type": "Float" | "Int" | "Bool" | "Trigger", "default": 0 } ],
//   "bones": { "RightHand": "Hips/Spine/Chest/RightArm/RightHand" },     // HumanBodyBones name -> child path
//   "layers": [ {
//     "name": "Base", "default": "Grounded.Idle", "weight": 1, "ikPass": false, "exitDuration": 0.1,
//     "states": [ { "name": "Grounded.Idle",            // path inside the layer; full path is "Base.Grounded.Idle"
//                   "length": 1, "loop": true, "speed": 1, "tag": "",
//                   "exit": true,                       // non-looping, no transitions of its own: back to "default" at its end
//                   "events": [ { "function": "InteractionEvent", "time": 0.5, "arg": 3 } ] } ],   // time normalized; arg optional (string, int or float)
//     "transitions": [ { "from": "Grounded.Idle",       // omitted: from any state
//                        "to": "Grounded.WalkRun", "duration": 0.1,   // seconds
//                        "exitTime": 0.9,               // optional normalized time
//                        "conditions": [ { "parameter": "Speed", "mode": "If" | "IfNot" | "Greater" | "Less" | "Equals" | "NotEqual", "threshold": 0.1 } ] } ]
//   } ]
// }
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class RuntimeAnimatorController : Object
	{
		internal class Evt { public string function; public float time; public object arg; }
		internal class State
		{
			public string name, fullPath; public int fullPathHash, shortNameHash, nameHash, tagHash;
			public float length = 1f, speed = 1f; public bool loop, exit = true, hasOut;
			public List<Evt> events = new List<Evt>();
		}
		internal class Cond { public int parameter; public string mode; public float threshold; }
		internal class Transition { public State from, to; public float duration, exitTime = -1f; public List<Cond> conditions = new List<Cond>(); }
		internal class Layer
		{
			public string name; public State defaultState; public float weight, exitDuration = 0.1f; public bool ikPass;
			public List<State> states = new List<State>(); public List<Transition> transitions = new List<Transition>();
		}
		internal class Param { public string name; public AnimatorControllerParameterType type; public float value; }

		[NonSerialized] internal List<Layer> layers = new List<Layer>();
		[NonSerialized] internal List<Param> parameters = new List<Param>();
		[NonSerialized] internal Dictionary<string, string> bones = new Dictionary<string, string>();

		internal State FindState(int layer, int hash)
		{
			foreach (State s in layers[layer].states)
				if (s.fullPathHash == hash || s.nameHash == hash || s.shortNameHash == hash) return s;
			return null;
		}

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() { Resources.RegisterLoader(".controller", (path, type) => Load(path)); }

		internal static RuntimeAnimatorController Load(string path)
		{
			RuntimeAnimatorController c = new RuntimeAnimatorController();
			c.name = Path.GetFileNameWithoutExtension(path);
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				JsonElement root = doc.RootElement, a;
				if (root.TryGetProperty("parameters", out a))
					foreach (JsonElement p in a.EnumerateArray())
					{
						Param q = new Param { name = Str(p, "name", ""), type = (AnimatorControllerParameterType)Enum.Parse(typeof(AnimatorControllerParameterType), Str(p, "type", "Float"), true) };
						JsonElement d;
						if (p.TryGetProperty("default", out d)) q.value = d.ValueKind == JsonValueKind.True ? 1f : d.ValueKind == JsonValueKind.Number ? d.GetSingle() : 0f;
						c.parameters.Add(q);
					}
				if (root.TryGetProperty("bones", out a))
					foreach (JsonProperty b in a.EnumerateObject()) c.bones[b.Name] = b.Value.GetString();
				if (root.TryGetProperty("layers", out a))
					foreach (JsonElement l in a.EnumerateArray()) c.layers.Add(ReadLayer(l, c.layers.Count));
			}
			return c;
		}

		static Layer ReadLayer(JsonElement l, int index)
		{
			Layer layer = new Layer { name = Str(l, "name", "Layer" + index), weight = Num(l, "weight", index == 0 ? 1f : 0f), exitDuration = Num(l, "exitDuration", 0.1f) };
			JsonElement a, v;
			if (l.TryGetProperty("ikPass", out v)) layer.ikPass = v.GetBoolean();
			if (l.TryGetProperty("states", out a))
				foreach (JsonElement s in a.EnumerateArray())
				{
					State st = new State { name = Str(s, "name", ""), length = Math.Max(1e-4f, Num(s, "length", 1f)), speed = Num(s, "speed", 1f) };
					st.fullPath = layer.name + "." + st.name;
					st.fullPathHash = Animator.StringToHash(st.fullPath);
					st.nameHash = Animator.StringToHash(st.name);
					st.shortNameHash = Animator.StringToHash(st.name.Substring(st.name.LastIndexOf('.') + 1));
					st.tagHash = Animator.StringToHash(Str(s, "tag", ""));
					if (s.TryGetProperty("loop", out v)) st.loop = v.GetBoolean();
					if (s.TryGetProperty("exit", out v)) st.exit = v.GetBoolean();
					if (s.TryGetProperty("events", out v))
						foreach (JsonElement e in v.EnumerateArray())
						{
							Evt ev = new Evt { function = Str(e, "function", ""), time = Num(e, "time", 0f) };
							JsonElement g;
							if (e.TryGetProperty("arg", out g))
								ev.arg = g.ValueKind == JsonValueKind.String ? (object)g.GetString() : g.TryGetInt32(out index) ? (object)index : g.GetSingle();
							st.events.Add(ev);
						}
					layer.states.Add(st);
				}
			layer.defaultState = layer.states.Find(s => s.name == Str(l, "default", null)) ?? (layer.states.Count > 0 ? layer.states[0] : null);
			if (l.TryGetProperty("transitions", out a))
				foreach (JsonElement t in a.EnumerateArray())
				{
					string from = Str(t, "from", null), to = Str(t, "to", null);
					// Duration is always read as seconds here; in Unity, a transition whose
					// fixed-duration setting is off measures it as a fraction of the source
					// state's length instead.
					Transition tr = new Transition { from = layer.states.Find(s => s.name == from), to = layer.states.Find(s => s.name == to), duration = Num(t, "duration", 0.1f), exitTime = Num(t, "exitTime", -1f) };
					if (tr.to == null || (from != null && tr.from == null)) { Debug.LogWarning("Animator controller: unknown state in transition " + from + " -> " + to); continue; }
					if (t.TryGetProperty("conditions", out v))
						foreach (JsonElement cd in v.EnumerateArray())
							tr.conditions.Add(new Cond { parameter = Animator.StringToHash(Str(cd, "parameter", "")), mode = Str(cd, "mode", "If"), threshold = Num(cd, "threshold", 0f) });
					if (tr.from != null) tr.from.hasOut = true;
					layer.transitions.Add(tr);
				}
			return layer;
		}

		static string Str(JsonElement e, string key, string def) { JsonElement v; return e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : def; }
		static float Num(JsonElement e, string key, float def) { JsonElement v; return e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : def; }
	}
}
