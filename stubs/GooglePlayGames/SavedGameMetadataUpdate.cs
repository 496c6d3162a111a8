// Stands in for the Google Play Games plugin's SavedGameMetadataUpdate and its Builder.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public struct SavedGameMetadataUpdate
	{
		internal string m_description;
		internal TimeSpan? m_playedTime;

		/// <summary>
		/// The plugin's Builder also has WithUpdatedPngCoverImage.
		/// </summary>
		public struct Builder
		{
			private string m_description;
			private TimeSpan? m_playedTime;

			public Builder WithUpdatedDescription(string _description)
			{
				m_description = _description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan _newPlayedTime)
			{
				m_playedTime = _newPlayedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { m_description = m_description, m_playedTime = m_playedTime };
			}
		}
	}
}
