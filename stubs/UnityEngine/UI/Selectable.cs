// Stand-in for Unity's UnityEngine.UI controls: Selectable (interactable, colors), Button, Toggle, Slider,
// InputField and Scrollbar. They hold their values and raise their events when pointer events reach them; a
// selected Slider also steps with the arrow keys.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, disabledColor;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
			}
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		public bool interactable = true;
		public ColorBlock colors = ColorBlock.defaultColorBlock;

		// Interactable itself and not switched off by a CanvasGroup above it.
		public virtual bool IsInteractable()
		{
			if (!interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled && !group.interactable)
					return false;
			}
			return true;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged = new SliderEvent();
		public bool wholeNumbers;
		float m_MinValue, m_MaxValue = 1f, m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public virtual float value { get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }

		// While it is the selected object (a click selects it), the arrow keys step it as the input module's move
		// events do: Right/Up raise, Left/Down lower, by 1 with whole numbers, else by a tenth of the range.
		void Update()
		{
			if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject != gameObject || !IsInteractable())
				return;
			float step = wholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
			if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.UpArrow))
				Set(value + step);
			if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.DownArrow))
				Set(value - step);
		}

		void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (wholeNumbers)
				v = Mathf.Round(v);
			if (m_Value == v)
				return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		string m_Text = "";

		public OnChangeEvent onValueChange { get { return onValueChanged; } set { onValueChanged = value; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == (value ?? ""))
					return;
				m_Text = value ?? "";
				onValueChanged.Invoke(m_Text);
			}
		}
	}

	public class Scrollbar : Selectable
	{
	}
}
