// Stand-in for Unity's UnityEngine.Vector2 and Vector3: float vectors with Unity's operators,
// helpers and implicit conversions (Vector2 <-> Vector3); == compares approximately.
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Only Vector3 defines == and != in this stub, so two Vector2 values cannot be compared with
	/// ==. Unity's Vector2 has both, and they compare approximately.
	/// </summary>
	public struct Vector2
	{
		public float x, y;

		public Vector2(float _x, float _y) { x = _x; y = _y; }

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }

		public static Vector2 Scale(Vector2 _a, Vector2 _b) { return new Vector2(_a.x * _b.x, _a.y * _b.y); }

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

		public float this[int _i]
		{
			get { return _i == 0 ? x : _i == 1 ? y : _i == 2 ? z : throw new System.IndexOutOfRangeException(); }
			set { if (_i == 0) x = value; else if (_i == 1) y = value; else if (_i == 2) z = value; else throw new System.IndexOutOfRangeException(); }
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return Mathf.Sqrt(sqrMagnitude); } }
		public Vector3 normalized { get { return Normalize(this); } }

		public static Vector3 Normalize(Vector3 _v) { float m = _v.magnitude; return m > 1e-5f ? _v / m : zero; }
		public static float Distance(Vector3 _a, Vector3 _b) { return (_a - _b).magnitude; }
		public static float Dot(Vector3 _a, Vector3 _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z; }
		public static Vector3 Cross(Vector3 _a, Vector3 _b) { return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x); }
		public static Vector3 Scale(Vector3 _a, Vector3 _b) { return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z); }
		public static Vector3 Min(Vector3 _a, Vector3 _b) { return new Vector3(Mathf.Min(_a.x, _b.x), Mathf.Min(_a.y, _b.y), Mathf.Min(_a.z, _b.z)); }
		public static Vector3 Max(Vector3 _a, Vector3 _b) { return new Vector3(Mathf.Max(_a.x, _b.x), Mathf.Max(_a.y, _b.y), Mathf.Max(_a.z, _b.z)); }

		public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
		public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
		public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }
		public static bool operator ==(Vector3 _a, Vector3 _b) { return (_a - _b).sqrMagnitude < 1e-10f; }
		public static bool operator !=(Vector3 _a, Vector3 _b) { return !(_a == _b); }

		public override bool Equals(object _o) { return _o is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}
}
