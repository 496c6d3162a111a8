using UnityEngine;

namespace GarneRa.utility {
	public static class Math {
		/// <summary>
		/// True if the segment p1-p2 crosses the segment p3-p4 (touching end points count).
		/// </summary>
		public static bool LineIntersect(Vector2 _p1, Vector2 _p2, Vector2 _p3, Vector2 _p4) {
			float d1 = Cross(_p3, _p4, _p1);
			float d2 = Cross(_p3, _p4, _p2);
			float d3 = Cross(_p1, _p2, _p3);
			float d4 = Cross(_p1, _p2, _p4);

			if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
				return true;

			// collinear cases: an end point lies on the other segment
			return (d1 == 0 && OnSegment(_p3, _p4, _p1)) ||
				   (d2 == 0 && OnSegment(_p3, _p4, _p2)) ||
				   (d3 == 0 && OnSegment(_p1, _p2, _p3)) ||
				   (d4 == 0 && OnSegment(_p1, _p2, _p4));
		}

		public static float Distance(float _x1, float _y1, float _x2, float _y2) {
			float dx = _x2 - _x1;
			float dy = _y2 - _y1;
			return (float)System.Math.Sqrt(dx * dx + dy * dy);
		}

		private static float Cross(Vector2 _a, Vector2 _b, Vector2 _p) {
			return (_b.x - _a.x) * (_p.y - _a.y) - (_b.y - _a.y) * (_p.x - _a.x);
		}

		private static bool OnSegment(Vector2 _a, Vector2 _b, Vector2 _p) {
			return _p.x >= System.Math.Min(_a.x, _b.x) && _p.x <= System.Math.Max(_a.x, _b.x) &&
				   _p.y >= System.Math.Min(_a.y, _b.y) && _p.y <= System.Math.Max(_a.y, _b.y);
		}
	}
}
