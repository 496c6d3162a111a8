// Stands in for DOTween's DOVirtual (DG.Tweening): tweens without a target.
namespace DG.Tweening
{
	public static class DOVirtual
	{
		/// <summary>
		/// Calls _callback after _delay seconds; with _ignoreTimeScale the seconds are unscaled.
		/// </summary>
		public static Tween DelayedCall(float _delay, TweenCallback _callback, bool _ignoreTimeScale = true)
		{
			var tween = new ValueTweener(null, _delay, null, null);
			tween.m_ease = Ease.Linear;
			tween.m_unscaled = _ignoreTimeScale;
			tween.m_onComplete = _callback;
			return DOTween.Add(tween);
		}
	}
}
