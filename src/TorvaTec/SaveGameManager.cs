/*
 * Loads and saves player progress in three places through ES2 readers and writers: an in-memory
 * copy of cloud saved games, PlayerPrefs and a local file. A small state machine, ticked from
 * Update, drives the work. Load fetches the cloud list, loads the cloud data, then reads prefs and
 * file, one decision entry per source, and keeps the valid entry with the most stars; when nothing
 * qualifies but save data seemed to exist, it moves on to the backup states. Save and SaveBackup
 * serialize once into PlayerPrefs, copy the same bytes to a file and hand them to the cloud
 * interface. Public calls made while the machine is not idle are refused, except backups, which
 * wait for the idle state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarneRa.FSM;
using GarneRa.utility;
using JetBrains.Annotations;
using UnityEngine.UI;
using GarneRa.extensions;

namespace TorvaTec
{
public class SaveGameManager : MonoBehaviour
{
	#region data types
	/// <summary>
	/// One candidate source during a load. Data is parsed into by the loader, LoadOk records
	/// whether parsing succeeded, Loaded marks that the asynchronous cloud load has answered, and
	/// DataType is the source's index in the decision list.
	/// </summary>
	public class LoadDecisionData
	{
		public LoadDecisionData(int _dataType)
		{
			// Each entry gets its own PersistentPlayerData, so each source parses into a separate
			// object and the entries can be compared afterwards.
			Data = new PersistentPlayerData();
			LoadOk = false;
			Loaded = false;
			DataType = _dataType;
		}

		public PersistentPlayerData	Data 		{ get; set; }
		public bool					LoadOk 		{ get; set; }
		public bool					Loaded 		{ get; set; }
		public int					DataType 	{ get; set; }
	}

	#endregion

	// data types
	public const int			CLOUD_DATA 					= 0;
	public const int			PREFS_DATA 					= 1;
	public const int			FILE_DATA 					= 2;
	/// <summary>
	/// NUM_DATA counts the entries in the decision list (cloud, prefs, file). OLDFILE_DATA shares
	/// its value 3, so it is never used as a list index; it only selects settings in DeleteFile and
	/// SaveCorrupted.
	/// </summary>
	public const int			NUM_DATA 					= 3;
	public const int			OLDFILE_DATA 				= 3;
	//

	public const string			SAVE_GAME_FILE 				= "nwsvg.dat";
	public const string			BACKUP_SAVE_GAME_FILE 		= "nwsvg.bak";
	public const string			OLD_SAVE_GAME_FILE 			= "sg_nc.dat";
	/// <summary>
	/// Written as the Version tag by every tagged save. On a load, Version receives the stored
	/// value, or 0 when the tag is absent.
	/// </summary>
	public const int			SAVE_GAME_VERSION			= 3;
	public const long			MAX_DIFF_TIME_STAMP			= 5000L;						// 5 seconds max diff

	private static	SaveGameManager 			m_instance								= null;

	public			Texture2D					SaveIcon								= null;		// best is 512 x 512

	/// <summary>
	/// Built in Awake. Memory settings parse cloud byte arrays, prefs and file settings address the
	/// two local stores, and the two old settings turn encryption off for the untagged old format.
	/// </summary>
	private			ES2Settings					m_memSettings;
	private			ES2Settings					m_prefSettings;
	private			ES2Settings					m_fileSettings;
	private			ES2Settings					m_oldfileSettings;
	private			ES2Settings					m_oldmemSettings;
	
	private			ISavedGames					m_savedGameInterface					= null;

	private			List<LoadDecisionData>		m_loadDecisionList						= null;
	
	private			bool						m_fetchedAllSavedGames					= false;
	private			bool						m_oldSavedGame							= false;	// true if game data was loaded from old save file format
	private			bool						m_firstSaveGame							= false;	// true if there was nothing found yet
	private			bool						m_loadingDone							= false;
	private			bool						m_loadingBackup							= false;
	private			bool						m_savingDone							= false;
	private			bool						m_backupPending							= false;	// true if a backup waits for the idle state
	
	/// <summary>
	/// Set by Load or LoadBackup and called once the states have chosen data, with that data or
	/// with null.
	/// </summary>
	private			Action<PersistentPlayerData>m_loadingFinished						= null;

	private			PersistentPlayerData		m_saveData								= null;
	private			PersistentPlayerData		m_newBackupData							= null;

	// support for corrupted savegames
	ES2Writer									m_es2Writer								= null;
	/// <summary>
	/// Kept as fields because the cloud upload is asynchronous: a writer must stay alive until its
	/// cloud callback disposes it. m_es2Writer serves normal and corrupted saves, m_es2BackupWriter
	/// serves backups.
	/// </summary>
	ES2Writer									m_es2BackupWriter						= null;

	public						FSM				Fsm 									{ get; set; }
	/// <summary>
	/// Milliseconds, because DateTime ticks are 100 ns and there are 10,000 per millisecond. Each
	/// save sets it to the current UTC time, and each load overwrites it with the stored value, or
	/// 0 when the tag is absent.
	/// </summary>
	public						long			TimeStamp 								{ get; set; }
	public						int				Version									{ get; private set; }
	public static				SaveGameManager	Instance
	{
		// Looks the component up in the scene the first time it is needed and caches it.
		get { return m_instance ?? (m_instance = FindObjectOfType<SaveGameManager>()); }
	}
	
	public static readonly int		STATE_FETCH_CLOUD			= GarneRa.utility.Enum.Init(0);
	public static readonly int		STATE_LOAD_CLOUD			= GarneRa.utility.Enum.Inc();
	public static readonly int		STATE_LOAD_LOCAL			= GarneRa.utility.Enum.Inc();
	public static readonly int		STATE_LOADBACKUP_CLOUD		= GarneRa.utility.Enum.Inc();
	public static readonly int		STATE_LOADBACKUP_LOCAL		= GarneRa.utility.Enum.Inc();
	public static readonly int		STATE_SAVING				= GarneRa.utility.Enum.Inc();
	public static readonly int		STATE_IDLE					= GarneRa.utility.Enum.Inc();

	#region public api

	/// <summary>
	/// Starts a full load. A busy machine answers null at once, which is the same value a very
	/// first start produces.
	/// </summary>
	public void Load([NotNull]Action<PersistentPlayerData> _loadingFinished)
	{
		if (Fsm.GetState() != STATE_IDLE)
		{
			_loadingFinished.Invoke(null);
			return;
		}

		// The decision list is reset before the flags, so every source starts with fresh data,
		// LoadOk false and Loaded false.
		ResetLoadData();

		m_fetchedAllSavedGames		= false;
		m_loadingDone				= false;
		m_loadingBackup				= false;
		m_oldSavedGame				= false;
		m_firstSaveGame				= false;
		m_loadingFinished			= _loadingFinished;

		Fsm.SetState(STATE_FETCH_CLOUD);
	}

	/// <summary>
	/// Skips the fetch and main-file states. m_fetchedAllSavedGames and m_loadingBackup are left
	/// untouched because the backup states never read them.
	/// </summary>
	public void LoadBackup([NotNull]Action<PersistentPlayerData> _loadingFinished)
	{
		if (Fsm.GetState() != STATE_IDLE)
		{
			_loadingFinished.Invoke(null);
			return;
		}

		ResetLoadData();

		m_loadingDone				= false;
		m_loadingFinished			= _loadingFinished;

		Fsm.SetState(STATE_LOADBACKUP_CLOUD);
	}

	/// <summary>
	/// The save is dropped without notice when the machine is busy; otherwise the data is held
	/// until StateSaving enters.
	/// </summary>
	public void Save(PersistentPlayerData _data)
	{
		if (Fsm.GetState() != STATE_IDLE)
			return;

		m_savingDone				= false;
		m_saveData					= _data;
		
		Fsm.SetState(STATE_SAVING);
	}

	private void ResetLoadData()
	{
		m_loadDecisionList		= new List<LoadDecisionData>();

		for (int i = 0; i < NUM_DATA; i++)
		{
			m_loadDecisionList.Add(new LoadDecisionData(i));
		}
	}

	/// <summary>
	/// Reads either the given bytes (the cloud copy) or the named entry in the store that _settings
	/// selects. It returns false when nothing is stored. Any exception is shown through ShowMessage
	/// and also yields false.
	/// </summary>
	private bool LoadWithTags(PersistentPlayerData _playerData, ES2Settings _settings, string _fileName, byte[] _data)
	{
		ES2Reader reader		= null;
		try
		{
			if (_data == null && !ES2.Exists(_fileName, _settings))
				return false;

			reader				= _data != null ? ES2Reader.Create(_data, _settings) : ES2Reader.Create(_fileName, _settings);
			TimeStamp			= DateTime.UtcNow.Ticks/10000L;

			Version				= reader.TagExists("Version") ? reader.Read<int>("Version") : 0;
			TimeStamp			= reader.TagExists("TimeStamp") ? reader.Read<long>("TimeStamp") : 0;

			bool success		= _playerData.LoadWithTags(reader);
			reader.Dispose();

			if (Debug.isDebugBuild)
			{
				string type		= "loading new save file from: ";
				if (_data != null)
				{
					type += "cloud";
				}
				else
				{
					if (_settings.saveLocation == ES2Settings.SaveLocation.PlayerPrefs)
						type += "playerprefs";
					else
						type += "file";
				}

				Debug.Log(type);
			}

			return success;
		}
		catch (Exception e)
		{
			if (reader != null)
				reader.Dispose();
			ShowMessage(e.Message);
		}

		return false;
	}

	/// <summary>
	/// Parses the old untagged layout in a fixed order: version int, timestamp long, then player
	/// data, using the unencrypted settings. m_oldSavedGame is set before parsing, so even a failed
	/// parse marks this load as old format.
	/// </summary>
	private bool LoadWithoutTags(PersistentPlayerData _playerData, byte[] _data)
	{
		ES2Reader reader		= null;
		try
		{
			if (_data == null && !ES2.Exists(OLD_SAVE_GAME_FILE, m_oldfileSettings))
				return false;

			m_oldSavedGame		= true;

			reader				= _data != null ? ES2Reader.Create(_data, m_oldmemSettings) : ES2Reader.Create(OLD_SAVE_GAME_FILE, m_oldfileSettings);
			Version				= reader.Read<int>();
			TimeStamp			= reader.Read<long>();

			bool success		= _playerData.Load(reader);
			reader.Dispose();

			string type			= "loading old save file from: ";
			type += _data != null ? "cloud" : "local";

			if (Debug.isDebugBuild)
				Debug.Log(type);

			return success;
		}
		catch (Exception e)
		{
			if (reader != null)
				reader.Dispose();
			ShowMessage(e.Message);
		}
		
		return false;
	}

	/// <summary>
	/// Marking Loaded lets LoadCloudDone fire, so the machine goes on to the local states with the
	/// cloud entry rejected.
	/// </summary>
	public void CloudDataFailedToLoad()
	{
		if (Debug.isDebugBuild)
			Debug.Log("load from cloud failed!");

		m_loadDecisionList[CLOUD_DATA].LoadOk			= false;
		m_loadDecisionList[CLOUD_DATA].Loaded			= true;
	}

	/// <summary>
	/// Empty or null bytes count as a failed load. The old file name selects the untagged parser.
	/// Loaded is set last, so the transition only sees the final LoadOk.
	/// </summary>
	public void CloudDataLoaded(string _fileName, byte[] _dataLoaded)
	{
		if (_dataLoaded == null || _dataLoaded.Length == 0)
		{
			m_loadDecisionList[CLOUD_DATA].LoadOk		= false;
		}
		else
		{
			if (_fileName == OLD_SAVE_GAME_FILE)
			{
				m_loadDecisionList[CLOUD_DATA].LoadOk	= LoadWithoutTags(m_loadDecisionList[CLOUD_DATA].Data, _dataLoaded);
			}
			else
			{
				m_loadDecisionList[CLOUD_DATA].LoadOk	= LoadWithTags(m_loadDecisionList[CLOUD_DATA].Data, m_memSettings, _fileName, _dataLoaded);
			}
		}

		if (Debug.isDebugBuild)
			Debug.Log("load from cloud:" + _fileName + " result: " + m_loadDecisionList[CLOUD_DATA].LoadOk);

		m_loadDecisionList[CLOUD_DATA].Loaded			= true;
	}

	/// <summary>
	/// Returns the raw bytes of the main save from its PlayerPrefs copy, or null when none is
	/// stored.
	/// </summary>
	public byte[] GetSaveFileData()
	{
		if (!ES2.Exists(SAVE_GAME_FILE, m_prefSettings))
			return null;

		ES2Reader reader	= ES2Reader.Create(SAVE_GAME_FILE, m_prefSettings);
		byte[] data			= reader.stream.ReadAllBytes();
		reader.Dispose();
		return data;
	}

	/// <summary>
	/// Deletes the main, backup and old saves from every store and shows a message for each
	/// deletion. It is refused while the machine is busy. Only stored copies are removed here.
	/// </summary>
	public bool StartNewSaveGame()
	{
		if (Fsm.GetState() != STATE_IDLE)
			return false;

		// delete all persisted data
		DeleteFile(OLD_SAVE_GAME_FILE, OLDFILE_DATA, true);
		DeleteFile(OLD_SAVE_GAME_FILE, CLOUD_DATA, true);

		DeleteFile(SAVE_GAME_FILE, CLOUD_DATA, true);
		DeleteFile(SAVE_GAME_FILE, PREFS_DATA, true);
		DeleteFile(SAVE_GAME_FILE, FILE_DATA, true);
		
		DeleteFile(BACKUP_SAVE_GAME_FILE, CLOUD_DATA, true);
		DeleteFile(BACKUP_SAVE_GAME_FILE, PREFS_DATA, true);
		DeleteFile(BACKUP_SAVE_GAME_FILE, FILE_DATA, true);

		return true;
	}

	/// <summary>
	/// _type selects the ES2 settings, and an unknown type returns silently. Cloud files go through
	/// the saved-game interface instead of ES2, so the memory settings chosen for that case are not
	/// used. Every outcome is logged.
	/// </summary>
	public void DeleteFile(string _fileName, int _type, bool _showMessage = true)
	{
		ES2Settings settings	= null;
		string		type		= string.Empty;

		switch (_type)
		{
			case CLOUD_DATA:
				settings	= m_memSettings;
				type		= "cloud";
				break;
			
			case PREFS_DATA:
				settings	= m_prefSettings;
				type		= "prefs";
				break;

			case FILE_DATA:
				settings	= m_fileSettings;
				type		= "file";
				break;

			case OLDFILE_DATA:
				settings	= m_oldfileSettings;
				type		= "old file";
				break;

			default:
				return;
		}

		string message;

		if (type != "cloud")
		{
			if (!ES2.Exists(_fileName, settings))
			{
				message = _fileName + " type:" + type + " not Found!";
				Debug.Log(message);
				if (_showMessage)
					ShowMessage(message);
				return;
			}
			else
			{
				message = _fileName + " type:" + type + " deleted!";
				ES2.Delete(_fileName, settings); 
				Debug.Log(message);
				if (_showMessage)
					ShowMessage(message);
			}
		}
		else
		{
			if (!m_savedGameInterface.FileExists(_fileName))
			{
				message = _fileName + " type:" + type + " not Found!";
				Debug.Log(message);
				if (_showMessage)
					ShowMessage(message);
				return;
			}

			m_savedGameInterface.DeleteFile(_fileName);
			message = _fileName + " type:" + type + " deleted!";
			Debug.Log(message);
			if (_showMessage)
				ShowMessage(message);
		}
	}
	
	/// <summary>
	/// Writes the Version tag, a fresh TimeStamp tag and then the player data, and commits the
	/// writer only when the player data succeeds. The writer comes back through ref so the caller
	/// can read its stream and dispose it later. It may already be assigned when an exception hits,
	/// which is why callers dispose it after a false result.
	/// </summary>
	private bool SaveWithTags(PersistentPlayerData _data, string _fileName, ES2Settings _settings, ref ES2Writer _writer)
	{
		try
		{
			_writer				= ES2Writer.Create(_fileName, _settings);

			bool success		= false;

			TimeStamp			= DateTime.UtcNow.Ticks/10000L;

			_writer.Write(SAVE_GAME_VERSION, "Version");
			_writer.Write(TimeStamp, "TimeStamp");

			success				= _data.SaveWithTags(_writer);

			if (success)
				_writer.Save(false);
			
			return success;
		}
		catch (Exception e)
		{
			ShowMessage(e.Message);
		}
		
		return false;
	}

	/// <summary>
	/// Same sequence as SaveWithTags, but the player data is written by SaveWithTagsCorrupted with
	/// the _corruptStars flag.
	/// </summary>
	private bool SaveWithTagsCorrupted(PersistentPlayerData _data, string _fileName, ES2Settings _settings, ref ES2Writer _writer, bool _corruptStars)
	{
		try
		{
			_writer				= ES2Writer.Create(_fileName, _settings);
			
			bool success		= false;

			TimeStamp			= DateTime.UtcNow.Ticks/10000L;
			
			_writer.Write(SAVE_GAME_VERSION, "Version");
			_writer.Write(TimeStamp, "TimeStamp");

			success				= _data.SaveWithTagsCorrupted(_writer, _corruptStars);

			if (success)
				_writer.Save(false);
			
			return success;
		}
		catch (Exception e)
		{
			ShowMessage(e.Message);
		}
		
		return false;
	}

	#endregion

	#region statemachine helpers

	/// <summary>
	/// _success is ignored. The flag only releases the two fetch transitions, and those then decide
	/// by the number of saved games available.
	/// </summary>
	public void FetchedAllSavedGames(bool _success)
	{
		m_fetchedAllSavedGames				= true;
	}

	/// <summary>
	/// Transitions: fetch goes to load cloud when saved games exist, otherwise to load local. Load
	/// cloud goes to load local once the cloud entry is Loaded. Load local goes to idle when done,
	/// or to backup cloud. Backup cloud goes to backup local, then idle. Saving goes to idle. The
	/// machine starts in idle.
	/// </summary>
	private void InitStateMachine()
	{
		Fsm						= new FSM("SaveGameManager");
		
		Fsm.AddState			(STATE_FETCH_CLOUD, StateFetchCloud, "Fetch Cloud");
		// Both fetch transitions require the fetch callback first, so the machine waits in this
		// state until it arrives.
		Fsm.AddTransition		(STATE_FETCH_CLOUD, FetchCloudSuccessful,	STATE_LOAD_CLOUD);
		Fsm.AddTransition		(STATE_FETCH_CLOUD, FetchCloudFailed,		STATE_LOAD_LOCAL);
		
		Fsm.AddState			(STATE_LOAD_CLOUD, StateLoadCloud, "Load Cloud");					
		Fsm.AddTransition		(STATE_LOAD_CLOUD, LoadCloudDone, STATE_LOAD_LOCAL);
																				
		Fsm.AddState			(STATE_LOAD_LOCAL, StateLoadLocal, "Load Local");						
		Fsm.AddTransition		(STATE_LOAD_LOCAL, LoadingDone, STATE_IDLE);
		Fsm.AddTransition		(STATE_LOAD_LOCAL, LoadingBackup, STATE_LOADBACKUP_CLOUD);
																				
		Fsm.AddState			(STATE_LOADBACKUP_CLOUD, StateLoadBackupCloud, "Load Backup Cloud");					
		// Reuses LoadCloudDone. This works only because ResetLoadData cleared Loaded before the
		// backup load started.
		Fsm.AddTransition		(STATE_LOADBACKUP_CLOUD, LoadCloudDone, STATE_LOADBACKUP_LOCAL);
																				
		Fsm.AddState			(STATE_LOADBACKUP_LOCAL, StateLoadBackupLocal, "Load Backup Local");						
		Fsm.AddTransition		(STATE_LOADBACKUP_LOCAL, LoadingDone, STATE_IDLE);
		
		Fsm.AddState			(STATE_SAVING, StateSaving, "Saving");
		Fsm.AddTransition		(STATE_SAVING, SavingDone, STATE_IDLE);
		
		Fsm.AddState			(STATE_IDLE, StateIdle, "Idle");
		
		Fsm.SetState			(STATE_IDLE);
	}
	
	/// <summary>
	/// On entering idle, a deferred backup starts as a backup load whose callback is SaveBackupAll.
	/// </summary>
	private void StateIdle(int _event)
	{
		switch (_event)
		{
			case FSM.ON_ENTER:
				if (m_backupPending)
				{
					m_backupPending		= false;
					LoadBackup(SaveBackupAll);
				}
				break;
		}
	}
	
	private void StateFetchCloud(int _event)
	{
		switch (_event)
		{
			case FSM.ON_ENTER:
				// The fetch is asynchronous; FetchedAllSavedGames sets the flag that the
				// transitions poll.
				m_savedGameInterface.FetchAllSavedGames(FetchedAllSavedGames);
				break;
		}
	}

	private void StateLoadCloud(int _event)
	{
		switch (_event)
		{
			case FSM.ON_ENTER:
				// The new-format cloud file is preferred over the old one. When neither exists,
				// the cloud entry fails at once and m_firstSaveGame becomes true. This is the only
				// place it is set; StateLoadLocal can only clear it. A fetch that finds no games
				// skips this state, so the flag stays false and a load with no valid data falls
				// through to the backups.
				if (m_savedGameInterface.FileExists(SAVE_GAME_FILE))
				{
					m_savedGameInterface.LoadGame(SAVE_GAME_FILE, CloudDataLoaded, 	CloudDataFailedToLoad);
				}
				else if (m_savedGameInterface.FileExists(OLD_SAVE_GAME_FILE))
				{
					m_savedGameInterface.LoadGame(OLD_SAVE_GAME_FILE, CloudDataLoaded, 	CloudDataFailedToLoad);
					m_oldSavedGame					= true;
				}
				else
				{
					CloudDataFailedToLoad();
					m_firstSaveGame					= true;
				}
				break;
		}
	}

	// everything is loaded now it's time to decide which data gets accepted
	private void StateLoadLocal(int _event)
	{
		switch (_event)
		{
			case FSM.ON_ENTER:

				// When the old local file exists, only the FILE_DATA entry is filled from it, and
				// the prefs entry stays LoadOk false.
				if (ES2.Exists(OLD_SAVE_GAME_FILE, m_oldfileSettings))
				{
					m_loadDecisionList[FILE_DATA].LoadOk	= LoadWithoutTags(m_loadDecisionList[FILE_DATA].Data, null);
				}
				else
				{
					m_loadDecisionList[PREFS_DATA].LoadOk	= LoadWithTags(m_loadDecisionList[PREFS_DATA].Data, m_prefSettings, SAVE_GAME_FILE, null);
					m_loadDecisionList[FILE_DATA].LoadOk	= LoadWithTags(m_loadDecisionList[FILE_DATA].Data, m_fileSettings, SAVE_GAME_FILE, null);
				}

				// this is the first time   =)
				m_firstSaveGame &= !	(m_loadDecisionList[PREFS_DATA].LoadOk || 
										m_loadDecisionList[FILE_DATA].LoadOk ||
										ES2.Exists(BACKUP_SAVE_GAME_FILE, m_fileSettings) ||
										ES2.Exists(BACKUP_SAVE_GAME_FILE, m_prefSettings) ||
										m_savedGameInterface.FileExists(BACKUP_SAVE_GAME_FILE)
									);
				
				// m_firstSaveGame survives only if the cloud had no save, neither local main save
				// loaded, and no backup exists in any of the three stores.
				if (Debug.isDebugBuild)
					Debug.Log("firstsaveGame:" + m_firstSaveGame);

				LoadDecisionData validData	= FindMostRecentAndValidSavedgame();
				if (validData == null)
				{
					if (m_firstSaveGame)
					{
						if (Debug.isDebugBuild)
							Debug.Log("Very First SaveGame! -> player just started");

						// there are no old savegames and that's the first time we call load ==> first time starting the game, or game only started once */
						m_loadingDone			= true;
						// m_loadingDone moves the machine to idle with no data, so the caller
						// starts a new game.
						m_loadingFinished(null);		// start new saveGame
					}
					else
					{
						// no data has been load because of cloud/device error, or whatever other reason
						if (Debug.isDebugBuild)
							Debug.Log("There were no valid savegames availabe! Trying to load backup now!");

						// A fresh list gives the backup states new entries with cloud Loaded
						// false, and m_loadingBackup takes the transition to backup cloud.
						ResetLoadData();
						m_loadingBackup		= true;
					}
				}
				else
				{
					if (Debug.isDebugBuild)
						Debug.Log("most recent data is:" + validData.DataType + " invalidCount: " + validData.Data.InvalidCount);

					bool backupExists		= ES2.Exists(BACKUP_SAVE_GAME_FILE, m_fileSettings)	||
											  ES2.Exists(BACKUP_SAVE_GAME_FILE, m_prefSettings)	||
											  m_savedGameInterface.FileExists(BACKUP_SAVE_GAME_FILE);

					// this should never happen, but just in case!
					if (validData.Data.NumStarsEarned == 0 && backupExists)
					{
						// Valid data with zero stars while a backup exists is handled like no
						// data, and the backup is loaded instead.
						ResetLoadData();
						m_loadingBackup		= true;
					}
					else
					{

						m_loadingFinished(validData.Data);
						m_loadingDone		= true;
						
						if (m_oldSavedGame)
						{
							if (Debug.isDebugBuild)
								Debug.Log("old savefiles are going to be deleted, new saves are created");
							
							// we want to delete the old savefile when it's save!
							SaveAll(validData.Data);

							// SaveAll is called outside STATE_SAVING, so its cloud callback sets
							// m_savingDone while the machine is elsewhere. The old copies are
							// deleted once the new local copies are written, without waiting for
							// the cloud upload.
							DeleteFile(OLD_SAVE_GAME_FILE, FILE_DATA, false);
							DeleteFile(OLD_SAVE_GAME_FILE, CLOUD_DATA, false);
						}
					}
				}
				break;
		}
	}

	private void StateLoadBackupCloud(int _event)
	{
		switch (_event)
		{
			case FSM.ON_ENTER:
				// Cleared on entry, so the backup-local transition to idle waits for
				// StateLoadBackupLocal whichever path led here.
				m_loadingDone			= false;
				if (m_savedGameInterface.FileExists(BACKUP_SAVE_GAME_FILE))
				{
					// The backup name is not the old file name, so CloudDataLoaded parses it with
					// tags.
					m_savedGameInterface.LoadGame(BACKUP_SAVE_GAME_FILE, CloudDataLoaded, 	CloudDataFailedToLoad);
				}
				else
				{
					CloudDataFailedToLoad();
				}
				break;
		}
	}
	
	// everything is loaded now it's time to decide which data gets accepted
	private void StateLoadBackupLocal(int _event)
	{
		switch (_event)
		{
			case FSM.ON_ENTER:
				
				// The cloud entry was filled by the previous state. Both local backups are read
				// here and judged by the same rule as the main saves.
				m_loadDecisionList[PREFS_DATA].LoadOk	= LoadWithTags(m_loadDecisionList[PREFS_DATA].Data, m_prefSettings, BACKUP_SAVE_GAME_FILE, null);
				m_loadDecisionList[FILE_DATA].LoadOk	= LoadWithTags(m_loadDecisionList[FILE_DATA].Data, m_fileSettings, BACKUP_SAVE_GAME_FILE, null);

				m_loadingDone							= true;

				LoadDecisionData validData				= FindMostRecentAndValidSavedgame();
				if (validData == null)
				{
					// no backup it's a new game!
					if (Debug.isDebugBuild)
						Debug.Log("There was no valid backup available, start a new savegame");
					m_loadingFinished(null);		// start new saveGame
				}
				else
				{
					m_loadingFinished(validData.Data);
				}
				break;
		}
	}

	public void SaveBackup(PersistentPlayerData _newData)
	{
		if (_newData == null)
			return;
		
		// A newer backup replaces one still pending, so only the latest data is written.
		m_newBackupData				= _newData;
		// A busy machine keeps the backup pending until it is idle again, so the backup is
		// still compared with the stored one before it is written.
		m_backupPending				= Fsm.GetState() != STATE_IDLE;
		if (!m_backupPending)
			LoadBackup(SaveBackupAll);
	}
	
	/// <summary>
	/// Callback of the backup load, which receives the stored backup or null. A stored backup with
	/// 40 stars and new data with 38 stars leaves the stored one in place; 40 against 40 overwrites
	/// it.
	/// </summary>
	private void SaveBackupAll(PersistentPlayerData _backupData)
	{
		// current backup contains more stars then this update, don't overwrite!
		if (_backupData != null) 
		{
			if (_backupData.NumStarsEarned > m_newBackupData.NumStarsEarned)
				return;
		}

		GachaManager.Instance.RandomizeCryptoKeys();
		// A writer still waiting for an earlier cloud backup has already handed on its bytes.
		if (m_es2BackupWriter != null)
			m_es2BackupWriter.Dispose();
		// 1. save backup as a file
		if (!SaveWithTags(m_newBackupData, BACKUP_SAVE_GAME_FILE, m_prefSettings, ref m_es2BackupWriter))
		{
			if (m_es2BackupWriter != null)
				m_es2BackupWriter.Dispose();
			m_es2BackupWriter		= null;

			m_es2BackupWriter		= null;

			return;
		}

		// The bytes serialized into PlayerPrefs are copied raw into the file store, so both local
		// copies are identical. The same stream is then read again for the cloud copy.
		ES2.SaveRaw(m_es2BackupWriter.stream.ReadAllBytes(), BACKUP_SAVE_GAME_FILE, m_fileSettings);

		// 2. save backup in cloud
		m_savedGameInterface.SaveBackup(BACKUP_SAVE_GAME_FILE, CloudBackupDataSaved, m_es2BackupWriter.stream.ReadAllBytes(), m_newBackupData.PlayTime);
	}
	
	/// <summary>
	/// SaveAll runs on entry. The machine leaves this state only when m_savingDone is set, either
	/// by CloudDataSaved or by the failure path in SaveAll.
	/// </summary>
	private void StateSaving(int _event)
	{
		switch (_event)
		{
			case FSM.ON_ENTER:
				SaveAll(m_saveData);
				break;
		}
	}

	/// <summary>
	/// With a fetch that found 3 games this returns true, and FetchCloudFailed returns false.
	/// </summary>
	private bool FetchCloudSuccessful()
	{
		return m_fetchedAllSavedGames && m_savedGameInterface.NumSavedGamesAvailable() > 0;
	}
	
	private bool FetchCloudFailed()
	{
		return m_fetchedAllSavedGames && m_savedGameInterface.NumSavedGamesAvailable() == 0;
	}

	private bool LoadCloudDone()
	{
		return m_loadDecisionList[CLOUD_DATA].Loaded;
	}

	private bool LoadingBackup()
	{
		return m_loadingBackup;
	}
	
	private bool LoadingDone()
	{
		return m_loadingDone;
	}
	
	private bool SavingDone()
	{
		return m_savingDone;
	} 

	/// <summary>
	/// Serializes once into PlayerPrefs, copies those bytes to the file and uploads them with the
	/// play time. When serialization fails, m_savingDone is set at once, no cloud save is attempted
	/// and the machine returns to idle.
	/// </summary>
	private void SaveAll(PersistentPlayerData _data)
	{
		GachaManager.Instance.RandomizeCryptoKeys();
		// 1. save file
		if (!SaveWithTags(_data, SAVE_GAME_FILE, m_prefSettings, ref m_es2Writer))
		{
			m_savingDone	= true;

			if (m_es2Writer != null)
				m_es2Writer.Dispose();
			m_es2Writer		= null;

			return;
		}

		ES2.SaveRaw(m_es2Writer.stream.ReadAllBytes(), SAVE_GAME_FILE, m_fileSettings);

		// 2, save in cloud
		m_savedGameInterface.SaveGame(SAVE_GAME_FILE, CloudDataSaved, m_es2Writer.stream.ReadAllBytes(), 
																	  _data.PlayTime);
	}

	/// <summary>
	/// Writes data through SaveWithTagsCorrupted into the one store that _type selects, ignoring
	/// the machine state. A local write disposes the writer at once. A cloud write hands the memory
	/// writer's bytes to the interface, and CloudDataSaveCorrupted disposes the writer afterwards.
	/// </summary>
	public void SaveCorrupted(PersistentPlayerData _data, string _fileName, int _type, bool _corruptStars)
	{
		ES2Settings settings	= null;
		string		type		= string.Empty;

		switch (_type)
		{
			case CLOUD_DATA:
				settings	= m_memSettings;
				type		= "cloud";
				break;
			
			case PREFS_DATA:
				settings	= m_prefSettings;
				type		= "prefs";
				break;

			case FILE_DATA:
				settings	= m_fileSettings;
				type		= "file";
				break;

			case OLDFILE_DATA:
				settings	= m_oldfileSettings;
				type		= "old file";
				break;

			default:
				return;
		}

		if (type != "cloud")
		{
			SaveWithTagsCorrupted(_data, _fileName, settings, ref m_es2Writer, _corruptStars);
			m_es2Writer.Dispose();
			m_es2Writer = null;
		}
		else
		{
			// 2, save in cloud
			SaveWithTagsCorrupted(_data, _fileName, settings, ref m_es2Writer, _corruptStars);
			m_savedGameInterface.SaveGame(_fileName, CloudDataSaveCorrupted, m_es2Writer.stream.ReadAllBytes(), 
					_data.PlayTime);
		}

		ShowMessage("game data is now currupted and save to " + _fileName + " Type:" + type);
	}

	#endregion

	#region cloud api

	/// <summary>
	/// Only releases the writer and leaves m_savingDone alone, so the state machine is not
	/// affected.
	/// </summary>
	private void CloudDataSaveCorrupted(bool _success)
	{
		if (Debug.isDebugBuild)
			Debug.Log(_success ? "corrupted save game was saved in cloud successfully" : "save game failed to save in cloud!");
		
		if (m_es2Writer != null)
			m_es2Writer.Dispose();
		m_es2Writer = null;
	}

	/// <summary>
	/// Success and failure both set m_savingDone, so a failed upload still returns the machine to
	/// idle; the local copies are already written by then.
	/// </summary>
	private void CloudDataSaved(bool _success)
	{
		if (Debug.isDebugBuild)
			Debug.Log(_success ? "save game was saved in cloud successfully" : "save game failed to save in cloud!");

		m_savingDone	= true;

		if (m_es2Writer != null)
			m_es2Writer.Dispose();
		m_es2Writer = null;
	}
	
	/// <summary>
	/// Backups do not pass through STATE_SAVING, so this callback only releases the backup writer.
	/// </summary>
	private void CloudBackupDataSaved(bool _success)
	{
		if (Debug.isDebugBuild)
			Debug.Log(_success ? "backup save game was saved in cloud successfully" : "backup save game failed to save in cloud!");
		
		if (m_es2BackupWriter != null)
			m_es2BackupWriter.Dispose();
		m_es2BackupWriter = null;
	}

	#endregion

	#region old save game parsers

	/// <summary>
	/// The first pass finds the highest star count among entries that loaded and have InvalidCount
	/// 0. The second pass collects the entries that match it. When no entry qualifies, maxValue
	/// stays int.MinValue, the second pass adds nothing and the result is null.
	/// </summary>
	private LoadDecisionData FindMostRecentAndValidSavedgame()
	{
		// get max value
		int maxValue		= int.MinValue;
		foreach (var data in m_loadDecisionList)
		{
			if (!data.LoadOk || data.Data.InvalidCount != 0)
				continue;

			if (data.Data.NumStarsEarned > maxValue)
				maxValue	= data.Data.NumStarsEarned;
		}

		List<LoadDecisionData> resultBestList	= new List<LoadDecisionData>();

		// is there a save data with max value that is valid?
		foreach (var data in m_loadDecisionList)
		{
			if (!data.LoadOk)
				continue;
			
			// Only the highest star count among the valid entries is considered. For example, cloud
			// 40 stars invalid and file 35 stars valid gives the file. Ties go to list order:
			// cloud, then prefs, then file.
			if (maxValue != data.Data.NumStarsEarned || data.Data.InvalidCount != 0)
				continue;

			resultBestList.Add(data);
		}
		
		if (resultBestList.Count > 0)
			return resultBestList[0];	// just take the first
		
		return null;
	}

	#endregion

	#region mono callbacks

	/// <summary>
	/// Each frame the state machine runs, and this is where the transition conditions are polled.
	/// </summary>
	private void Update()
	{
		Fsm.Update();
	}

	/// <summary>
	/// The machine is built first and left in idle. The iPhone player gets the GameCenterSavedGame
	/// component and every other platform gets GooglePlaySavedGame, added to this same GameObject.
	/// </summary>
	private void Awake()
	{
		InitStateMachine();

		m_memSettings					= new ES2Settings()	{ saveLocation = ES2Settings.SaveLocation.Memory };
		m_prefSettings					= new ES2Settings() { saveLocation = ES2Settings.SaveLocation.PlayerPrefs };
		m_fileSettings					= new ES2Settings()	{ saveLocation = ES2Settings.SaveLocation.File };

		m_oldfileSettings				= new ES2Settings() { saveLocation = ES2Settings.SaveLocation.File, encrypt = false };
		m_oldmemSettings				= new ES2Settings() { saveLocation = ES2Settings.SaveLocation.Memory, encrypt = false };

		if (Application.platform == RuntimePlatform.IPhonePlayer)
			m_savedGameInterface		= gameObject.AddComponent<GameCenterSavedGame>();
		else
			m_savedGameInterface		= gameObject.AddComponent<GooglePlaySavedGame>();
	}

	#endregion

	/// <summary>
	/// Every message, including success messages from DeleteFile, goes to the native dialog with
	/// the title Error unless another title is given.
	/// </summary>
	private void ShowMessage(string _message, string _title = "Error")
	{
		MNAndroidNative.showMessage(_title, _message);
	}

	public void AndroidDialogResultLoad(MNDialogResult _result)
	{
	}

}  /* class SaveGameManager */

} /* namespace */
