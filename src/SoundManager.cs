/// <summary>
/// The game's volume control over the audio controller's two categories, "Music" and "SFX", and
/// its global volume. Music can be muted for a while (victory march) by MuteMusic and comes back
/// after as many UnmuteMusic calls; ResetCounts drops such pending mutes when a level starts.
/// </summary>
public class SoundManager
{
	public const string MUSIC_CATEGORY = "Music";
	public const string EFFECTS_CATEGORY = "SFX";

	static float musicVolume = 1f;
	static int musicMuteCount;

	public static void SetMusicVolume(float volume)
	{
		musicVolume = volume;
		ApplyMusicVolume();
	}

	public static void SetEffectsVolume(float volume)
	{
		AudioController.SetCategoryVolume(EFFECTS_CATEGORY, volume);
	}

	public static void MuteMusic()
	{
		musicMuteCount++;
		ApplyMusicVolume();
	}

	public static void UnmuteMusic()
	{
		if (musicMuteCount > 0)
		{
			musicMuteCount--;
		}
		ApplyMusicVolume();
	}

	public static void ResetCounts()
	{
		musicMuteCount = 0;
		ApplyMusicVolume();
	}

	public static void MuteAll()
	{
		AudioController.SetGlobalVolume(0f);
	}

	public static void UnmuteAll()
	{
		AudioController.SetGlobalVolume(1f);
	}

	static void ApplyMusicVolume()
	{
		AudioController.SetCategoryVolume(MUSIC_CATEGORY, musicMuteCount > 0 ? 0f : musicVolume);
	}
}
