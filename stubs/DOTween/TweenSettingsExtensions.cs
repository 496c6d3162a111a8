// Stands in for DOTween's TweenSettingsExtensions (DG.Tweening): the chainable settings and callbacks.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetDelay<T>(this T _t, float _delay) where T : Tween
		{
			// Only before the tween has started, as in DOTween.
			if (!_t.m_started)
			{
				_t.m_delay = _delay;
				_t.m_delayLeft = _delay;
			}
			return _t;
		}

		public static T SetLoops<T>(this T _t, int _loops, LoopType _loopType) where T : Tween
		{
			_t.m_loops = _loops == 0 ? 1 : _loops;
			_t.m_loopType = _loopType;
			return _t;
		}

		public static T SetEase<T>(this T _t, Ease _ease) where T : Tween
		{
			_t.m_ease = _ease;
			return _t;
		}

		/// <summary>
		/// true: the tween runs on unscaled time.
		/// </summary>
		public static T SetUpdate<T>(this T _t, bool _isIndependentUpdate) where T : Tween
		{
			_t.m_unscaled = _isIndependentUpdate;
			return _t;
		}

		public static T SetRecyclable<T>(this T _t, bool _recyclable = true) where T : Tween
		{
			_t.m_recyclable = _recyclable;
			return _t;
		}

		public static T OnStart<T>(this T _t, TweenCallback _action) where T : Tween
		{
			_t.m_onStart = _action;
			return _t;
		}

		public static T OnComplete<T>(this T _t, TweenCallback _action) where T : Tween
		{
			_t.m_onComplete = _action;
			return _t;
		}
	}
}
