using UnityEngine;
using JetBrains.Annotations;

#region Enums
namespace TorvaTec {
	/// <summary>
	/// ACTIVE has the value 0, so a barrier state field that is never assigned reads as ACTIVE.
	/// </summary>
	public enum BarrierAnimationState {
		ACTIVE,
		NOT_ACTIVE
	}

	/// <summary>
	/// DESTORY_ABLE has the value 0 and is the default for an unassigned field of this type.
	/// </summary>
	public enum BarrierType {
		DESTORY_ABLE,
		TEMPORAL
	};

	/// <summary>
	/// This enum defines the possible play states for a node
	/// </summary>
	public enum NodeAnimationState {
		/// <summary>
		/// STARTING has the value 0, so an unset node state reads as STARTING rather than OFF.
		/// </summary>
		STARTING,
		LANDING,
		HARVESTING,
		OFF
	};
}
#endregion

#region Interfaces
namespace TorvaTec {
	/// <summary>
	/// Simple interface to handling saved games on a platform
	/// </summary>
	public interface ISavedGames{
		//method to save a file to the cloud
		void SaveGame(string _fileName, [NotNull] System.Action<bool> _savedDataCallback, byte[]_data, float _playTime);
		
		//method to save data to the local data
		void SaveBackup(string _filename, [NotNull] System.Action<bool> _savedDataCallback, byte[] _data, float _playTime);

		//method to load a game from the cloud
		void LoadGame(
			string _fileName, 
			[NotNull] System.Action<string, byte[]> _loadDataCallback, 
			[NotNull] System.Action _loadGameDataFailed);
		
		//method to fetch all saved games from the cloud
		void FetchAllSavedGames([NotNull] System.Action<bool> _fetchedAllSaveGames);
		
		//method to check if the file exists on the data
		bool FileExists(string _fileName);
		
		//method to delete a file from the cloud
		void DeleteFile(string _fileName);
		
		//method to get the number of saved games on the cloud
		int NumSavedGamesAvailable();
	}
}
#endregion
