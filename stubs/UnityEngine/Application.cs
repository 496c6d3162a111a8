// Stand-in for Unity's Application, QualitySettings, Input, Screen, SystemInfo and Debug. Not Unity API: the setters the
// host and tests use (persistentDataPath, platform, Input.mousePosition, Input.PressKey/SetAxis,
// Screen size, SystemInfo.deviceType, Debug.isDebugBuild) and Application.HasQuit. Debug prints one
// line to stdout: "[Log] text", "[Warning] text", "[Error] text", "[Exception] Type: message".
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class Application
	{
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn");
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static bool isEditor { get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; } }
		public static string version { get; set; } = "1.0";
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
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_keysThisFrame = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;

		public static float GetAxis(string _axisName) { return s_axes.TryGetValue(_axisName, out float v) ? v : 0f; }
		public static float GetAxisRaw(string _axisName) { return GetAxis(_axisName); }
		public static bool GetKeyUp(KeyCode _key) { return s_keysThisFrame.Contains(_key); }
		public static bool GetKeyDown(KeyCode _key) { return s_keysThisFrame.Contains(_key); }
		public static bool GetKey(KeyCode _key) { return s_keysThisFrame.Contains(_key); }

		// Not Unity API: the key is pressed and released during the next frame.
		public static void PressKey(KeyCode _key) { s_pressed.Add(_key); }
		public static void SetAxis(string _axisName, float _value) { s_axes[_axisName] = _value; }

		internal static void BeginFrame()
		{
			s_keysThisFrame = s_pressed;
			s_pressed = new HashSet<KeyCode>();
		}

		internal static void Reset()
		{
			s_axes.Clear();
			s_pressed.Clear();
			s_keysThisFrame.Clear();
			mousePosition = Vector3.zero;
			multiTouchEnabled = true;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; } = true;

		public static void Log(object _message) { Console.WriteLine("[Log] " + Text(_message)); }
		public static void LogWarning(object _message) { Console.WriteLine("[Warning] " + Text(_message)); }
		public static void LogError(object _message) { Console.WriteLine("[Error] " + Text(_message)); }
		public static void LogFormat(string _format, params object[] _args) { Log(string.Format(_format, _args)); }
		public static void LogWarningFormat(string _format, params object[] _args) { LogWarning(string.Format(_format, _args)); }
		public static void LogErrorFormat(string _format, params object[] _args) { LogError(string.Format(_format, _args)); }

		public static void LogException(Exception _exception)
		{
			Console.WriteLine("[Exception] " + _exception.GetType().Name + ": " + _exception.Message);
			Console.Error.WriteLine(_exception);
		}

		static string Text(object _message) { return _message == null ? "Null" : _message.ToString(); }
	}
}
