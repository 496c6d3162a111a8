// Stand-in for Unity's Application, QualitySettings, Input, Screen, SystemInfo and Debug. Not Unity API: the setters the
// host and tests use (persistentDataPath, platform, Input.mousePosition, Input.PressKey,
// Screen size, SystemInfo.deviceType, Debug.isDebugBuild) and Application.HasQuit. Debug prints one
// line to stdout: "[Log] text", "[Warning] text", "[Error] text", "[Exception] Type: message".
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public enum DeviceType { Handheld, Desktop }

	public static class Application
	{
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn");
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static int targetFrameRate { get; set; } = -1;
		public static bool HasQuit { get; set; }

		public static void Quit()
		{
			Console.WriteLine("Application.Quit");
			HasQuit = true;
			PlayerLoop.SendToAll("OnApplicationQuit", null);
		}
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}

	public static class SystemInfo
	{
		public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;

		internal static void Reset()
		{
			width = 1920;
			height = 1080;
		}
	}

	public static class Input
	{
		static HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_keysThisFrame = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;

		// There is no mouse, so its axes rest.
		public static float GetAxis(string _axisName) { return 0f; }
		public static bool GetKeyUp(KeyCode _key) { return s_keysThisFrame.Contains(_key); }

		// Not Unity API: the key is pressed and released during the next frame.
		public static void PressKey(KeyCode _key) { s_pressed.Add(_key); }

		internal static void BeginFrame()
		{
			s_keysThisFrame = s_pressed;
			s_pressed = new HashSet<KeyCode>();
		}

		internal static void Reset()
		{
			s_pressed.Clear();
			s_keysThisFrame.Clear();
			mousePosition = Vector3.zero;
			multiTouchEnabled = true;
		}
	}

	public enum KeyCode
	{
		L = 108, W = 119
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; } = true;

		public static void Log(object _message) { Console.WriteLine("[Log] " + Text(_message)); }
		public static void LogWarning(object _message) { Console.WriteLine("[Warning] " + Text(_message)); }
		public static void LogError(object _message) { Console.WriteLine("[Error] " + Text(_message)); }

		public static void LogException(Exception _exception)
		{
			Console.WriteLine("[Exception] " + _exception.GetType().Name + ": " + _exception.Message);
			Console.Error.WriteLine(_exception);
		}

		static string Text(object _message) { return _message == null ? "Null" : _message.ToString(); }
	}
}
