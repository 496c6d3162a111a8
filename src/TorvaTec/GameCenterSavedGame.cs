/*
 * Wraps Game Center cloud saves from ISN_GameSaves behind ISavedGames. FetchAllSavedGames fills a
 * per-name cache and separates names that came back in several copies. LoadGame then loads either
 * the single cached save or the newest conflicting copy, and once the data arrives it asks
 * ISN_GameSaves to resolve the conflict with that data. Each asynchronous request subscribes a
 * handler to a static ISN_GameSaves event just before it is issued, and the handler unsubscribes
 * itself when called. SavingInProgress lets only one save run at a time, and Update clears it
 * after SAVE_TIMEOUT seconds if no result arrives. LoadGame, FileExists and NumSavedGamesAvailable
 * only see what the last fetch and conflict resolutions placed in the cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TorvaTec
{
	/// <summary>
	/// Caches fetched saves by name. Names with more than one copy are moved to m_savesConflicts,
	/// and a load of such a name settles it by keeping the newest copy.
	/// </summary>
	public class GameCenterSavedGame : MonoBehaviour, ISavedGames {

        /// <summary>
        /// Set by SaveGame; cleared by ActionGameSaveResult or by Update once the countdown runs
        /// out.
        /// </summary>
        public bool SavingInProgress { get; private set; }
        public bool LoadingInProgress { get; private set; }

        public bool ConnectedToCloud = false;

        /// <summary>
        /// Seconds that Update counts down in m_saveWaitTimeOut while a save is pending.
        /// </summary>
        public const float SAVE_TIMEOUT = 30f;
        private float m_saveWaitTimeOut;
        private bool m_saveAfterTimeOut;
        private string m_fileName;

		public void SaveGame(string _fileName,Action<bool> _savedDataCallback,byte[] _data,float _playTime){
            // Without a cloud connection the callback gets false at once and no request is sent.
            if (!Game.Instance.ConnectedToCloud)
            {
                _savedDataCallback(false);
                Debug.Log("SaveGame: Not connected to cloud!!");
                return;
            }

            if (SavingInProgress)
            {
                // A rejected second save gets no callback, but it restarts the countdown, pushing
                // back the moment Update gives up on the pending one.
                m_saveWaitTimeOut = SAVE_TIMEOUT;
                Debug.Log("Save still in progress - cannot save again!");
                return;
            }
            // The handler is attached before the request is issued, and ActionGameSaveResult
            // detaches it again.
            ISN_GameSaves.ActionGameSaved += ActionGameSaveResult;
            Debug.Log("Saving started");
            SavingInProgress = true;
            m_saveWaitTimeOut = SAVE_TIMEOUT;
            m_gameDataSaved = _savedDataCallback;
			m_fileName = _fileName;
			ISN_GameSaves.Instance.SaveGame (_data, _fileName);
		}

        /// <summary>
        /// Unlike SaveGame, this checks neither the cloud connection nor SavingInProgress, and it
        /// reports through m_backupDataSaved.
        /// </summary>
        public void SaveBackup(string _filename, Action<bool> _savedDataCallback, byte[] _data, float _playTime)
        {
            ISN_GameSaves.ActionGameSaved += ActionGameSaveResultBackup;
            m_backupDataSaved = _savedDataCallback;
            ISN_GameSaves.Instance.SaveGame(_data, _filename);
        }

        private void ActionGameSaveResultBackup(GK_SaveResult _result)
        {
            ISN_GameSaves.ActionGameSaved -= ActionGameSaveResultBackup;
            m_backupDataSaved(_result.IsSucceeded);
            Debug.Log("saved file in cloud with filename: " + m_fileName);
        }


		public void LoadGame(string _name,Action<string,byte[]> _loadDataCallback,Action _loadDataFailedCallback){

            // The early exits report to this call's own callback, so a pending load keeps its
            // callbacks.
            if (!Game.Instance.ConnectedToCloud)
            {
                Debug.Log("SaveGame: Not connected to cloud!!");
                _loadDataFailedCallback();
                return;
            }

            if (LoadingInProgress)
            {
                Debug.Log("Loading  in progress - cannot load again!");
                _loadDataFailedCallback();
                return;
            }

            LoadingInProgress = true;
            m_gameDataLoaded =  _loadDataCallback;
            m_gameDataLoadFailed = _loadDataFailedCallback;
            m_fileName = _name;

            // A non-null list means the fetch found several copies under this name.
            List<GK_SavedGame> conflict = GetCurrentConflict(_name);

            GK_SavedGame game;

            // While _name is in conflict, the newest of its copies is loaded.
            if (conflict != null)
            {
                game = GetNewestSaveGame(conflict);
            }
            else
            {
                // Outside m_savesConflicts each cached name holds a one-entry list, so index 0 is
                // its only save.
                game = m_gameSaves.ContainsKey(_name) ? m_gameSaves[_name][0] : null;
            }

			if(game != null){
				Debug.Log("Savegames fetched - Loading  data");
				// ActionGameSaveLoaded receives the data, clears LoadingInProgress and detaches
				// itself from this save object.
				game.ActionDataLoaded += ActionGameSaveLoaded;
				game.LoadData(); 
			} else {
				Debug.Log("Savegames fetched - no savegames found");
                m_gameDataLoadFailed();
			}
         }

        /// <summary>
        /// Name to saves; after CheckSavesForDuplicates every list left here has exactly one entry.
        /// </summary>
        private Dictionary<string,List<GK_SavedGame>> m_gameSaves = new Dictionary<string, List<GK_SavedGame>>();
        /// <summary>
        /// Names that came back in more than one copy, kept until ActionConflictResolved removes
        /// them.
        /// </summary>
        private Dictionary<string,List<GK_SavedGame>> m_savesConflicts = new Dictionary<string, List<GK_SavedGame>>();

        private Action<string, byte[]> m_gameDataLoaded;
        private Action m_gameDataLoadFailed;

        private Action<bool> m_gameDataSaved;
        private Action<bool> m_backupDataSaved;

        private Action<bool> m_fetchedAllSavedGames;

		public void FetchAllSavedGames(Action<bool> _fetchedAllSaveGames){
            
            if (!Game.Instance.ConnectedToCloud)
            {
                _fetchedAllSaveGames(false);
                return;
            }
            // Only the latest caller's callback is stored, and ActionAvailableGameSavesLoaded
            // calls it once with the fetch outcome.
            m_fetchedAllSavedGames = _fetchedAllSaveGames;
            ISN_GameSaves.ActionSavesFetched += ActionAvailableGameSavesLoaded;
            ISN_GameSaves.Instance.FetchSavedGames();
		}

		/// <summary>
		/// Find out whether a file with the specified filename exists.
		/// </summary>
		/// <param name="_fileName">The filename to look for.</param>
		public bool FileExists(string _fileName){
            if (!Game.Instance.ConnectedToCloud)
            {
                return false;
            }
            // Names currently in conflict are not keys of m_gameSaves, so they report false here.
            foreach (var game in m_gameSaves)
            {
                if (game.Key == _fileName)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="_name">The filename to delete.</param>
        public void DeleteFile(string _name)
        {
            if (!Game.Instance.ConnectedToCloud)
            {
                return;
            }
            // The name leaves the cache at once; the handler only unsubscribes.
            ISN_GameSaves.ActionSaveRemoved += SaveGameWasRemoved;
            ISN_GameSaves.Instance.DeleteSavedGame(_name);
            // The name leaves the cache before the delete result comes back, whatever that result
            // is.
            m_gameSaves.Remove(_name);
        }
		
		public int NumSavedGamesAvailable()
		{
			if (m_gameSaves == null)
			{
				return 0;
			}
			// Counts distinct names that are not in conflict.
			return m_gameSaves.Count;
		}

        private void SaveGameWasRemoved(GK_SaveRemoveResult _result)
        {
            ISN_GameSaves.ActionSaveRemoved -= SaveGameWasRemoved;
        }

        // Use this for initialization
        void Awake () {
            SavingInProgress = false;
            LoadingInProgress = false;
        }
		
		// Update is called once per frame
		void Update () {
            if (!SavingInProgress)
                return;
            m_saveWaitTimeOut -= Time.deltaTime;
            // When the countdown reaches zero the flag is cleared, so a later SaveGame is accepted
            // even if the platform never answered.
            if(m_saveWaitTimeOut <= 0f)
            {
                SavingInProgress = false;
                if (m_saveAfterTimeOut)
                {
                    m_saveAfterTimeOut = false;
                    SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
                }
            }
		}
        #region Load

        void ActionAvailableGameSavesLoaded(GK_FetchResult _result) {

            ISN_GameSaves.ActionSavesFetched -= ActionAvailableGameSavesLoaded;
            if(!_result.IsSucceeded){
                Debug.Log("Failed: "+_result.Error.Description + " with code " + _result.Error.Code);
                m_fetchedAllSavedGames(false);
                return;
            }
           // The cache is rebuilt from scratch, while m_savesConflicts is left as is, so a name
           // stays in conflict across fetches until it is resolved.
           m_gameSaves.Clear ();
			foreach(GK_SavedGame game in _result.SavedGames) {
                
				if(!m_gameSaves.ContainsKey(game.Name)){
					m_gameSaves.Add(game.Name, new List<GK_SavedGame>());
				}
				
				m_gameSaves[game.Name].Add(game);
			}

            CheckSavesForDuplicates();
            m_fetchedAllSavedGames(true);
        }

        void CheckSavesForDuplicates()
        {
            // Iterating a copy lets entries be removed from m_gameSaves, since removing from a
            // Dictionary while enumerating it throws.
            var tempGameSaves = new Dictionary<string, List<GK_SavedGame>>(m_gameSaves);

            foreach (KeyValuePair<string, List<GK_SavedGame>> pair in tempGameSaves)
            {
                if (pair.Value.Count > 1)
                {
                    // If the name is already in conflict, its earlier list is kept and the new
                    // copies are only dropped from m_gameSaves.
                    if (!m_savesConflicts.ContainsKey(pair.Key))
                    {
                        m_savesConflicts.Add(pair.Key, pair.Value);
                    }
                    m_gameSaves.Remove(pair.Key);
                }
            }
        }

        List<GK_SavedGame> GetCurrentConflict(string _name)
        {
            // Returns the conflict list of _name, or null when it has none.
            return m_savesConflicts.ContainsKey(_name) ? m_savesConflicts[_name] : null;
        }

        /// <summary>
        /// Keeps the copy with the latest ModificationDate: with dates t1 &lt; t2 it returns the t2
        /// copy, equal dates keep the first, and an empty list gives null.
        /// </summary>
        GK_SavedGame GetNewestSaveGame(List<GK_SavedGame> _conflict)
        {
            DateTime time = DateTime.MinValue;
            GK_SavedGame newestGameSave = null;

            foreach(GK_SavedGame game in _conflict)
            {
                if (game.ModificationDate > time)
                {
                    time = game.ModificationDate;
                    newestGameSave = game;
                }
            }
            return newestGameSave;
        }
		
		void ActionGameSaveLoaded(GK_SaveDataLoaded _result){
			
			// Cleared before the outcome is checked, so both failure and success free the flag for
			// the next load.
			LoadingInProgress = false;
			
			_result.SavedGame.ActionDataLoaded -= ActionGameSaveLoaded;
			
			if(_result.IsFailed) {
                m_gameDataLoadFailed();
                return;
			}

            List<GK_SavedGame> conflict = GetCurrentConflict(_result.SavedGame.Name);

            // The loaded, newest data is sent to resolve every copy, and the caller's callback
            // below runs at once without waiting for the resolution result.
            if (conflict != null)
            {
                ISN_GameSaves.ActionSavesResolved += ActionConflictResolved;
                ISN_GameSaves.Instance.ResolveConflictingSavedGames(conflict, _result.SavedGame.Data);
            }
            
            if (m_gameDataLoaded != null)
            {
                m_gameDataLoaded(m_fileName, _result.SavedGame.Data);
            }
			
		}


        void ActionGameSaveResult(GK_SaveResult _result) {
            SavingInProgress = false;
            ISN_GameSaves.ActionGameSaved -= ActionGameSaveResult;
            m_gameDataSaved(_result.IsSucceeded);
            Debug.Log("saved file in cloud with filename: " + m_fileName);
		}


        /// <summary>
        /// On success each returned save's name leaves m_savesConflicts and, unless the name is
        /// already cached, gets a one-entry list in m_gameSaves. On failure the name stays in
        /// conflict, so the next load again picks its newest copy.
        /// </summary>
        void ActionConflictResolved(GK_SavesResolveResult _result)
        {
            ISN_GameSaves.ActionSavesResolved -= ActionConflictResolved;
            if (_result.IsSucceeded)
            {
                Debug.Log("Conflict resolved");
                foreach(GK_SavedGame game in _result.SavedGames)
                {
                    m_savesConflicts.Remove(game.Name);
                    if (!m_gameSaves.ContainsKey(game.Name))
                    {
                        m_gameSaves.Add(game.Name, new List<GK_SavedGame>());
                        m_gameSaves[game.Name].Add(game);
                    }
                }
            } else {
                Debug.Log("Conflict resolve failed: " + _result.Error.Description);
            }
        }
        #endregion
    }
}
