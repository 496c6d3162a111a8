// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms: a sign-in service kept in
// memory. The local user is signed out at start; Authenticate signs in and calls back true. Reported
// achievement progress is kept and answered by LoadAchievements (while signed in). Not Unity API:
// Social.SignOut (for the Google Play stand-in). Requests are printed as "[Social] ...".
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> _callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
		bool completed { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		sealed class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> _callback)
			{
				Console.WriteLine("[Social] Authenticate");
				authenticated = true;
				_callback?.Invoke(true);
			}
		}

		sealed class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
		}

		static readonly LocalUser s_user = new LocalUser();
		static readonly Dictionary<string, double> s_progress = new Dictionary<string, double>();

		public static ILocalUser localUser { get { return s_user; } }

		public static void SignOut()
		{
			Console.WriteLine("[Social] SignOut");
			s_user.authenticated = false;
		}

		public static void ReportProgress(string _achievementId, double _progress, Action<bool> _callback)
		{
			Console.WriteLine("[Social] ReportProgress " + _achievementId + " " + _progress.ToString(CultureInfo.InvariantCulture));
			if (s_user.authenticated)
				s_progress[_achievementId] = Math.Max(_progress, s_progress.TryGetValue(_achievementId, out double p) ? p : 0.0);
			_callback?.Invoke(s_user.authenticated);
		}

		public static void LoadAchievements(Action<IAchievement[]> _callback)
		{
			var list = new List<IAchievement>();
			if (s_user.authenticated)
				foreach (KeyValuePair<string, double> pair in s_progress)
					list.Add(new Achievement { id = pair.Key, percentCompleted = pair.Value });
			_callback?.Invoke(list.ToArray());
		}

		public static void ShowAchievementsUI() { Console.WriteLine("[Social] ShowAchievementsUI"); }
		public static void ShowLeaderboardUI() { Console.WriteLine("[Social] ShowLeaderboardUI"); }

		internal static void Reset()
		{
			s_user.authenticated = false;
			s_progress.Clear();
		}
	}
}
