/*
 * Handles the map editor's menu panel: presses on its buttons switch edit modes, apply terrain
 * themes and brightness, reset or clear the simulation, and save, load or finalize the map.
 * OnPress gets every press and picks the action by the name of the object that was hit; names it
 * doesn't know go on to HandleBuildButtons. The slider, checkbox and input callbacks write brush
 * settings and creeper bias straight into the terraform command center and the creeper simulation.
 * A static notify panel is shown by moving it to the origin, and Update hides it again once
 * terrain image generation has finished.
 */
using UnityEngine;
using System;
using System.IO;

public class TerraformMenuHandlers : MonoBehaviour 
{
	/// <summary>
	/// Static, so every instance shares one panel; it is visible at local x 0 and hidden at x
	/// -10000. Awake finds it once, and Unity's null check also sees a destroyed object as null, so
	/// it is found again after a scene reload.
	/// </summary>
	static GameObject notifyPanel;
	
	public void OnPress (bool isDown)
	{
		// Presses that hit no UI object are ignored.
		if (UICamera.lastHit.transform == null)
			return;
		
		// While the edit-map, texture-picker or resize dialog is open, presses on the menu are
		// ignored, so the dialog's own handlers get them alone.
		if(GameSpace.instance.commandCenter.terraformCommandCenter.editMapGUI.showingGUI)
		{
			return;
		}
		
		if(GameSpace.instance.commandCenter.terraformCommandCenter.texturePickerManager.showingGUI)
		{
			return;
		}
		
		if(GameSpace.instance.commandCenter.terraformCommandCenter.resizeMapManager.showingGUI)
		{
			return;
		}
		
		// Acts only when the button goes down; the release call does nothing.
		if(isDown)
		{
			// Each mode button sets the command center's edit mode and tints the panel background
			// to match the mode.
			if(UICamera.lastHit.transform.name == "TerrButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.TERRAIN; 
				// Color takes channels from 0 to 1, so the 0 to 255 values are divided by 255.
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)50 / 255, (float)45 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "UnitButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.UNIT;
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)40 / 255, (float)50 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "UnitSettingsButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.UNIT_SETTINGS;
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)40 / 255, (float)50 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "ScriptsButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.SCRIPTS;
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)40 / 255, (float)50 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "CustomImagesButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.CUSTOM_IMAGES;
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)50 / 255, (float)45 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "CustomSoundsButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.CUSTOM_SOUNDS;
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)50 / 255, (float)45 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "TerraFormConversationEditorButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.CONVERSATION_EDITOR; 
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)50 / 255, (float)45 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "TerraFormCustomCharactersButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.CUSTOM_CHARACTERS; 
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)50 / 255, (float)45 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "TechSettingsButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.TECH_SETTINGS; 
				UberFind.Find("TerraformPanel", "EditMapPanelBackground").GetComponent<UISprite>().color = new Color((float)40 / 255, (float)50 / 255, (float)40 / 255);
			}
			else if(UICamera.lastHit.transform.name == "TexturesButton")
			{
				// The chosen terrain images are refreshed before the texture picker mode is set,
				// so the picker opens with the current textures.
				GameSpace.instance.commandCenter.terraformCommandCenter.texturePickerManager.RefreshChosenTerrainImages();
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.TEXTURE_PICKER;
			}
			else if(UICamera.lastHit.transform.name == "ResizeMapButton")
			{
				GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.RESIZE_MAP;
			}
			else if(UICamera.lastHit.transform.name == "TerraFormExitButton")
			{
				// If the texture picker is still open on exit, its brightness inputs are applied
				// to the terrain before it closes.
				if(GameSpace.instance.texturePickerPanel.active)
				{
					UpdateTerrain();
					GameSpace.instance.texturePickerPanel.SetActiveRecursively(false);
				}
				GameSpace.instance.commandCenter.terraformCommandCenter.ClearSelectedUnits();
				GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
			}
			else if(UICamera.lastHit.transform.name == "SetThemeButton")
			{
				// Get the chosen theme.
				UIPopupList themeList = UberFind.Find("TerraformPanel", "ThemeList").GetComponent<UIPopupList>();
				// The list items are filled again from the theme names before the selection is
				// read.
				themeList.items =  new System.Collections.Generic.List<string>(Terrain.themeNames);
				
				string selection = themeList.selection;
                // IndexOf gives -1 when the selection is not a theme name; then nothing changes.
                int themeIndex = Array.IndexOf(Terrain.themeNames, selection);

                if (themeIndex != -1)
                {
                    int[] textures = Terrain.themeTextures[themeIndex];
                    int[] colors = Terrain.themeBrightness[themeIndex];
                    // Only the texture array is checked; the brightness array for the same theme
                    // is read at the same indices.
                    if (textures != null)
                    {
                        // Copies one brightness and one texture per terrain level, indices 0 to
                        // LEVELS - 1.
                        for (int n = 0; n < Terrain.LEVELS; n++)
                        {
                            GameSpace.instance.terrain.terrainBrightness[n] = colors[n];
                            GameSpace.instance.terrain.terrainTextures[n] = textures[n];
                        }
                        // Shows the notify panel before the refresh; Update hides it once
                        // imageGenerationPending is false.
                        notifyPanel.transform.localPosition = new Vector3(0, 0, 0);
                        GameSpace.instance.terrain.RefreshAllTerrain();
                    }
                }
			}
			else if(UICamera.lastHit.transform.name == "TexturePickerPanelCloseButton")
			{
				UpdateTerrain();
				GameSpace.instance.texturePickerPanel.SetActiveRecursively(false);
			}
			else if(UICamera.lastHit.transform.name == "TerrainTextureAtlas1")
			{
				GameObject atlas  = GameObject.Find("TerrainTextureAtlas1");
				// Offset in screen pixels of the touch from the atlas's screen position, using the
				// camera at index 1 in Camera.allCameras.
				Vector3 pos = new Vector3(UICamera.lastTouchPosition.x, UICamera.lastTouchPosition.y, 0.0f) - Camera.allCameras[1].WorldToScreenPoint(atlas.transform.position);
				// The atlas is a grid of 50-pixel cells, 8 per row; an offset of (120, 60) gives 2
				// + 1 * 8 = 10.
				int textureIndex = (int)(pos.x / 50) + (int)(pos.y / 50) * 8;
				
				GameObject currentTextureSelection  = GameObject.Find("CurrentTextureSelectionBox");
				CurrentTextureSelectionBoxScript ctss = (CurrentTextureSelectionBoxScript)currentTextureSelection.GetComponent("CurrentTextureSelectionBoxScript");
				ChosenTexture chosenTexture = ctss.GetChosenTexture();
				chosenTexture.selectedTexture = textureIndex;
			}
			else if(UICamera.lastHit.transform.name == "TerrainTextureAtlas2")
			{
				GameObject atlas  = GameObject.Find("TerrainTextureAtlas2");
				Vector3 pos = new Vector3(UICamera.lastTouchPosition.x, UICamera.lastTouchPosition.y, 0.0f) - Camera.allCameras[1].WorldToScreenPoint(atlas.transform.position);
				// Same grid as the first atlas, but its indices start at 64, so (120, 60) here
				// gives 74.
				int textureIndex = (int)(pos.x / 50) + (int)(pos.y / 50) * 8 + 64;
				
				GameObject currentTextureSelection  = GameObject.Find("CurrentTextureSelectionBox");
				CurrentTextureSelectionBoxScript ctss = (CurrentTextureSelectionBoxScript)currentTextureSelection.GetComponent("CurrentTextureSelectionBoxScript");
				ChosenTexture chosenTexture = ctss.GetChosenTexture();
				chosenTexture.selectedTexture = textureIndex;
			}
			else if(UICamera.lastHit.transform.name == "Atlas1TabButton")
			{
				GameObject atlas1  = GameObject.Find("TerrainTextureAtlas1");
				GameObject atlas2  = GameObject.Find("TerrainTextureAtlas2");
				atlas1.transform.localPosition = new Vector3(0, 0, 0);
				// Only one atlas shows at a time; the other is moved far off to x -10000 instead
				// of being disabled.
				atlas2.transform.localPosition = new Vector3(-10000, 0, 0);
				
				GameObject currentTextureSelection  = GameObject.Find("CurrentTextureSelectionBox");
				CurrentTextureSelectionBoxScript ctss = (CurrentTextureSelectionBoxScript)currentTextureSelection.GetComponent("CurrentTextureSelectionBoxScript");
				ctss.selectedTexture = ctss.selectedTexture;
			}
			else if(UICamera.lastHit.transform.name == "Atlas2TabButton")
			{
				GameObject atlas1  = GameObject.Find("TerrainTextureAtlas1");
				GameObject atlas2  = GameObject.Find("TerrainTextureAtlas2");
				atlas1.transform.localPosition = new Vector3(-10000, 0, 0);
				atlas2.transform.localPosition = new Vector3(0, 0, 0);
				
				GameObject currentTextureSelection  = GameObject.Find("CurrentTextureSelectionBox");
				CurrentTextureSelectionBoxScript ctss = (CurrentTextureSelectionBoxScript)currentTextureSelection.GetComponent("CurrentTextureSelectionBoxScript");
				ctss.selectedTexture = ctss.selectedTexture;
			}
			else if(UICamera.lastHit.transform.name == "TerraFormRefreshButton")
			{
				// Shows the notify panel while the terrain is rebuilt; Update hides it when image
				// generation ends.
				notifyPanel.transform.localPosition = new Vector3(0, 0, 0);
				// Make new texture atlasses so old ones can go if we are leaking them.
				GameSpace.instance.terrain.terrainImageMaker.textureAtlas = null;
				GameSpace.instance.terrain.terrainImageMaker.textureAtlas2 = null;
				// Post-processing runs before the full refresh, after both atlases are cleared.
				GameSpace.instance.terrain.PostProcessTerrain();
				GameSpace.instance.terrain.RefreshAllTerrain();
			}
			else if(UICamera.lastHit.transform.name == "TerraFormSaveButton")
			{
				// Saves to the save file of the current world editor directory and then confirms
				// with a message.
				SaveGameManager.SaveMission(FileManager.GetWorldEditorSaveFile(GameSpace.GetWorldEditorDir()), false);
				InfoPanel.ShowInfoMessage("Saved.");
			}
			else if(UICamera.lastHit.transform.name == "TerraFormLoadButton")
			{
				LoadWorldEditorFile(GameSpace.GetWorldEditorDir());
			}
			else if(UICamera.lastHit.transform.name == "TerraFormExportButton")
			{
				// The confirm dialog calls ExportCallback with the button pressed; nothing is
				// finalized until then.
				InfoPanel.ShowInfoMessage("Finalizing a map will create a copy of the map in your finalized list.  From there you can play, post scores, and optionally upload the mission to share with others.", -1, "OK", "Cancel", ExportCallback);
			}
			else if(UICamera.lastHit.transform.name == "DeleteAllCreeper")
			{
				GameSpace.instance.creeperSimulation.ClearAllCreeper();
				GameSpace.instance.creeperSimulation.Refresh();
			}
			else if(UICamera.lastHit.transform.name == "DeleteAllAC")
			{
				GameSpace.instance.creeperSimulation.ClearAllAntiCreeper();
				GameSpace.instance.creeperSimulation.Refresh();
			}
			else if(UICamera.lastHit.transform.name == "DeleteAllLiveDigitalis")
			{
				GameSpace.instance.digitalis.ClearAllLiveDigitalis();
				GameSpace.instance.digitalis.Refresh();
			}
			else if(UICamera.lastHit.transform.name == "ResetTime")
			{
				// Sets the update counter to zero and clears the built-up state of totems and
				// spore towers.
				GameSpace.instance.updateCount = 0;
				ResetUnits();
			}
			else if(UICamera.lastHit.transform.name == "EditingOverlayButton")
			{
				// The file browser opens in the editor directory; the chosen file and the window
				// closing go to EditingOverlayHandlers.
				UniFileBrowser.use.SetPath(GameSpace.GetWorldEditorDir());
			    UniFileBrowser.use.OpenFileWindow(EditingOverlayHandlers.OpenFile);
			    UniFileBrowser.use.SendWindowCloseMessage(EditingOverlayHandlers.FileWindowClosed);
			}
			else
			{
				// Any other name is treated as a possible build button.
				HandleBuildButtons(UICamera.lastHit.transform.name);
			}
		}
	}

    /// <summary>
    /// NGUI-style callback for the overlay alpha input; the last character is cut off before
    /// parsing, so "75%" gives 75 and then alpha 0.75.
    /// </summary>
    void OnEditingOverlayAlphaChange(string val)
    {
        float alpha = 100f;
        // If the rest does not parse as a float, the overlay alpha stays as it was.
        if (float.TryParse(val.Substring(0, val.Length - 1), out alpha))
        {
            alpha /= 100f;
            GameSpace.instance.editingOverlay.SetAlpha(alpha);
        }
    }

    void OnEditingOverlayCheckbox(bool val)
    {
        GameSpace.instance.editingOverlay.gameObject.SetActive(val);
    }

    /// <summary>
    /// Shows the display name of the unit for a build button by its object name; an unknown name
    /// leaves the label as it is.
    /// </summary>
    void HandleBuildButtons(string u)
	{
		UILabel unitToBuildLabel = UberFind.Find("UI Root (2D)", "UnitToBuildLabel").GetComponent<UILabel>();
		if(u == "BuildCollectorButton") { unitToBuildLabel.text = "Collector";}
		else if(u == "BuildRelayButton") { unitToBuildLabel.text = "Relay";}
		else if(u == "BuildReactorButton") { unitToBuildLabel.text = "Reactor";}
		else if(u == "BuildShieldButton") { unitToBuildLabel.text = "Shield";}
		else if(u == "BuildOreMineButton") { unitToBuildLabel.text = "Ore Mine";}
		else if(u == "BuildSiphonButton") { unitToBuildLabel.text = "Siphon";}
		else if(u == "BuildTerpButton") { unitToBuildLabel.text = "Terp";}
		else if(u == "BuildGuppyButton") { unitToBuildLabel.text = "Guppy";}
		else if(u == "BuildCannonButton") { unitToBuildLabel.text = "Pulse Cannon";}
		else if(u == "BuildMortarButton") { unitToBuildLabel.text = "Mortar";}
		else if(u == "BuildStraferButton") { unitToBuildLabel.text = "Strafer";}
		else if(u == "BuildBomberButton") { unitToBuildLabel.text = "Bomber";}
		else if(u == "BuildNullifierButton") { unitToBuildLabel.text = "Nullifier";}
		else if(u == "BuildBeamButton") { unitToBuildLabel.text = "Beam";}
		else if(u == "BuildSprayerButton") { unitToBuildLabel.text = "Sprayer";}
		else if(u == "BuildSniperButton") { unitToBuildLabel.text = "Sniper";}
		else if(u == "BuildForgeButton") { unitToBuildLabel.text = "Forge";}
		else if(u == "BuildBerthaButton") { unitToBuildLabel.text = "Bertha";}
		else if(u == "BuildThorButton") { unitToBuildLabel.text = "Thor";}
		else if(u == "BuildEmitterButton") { unitToBuildLabel.text = "Emitter";}
		else if(u == "BuildSporeTowerButton") { unitToBuildLabel.text = "Spore Tower";}
		else if(u == "BuildAirExclusionButton") { unitToBuildLabel.text = "Air Exclusion";}
		else if(u == "BuildRunnerNestButton") { unitToBuildLabel.text = "Runner Nest";}
		else if(u == "BuildInhibitorButton") { unitToBuildLabel.text = "Inhibitor";}
		else if(u == "BuildCoreButton") { unitToBuildLabel.text = "CRPLCore";}
		else if(u == "BuildAntiEmitterButton") { unitToBuildLabel.text = "AntiEmitter";}
		else if(u == "BuildTotemButton") { unitToBuildLabel.text = "Totem";}
		else if(u == "BuildOreDepositButton") { unitToBuildLabel.text = "Ore Deposit";}
		else if(u == "BuildResourcePackButton") { unitToBuildLabel.text = "Resource Pack";}
		else if(u == "BuildPowerZoneButton") { unitToBuildLabel.text = "Power Zone";}
		else if(u == "BuildTechArtifactButton") { unitToBuildLabel.text = "Tech Artifact";}
		else if(u == "BuildMessageArtifactButton") { unitToBuildLabel.text = "Message Artifact";}
		else if(u == "BuildShieldKeyButton") { unitToBuildLabel.text = "Shield Key";}
		else if(u == "BuildOrbitalWeaponButton") { unitToBuildLabel.text = "Orbital Weapon";}
	}
	
	/// <summary>
	/// Finds every object tagged UnitTag; totems lose their experience and spore towers their ammo,
	/// other units are left alone.
	/// </summary>
	void ResetUnits()
	{
		GameObject[] gameObjects  = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject gameObject in gameObjects)
		{
			UnitManager um = gameObject.GetComponent<UnitManager>();
			if(um is TotemManager)
			{
				(um as TotemManager).experience = 0;
			}
			else if(um is SporeTowerManager)
			{
				um.ammo = 0.0f;
			}
		}
	}
	
	/// <summary>
	/// Takes the last folder name of the editor directory as the map name; for a folder "MyMap" the
	/// result is the finalized dir + "MyMap/MyMap.cw3".
	/// </summary>
	string GetExportFile()
	{
		string fileMapNameWithoutPath = new DirectoryInfo(GameSpace.GetWorldEditorDir()).Name;
		string fileDir = FileManager.GetFinalizedDir() + fileMapNameWithoutPath + "/";
		// Makes sure the map's folder under the finalized directory exists; if it already does,
		// this changes nothing.
		Directory.CreateDirectory(fileDir);
		string fileName = fileDir + fileMapNameWithoutPath + ".cw3";
		return fileName;
	}
	
	/// <summary>
	/// Runs when the finalize dialog closes; button 0 is the first button, "OK", and any other
	/// button cancels.
	/// </summary>
	void ExportCallback(int buttonID)
	{
		if(buttonID == 0)
		{
			// The editor copy is saved first, with the flag set to true, before the counters and
			// units are reset below.
			SaveGameManager.SaveMission(FileManager.GetWorldEditorSaveFile(GameSpace.GetWorldEditorDir()), true);
			
			GameSettings.Read();
			GameSpace.instance.scriptManager.CompileAllScripts();
			GameSpace.instance.updateCount = 0;
			// Clears the secured count and score to -1 so the finalized copy starts with none
			// recorded.
			GameSpace.instance.securedUpdateCount = -1;
			GameSpace.instance.securedScore = -1;
			ResetUnits();
			
			string fileName = GetExportFile();
			
			// An existing finalized file is not overwritten until the player confirms in
			// ExportCallback2.
			if(File.Exists(fileName))
			{
				InfoPanel.ShowInfoMessage(string.Format("A finalized map with the name '{0}' already exists! Are you sure you want to overwrite?  All auto saves for this map will also be deleted!", fileName), -1, "OK", "Cancel", ExportCallback2);
			}
			else
			{
				SaveGameManager.SaveMission(fileName, false);
				TakeFinalizedScreenshot();
				InfoPanel.ShowInfoMessage("Finalized map created.");
				UnlockFinalizeAchievement();
			}
		}
	}
	
	void UnlockFinalizeAchievement()
	{
	}
	
	/// <summary>
	/// Runs on the overwrite dialog; on "OK" it deletes the map's auto saves and its "uploaded"
	/// file, then writes the finalized file and screenshot.
	/// </summary>
	void ExportCallback2(int buttonID)
	{
		if(buttonID == 0)
		{
			string fileName = GetExportFile();
			string fileDir = Path.GetDirectoryName(fileName);
			string fileNameNoExt = Path.GetFileNameWithoutExtension(fileName);
			
			// Each delete is guarded on its own so a missing or locked file does not stop the
			// others.
			try { File.Delete(fileDir + "/" + fileNameNoExt + "-auto.cw3"); } catch(Exception) {}
			try { File.Delete(fileDir + "/" + fileNameNoExt + "-0.cw3"); } catch(Exception) {}
			try { File.Delete(fileDir + "/" + fileNameNoExt + "-1.cw3"); } catch(Exception) {}
			try { File.Delete(fileDir + "/" + fileNameNoExt + "-2.cw3"); } catch(Exception) {}
			try { File.Delete(fileDir + "/" + fileNameNoExt + "-3.cw3"); } catch(Exception) {}
			try { File.Delete(fileDir + "/uploaded"); } catch(Exception) {}
			
			SaveGameManager.SaveMission(fileName, false);
			TakeFinalizedScreenshot();
			InfoPanel.ShowInfoMessage("Finalized map created.");
			UnlockFinalizeAchievement();
		}
	}
	
	/// <summary>
	/// Takes a screenshot for the finalized map without editor overlays and writes it as
	/// screenshot.jpg beside the finalized file.
	/// </summary>
	void TakeFinalizedScreenshot()
	{
		VectorLine crossHairs  = GameSpace.instance.terrain.crossHairs;
		VectorLine crossHairsBox  = GameSpace.instance.terrain.crossHairsBox;
		// The crosshair states are kept so they can be restored exactly after the capture.
		bool crossHairsVisible  = crossHairs.active;
		bool crossHairsBoxVisible = crossHairsBox.active;
		crossHairs.active = false;
		crossHairsBox.active = false;
		
		GameObject [] objects  = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject obj in objects)
		{
			UnitManager um = obj.GetComponent<UnitManager>();
			// Edit handles of CRPL towers are hidden for the capture and shown again right after
			// it.
			if(um is CRPLTowerManager)
			{
				(um as CRPLTowerManager).HideEditHandle();
			}
		}
		
		Texture2D screenShot = GameSpace.instance.GetScreenShotTexture(true);
		
		objects  = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject obj in objects)
		{
			UnitManager um = obj.GetComponent<UnitManager>();
			if(um is CRPLTowerManager)
			{
				(um as CRPLTowerManager).ShowEditHandle();
			}
		}
		
		crossHairs.active = crossHairsVisible;
		crossHairsBox.active = crossHairsBoxVisible;
	
		int newWidth;
		int newHeight;
		// The longer side is scaled to 512 with the aspect kept: 1920x1080 gives 512 by (int)(512
		// * 0.5625) = 288.
		if(screenShot.width > screenShot.height)
		{
			newWidth = 512;
			newHeight = (int)(512 * ((float)screenShot.height / (float)screenShot.width));
		}
		else
		{
			newWidth = (int)(512 * ((float)screenShot.width / (float)screenShot.height));
			newHeight = 512;
		}
				
		Texture2D resizedTexture = GameSpace.ResizeTexture(screenShot, newWidth, newHeight);
		// Encodes the resized image as a JPEG at quality 60.
		JPGEncoder jpgEncoder = new JPGEncoder(resizedTexture, 60);
		byte [] textureBytes  = jpgEncoder.GetBytes();
		// Both textures are destroyed right after encoding, since only the bytes are needed.
		UnityEngine.Object.DestroyImmediate(screenShot);
		UnityEngine.Object.DestroyImmediate(resizedTexture);
		
		string fileName = GetExportFile();
		string fileDir = Path.GetDirectoryName(fileName);
		File.WriteAllBytes(fileDir + "/screenshot.jpg", textureBytes);
	}

	/// <summary>
	/// Pauses the running game, prepares GameSpace to load the editor save file of the given
	/// directory, and reloads the Game scene.
	/// </summary>
	void LoadWorldEditorFile(string dirName)
	{
		if(GameSpace.instance != null)
			GameSpace.instance.paused = true;
		
		// Passes the directory both to find the save file and as the editor directory, and keeps
		// the map title that is waiting to be applied.
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetWorldEditorSaveFile(dirName), null, null, dirName, GameSpace.mapTitleToApply);
		Application.LoadLevel("Game");
	}

	/// <summary>
	/// Hides the cover panel, compiles all scripts and resets the update counter before saving the
	/// mission with the flag set to true.
	/// </summary>
	void SaveFile( string fileName )
	{
		UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;
		GameSpace.instance.coverPanelVisible = false;
		GameSpace.instance.scriptManager.CompileAllScripts();
		GameSpace.instance.updateCount = 0;
		SaveGameManager.SaveMission(fileName, true);
	}
	
	/// <summary>
	/// Hides the cover panel and clears its flag when the file window closes without a file.
	/// </summary>
	void FileWindowClosed()
	{
		UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;
		GameSpace.instance.coverPanelVisible = false;
	}
	
	public void Awake()
	{
		if(notifyPanel == null)
		{
			notifyPanel = UberFind.Find("TerraformPanel", "TerraformNotifyPanel");
		}
		
		// The theme list is filled on wake and its first theme is selected, so a theme is selected
		// from the start.
		UIPopupList themeList = UberFind.Find("TerraformPanel", "ThemeList").GetComponent<UIPopupList>();
		
		themeList.items = new System.Collections.Generic.List<string>(Terrain.themeNames);
		themeList.selection = themeList.items[0];
	}
	
	public void Update()
	{
		// Checks each frame: a visible notify panel is hidden once no terrain image generation is
		// pending.
		if(notifyPanel.transform.localPosition.x == 0 && !GameSpace.instance.terrain.imageGenerationPending)
		{
			notifyPanel.transform.localPosition = new Vector3(-10000, 0, 0);
		}
	}
	
	/// <summary>
	/// Runs on input in either force field and reads both fields again; text that won't parse as an
	/// integer sets that bias to 0.
	/// </summary>
	public void OnInput(string text) 
	{
		string horizontalForceValue = UberFind.Find("UI Root (2D)", "HorizontalForceInput").GetComponent<UIInput>().text;
		string verticalForceValue = UberFind.Find("UI Root (2D)", "VerticalForceInput").GetComponent<UIInput>().text;
		
		int hf = 0;
		int vf = 0;
		
		try { hf = int.Parse(horizontalForceValue);} catch(Exception) {}
		try { vf = int.Parse(verticalForceValue);} catch(Exception) {}
		
		GameSpace.instance.creeperSimulation.RIGHTBIAS = hf;
		GameSpace.instance.creeperSimulation.DOWNBIAS = vf;
	}
	
	/// <summary>
	/// Reads the brightness input for each terrain level; text that won't parse gives a brightness
	/// of 50, then the terrain is redrawn.
	/// </summary>
	void UpdateTerrain()
	{
		// input
		for(int n  = 0; n < Terrain.LEVELS; n ++)
		{
			GameObject input = GameObject.Find("BrightnessInput" + n);
			UIInput uii = (UIInput)input.GetComponent("UIInput");
			int brightness  = 50;
			try { brightness = int.Parse(uii.text); } catch(Exception) {}
			GameSpace.instance.terrain.terrainBrightness[n] = brightness;
		}

		GameSpace.instance.terrain.RefreshAllTerrain();
	}
	
	/// <summary>
	/// Fills the texture picker from the terrain: each level's brightness input and its chosen
	/// texture box.
	/// </summary>
	void UpdateTexturePickerPanel()
	{
		GameObject currentTextureSelection  = GameObject.Find("CurrentTextureSelectionBox");
		CurrentTextureSelectionBoxScript ctss = (CurrentTextureSelectionBoxScript)currentTextureSelection.GetComponent("CurrentTextureSelectionBoxScript");
		// The current selection is saved here and written back after the loop, so the selection
		// box ends with the value it had before.
		int tempCurrentSelection  = ctss.selectedTexture;
		
		for(int n  = 0; n < Terrain.LEVELS; n ++)
		{
			// input
			currentTextureSelection  = GameObject.Find("BrightnessInput" + n);
			UIInput uii = (UIInput)currentTextureSelection.GetComponent("UIInput");
			uii.text = GameSpace.instance.terrain.terrainBrightness[n].ToString();
			
			// box
			currentTextureSelection  = GameObject.Find("ChosenTexture" + n);
			ChosenTexture tempChosenTexture = (ChosenTexture)currentTextureSelection.GetComponent("ChosenTexture");
			tempChosenTexture.selectedTexture = GameSpace.instance.terrain.terrainTextures[n];
		}

		ctss.selectedTexture = tempCurrentSelection;
	}
	
	public void OnIncludeBorderCheckbox(bool c)
	{
		GameSpace.instance.borderVisible = c;
	}
	
	/// <summary>
	/// Only the checked state sets the shape; the uncheck call of the other shape box is ignored.
	/// </summary>
	public void OnBrushSquareCheckbox(bool c)
	{
		if(c) {GameSpace.instance.commandCenter.terraformCommandCenter.brushShape = TerraformCommandCenter.BrushShape.SQUARE;}
	}
	
	public void OnBrushRoundCheckbox(bool c)
	{
		if(c) GameSpace.instance.commandCenter.terraformCommandCenter.brushShape = TerraformCommandCenter.BrushShape.ROUND;
	}
	
	/// <summary>
	/// Each terrain paint checkbox works out the brush again from all the checkboxes, not from its
	/// own value.
	/// </summary>
	public void OnNormalTerrainCheckbox(bool c)
	{
		UpdateBrushHeight();
	}
	
	public void OnVoidTerrainCheckbox(bool c)
	{
		UpdateBrushHeight();
	}
	
	public void OnAddDigitalisCheckbox(bool c)
	{
		UpdateBrushHeight();
	}
	
	public void OnRemoveDigitalisCheckbox(bool c)
	{
		UpdateBrushHeight();
	}
	
	public void OnAddWallCheckbox(bool c)
	{
		UpdateBrushHeight();
	}
	
	public void OnRemoveWallCheckbox(bool c)
	{
		UpdateBrushHeight();
	}
	
	/// <summary>
	/// The slider has fixed stops: 0 gives size 1, about 0.25 gives 2, about 0.5 gives 3, about
	/// 0.75 gives 6; any other value, such as 1, gives 10.
	/// </summary>
	public void OnBrushSizeSliderChange(float val)
	{
		int brushSize  = 1;
		if(val == 0) brushSize = 1;
		else if(val > 0.2 && val < 0.3) brushSize = 2;
		else if(val > 0.45 && val < 0.55) brushSize = 3;
		else if(val > 0.7 && val < 0.8) brushSize = 6;
		else brushSize = 10;
		GameSpace.instance.commandCenter.terraformCommandCenter.brushSize = brushSize;
	}
	
	public void OnTerrainHeightSliderChange(float val)
	{
		UpdateBrushHeight();
	}
	
	/// <summary>
	/// The checkboxes are checked in a fixed order, and the first checked one decides the paint
	/// mode; void comes first and sets the height to Terrain.VOID.
	/// </summary>
	void UpdateBrushHeight()
	{
		if(UberFind.Find("UI Root (2D)", "VoidTerrainCheckbox").GetComponent<UICheckbox>().isChecked)
		{
			GameSpace.instance.commandCenter.terraformCommandCenter.brushTerrainHeight = Terrain.VOID;
			GameSpace.instance.commandCenter.terraformCommandCenter.paintMode = TerraformCommandCenter.PAINT_MODE.TERRAIN;
		}
		else if(UberFind.Find("UI Root (2D)", "AddDigitalisCheckbox").GetComponent<UICheckbox>().isChecked)
		{
			// Digitalis and wall modes do not paint height, so the brush height is set to 0.
			GameSpace.instance.commandCenter.terraformCommandCenter.brushTerrainHeight = 0;
			GameSpace.instance.commandCenter.terraformCommandCenter.paintMode = TerraformCommandCenter.PAINT_MODE.ADD_DIGITALIS;
		}
		else if(UberFind.Find("UI Root (2D)", "RemoveDigitalisCheckbox").GetComponent<UICheckbox>().isChecked)
		{
			GameSpace.instance.commandCenter.terraformCommandCenter.brushTerrainHeight = 0;
			GameSpace.instance.commandCenter.terraformCommandCenter.paintMode = TerraformCommandCenter.PAINT_MODE.REMOVE_DIGITALIS;
		}
		else if(UberFind.Find("UI Root (2D)", "AddWallCheckbox").GetComponent<UICheckbox>().isChecked)
		{
			GameSpace.instance.commandCenter.terraformCommandCenter.brushTerrainHeight = 0;
			GameSpace.instance.commandCenter.terraformCommandCenter.paintMode = TerraformCommandCenter.PAINT_MODE.ADD_WALL;
		}
		else if(UberFind.Find("UI Root (2D)", "RemoveWallCheckbox").GetComponent<UICheckbox>().isChecked)
		{
			GameSpace.instance.commandCenter.terraformCommandCenter.brushTerrainHeight = 0;
			GameSpace.instance.commandCenter.terraformCommandCenter.paintMode = TerraformCommandCenter.PAINT_MODE.REMOVE_WALL;
		}
		else
		{
			// Normal terrain takes its height from the slider, 0 to 1 times 9 and cut down to an
			// int: 0.5 gives 4, 1.0 gives 9.
			int th = (int)(UberFind.Find("UI Root (2D)", "TerrainHeightSlider").GetComponent<UISlider>().sliderValue * 9);
			GameSpace.instance.commandCenter.terraformCommandCenter.brushTerrainHeight = th;
			GameSpace.instance.commandCenter.terraformCommandCenter.paintMode = TerraformCommandCenter.PAINT_MODE.TERRAIN;
		}
	}
	
	/// <summary>
	/// Each time the panel is enabled its fields are filled from the current creeper bias and
	/// border setting, the reverse of OnInput.
	/// </summary>
	public void OnEnable()
	{
		string horizontalForceValue = GameSpace.instance.creeperSimulation.RIGHTBIAS.ToString();
		UberFind.Find("UI Root (2D)", "HorizontalForceInput").GetComponent<UIInput>().text = horizontalForceValue;
		string verticalForceValue = GameSpace.instance.creeperSimulation.DOWNBIAS.ToString();
		UberFind.Find("UI Root (2D)", "VerticalForceInput").GetComponent<UIInput>().text = verticalForceValue;
		UberFind.Find("UI Root (2D)", "IncludeBorderCheckbox").GetComponent<UICheckbox>().isChecked = GameSpace.instance.borderVisible;
	}
	
	public void OnBrightness0Submit()
	{
	}
	
	public void OnBrightness1Submit()
	{
	}
	
	public void OnBrightness2Submit()
	{
	}
	
	public void OnBrightness3Submit()
	{
	}
	
	public void OnBrightness4Submit()
	{
	}
	
	public void OnBrightness5Submit()
	{
	}
	
	public void OnBrightness6Submit()
	{
	}
	
	public void OnBrightness7Submit()
	{
	}
	
	public void OnBrightness8Submit()
	{
	}
	
	public void OnBrightness9Submit()
	{
	}
}
