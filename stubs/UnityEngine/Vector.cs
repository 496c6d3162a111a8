// Stand-in for Unity's UnityEngine.Vector2, Vector3 and Vector4: float vectors with Unity's operators,
// helpers and implicit conversions (Vector2 <-> Vector3 <-> Vector4); == compares approximately.
using System.Globalization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float _x, float _y) { x = _x; y = _y; }

		public float this[int _i]
		{
			get { return _i == 0 ? x : _i == 1 ? y : throw new System.IndexOutOfRangeException(); }
			set { if (_i == 0) x = value; else if (_i == 1) y = value; else throw new System.IndexOutOfRangeException(); }
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }
		public static Vector2 up { get { return new Vector2(0f, 1f); } }
		public static Vector2 down { get { return new Vector2(0f, -1f); } }
		public static Vector2 left { get { return new Vector2(-1f, 0f); } }
		public static Vector2 right { get { return new Vector2(1f, 0f); } }

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
		public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public void Normalize() { this = normalized; }
		public void Set(float _x, float _y) { x = _x; y = _y; }

		public static float Distance(Vector2 _a, Vector2 _b) { return (_a - _b).magnitude; }
		public static float Dot(Vector2 _a, Vector2 _b) { return _a.x * _b.x + _a.y * _b.y; }
		public static Vector2 Lerp(Vector2 _a, Vector2 _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }
		public static Vector2 LerpUnclamped(Vector2 _a, Vector2 _b, float _t) { return _a + (_b - _a) * _t; }
		public static Vector2 Scale(Vector2 _a, Vector2 _b) { return new Vector2(_a.x * _b.x, _a.y * _b.y); }

		public static Vector2 MoveTowards(Vector2 _current, Vector2 _target, float _maxDelta)
		{
			Vector2 d = _target - _current;
			float m = d.magnitude;
			return m <= _maxDelta || m == 0f ? _target : _current + d / m * _maxDelta;
		}

		public static float Angle(Vector2 _from, Vector2 _to)
		{
			float den = Mathf.Sqrt(_from.sqrMagnitude * _to.sqrMagnitude);
			return den < 1e-15f ? 0f : Mathf.Acos(Mathf.Clamp(Dot(_from, _to) / den, -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
		public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }
		public static Vector2 operator -(Vector2 _a) { return new Vector2(-_a.x, -_a.y); }
		public static Vector2 operator *(Vector2 _a, float _d) { return new Vector2(_a.x * _d, _a.y * _d); }
		public static Vector2 operator *(float _d, Vector2 _a) { return _a * _d; }
		public static Vector2 operator *(Vector2 _a, Vector2 _b) { return Scale(_a, _b); }
		public static Vector2 operator /(Vector2 _a, float _d) { return new Vector2(_a.x / _d, _a.y / _d); }
		public static bool operator ==(Vector2 _a, Vector2 _b) { return (_a - _b).sqrMagnitude < 1e-10f; }
		public static bool operator !=(Vector2 _a, Vector2 _b) { return !(_a == _b); }
		public static implicit operator Vector3(Vector2 _v) { return new Vector3(_v.x, _v.y, 0f); }
		public static implicit operator Vector2(Vector3 _v) { return new Vector2(_v.x, _v.y); }

		public override bool Equals(object _o) { return _o is Vector2 v && x.Equals(v.x) && y.Equals(v.y); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }
		public Vector3(float _x, float _y) { x = _x; y = _y; z = 0f; }

		public float this[int _i]
		{
			get { return _i == 0 ? x : _i == 1 ? y : _i == 2 ? z : throw new System.IndexOutOfRangeException(); }
			set { if (_i == 0) x = value; else if (_i == 1) y = value; else if (_i == 2) z = value; else throw new System.IndexOutOfRangeException(); }
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
		public Vector3 normalized { get { return Normalize(this); } }
		public void Normalize() { this = Normalize(this); }
		public void Set(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }

		public static Vector3 Normalize(Vector3 _v) { float m = _v.magnitude; return m > 1e-5f ? _v / m : zero; }
		public static float Magnitude(Vector3 _v) { return _v.magnitude; }
		public static float Distance(Vector3 _a, Vector3 _b) { return (_a - _b).magnitude; }
		public static float Dot(Vector3 _a, Vector3 _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z; }
		public static Vector3 Cross(Vector3 _a, Vector3 _b) { return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x); }
		public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }
		public static Vector3 LerpUnclamped(Vector3 _a, Vector3 _b, float _t) { return _a + (_b - _a) * _t; }
		public static Vector3 Scale(Vector3 _a, Vector3 _b) { return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z); }
		public static Vector3 Min(Vector3 _a, Vector3 _b) { return new Vector3(Mathf.Min(_a.x, _b.x), Mathf.Min(_a.y, _b.y), Mathf.Min(_a.z, _b.z)); }
		public static Vector3 Max(Vector3 _a, Vector3 _b) { return new Vector3(Mathf.Max(_a.x, _b.x), Mathf.Max(_a.y, _b.y), Mathf.Max(_a.z, _b.z)); }

		public static Vector3 MoveTowards(Vector3 _current, Vector3 _target, float _maxDelta)
		{
			Vector3 d = _target - _current;
			float m = d.magnitude;
			return m <= _maxDelta || m == 0f ? _target : _current + d / m * _maxDelta;
		}

		public static float Angle(Vector3 _from, Vector3 _to)
		{
			float den = Mathf.Sqrt(_from.sqrMagnitude * _to.sqrMagnitude);
			return den < 1e-15f ? 0f : Mathf.Acos(Mathf.Clamp(Dot(_from, _to) / den, -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static Vector3 SmoothDamp(Vector3 _current, Vector3 _target, ref Vector3 _velocity, float _smoothTime, float _maxSpeed = Mathf.Infinity)
		{
			return SmoothDamp(_current, _target, ref _velocity, _smoothTime, _maxSpeed, Time.deltaTime);
		}

		public static Vector3 SmoothDamp(Vector3 _current, Vector3 _target, ref Vector3 _velocity, float _smoothTime, float _maxSpeed, float _deltaTime)
		{
			return new Vector3(
				Mathf.SmoothDamp(_current.x, _target.x, ref _velocity.x, _smoothTime, _maxSpeed, _deltaTime),
				Mathf.SmoothDamp(_current.y, _target.y, ref _velocity.y, _smoothTime, _maxSpeed, _deltaTime),
				Mathf.SmoothDamp(_current.z, _target.z, ref _velocity.z, _smoothTime, _maxSpeed, _deltaTime));
		}

		public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
		public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
		public static Vector3 operator -(Vector3 _a) { return new Vector3(-_a.x, -_a.y, -_a.z); }
		public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator *(float _d, Vector3 _a) { return _a * _d; }
		public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }
		public static bool operator ==(Vector3 _a, Vector3 _b) { return (_a - _b).sqrMagnitude < 1e-10f; }
		public static bool operator !=(Vector3 _a, Vector3 _b) { return !(_a == _b); }

		public override bool Equals(object _o) { return _o is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

		public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
		public static Vector4 one { get { return new Vector4(1f, 1f, 1f, 1f); } }
		public float magnitude { get { return Mathf.Sqrt(x * x + y * y + z * z + w * w); } }

		public static Vector4 operator +(Vector4 _a, Vector4 _b) { return new Vector4(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z, _a.w + _b.w); }
		public static Vector4 operator -(Vector4 _a, Vector4 _b) { return new Vector4(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z, _a.w - _b.w); }
		public static Vector4 operator *(Vector4 _a, float _d) { return new Vector4(_a.x * _d, _a.y * _d, _a.z * _d, _a.w * _d); }
		public static Vector4 operator /(Vector4 _a, float _d) { return new Vector4(_a.x / _d, _a.y / _d, _a.z / _d, _a.w / _d); }
		public static implicit operator Vector4(Vector3 _v) { return new Vector4(_v.x, _v.y, _v.z, 0f); }
		public static implicit operator Vector3(Vector4 _v) { return new Vector3(_v.x, _v.y, _v.z); }
		public static implicit operator Vector4(Vector2 _v) { return new Vector4(_v.x, _v.y, 0f, 0f); }

		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w); }
	}
}
