// Stand-in for Unity's UnityEngine.Physics and colliders: ray and sphere queries over the enabled
// colliders of active objects. A SphereCollider is its centre and radius (times the largest scale
// axis), a BoxCollider a box in its transform's space, a MeshCollider a unit box in its transform's
// space. Like Unity, a ray starting inside a collider misses it.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _maxDistance = Mathf.Infinity, int _layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = RaycastAll(_ray, _maxDistance, _layerMask);
			_hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		public static bool Raycast(Vector3 _origin, Vector3 _direction, float _maxDistance = Mathf.Infinity, int _layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(_origin, _direction), out RaycastHit _, _maxDistance, _layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 _origin, Vector3 _direction, float _maxDistance = Mathf.Infinity, int _layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(new Ray(_origin, _direction), _maxDistance, _layerMask);
		}

		// Sorted by distance, nearest first.
		public static RaycastHit[] RaycastAll(Ray _ray, float _maxDistance = Mathf.Infinity, int _layerMask = DefaultRaycastLayers)
		{
			// Unity leaves the order of RaycastAll results undefined, so callers that rely on this
			// nearest-first sort may behave differently there.
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(_layerMask))
				if (c.Raycast(_ray, out RaycastHit hit, _maxDistance))
					hits.Add(hit);
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static bool CheckSphere(Vector3 _position, float _radius, int _layerMask = DefaultRaycastLayers)
		{
			return OverlapSphere(_position, _radius, _layerMask).Length > 0;
		}

		public static Collider[] OverlapSphere(Vector3 _position, float _radius, int _layerMask = AllLayers)
		{
			return new List<Collider>(Colliders(_layerMask)).FindAll(c => c.OverlapsSphere(_position, _radius)).ToArray();
		}

		static IEnumerable<Collider> Colliders(int _layerMask)
		{
			foreach (GameObject go in PlayerLoop.Objects.ToArray())
			{
				if ((_layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_components)
					if (c is Collider col && col.enabled && !col.m_destroyed)
						yield return col;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public Bounds bounds { get { return GetBounds(); } }

		internal virtual Bounds GetBounds() { return BoxBounds(Vector3.zero, Vector3.one); }

		// World AABB of a box in this transform's space.
		internal Bounds BoxBounds(Vector3 _center, Vector3 _size)
		{
			var b = new Bounds(transform.TransformPoint(_center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(transform.TransformPoint(_center + Vector3.Scale(_size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
			return b;
		}

		public bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _maxDistance)
		{
			_hitInfo = default(RaycastHit);
			if (!RaycastShape(_ray, out float distance, out Vector3 normal) || distance > _maxDistance)
				return false;
			_hitInfo = new RaycastHit { point = _ray.GetPoint(distance), normal = normal, distance = distance, collider = this };
			return true;
		}

		internal virtual bool RaycastShape(Ray _ray, out float _distance, out Vector3 _normal)
		{
			return RaycastBox(_ray, Vector3.zero, Vector3.one, out _distance, out _normal);
		}

		internal virtual bool OverlapsSphere(Vector3 _p, float _r)
		{
			return OverlapsBox(_p, _r, Vector3.zero, Vector3.one);
		}

		// Slab test in the transform's space; the ray parameter is the same in both spaces.
		internal bool RaycastBox(Ray _ray, Vector3 _center, Vector3 _size, out float _distance, out Vector3 _normal)
		{
			Vector3 o = transform.InverseTransformPoint(_ray.origin) - _center;
			Vector3 d = transform.InverseTransformPoint(_ray.origin + _ray.direction) - _center - o;
			Vector3 h = _size * 0.5f;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = 0;
			_distance = 0f;
			_normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < -h[i] || o[i] > h[i])
						return false;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				if (Mathf.Min(t1, t2) > tMin)
				{
					tMin = Mathf.Min(t1, t2);
					axis = i;
				}
				tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
			}
			if (tMin > tMax || tMin < 0f)
				return false;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			_normal = transform.TransformDirection(n);
			_distance = tMin;
			return true;
		}

		internal bool OverlapsBox(Vector3 _p, float _r, Vector3 _center, Vector3 _size)
		{
			Vector3 local = transform.InverseTransformPoint(_p), h = _size * 0.5f;
			Vector3 closest = Vector3.Max(_center - h, Vector3.Min(_center + h, local));
			return Vector3.Distance(transform.TransformPoint(closest), _p) <= _r;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public Vector3 center { get; set; }

		Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		internal override Bounds GetBounds() { return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius)); }
		internal override bool OverlapsSphere(Vector3 _p, float _r) { return Vector3.Distance(_p, WorldCenter) <= _r + WorldRadius; }

		internal override bool RaycastShape(Ray _ray, out float _distance, out Vector3 _normal)
		{
			Vector3 c = WorldCenter, oc = _ray.origin - c;
			float r = WorldRadius, b = Vector3.Dot(oc, _ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
			_distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
			_normal = (_ray.GetPoint(_distance) - c).normalized;
			return oc.sqrMagnitude > r * r && disc >= 0f && _distance >= 0f;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds GetBounds() { return BoxBounds(center, size); }
		internal override bool RaycastShape(Ray _ray, out float _distance, out Vector3 _normal) { return RaycastBox(_ray, center, size, out _distance, out _normal); }
		internal override bool OverlapsSphere(Vector3 _p, float _r) { return OverlapsBox(_p, _r, center, size); }
	}

	public class MeshCollider : Collider
	{
	}
}
