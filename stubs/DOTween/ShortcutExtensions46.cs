// Stands in for DOTween's uGUI shortcuts (DG.Tweening.ShortcutExtensions46): CanvasGroup, Graphic, Image, RectTransform and Slider tweens.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions46
	{
		public static Tweener DOFade(this CanvasGroup _target, float _endValue, float _duration)
		{
			float start = 0f;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.alpha, t => _target.alpha = start + (_endValue - start) * t);
		}

		/// <summary>
		/// Image, TextMeshProUGUI and every other Graphic.
		/// </summary>
		public static Tweener DOFade(this Graphic _target, float _endValue, float _duration)
		{
			float start = 0f;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.color.a, t =>
			{
				Color c = _target.color;
				c.a = start + (_endValue - start) * t;
				_target.color = c;
			});
		}

		public static Tweener DOColor(this Graphic _target, Color _endValue, float _duration)
		{
			Color start = Color.black;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.color, t => _target.color = ShortcutExtensions.Lerp(start, _endValue, t));
		}

		public static Tweener DOFillAmount(this Image _target, float _endValue, float _duration)
		{
			float start = 0f;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.fillAmount, t => _target.fillAmount = start + (_endValue - start) * t);
		}

		public static Tweener DOAnchorPos(this RectTransform _target, Vector2 _endValue, float _duration, bool _snapping = false)
		{
			Vector2 start = Vector2.zero;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.anchoredPosition, t =>
			{
				Vector3 v = ShortcutExtensions.Snap(ShortcutExtensions.Lerp(new Vector3(start.x, start.y, 0f), new Vector3(_endValue.x, _endValue.y, 0f), t), _snapping);
				_target.anchoredPosition = new Vector2(v.x, v.y);
			});
		}

		public static Tweener DOValue(this Slider _target, float _endValue, float _duration, bool _snapping = false)
		{
			float start = 0f;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.value, t =>
			{
				float v = start + (_endValue - start) * t;
				_target.value = _snapping ? (float)System.Math.Round(v) : v;
			});
		}
	}
}
