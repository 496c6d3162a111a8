// Stands in for DOTween's uGUI shortcuts (DG.Tweening.ShortcutExtensions46): CanvasGroup, Graphic and Image tweens.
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

		public static Tweener DOFillAmount(this Image _target, float _endValue, float _duration)
		{
			float start = 0f;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.fillAmount, t => _target.fillAmount = start + (_endValue - start) * t);
		}
	}
}
