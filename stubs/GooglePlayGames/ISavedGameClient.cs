// Stands in for the Google Play Games plugin's ISavedGameClient and ISavedGameMetadata.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string _filename, DataSource _source, ConflictResolutionStrategy _resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback);
		void ReadBinaryData(ISavedGameMetadata _metadata, Action<SavedGameRequestStatus, byte[]> _completedCallback);
		void CommitUpdate(ISavedGameMetadata _metadata, SavedGameMetadataUpdate _updateForMetadata, byte[] _updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback);
		void FetchAllSavedGames(DataSource _source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> _callback);
		void Delete(ISavedGameMetadata _metadata);
	}

	public interface ISavedGameMetadata
	{
		/// <summary>
		/// The plugin's interface also has Description and TotalTimePlayed.
		/// </summary>
		bool IsOpen { get; }
		string Filename { get; }
	}
}
