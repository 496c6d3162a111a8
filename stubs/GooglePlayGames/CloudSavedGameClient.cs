// Stands in for the Play Games cloud: saved games kept as files in cloud/googleplay/ under Application.persistentDataPath,
// "<name>" holding the data and "<name>.meta" the description and played milliseconds. Callbacks run at once;
// every call fails with AuthenticationError while Social.localUser is signed out.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	internal sealed class CloudSavedGameClient : ISavedGameClient
	{
		private const string META = ".meta";

		private sealed class Metadata : ISavedGameMetadata
		{
			public bool IsOpen { get; set; }
			public string Filename { get; set; }
			public string Description { get; set; }
			public TimeSpan TotalTimePlayed { get; set; }
		}

		private static string Folder
		{
			get { return Path.Combine(Application.persistentDataPath, "cloud", "googleplay"); }
		}

		private static bool SignedIn
		{
			get { return Social.localUser != null && Social.localUser.authenticated; }
		}

		private static bool ValidName(string _filename)
		{
			return !string.IsNullOrEmpty(_filename) && _filename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !_filename.EndsWith(META);
		}

		private static Metadata ReadMetadata(string _filename, bool _open)
		{
			var metadata = new Metadata { IsOpen = _open, Filename = _filename, Description = string.Empty };
			string metaPath = Path.Combine(Folder, _filename + META);
			if (File.Exists(metaPath))
			{
				string[] lines = File.ReadAllLines(metaPath);
				if (lines.Length > 0)
					metadata.Description = lines[0];
				long milliseconds;
				if (lines.Length > 1 && long.TryParse(lines[1], out milliseconds))
					metadata.TotalTimePlayed = TimeSpan.FromMilliseconds(milliseconds);
			}
			return metadata;
		}

		/// <summary>
		/// This stub ignores _source and _resolutionStrategy; the Play Games client uses them to
		/// choose between cache and network and to settle conflicting copies.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string _filename, DataSource _source, ConflictResolutionStrategy _resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback)
		{
			if (!SignedIn)
			{
				_callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			if (!ValidName(_filename))
			{
				_callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}

			// One device has no conflicting copies; a name not saved yet opens empty.
			_callback(SavedGameRequestStatus.Success, ReadMetadata(_filename, true));
		}

		public void ReadBinaryData(ISavedGameMetadata _metadata, Action<SavedGameRequestStatus, byte[]> _completedCallback)
		{
			if (!SignedIn)
			{
				_completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			if (_metadata == null || !_metadata.IsOpen)
			{
				_completedCallback(SavedGameRequestStatus.BadInputError, null);
				return;
			}

			string path = Path.Combine(Folder, _metadata.Filename);
			_completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
		}

		/// <summary>
		/// Writes the data and closes _metadata; the callback gets the new, closed metadata.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata _metadata, SavedGameMetadataUpdate _updateForMetadata, byte[] _updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> _callback)
		{
			if (!SignedIn)
			{
				_callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			var opened = _metadata as Metadata;
			if (opened == null || !opened.IsOpen || _updatedBinaryData == null)
			{
				_callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}

			Metadata saved = ReadMetadata(opened.Filename, false);
			if (_updateForMetadata.m_description != null)
				saved.Description = _updateForMetadata.m_description;
			if (_updateForMetadata.m_playedTime.HasValue)
				saved.TotalTimePlayed = _updateForMetadata.m_playedTime.Value;

			Directory.CreateDirectory(Folder);
			File.WriteAllBytes(Path.Combine(Folder, saved.Filename), _updatedBinaryData);
			File.WriteAllLines(Path.Combine(Folder, saved.Filename + META), new[] { saved.Description.Replace('\n', ' '), ((long)saved.TotalTimePlayed.TotalMilliseconds).ToString() });

			opened.IsOpen = false;
			_callback(SavedGameRequestStatus.Success, saved);
		}

		/// <summary>
		/// _source is ignored here; in Play Games it chooses whether the list comes from the cache
		/// or the network.
		/// </summary>
		public void FetchAllSavedGames(DataSource _source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> _callback)
		{
			var list = new List<ISavedGameMetadata>();
			if (!SignedIn)
			{
				_callback(SavedGameRequestStatus.AuthenticationError, list);
				return;
			}

			if (Directory.Exists(Folder))
			{
				string[] files = Directory.GetFiles(Folder);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					string name = Path.GetFileName(file);
					if (!name.EndsWith(META))
						list.Add(ReadMetadata(name, false));
				}
			}
			_callback(SavedGameRequestStatus.Success, list);
		}

		public void Delete(ISavedGameMetadata _metadata)
		{
			if (!SignedIn || _metadata == null || !ValidName(_metadata.Filename))
				return;

			foreach (string path in new[] { Path.Combine(Folder, _metadata.Filename), Path.Combine(Folder, _metadata.Filename + META) })
			{
				if (File.Exists(path))
					File.Delete(path);
			}
		}
	}
}
