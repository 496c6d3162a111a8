// Stands in for iOS Native's ISN_GameSaves: GameKit saved games kept as files in cloud/gamecenter/<name>/ under
// Application.persistentDataPath, one file per copy (two copies of a name are a conflict). Results are raised
// at once; every call fails while Social.localUser is signed out.
using System;
using System.Collections.Generic;
using System.IO;
using SA.Common.Models;
using UnityEngine;

public class ISN_GameSaves : MonoBehaviour
{
	private const string COPY_FILE = "save.dat";

	private static ISN_GameSaves m_instance;

	public static event Action<GK_SaveResult> ActionGameSaved;
	public static event Action<GK_FetchResult> ActionSavesFetched;
	public static event Action<GK_SaveRemoveResult> ActionSaveRemoved;
	public static event Action<GK_SavesResolveResult> ActionSavesResolved;

	/// <summary>
	/// The component in the scene; made on first use when the scene has none.
	/// </summary>
	public static ISN_GameSaves Instance
	{
		get
		{
			if (!m_instance)
				m_instance = new GameObject("ISN_GameSaves").AddComponent<ISN_GameSaves>();
			return m_instance;
		}
	}

	private void Awake()
	{
		m_instance = this;
	}

	internal static bool SignedIn
	{
		get { return Social.localUser != null && Social.localUser.authenticated; }
	}

	internal static Error NotSignedIn()
	{
		return new Error(1, "The local player is not signed in.");
	}

	private static string Folder
	{
		get { return Path.Combine(Application.persistentDataPath, "cloud", "gamecenter"); }
	}

	private static bool ValidName(string _name)
	{
		return !string.IsNullOrEmpty(_name) && _name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
	}

	/// <summary>
	/// Replaces every copy of _name with one holding _data.
	/// </summary>
	private static GK_SavedGame WriteSingleCopy(string _name, byte[] _data)
	{
		string folder = Path.Combine(Folder, _name);
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
		Directory.CreateDirectory(folder);

		string path = Path.Combine(folder, COPY_FILE);
		File.WriteAllBytes(path, _data);
		return new GK_SavedGame(_name, path);
	}

	public void SaveGame(byte[] _data, string _name)
	{
		GK_SaveResult result;
		if (!SignedIn)
			result = new GK_SaveResult(NotSignedIn());
		else if (!ValidName(_name) || _data == null)
			result = new GK_SaveResult(new Error(3, "Bad name or data."));
		else
		{
			WriteSingleCopy(_name, _data);
			result = new GK_SaveResult();
		}

		if (ActionGameSaved != null)
			ActionGameSaved(result);
	}

	public void FetchSavedGames()
	{
		GK_FetchResult result;
		if (!SignedIn)
			result = new GK_FetchResult(NotSignedIn());
		else
		{
			var games = new List<GK_SavedGame>();
			if (Directory.Exists(Folder))
			{
				string[] folders = Directory.GetDirectories(Folder);
				Array.Sort(folders, StringComparer.Ordinal);
				foreach (string folder in folders)
				{
					string[] copies = Directory.GetFiles(folder);
					Array.Sort(copies, StringComparer.Ordinal);
					foreach (string copy in copies)
						games.Add(new GK_SavedGame(Path.GetFileName(folder), copy));
				}
			}
			result = new GK_FetchResult(games);
		}

		if (ActionSavesFetched != null)
			ActionSavesFetched(result);
	}

	public void DeleteSavedGame(string _name)
	{
		GK_SaveRemoveResult result;
		if (!SignedIn)
			result = new GK_SaveRemoveResult(NotSignedIn());
		else if (!ValidName(_name))
			result = new GK_SaveRemoveResult(new Error(3, "Bad name."));
		else
		{
			string folder = Path.Combine(Folder, _name);
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			result = new GK_SaveRemoveResult();
		}

		if (ActionSaveRemoved != null)
			ActionSaveRemoved(result);
	}

	/// <summary>
	/// Every name among _conflicts is left with one copy holding _data; the result lists those copies.
	/// </summary>
	public void ResolveConflictingSavedGames(List<GK_SavedGame> _conflicts, byte[] _data)
	{
		GK_SavesResolveResult result;
		if (!SignedIn)
			result = new GK_SavesResolveResult(NotSignedIn());
		else if (_conflicts == null || _data == null)
			result = new GK_SavesResolveResult(new Error(3, "Bad conflicts or data."));
		else
		{
			var resolved = new List<GK_SavedGame>();
			var names = new HashSet<string>();
			foreach (GK_SavedGame game in _conflicts)
			{
				if (game != null && ValidName(game.Name) && names.Add(game.Name))
					resolved.Add(WriteSingleCopy(game.Name, _data));
			}
			result = new GK_SavesResolveResult(resolved);
		}

		if (ActionSavesResolved != null)
			ActionSavesResolved(result);
	}
}
