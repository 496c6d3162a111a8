using DG.Tweening;
using TMPro;
using UnityEngine;

namespace GarneRa.UI.Tooltip {
	/// <summary>
	/// A short text shown at a screen position for a few seconds.
	/// </summary>
	public class UIToolTip : MonoBehaviour {
		public TextMeshProUGUI Text;
		public float ShowTime = 3.0f;

		private Tween m_hideTween;

		public void Show(Vector3 _position, string _text) {
			if (m_hideTween != null)
				m_hideTween.Kill();

			Text.text = _text;
			transform.position = _position;
			gameObject.SetActive(true);

			m_hideTween = DOVirtual.DelayedCall(ShowTime, Hide, true);
		}

		private void Hide() {
			m_hideTween = null;
			gameObject.SetActive(false);
		}
	}
}
