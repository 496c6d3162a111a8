// Stands in for the Google Analytics v4 plugin: prints the events it is asked to log.
using System;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	private static GoogleAnalyticsV4 m_instance;

	/// <summary>
	/// The component in the scene; made on first use when the scene has none.
	/// </summary>
	public static GoogleAnalyticsV4 instance
	{
		get
		{
			if (!m_instance)
				m_instance = new GameObject("GoogleAnalyticsV4").AddComponent<GoogleAnalyticsV4>();
			return m_instance;
		}
	}

	private void Awake()
	{
		m_instance = this;
	}

	public void LogEvent(string _eventCategory, string _eventAction, string _eventLabel, long _value)
	{
		Console.WriteLine("[Analytics] LogEvent " + _eventCategory + " " + _eventAction + " " + _eventLabel + " " + _value);
	}
}
