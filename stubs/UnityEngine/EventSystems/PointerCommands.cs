// Stand-in for the mouse and keyboard reaching Unity's UI input module: the typed commands `click PATH`,
// `hover PATH` and `type PATH TEXT`, registered with Commands when the engine assembly loads.
using System;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	internal static class PointerCommands
	{
		static GameObject hovered;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register()
		{
			Commands.Register("click", Click);
			Commands.Register("hover", Hover);
			Commands.Register("type", Type);
		}

		static GameObject Find(string verb, string[] args)
		{
			string path = args.Length > 0 ? args[0] : "";
			GameObject go = Commands.FindByPath(path);
			if (go == null)
				Console.WriteLine(verb + ": no active object at '" + path + "'");
			return go;
		}

		/// <summary>
		/// The event position is wherever Input.mousePosition already is; hovering or clicking a
		/// path does not move it onto the target as a real pointer would.
		/// </summary>
		static PointerEventData NewData()
		{
			Vector3 mouse = Input.mousePosition;
			return new PointerEventData(EventSystem.current) { position = new Vector2(mouse.x, mouse.y), eligibleForClick = true };
		}

		static bool Under(Transform t, Transform root)
		{
			for (; t != null; t = t.parent)
				if (t == root)
					return true;
			return false;
		}

		// Pointer exit on the old hovered object and its parents, enter on the new one and its parents, up to their common parent.
		static void MoveTo(GameObject go, PointerEventData data)
		{
			GameObject old = hovered;
			if (old == go)
				return;
			Transform common = null;
			for (Transform t = old != null ? old.transform : null; t != null && common == null; t = t.parent)
				if (Under(go.transform, t))
					common = t;
			for (Transform t = old != null ? old.transform : null; t != null && t != common; t = t.parent)
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
			hovered = go;
			data.pointerEnter = go;
			for (Transform t = go.transform; t != null && t != common; t = t.parent)
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
		}

		static void Hover(string[] args)
		{
			GameObject go = Find("hover", args);
			if (go != null)
				MoveTo(go, NewData());
		}

		static void Click(string[] args)
		{
			GameObject go = Find("click", args);
			if (go == null)
				return;
			PointerEventData data = NewData();
			data.clickCount = 1;
			MoveTo(go, data);
			EventSystem es = EventSystem.current;
			if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject)
				es.SetSelectedGameObject(null);
			GameObject press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			if (press == null)
				press = clickHandler;
			if (press == null)
			{
				Console.WriteLine("click: nothing at '" + args[0] + "' takes a click");
				return;
			}
			data.pointerPress = press;
			ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
			if (press == clickHandler)
				ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
			data.pointerPress = null;
		}

		/// <summary>
		/// Sets the whole text at once and raises onEndEdit directly before Return is pressed,
		/// instead of feeding keystrokes to the focused field as Unity's input does.
		/// </summary>
		static void Type(string[] args)
		{
			GameObject go = Find("type", args);
			if (go == null)
				return;
			InputField field = go.GetComponent<InputField>();
			if (field == null || !field.IsActive() || !field.IsInteractable())
			{
				Console.WriteLine("type: no usable InputField at '" + args[0] + "'");
				return;
			}
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(go);
			field.text = string.Join(" ", args, 1, args.Length - 1);
			field.onEndEdit.Invoke(field.text);
			Input.PressKey(KeyCode.Return, 0f);
		}
	}
}
