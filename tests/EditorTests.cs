/*
 * Runs the map editor end to end: each test opens a fresh map with Edit and then works it only
 * through input, meaning NGUI presses and clicks, grid cells turned into screen points for the
 * mouse, keys, and queued IMGUI buttons and text. After that it checks the game's fields, files
 * and drawn controls. Every input helper runs at least one Engine frame after the input, so the
 * game's per-frame code has handled it before the next assert. The static gs is replaced after a
 * load or a resize builds a new scene, so unit references taken before that must be looked up
 * again.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// The map editor, from the Game scene in edit mode with the editor's own buttons, the
// mouse, keys and its IMGUI windows.
public class EditorTests : IDisposable
{
	/// <summary>
	/// Set by Edit, and set again by Load and the resize test to the newly launched game, because
	/// the old instance is left behind with the old scene.
	/// </summary>
	static GameSpace gs;

	/// <summary>
	/// Read through gs on every access, so after a reload it gives the new scene's command center.
	/// </summary>
	static TerraformCommandCenter Tcc
	{
		get { return gs.commandCenter.terraformCommandCenter; }
	}

	/// <summary>
	/// Reads the static width on every call, so after a resize it already gives the new width;
	/// Height's index depends on it.
	/// </summary>
	static int W
	{
		get { return GameSpace.GAMESPACE_WIDTH; }
	}

	/// <summary>
	/// xUnit makes a new instance for every test, so this reset runs before each test and Dispose
	/// resets again after it.
	/// </summary>
	public EditorTests()
	{
		Engine.Reset();
		TestHome.Use();
		InfoPanel.ClearQueuedMessages();
		CRPLInfoPanel.ClearQueuedMessages();
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	// A new map opened in the editor (world editor project "test"), the EditMapButton pressed.
	static void Edit(int w = 32, int h = 24)
	{
		// The assert stops the test early if the press did not switch the game into edit mode.
		gs = WorldTests.PlayNew(w, h);
		Press("EditMapButton");
		Assert.Equal(GameSpace.DISPLAY_MODE.EDITMAP, gs.displayMode);
	}

	// A press on an NGUI button, the mouse then leaving it.
	static void Press(string name, string panel = "UI Root (2D)")
	{
		// The press is asserted true with the button's name as the message, so a missing button
		// fails here; the release and hover-out follow so no button is left pressed or hovered for
		// the next input.
		GameObject button = UberFind.Find(panel, name);
		Assert.True(UICamera.Press(button, true), name);
		UICamera.Press(button, false);
		UICamera.Hover(button, false);
		Engine.Frames(2);
	}

	static void Click(string name)
	{
		Assert.True(UICamera.Click(UberFind.Find("UI Root (2D)", name)), name);
		UICamera.Hover(UICamera.hoveredObject, false);
		Engine.Frame();
	}

	static void Mouse(int x, int y)
	{
		// The cell goes to world coordinates through gs, then to a screen point through the main
		// camera; z is dropped before it becomes the mouse position.
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(gs.GetWorldX(x), gs.GetWorldY(y), 0));
		Input.SetMousePosition(new Vector3(p.x, p.y, 0));
		Engine.Frame();
	}

	static void LeftClick(int x, int y)
	{
		// Down and up fall in separate frames, so frame-based input sees both the press and the
		// release.
		Mouse(x, y);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	static void Key(KeyCode key)
	{
		// As with the mouse, the key is held for one frame and released in the next.
		Input.SetKey(key, true);
		Engine.Frame();
		Input.SetKey(key, false);
		Engine.Frame();
	}

	// An IMGUI button of the open window, pressed by its text.
	static void Gui(string text)
	{
		GUI.QueueButton(text);
		Engine.Frames(2);
	}

	static bool Drawn(string text)
	{
		// Matches either a control's text or its value, so labels and the contents of text fields
		// can both be checked.
		return GUI.Drawn.Any(c => c.text == text || c.value == text);
	}

	static int Height(int x, int y)
	{
		// Terrain is row-major: on a 32-wide map, cell (8,8) is index 8 + 8*32 = 264.
		return gs.terrain.terrain[x + y * W];
	}

	// In the unit tab: the unit of the build button placed with "b" at the cell.
	static UnitManager Build(string button, int x, int y)
	{
		// The press picks the unit to build and "b" places it at the cursor; First throws if
		// nothing undestroyed stands on that cell.
		Press(button);
		Mouse(x, y);
		Key(KeyCode.B);
		return UnityEngine.Object.FindObjectsOfType<UnitManager>().First(u => u.gameSpaceX == x && u.gameSpaceY == y && !u.destroyed);
	}

	// A double click on the cell selects (or deselects) the unit there.
	static void Select(int x, int y)
	{
		// Each call toggles the selection, so two calls in a row select and then deselect the
		// unit.
		Engine.Frames(10);
		LeftClick(x, y);
		LeftClick(x, y);
		Engine.Frames(10);
	}

	static string Script(string name, string source)
	{
		// The script is written into the current world editor project, and the write is asserted
		// to succeed.
		Assert.True(FileManager.CreateScript(GameSpace.GetWorldEditorDir(), name, source));
		return name;
	}

	static string Png(string name, int w, int h, Color c)
	{
		// Returns the full path so that UniFileBrowser.Choose can be handed the file.
		Texture2D tex = new Texture2D(w, h);
		tex.SetPixels(Enumerable.Repeat(c, w * h).ToArray());
		string file = Path.Combine(TestHome.Dir, name);
		File.WriteAllBytes(file, tex.EncodeToPNG());
		return file;
	}

	// The editor's Load: the saved file comes back in a new scene.
	static void Load()
	{
		// Waits at most 60 frames for GameSpace.instance to become a different object;
		// WorldTests.Launched is called even if it never changes.
		Press("TerraFormLoadButton");
		GameSpace old = gs;
		for (int i = 0; i < 60 && GameSpace.instance == old; i++)
		{
			Engine.Frame();
		}
		gs = WorldTests.Launched();
	}

	static XmlDocument Saved(string file)
	{
		// The save is read through SaveGameManager.ReadData rather than as raw bytes, then parsed
		// so nodes such as Height can be queried.
		XmlDocument doc = new XmlDocument();
		doc.Load(new MemoryStream(SaveGameManager.ReadData(file)));
		return doc;
	}

	[Fact]
	public void TerrainBrushPaintsItsSizeAndShapeAndVoid()
	{
		Edit();
		// The asserts tie the slider values to results: brush 0.5 paints size 3, height 1 paints
		// level 9, and height 0.5 later paints level 4.
		GameObject.Find("BrushSizeSlider").GetComponent<UISlider>().sliderValue = 0.5f;
		GameObject.Find("TerrainHeightSlider").GetComponent<UISlider>().sliderValue = 1f;
		LeftClick(10, 10);
		// Size 3 reaches two cells out: a 5x5 square of level 9.
		Assert.Equal(25, gs.terrain.terrain.Count(t => t == 9));
		// (8,8) and (12,12) are the square's corners at 10±2; (13,10) is three cells out and stays
		// 0.
		Assert.Equal(9, Height(8, 8));
		Assert.Equal(9, Height(12, 12));
		Assert.Equal(0, Height(13, 10));

		Click("BrushRoundCheckbox");
		Click("VoidTerrainCheckbox");
		LeftClick(20, 10);
		// Round: the cells at most two cells from the centre, corners left out.
		Assert.Equal(13, gs.terrain.terrain.Count(t => t == Terrain.VOID));
		Assert.Equal(Terrain.VOID, Height(22, 10));
		Assert.Equal(0, Height(22, 12));

		// At the map's corner the brush keeps to the map; size 1 is one cell.
		Click("NormalTerrainCheckbox");
		GameObject.Find("TerrainHeightSlider").GetComponent<UISlider>().sliderValue = 0.5f;
		LeftClick(0, 0);
		// The round brush is still on, so only its quarter on the map is painted: (0,0), (1,0),
		// (2,0), (0,1), (1,1) and (0,2), six cells; (1,2) is outside.
		Assert.Equal(6, gs.terrain.terrain.Count(t => t == 4));
		Assert.Equal(4, Height(0, 2));
		Assert.Equal(0, Height(1, 2));
		GameObject.Find("BrushSizeSlider").GetComponent<UISlider>().sliderValue = 0f;
		LeftClick(30, 20);
		// Size 0 paints one cell, so 6 + 1 = 7 cells hold level 4.
		Assert.Equal(7, gs.terrain.terrain.Count(t => t == 4));
		// The readout of the cell the cursor enters: its level shown one higher.
		Mouse(29, 20);
		Mouse(30, 20);
		Assert.Equal("M: 30,20  T: 5", UberFind.Find("UI Root (2D)", "CoordsLabel").GetComponent<UILabel>().text);
	}

	[Fact]
	public void BrushGrowsAndRemovesDigitalisAndWalls()
	{
		Edit();
		Click("AddDigitalisCheckbox");
		LeftClick(5, 5);
		// With the default brush size, a 3x3 square around (5,5) grows, covering columns 4 to 6.
		Assert.Equal(9, gs.digitalis.growthData.Count(g => g > 0));
		// Growing digitalis leaves the terrain level at 0.
		Assert.Equal(0, gs.terrain.terrain[5 + 5 * W]);
		Click("RemoveDigitalisCheckbox");
		LeftClick(6, 5);
		// The removal around (6,5) covers columns 5 to 7, so only column 4 of the first square is
		// left: 3 cells.
		Assert.Equal(3, gs.digitalis.growthData.Count(g => g > 0));
		Click("AddWallCheckbox");
		LeftClick(15, 15);
		// Walls use the same squares as digitalis: 9 cells around (15,15), then 3 left after
		// removing around (16,15).
		Assert.Equal(9, gs.terrain.walls.Count(v => v == 1000000));
		Click("RemoveWallCheckbox");
		LeftClick(16, 15);
		Assert.Equal(3, gs.terrain.walls.Count(v => v == 1000000));
	}

	[Fact]
	public void UnitsArePlacedSelectedDraggedClonedAndDeleted()
	{
		Edit();
		Press("UnitButton");
		Assert.Equal(TerraformCommandCenter.EDIT_MODE.UNIT, Tcc.editMode);
		UnitManager emitter = Build("BuildEmitterButton", 10, 10);
		Assert.IsType<EmitterManager>(emitter);
		Assert.Equal("Emitter", UberFind.Find("UI Root (2D)", "UnitToBuildLabel").GetComponent<UILabel>().text);

		Select(10, 10);
		Assert.Equal(new[] { emitter }, Tcc.selectedUnits);
		Assert.True(Drawn("Emitter at 10,10  (1 of 1)"));
		// The unit window edits what a clone copies.
		GUI.QueueText(1, "45");
		Engine.Frame();
		Assert.Equal(45, emitter.GetComponent<ProducerManager>().productionInterval);

		// Drag: press on the unit, move, release.
		Mouse(10, 10);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Mouse(14, 12);
		Input.SetMouseButton(0, false);
		Engine.Frame();
		Assert.Equal(14, emitter.gameSpaceX);
		Assert.Equal(12, emitter.gameSpaceY);

		// "c" clones the last selected unit under the cursor, with its settings.
		Select(14, 12);
		Assert.Empty(Tcc.selectedUnits);
		Mouse(4, 4);
		Key(KeyCode.C);
		EmitterManager clone = UnityEngine.Object.FindObjectsOfType<EmitterManager>().Single(e => e != emitter);
		Assert.Equal(4, clone.gameSpaceX);
		Assert.Equal(45, clone.GetComponent<ProducerManager>().productionInterval);

		// "x" deletes what lies under the cursor, only with nothing selected.
		Mouse(14, 12);
		Key(KeyCode.X);
		Assert.True(emitter.destroyed);
		Assert.False(clone.destroyed);
	}

	[Fact]
	public void ClonedArtifactKeepsItsType()
	{
		Edit();
		Press("UnitButton");
		ProspectorArtifactManager a = (ProspectorArtifactManager)Build("BuildOrbitalWeaponButton", 10, 10);
		// The last enum value is set straight on the unit; the clone must copy it and have ammo 0.
		ArtifactStats.ARTIFACT_TYPE other = Enum.GetValues(typeof(ArtifactStats.ARTIFACT_TYPE)).Cast<ArtifactStats.ARTIFACT_TYPE>().Last();
		a.artifactType = other;
		// Selected, then deselected, so the artifact is the last selected unit when "c" is
		// pressed.
		Select(10, 10);
		Select(10, 10);
		Mouse(20, 10);
		Key(KeyCode.C);
		ProspectorArtifactManager clone = UnityEngine.Object.FindObjectsOfType<ProspectorArtifactManager>().Single(u => u != a);
		Assert.Equal(other, clone.artifactType);
		Assert.Equal(0f, clone.ammo);
	}

	[Fact]
	public void ScriptTowerRunsItsScriptWithTheEditorsInputsAndClonesWithIt()
	{
		Edit();
		Press("CustomImagesButton");
		// Custom image slot 0 gets a 4x4 green image, which the script later uses.
		Gui("Load Custom0");
		Assert.True(UniFileBrowser.Choose(Png("img.png", 4, 4, Color.green)));
		Gui("Close");
		// Inputs $step (1) and $label ("hi"); each update adds step to total, once sets the MAIN
		// image to Custom0, and :GameLoaded sets total to 100.
		Script("Count.crpl", "$step:1\n$label:\"hi\"\n<-total <-step add ->total once \"MAIN\" \"Custom0\" SetImage endonce\n:GameLoaded\n100 ->total\n");
		Press("ScriptsButton");
		Gui("Compile All");
		Assert.True(Drawn("Count.crpl  OK"));
		Gui("Close");
		Engine.Frame();

		Press("UnitButton");
		CRPLTowerManager tower = (CRPLTowerManager)Build("BuildCoreButton", 10, 10);
		Select(10, 10);
		Gui("Add Count.crpl");
		CrplCore core = tower.GetCrplCores().Single();
		// Input vars come in declaration order: step, then label.
		Assert.Equal("1", core.GetInputVars()[0].Value.ToString());
		Assert.Equal("hi", core.GetInputVars()[1].Value.ToString());
		// The sixth field is the script's $step; "width" and "height" come after the tower's own.
		int field = GUI.Drawn.Where(c => c.kind == "TextField").ToList().FindIndex(c => c.value == "1");
		GUI.QueueText(field, "5");
		Engine.Frames(2);
		Assert.Equal(5, core.setInputVars["step"].AsInt());
		Gui("Close");
		Press("UnitButton");

		// Cloned with its script, the editor's input and its image.
		Select(10, 10);
		Mouse(20, 10);
		Key(KeyCode.C);
		CRPLTowerManager clone = UnityEngine.Object.FindObjectsOfType<CRPLTowerManager>().Single(t => t != tower);
		Assert.Equal("Count.crpl", clone.GetCrplCores().Single().scriptName);
		Assert.Equal(5, clone.GetCrplCores().Single().setInputVars["step"].AsInt());
		Assert.Equal("Default", clone.GetImages()["MAIN"].image);
		Assert.NotNull(clone.GetImages()["MAIN"].go.GetComponent<CustomImageManager>());

		// Played: the body runs each tick with step 5; a loaded game runs :GameLoaded.
		core.GameUpdate();
		core.GameUpdate();
		Assert.Equal(10, core.vars["total"].AsInt());
		Assert.Equal("Custom0", tower.GetImages()["MAIN"].image);
		Assert.Same(gs.customImages.GetImage(0), tower.GetImages()["MAIN"].go.GetComponent<MeshRenderer>().material.mainTexture);
		core.GameLoadedGameUpdate();
		Assert.Equal(100, core.vars["total"].AsInt());

		// Saved and loaded back with its custom image.
		Press("TerraFormSaveButton");
		Press("InfoCloseButton", "InfoPanel");
		Load();
		tower = UnityEngine.Object.FindObjectsOfType<CRPLTowerManager>().Single(t => t.gameSpaceX == 10);
		Texture2D image = (Texture2D)tower.GetImages()["MAIN"].go.GetComponent<MeshRenderer>().material.mainTexture;
		Assert.Equal(Color.green, image.GetPixel(0, 0));
	}

	[Fact]
	public void ScriptErrorsAndMissingScriptsAreReported()
	{
		Edit();
		Script("Bad.crpl", "if 1 2 add\nnosuchword\n@nowhere\n");
		// Bad.crpl is the only script in the project, and the call is expected to return 1.
		Assert.Equal(1, gs.scriptManager.CompileAllScripts());
		CrplCompiler.CachedCompile bad = gs.compileCache["Bad.crpl"];
		Assert.Contains("Bad.crpl line 2: Unknown command: nosuchword", bad.errors);
		Assert.Contains("Bad.crpl line 3: Function not defined: nowhere", bad.errors);
		Assert.Contains("Bad.crpl: if without endif", bad.errors);
		Assert.Contains(Engine.Log, l => l.Contains("CRPL compile error: Bad.crpl line 2"));

		Press("ScriptsButton");
		Engine.Frame();
		Assert.True(Drawn("Bad.crpl  ERRORS"));
		Assert.True(Drawn("   Bad.crpl: if without endif"));
		// Deleting it from the window takes the file away.
		Gui("Delete");
		Assert.Empty(FileManager.GetScripts(GameSpace.GetWorldEditorDir()));

		// A core whose script file does not exist fails to compile with one error; the GameUpdate
		// after it only has to not throw.
		CrplCore core = new CrplCore();
		core.scriptName = "Gone.crpl";
		Assert.False(core.Compile());
		Assert.Equal(new[] { "Gone.crpl: Script not found" }, core.errors);
		core.GameUpdate();
	}

	[Fact]
	public void ScriptsWindowCreatesAScriptAndUnitLimitsAreSet()
	{
		Edit();
		Press("ScriptsButton");
		// Text field 0 takes the new script's name, and Create adds ".crpl" to it.
		GUI.QueueText(0, "Mine");
		Gui("Create");
		Assert.True(File.Exists(FileManager.GetScriptsDir(GameSpace.GetWorldEditorDir()) + "Mine.crpl"));
		Assert.True(Drawn("Mine.crpl  (not compiled)"));
		Gui("Close");
		Assert.Equal(TerraformCommandCenter.EDIT_MODE.TERRAIN, Tcc.editMode);
		Engine.Frame();

		Press("UnitSettingsButton");
		Assert.True(Tcc.editMapGUI.showingGUI);
		// Text field 1 of the unit settings window sets the relay limit.
		GUI.QueueText(1, "2");
		Engine.Frame();
		Assert.Equal(2, UnitSettings.GetUnitLimit(UnitSettings.UNIT_RELAY));
		// While a window is up the editor's buttons do nothing.
		Press("TerrButton");
		Assert.Equal(TerraformCommandCenter.EDIT_MODE.UNIT_SETTINGS, Tcc.editMode);

		// Each pass first closes the window left open (unit settings on the first pass, then the
		// previous tab) before opening the next tab.
		foreach (string tab in new[] { "CustomSoundsButton", "TechSettingsButton" })
		{
			Gui("Close");
			Engine.Frame();
			Press(tab);
			// (the game's own "Clear" button sits on the bottom line)
			Assert.Equal(new[] { "Close" }, GUI.Drawn.Where(c => c.kind == "Button" && c.rect.y < Screen.height - 21).Select(c => c.text));
		}
	}

	[Fact]
	public void TexturePickerThemesAndCustomTextureSlot()
	{
		Edit();
		Press("TexturesButton");
		Assert.Equal(TerraformCommandCenter.EDIT_MODE.TEXTURE_PICKER, Tcc.editMode);
		// Level 2's box, then the palette's second texture (1), applied; its brightness typed.
		GUI.Control[] boxes = GUI.Drawn.Where(c => c.kind == "Button" && c.text == "").ToArray();
		GUI.QueueClick(boxes[1].rect.x + 4, boxes[1].rect.y + 4);
		Engine.Frame();
		GUI.QueueClick(boxes[11].rect.x + 4, boxes[11].rect.y + 4);
		Engine.Frame();
		// Field 1 is the brightness, stored for level 2 at index 1.
		GUI.QueueText(1, "80");
		Gui("APPLY IMAGE TO TERRAIN");
		Assert.Equal(1, gs.terrain.terrainTextures[1]);
		Assert.Equal(80, gs.terrain.terrainBrightness[1]);

		// A custom slot takes a 256x256 image into the third atlas; another size is refused.
		Gui("Pick");
		// A 256x256 image lands in the third atlas; the 64x64 one is refused, so pixel (10,10)
		// stays red.
		UniFileBrowser.Choose(Png("red.png", 256, 256, Color.red));
		Assert.Equal(Color.red, gs.terrain.terrainImageMaker.textureAtlas3.GetPixel(10, 10));
		Gui("Pick");
		UniFileBrowser.Choose(Png("small.png", 64, 64, Color.green));
		Assert.Equal(Color.red, gs.terrain.terrainImageMaker.textureAtlas3.GetPixel(10, 10));
		Gui("Close and Apply Changes");
		Assert.Equal(TerraformCommandCenter.EDIT_MODE.TERRAIN, Tcc.editMode);

		// A theme sets all ten levels; the refresh button rebuilds the terrain picture.
		int theme = Terrain.themeNames.Length - 1;
		UberFind.Find("UI Root (2D)", "ThemeList").GetComponent<UIPopupList>().selection = Terrain.themeNames[theme];
		Press("SetThemeButton");
		Assert.Equal(Terrain.themeTextures[theme].Take(10), gs.terrain.terrainTextures.Take(10));
		Assert.Equal(Terrain.themeBrightness[theme].Take(10), gs.terrain.terrainBrightness.Take(10));
		Press("TerraFormRefreshButton");
		// Thirty frames let the refresh finish; the notify panel is then expected at x -10000.
		Engine.Frames(30);
		Assert.False(gs.terrain.imageGenerationPending);
		Assert.Equal(-10000f, UberFind.Find("UI Root (2D)", "TerraformNotifyPanel").transform.localPosition.x);
	}

	[Fact]
	public void ResizeSavesAndReloadsShiftingAndClippingUnits()
	{
		Edit(32, 24);
		Press("UnitButton");
		// The emitter's world y is kept to compare after the resize.
		UnitManager kept = Build("BuildEmitterButton", 5, 5);
		float y = kept.coordY;
		// Row 22 lies outside the new height of 20, so this totem is the unit that gets clipped.
		Build("BuildTotemButton", 5, 22);
		Gui("Close");
		Press("ResizeMapButton");
		Assert.True(Tcc.resizeMapManager.showingGUI);
		// Text that does not parse keeps that side; a size out of 20-256 is clamped.
		GUI.QueueText(0, "wide");
		GUI.QueueText(1, "10");
		Engine.Frame();
		Gui("Apply");
		GameSpace old = gs;
		// Waits for the rebuilt scene the same way Load does.
		for (int i = 0; i < 60 && GameSpace.instance == old; i++)
		{
			Engine.Frame();
		}
		gs = WorldTests.Launched();
		Assert.Equal(32, W);
		Assert.Equal(20, GameSpace.GAMESPACE_HEIGHT);
		UnitManager[] units = UnityEngine.Object.FindObjectsOfType<UnitManager>().Where(u => !u.destroyed).ToArray();
		Assert.Equal(new[] { "Emitter" }, units.Select(u => u.gameObject.name));
		// Four rows fewer: the unit below the new edge is gone; the other keeps its cell, its world
		// y drops by 32.
		Assert.Equal(5, units[0].gameSpaceY);
		Assert.Equal(y - 32, units[0].coordY);
		// The saved world editor file records the clamped height.
		Assert.Equal("20", Saved(FileManager.GetWorldEditorSaveFile(GameSpace.GetWorldEditorDir())).SelectSingleNode("//Height").InnerText);
	}

	[Fact]
	public void CreeperControlsBiasBorderClearAndResetTime()
	{
		Edit();
		GameObject h = UberFind.Find("UI Root (2D)", "HorizontalForceInput");
		h.GetComponent<UIInput>().text = "3";
		// OnInput is sent by hand after the text is set.
		h.SendMessage("OnInput", "3", SendMessageOptions.RequireReceiver);
		UberFind.Find("UI Root (2D)", "VerticalForceInput").GetComponent<UIInput>().text = "x";
		h.SendMessage("OnInput", "x", SendMessageOptions.RequireReceiver);
		// "3" sets RIGHTBIAS; the unparsable "x" leaves DOWNBIAS at 0.
		Assert.Equal(3, gs.creeperSimulation.RIGHTBIAS);
		Assert.Equal(0, gs.creeperSimulation.DOWNBIAS);
		Click("IncludeBorderCheckbox");
		Assert.False(gs.borderVisible);

		// A positive amount is creeper and a negative one anti-creeper: DeleteAllCreeper must keep
		// the negatives, and DeleteAllAC clears them.
		gs.creeperSimulation.AddCreeper(3, 3, 5 * CreeperSimulation.CREEPER_UNIT);
		gs.creeperSimulation.AddCreeper(9, 9, -CreeperSimulation.CREEPER_UNIT);
		gs.digitalis.AddGrowthSpot(4, 4, false);
		gs.digitalis.live[4 + 4 * W] = 50;
		// A non-zero count, so that ResetTime has something to reset.
		gs.updateCount = 500;
		Press("DeleteAllCreeper");
		Assert.True(gs.creeperSimulation.creeper.All(c => c <= 0));
		Assert.Contains(gs.creeperSimulation.creeper, c => c < 0);
		Press("DeleteAllAC");
		Assert.True(gs.creeperSimulation.creeper.All(c => c == 0));
		Press("DeleteAllLiveDigitalis");
		Assert.True(gs.digitalis.live.All(v => v == 0));
		// Live digitalis is cleared, but the growth spot at (4,4) stays at 1.
		Assert.Equal(1, gs.digitalis.growthData[4 + 4 * W]);
		Press("ResetTime");
		Assert.Equal(0, gs.updateCount);
	}

	[Fact]
	public void SaveLoadAndFinalize()
	{
		Edit();
		GameObject.Find("TerrainHeightSlider").GetComponent<UISlider>().sliderValue = 1f;
		LeftClick(10, 10);
		string dir = GameSpace.GetWorldEditorDir();
		Press("TerraFormSaveButton");
		Assert.Equal("Saved.", UberFind.Find("InfoPanel", "InfoMessage").GetComponent<UILabel>().text);
		Assert.True(File.Exists(FileManager.GetWorldEditorSaveFile(dir)));
		Press("InfoCloseButton", "InfoPanel");

		// Load: the editor file comes back in a new scene, still in the editor.
		LeftClick(20, 10);
		Load();
		Assert.Equal(9, Height(10, 10));
		Assert.Equal(0, Height(20, 10));
		Assert.Equal(dir, GameSpace.GetWorldEditorDir());

		Press("EditMapButton");
		Press("TerraFormExportButton");
		Press("InfoOKButton", "InfoPanel");
		// The finalized map goes under the project name "test" and keeps Edit's default height of
		// 24.
		string final = FileManager.GetFinalizedDir() + "test/";
		Assert.True(File.Exists(final + "test.cw3"));
		Assert.Equal("24", Saved(final + "test.cw3").SelectSingleNode("//Height").InnerText);
		byte[] jpg = File.ReadAllBytes(final + "screenshot.jpg");
		// FF D8 is the start-of-image marker of a JPEG file.
		Assert.Equal(0xFF, jpg[0]);
		Assert.Equal(0xD8, jpg[1]);
		Assert.Equal("Finalized map created.", UberFind.Find("InfoPanel", "InfoMessage").GetComponent<UILabel>().text);
	}

	[Fact]
	public void EditingOverlayImageWithAlpha()
	{
		Edit();
		Press("EditingOverlayButton");
		Assert.True(UniFileBrowser.Choose(Png("plan.png", 64, 32, Color.green)));
		Mesh mesh = gs.editingOverlay.GetComponent<MeshFilter>().mesh;
		// Vertex 2 sits at the image's size in pixels, so the overlay is 64 by 32 world units.
		Assert.Equal(new Vector3(64, 32, 0), mesh.vertices[2]);
		Assert.Equal(64, gs.editingOverlay.material.mainTexture.width);
		UberFind.Find("UI Root (2D)", "EditingOverlayAlpha").GetComponent<UIPopupList>().selection = "25%";
		// The 25% choice becomes the alpha of the mesh's vertex colours.
		Assert.Equal(0.25f, mesh.colors[0].a);
		Click("EditingOverlayCheckbox");
		Assert.False(gs.editingOverlay.gameObject.activeSelf);
	}

	[Fact]
	public void CustomImagesAreLoadedSavedAndExported()
	{
		Edit();
		Press("CustomImagesButton");
		Gui("Load Custom3");
		string notImage = Path.Combine(TestHome.Dir, "notes.txt");
		File.WriteAllText(notImage, "text");
		// Choose accepts the text file; the refusal shows up as a drawn message after the next
		// frame.
		Assert.True(UniFileBrowser.Choose(notImage));
		Engine.Frame();
		Assert.True(Drawn("notes.txt is not an image."));
		Gui("Load Custom3");
		Assert.True(UniFileBrowser.Choose(Png("img.png", 16, 8, Color.green)));
		Engine.Frame();
		Assert.Equal(16, gs.customImages.GetImage(3).width);
		Assert.True(Drawn("16x8"));
		Gui("Close");
		Engine.Frame();
		Mouse(5, 5);
		Key(KeyCode.I);
		// With the cursor at (5,5), "i" writes the loaded slot 3 as image3.png, and it is the only
		// file there.
		string exported = GameSpace.GetWorldEditorDir() + "/extractedImages/image3.png";
		Assert.True(File.Exists(exported));
		Assert.Single(Directory.GetFiles(Path.GetDirectoryName(exported)));

		Press("TerraFormCustomCharactersButton");
		// Text field 2 is the character's name; the portrait button then picks its image.
		GUI.QueueText(2, "Captain");
		Gui("Portrait 2");
		Assert.True(UniFileBrowser.Choose(Png("face.png", 8, 8, Color.white)));
		Assert.Equal("Captain", gs.customCharacters.GetCharacterName(2));
		Assert.Equal(8, gs.customCharacters.GetCharacterImage(2).width);

		// Both are kept in the map.
		XmlDocument doc = new XmlDocument();
		XmlNode root = doc.AppendChild(doc.CreateElement("Game"));
		gs.customImages.WriteXML(root);
		gs.customCharacters.WriteXML(root);
		CustomImages images = new CustomImages();
		images.ReadXML(doc);
		CustomCharacters characters = new CustomCharacters();
		characters.ReadXML(doc);
		Assert.Equal(Color.green, images.GetImage(3).GetPixel(0, 0));
		Assert.Null(images.GetImage(2));
		Assert.Equal("Captain", characters.GetCharacterName(2));
		Assert.Null(characters.GetCharacterName(1));
	}

	[Fact]
	public void ConversationEditorAddsMessages()
	{
		Edit();
		Press("TerraFormConversationEditorButton");
		MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
		int count = mdm.messages.Count;
		Gui("Add Message");
		Assert.Equal(count + 1, mdm.messages.Count);
		Gui("Close");
		Assert.Equal(TerraformCommandCenter.EDIT_MODE.TERRAIN, Tcc.editMode);
	}

	[Fact]
	public void ScriptMessageWithDontShowAgain()
	{
		Edit();
		// The message "Welcome" with id 7, shown once.
		Script("Say.crpl", "once \"Welcome\" 7 ShowMessage endonce\n");
		gs.scriptManager.CompileAllScripts();
		Press("UnitButton");
		CRPLTowerManager tower = (CRPLTowerManager)Build("BuildCoreButton", 10, 10);
		tower.AddCrplCore("Say.crpl").Compile();
		// The game leaves the editor and TogglePause sets it running, so the tower's script runs
		// within five frames.
		Press("TerraFormExitButton");
		WorldTests.TogglePause();
		Engine.Frames(5);
		GameObject panel = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
		Assert.True(panel.active);
		Assert.Equal("Welcome", panel.transform.Find("InfoMessage").GetComponent<UILabel>().text);
		Assert.True(gs.paused);
		GameObject box = panel.transform.Find("DontShowAgainCheckbox").gameObject;
		Assert.True(box.activeSelf);
		Assert.True(UICamera.Click(box));
		Press("InfoCloseButton", "CRPLInfoPanel");
		Assert.False(panel.active);
		Assert.False(gs.paused);
		// Closing unpauses the game and records id 7 as not to be shown again.
		Assert.Contains(7, GameSettings.dontShowAgainDialogIDs);

		// Turned off: the next one with that id neither shows nor pauses.
		tower.AddCrplCore("Say.crpl").Compile();
		Engine.Frames(5);
		Assert.False(panel.active);
		Assert.False(gs.paused);
	}
}
