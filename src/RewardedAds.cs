using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Rewarded video ads. A reward is only given when the ad was watched to the end.
/// </summary>
public class RewardedAds : MonoBehaviour
{
	public static readonly Color	SUCCESS_COLOR	= new Color(0.3f, 0.8f, 0.3f, 1f);
	public static readonly Color	FAILED_COLOR	= new Color(0.85f, 0.2f, 0.2f, 1f);
	public const string				FAILED_TEXT		= "No video available right now, please try again later!";

	public static RewardedAds Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	public static string GetSuccessText()
	{
		return "Thanks for watching! You earned " + (int)GachaManager.PointsForWatchingAd + " Retron points.";
	}

	/// <summary>
	/// The ad service loads its videos by itself, so there is nothing to ask for in advance.
	/// </summary>
	public void CacheRewardedVideo()
	{
	}

	public bool AdsAvailable()
	{
		return Advertisement.IsReady();
	}

	/// <summary>
	/// Shows a video; the callback gets true only for a video watched to the end.
	/// </summary>
	public void ShowRewardedAd(Action<bool> _callback)
	{
		if (!AdsAvailable())
		{
			_callback(false);
			return;
		}

		Advertisement.Show(_callback);
	}
}
