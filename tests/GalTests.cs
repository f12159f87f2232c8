/*
 * Drives the Gal and Results scenes through the test engine. Each test opens a sector by setting
 * SectorManager.ID and loading the scene, then acts on it in one of two ways: it clicks NGUI
 * objects found under the 2D UI root, or it queues IMGUI button presses and text. It then checks
 * manager state, labels and files on disk. An NGUI click takes effect in one frame, while an IMGUI
 * press takes two, so the Click and Press helpers advance frames differently. GalManager.editMode
 * and SectorManager.suppressWarp are static, so the constructor sets them to give each test the
 * same start.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// The Gal scene (sectors, systems, missions, world projects) and the Results scene.
public class GalTests : IDisposable
{
	/// <summary>
	/// xUnit builds a fresh instance for every test, so this reset runs before each test and
	/// Dispose runs after it.
	/// </summary>
	public GalTests()
	{
		Engine.Reset();
		TestHome.Use();
		GalManager.editMode = false;
		SectorManager.suppressWarp = false;
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	/// <summary>
	/// Finds the named widget below "UI Root (2D)", where the scene's NGUI objects are looked up.
	/// </summary>
	private static GameObject UI(string name)
	{
		return UberFind.Find("UI Root (2D)", name);
	}

	/// <summary>
	/// The assert fails with the widget's name if the click hit nothing; the frame after it lets
	/// the scene react before the caller checks.
	/// </summary>
	private static void Click(string name)
	{
		Assert.True(UICamera.Click(UI(name)), name);
		Engine.Frame();
	}

	private static string Label(string name)
	{
		return UI(name).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// The ID is set before the load so the scene opens that sector; the frame runs the scene's
	/// first update.
	/// </summary>
	private static void OpenGal(int id)
	{
		SectorManager.ID = id;
		Engine.LoadScene("Gal");
		Engine.Frame();
	}

	// A pressed IMGUI button acts in one pass; what it changed is drawn by the next.
	private static void Press(string button)
	{
		GUI.QueueButton(button);
		Engine.Frames(2);
	}

	/// <summary>
	/// Checks the controls drawn in the latest IMGUI pass for this exact text.
	/// </summary>
	private static bool Shows(string text)
	{
		return GUI.Drawn.Any(c => c.text == text);
	}

	/// <summary>
	/// For example, sector 100 and system pz_0 give the data dir followed by
	/// /sectors/internal/100/pz_0/.
	/// </summary>
	private static string SystemDir(string system)
	{
		return FileManager.GetDataDir() + "/sectors/internal/" + SectorManager.ID + "/" + system + "/";
	}

	/// <summary>
	/// Opens the sector map and clicks the star; the caller checks whether the warp happened or was
	/// refused.
	/// </summary>
	private static void Warp(string system)
	{
		Click("SectorButton");
		Assert.True(UICamera.Click(GameObject.Find("Sector/Stars/Star " + system)));
		Engine.Frame();
	}

	[Fact]
	public void SystemViewShowsTheSystemsPlanetsAndTheSectorMapScrollsToTheCurrentStar()
	{
		OpenGal(1);
		// Sector 1 opens on story_0, whose first planet starts selected.
		Assert.Equal("story_0", SystemManager.instance.GUID);
		Assert.Equal(new[] { "Tempus", "Carcere" }, SystemManager.instance.galObjects.Select(g => g.guid));
		Assert.Equal("Tempus", Label("MissionTitleLabel"));
		Assert.Equal("Not Played", Label("MissionStatusLabel"));

		UICamera.Click(GameObject.Find("System/Planets/Planet Carcere"));
		Assert.Equal("Carcere", Label("MissionTitleLabel"));

		// The camera is moved away so the sector map's scroll back to the current star can be
		// measured; the 31 frames let it arrive, checked to two decimals.
		Camera.main.transform.position = new Vector3(300, 300, -50);
		Click("SectorButton");
		Assert.True(SectorManager.instance.active);
		Assert.Null(GameObject.Find("System"));
		Assert.Equal(9, GameObject.Find("Sector/Stars").transform.childCount);
		Engine.Frames(31);
		Vector3 star = GameObject.Find("Sector/Stars/Star story_0").transform.position;
		Assert.Equal(star.x, Camera.main.transform.position.x, 2);
		Assert.Equal(star.y, Camera.main.transform.position.y, 2);

		Click("CloseSectorButton");
		Assert.False(SectorManager.instance.active);
		Assert.NotNull(GameObject.Find("System/Planets/Planet Tempus"));
	}

	[Fact]
	public void WarpGoesToAFreedSystemAndNotToAnInhibitedOne()
	{
		OpenGal(1);
		// story_2 is still inhibited, so the warp is refused with a message and the ship stays in
		// story_0.
		Warp("story_2");
		Assert.Equal("story_0", SystemManager.instance.GUID);
		Assert.True(UI("SystemMessage").activeSelf);
		Assert.Equal("Warp to Starsync is inhibited.", UI("SystemMessage").GetComponent<SystemMessage>().label.text);
		Click("CloseSystemMessageButton");
		Assert.False(UI("SystemMessage").activeSelf);

		InhibitedManager.SetInhibited("story_1", false);
		// The map is closed first because Warp clicks SectorButton to open it again.
		Click("CloseSectorButton");
		Warp("story_1");
		Assert.False(SectorManager.instance.active);
		Assert.Equal("story_1", SystemManager.instance.GUID);
		Assert.Equal(new[] { "Telos", "Far York" }, SystemManager.instance.galObjects.Select(g => g.guid));
		// the ship is on its way in from the star, not yet above its planet
		Assert.NotEqual(SystemManager.instance.currentGalObject.transform.position + new Vector3(0, 12, 0), SystemManager.instance.ship.transform.position);
		// The new current star is recorded in the save data as well.
		Assert.Equal("story_1", SaveGameManager.GetSectorCurrentStar());
	}

	[Fact]
	public void AMissionIsPlayedFromItsPlanetAndTheSceneComesBackToTheSameSystem()
	{
		OpenGal(100);
		UICamera.Click(GameObject.Find("System/Planets/Planet pz_0_1"));
		Click("StartMissionButton");
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal("pz_0_1", GameSpace.instance.GUID);
		// The file loaded is the system's dir plus the mission's guid with .cw3.
		Assert.Equal(SystemDir("pz_0") + "pz_0_1.cw3", GameSpace.GetLoadFileName());
		Engine.Frames(3);

		// Leaving writes the -auto save and returns to Gal with the ship 12 units above the planet
		// it left from.
		GameSpace.instance.LeaveWorld();
		Engine.Frames(2);
		Assert.Equal("Gal", Application.loadedLevelName);
		Assert.Equal("pz_0_1", SystemManager.instance.currentGalObject.guid);
		Assert.Equal(SystemManager.instance.currentGalObject.transform.position + new Vector3(0, 12, 0), SystemManager.instance.ship.transform.position);
		Assert.True(File.Exists(SystemDir("pz_0") + "pz_0_1-auto.cw3"));
		Assert.Equal("In Progress", Label("MissionStatusLabel"));

		// With a save on disk the load panel offers the slots that exist.
		Click("StartMissionButton");
		Assert.True(UI("LoadHUD").activeSelf);
		Assert.True(UI("LoadSlotAutoButton").GetComponent<UIButton>().isEnabled);
		// No slot 0 file exists, so its button is disabled and labelled ---.
		Assert.False(UI("LoadSlot0Button").GetComponent<UIButton>().isEnabled);
		Assert.Equal("---", Label("Slot0Label"));
		Click("LoadHUDExitButton");
		Assert.False(UI("LoadHUD").activeSelf);
	}

	/// <summary>
	/// Reads RandSeed from the save's /Game/Info node, which tells whether a given file was the one
	/// loaded.
	/// </summary>
	private static double SavedSeed(string file)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(new MemoryStream(SaveGameManager.ReadData(file)));
		return XMLHelper.ReadDoubleNode(doc.SelectSingleNode("/Game/Info"), "RandSeed");
	}

	[Fact]
	public void ASaveSlotLoadsAndRestartFallsBackToTheMissionItself()
	{
		OpenGal(100);
		string dir = SystemDir("pz_0");
		Click("StartMissionButton");
		GameSpace.instance.LeaveWorld();
		Engine.Frames(2);
		// Copying the auto save into slot 2 gives that slot a file to load.
		File.Copy(dir + "pz_0_0-auto.cw3", dir + "pz_0_0-2.cw3");
		double seed = SavedSeed(dir + "pz_0_0-2.cw3");

		Click("StartMissionButton");
		Click("LoadSlot2Button");
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal("pz_0_0", GameSpace.instance.GUID);
		Assert.Equal(seed, GameSpace.instance.randSeed);

		// The restart names no slot file, so the base mission (here generated again) is played.
		GameSpace.instance.LeaveWorld(true);
		Engine.Frames(2);
		Click("StartMissionButton");
		Click("LoadHUDRestartButton");
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal("pz_0_0", GameSpace.instance.GUID);
		Assert.NotEqual(seed, GameSpace.instance.randSeed);
	}

	[Fact]
	public void WorldProjectsAreCreatedEditedAndDeletedWithConfirmation()
	{
		// Sector 999 shows the world editor button.
		OpenGal(999);
		Assert.True(UI("WorldEditorButton").activeSelf);
		Click("WorldEditorButton");
		Assert.True(Shows("World Projects"));
		Assert.True(Shows("Finalized Worlds"));

		// The texts go into text fields 0 to 2 and need a frame to be read before CREATE is
		// pressed.
		GUI.QueueText(0, "Alpha");
		GUI.QueueText(1, "300");
		GUI.QueueText(2, "7");
		Engine.Frame();
		Press("CREATE");
		Assert.True(Directory.Exists(FileManager.GetWorldEditorBaseDir() + "Alpha"));
		// The entered 300 ends up as a width of 256 and the entered 7 as a height of 20.
		Assert.Equal(256, GameSpace.GAMESPACE_WIDTH);
		Assert.Equal(20, GameSpace.GAMESPACE_HEIGHT);
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal(FileManager.GetWorldEditorBaseDir() + "Alpha", GameSpace.GetWorldEditorDir());

		OpenGal(999);
		Click("WorldEditorButton");
		Assert.True(Shows("Alpha"));
		Press("Edit");
		Assert.Equal("Game", Application.loadedLevelName);

		OpenGal(999);
		Click("WorldEditorButton");
		// Delete first asks for confirmation; Cancel must leave the project's directory in place.
		Press("Delete");
		Assert.True(Shows("Confirm Deletion:"));
		Press("Cancel");
		Assert.True(Directory.Exists(FileManager.GetWorldEditorBaseDir() + "Alpha"));
		Press("Delete");
		Press("OK");
		Assert.False(Directory.Exists(FileManager.GetWorldEditorBaseDir() + "Alpha"));
	}

	[Fact]
	public void FinalizedWorldsArePlayedAndDeleted()
	{
		OpenGal(999);
		Click("WorldEditorButton");
		GUI.QueueText(0, "Beta");
		Engine.Frame();
		Press("CREATE");
		Engine.Frames(2);
		// The save is copied into the finalized dir as Beta/Beta.cw3, and the project is removed
		// so the entry listed is the finalized one.
		GameSpace.instance.SaveMission(null);
		string final = FileManager.GetFinalizedDir() + "Beta/";
		Directory.CreateDirectory(final);
		File.Copy(FileManager.GetWorldEditorBaseDir() + "Beta/save.cw3", final + "Beta.cw3");
		Directory.Delete(FileManager.GetWorldEditorBaseDir() + "Beta", true);

		OpenGal(999);
		Click("WorldEditorButton");
		Assert.True(Shows("Beta.cw3"));
		Assert.True(Shows("Post Score"));
		Press("Play");
		Assert.Equal("Game", Application.loadedLevelName);

		OpenGal(999);
		Click("WorldEditorButton");
		Press("Delete");
		Assert.True(Shows("Delete this finalized map?"));
		Press("OK");
		// One more frame so the list is drawn after the deletion.
		Engine.Frame();
		Assert.False(Directory.Exists(final));
		Assert.False(Shows("Beta.cw3"));
	}

	[Fact]
	public void ResettingTheStoryCampaignRemovesProgressAndGoesBackToTheFirstSystem()
	{
		OpenGal(1);
		// Progress in several stores: a mission result, an artifact key, a freed system, an auto
		// save and an unrelated file in the system dir.
		MissionStats.SetData("Tempus", 500, 9000);
		ArtifactStats.ArtifactData key = new ArtifactStats.ArtifactData();
		key.GUID = SystemManager.Telos_ShieldKey;
		ArtifactStats.SetData(key);
		InhibitedManager.SetInhibited("story_1", false);
		Warp("story_1");
		Directory.CreateDirectory(SystemDir("story_1"));
		File.WriteAllText(SystemDir("story_1") + "Telos-auto.cw3", "x");
		File.WriteAllText(SystemDir("story_1") + "notes.txt", "x");

		Click("ResetCampaignButton");
		Assert.True(UI("InfoPanel").activeSelf);
		Assert.Equal("No way!", UI("InfoCancelButton").transform.Find("Label").GetComponent<UILabel>().text);
		// Pressing OK on the confirmation panel, whose cancel button reads "No way!".
		UICamera.Press(UI("InfoOKButton"), true);
		Engine.Frame();

		Assert.False(MissionStats.IsMissionComplete("Tempus"));
		Assert.False(File.Exists(SystemDir("story_1") + "Telos-auto.cw3"));
		// The reset removes the mission's save but leaves other files in the system dir.
		Assert.True(File.Exists(SystemDir("story_1") + "notes.txt"));
		Assert.Equal("story_0", SystemManager.instance.GUID);
		Assert.True(InhibitedManager.IsInhibited("story_1"));
		Assert.False(SectorManager.instance.CanWarpTo("story_1"));
		// Stats are cleared in memory and reloaded from disk, so the check shows that the reset
		// was also saved.
		MissionStats.ReadXML(new XmlDocument());
		SaveGameManager.LoadMissionStats();
		Assert.Null(MissionStats.GetData("Tempus"));
	}

	[Fact]
	public void ArchivedTransmissionsShowTheSystemsMessagesAndTheConversationIsEditedAndKept()
	{
		OpenGal(1);
		Assert.False(UI("MessageDialog").activeSelf);
		Click("ArchivedTransmissions");
		Assert.True(UI("MessageDialog").activeSelf);
		Assert.StartsWith("Commander, the creeper", Label("MessageText"));
		Assert.Equal("Lia", Label("CharacterName"));
		Click("NextButton");
		Assert.Equal("Understood. Beginning operations.", Label("MessageText"));
		// On the last message the next button reads CLOSE.
		Assert.Equal("CLOSE", UI("NextButton").transform.Find("Label").GetComponent<UILabel>().text);
		Click("NextButton");
		Assert.False(UI("MessageDialog").activeSelf);

		// In sector 999 (edit mode) the edited conversation is saved with the system.
		GalManager.editMode = true;
		OpenGal(999);
		Click("ArchivedTransmissions");
		// Sector 999 has no messages yet, so the dialog stays shut and the conversation editor is
		// opened instead.
		Assert.False(UI("MessageDialog").activeSelf);
		Click("ConversationButton");
		Assert.True(Shows("Conversation"));
		Press("Add Message");
		Assert.True(GUI.Drawn.Any(c => c.value == "Type message here."));
		Press("Close");
		Assert.False(Shows("Conversation"));

		OpenGal(999);
		Click("ArchivedTransmissions");
		Assert.True(UI("MessageDialog").activeSelf);
		// Reopened, the sector shows the added message, so it was saved with the system.
		Assert.Equal("Type message here.", Label("MessageText"));
	}

	[Fact]
	public void EditPlanetRenamesThePlanetAndTheNameIsKept()
	{
		OpenGal(1);
		GalObject planet = SystemManager.instance.currentGalObject;
		Click("EditPlanetButton");
		// the window's title heads it in the middle of the screen, its fields lie inside
		Rect title = GUI.Drawn[0].rect;
		Assert.Equal("Planet", GUI.Drawn[0].text);
		// The window is 400 wide and centred horizontally, so its x is half the screen width minus
		// 200.
		Assert.Equal(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 60, 400, title.height), title);
		Assert.All(GUI.Drawn.Skip(1), c => Assert.True(c.rect.y >= title.yMax && c.rect.x >= title.x && c.rect.xMax <= title.xMax, c.text));
		GUI.QueueText(0, "New Tempus");
		// Two frames pass so the field's change reaches both the mission label and the planet's
		// own label.
		Engine.Frames(2);
		Assert.Equal("New Tempus", Label("MissionTitleLabel"));
		Assert.Equal("New Tempus", planet.GetComponent<UILabel>().text);
		Press("Close");
		Assert.False(Shows("Planet"));

		OpenGal(1);
		Assert.Equal("New Tempus", Label("MissionTitleLabel"));
		// The same planet stays selected after the reload, now under its new name.
		Assert.Equal(planet.guid, SystemManager.instance.currentGalObject.guid);
	}

	[Fact]
	public void OrbitingPlanetsSettingMovesThePlanetsAndIsSaved()
	{
		// The setting is written to disk first so the scene starts with planets orbiting.
		GameSettings.orbitingPlanets = true;
		GameSettings.Write();
		OpenGal(1);
		Transform tempus = GameObject.Find("System/Planets/Planet Tempus").transform;
		Vector3 before = tempus.position;
		Engine.Frames(10);
		Assert.NotEqual(before, tempus.position);

		Click("OrbitingPlanetsCheckbox");
		Assert.False(GameSettings.orbitingPlanets);
		before = tempus.position;
		Engine.Frames(10);
		Assert.Equal(before, tempus.position);
		// Setting the value to true in memory and then reading the file gives false, which proves
		// the checkbox saved its change.
		GameSettings.orbitingPlanets = true;
		GameSettings.Read();
		Assert.False(GameSettings.orbitingPlanets);

		OpenGal(1);
		Assert.False(UI("OrbitingPlanetsCheckbox").GetComponent<UICheckbox>().isChecked);
	}

	[Fact]
	public void MainMenuSavesTheSystemAndTheGalaxyReopensWhereTheShipWas()
	{
		OpenGal(1);
		InhibitedManager.SetInhibited("story_1", false);
		Warp("story_1");
		UICamera.Click(GameObject.Find("System/Planets/Planet Far York"));
		Click("MainMenuButton");
		// Engine.Log records scene loads; the saved system and planet are checked by reopening the
		// sector.
		Assert.Contains("Loaded scene MainMenu", Engine.Log);
		Engine.Frame();

		OpenGal(1);
		Assert.Equal("story_1", SystemManager.instance.GUID);
		Assert.Equal("Far York", SystemManager.instance.currentGalObject.guid);
		Assert.Equal("Far York", Label("MissionTitleLabel"));
	}

	[Fact]
	public void ResultsShowTheWonMissionAndFreeItsSystem()
	{
		SectorManager.ID = 1;
		// A time of 30 * 75 = 2250 shows as 1:15.0, that is 75 seconds at 30 counts per second.
		MissionStats.SetData("Carcere", 1234, 30 * 75);
		ResultsManager.missionGUID = "Carcere";
		ResultsManager.missionTitle = "Carcere";
		ResultsManager.dmdCode = null;
		// Showing the results frees the named system.
		GameSpace.systemGUIDToUninhibit = "story_1";
		InhibitedManager.SetInhibited("story_1", true);
		Engine.LoadScene("Results");
		Engine.Frame();
		Assert.True(Shows("Carcere"));
		Assert.True(Shows("Score: 1234"));
		Assert.True(Shows("Time: 1:15.0"));
		Assert.False(InhibitedManager.IsInhibited("story_1"));

		Press("Continue");
		Assert.Equal("Gal", Application.loadedLevelName);

		// With no sector (-1), Continue goes to the main menu instead of Gal.
		SectorManager.ID = -1;
		Engine.LoadScene("Results");
		Engine.Frame();
		// The log is cleared so an earlier scene load cannot satisfy the check.
		Engine.Log.Clear();
		Press("Continue");
		Assert.Contains("Loaded scene MainMenu", Engine.Log);
	}

	[Fact]
	public void SectorAndSystemFilesRoundTrip()
	{
		GalManager.editMode = true;
		OpenGal(999);
		SystemManager sm = SystemManager.instance;
		// The added message gives the saved system a conversation, which must come back as
		// <m>kept</m>.
		UI("MessageDialog").GetComponent<MessageDialogManager>().AddMessage(2, "kept");
		SaveGameManager.SaveSector();
		SaveGameManager.SaveSystem();
		XmlDocument written = new XmlDocument();
		// Both documents are taken before the reload, so each can be compared with what the
		// reopened scene writes.
		sm.WriteXML(written);
		XmlDocument writtenSector = new XmlDocument();
		SectorManager.instance.WriteXML(writtenSector);

		OpenGal(999);
		XmlDocument read = new XmlDocument();
		SystemManager.instance.WriteXML(read);
		Assert.Equal(written.OuterXml, read.OuterXml);
		Assert.Contains("<m>kept</m>", read.OuterXml);
		XmlDocument readSector = new XmlDocument();
		SectorManager.instance.WriteXML(readSector);
		Assert.Equal(writtenSector.OuterXml, readSector.OuterXml);

		// Sector 0 is never saved, and 999 only in edit mode.
		GalManager.editMode = false;
		SectorManager.ID = 0;
		SaveGameManager.SaveSector();
		Assert.False(SaveGameManager.SectorDataExists());
	}
}
