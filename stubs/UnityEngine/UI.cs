// Stand-in for Unity UI (UnityEngine.UI) and UnityEngine.CanvasGroup: the controls hold the values the
// code sets and raise their events as Unity does (Toggle.isOn, Slider.value and InputField.text send
// onValueChanged when the value changes). Nothing is drawn. Slider.Set is public here (the game calls it).
using UnityEngine.Events;

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}

namespace UnityEngine.UI
{
	/// <summary>
	/// Graphic and MaskableGraphic can be created directly here; in Unity both are abstract.
	/// </summary>
	public class Graphic : MonoBehaviour
	{
		static Material s_defaultMaterial;
		Material m_material;

		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public virtual Material material
		{
			get { return m_material ?? (s_defaultMaterial = s_defaultMaterial ?? new Material((Shader)null) { name = "Default UI Material" }); }
			set { m_material = value; }
		}
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		float m_fillAmount = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }

		/// <summary>
		/// This stub sets sizeDelta to the sprite's pixel size whatever its pixelsPerUnit; Unity
		/// divides by the sprite's pixelsPerUnit over the canvas reference value, which gives the
		/// same size when both are equal.
		/// </summary>
		public void SetNativeSize()
		{
			if (sprite != null)
				rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_isOn;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return m_isOn; }
			set { Set(value, true); }
		}

		void Set(bool _value, bool _sendCallback)
		{
			if (m_isOn == _value)
				return;
			m_isOn = _value;
			if (_sendCallback)
				onValueChanged.Invoke(_value);
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		float m_value, m_minValue, m_maxValue = 1f;
		bool m_wholeNumbers;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float value { get { return m_value; } set { Set(value, true); } }
		public float minValue { get { return m_minValue; } set { if (m_minValue != value) { m_minValue = value; Set(m_value, true); } } }
		public float maxValue { get { return m_maxValue; } set { if (m_maxValue != value) { m_maxValue = value; Set(m_value, true); } } }
		public bool wholeNumbers { get { return m_wholeNumbers; } set { if (m_wholeNumbers != value) { m_wholeNumbers = value; Set(m_value, true); } } }

		public void Set(float _input, bool _sendCallback)
		{
			float v = Mathf.Clamp(_input, m_minValue, m_maxValue);
			if (m_wholeNumbers)
				v = Mathf.Round(v);
			if (m_value == v)
				return;
			m_value = v;
			if (_sendCallback)
				onValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }

		string m_text = string.Empty;

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public string text
		{
			get { return m_text; }
			set
			{
				string v = value ?? string.Empty;
				if (m_text == v)
					return;
				m_text = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
