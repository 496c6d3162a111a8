// Stands in for the upload of a save file to a debug server that is not here: every upload fails.
using System;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// Uploads a file for debugging. There is no upload server, so every upload fails.
	/// </summary>
	public class FileUploader : MonoBehaviour
	{
		public void StartUpload(byte[] _data, Action<bool> _callback)
		{
			Debug.Log("FileUploader: no server, upload of " + (_data != null ? _data.Length : 0) + " bytes failed");
			_callback(false);
		}
	}
}
