/*
 * Drives the main menu scene frame by frame through a scripted engine, mouse and file system. Each
 * test checks what an action leaves behind in the scene, the audio controller and the stored
 * settings and key-mapping files. The constructor and Dispose reset the engine and the static
 * flags the menu reads, because those statics outlive a single test. A test that needs an unlocked
 * entry or a changed setting calls GameSettings.Write first, so the menu reads the value when it
 * opens. It then goes through OpenMenu, acts with the mouse or the NGUI helpers, and advances time
 * with Engine.Frame or Seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// The main menu (MainMenu scene), its settings, key mappings and sound. The key check
// accepts no key, so every menu job starts behind it (OpenMenu).
public class MainMenuTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this runs before every test. It puts the
	/// engine, the test home directory, the jump-in flags, the sector ID and the game space back to
	/// a known start, so no test inherits another's state.
	/// </summary>
	public MainMenuTests()
	{
		Engine.Reset();
		TestHome.Use();
		MainMenu.resolutionSet = false;
		MainMenu.jumpIntoWorldMachine = false;
		MainMenu.jumpIntoWorldMachineCode = null;
		MainMenu.jumpIntoWorldMachinePlayMap = null;
		MainMenu.jumpIntoColonialSpace = false;
		SectorManager.ID = 0;
		GameSpace.instance = null;
	}

	/// <summary>
	/// Runs after each test and resets the engine again, so scene objects and input from one test
	/// are gone before the next constructor runs.
	/// </summary>
	public void Dispose()
	{
		Engine.Reset();
	}

	// The menu as a valid key would leave it: the scene is built (its check asks for KeyEntry), then
	// what Awake does after a passing check is done here: no key entry, camera on, key mappings
	// read, the stored window size applied. The audio controller is there already, as when the
	// menu is reached from another scene, so a sound the menu plays is heard until the next frame.
	static MainMenu OpenMenu()
	{
		// The object is renamed so that lookups by the name "AudioController" find it rather than
		// the "(Clone)" name that Instantiate gives.
		UnityEngine.Object.Instantiate(Resources.Load("AudioController")).name = "AudioController";
		Engine.LoadScene("MainMenu");
		Assert.Equal("KeyEntry", Engine.PendingLevel);
		// The test begins behind the check: it takes back the key entry load the failed check asked for.
		typeof(Engine).GetField("s_PendingLevel", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		GameObject.Find("Main Camera").GetComponent<Camera>().enabled = true;
		InputManager.Read();
		// Applies the stored window mode and size through the same call the menu uses.
		MainMenu.SetFullScreen(GameSettings.fullScreen, GameSettings.windowWidth, GameSettings.windowHeight);
		MainMenu.resolutionSet = true;
		// One frame lets the scene's components run their first update before the test starts
		// acting on the menu.
		Engine.Frame();
		return MainMenu.instance;
	}

	/// <summary>
	/// Looks the widget up by name under the NGUI root, so nested panels are found without writing
	/// their full path.
	/// </summary>
	static GameObject UI(string name)
	{
		return UberFind.Find("UI Root (2D)", name);
	}

	/// <summary>
	/// Finds a menu sprite by path under the "Menu" object. A name with a slash, such as
	/// "LoadFileSprite/Part", reaches a child of that sprite.
	/// </summary>
	static GameObject Sprite(string name)
	{
		return GameObject.Find("Menu/" + name);
	}

	/// <summary>
	/// Moves the scripted mouse to the screen point of the object's world position, as seen by the
	/// main camera. It then runs a frame so the menu sees the hover.
	/// </summary>
	static void MouseOver(GameObject go)
	{
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(go.transform.position));
		Engine.Frame();
	}

	/// <summary>
	/// Holds the left button down over the sprite for one frame. The release is set without a
	/// frame, so it takes effect on whatever frame the caller runs next.
	/// </summary>
	static void ClickSprite(string name)
	{
		MouseOver(Sprite(name));
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
	}

	/// <summary>
	/// The assert fails, naming the widget, if NGUI reports that the click was not delivered. The
	/// hover is taken off before the frame runs.
	/// </summary>
	static void ClickUI(string name)
	{
		Assert.True(UICamera.Click(UI(name)), name);
		UICamera.Hover(UI(name), false);
		Engine.Frame();
	}

	// NGUI's press and release over a widget (SettingsHandler acts on them).
	static void PressUI(string name)
	{
		Assert.True(UICamera.Press(UI(name), true), name);
		UICamera.Press(UI(name), false);
		UICamera.Hover(UI(name), false);
		Engine.Frame();
	}

	/// <summary>
	/// Converts seconds to frames at 30 per second and adds two frames of slack. For example, 0.4
	/// gives 12 + 2 = 14 frames and 1 gives 32 frames.
	/// </summary>
	static void Seconds(float s)
	{
		Engine.Frames((int)(s * 30) + 2);
	}

	/// <summary>
	/// Loads the settings file from disk each time, so callers see what was written, not the values
	/// held in memory.
	/// </summary>
	static XmlNode StoredSettings()
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(GameSettings.GetSettingsFile());
		return doc.SelectSingleNode("/Settings");
	}

	/// <summary>
	/// Returns the text of a child element of /Settings. A missing element makes SelectSingleNode
	/// return null, and the test then fails with a NullReferenceException.
	/// </summary>
	static string Stored(string name)
	{
		return StoredSettings().SelectSingleNode(name).InnerText;
	}

	static Color Tint(string sprite)
	{
		return Sprite(sprite).GetComponent<SpriteRoot>().color;
	}

	/// <summary>
	/// Runs the real scene load, without OpenMenu, so the key check runs as it would for a player.
	/// </summary>
	[Fact]
	public void KeyCheckSendsTheMenuToKeyEntry()
	{
		// The saved key is not accepted, so the check sends the menu to KeyEntry.
		FileManager.SaveKey("AAAA-BBBB-CCCC-DDDD");
		// a value that doesn't parse keeps its default; the rest is read and the check still runs
		XmlDocument settings = new XmlDocument();
		settings.Load(GameSettings.GetSettingsFile());
		settings.SelectSingleNode("/Settings/musicVolume").InnerText = "loud";
		settings.SelectSingleNode("/Settings/soundEffectsVolume").InnerText = "0.4";
		settings.Save(GameSettings.GetSettingsFile());
		Engine.LoadScene("MainMenu");
		// "loud" does not parse, so musicVolume keeps its default of 1, while the parseable 0.4 is
		// still read.
		Assert.Equal(1f, GameSettings.musicVolume);
		Assert.Equal(0.4f, GameSettings.soundEffectsVolume);
		// The camera stays off while the check is pending.
		Assert.False(GameObject.Find("Main Camera").GetComponent<Camera>().enabled);
		Engine.Frame();
		Assert.Equal("KeyEntry", Application.loadedLevelName);
		Assert.Null(GameObject.Find("Menu"));
		// the audio controller the menu made is kept, playing the menu's music
		Assert.True(AudioController.IsPlaying("Main-Screen-Theme"));
	}

	[Fact]
	public void MissionStatsUnlockEntriesAndTheLockShows()
	{
		// Marks three missions as done before the menu opens, so the menu works out its locks from
		// them.
		MissionStats.SetData("Krig", 1000, 9000);
		MissionStats.SetData("Starsync", 1000, 9000);
		MissionStats.SetData("Tempus", 1000, 9000);
		MainMenu menu = OpenMenu();

		Assert.False(menu.arcEternalEntry.locked);
		Assert.False(menu.prospectorZoneEntry.locked);
		Assert.True(menu.tormentedSpaceEntry.locked);
		Assert.True(menu.alphaSectorEntry.locked);
		Assert.False(menu.projectsEntry.locked);
		Assert.False(menu.colonialSpaceEntry.locked);
		Assert.False(menu.worldMachineSprite.locked);
		Assert.False(menu.loadFileSprite.locked);
		Assert.True(menu.creditsSprite.locked);
		// Unlocked entries show white, locked ones show their lockedColor, and an unlocked button
		// sprite shows its normalColor.
		Assert.Equal(Color.white, Tint("ProspectorZoneEntrySprite"));
		Assert.Equal(menu.tormentedSpaceEntry.lockedColor, Tint("TormentedSpaceEntrySprite"));
		Assert.Equal(menu.creditsSprite.lockedColor, Tint("CreditsSprite"));
		Assert.Equal(menu.loadFileSprite.normalColor, Tint("LoadFileSprite"));
		// the start hint goes once Tempus is done
		Assert.False(menu.startHereIndicator.gameObject.activeSelf);
		// the unlocks are saved
		Assert.Equal("true", Stored("unlockProspector"));
		// The DMD unlock is written to the file even though this test never sets it directly.
		Assert.Equal("true", Stored("unlockDMD"));
		Assert.Equal("false", Stored("unlockCredits"));
	}

	[Fact]
	public void ALockedEntryPlaysTheLockedSoundAndLoadsNothing()
	{
		MainMenu menu = OpenMenu();
		// a new player: only the story is open, and the start hint shows
		Assert.False(menu.arcEternalEntry.locked);
		Assert.True(menu.tormentedSpaceEntry.locked);
		Assert.True(menu.startHereIndicator.gameObject.activeSelf);
		Assert.Equal("false", Stored("unlockTormented"));
		// With no missions done, a click on a locked entry only plays the locked sound.
		ClickSprite("TormentedSpaceEntrySprite");
		Assert.True(AudioController.IsPlaying("EntryPointLocked"));
		// The locked sound plays alongside the menu theme and does not replace it.
		Assert.Contains(AudioController.GetPlayingAudioObjects(), a => a.audioID == "Main-Screen-Theme");
		// After a full second (32 frames), no level is loaded or pending and the sector ID is
		// still 0.
		Seconds(1);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Null(Engine.PendingLevel);
		Assert.Equal(0, SectorManager.ID);
	}

	[Fact]
	public void TheStoryEntryShowsThePreludeOnceThenTheGalaxy()
	{
		OpenMenu();
		ClickSprite("ArcEternalEntrySprite");
		// The sector ID and seenPrelude are set on the click itself, before any frames pass.
		Assert.Equal(1, SectorManager.ID);
		Assert.Equal("true", Stored("seenPrelude"));
		Seconds(0.4f);
		Assert.Equal("Prelude", Application.loadedLevelName);

		// The settings file outlives Engine.Reset, so the reopened menu reads seenPrelude and the
		// same entry goes straight to Gal.
		Engine.Reset();
		OpenMenu();
		ClickSprite("ArcEternalEntrySprite");
		Seconds(0.4f);
		Assert.Equal("Gal", Application.loadedLevelName);
		Assert.Equal(1, SectorManager.ID);
	}

	[Fact]
	public void UnlockedSectorEntriesOpenTheirSectors()
	{
		// The unlock is written before OpenMenu so the menu reads it when it builds its entries.
		GameSettings.unlockAlpha = true;
		GameSettings.Write();
		OpenMenu();
		ClickSprite("AlphaEntrySprite");
		Assert.True(AudioController.IsPlaying("EntryPointEnter"));
		// The click sets the sector ID to 500 and plays the enter sound, and the Gal scene follows
		// within 0.4 seconds.
		Assert.Equal(500, SectorManager.ID);
		Seconds(0.4f);
		Assert.Equal("Gal", Application.loadedLevelName);
	}

	[Fact]
	public void HoverShowsTheHelpPopupOverTheSprite()
	{
		MainMenu menu = OpenMenu();
		GameObject popup = UI("PopupHelp");
		Assert.False(popup.activeSelf);

		// The popup's text comes from the hovered sprite, and its NGUIFollower is aimed at that
		// sprite's transform.
		MouseOver(Sprite("ProspectorZoneEntrySprite"));
		Assert.True(popup.activeSelf);
		string text = popup.GetComponentInChildren<UILabel>().text;
		Assert.StartsWith("[ffffd0]Many worlds", text);
		Assert.Contains("To Access", text);
		Assert.Equal(Sprite("ProspectorZoneEntrySprite").transform, popup.GetComponent<NGUIFollower>().target);
		// from the next frame on the popup sits where the sprite is on screen, as the UI camera sees it
		Engine.Frame();
		Vector3 screen = Camera.main.WorldToScreenPoint(Sprite("ProspectorZoneEntrySprite").transform.position);
		Vector3 ui = UI("Camera").GetComponent<Camera>().WorldToScreenPoint(popup.transform.position);
		// Both screen points must agree to within half a pixel on x and y.
		Assert.True(Mathf.Abs(screen.x - ui.x) < 0.5f && Mathf.Abs(screen.y - ui.y) < 0.5f);

		// from one entry straight onto the next: the popup stays, with the new text
		MouseOver(Sprite("ArcEternalEntrySprite"));
		Assert.True(popup.activeSelf);
		Assert.StartsWith("[ffffd0]Story Mode.", popup.GetComponentInChildren<UILabel>().text);

		// Moving to a corner with no sprite under the mouse hides the popup.
		Input.SetMousePosition(new Vector3(5, 5, 0));
		Engine.Frame();
		Assert.False(popup.activeSelf);

		MouseOver(Sprite("WorldMachineSprite"));
		Assert.True(popup.activeSelf);
		// Hovering a locked sprite still sets its highlight, but its tint stays lockedColor and
		// the popup says how to unlock it.
		Assert.True(menu.worldMachineSprite.highlight);
		Assert.Equal(menu.worldMachineSprite.lockedColor, Tint("WorldMachineSprite"));
		Assert.Contains("Complete first 5 Arc Eternal missions.", popup.GetComponentInChildren<UILabel>().text);
		Input.SetMousePosition(new Vector3(5, 5, 0));
		Engine.Frame();
		Assert.False(popup.activeSelf);
		Assert.False(menu.worldMachineSprite.highlight);

		// The settings sprite lights up with its highlightColor but shows no popup.
		MouseOver(Sprite("SettingsSprite"));
		Assert.True(menu.settingsSprite.highlight);
		Assert.Equal(menu.settingsSprite.highlightColor, Tint("SettingsSprite"));
		Assert.False(popup.activeSelf);
	}

	[Fact]
	public void PopupsCanBeTurnedOff()
	{
		GameSettings.disablePopupMainMenu = true;
		GameSettings.Write();
		MainMenu menu = OpenMenu();
		// Going from one entry straight to another checks that no popup comes back on the second
		// sprite either.
		MouseOver(Sprite("ColonialSpaceEntrySprite"));
		MouseOver(Sprite("CreditsSprite"));
		// the sprite under the mouse still lights up, with no popup
		Assert.True(menu.creditsSprite.highlight);
		Assert.False(UI("PopupHelp").activeSelf);
	}

	[Fact]
	public void ASavedFileOpensFromTheFileBrowserIntoTheGame()
	{
		// The unlock is written first. Without it, the same click plays the locked sound, as the
		// next test shows.
		GameSettings.unlockLoadFile = true;
		GameSettings.Write();
		OpenMenu();
		ClickSprite("LoadFileSprite");
		// The cover panel is shown while the file browser is open.
		Assert.True(UI("CoverPanel").activeSelf);
		string devgames = FileManager.GetBaseDataDir() + "devgames";
		Assert.True(Directory.Exists(devgames));
		// The browser opens in the devgames folder, which must already exist by then.
		Assert.Equal(devgames, UniFileBrowser.use.filePath);

		// Choose reports whether a browser was open to take the file.
		Assert.True(UniFileBrowser.Choose("mymap.cw3"));
		string file = Path.Combine(devgames, "mymap.cw3");
		Assert.Equal(file, GameSpace.GetLoadFileName());
		// A chosen file sets the full load path, sector ID -1 and the remembered folder before any
		// frame runs.
		Assert.Equal(-1, SectorManager.ID);
		Assert.Equal(devgames, Stored("lastLoadFileDir"));
		// The cover panel is gone two frames later, and the Game scene follows within 0.4 seconds.
		Engine.Frames(2);
		Assert.False(UI("CoverPanel").activeSelf);
		Seconds(0.4f);
		Assert.Equal("Game", Application.loadedLevelName);
	}

	[Fact]
	public void LockedLoadFileOpensNoBrowser()
	{
		OpenMenu();
		ClickSprite("LoadFileSprite");
		Assert.True(AudioController.IsPlaying("EntryPointLocked"));
		Assert.False(UI("CoverPanel").activeSelf);
		// No browser was opened, so nothing can be chosen.
		Assert.False(UniFileBrowser.Choose("mymap.cw3"));

		// A click on a part of a locked sprite counts as one on the sprite.
		foreach (string name in new[] { "LoadFileSprite", "CreditsSprite", "WorldMachineSprite" })
		{
			// A child with its own collider is placed one unit above the sprite's centre at unit
			// scale. A frame then runs with the child in place before it is clicked.
			GameObject part = new GameObject("Part", typeof(BoxCollider));
			part.transform.parent = Sprite(name).transform;
			part.transform.localPosition = new Vector3(0f, 1f, 0f);
			part.transform.localScale = Vector3.one;
			Engine.Frame();
			ClickSprite(name + "/Part");
			Assert.True(AudioController.IsPlaying("EntryPointLocked"), name);
		}
	}

	[Fact]
	public void SettingsPanelAppliesWritesAndReadsBackAfterARestart()
	{
		OpenMenu();
		ClickSprite("SettingsSprite");
		Assert.True(UI("SettingsPanel").activeSelf);
		// The keys label lists each action with its keys, joined as "Space / P" and written with
		// modifiers as "Ctrl+1".
		Assert.Contains("Pause: Space / P", UI("KeysLabel").GetComponent<UILabel>().text);
		Assert.Contains("CreateGroup1: Ctrl+1", UI("KeysLabel").GetComponent<UILabel>().text);
		Assert.True(UI("SoundEffectsSporeAlarmCheckbox").GetComponent<UICheckbox>().isChecked);
		Assert.True(UI("MenuWindowCheckbox").GetComponent<UICheckbox>().isChecked);
		Assert.Contains("1920x1080", UI("MenuFullScreenResList").GetComponent<UIPopupList>().items);
		// With no full-screen resolution stored yet, the panel writes 1920x1080 to the file as
		// soon as it opens.
		Assert.Equal("1920x1080", Stored("fullScreenRes"));

		// tabs: the chosen one is moved on screen
		ClickUI("SettingsMiscButton");
		// The chosen tab sits at x = -170. The other tabs are pushed far off screen, to -17000.
		Assert.Equal(-170f, UI("MiscTab").transform.localPosition.x);
		Assert.Equal(-17000f, UI("VideoTab").transform.localPosition.x);

		// misc
		ClickUI("DisablePopupMainMenuCheckbox");
		ClickUI("NoUpdateCheckCheckbox");
		// The checkboxes change nothing on disk until the apply button is pressed.
		PressUI("MenuApplyMiscButton");
		Assert.Equal("true", Stored("disablePopupMainMenu"));
		Assert.Equal("false", Stored("checkForUpdate"));

		// sound: live while dragging, stored on release
		UISlider effects = UI("SoundEffectsVolumeSlider").GetComponent<UISlider>();
		// Setting the slider value alone changes the SFX category volume at once. The file is
		// written only when the slider is pressed and released.
		effects.sliderValue = 0.25f;
		Assert.Equal(0.25f, AudioController.GetCategoryVolume("SFX"));
		PressUI("SoundEffectsVolumeSlider");
		Assert.Equal("0.25", Stored("soundEffectsVolume"));
		// A checkbox click is written straight away, with no apply step.
		ClickUI("SoundEffectsCNAlarmCheckbox");
		Assert.Equal("false", Stored("cnAlarm"));

		// video and colours
		UI("SliderCreeperRed").GetComponent<UISlider>().sliderValue = 0.1f;
		// The colour sliders tint the preview swatch right away.
		Assert.Equal(0.1f, UI("CreeperCurrentColor").GetComponent<UISprite>().color.r);
		UI("MenuWindowResList").GetComponent<UIPopupList>().selection = "800x600";
		// The apply button gets a press and release and then a click. After both, the window is
		// 800x600, the width and colour are stored, the list is back on "Current" and the panel is
		// closed.
		PressUI("MenuApplyVideoButton");
		ClickUI("MenuApplyVideoButton");
		Assert.Equal(800, Screen.width);
		Assert.Equal(600, Screen.height);
		Assert.Equal("800", Stored("windowWidth"));
		Assert.Equal("0.1", Stored("creeperRed"));
		Assert.Equal("Current", UI("MenuWindowResList").GetComponent<UIPopupList>().selection);
		Assert.False(UI("SettingsPanel").activeSelf);

		// a restart reads it all back into the panel
		Engine.Reset();
		// A fresh Read after the reset must rebuild every value from the file alone.
		GameSettings.Read();
		Assert.True(GameSettings.disablePopupMainMenu);
		Assert.Equal(0.25f, GameSettings.soundEffectsVolume);
		OpenMenu();
		// The reopened menu applies the stored 800x600 window through OpenMenu.
		Assert.Equal(800, Screen.width);
		ClickSprite("SettingsSprite");
		Assert.True(UI("DisablePopupMainMenuCheckbox").GetComponent<UICheckbox>().isChecked);
		Assert.True(UI("NoUpdateCheckCheckbox").GetComponent<UICheckbox>().isChecked);
		Assert.False(UI("SoundEffectsCNAlarmCheckbox").GetComponent<UICheckbox>().isChecked);
		Assert.Equal(0.25f, UI("SoundEffectsVolumeSlider").GetComponent<UISlider>().sliderValue);
		Assert.Equal(0.1f, UI("SliderCreeperRed").GetComponent<UISlider>().sliderValue);
		// The stored effects volume is pushed back into the SFX category when the menu opens.
		Assert.Equal(0.25f, AudioController.GetCategoryVolume("SFX"));
	}

	[Fact]
	public void RestoringTheDefaultColoursResetsTheSlidersUntilApplied()
	{
		// Non-default colours are written first, so the restore has something to reset.
		GameSettings.creeperRed = 0.9f;
		GameSettings.acGreen = 0.2f;
		GameSettings.Write();
		OpenMenu();
		ClickSprite("SettingsSprite");
		Assert.Equal(0.9f, UI("SliderCreeperRed").GetComponent<UISlider>().sliderValue);
		// Each restore button resets its sliders and swatch to that colour's defaults, here 0.5
		// for creeper red and 0.7 for AC green with a 0.7 grey swatch, but writes nothing.
		PressUI("RestoreCreeperColor");
		PressUI("RestoreACColor");
		Assert.Equal(0.5f, UI("SliderCreeperRed").GetComponent<UISlider>().sliderValue);
		Assert.Equal(0.7f, UI("SliderACGreen").GetComponent<UISlider>().sliderValue);
		Assert.Equal(new Color(0.7f, 0.7f, 0.7f), UI("ACCurrentColor").GetComponent<UISprite>().color);
		// The file still holds 0.9 until Apply is pressed.
		Assert.Equal("0.9", Stored("creeperRed"));
		PressUI("MenuApplyVideoButton");
		Assert.Equal("0.5", Stored("creeperRed"));
		Assert.Equal("0.7", Stored("acGreen"));
	}

	[Fact]
	public void WorldEditorListsTheProjectFolders()
	{
		// The folders are made out of order, and the names are sorted before comparing, so the
		// grid's own order does not matter.
		Directory.CreateDirectory(FileManager.GetWorldEditorBaseDir() + "Beta");
		Directory.CreateDirectory(FileManager.GetWorldEditorBaseDir() + "Alpha");
		OpenMenu();
		ClickUI("WorldEditorButton");
		Assert.True(UI("WorldEditorPanel").activeSelf);
		Assert.False(UI("MenuPanel").activeSelf);
		// The name field starts as "NewWorld" followed by digits.
		Assert.Matches("^NewWorld[0-9]+$", UI("WorldEditorNameInput").GetComponent<UIInput>().text);
		Transform grid = UI("WorldEditorUIGrid").transform;
		string[] names = Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).Find("Label").GetComponent<UILabel>().text).OrderBy(n => n).ToArray();
		Assert.Equal(new[] { "Alpha", "Beta" }, names);

		// shown again: rebuilt, not added to; a typed name stays
		UI("WorldEditorNameInput").GetComponent<UIInput>().text = "Mine";
		ClickUI("WorldEditorCloseButton");
		Assert.True(UI("MenuPanel").activeSelf);
		ClickUI("WorldEditorButton");
		Engine.Frame();
		// After a frame, the reopened panel has exactly two rows again, not four, and the typed
		// name is kept.
		Assert.Equal(2, grid.childCount);
		Assert.Equal("Mine", UI("WorldEditorNameInput").GetComponent<UIInput>().text);
	}

	[Fact]
	public void MapSizePresetsAndARandomWorld()
	{
		OpenMenu();
		ClickUI("WorldMachineButton");
		Assert.True(UI("DevMenuPanel").activeSelf);
		// Opening the world machine panel also brings a SampleWorld object into the scene.
		Assert.True(GameObject.Find("SampleWorld") != null);
		// PixelSizeScript, beside the inputs, shows the screen size of the scene's 100x63.
		Assert.Equal("Screen Res: (800x600)", UI("PixelSizeLabel").GetComponent<UILabel>().text);
		// The Large preset fills the size inputs with 170 by 84 and updates the screen-size label
		// to match.
		ClickUI("LargeButton");
		Assert.Equal("170", UI("InputWidth").GetComponent<UIInput>().text);
		Assert.Equal("84", UI("InputHeight").GetComponent<UIInput>().text);
		Assert.Equal("Screen Res: (1360x768)", UI("PixelSizeLabel").GetComponent<UILabel>().text);
		ClickUI("RandomWorldButton");
		int x = int.Parse(UI("InputWorldX").GetComponent<UIInput>().text);
		int z = int.Parse(UI("InputWorldZ").GetComponent<UIInput>().text);
		// A random world gets x from 0 to 9999 and z from 0 to 15, both bounds included.
		Assert.InRange(x, 0, 9999);
		Assert.InRange(z, 0, 15);
		ClickUI("MainMenuButton");
		Assert.False(UI("DevMenuPanel").activeSelf);
		Assert.True(UI("MenuPanel").activeSelf);
	}

	[Fact]
	public void AnOddWindowIsEvenedStoredAndPutBack()
	{
		OpenMenu();
		// The orthographic size starts at 384.
		Assert.Equal(384f, Camera.main.orthographicSize);
		Screen.windowX = 40;
		Screen.windowY = 30;
		// An odd size is asked for. After one frame, each odd dimension is one smaller: 1025
		// becomes 1024 and 767 becomes 766.
		Screen.SetResolution(1025, 767, false);
		Engine.Frame();
		Assert.Equal(1024, Screen.width);
		Assert.Equal(766, Screen.height);
		// the system moved the window on the resize; the menu puts it back a frame later
		Screen.windowX = 0;
		// Two frames give the menu time to restore the window position it held before the resize.
		Engine.Frames(2);
		Assert.Equal(40, Screen.windowX);
		Assert.Equal(30, Screen.windowY);
		Assert.Equal("1024", Stored("windowWidth"));
		Assert.Equal("766", Stored("windowHeight"));
		// The camera's orthographic size follows the new height: 766 / 2 = 383.
		Assert.Equal(383f, Camera.main.orthographicSize);
	}

	[Fact]
	public void QuitFromTheKeyTheSpriteAndTheButton()
	{
		OpenMenu();
		// Ctrl+Q held for one frame asks the application to quit.
		Input.SetKey(KeyCode.LeftControl, true);
		Input.SetKey(KeyCode.Q, true);
		Engine.Frame();
		Assert.True(Application.quitRequested);

		// Each way of quitting runs on a freshly reset engine, so each assert sees only that
		// path's request.
		Engine.Reset();
		OpenMenu();
		ClickSprite("ExitGameSprite");
		Assert.True(Application.quitRequested);

		Engine.Reset();
		OpenMenu();
		ClickUI("ExitGameButton");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void TheDialMapDeviceDialsACodeAndComesBackToIt()
	{
		GameSettings.unlockDMD = true;
		GameSettings.Write();
		// A real code is built from the Tempus map settings, so the dial has something that must
		// answer.
		ProceduralMap.Settings settings = ProceduralMap.GetSettingsForGUID("Tempus", false);
		string code = settings.GetEncoding();
		OpenMenu();
		ClickSprite("WorldMachineSprite");
		Assert.True(GameObject.Find("WorldMachine") != null);
		Assert.Contains(GUI.Drawn, c => c.text == "Dial Map Device");
		// its background fills the window, centred
		Assert.Contains(GUI.Drawn, c => c.kind == "Texture" && c.rect.x == Screen.width / 2 - 250 && c.rect.y == Screen.height / 2 - 110);
		// the menu behind takes no clicks now
		MouseOver(Sprite("SettingsSprite"));
		Assert.False(MainMenu.instance.settingsSprite.highlight);

		// Text and button presses are queued for the immediate-mode GUI and used on the frames
		// that follow.
		GUI.QueueText(0, "not a code");
		GUI.QueueButton("Dial");
		Engine.Frames(2);
		// An unknown code only shows an error and leaves no level pending.
		Assert.Contains(GUI.Drawn, c => c.text.StartsWith("No map answers to code"));
		Assert.Null(Engine.PendingLevel);

		GUI.QueueText(0, code);
		GUI.QueueButton("Dial");
		Engine.Frame();
		Assert.Equal(code, GameSpace.dmdCode);
		Assert.True(MainMenu.jumpIntoWorldMachine);
		// A valid code stores itself in GameSpace.dmdCode, sets the jump flag, sets sector ID -1
		// and names the map's GUID file as the load file.
		Assert.Equal(-1, SectorManager.ID);
		Assert.Equal(WorldMachineManager.GetMapGUID(code) + ".cw3", Path.GetFileName(GameSpace.GetLoadFileName()));
		Seconds(0.4f);
		Assert.Equal("Game", Application.loadedLevelName);

		// leaving the map (GameSpace.LeaveWorld) left its code for the menu
		Engine.Reset();
		// Setting this before the menu opens stands for the game handing the code back on return.
		MainMenu.jumpIntoWorldMachineCode = code;
		OpenMenu();
		Assert.True(GameObject.Find("WorldMachine") != null);
		// Coming back with a code opens the machine with the code already in its field, and does
		// not set the jump flag.
		Assert.False(MainMenu.jumpIntoWorldMachine);
		Assert.Contains(GUI.Drawn, c => c.kind == "TextField" && c.value == code);
		// Return closes the device and removes its object.
		GUI.QueueButton("Return");
		Engine.Frame();
		Assert.Null(GameObject.Find("WorldMachine"));
	}

	[Fact]
	public void SettingsFileMissingOrPartialKeepsTheDefaults()
	{
		File.Delete(GameSettings.GetSettingsFile());
		// A non-default value is set first, so the assert proves that Read with no file resets
		// musicVolume to its default.
		GameSettings.musicVolume = 0.1f;
		GameSettings.Read();
		Assert.Equal(1f, GameSettings.musicVolume);
		Assert.Equal(1024, GameSettings.windowWidth);
		Assert.NotNull(GameSettings.dontShowAgainDialogIDs);
		// With no file, the dialog ID list is not null and the text filter is empty rather than
		// null.
		Assert.Equal("", GameSettings.cs_textFilter);

		// Only two elements are present. The comma-separated IDs are parsed into an int array, and
		// every element that is absent keeps its default.
		File.WriteAllText(GameSettings.GetSettingsFile(), "<Settings><musicVolume>0.3</musicVolume><dontShowAgainDialogIDs>4,7</dontShowAgainDialogIDs></Settings>");
		GameSettings.Read();
		Assert.Equal(0.3f, GameSettings.musicVolume);
		Assert.Equal(new[] { 4, 7 }, GameSettings.dontShowAgainDialogIDs);
		Assert.Equal(1f, GameSettings.soundEffectsVolume);
		Assert.True(GameSettings.checkForUpdate);
		Assert.Equal(0.55f, GameSettings.creeperGreen);

		// written and read again: all of it, empty texts staying empty
		GameSettings.mapAuthor = "Me";
		GameSettings.Write();
		GameSettings.mapAuthor = "";
		// Clearing mapAuthor before Read proves the value comes back from the file.
		GameSettings.Read();
		Assert.Equal("Me", GameSettings.mapAuthor);
		Assert.Equal("", GameSettings.fullScreenRes);
		Assert.Equal(new[] { 4, 7 }, GameSettings.dontShowAgainDialogIDs);

		// A file that is not XML puts musicVolume back to its default of 1 instead of the 0.3 held
		// just before.
		File.WriteAllText(GameSettings.GetSettingsFile(), "not xml");
		GameSettings.Read();
		Assert.Equal(1f, GameSettings.musicVolume);
	}

	[Fact]
	public void KeyMappingsComeFromTheirFileAndHonourModifiers()
	{
		// The file overrides only Pause's primary key. "Nope" names no known action and is
		// dropped.
		File.WriteAllText(InputManager.GetMappingsFile(),
			"<KeyMappings><rightClick>MovesMap</rightClick><keyboardScrollValue>9</keyboardScrollValue>"
			+ "<Mapping action=\"Pause\" primaryKey=\"Backspace\" /><Mapping action=\"Nope\" primaryKey=\"A\" /></KeyMappings>");
		InputManager.Read();
		Assert.Equal(KeyCode.Backspace, InputManager.GetKeyMapping("Pause").primaryKey);
		// Pause keeps its default secondary key P, and middleClick, which the file does not set,
		// reads MovesMap as well.
		Assert.Equal(KeyCode.P, InputManager.GetKeyMapping("Pause").secondaryKey);
		Assert.Equal(InputManager.MouseAction.MovesMap, InputManager.rightClick);
		Assert.Equal(InputManager.MouseAction.MovesMap, InputManager.middleClick);
		Assert.Equal(9, InputManager.keyboardScrollValue);
		Assert.Null(InputManager.GetKeyMapping("Nope"));

		Input.SetKey(KeyCode.LeftControl, true);
		Input.SetKey(KeyCode.Alpha3, true);
		Engine.Frame();
		Assert.True(InputManager.GetKeyDown("CreateGroup3"));
		// With Ctrl held, 3 fires the Ctrl-mapped CreateGroup3 through its primary key, not the
		// plain SelectGroup3.
		Assert.False(InputManager.GetKeyDown("SelectGroup3"));
		Assert.True(InputManager.GetKeyDownPrimary("CreateGroup3"));
		Assert.False(InputManager.GetKeyDownSecondary("CreateGroup3"));
		Engine.Frame();
		// On the next frame, the still-held keys count as held but no longer as a fresh press.
		Assert.False(InputManager.GetKeyDown("CreateGroup3"));
		Assert.True(InputManager.GetKey("CreateGroup3"));
		Input.SetKey(KeyCode.LeftControl, false);
		Input.SetKey(KeyCode.Alpha3, false);
		Engine.Frame();
		// Releasing both keys reports a key-up for the plain SelectGroup3 mapping.
		Assert.True(InputManager.GetKeyUp("SelectGroup3"));
		Input.SetKey(KeyCode.Alpha3, true);
		Engine.Frame();
		// 3 pressed on its own now fires SelectGroup3.
		Assert.True(InputManager.GetKeyDown("SelectGroup3"));
		Assert.Equal("Ctrl+Q", InputManager.GetKeyText(KeyCode.LeftControl, KeyCode.Q));
		Assert.Equal("1", InputManager.GetKeyText(KeyCode.None, KeyCode.Alpha1));

		// Deleting the file and reading again brings back the default Pause key, Space.
		File.Delete(InputManager.GetMappingsFile());
		InputManager.Read();
		Assert.Equal(KeyCode.Space, InputManager.GetKeyMapping("Pause").primaryKey);
	}

	[Fact]
	public void MusicMutesNestAndALevelStartClearsThem()
	{
		OpenMenu();
		SoundManager.SetMusicVolume(0.6f);
		// Mutes are counted: two mutes need two unmutes before the music category gets its 0.6
		// volume back.
		SoundManager.MuteMusic();
		SoundManager.MuteMusic();
		SoundManager.UnmuteMusic();
		Assert.Equal(0f, AudioController.GetCategoryVolume("Music"));
		SoundManager.UnmuteMusic();
		Assert.Equal(0.6f, AudioController.GetCategoryVolume("Music"));
		SoundManager.MuteMusic();
		// ResetCounts clears any outstanding mutes and restores the set volume right away.
		SoundManager.ResetCounts();
		Assert.Equal(0.6f, AudioController.GetCategoryVolume("Music"));
		// MuteAll sets the playing theme's own volume to 0, and UnmuteAll puts it back to 0.6.
		SoundManager.MuteAll();
		Assert.Equal(0f, AudioController.GetPlayingAudioObjects().First(a => a.audioID == "Main-Screen-Theme").volume);
		SoundManager.UnmuteAll();
		Assert.Equal(0.6f, AudioController.GetPlayingAudioObjects().First(a => a.audioID == "Main-Screen-Theme").volume);
	}
}
