using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace TorvaTec
{
	/// <summary>
	/// The game's achievements (Data/Achievements.json names the GooglePlayResources constants)
	/// and their state on the game service.
	/// </summary>
	public class AchievementManager : MonoBehaviour
	{
		private class AchievementFile
		{
			public List<AchievementData>	Achievements;
		}

		public static AchievementManager	Instance			{ get; private set; }
		public List<AchievementData>		AchievementList		{ get; private set; }
		public bool							AchievementLoaded	{ get; private set; }

		private void Awake()
		{
			Instance			= this;
			AchievementList		= new List<AchievementData>();

			var file			= JsonUtility.FromJson<AchievementFile>(Resources.Load<TextAsset>("Data/Achievements").text);
			foreach (var achievement in file.Achievements)
			{
				FieldInfo constant	= typeof(GooglePlayResources).GetField(achievement.Key);
				if (constant == null)
				{
					Debug.LogError("unknown achievement constant: " + achievement.Key);
					continue;
				}

				achievement.Id		= (string)constant.GetValue(null);
				AchievementList.Add(achievement);
			}
		}

		/// <summary>
		/// Asks the service which achievements are completed. Needs a signed-in user.
		/// </summary>
		public void LoadAllAchievementsFromService()
		{
			if (!Social.localUser.authenticated)
				return;

			Social.LoadAchievements(OnAchievementsLoaded);
		}

		public void ShowAchievements()
		{
			Social.ShowAchievementsUI();
		}

		public void ShowLeaderBoard()
		{
			Social.ShowLeaderboardUI();
		}

		/// <summary>
		/// Forgets every achievement's state, as for a new game.
		/// </summary>
		public void ResetAllAchievements()
		{
			foreach (var achievement in AchievementList)
			{
				achievement.Completed	= false;
				achievement.Revealed	= false;
			}

			AchievementLoaded		= false;
		}

		/// <summary>
		/// Drops the state taken from the previous save (after a backup was restored) and asks the
		/// service again.
		/// </summary>
		public void RemoveSavedAchievements()
		{
			foreach (var achievement in AchievementList)
				achievement.Completed	= false;

			AchievementLoaded		= false;
			LoadAllAchievementsFromService();
		}

		/// <summary>
		/// Makes a hidden achievement visible on the service. Unknown ids are ignored.
		/// </summary>
		public void RevealAchievement(string _id)
		{
			AchievementData achievement = AchievementList.Find(a => a.Id == _id);
			if (achievement == null)
			{
				Debug.Log("RevealAchievement: unknown achievement " + _id);
				return;
			}

			if (achievement.Revealed || !Social.localUser.authenticated)
				return;

			// progress 0 reveals an achievement without unlocking it
			Social.ReportProgress(_id, 0.0, _success => { achievement.Revealed = _success; });
		}

		private void OnAchievementsLoaded(IAchievement[] _achievements)
		{
			foreach (var loaded in _achievements)
			{
				AchievementData achievement = AchievementList.Find(a => a.Id == loaded.id);
				if (achievement != null)
					achievement.Completed	= loaded.completed;
			}

			AchievementLoaded		= true;
		}
	}
}
