/*
 * Wraps the Google Play Games saved-game client behind load, save, backup, fetch, exists and
 * delete calls that report back through callbacks. Load and save each keep one stored set of
 * callbacks and an in-progress flag. The flag is set when the request is accepted and cleared when
 * its open/read or open/commit chain ends or fails. The snapshot from the latest successful open
 * for load or save is kept and reused by SaveGame for the same file. FileExists, DeleteFile and
 * NumSavedGamesAvailable read only the list kept by FetchAllSavedGames, so a fetch must return
 * first. Update clears a stuck save after a timeout and can then start one new save.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace TorvaTec
{
	public class GooglePlaySavedGame : MonoBehaviour, ISavedGames
	{
		/// <summary>
		/// Seconds a save may stay in progress, counted again by a rejected save, before Update
		/// forces the in-progress flag clear.
		/// </summary>
		public const float	SAVE_TIMEOUT	= 30.0f;

		/// <summary>
		/// Callbacks of the accepted load; a rejected LoadGame call reports to its own failure
		/// callback and leaves these unchanged.
		/// </summary>
		System.Action<string, byte[]> m_gameDataLoaded;
		System.Action m_gameDataLoadFailed;
		/// <summary>
		/// Callback of the accepted save; it is called by OnSavedGameWritten or by a failed open,
		/// and never for a rejected save.
		/// </summary>
		System.Action<bool> m_gameDataSaved;
		/// <summary>
		/// Holds the callback of the latest FetchAllSavedGames call; FetchedAllSavedGames invokes
		/// whichever one is stored when the result arrives.
		/// </summary>
		System.Action<bool> m_fetchedAllSavedGames;
		/// <summary>
		/// Seconds left before Update clears SavingInProgress; both accepted and rejected saves
		/// reset it to SAVE_TIMEOUT.
		/// </summary>
		float m_saveWaitTimeOut;
		/// <summary>
		/// Set when a save is rejected while another is running; when the timeout runs out, Update
		/// uses it to trigger exactly one new save.
		/// </summary>
		bool m_saveAfterTimeOut;

		/// <summary>
		/// Snapshot from the most recent successful open for load or save; opens made for delete or
		/// backup do not replace it.
		/// </summary>
		ISavedGameMetadata m_saveGame;
		/// <summary>
		/// Data and playtime in milliseconds, held until OnSavedGameOpenedForSave can commit them.
		/// </summary>
		byte[] m_saveData;
		long m_totalPlayTime;
		string m_fileName;

		/// <summary>
		/// Stays null until the first fetch returns; until then FileExists reports false and
		/// NumSavedGamesAvailable reports 0.
		/// </summary>
		List<ISavedGameMetadata> m_savedGameList;

		public bool SavingInProgress { get; private set; }
		public bool LoadingInProgress { get; private set; }
		/// <summary>
		/// Becomes true once any fetch has returned, whether that fetch succeeded or not.
		/// </summary>
		public bool FetchedAllSaves { get; private set; }

		/// <summary>
		/// Loads all playert's data from their saved game
		/// </summary>
		public void LoadGame(string _filename, System.Action<string, byte[]> _loadDataCallback, System.Action _loadGameDataFailed)
		{
			// A rejected call reports to its own callback, so a pending load keeps its callbacks.
			if (!Social.localUser.authenticated)
			{
				_loadGameDataFailed();
				return;
			}
			if (LoadingInProgress)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Loading  in progress - cannot load again!");
				_loadGameDataFailed();
				return;	
			}
			// Callbacks are stored before the open starts, so that OnSavedGameOpened and
			// OnLoadGameDone can report whichever way the chain ends.
			m_gameDataLoaded = _loadDataCallback;
			m_gameDataLoadFailed = _loadGameDataFailed;
			LoadingInProgress = true;
			m_fileName = _filename;
			ISavedGameClient savedGames = PlayGamesPlatform.Instance.SavedGame;
			// Reads from the network only, and any conflict keeps the version with the longest
			// playtime; OnSavedGameOpened continues the chain into ReadBinaryData.
			savedGames.OpenWithAutomaticConflictResolution(_filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpened);
		}

		/// <summary>
		/// Returns true if the file exists in the cloud save list
		/// </summary>
		public bool FileExists(string _fileName)
		{
			if (!Social.localUser.authenticated)
				return false;
			// Works only from the fetched list and compares exact filenames, so a cloud file that
			// is missing from the last fetch counts as absent.
			if (m_savedGameList == null)
				return false;
			foreach (ISavedGameMetadata metaData in m_savedGameList)
			{
				if (metaData.Filename == _fileName)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Deletes the file
		/// </summary>
		public void DeleteFile(string _fileName)
		{
			if (!Social.localUser.authenticated)
				return;
			if (m_savedGameList == null)
				return;
			ISavedGameClient savedGames = PlayGamesPlatform.Instance.SavedGame;
			// Only a file in the fetched list gets opened; the delete itself runs in
			// OnDeleteOpenedSaveGame, and the caller is never told the result.
			foreach (ISavedGameMetadata metaData in m_savedGameList)
			{
				if (metaData.Filename == _fileName)
				{
					savedGames.OpenWithAutomaticConflictResolution(_fileName, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnDeleteOpenedSaveGame);
					return;
				}
			}
			if (Debug.isDebugBuild)
				Debug.Log(_fileName + " not found in cloud savelist");
		}
		/// <summary>
		/// Fetches the all saved games.
		/// </summary>
		/// <param name="_fetchedAllSavedGames">Fetched all saved games.</param>
		public void FetchAllSavedGames(System.Action<bool> _fetchedAllSavedGames)
		{
			if (!Social.localUser.authenticated)
			{
				_fetchedAllSavedGames(false);
				return;
			}
			m_fetchedAllSavedGames = _fetchedAllSavedGames;
			ISavedGameClient savedGames = PlayGamesPlatform.Instance.SavedGame;
			savedGames.FetchAllSavedGames(DataSource.ReadNetworkOnly, FetchedAllSavedGames);
		}

		public int NumSavedGamesAvailable()
		{
			if (m_savedGameList == null)
				return 0;
			return m_savedGameList.Count;
		}

		void FetchedAllSavedGames(SavedGameRequestStatus _status, List<ISavedGameMetadata> _savedGameMetaData)
		{
			// The list and the flag are stored even when the status is a failure, and the stored
			// fetch callback then receives false.
			FetchedAllSaves = true;
			m_savedGameList = _savedGameMetaData;
			m_fetchedAllSavedGames(_status == SavedGameRequestStatus.Success);
		}

		/// <summary>
		/// Saves all players data to their saved game
		/// </summary>
		public void SaveGame(string _filename, System.Action<bool> _savedDataCallback, byte[] _data, float _playTime)
		{
			if (!Social.localUser.authenticated)
			{
				_savedDataCallback(false);
				return;
			}
			// A rejected save asks for a later retry and restarts the timeout, so repeated
			// rejections keep pushing the forced clear further back.
			if (SavingInProgress)
			{
				m_saveAfterTimeOut = true;
				m_saveWaitTimeOut = SAVE_TIMEOUT;

				if (Debug.isDebugBuild)
					Debug.Log("Save still in progress - cannot save again!");
				_savedDataCallback(false);
				return;		
			}
			m_gameDataSaved = _savedDataCallback;
			SavingInProgress = true;
			m_saveWaitTimeOut = SAVE_TIMEOUT;
			// An open snapshot of the same file from an earlier load or save is reused. Otherwise
			// the file is opened, and the data and playtime wait in fields until the open callback.
			if (m_saveGame == null || !m_saveGame.IsOpen || m_saveGame.Filename != _filename)
			{
				m_saveData = _data;
				// Playtime is converted from seconds to milliseconds and the fraction is
				// truncated, for example 90.2505 s becomes 90250 ms.
				m_totalPlayTime = (long)(_playTime * 1000);

				ISavedGameClient savedGames = PlayGamesPlatform.Instance.SavedGame;
				savedGames.OpenWithAutomaticConflictResolution(_filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpenedForSave);
			}
			else
			{
				long totalPlayTime = (long)(_playTime * 1000);
				SaveGameToCloud(m_saveGame, _data, System.TimeSpan.FromMilliseconds(totalPlayTime));
			}
		}

		/// <summary>
		/// Runs on its own: it does not touch SavingInProgress or m_saveGame, so backups are not
		/// blocked by a running save. Conflicts keep the original version.
		/// </summary>
		public void SaveBackup(string _filename, System.Action<bool> _savedDataCallback, byte[] _data, float _playTime)
		{
			if (!Social.localUser.authenticated)
			{
				_savedDataCallback(false);
				return;
			}
			long totalPlayTime = (long)(_playTime * 1000);
			ISavedGameClient savedGames = PlayGamesPlatform.Instance.SavedGame;
			savedGames.OpenWithAutomaticConflictResolution(_filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseOriginal, delegate(SavedGameRequestStatus _status, ISavedGameMetadata _saveGame) {
			
				if (_status != SavedGameRequestStatus.Success)
				{
					if (Debug.isDebugBuild)
						Debug.Log("Backup save failed! " + _status.ToString());
					_savedDataCallback(false);
					return;
				}
				SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
				builder = builder.WithUpdatedPlayedTime(System.TimeSpan.FromMilliseconds(totalPlayTime));
				builder = builder.WithUpdatedDescription("Backup save game at " + System.DateTime.Now.ToString("MM/dd/yyyy H:mm:ss"));
				SavedGameMetadataUpdate updatedMetadata = builder.Build();
				savedGames.CommitUpdate(_saveGame, updatedMetadata, _data, delegate(SavedGameRequestStatus _saveStatus, ISavedGameMetadata _gameData) {
					_savedDataCallback(_saveStatus == SavedGameRequestStatus.Success);
				});
				
			});
		}

		void OnSavedGameOpenedForSave(SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
		{
			if (_status == SavedGameRequestStatus.Success)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Saved game opened for saving!");
				// The snapshot is kept so that a later save to the same file can commit without
				// opening it again.
				m_saveGame = _saveGame;
				SaveGameToCloud(m_saveGame, m_saveData, System.TimeSpan.FromMilliseconds(m_totalPlayTime));
			}
			else
			{
				Debug.Log("Error - opening for saving did not work!");
				SavingInProgress = false;
				m_gameDataSaved(false);
			}
		}

		/// <summary>
		/// Called once saved game was opened
		/// </summary>
		void OnSavedGameOpened(SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
		{
			if (_status == SavedGameRequestStatus.Success)
			{
				// The loaded snapshot is kept as well, so a save to the same file after a load
				// commits to it directly.
				m_saveGame = _saveGame;
				LoadGameFromCloud(m_saveGame);
			}
			else
			{
				LoadingInProgress = false;
				m_gameDataLoadFailed();
			}
		}

		void OnDeleteOpenedSaveGame(SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
		{
			if (_status == SavedGameRequestStatus.Success)
			{
				// Found it - delete it, and from the fetched list too
				PlayGamesPlatform.Instance.SavedGame.Delete(_saveGame);
				// Removing the entry from the list keeps FileExists and NumSavedGamesAvailable
				// current without another fetch.
				m_savedGameList.RemoveAll(metaData => metaData.Filename == _saveGame.Filename);
			}
			else
			{
				Debug.Log("deleting file failed");
			}
		}

		/// <summary>
		/// Saves gamedata to cloud
		/// </summary>
		void SaveGameToCloud(ISavedGameMetadata _saveGame, byte[] _data, System.TimeSpan _totalPlayTime)
		{
			SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
			builder = builder.WithUpdatedPlayedTime(_totalPlayTime);
			builder = builder.WithUpdatedDescription("Saved game at " + System.DateTime.Now.ToString("MM/dd/yyyy H:mm:ss"));
			SavedGameMetadataUpdate updatedMetadata = builder.Build();
			PlayGamesPlatform.Instance.SavedGame.CommitUpdate(_saveGame, updatedMetadata, _data, OnSavedGameWritten);
		}

		/// <summary>
		/// Called once the saved game was saved
		/// </summary>
		public void OnSavedGameWritten(SavedGameRequestStatus _status, ISavedGameMetadata _game)
		{
			if (_status != SavedGameRequestStatus.Success)
			{
				Debug.Log("Error -" + _status.ToString());
			}
			// The flag is cleared before the callback runs, so the callback itself can start
			// another save.
			SavingInProgress = false;
			m_gameDataSaved(_status == SavedGameRequestStatus.Success);
		}
		/// <summary>
		/// Loads Profile data from saved game
		/// </summary>
		void LoadGameFromCloud(ISavedGameMetadata _saveGame)
		{
			ISavedGameClient savedGames = PlayGamesPlatform.Instance.SavedGame;
			savedGames.ReadBinaryData(_saveGame, OnLoadGameDone);
		}

		/// <summary>
		/// Called once the data was loaded from the save game
		/// </summary>
		public void OnLoadGameDone(SavedGameRequestStatus _status, byte[] _data)
		{
			// The flag is cleared first so a callback can start a new load; success reports the
			// filename that LoadGame stored.
			LoadingInProgress = false;
			if (_status == SavedGameRequestStatus.Success)
			{
				m_gameDataLoaded(m_fileName, _data);
			}
			else
			{
				m_gameDataLoadFailed();
			}
		}

		void Update()
		{
			if (!SavingInProgress)
				return;
			// At 60 frames per second, a 30 s timeout runs out after about 1800 frames. Clearing
			// the flag does not cancel the pending commit, whose callback can still arrive later.
			m_saveWaitTimeOut -= Time.deltaTime;
			if (m_saveWaitTimeOut <= 0.0f)
			{
				SavingInProgress = false;
				if (m_saveAfterTimeOut)
				{
					m_saveAfterTimeOut = false;
					// The retry saves the player's current persistent data through
					// SaveGameManager, not the bytes from the rejected call.
					SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
				}
			}
		}

		void Awake()
		{
			SavingInProgress = false;
			LoadingInProgress = false;
		}
	}
}
