// Stand-in of the ClockStone Audio Toolkit's AudioController: nothing is heard; what plays is kept as AudioObjects (id, category, volume, time) so it can be observed.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	/// <summary>The controller in the scene, set when it wakes.</summary>
	public static AudioController Instance;

	/// <summary>Kept across scene loads.</summary>
	public bool Persistent = true;

	/// <summary>
	/// The categories, one per entry, written "Name: id | id | ...". A sound whose id no category lists
	/// plays in no category.
	/// </summary>
	public string[] AudioCategories = new string[0];

	/// <summary>Global volume 0..1.</summary>
	public float Volume = 1f;

	private readonly Dictionary<string, string> itemCategory = new Dictionary<string, string>();
	private readonly Dictionary<string, float> categoryVolume = new Dictionary<string, float>();
	private readonly HashSet<string> pausedCategories = new HashSet<string>();
	private readonly List<AudioObject> playing = new List<AudioObject>();
	private AudioObject music;
	private string[] playlist = new string[0];
	private int playlistIndex = 0;

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Debug.LogWarning("More than one AudioController");
		}
		Instance = this;
		if (Persistent)
		{
			DontDestroyOnLoad(gameObject);
		}
		foreach (string entry in AudioCategories)
		{
			int colon = entry.IndexOf(':');
			string name = entry.Substring(0, colon).Trim();
			categoryVolume[name] = 1f;
			foreach (string id in entry.Substring(colon + 1).Split('|'))
			{
				if (id.Trim().Length > 0)
				{
					itemCategory[id.Trim()] = name;
				}
			}
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Sounds advance with game time. There are no clips, so a sound played once has no length and
	/// ends at the next update (telling its completelyPlayedDelegate); music plays until stopped.
	/// Stopped sounds fade out over their fade time; paused categories stand still.
	/// </summary>
	private void Update()
	{
		foreach (AudioObject ao in playing.ToArray())
		{
			if (IsCategoryPaused(ao.category))
			{
				continue;
			}
			ao.audioTime += Time.deltaTime;
			if (ao.stopping)
			{
				ao.fadeLeft -= Time.deltaTime;
				if (ao.fadeLeft <= 0f)
				{
					Remove(ao);
				}
			}
			else if (!ao.isMusic)
			{
				Remove(ao);
				if (ao.completelyPlayedDelegate != null)
				{
					ao.completelyPlayedDelegate(ao);
				}
			}
		}
	}

	private void Remove(AudioObject ao)
	{
		ao.playing = false;
		playing.Remove(ao);
		if (music == ao)
		{
			music = null;
		}
	}

	private static AudioController Get()
	{
		if (Instance == null)
		{
			Debug.LogWarning("No AudioController in the scene");
		}
		return Instance;
	}

	private AudioObject Begin(string audioID, bool isMusic)
	{
		string category;
		itemCategory.TryGetValue(audioID, out category);
		AudioObject ao = new AudioObject(audioID, category, isMusic);
		playing.Add(ao);
		return ao;
	}

	private void Stop(AudioObject ao, float fadeOut)
	{
		if (fadeOut <= 0f)
		{
			Remove(ao);
		}
		else if (!ao.stopping)
		{
			ao.stopping = true;
			ao.fadeLeft = fadeOut;
		}
	}

	/// <summary>Plays a sound once.</summary>
	public static AudioObject Play(string audioID)
	{
		AudioController ac = Get();
		return ac != null ? ac.Begin(audioID, false) : null;
	}

	/// <summary>Plays audioID as the music, in place of the music playing.</summary>
	public static AudioObject PlayMusic(string audioID)
	{
		AudioController ac = Get();
		if (ac == null)
		{
			return null;
		}
		if (ac.music != null)
		{
			ac.Stop(ac.music, 0f);
		}
		ac.music = ac.Begin(audioID, true);
		return ac.music;
	}

	public static void SetMusicPlaylist(string[] playlist)
	{
		AudioController ac = Get();
		if (ac != null)
		{
			ac.playlist = playlist ?? new string[0];
			ac.playlistIndex = 0;
		}
	}

	/// <summary>Plays the playlist's next track (its first after SetMusicPlaylist) as the music.</summary>
	public static AudioObject PlayMusicPlaylist()
	{
		AudioController ac = Get();
		if (ac == null || ac.playlist.Length == 0)
		{
			return null;
		}
		string id = ac.playlist[ac.playlistIndex % ac.playlist.Length];
		ac.playlistIndex = (ac.playlistIndex + 1) % ac.playlist.Length;
		return PlayMusic(id);
	}

	public static AudioObject GetCurrentMusic()
	{
		AudioController ac = Get();
		return ac != null ? ac.music : null;
	}

	/// <summary>Stops every sound, fading out over fadeOut seconds.</summary>
	public static void StopAll(float fadeOut)
	{
		AudioController ac = Get();
		if (ac != null)
		{
			foreach (AudioObject ao in ac.playing.ToArray())
			{
				ac.Stop(ao, fadeOut);
			}
		}
	}

	public static void PauseCategory(string categoryName, float fadeOut)
	{
		AudioController ac = Get();
		if (ac != null)
		{
			ac.pausedCategories.Add(categoryName);
		}
	}

	public static bool IsCategoryPaused(string categoryName)
	{
		return Instance != null && categoryName != null && Instance.pausedCategories.Contains(categoryName);
	}

	public static void SetCategoryVolume(string categoryName, float volume)
	{
		AudioController ac = Get();
		if (ac != null)
		{
			ac.categoryVolume[categoryName] = Mathf.Clamp01(volume);
		}
	}

	/// <summary>1 for no category or one never set.</summary>
	public static float GetCategoryVolume(string categoryName)
	{
		float v;
		if (Instance != null && categoryName != null && Instance.categoryVolume.TryGetValue(categoryName, out v))
		{
			return v;
		}
		return 1f;
	}

	public static void SetGlobalVolume(float volume)
	{
		AudioController ac = Get();
		if (ac != null)
		{
			ac.Volume = Mathf.Clamp01(volume);
		}
	}

	public static float GetGlobalVolume()
	{
		return Instance != null ? Instance.Volume : 1f;
	}

	public static bool IsPlaying(string audioID)
	{
		if (Instance != null)
		{
			foreach (AudioObject ao in Instance.playing)
			{
				if (ao.audioID == audioID)
				{
					return true;
				}
			}
		}
		return false;
	}

	public static AudioObject[] GetPlayingAudioObjects()
	{
		return Instance != null ? Instance.playing.ToArray() : new AudioObject[0];
	}
}
