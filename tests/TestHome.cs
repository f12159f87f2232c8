using System;
using System.IO;

/// <summary>
/// Points the game's folders at a fresh temporary folder: the app-data folder (settings, key)
/// through XDG_CONFIG_HOME, which Mono reads on every call, and the game data folder through the
/// custom data path setting, saved there (the documents folder is fixed at process start); the
/// stats kept in memory start empty.
/// </summary>
public static class TestHome
{
	public static string Dir { get; private set; }
	
	public static string Use()
	{
		// The previous test's folder goes, so a run leaves at most one behind.
		if(Dir != null)
		{
			try
			{
				Directory.Delete(Dir, true);
			}
			catch(Exception)
			{
			}
		}
		Dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
		GameSettings.Read();
		GameSettings.useCustomDataPath = true;
		GameSettings.customDataPath = Path.Combine(Dir, "documents");
		GameSettings.Write();
		// The stores read once per process start empty, as on a new machine.
		System.Xml.XmlDocument empty = new System.Xml.XmlDocument();
		MissionStats.ReadXML(empty);
		ArtifactStats.ReadXML(empty);
		InhibitedManager.ReadXML(empty);
		SystemStats.ReadXML(empty);
		DMDStats.ReadXML(empty);
		DMDNameCache.ReadXML(empty);
		return Dir;
	}
}
