// Stands in for DOTween's manager (DG.Tweening.DOTween): keeps the live tweens and advances them on UnityEngine.PlayerLoop.OnFrame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> m_tweens = new List<Tween>();

		internal static T Add<T>(T _tween) where T : Tween
		{
			// Hooked again on each new tween, so a loop that dropped its listeners gets it back once.
			PlayerLoop.OnFrame -= Update;
			PlayerLoop.OnFrame += Update;

			m_tweens.Add(_tween);
			return _tween;
		}

		private static void Update(float _deltaTime, float _unscaledDeltaTime)
		{
			// Tweens made by callbacks during this frame start on the next one.
			var running = m_tweens.ToArray();
			foreach (var tween in running)
			{
				if (tween.m_active && tween.m_playing)
					tween.Advance(tween.m_unscaled ? _unscaledDeltaTime : _deltaTime);
			}

			m_tweens.RemoveAll(t => !t.m_active);
		}

		/// <summary>
		/// Kills every tween whose target is _target; returns how many.
		/// </summary>
		public static int Kill(object _target, bool _complete = false)
		{
			int count = 0;
			foreach (var tween in m_tweens.ToArray())
			{
				if (tween.m_active && Equals(tween.m_target, _target))
				{
					tween.DoKill(_complete);
					count++;
				}
			}

			m_tweens.RemoveAll(t => !t.m_active);
			return count;
		}

		public static int KillAll(bool _complete = false)
		{
			int count = 0;
			foreach (var tween in m_tweens.ToArray())
			{
				if (tween.m_active)
				{
					tween.DoKill(_complete);
					count++;
				}
			}

			m_tweens.Clear();
			return count;
		}
	}
}
