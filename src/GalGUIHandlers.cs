/*
 * Handles button clicks in the galaxy map scene by the name of the last hit object. These clicks
 * start or load missions, switch between sector and system views, open dialogs, and save before
 * returning to the main menu. Resetting the campaign first asks for confirmation and runs
 * ResetSector as the dialog's callback, which clears story progress for sector 1 and warps back to
 * its first system. Quitting saves sector and system state once and then ends the process
 * directly.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class GalGUIHandlers : MonoBehaviour {
    /// <summary>
    /// Static, so the flag is shared by all instances and OnApplicationQuit saves only once.
    /// </summary>
    private static bool appQuit = false;

	/// <summary>
	/// Only button 0 resets, and only when the current sector ID is 1; any other choice or sector
	/// leaves everything unchanged.
	/// </summary>
	private void ResetSector(int button) {
		if(button == 0) {
			if(SectorManager.ID == 1) {
                    // Calls SetInhibited(true) for each of the nine story systems, story_0 to
                    // story_8.
                    InhibitedManager.SetInhibited("story_0", true);
                    InhibitedManager.SetInhibited("story_1", true);
                    InhibitedManager.SetInhibited("story_2", true);
                    InhibitedManager.SetInhibited("story_3", true);
                    InhibitedManager.SetInhibited("story_4", true);
                    InhibitedManager.SetInhibited("story_5", true);
                    InhibitedManager.SetInhibited("story_6", true);
                    InhibitedManager.SetInhibited("story_7", true);
                    InhibitedManager.SetInhibited("story_8", true);

                    // Drops the stored stats of each mission in the sector by name, then writes
                    // them with SaveMissionStats before the artifact data is touched.
                    MissionStats.RemoveData("Tempus");
                    MissionStats.RemoveData("Carcere");
                    MissionStats.RemoveData("Telos");
                    MissionStats.RemoveData("Far York");
                    MissionStats.RemoveData("Starsync");

                    MissionStats.RemoveData("Ormos");
                    MissionStats.RemoveData("Seedet");
                    MissionStats.RemoveData("Jojo");
                    MissionStats.RemoveData("Flick");
                    MissionStats.RemoveData("Tiplex");
                    MissionStats.RemoveData("Lemal");
                    MissionStats.RemoveData("Defi");
                    MissionStats.RemoveData("Choix");
                    MissionStats.RemoveData("Ruine");
                    MissionStats.RemoveData("Chanson");
                    MissionStats.RemoveData("Mistet");
                    MissionStats.RemoveData("Crosslaw");
                    MissionStats.RemoveData("Vapen");
                    MissionStats.RemoveData("Krig");
                    MissionStats.RemoveData("Meso");
                    MissionStats.RemoveData("Otrav");
                    MissionStats.RemoveData("Farbor");
                    MissionStats.RemoveData("Arca");

                    SaveGameManager.SaveMissionStats();

                    // Same for artifact records, keyed by the shield keys on SystemManager; some
                    // systems have several keys, e.g. two for Seedet and three for Lemal.
                    ArtifactStats.RemoveData(SystemManager.Tempus_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Telos_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.FarYork_ShieldKey);

                    ArtifactStats.RemoveData(SystemManager.Jojo_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Ormos_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Seedet1_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Seedet2_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Flick_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Lemal1_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Lemal2_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Lemal3_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Choix_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Ruine_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Defi_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Mistet_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Crosslaw_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Otrav_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Meso_ShieldKey);
                    ArtifactStats.RemoveData(SystemManager.Krig_ShieldKey);
                    SaveGameManager.SaveArtifactStats();

                    // Deletes the .cw3 files in each story folder under the data directory; a
                    // folder or file that cannot be read or deleted is only logged.
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_0/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_1/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_2/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_3/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_4/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_5/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_6/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_7/");
                    DeleteCW3Files(FileManager.GetDataDir() + "/sectors/internal/1/story_8/");

				    // Warping happens last, after all stats are saved and files removed, and takes
				    // the ship to the first story system.
				    SystemManager.instance.ship.WarpToSystem("story_0"); 
            }
        }
	}

    /// <summary>
    /// Never throws. The outer catch covers a failing directory listing, such as a missing folder,
    /// and the inner one lets the loop continue past a file that cannot be deleted.
    /// </summary>
    private void DeleteCW3Files(string dir) {
        try {
            string[] allMaps = System.IO.Directory.GetFiles(dir, "*.cw3");
            foreach(string map in allMaps) {
                try {
                    System.IO.File.Delete(map);
                } catch(System.Exception e) {
                    Debug.Log(e.ToString());
                }
            }
        } catch (System.Exception e) {
            Debug.Log(e.ToString());
        }
    }

    public void OnClick() {

        if(UICamera.lastHit.transform.name == "ResetCampaignButton") {
            // Shows a confirmation message, and ResetSector receives the chosen button once the
            // player answers.
            InfoPanel.ShowInfoMessage("YOU ARE ABOUT TO RESET ALL PROGRESS IN THIS SECTOR.  ALL MISSION PROGRESS WILL BE LOST IF YOU CONTINUE!!! ALL SAVE GAMES FOR THESE MISSIONS WILL BE DELETED!!! ARE YOU ABSOLUTELY SURE YOU WANT TO CONTINUE?", -1, "Nuke 'em Rico!", "No way!", ResetSector);
        } else if(UICamera.lastHit.transform.name == "StartMissionButton") {
            SystemManager.instance.StartMission();
        } else if(UICamera.lastHit.transform.name == "ReplayPreludeButton") {
            Application.LoadLevel("Prelude");
        } else if(UICamera.lastHit.transform.name == "ShowScoresButton") {
            SystemManager.instance.showScores = true;
        } else if(UICamera.lastHit.transform.name == "LoadHUDExitButton") {
            NGUITools.SetActive(UberFind.Find("UI Root (2D)", "LoadHUD"), false);
        } else if(UICamera.lastHit.transform.name == "LoadSlotAutoButton") {
            // The load slots pass "auto" or a slot number as a string to LaunchMission, while the
            // restart button passes string.Empty instead.
            SystemManager.instance.LaunchMission("auto");
        } else if(UICamera.lastHit.transform.name == "LoadSlot0Button") {
            SystemManager.instance.LaunchMission("0");
        } else if(UICamera.lastHit.transform.name == "LoadSlot1Button") {
            SystemManager.instance.LaunchMission("1");
        } else if(UICamera.lastHit.transform.name == "LoadSlot2Button") {
            SystemManager.instance.LaunchMission("2");
        } else if(UICamera.lastHit.transform.name == "LoadSlot3Button") {
            SystemManager.instance.LaunchMission("3");
        } else if(UICamera.lastHit.transform.name == "LoadHUDRestartButton") {
            SystemManager.instance.LaunchMission(string.Empty);
        } else if(UICamera.lastHit.transform.name == "SectorButton") {
            // Opens the sector map with its sound and scrolls it to the current star, passing 1f
            // to ScrollToCurrentStar.
            GalManager.instance.ShowSector();
            AudioController.Play("GalaxyNavMapOpen");
            SectorManager.instance.ScrollToCurrentStar(1f);
        } else if(UICamera.lastHit.transform.name == "CloseSectorButton") {
            GalManager.instance.ShowSystem();
            AudioController.Play("GalaxyNavMapClose");
        } else if(UICamera.lastHit.transform.name == "ScrollCurrentStarButton") {
            SectorManager.instance.ScrollToCurrentStar(1f);
        } else if(UICamera.lastHit.transform.name == "LoadSnapshotButton") {
        } else if(UICamera.lastHit.transform.name == "MainMenuButton") {
            // Sector 999 also saves the sector; the system is saved in every case before the main
            // menu scene loads.
            if(SectorManager.ID == 999) {
                SaveGameManager.SaveSector();
            }
            SaveGameManager.SaveSystem();
            Application.LoadLevel("MainMenu");
        } else if(UICamera.lastHit.transform.name == "ArchivedTransmissions") {
            MessageDialogManager msgDialogMgr = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
            // The dialog opens only if there are messages, and it then starts at the first one.
            if(msgDialogMgr.messages.Count > 0) {
                msgDialogMgr.Show();
                msgDialogMgr.currentMessage = 0;
            }
        } else if(UICamera.lastHit.transform.name == "ExitGameButton") {
        } else if(UICamera.lastHit.transform.name == "ConversationButton") {
            GalManager.instance.SetMessageDialogManagerReference();
        } else if(UICamera.lastHit.transform.name == "WorldEditorButton") {
            GalManager.instance.showWorldEditorDialog = true;
		} else if(UICamera.lastHit.transform.name == "EditPlanetButton") {
			// Works only while the sector map is not active: the existing selection is cleared,
			// then the current system object is marked for editing.
			if(!SectorManager.instance.active) {
				GalManager.instance.ClearSelectedGalObjects();
				SystemManager.instance.currentGalObject.editSelected = true;
			}
        } else if(UICamera.lastHit.transform.name == "CloseSystemMessageButton") {
            UberFind.Find("UI Root (2D)", "SystemMessage").GetComponent<SystemMessage>().SetInactive();
        } else {
        }
    }

    /// <summary>
    /// Writes the settings immediately, so the checkbox state is stored without another save step.
    /// </summary>
    public void OnOrbitingPlanetsChecked(bool c) {
        GameSettings.orbitingPlanets = c;
        GameSettings.Write();
    }

    /// <summary>
    /// Stops all audio, waits 0.35 s, then loads the scene; it must be run with StartCoroutine,
    /// since calling it alone only creates the iterator.
    /// </summary>
    private System.Collections.IEnumerator LoadLevel(string level) {
        AudioController.StopAll(0.3f);
        yield return new WaitForSeconds(0.35f);
        Application.LoadLevel(level);
    }

    /// <summary>
    /// A second quit event returns at once because appQuit is already true, so the saves run once.
    /// </summary>
    private void OnApplicationQuit() {
        if(appQuit) {
            return;
        }
        appQuit = true; 
        SaveGameManager.SaveSector();
        SaveGameManager.SaveSystem();
        // Unity's own quit is cancelled and the process is killed right after the saves, so
        // nothing after Kill runs.
        Application.CancelQuit();
        Process currentProc = Process.GetCurrentProcess();
        currentProc.Kill();
    }
}
