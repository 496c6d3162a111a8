// Stand-in for Unity's UnityEngine.Camera with a fixed top-down model instead of rendering: the camera
// at position P looks straight down (-Y); screen x follows world x and screen y follows world z, the
// screen centre is (P.x, P.z), and pixels per world unit = Screen.height / (2 * P.y * tan(fov / 2)).
// A screen point's z is the distance below the camera.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in PlayerLoop.Objects)
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy)
						continue;
					Camera cam = go.GetComponent<Camera>();
					if (cam != null && cam.enabled)
						return cam;
				}
				return null;
			}
		}

		float PixelsPerUnit
		{
			get { return Screen.height / (2f * Mathf.Max(transform.position.y, 1e-4f) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad)); }
		}

		public Vector3 WorldToScreenPoint(Vector3 _position)
		{
			Vector3 p = transform.position;
			float ppu = PixelsPerUnit;
			return new Vector3(Screen.width * 0.5f + (_position.x - p.x) * ppu, Screen.height * 0.5f + (_position.z - p.z) * ppu, p.y - _position.y);
		}

		public Vector3 ScreenToWorldPoint(Vector3 _position)
		{
			Vector3 p = transform.position;
			float ppu = PixelsPerUnit;
			return new Vector3(p.x + (_position.x - Screen.width * 0.5f) / ppu, p.y - _position.z, p.z + (_position.y - Screen.height * 0.5f) / ppu);
		}

		public Ray ScreenPointToRay(Vector3 _position)
		{
			Vector3 w = ScreenToWorldPoint(new Vector3(_position.x, _position.y, 0f));
			return new Ray(w, Vector3.down);
		}

		public Vector3 WorldToViewportPoint(Vector3 _position) { return ScreenToViewportPoint(WorldToScreenPoint(_position)); }
		public Vector3 ScreenToViewportPoint(Vector3 _position) { return new Vector3(_position.x / Screen.width, _position.y / Screen.height, _position.z); }
	}
}
