using UnityEngine;

namespace GarneRa {
	public static class CameraExtensions {
		/// <summary>
		/// The world point on the ground plane (y = 0) under a screen point. A ray parallel to the
		/// ground gives its own origin.
		/// </summary>
		public static Vector3 ScreenToWorldPoint3D(this Camera _camera, Vector3 _screenPos) {
			Ray ray = _camera.ScreenPointToRay(_screenPos);

			if (Mathf.Abs(ray.direction.y) < 0.0001f)
				return ray.origin;

			float distance = -ray.origin.y / ray.direction.y;
			return ray.origin + ray.direction * distance;
		}
	}
}
