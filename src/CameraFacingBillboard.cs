using UnityEngine;

// When attached to a gameobject, will make sure that its facing the camera at all times.

public class CameraFacingBillboard : MonoBehaviour
{
	/// <summary>
	/// Runs after Update, so this frame's camera movement counts.
	/// </summary>
	void LateUpdate()
	{
		// Points local +Z at the camera.
		transform.LookAt(Camera.main.transform, transform.up);
	}
}
