using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Music and sound effect volumes (0..1) and the beat of the music, which the containers pulse
	/// to.
	/// </summary>
	public class AudioSystem : MonoBehaviour
	{
		public float	BeatsPerMinute	= 120f;

		private float	m_musicVolume	= 1f;
		private float	m_sfxVolume		= 1f;

		public static AudioSystem Instance { get; private set; }

		private void Awake()
		{
			Instance = this;
		}

		public void SetMusicVolume(float _volume)
		{
			m_musicVolume = Mathf.Clamp01(_volume);
		}

		public float GetMusicVolume()
		{
			return m_musicVolume;
		}

		public void SetSfxVolume(float _volume)
		{
			m_sfxVolume = Mathf.Clamp01(_volume);
		}

		public float GetSfxVolume()
		{
			return m_sfxVolume;
		}

		/// <summary>
		/// Seconds until the next beat, counted from the start of the game.
		/// </summary>
		public float getTimeToNextBeat()
		{
			float beat = 60f / BeatsPerMinute;
			return beat - Time.time % beat;
		}
	}
}
