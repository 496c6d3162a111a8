// Stands in for Mobile Native Popups' MNAndroidNative and MNDialogResult: a message popup prints its title and text.
using System;

public enum MNDialogResult
{
}

public static class MNAndroidNative
{
	/// <summary>
	/// A popup with only an OK button; it is closed at once.
	/// </summary>
	public static void showMessage(string _title, string _message)
	{
		Console.WriteLine("[Popup] " + _title + ": " + _message);
	}
}
