// Stand-in of the ClockStone Audio Toolkit's AudioObject: one sound the AudioController plays (nothing is heard).
using UnityEngine;

public class AudioObject
{
	public delegate void AudioEventDelegate(AudioObject audioObject);

	/// <summary>Called when the sound has played to its end (not when it is stopped).</summary>
	public AudioEventDelegate completelyPlayedDelegate;

	public readonly string audioID;

	/// <summary>Category the sound belongs to, null for none.</summary>
	public readonly string category;

	/// <summary>Whether it plays as the music (until stopped) rather than once.</summary>
	public readonly bool isMusic;

	/// <summary>Seconds played.</summary>
	public float audioTime;

	internal bool stopping;
	internal float fadeLeft;
	internal bool playing = true;

	internal AudioObject(string audioID, string category, bool isMusic)
	{
		this.audioID = audioID;
		this.category = category;
		this.isMusic = isMusic;
	}

	public bool IsPlaying()
	{
		return playing;
	}

	/// <summary>Loudness heard: category volume times global volume.</summary>
	public float volume
	{
		get
		{
			return AudioController.GetCategoryVolume(category) * AudioController.GetGlobalVolume();
		}
	}
}
