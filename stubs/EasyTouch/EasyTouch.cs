// Stands in for EasyTouch (HedgehogTeam.EasyTouch.EasyTouch): raises its static gesture events from the touches
// that the host or a test feeds in with Touch, Tap, LongTap, Pinch, LongTap2Fingers and DoubleTap2Fingers.
using System.Collections.Generic;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class EasyTouch : MonoBehaviour
	{
		/// <summary>
		/// What a fed touch does: Down starts it, Move moves it, Up ends it, Cancel cancels it.
		/// </summary>
		public enum TouchPhase
		{
			Down,
			Move,
			Up,
			Cancel
		}

		public delegate void SimpleTapHandler(Gesture _gesture);
		public delegate void LongTapStartHandler(Gesture _gesture);
		public delegate void TouchStartHandler(Gesture _gesture);
		public delegate void TouchDownHandler(Gesture _gesture);
		public delegate void TouchUpHandler(Gesture _gesture);
		public delegate void TouchCancelHandler(Gesture _gesture);
		public delegate void PinchHandler(Gesture _gesture);
		public delegate void LongTap2FingersHandler(Gesture _gesture);
		public delegate void DoubleTap2FingersHandler(Gesture _gesture);

		public static event SimpleTapHandler On_SimpleTap;
		public static event LongTapStartHandler On_LongTapStart;
		public static event TouchStartHandler On_TouchStart;
		public static event TouchDownHandler On_TouchDown;
		public static event TouchUpHandler On_TouchUp;
		public static event TouchCancelHandler On_Cancel;
		public static event PinchHandler On_Pinch;
		public static event LongTap2FingersHandler On_LongTap2Fingers;
		public static event DoubleTap2FingersHandler On_DoubleTap2Fingers;

		private class Finger
		{
			public Vector2 Position;
			public GameObject UIElement;
		}

		// The last touch of each finger, kept after it ends.
		private static readonly Dictionary<int, Finger> m_fingers = new Dictionary<int, Finger>();

		#region feeding

		/// <summary>
		/// Feeds one touch of _finger at the screen position; _uiElement is the UI object under it, if any.
		/// </summary>
		public static void Touch(TouchPhase _phase, int _finger, Vector2 _position, GameObject _uiElement = null)
		{
			Finger finger;
			if (!m_fingers.TryGetValue(_finger, out finger))
			{
				finger = new Finger { Position = _position };
				m_fingers.Add(_finger, finger);
			}

			Vector2 delta = _phase == TouchPhase.Move ? new Vector2(_position.x - finger.Position.x, _position.y - finger.Position.y) : Vector2.zero;
			finger.Position = _position;
			finger.UIElement = _uiElement;
			Input.mousePosition = new Vector3(_position.x, _position.y, 0f);

			Gesture gesture = MakeGesture(_finger, _position, _uiElement);
			gesture.deltaPosition = delta;

			switch (_phase)
			{
				case TouchPhase.Down:
					if (On_TouchStart != null)
						On_TouchStart(gesture);
					break;
				case TouchPhase.Move:
					if (On_TouchDown != null)
						On_TouchDown(gesture);
					break;
				case TouchPhase.Up:
					if (On_TouchUp != null)
						On_TouchUp(gesture);
					break;
				case TouchPhase.Cancel:
					if (On_Cancel != null)
						On_Cancel(gesture);
					break;
			}
		}

		/// <summary>
		/// A short tap with finger 0: touch start, touch up, then On_SimpleTap.
		/// </summary>
		public static void Tap(Vector2 _position, GameObject _uiElement = null)
		{
			Touch(TouchPhase.Down, 0, _position, _uiElement);
			Touch(TouchPhase.Up, 0, _position, _uiElement);
			if (On_SimpleTap != null)
				On_SimpleTap(MakeGesture(0, _position, _uiElement));
		}

		/// <summary>
		/// A long tap with finger 0: touch start, On_LongTapStart, then touch up.
		/// </summary>
		public static void LongTap(Vector2 _position, GameObject _uiElement)
		{
			Touch(TouchPhase.Down, 0, _position, _uiElement);
			if (On_LongTapStart != null)
				On_LongTapStart(MakeGesture(0, _position, _uiElement));
			Touch(TouchPhase.Up, 0, _position, _uiElement);
		}

		/// <summary>
		/// Two fingers pinch by _delta (positive spreads them apart).
		/// </summary>
		public static void Pinch(float _delta)
		{
			Gesture gesture = MakeGesture(0, Input.mousePosition, null);
			gesture.deltaPinch = _delta;
			if (On_Pinch != null)
				On_Pinch(gesture);
		}

		public static void LongTap2Fingers()
		{
			if (On_LongTap2Fingers != null)
				On_LongTap2Fingers(MakeGesture(0, Input.mousePosition, null));
		}

		public static void DoubleTap2Fingers()
		{
			if (On_DoubleTap2Fingers != null)
				On_DoubleTap2Fingers(MakeGesture(0, Input.mousePosition, null));
		}

		#endregion

		#region queries

		public static bool IsFingerOverUIElement(int _fingerIndex)
		{
			Finger finger;
			return m_fingers.TryGetValue(_fingerIndex, out finger) && finger.UIElement != null;
		}

		/// <summary>
		/// The object under the finger's last position now.
		/// </summary>
		public static GameObject GetCurrentPickedObject(int _fingerIndex, bool _isTwoFinger = false)
		{
			Finger finger;
			return m_fingers.TryGetValue(_fingerIndex, out finger) ? Pick(finger.Position) : null;
		}

		internal static GameObject Pick(Vector2 _position)
		{
			Camera camera = Camera.main;
			if (camera == null)
				return null;

			RaycastHit hit;
			if (!Physics.Raycast(camera.ScreenPointToRay(new Vector3(_position.x, _position.y, 0f)), out hit))
				return null;
			return hit.collider != null ? hit.collider.gameObject : null;
		}

		private static Gesture MakeGesture(int _finger, Vector2 _position, GameObject _uiElement)
		{
			return new Gesture
			{
				fingerIndex = _finger,
				position = _position,
				pickedObject = Pick(_position),
				pickedUIElement = _uiElement
			};
		}

		#endregion
	}
}
