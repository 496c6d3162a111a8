// Stand-in for Unity's UnityEngine.Quaternion, Mathf and Random. Quaternion follows Unity's
// conventions: Euler angles in degrees applied Z, then X, then Y; LookRotation turns +Z to the
// direction. Random is a seeded System.Random (InitState).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Quaternion normalized
		{
			get
			{
				float m = Mathf.Sqrt(Dot(this, this));
				return m < 1e-6f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
			}
		}

		public static Quaternion AngleAxis(float _angle, Vector3 _axis)
		{
			Vector3 n = _axis.normalized;
			float h = _angle * Mathf.Deg2Rad * 0.5f, s = Mathf.Sin(h);
			return new Quaternion(n.x * s, n.y * s, n.z * s, Mathf.Cos(h));
		}

		public static Quaternion Euler(float _x, float _y, float _z)
		{
			return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 _euler) { return Euler(_euler.x, _euler.y, _euler.z); }

		public Vector3 eulerAngles
		{
			get
			{
				// rotation matrix R = Ry * Rx * Rz
				float r12 = 2f * (y * z - w * x);
				float ex = Mathf.Asin(Mathf.Clamp(-r12, -1f, 1f));
				float ey, ez;
				if (Mathf.Abs(r12) < 0.99999f)
				{
					ey = Mathf.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
					ez = Mathf.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
				}
				else
				{
					ey = Mathf.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
					ez = 0f;
				}
				return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}

		static float Wrap(float _deg) { _deg = Mathf.Repeat(_deg, 360f); return _deg >= 359.9999f ? 0f : _deg; }

		public static Quaternion LookRotation(Vector3 _forward) { return LookRotation(_forward, Vector3.up); }

		public static Quaternion LookRotation(Vector3 _forward, Vector3 _up)
		{
			Vector3 f = _forward.normalized;
			// A zero direction returns identity silently here; Unity also returns identity but
			// logs that the look rotation viewing vector is zero.
			if (f == Vector3.zero)
				return identity;
			Vector3 r = Vector3.Cross(_up, f).normalized;
			if (r == Vector3.zero)
				r = Vector3.Cross(Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.forward, f).normalized;
			Vector3 u = Vector3.Cross(f, r);
			// matrix columns r, u, f
			float trace = r.x + u.y + f.z;
			if (trace > 0f)
			{
				float s = Mathf.Sqrt(trace + 1f) * 2f;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}
			if (r.x > u.y && r.x > f.z)
			{
				float s = Mathf.Sqrt(1f + r.x - u.y - f.z) * 2f;
				return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			if (u.y > f.z)
			{
				float s = Mathf.Sqrt(1f + u.y - r.x - f.z) * 2f;
				return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			float t = Mathf.Sqrt(1f + f.z - r.x - u.y) * 2f;
			return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
		}

		public static Quaternion Inverse(Quaternion _q)
		{
			float n = Dot(_q, _q);
			return n < 1e-12f ? identity : new Quaternion(-_q.x / n, -_q.y / n, -_q.z / n, _q.w / n);
		}

		public static float Dot(Quaternion _a, Quaternion _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w; }

		public static Quaternion operator *(Quaternion _a, Quaternion _b)
		{
			return new Quaternion(
				_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
				_a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _q, Vector3 _v)
		{
			// v + 2w (q x v) + 2 q x (q x v)
			var u = new Vector3(_q.x, _q.y, _q.z);
			Vector3 t = Vector3.Cross(u, _v) * 2f;
			return _v + t * _q.w + Vector3.Cross(u, t);
		}

		public override bool Equals(object _o) { return _o is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float _f) { return Math.Abs(_f); }
		public static float Min(float _a, float _b) { return _a < _b ? _a : _b; }
		public static int Min(int _a, int _b) { return _a < _b ? _a : _b; }
		public static float Max(float _a, float _b) { return _a > _b ? _a : _b; }
		public static float Clamp(float _value, float _min, float _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
		public static int Clamp(int _value, int _min, int _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
		public static float Clamp01(float _value) { return Clamp(_value, 0f, 1f); }

		public static float Sqrt(float _f) { return (float)Math.Sqrt(_f); }
		public static float Sin(float _f) { return (float)Math.Sin(_f); }
		public static float Cos(float _f) { return (float)Math.Cos(_f); }
		public static float Tan(float _f) { return (float)Math.Tan(_f); }
		public static float Asin(float _f) { return (float)Math.Asin(_f); }
		public static float Atan2(float _y, float _x) { return (float)Math.Atan2(_y, _x); }

		public static float Round(float _f) { return (float)Math.Round(_f); }
		public static int RoundToInt(float _f) { return (int)Math.Round(_f); }
		public static float Floor(float _f) { return (float)Math.Floor(_f); }

		public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
		public static float Repeat(float _t, float _length) { return Clamp(_t - Floor(_t / _length) * _length, 0f, _length); }

		public static float SmoothDamp(float _current, float _target, ref float _velocity, float _smoothTime, float _maxSpeed = Infinity)
		{
			return SmoothDamp(_current, _target, ref _velocity, _smoothTime, _maxSpeed, Time.deltaTime);
		}

		// Critically damped spring (the usual closed-form approximation).
		public static float SmoothDamp(float _current, float _target, ref float _velocity, float _smoothTime, float _maxSpeed, float _deltaTime)
		{
			_smoothTime = Max(0.0001f, _smoothTime);
			float omega = 2f / _smoothTime, x = omega * _deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float maxChange = _maxSpeed * _smoothTime;
			float change = Clamp(_current - _target, -maxChange, maxChange);
			float target = _current - change;
			float temp = (_velocity + omega * change) * _deltaTime;
			_velocity = (_velocity - omega * temp) * exp;
			float result = target + (change + temp) * exp;
			if (_target - _current > 0f == result > _target)
			{
				result = _target;
				_velocity = _deltaTime > 0f ? (result - _target) / _deltaTime : 0f;
			}
			return result;
		}
	}

	public static class Random
	{
		static System.Random s_random = new System.Random();

		public static void InitState(int _seed) { s_random = new System.Random(_seed); }

		/// <summary>
		/// NextDouble never returns 1, so value lies in [0, 1) and Range never returns _max;
		/// Unity's value and float Range include both ends.
		/// </summary>
		public static float value { get { return (float)s_random.NextDouble(); } }
		public static float Range(float _min, float _max) { return _min + (_max - _min) * value; }

	}
}
