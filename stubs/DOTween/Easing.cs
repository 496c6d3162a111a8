// Stands in for DOTween's ease curves (DG.Tweening): the few the game names, plus linear and quad.
using System;

namespace DG.Tweening
{
	internal static class Easing
	{
		public static float Evaluate(Ease _ease, float _t)
		{
			if (_t <= 0f)
				return 0f;
			if (_t >= 1f)
				return 1f;

			switch (_ease)
			{
				case Ease.Linear:		return _t;
				case Ease.InQuad:		return _t * _t;
				case Ease.InOutQuad:	return _t < 0.5f ? 2f * _t * _t : 1f - 2f * (1f - _t) * (1f - _t);
				case Ease.InCubic:		return _t * _t * _t;
				case Ease.OutCubic:		return 1f - (1f - _t) * (1f - _t) * (1f - _t);
				case Ease.InOutCubic:	return _t < 0.5f ? 4f * _t * _t * _t : 1f - 4f * (1f - _t) * (1f - _t) * (1f - _t);
				case Ease.InCirc:		return 1f - (float)Math.Sqrt(1f - _t * _t);
				case Ease.OutCirc:		return (float)Math.Sqrt(1f - (_t - 1f) * (_t - 1f));
				case Ease.InOutCirc:	return _t < 0.5f ? (1f - (float)Math.Sqrt(1f - 4f * _t * _t)) / 2f : (1f + (float)Math.Sqrt(1f - (2f * _t - 2f) * (2f * _t - 2f))) / 2f;
				case Ease.OutBounce:	return OutBounce(_t);
				// Eases not listed, such as InSine, give OutQuad here, unlike DOTween.
				default:				return 1f - (1f - _t) * (1f - _t);	// OutQuad
			}
		}

		private static float OutBounce(float _t)
		{
			const float n = 7.5625f;
			const float d = 2.75f;

			if (_t < 1f / d)
				return n * _t * _t;
			if (_t < 2f / d)
			{
				_t -= 1.5f / d;
				return n * _t * _t + 0.75f;
			}
			if (_t < 2.5f / d)
			{
				_t -= 2.25f / d;
				return n * _t * _t + 0.9375f;
			}
			_t -= 2.625f / d;
			return n * _t * _t + 0.984375f;
		}
	}
}
