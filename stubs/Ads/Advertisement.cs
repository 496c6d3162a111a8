// Stands in for the Unity Ads SDK under RewardedAds: no ad is ready unless a test sets Advertisement.Ready itself.
using System;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		/// <summary>
		/// Set only by a test's own call; then an ad is ready and is watched to the end.
		/// </summary>
		public static bool Ready = false;

		public static bool IsReady()
		{
			return Ready;
		}

		/// <summary>
		/// Calls _finished at once: true when an ad was ready and watched, false otherwise.
		/// </summary>
		public static void Show(Action<bool> _finished)
		{
			Console.WriteLine("[Ads] Show " + (Ready ? "watched" : "no ad ready"));
			if (_finished != null)
				_finished(Ready);
		}
	}
}
