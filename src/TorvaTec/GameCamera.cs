using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Keeps the main camera above the playfield: it looks down from CameraDistance above Offset.
	/// A pinch moves it closer or further within MinDistance and MaxDistance.
	/// </summary>
	public class GameCamera : MonoBehaviour
	{
		public float        DefaultDistance     = 100f;                         // distance after a reset
		public float        MinDistance         = 50f;                          // closest pinch distance
		public float        MaxDistance         = 220f;                         // furthest pinch distance
		public float        PinchSpeed          = 0.2f;                         // world units per pinched pixel
		public Vector3      Offset              { get; set; }                   // point below the camera, plus any height of the playfield
		public float        CameraDistance      { get; private set; }           // height of the camera above Offset

		private void Awake()
		{
			CameraDistance = DefaultDistance;
		}

		//-------------------------------------------------------------------------------------------
		// places the camera at its current distance; called every frame while playing or editing.
		//
		public void Zoom()
		{
			transform.position = Offset + Vector3.up * CameraDistance;
			transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
		}

		//-------------------------------------------------------------------------------------------
		// spreading fingers (a positive delta) moves the camera closer.
		//
		public void Pinch(float _delta)
		{
			CameraDistance = Mathf.Clamp(CameraDistance - _delta * PinchSpeed, MinDistance, MaxDistance);
		}

		//-------------------------------------------------------------------------------------------
		// takes the distance a level was saved with and places the camera.
		//
		public void InitCamDistance(float _distance)
		{
			CameraDistance = _distance;
			Zoom();
		}

		//-------------------------------------------------------------------------------------------
		// takes the camera's current height above Offset as its distance.
		//
		public void SetCurrentCamDistance()
		{
			CameraDistance = Mathf.Clamp(transform.position.y - Offset.y, MinDistance, MaxDistance);
		}

		//-------------------------------------------------------------------------------------------
		// back to the default view of the playfield.
		//
		public void ResetCameraPosition()
		{
			Offset          = Vector3.zero;
			CameraDistance  = DefaultDistance;
			Zoom();
		}
	}
}
