// Stands in for EasyTouch's BaseFinger (HedgehogTeam.EasyTouch): what a gesture knows about its finger.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class BaseFinger
	{
		public int fingerIndex;
		public Vector2 position;
		public Vector2 deltaPosition;
		public GameObject pickedObject;
		public GameObject pickedUIElement;
	}
}
