// Stands in for DOTween's ShortcutExtensions (DG.Tweening): tweens on Transform and Material values, and DOKill.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		internal static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t)
		{
			return new Vector3(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t, _a.z + (_b.z - _a.z) * _t);
		}

		internal static Color Lerp(Color _a, Color _b, float _t)
		{
			return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t);
		}

		internal static Vector3 Snap(Vector3 _v, bool _snapping)
		{
			return _snapping ? new Vector3((float)Math.Round(_v.x), (float)Math.Round(_v.y), (float)Math.Round(_v.z)) : _v;
		}

		internal static Tweener To(object _target, float _duration, Action _startup, Action<float> _apply)
		{
			return DOTween.Add(new ValueTweener(_target, _duration, _startup, _apply));
		}

		public static Tweener DOLocalMove(this Transform _target, Vector3 _endValue, float _duration, bool _snapping = false)
		{
			Vector3 start = Vector3.zero;
			return To(_target, _duration, () => start = _target.localPosition, t => _target.localPosition = Snap(Lerp(start, _endValue, t), _snapping));
		}

		/// <summary>
		/// Swings the scale out by _punch and back, _vibrato times, fading out; it ends on the start scale.
		/// </summary>
		public static Tweener DOPunchScale(this Transform _target, Vector3 _punch, float _duration, int _vibrato = 10, float _elasticity = 1f)
		{
			Vector3 start = Vector3.zero;
			return To(_target, _duration, () => start = _target.localScale, t =>
			{
				float swing = (float)Math.Sin(Math.PI * t * (2 * Math.Max(0, _vibrato) + 1)) * (1f - t);
				if (swing < 0f)
					swing *= Mathf.Clamp01(_elasticity);
				_target.localScale = t >= 1f ? start : start + _punch * swing;
			});
		}

		/// <summary>
		/// Moves the local position to a new random offset _vibrato times over the duration; it ends on the start position.
		/// </summary>
		public static Tweener DOShakePosition(this Transform _target, float _duration, float _strength = 1f, int _vibrato = 10, float _randomness = 90f, bool _snapping = false, bool _fadeOut = true)
		{
			Vector3 start = Vector3.zero;
			var random = new System.Random();
			int step = -1;
			Vector3 direction = Vector3.zero;
			return To(_target, _duration, () => start = _target.localPosition, t =>
			{
				if (t >= 1f)
				{
					_target.localPosition = start;
					return;
				}

				int current = (int)(t * Math.Max(1, _vibrato));
				if (current != step)
				{
					step = current;
					double angle = random.NextDouble() * 2.0 * Math.PI;
					direction = new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f);
				}

				float strength = _fadeOut ? _strength * (1f - t) : _strength;
				_target.localPosition = Snap(start + direction * strength, _snapping);
			});
		}

		public static Tweener DOColor(this Material _target, Color _endValue, string _property, float _duration)
		{
			Color start = Color.black;
			return To(_target, _duration, () => start = _target.GetColor(_property), t => _target.SetColor(_property, Lerp(start, _endValue, t)));
		}

		/// <summary>
		/// Kills the tweens that run on this component; returns how many.
		/// </summary>
		public static int DOKill(this Component _target, bool _complete = false)
		{
			return DOTween.Kill(_target, _complete);
		}
	}
}
