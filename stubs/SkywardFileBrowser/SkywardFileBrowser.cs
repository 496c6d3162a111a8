// Stands in for Skyward Ray's file browser (SkywardRay.FileBrowser): OpenFile / SaveFile open the window and print the
// request; the host or a test answers it with Answer(path) on the open browser.
using System;
using UnityEngine;

namespace SkywardRay.FileBrowser
{
	public class SkywardFileBrowser : MonoBehaviour
	{
		private Action<string[]> m_outputMethod;
		private Action m_callbackCloseWindow;

		public bool IsWindowOpen { get; private set; }

		public bool OpenFile(string _path, Action<string[]> _outputMethod, Action _callbackCloseWindow, string[] _extensions = null)
		{
			return Open("OpenFile", _path, _outputMethod, _callbackCloseWindow, _extensions);
		}

		public bool SaveFile(string _path, Action<string[]> _outputMethod, Action _callbackCloseWindow, string[] _extensions = null)
		{
			return Open("SaveFile", _path, _outputMethod, _callbackCloseWindow, _extensions);
		}

		private bool Open(string _request, string _path, Action<string[]> _outputMethod, Action _callbackCloseWindow, string[] _extensions)
		{
			if (IsWindowOpen)
				return false;

			IsWindowOpen = true;
			m_outputMethod = _outputMethod;
			m_callbackCloseWindow = _callbackCloseWindow;

			string extensions = _extensions != null ? " (" + string.Join(", ", _extensions) + ")" : string.Empty;
			Console.WriteLine("[FileBrowser] " + _request + " " + _path + extensions);
			return true;
		}

		/// <summary>
		/// Answers the open window with _path (null cancels it): the window closes, the output method gets
		/// new[] { _path }, then the close callback runs. Returns false when the window is not open.
		/// </summary>
		public bool Answer(string _path)
		{
			if (!IsWindowOpen)
			{
				Console.WriteLine("[FileBrowser] no window is open");
				return false;
			}

			IsWindowOpen = false;
			Action<string[]> output = m_outputMethod;
			Action close = m_callbackCloseWindow;
			m_outputMethod = null;
			m_callbackCloseWindow = null;

			Console.WriteLine("[FileBrowser] " + (_path != null ? "Answer " + _path : "Cancel"));
			if (_path != null && output != null)
				output(new[] { _path });
			if (close != null)
				close();
			return true;
		}
	}
}
