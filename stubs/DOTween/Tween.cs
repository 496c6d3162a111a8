// Stands in for DOTween's Tween and Tweener (DG.Tweening): one running tween with its settings, advanced by DOTween's runner.
using System;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal object m_target;
		internal float m_delay;
		internal float m_duration;
		internal int m_loops = 1;
		internal LoopType m_loopType = LoopType.Restart;
		internal Ease m_ease = Ease.OutQuad;
		internal bool m_unscaled;
		internal bool m_recyclable;

		internal TweenCallback m_onStart;
		internal TweenCallback m_onComplete;

		internal bool m_active = true;
		internal bool m_playing = true;
		internal bool m_started;
		internal bool m_completed;
		internal float m_delayLeft;
		internal float m_position;

		/// <summary>
		/// Reads the target's start value; called once, when the delay is over.
		/// </summary>
		internal abstract void Startup();

		/// <summary>
		/// Sets the target's value for the eased position _t (0 = start, 1 = end).
		/// </summary>
		internal abstract void Apply(float _t);

		internal bool TargetDestroyed()
		{
			var obj = m_target as UnityEngine.Object;
			return !ReferenceEquals(obj, null) && !obj;
		}

		internal void Advance(float _deltaTime)
		{
			if (TargetDestroyed())
			{
				DoKill(false);
				return;
			}

			if (m_delayLeft > 0f)
			{
				m_delayLeft -= _deltaTime;
				if (m_delayLeft > 0f)
					return;
				_deltaTime = -m_delayLeft;
				m_delayLeft = 0f;
			}

			if (!m_started)
			{
				m_started = true;
				Startup();
				if (m_onStart != null)
					m_onStart();
				if (!m_active || !m_playing)
					return;
			}

			m_position += _deltaTime;

			if (m_loops >= 0 && m_position >= m_duration * m_loops)
			{
				Finish();
				return;
			}

			// Infinite loops keep the position small; an even number of loops keeps the yoyo side.
			if (m_loops < 0 && m_duration > 0f && m_position >= 2f * m_duration)
				m_position %= 2f * m_duration;

			int loop = m_duration > 0f ? (int)(m_position / m_duration) : 0;
			float fraction = m_duration > 0f ? (m_position - loop * m_duration) / m_duration : 1f;
			ApplyEased(m_loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - fraction : fraction);
		}

		private void ApplyEased(float _fraction)
		{
			Apply(Easing.Evaluate(m_ease, _fraction));
		}

		/// <summary>
		/// Goes to the end value of the last loop, calls OnComplete and kills the tween.
		/// </summary>
		internal void Finish()
		{
			if (!m_active || m_completed)
				return;

			if (!m_started)
			{
				m_started = true;
				Startup();
				if (m_onStart != null)
					m_onStart();
			}

			bool backwards = m_loopType == LoopType.Yoyo && m_loops > 0 && m_loops % 2 == 0;
			ApplyEased(backwards ? 0f : 1f);
			m_completed = true;
			m_playing = false;

			if (m_onComplete != null)
				m_onComplete();
			DoKill(false);
		}

		internal void DoKill(bool _complete)
		{
			if (!m_active)
				return;

			if (_complete)
				Finish();

			m_active = false;
			m_playing = false;
		}
	}

	public abstract class Tweener : Tween
	{
	}

	/// <summary>
	/// The one concrete tweener: reads its start value with a callback and sets the value with another.
	/// </summary>
	internal sealed class ValueTweener : Tweener
	{
		private readonly Action m_startup;
		private readonly Action<float> m_apply;

		public ValueTweener(object _target, float _duration, Action _startup, Action<float> _apply)
		{
			m_target = _target;
			m_duration = _duration;
			m_startup = _startup;
			m_apply = _apply;
		}

		internal override void Startup()
		{
			if (m_startup != null)
				m_startup();
		}

		internal override void Apply(float _t)
		{
			if (m_apply != null)
				m_apply(_t);
		}
	}
}
