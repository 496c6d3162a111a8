// Stands in for the Google Play Games plugin's PlayGamesPlatform: the saved-game client and sign-out.
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform m_instance;

		private readonly ISavedGameClient m_savedGame = new CloudSavedGameClient();

		public static PlayGamesPlatform Instance
		{
			get { return m_instance ?? (m_instance = new PlayGamesPlatform()); }
		}

		public ISavedGameClient SavedGame
		{
			get { return m_savedGame; }
		}

		public void SignOut()
		{
			Social.SignOut();
		}
	}
}
