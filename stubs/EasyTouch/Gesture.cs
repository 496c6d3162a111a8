// Stands in for EasyTouch's Gesture (HedgehogTeam.EasyTouch): the argument of every EasyTouch event.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class Gesture : BaseFinger
	{
		public float deltaPinch;

		public bool IsOverUIElement()
		{
			return pickedUIElement != null;
		}

		/// <summary>
		/// The object under the gesture's position now (Physics.Raycast from Camera.main).
		/// </summary>
		public GameObject GetCurrentPickedObject(bool _isTwoFinger = false)
		{
			return EasyTouch.Pick(position);
		}
	}
}
