// Stands in for iOS Native's GK_SavedGame: one copy of a GameKit saved game; LoadData reads its bytes into Data.
using System;
using System.IO;
using SA.Common.Models;

public class GK_SavedGame
{
	private readonly string m_path;

	internal GK_SavedGame(string _name, string _path)
	{
		Name = _name;
		m_path = _path;
		ModificationDate = File.Exists(_path) ? File.GetLastWriteTime(_path) : DateTime.MinValue;
	}

	public event Action<GK_SaveDataLoaded> ActionDataLoaded;

	public string Name { get; private set; }
	public DateTime ModificationDate { get; private set; }
	public byte[] Data { get; private set; }

	/// <summary>
	/// Reads the copy and raises ActionDataLoaded at once.
	/// </summary>
	public void LoadData()
	{
		GK_SaveDataLoaded result;
		if (!ISN_GameSaves.SignedIn)
			result = new GK_SaveDataLoaded(this, ISN_GameSaves.NotSignedIn());
		else if (!File.Exists(m_path))
			result = new GK_SaveDataLoaded(this, new Error(2, "The saved game " + Name + " does not exist any more."));
		else
		{
			Data = File.ReadAllBytes(m_path);
			result = new GK_SaveDataLoaded(this);
		}

		if (ActionDataLoaded != null)
			ActionDataLoaded(result);
	}
}
