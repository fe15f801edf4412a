// Stand-in for Dark Tonic's MasterAudio (DarkTonic.MasterAudio): no audio here; it records what would play and
// writes it to the log on a group's 1st, 10th, 100th... play, so footsteps do not flood the log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaySoundResult
	{
		public bool SoundPlayed;
		public bool SoundScheduled;
	}

	[Serializable]
	public class AudioEventGroup { }

	public class MasterAudio : MonoBehaviour
	{
		public static float MasterVolumeLevel = 1f;
		static readonly Dictionary<string, int> plays = new Dictionary<string, int>();

		static int PlayCount(string sType)
		{
			int n;
			return plays.TryGetValue(sType, out n) ? n : 0;
		}

		static PlaySoundResult Record(string sType, string where, float volume, string variationName, float delay)
		{
			int n = PlayCount(sType) + 1;
			plays[sType] = n;
			for (int p = 1; p <= n; p *= 10)
				if (p == n)
				{
					Debug.Log("[MasterAudio] play " + sType + (variationName != null ? "/" + variationName : "") + where + " volume " + volume * MasterVolumeLevel + (delay > 0f ? " after " + delay + "s" : "") + " (" + n + " plays)");
					break;
				}
			return new PlaySoundResult { SoundPlayed = delay <= 0f, SoundScheduled = delay > 0f };
		}

		/// <summary>
		/// The pitch argument is ignored here and in every overload, while the real MasterAudio
		/// plays the sound at that pitch.
		/// </summary>
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Record(sType, "", volumePercentage, variationName, delaySoundTime);
		}

		public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Record(sType, " at " + sourcePosition, volumePercentage, variationName, delaySoundTime);
		}

		public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return PlaySound3DAtVector3(sType, sourcePosition, volumePercentage, pitch, delaySoundTime, variationName) != null;
		}

		public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Record(sType, " at " + sourceTrans.name, volumePercentage, variationName, delaySoundTime) != null;
		}

		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Record(sType, " following " + sourceTrans.name, volumePercentage, variationName, delaySoundTime);
		}

		public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return PlaySound3DFollowTransform(sType, sourceTrans, volumePercentage, pitch, delaySoundTime, variationName) != null;
		}

		/// <summary>
		/// The body is empty in this stub, so nothing is stopped; the real MasterAudio stops that
		/// group's sounds playing on the given Transform.
		/// </summary>
		public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType) { }
	}
}
