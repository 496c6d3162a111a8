// Stands in for Master Audio (DarkTonic.MasterAudio): prints the sounds it is asked to play.
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		public static bool PlaySoundAndForget(string _sType, float _volumePercentage = 1f, float? _pitch = null, float _delaySoundTime = 0f, string _variationName = null)
		{
			Console.WriteLine("[MasterAudio] PlaySound " + _sType);
			return true;
		}

		/// <summary>
		/// Like PlaySoundAndForget; the result's ActingVariation can stop the sound.
		/// </summary>
		public static PlaySoundResult PlaySound(string _sType, float _volumePercentage = 1f, float? _pitch = null, float _delaySoundTime = 0f, string _variationName = null)
		{
			Console.WriteLine("[MasterAudio] PlaySound " + _sType);
			return new PlaySoundResult(new SoundGroupVariation { m_soundName = _sType });
		}
	}

	public class PlaySoundResult
	{
		internal PlaySoundResult(SoundGroupVariation _variation)
		{
			ActingVariation = _variation;
		}

		public SoundGroupVariation ActingVariation { get; private set; }
	}

	public class SoundGroupVariation : MonoBehaviour
	{
		internal string m_soundName;

		public void Stop(bool _stopEndDetection = false, bool _skipLinked = false)
		{
			Console.WriteLine("[MasterAudio] Stop " + m_soundName);
		}
	}
}
