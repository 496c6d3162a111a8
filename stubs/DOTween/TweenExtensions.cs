// Stands in for DOTween's TweenExtensions (DG.Tweening): controls of a running tween.
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static void Kill(this Tween _t, bool _complete = false)
		{
			if (_t != null)
				_t.DoKill(_complete);
		}

		public static T Play<T>(this T _t) where T : Tween
		{
			if (_t != null && _t.m_active && !_t.m_completed)
				_t.m_playing = true;
			return _t;
		}

		public static T Pause<T>(this T _t) where T : Tween
		{
			if (_t != null && _t.m_active)
				_t.m_playing = false;
			return _t;
		}

		public static bool IsPlaying(this Tween _t)
		{
			return _t != null && _t.m_active && _t.m_playing;
		}
	}
}
