// Stand-in for Unity's value types Color, Color32, Rect, Bounds, Ray and RaycastHit.
using System.Globalization;

namespace UnityEngine
{
	public struct Color
	{
		public float r, g, b, a;

		public Color(float _r, float _g, float _b, float _a) { r = _r; g = _g; b = _b; a = _a; }
		public Color(float _r, float _g, float _b) : this(_r, _g, _b, 1f) { }

		public static Color white { get { return new Color(1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f); } }

		public static Color Lerp(Color _a, Color _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }
		public static Color LerpUnclamped(Color _a, Color _b, float _t)
		{
			return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t);
		}

		/// <summary>
		/// Only + is defined here; Unity's Color also has -, * and /.
		/// </summary>
		public static Color operator +(Color _a, Color _b) { return new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a); }

		public override bool Equals(object _o) { return _o is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a); }
		public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte _r, byte _g, byte _b, byte _a) { r = _r; g = _g; b = _b; a = _a; }

		static byte ToByte(float _f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(_f) * 255f); }
		public static implicit operator Color32(Color _c) { return new Color32(ToByte(_c.r), ToByte(_c.g), ToByte(_c.b), ToByte(_c.a)); }
		public static implicit operator Color(Color32 _c) { return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f); }
		public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float _x, float _y, float _width, float _height) { x = _x; y = _y; width = _width; height = _height; }
		public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
		public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } set { x = value.x - width / 2f; y = value.y - height / 2f; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } }
		public float xMin { get { return Mathf.Min(x, x + width); } set { float m = xMax; x = value; width = m - value; } }
		public float yMin { get { return Mathf.Min(y, y + height); } set { float m = yMax; y = value; height = m - value; } }
		public float xMax { get { return Mathf.Max(x, x + width); } set { width = value - x; } }
		public float yMax { get { return Mathf.Max(y, y + height); } set { height = value - y; } }

		public static bool operator ==(Rect _a, Rect _b) { return _a.x == _b.x && _a.y == _b.y && _a.width == _b.width && _a.height == _b.height; }
		public static bool operator !=(Rect _a, Rect _b) { return !(_a == _b); }
		public override bool Equals(object _o) { return _o is Rect r && this == r; }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}

	public struct Bounds
	{
		/// <summary>
		/// No center or size property here, unlike Unity's Bounds.
		/// </summary>
		Vector3 m_center, m_extents;

		public Bounds(Vector3 _center, Vector3 _size) { m_center = _center; m_extents = _size * 0.5f; }

		public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
		public Vector3 min { get { return m_center - m_extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_center + m_extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 _min, Vector3 _max)
		{
			m_extents = (_max - _min) * 0.5f;
			m_center = _min + m_extents;
		}

		public void Encapsulate(Vector3 _point) { SetMinMax(Vector3.Min(min, _point), Vector3.Max(max, _point)); }
		public void Encapsulate(Bounds _b) { Encapsulate(_b.min); Encapsulate(_b.max); }

		public override string ToString() { return "Center: " + m_center + ", Extents: " + m_extents; }
	}

	public struct Ray
	{
		Vector3 m_origin, m_direction;

		public Ray(Vector3 _origin, Vector3 _direction) { m_origin = _origin; m_direction = _direction.normalized; }

		public Vector3 origin { get { return m_origin; } set { m_origin = value; } }
		public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }
		public Vector3 GetPoint(float _distance) { return m_origin + m_direction * _distance; }
		public override string ToString() { return "Origin: " + m_origin + ", Dir: " + m_direction; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		/// <summary>
		/// Always the collider's transform here; Unity gives the Rigidbody's transform when the hit
		/// collider has one.
		/// </summary>
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
