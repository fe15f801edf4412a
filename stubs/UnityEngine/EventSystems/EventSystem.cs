// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem (current, selection), the event data,
// the handler interfaces and ExecuteEvents, which the typed commands click/hover/type drive.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		[NonSerialized] GameObject selected;

		public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } }
		public GameObject currentSelectedGameObject { get { return selected; } }

		protected virtual void OnEnable() { systems.Add(this); }
		protected virtual void OnDisable() { systems.Remove(this); }

		/// <summary>
		/// Has no guard against being called again from a select or deselect handler; Unity logs an
		/// error and ignores such a nested call.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			if (selected == this.selected)
				return;
			BaseEventData data = new BaseEventData(this);
			ExecuteEvents.Execute(this.selected, data, ExecuteEvents.deselectHandler);
			this.selected = selected;
			ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
		protected EventSystem eventSystem;
		public bool used { get; private set; }
		public void Use() { used = true; }
		public GameObject selectedObject { get { return eventSystem != null ? eventSystem.currentSelectedGameObject : null; } }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position;
		public InputButton button;
		public int clickCount;
		public bool eligibleForClick;
		public GameObject pointerEnter, pointerPress;
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return (h, d) => h.OnPointerEnter((PointerEventData)d); } }
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return (h, d) => h.OnPointerExit((PointerEventData)d); } }
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown((PointerEventData)d); } }
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, d) => h.OnPointerUp((PointerEventData)d); } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick((PointerEventData)d); } }
		public static EventFunction<ISelectHandler> selectHandler { get { return (h, d) => h.OnSelect(d); } }
		public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, d) => h.OnDeselect(d); } }

		// Runs the functor on every active and enabled component of target that is a T; true when one was found.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			bool found = false;
			if (target == null)
				return false;
			foreach (Component c in target.GetComponents<Component>())
			{
				if (!(c is T) || (c is Behaviour && !((Behaviour)c).isActiveAndEnabled))
					continue;
				found = true;
				try { functor((T)(object)c, eventData); }
				catch (Exception e) { Debug.LogException(e); }
			}
			return found;
		}

		// Executes on the first object, from root up through its parents, that handles T; returns that object.
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			GameObject handler = GetEventHandler<T>(root);
			Execute(handler, eventData, functor);
			return handler;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				foreach (Component c in t.GetComponents<Component>())
					if (c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled))
						return t.gameObject;
			return null;
		}
	}
}
