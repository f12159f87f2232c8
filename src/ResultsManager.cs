using UnityEngine;

/// <summary>
/// The Results scene after a won mission: the mission's title, its best score and time from
/// MissionStats (and the World Machine code of a generated mission), then on to the Gal scene, or
/// to the main menu when the mission was not played from a sector. A won mission that was to free
/// an inhibited system frees it here.
/// </summary>
public class ResultsManager : MonoBehaviour
{
	public static string missionGUID;
	public static string dmdCode;
	public static string missionTitle;
	
	void Start()
	{
		if(GameSpace.systemGUIDToUninhibit != null && MissionStats.IsMissionComplete(missionGUID))
		{
			InhibitedManager.SetInhibited(GameSpace.systemGUIDToUninhibit, false);
			GameSpace.systemGUIDToUninhibit = null;
		}
	}
	
	void OnGUI()
	{
		GUILayout.BeginArea(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 150, 400, 300), string.Empty, GUI.skin.box);
		GUILayout.Label("Mission Complete");
		GUILayout.Label(missionTitle != null ? missionTitle : missionGUID);
		MissionStats.MissionData data = MissionStats.GetData(missionGUID);
		if(data != null)
		{
			GUILayout.Label("Score: " + data.score);
			GUILayout.Label("Time: " + GameSpace.GetTimeString(data.completionTime / 30f));
		}
		if(dmdCode != null)
		{
			GUILayout.Label("Code: " + dmdCode);
		}
		if(GUILayout.Button("Continue"))
		{
			Continue();
		}
		GUILayout.EndArea();
	}
	
	public void Continue()
	{
		if(SectorManager.ID == -1)
		{
			Application.LoadLevel("MainMenu");
		}
		else
		{
			Application.LoadLevel("Gal");
		}
	}
}
