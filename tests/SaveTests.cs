/*
 * Plays generated missions in the Game scene through WorldTests, then checks that quick saves,
 * numbered and auto slots and the base file store and restore the same game state. It also checks
 * which file a load picks, how the mission GUID is chosen, and that MissionStats, artifact stats
 * and the Colonial Space lists persist and survive damaged or missing files. Slot builds a slot's
 * path from the base file. Xml reads any save through SaveGameManager.ReadData. UntilLoaded treats
 * a change of GameSpace.instance as a finished scene load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// Mission saves (quick, slots, auto, the base file) and the progress files, from the
// Game scene.
public class SaveTests : IDisposable
{
	const int UNIT = CreeperSimulation.CREEPER_UNIT;

	public SaveTests()
	{
		Engine.Reset();
		TestHome.Use();
		SectorManager.ID = -1;
		// The setting is static, so a test that turns autosave off must not affect the next test.
		GameSettings.noAutoSave = false;
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	static string Slot(string baseFile, string slot)
	{
		// Drops the extension and appends the slot. For example, "m.cw3" with slot "2" gives
		// "m-2.cw3"; slot "0" is the quick save and "auto" is the auto save.
		return Path.ChangeExtension(baseFile, null) + "-" + slot + ".cw3";
	}

	static XmlDocument Xml(string file)
	{
		XmlDocument doc = new XmlDocument();
		// ReadData returns the decoded bytes of a save, which are parsed as XML.
		doc.Load(new MemoryStream(SaveGameManager.ReadData(file)));
		return doc;
	}

	static void Key(KeyCode key)
	{
		// The key is held for exactly one frame.
		Input.SetKey(key, true);
		Engine.Frame();
		Input.SetKey(key, false);
	}

	// Frames until a requested scene load has happened.
	static void UntilLoaded()
	{
		GameSpace old = GameSpace.instance;
		// Waits at most 60 frames for a new GameSpace, then asserts so that a load that never
		// happens fails the test.
		for (int i = 0; i < 60 && GameSpace.instance == old; i++)
		{
			Engine.Frame();
		}
		Assert.NotSame(old, GameSpace.instance);
	}

	// A generated mission played for a while: creeper from its emitters, digitalis, some state.
	static GameSpace PlayedMission(string guid)
	{
		GameSpace gs = WorldTests.PlayGuid(guid);
		for (int x = 0; x < 10; x++)
		{
			// Growth spots are placed on row 1 at x 0 to 9. Creeper is added at (0,1) and removed
			// at (5,8). Unpausing and 90 frames let the simulation change the state before it is
			// saved.
			gs.digitalis.AddGrowthSpot(x, 1, true);
		}
		gs.creeperSimulation.AddCreeper(0, 1, 2 * UNIT);
		gs.creeperSimulation.AddCreeper(5, 8, -UNIT);
		gs.additionalScore = 123;
		gs.cnMoveCount = 2;
		WorldTests.TogglePause();
		for (int i = 0; i < 90; i++)
		{
			Engine.Frame();
		}
		return gs;
	}

	// The parts of a save that must come back the same; unit, ammo and packet order may differ.
	static void AssertSameState(XmlDocument a, XmlDocument b)
	{
		foreach (string part in new[] { "/Game/Info", "/Game/Terrain", "/Game/Creeper", "/Game/Digitalis" })
		{
			Assert.Equal(a.SelectSingleNode(part).OuterXml, b.SelectSingleNode(part).OuterXml);
		}
		foreach (string part in new[] { "/Game/Units", "/Game/Ammo", "/Game/Packets" })
		{
			// Children are compared as a sorted list of their XML, so only their order may differ.
			Func<XmlDocument, string[]> items = d => d.SelectSingleNode(part).ChildNodes.Cast<XmlNode>().Select(n => n.OuterXml).OrderBy(s => s).ToArray();
			Assert.Equal(items(a), items(b));
		}
	}

	[Fact]
	public void QuickSaveAndQuickLoadBringBackTheSameGame()
	{
		GameSpace gs = PlayedMission("QuickOne");
		string baseFile = GameSpace.GetLoadFileName();
		Key(KeyCode.F5);
		string quick = Slot(baseFile, "0");
		Assert.True(File.Exists(quick));
		// F5 writes slot 0 and leaves the base file untouched.
		Assert.False(File.Exists(baseFile));
		XmlDocument saved = Xml(quick);
		Func<string, string> text = path => saved.SelectSingleNode(path).InnerText;
		int[] live = XMLHelper.GetIntArrayFromCSV(text("/Game/Digitalis/Live"));
		Assert.Contains(live, v => v > 0);

		// Thirty more frames move the game away from the save, so the checks below can only pass
		// if F9 brings the save back.
		for (int i = 0; i < 30; i++)
		{
			Engine.Frame();
		}
		Key(KeyCode.F9);
		UntilLoaded();
		gs = WorldTests.Launched();
		Assert.Equal("QuickOne", gs.GUID);
		Assert.Equal(int.Parse(text("/Game/Info/UpdateCount")), gs.updateCount);
		Assert.Equal(XMLHelper.GetIntArrayFromCSV(text("/Game/Creeper/Amounts")), gs.creeperSimulation.creeper);
		Assert.Equal(live, gs.digitalis.live);
		Assert.Equal(double.Parse(text("/Game/Info/RandSeed"), System.Globalization.CultureInfo.InvariantCulture), gs.randSeed);
		Assert.Equal(123, gs.additionalScore);
		Assert.Equal(2, gs.cnMoveCount);
		Assert.Equal(saved.SelectNodes("/Game/Units/*").Count, GameObject.FindGameObjectsWithTag("UnitTag").Length);

		// saved again as it came back, the file says the same
		gs.SaveMission("1");
		// A save taken right after loading must match the loaded one in every compared part.
		AssertSameState(saved, Xml(Slot(baseFile, "1")));
	}

	[Fact]
	public void TheMenuSavesToASlotAndLoadsIt()
	{
		GameSpace gs = PlayedMission("SlotOne");
		string baseFile = GameSpace.GetLoadFileName();
		WorldTests.Press("MenuButton");
		Assert.True(gs.menuPanel.active);
		WorldTests.Press("SaveButton2");
		Assert.True(File.Exists(Slot(baseFile, "2")));
		int updates = gs.updateCount;
		Assert.False(File.Exists(Slot(baseFile, "3")));
		// an empty slot loads nothing
		WorldTests.Press("LoadButton3");
		Engine.Frames(20);
		Assert.Same(gs, GameSpace.instance);

		WorldTests.Press("LoadButton2");
		UntilLoaded();
		gs = WorldTests.Launched();
		Assert.Equal(updates, gs.updateCount);
		Assert.Equal("SlotOne", gs.GUID);
	}

	[Fact]
	public void LeavingTheWorldSavesTheAutoSlotWhichLoadsNextTime()
	{
		GameSpace gs = PlayedMission("AutoOne");
		string baseFile = GameSpace.GetLoadFileName();
		int updates = gs.updateCount;
		gs.LeaveWorld();
		Engine.Frame();
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.True(File.Exists(Slot(baseFile, "auto")));

		Engine.Reset();
		// Loading with slot "auto" restores the game as it was when the world was left.
		GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, baseFile, "auto", null, null, "AutoOne", "AutoOne");
		gs = WorldTests.Play();
		Assert.Equal(updates, gs.updateCount);

		// with autosave off, leaving writes nothing
		File.Delete(Slot(baseFile, "auto"));
		GameSettings.noAutoSave = true;
		gs.LeaveWorld();
		Engine.Frame();
		Assert.False(File.Exists(Slot(baseFile, "auto")));
	}

	[Fact]
	public void ASlotWithoutItsFileLoadsTheBaseFile()
	{
		GameSpace gs = PlayedMission("BaseOne");
		string baseFile = GameSpace.GetLoadFileName();
		gs.SaveMission(null);
		int baseUpdates = gs.updateCount;
		Engine.Frames(30);
		// Slot 3 is saved 30 frames after the base file, so the two hold different update counts.
		gs.SaveMission("3");
		int slotUpdates = gs.updateCount;
		Assert.NotEqual(baseUpdates, slotUpdates);

		Engine.Reset();
		// Slot 2 has no file, so the load falls back to the base file. A null slot loads the base
		// file as well.
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, baseFile, "2", null, null, null);
		Assert.Equal(baseUpdates, WorldTests.Play().updateCount);
		Engine.Reset();
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, baseFile, "3", null, null, null);
		Assert.Equal(slotUpdates, WorldTests.Play().updateCount);
		Engine.Reset();
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, baseFile, null, null, null, null);
		Assert.Equal(baseUpdates, WorldTests.Play().updateCount);
	}

	[Fact]
	public void TheMissionGuidComesFromTheFileOrFromItsHash()
	{
		GameSpace gs = PlayedMission("Named");
		string named = GameSpace.GetLoadFileName();
		gs.SaveMission(null);
		// the editor's save leaves the GUID out
		string anonymous = FileManager.GetDataDir() + "anonymous.cw3";
		// Passing false leaves the GUID out of the save, as the world editor's save does.
		SaveGameManager.SaveMission(anonymous, false);
		Assert.Null(Xml(anonymous).SelectSingleNode("/Game/Info/GUID"));
		Assert.Equal("2.12", Xml(anonymous).SelectSingleNode("/Game/Info/gameVersion").InnerText);

		Engine.Reset();
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, named, null, null, null, null);
		Assert.Equal("Named", WorldTests.Play().GUID);
		Engine.Reset();
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, anonymous, null, null, null, null);
		// With no GUID in the file, the mission's GUID is the MD5 of the file's bytes.
		Assert.Equal(MD5.Hash(File.ReadAllBytes(anonymous)), WorldTests.Play().GUID);
	}

	[Fact]
	public void AWonMissionStoresItsStatsAndItsFrozenScoreSurvivesASave()
	{
		GameSpace gs = PlayedMission("Winner");
		ArtifactStats.ArtifactData key = new ArtifactStats.ArtifactData();
		key.GUID = "Winner-key";
		key.type = ArtifactStats.ARTIFACT_TYPE.SHIELD_KEY;
		// The artifact is only recorded on a win.
		gs.AddArtifactToApplyOnVictory(key);
		Assert.False(MissionStats.IsMissionComplete("Winner"));
		gs.WinMission();
		Engine.Frame();
		Assert.True(gs.completed);
		int score = gs.score;
		int time = gs.securedUpdateCount;
		Assert.True(MissionStats.IsMissionComplete("Winner"));
		Assert.Equal(score, MissionStats.GetData("Winner").score);
		Assert.Equal(time, MissionStats.GetData("Winner").completionTime);

		// kept in the progress files (compressed and enciphered), read back as written
		string stats = FileManager.GetDataDir() + "missionstats.dat";
		// The stats file does not hold the mission name in plain text.
		Assert.DoesNotContain("Winner", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(stats)));
		// Reading an empty document clears the stats in memory, so the values that follow come
		// back from the file.
		MissionStats.ReadXML(new XmlDocument());
		Assert.Null(MissionStats.GetData("Winner"));
		SaveGameManager.LoadMissionStats();
		Assert.Equal(score, MissionStats.GetData("Winner").score);
		Assert.Equal(time, MissionStats.GetData("Winner").completionTime);
		XmlDocument artifacts = new XmlDocument();
		artifacts.Load(new MemoryStream(SaveGameManager.ReadData(FileManager.GetDataDir() + "artifactstats.dat", true, true)));
		Assert.Equal("SHIELD_KEY", artifacts.SelectSingleNode("/ArtifactStats/Artifact[guid='Winner-key']/type").InnerText);

		// playing on, the score stays as it was at the win, also after a save and a load
		Engine.Frames(60);
		// After the win the score stays frozen while play goes on, and the save and load below
		// keep it.
		Assert.Equal(score, gs.score);
		Key(KeyCode.F5);
		Key(KeyCode.F9);
		UntilLoaded();
		gs = WorldTests.Launched();
		Assert.Equal(score, gs.score);
		Assert.Equal(time, gs.securedUpdateCount);

		// a slower win with a lower score beats no record
		Assert.False(MissionStats.SetData("Winner", score - 1, time + 1));
		Assert.True(MissionStats.SetData("Winner", score + 1, time + 1));
		Assert.Equal(time, MissionStats.GetData("Winner").completionTime);
	}

	[Fact]
	public void ColonialSpaceListsAreKeptAndADamagedOneReadsEmpty()
	{
		SaveGameManager.SaveFavorites(new HashSet<string> { "a", "b" });
		SaveGameManager.SaveHidden(new HashSet<string> { "c" });
		SaveGameManager.SaveReports(new HashSet<string>());
		Assert.Equal(new[] { "a", "b" }, SaveGameManager.LoadFavorites().OrderBy(s => s));
		Assert.Equal(new[] { "c" }, SaveGameManager.LoadHidden());
		Assert.Empty(SaveGameManager.LoadReports());

		// Nine bytes of junk read as an empty list, and so does a deleted file.
		File.WriteAllBytes(FileManager.GetColonialSpaceDir() + "favorites.dat", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
		Assert.Empty(SaveGameManager.LoadFavorites());
		File.Delete(FileManager.GetColonialSpaceDir() + "hidden.dat");
		Assert.Empty(SaveGameManager.LoadHidden());
	}

	[Fact]
	public void MissingOrDamagedFilesKeepWhatWasThere()
	{
		MissionStats.SetRating("Rated", 4);
		// Junk bytes and then a missing file both leave the rating of 4 that is already in memory.
		File.WriteAllBytes(FileManager.GetDataDir() + "missionstats.dat", new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 });
		SaveGameManager.LoadMissionStats();
		Assert.Equal(4, MissionStats.GetData("Rated").rating);
		File.Delete(FileManager.GetDataDir() + "missionstats.dat");
		SaveGameManager.LoadMissionStats();
		Assert.Equal(4, MissionStats.GetData("Rated").rating);

		// a damaged mission file gives the fallback size; a missing one loads nothing
		string bad = FileManager.GetDataDir() + "bad.cw3";
		File.WriteAllBytes(bad, new byte[] { 1, 2, 3 });
		int w, h;
		// A three-byte file cannot be read and gives 100 by 100.
		SaveGameManager.PreLoadMission(out w, out h, bad);
		Assert.Equal(100, w);
		Assert.Equal(100, h);
		GameSpace gs = WorldTests.PlayNew(30, 20);
		gs.creeperSimulation.AddCreeper(3, 3, UNIT);
		// Loading a file that does not exist leaves the running game's creeper as it was.
		SaveGameManager.LoadMission(FileManager.GetDataDir() + "missing.cw3");
		Assert.Equal(UNIT, gs.creeperSimulation.GetCreeper(3, 3, false));
	}
}
