using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec
{
	/// <summary>
	/// A progress bar of a node's UI: fills Fill by Value / MaxValue.
	/// </summary>
	public class NodeProgressBar : MonoBehaviour
	{
		public Image        Fill;

		private float       m_maxValue;
		private float       m_value;

		public float MaxValue
		{
			get { return m_maxValue; }
			set { m_maxValue = value; UpdateFill(); }
		}

		public float Value
		{
			get { return m_value; }
			set { m_value = value; UpdateFill(); }
		}

		private void UpdateFill()
		{
			Fill.fillAmount = m_maxValue > 0f ? Mathf.Clamp01(m_value / m_maxValue) : 0f;
		}
	}
}
