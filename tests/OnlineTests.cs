/*
 * Runs the game's Colonial Space browser, the world projects window's upload form and the main
 * menu's update and news checks against a local MapServer, end to end. Each test gets a fresh
 * engine, home directory and server from the constructor, and Dispose stops and resets them. Seed
 * and Scores write maps, an index.xml and score files straight into the server's data directory.
 * OpenColonialSpace loads the scene and waits for the list. The assertions then read what
 * GUI.Drawn holds after queued input and frames, or the files that the server and the game wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using StandInServer;
using UnityEngine;
using Xunit;

// Colonial Space, map upload, update check and news against the server stand-in on 127.0.0.1.
public class OnlineTests : IDisposable
{
	/// <summary>
	/// The server's data directory under the test home. Seed, Scores and the assertions read and
	/// write the server's files here.
	/// </summary>
	private readonly string data;
	/// <summary>
	/// Started in the constructor on a free port and stopped in Dispose. Tests that stop it early
	/// check how the game behaves with no server.
	/// </summary>
	private readonly MapServer server;
	/// <summary>
	/// Set again by each OpenColonialSpace call.
	/// </summary>
	private ColonialSpaceManager csm;

	public OnlineTests()
	{
		// The engine and home are reset first so that the key file, server data and static
		// settings below land in a fresh place. ServerAddress.Use points the game at this server
		// before any scene loads.
		Engine.Reset();
		TestHome.Use();
		// The game sends this key with its requests. Tests match its MD5 in refused.txt and
		// reports.txt.
		File.WriteAllText(FileManager.GetKeyFile(), "TESTKEY-0042");
		data = Path.Combine(TestHome.Dir, "server");
		server = new MapServer(data, MapServer.FreePort());
		server.Start();
		ServerAddress.Use(server.Url);
		// Static values left by an earlier test are cleared here. OpenUploadForm sets the ID to
		// 999, and playing a downloaded map sets jumpIntoColonialSpacePlayMap.
		SectorManager.ID = -1;
		MainMenu.jumpIntoColonialSpace = false;
		MainMenu.jumpIntoColonialSpacePlayMap = null;
		// The page shown is kept across openings of Colonial Space in a run of the game.
		typeof(ColonialSpaceManager).GetField("currentPage", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
	}

	public void Dispose()
	{
		// The server is stopped before the engine reset. A test that already stopped it calls Stop
		// a second time here.
		server.Stop();
		Engine.Reset();
	}

	// ----- helpers -----

	private static void WaitFor(Func<bool> done)
	{
		// Polls up to 6000 times, sleeping 5 ms and running one frame each time, so the wait is at
		// least 30 s plus frame time. The final assert turns a timeout into a test failure instead
		// of a hang.
		for (int i = 0; i < 6000 && !done(); i++)
		{
			Thread.Sleep(5);
			Engine.Frame();
		}
		Assert.True(done());
	}

	// A pressed IMGUI button acts in one pass; what it changed is drawn by the next.
	private static void Press(string button)
	{
		GUI.QueueButton(button);
		Engine.Frames(2);
	}

	private static bool Shows(string text)
	{
		// This is an exact match on a control's text anywhere in GUI.Drawn, so labels that carry a
		// count must be found by prefix instead.
		return GUI.Drawn.Any(c => c.text == text);
	}

	// The map numbers of the boxes drawn, in drawing order.
	private static List<int> ShownIds()
	{
		List<int> ids = new List<int>();
		List<GUI.Control> drawn = GUI.Drawn;
		// The loop stops one short so that i + 1 is always an index. Each "Map #:" label is
		// followed by the control holding that box's number. int.Parse throws if that control's
		// text is not a number.
		for (int i = 0; i + 1 < drawn.Count; i++)
		{
			if (drawn[i].text == "Map #:")
			{
				ids.Add(int.Parse(drawn[i + 1].text));
			}
		}
		return ids;
	}

	private static byte[] SmallMap(int w, int h, string tag)
	{
		// Builds the smallest save with only a width, a height and a tag, then LZMA-compresses it.
		// The tag makes each map's bytes, and so its MD5 guid, differ. For example, id 3 gives tag
		// "map3".
		string xml = "<Game><Info><Width>" + w + "</Width><Height>" + h + "</Height><Tag>" + tag + "</Tag></Info></Game>";
		return SevenZip.Compression.LZMA.SevenZipHelper.Compress(Encoding.UTF8.GetBytes(xml));
	}

	// A playable map made in the world editor (so it carries no GUID of its own).
	private static byte[] EditorMap(string name)
	{
		// The 64x48 size matches Rec's defaults. Two frames let the new Game scene start before
		// SaveMission(null) writes the base save file, whose bytes are returned.
		string dir = FileManager.CreateWorldEditorDirectory(name);
		GameSpace.GAMESPACE_WIDTH = 64;
		GameSpace.GAMESPACE_HEIGHT = 48;
		GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, dir, name);
		Engine.LoadScene("Game");
		Engine.Frames(2);
		GameSpace.instance.SaveMission(null);
		return File.ReadAllBytes(FileManager.GetWorldEditorSaveFile(dir));
	}

	/// <summary>
	/// One map record on the server. guid is the MD5 of bytes, so bytes must be set before guid is
	/// read; Seed fills it for records that have none.
	/// </summary>
	private class Rec
	{
		public int id, w = 64, h = 48, downloads;
		public string title, author = "ann", desc = "", rating = "0";
		public int numRatings;
		public byte[] bytes;
		public string guid { get { return MD5.Hash(bytes); } }
	}

	// Puts the maps on the server with their records (as uploads would have left them).
	private void Seed(params Rec[] recs)
	{
		// The index is written whole on each call. A second Seed therefore replaces the earlier
		// records in index.xml, although their .cw3 files stay.
		Directory.CreateDirectory(Path.Combine(data, "maps"));
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("index");
		doc.AppendChild(root);
		foreach (Rec r in recs)
		{
			// Maps without bytes get a SmallMap of their own size, tagged by id.
			if (r.bytes == null)
			{
				r.bytes = SmallMap(r.w, r.h, "map" + r.id);
			}
			// The map file is named "<id>.cw3", matching the "file" element below.
			File.WriteAllBytes(Path.Combine(data, "maps", r.id + ".cw3"), r.bytes);
			XmlElement m = doc.CreateElement("map");
			root.AppendChild(m);
			// The ts value grows with the id, so higher ids count as newer and come first in the
			// default list. The email is empty and topic is the same for every map.
			string[][] fields =
			{
				new[] { "id", r.id.ToString() }, new[] { "file", r.id + ".cw3" }, new[] { "guid", r.guid }, new[] { "ts", (1400000000 + r.id).ToString() },
				new[] { "title", r.title ?? "Map " + r.id }, new[] { "author", r.author }, new[] { "email", "" }, new[] { "desc", r.desc },
				new[] { "width", r.w.ToString() }, new[] { "height", r.h.ToString() }, new[] { "downloads", r.downloads.ToString() },
				new[] { "rating", r.rating }, new[] { "numRatings", r.numRatings.ToString() }, new[] { "topic", "7" }
			};
			foreach (string[] f in fields)
			{
				XmlElement e = doc.CreateElement(f[0]);
				e.InnerText = f[1];
				m.AppendChild(e);
			}
		}
		doc.Save(Path.Combine(data, "index.xml"));
	}

	private void Scores(Rec r, params string[] lines)
	{
		// Writes one tab-separated line per score into scores/<guid>.txt, ending with a newline.
		// The first field is the player and the second is a team, which may be empty; the tests
		// show a team as "name [team]".
		File.WriteAllText(Path.Combine(data, "scores", r.guid + ".txt"), string.Join("\n", lines) + "\n");
	}

	private void OpenColonialSpace()
	{
		// One frame after Show starts the fetch. The wait then lasts until the retrieving message
		// is gone, and the last frame draws the list.
		Engine.LoadScene("ColonialSpace");
		csm = GameObject.Find("ColonialSpace").GetComponent<ColonialSpaceManager>();
		csm.Show(true);
		Engine.Frame();
		WaitFor(() => !Shows("Retrieving Map List from Server..."));
		Engine.Frame();
	}

	private static string BaseMapFile(int id)
	{
		// Maps are stored in folders of 100 by id. For example, id 7 gives maps/0/7 and id 123
		// gives maps/100/123. Callers add ".cw3" for the base file or "-auto.cw3" for the auto
		// save.
		return FileManager.GetColonialSpaceDir() + "maps/" + (id / 100 * 100) + "/" + id;
	}

	// ----- Colonial Space -----

	[Fact]
	public void TheMapListIsFetchedPagedAndItsThumbnailsCached()
	{
		Seed(Enumerable.Range(1, 6).Select(i => new Rec { id = i }).ToArray());
		OpenColonialSpace();
		// 1280x720 holds two rows of two boxes: newest first.
		Assert.Equal(new[] { 6, 5, 4, 3 }, ShownIds());
		// The filter button's label carries the number of maps that pass, here all six.
		Assert.True(Shows("Apply Filters (6)"));
		// Pressing page "2" shows the two oldest maps.
		Press("2");
		Assert.Equal(new[] { 2, 1 }, ShownIds());
		Assert.True(File.Exists(FileManager.GetColonialSpaceDir() + "LastMetaData"));

		// Thumbnails arrive in the background. Each cached file must have the same size as the
		// server's copy with the same name.
		WaitFor(() => Directory.GetFiles(FileManager.GetColonialSpaceDir() + "thumbnails", "*", SearchOption.AllDirectories).Length == 6);
		foreach (string tn in Directory.GetFiles(FileManager.GetColonialSpaceDir() + "thumbnails", "*", SearchOption.AllDirectories))
		{
			Assert.Equal(new FileInfo(Path.Combine(data, "thumbnails", Path.GetFileName(tn))).Length, new FileInfo(tn).Length);
		}
		Assert.True(GUI.Drawn.Any(c => c.kind == "Texture"));
	}

	[Fact]
	public void TheCachedListIsShownWithoutTheServerAndARefusalIsShown()
	{
		Seed(new Rec { id = 1 }, new Rec { id = 2 });
		OpenColonialSpace();
		Assert.Equal(new[] { 2, 1 }, ShownIds());

		// With the server down, the second opening still shows both maps from what the first
		// opening left on disk.
		server.Stop();
		OpenColonialSpace();
		Assert.Equal(new[] { 2, 1 }, ShownIds());

		// The server refuses this key: its message replaces the list.
		MapServer refusing = new MapServer(data, MapServer.FreePort());
		refusing.Start();
		ServerAddress.Use(refusing.Url);
		// Listing the key's MD5 in refused.txt makes the server refuse this key.
		File.WriteAllText(Path.Combine(data, "refused.txt"), MD5.Hash("TESTKEY-0042") + "\n");
		Press("Refresh Map List From Server");
		WaitFor(() => Shows("This game key is not allowed to use Colonial Space."));
		refusing.Stop();
	}

	[Fact]
	public void TextAndRangeFiltersPickTheMaps()
	{
		// A taller window fits every box of these tests on one page.
		Screen.SetResolution(1800, 1400, false);
		Seed(new Rec { id = 1, w = 40, h = 40, author = "ann", title = "Red Sea", desc = "calm #easy" },
			new Rec { id = 2, w = 120, h = 80, author = "bob", title = "Blue Moon", desc = "hard fight", rating = "8.5", numRatings = 4 },
			new Rec { id = 3, w = 200, h = 150, author = "Bob", title = "Green Hill", desc = "long #epic", rating = "4", numRatings = 1 });
		OpenColonialSpace();
		Assert.Equal(new[] { 3, 2, 1 }, ShownIds());

		// Clears the filters, types into the numbered text field and runs one frame for the text
		// to take. It then presses the apply button, which is found by prefix because its label
		// carries a count.
		Func<int, string, List<int>> filter = (field, text) =>
		{
			Press("Clear");
			GUI.QueueText(field, text);
			Engine.Frame();
			Press(GUI.Drawn.First(c => c.text.StartsWith("Apply Filters")).text);
			return ShownIds();
		};
		// fields: 0 start #, 1 text, 2 min rating, 3 num ratings, 4/5 min/max width, 6/7 min/max height
		Assert.Equal(new[] { 3, 2 }, filter(1, "author:BOB"));
		Assert.Equal(new[] { 2 }, filter(1, "title:moon"));
		Assert.Equal(new[] { 3 }, filter(1, "tag:epic"));
		Assert.Equal(new[] { 2 }, filter(1, "desc:fight"));
		Assert.Equal(new[] { 1 }, filter(1, "ann calm"));
		// Start # 2 leaves maps 2 and 1.
		Assert.Equal(new[] { 2, 1 }, filter(0, "2"));
		// A minimum rating of 5 keeps only map 2 (8.5); a minimum of 2 ratings also keeps only map
		// 2, which has 4.
		Assert.Equal(new[] { 2 }, filter(2, "5"));
		Assert.Equal(new[] { 2 }, filter(3, "2"));
		// Width 100 or more keeps maps 3 (200) and 2 (120). At most 150 keeps maps 2 (120) and 1
		// (40).
		Assert.Equal(new[] { 3, 2 }, filter(4, "100"));
		Assert.Equal(new[] { 2, 1 }, filter(5, "150"));
		// Height 100 or more keeps map 3 (150). At most 50 keeps map 1 (40).
		Assert.Equal(new[] { 3 }, filter(6, "100"));
		Assert.Equal(new[] { 1 }, filter(7, "50"));
		// The last filter is kept in the settings as its text.
		Assert.Equal("50", GameSettings.cs_maxHeight);
	}

	[Fact]
	public void StateFiltersComeFromTheSettingsAndThePlayersRecords()
	{
		Screen.SetResolution(1800, 1400, false);
		Rec[] r = Enumerable.Range(1, 5).Select(i => new Rec { id = i }).ToArray();
		Seed(r);
		// Map 1 is a favourite and map 5 is hidden. Map 2 has a score, a time and the player's
		// rating of 9. Map 3 has only an auto save and map 4 only a base file.
		SaveGameManager.SaveFavorites(new HashSet<string> { r[0].guid });
		SaveGameManager.SaveHidden(new HashSet<string> { r[4].guid });
		MissionStats.SetData(r[1].guid, 100, 3000);
		MissionStats.SetRating(r[1].guid, 9);
		Directory.CreateDirectory(Path.GetDirectoryName(BaseMapFile(3)));
		File.WriteAllBytes(BaseMapFile(3) + "-auto.cw3", r[2].bytes);
		File.WriteAllBytes(BaseMapFile(4) + ".cw3", r[3].bytes);

		// Clears every state filter and the minimum rating, applies one change, then reopens
		// Colonial Space so that the list is built from the settings.
		Func<Action, List<int>> with = set =>
		{
			GameSettings.cs_favoriteFilter = GameSettings.cs_inprogressFilter = GameSettings.cs_completedFilter = false;
			GameSettings.cs_notPlayedFilter = GameSettings.cs_downloadedFilter = GameSettings.cs_myRatingsFilter = false;
			GameSettings.cs_minRating = string.Empty;
			set();
			OpenColonialSpace();
			return ShownIds();
		};
		// Hidden map 5 is left out even with no filter set.
		Assert.Equal(new[] { 4, 3, 2, 1 }, with(() => { }));
		Assert.Equal(new[] { 1 }, with(() => GameSettings.cs_favoriteFilter = true));
		Assert.Equal(new[] { 2 }, with(() => GameSettings.cs_completedFilter = true));
		Assert.Equal(new[] { 3 }, with(() => GameSettings.cs_inprogressFilter = true));
		// "Not played" keeps map 4, which is only downloaded, and map 1, which is only a
		// favourite.
		Assert.Equal(new[] { 4, 1 }, with(() => GameSettings.cs_notPlayedFilter = true));
		Assert.Equal(new[] { 4 }, with(() => GameSettings.cs_downloadedFilter = true));
		// "My ratings" with a minimum of 5 matches map 2's rating of 9.
		Assert.Equal(new[] { 2 }, with(() => { GameSettings.cs_myRatingsFilter = true; GameSettings.cs_minRating = "5"; }));

		with(() => { });
		// The sixth unnamed toggle, queued true after five false ones, shows the hidden maps: only
		// map 5.
		GUI.QueueToggle("", false);
		GUI.QueueToggle("", false);
		GUI.QueueToggle("", false);
		GUI.QueueToggle("", false);
		GUI.QueueToggle("", false);
		GUI.QueueToggle("", true);
		Engine.Frame();
		Press(GUI.Drawn.First(c => c.text.StartsWith("Apply Filters")).text);
		Assert.Equal(new[] { 5 }, ShownIds());
	}

	[Fact]
	public void EverySortOrderOfTheListWorks()
	{
		Screen.SetResolution(1800, 1400, false);
		Rec a = new Rec { id = 1, w = 100, h = 100, rating = "3" };
		Rec b = new Rec { id = 2, w = 50, h = 50, rating = "9" };
		Rec c = new Rec { id = 3, w = 200, h = 20, rating = "6" };
		Seed(a, b, c);
		// Map 1 has two scores with times 9000 and 6000, map 3 has one with time 3000, and map 2
		// has none.
		Scores(a, "u1\t\t500\t9000", "u2\t\t400\t6000");
		Scores(c, "u3\tg\t100\t3000");
		OpenColonialSpace();
		Assert.Equal(new[] { 3, 2, 1 }, ShownIds());

		// One frame takes the toggle and the next draws the new order. Ratings 9, 6, 3 give maps
		// 2, 3, 1.
		GUI.QueueToggle("Rating", true);
		Engine.Frame();
		Engine.Frame();
		Assert.Equal(new[] { 2, 3, 1 }, ShownIds());
		GUI.QueueToggle("Scores", true);
		Engine.Frames(2);
		// Map 1 leads with two scores, then map 3 with one, then map 2 with none.
		Assert.Equal(new[] { 1, 3, 2 }, ShownIds());
		GUI.QueueToggle("Median Time", true);
		Engine.Frames(2);
		// Map 2, with no scores, comes first, then map 3 (3000) and map 1 (times 6000 and 9000).
		Assert.Equal(new[] { 2, 3, 1 }, ShownIds());
		GUI.QueueToggle("Size", true);
		Engine.Frames(2);
		// The order matches area: 100x100, then 200x20, then 50x50.
		Assert.Equal(new[] { 1, 3, 2 }, ShownIds());
		GUI.QueueToggle("Reverse", true);
		Engine.Frames(2);
		// Reverse turns the size order around and is kept in the settings.
		Assert.Equal(new[] { 2, 3, 1 }, ShownIds());
		Assert.True(GameSettings.cs_reverseSort);
		GUI.QueueToggle("Reverse", false);
		Press("Random");
		Engine.Frame();
		// Only the set of maps is checked, since the random order is not fixed.
		Assert.Equal(new[] { 1, 2, 3 }, ShownIds().OrderBy(i => i));
		Assert.Equal(4, GameSettings.cs_sortBy);
		GUI.QueueToggle("Newest", true);
		Engine.Frames(2);
		Assert.Equal(new[] { 3, 2, 1 }, ShownIds());
	}

	[Fact]
	public void AMapIsDownloadedPlayedResumedFromItsSlotsAndRated()
	{
		// An editor map carries no GUID of its own, so after download the game takes its MD5 as
		// the GUID.
		Rec map = new Rec { id = 7, title = "Editor Map", bytes = EditorMap("Online") };
		Seed(map);
		// Clears the editor's Game scene before Colonial Space opens.
		Engine.Reset();
		OpenColonialSpace();
		Press("Details");
		Assert.True(Shows("Download"));
		Press("Download");
		WaitFor(() => File.Exists(BaseMapFile(7) + ".cw3"));
		Assert.Equal(map.bytes, File.ReadAllBytes(BaseMapFile(7) + ".cw3"));
		WaitFor(() => Shows("Play"));

		Press("Play");
		Assert.True(Shows("Launching Mission..."));
		WaitFor(() => Application.loadedLevelName == "Game");
		Assert.Equal(map.guid, GameSpace.instance.GUID);
		Engine.Frames(2);
		GameSpace.instance.LeaveWorld();
		// to the main menu, which goes on to key entry
		Engine.Frames(2);
		Assert.True(File.Exists(BaseMapFile(7) + "-auto.cw3"));
		// Leaving writes the auto save and records the map so that Colonial Space opens it next
		// time.
		Assert.Equal(map.guid, MainMenu.jumpIntoColonialSpacePlayMap);

		// Back in Colonial Space the played map opens by itself, with its save slots.
		OpenColonialSpace();
		// Opening Colonial Space consumes the recorded map.
		Assert.Null(MainMenu.jumpIntoColonialSpacePlayMap);
		Assert.True(Shows("Load a saved slot"));
		Assert.True(Shows("IN PROGRESS"));
		Press("Load");
		WaitFor(() => Application.loadedLevelName == "Game");
		// Loading keeps the base file as the load file name, even though the saved slot was
		// loaded.
		Assert.Equal(BaseMapFile(7) + ".cw3", GameSpace.GetLoadFileName());
		GameSpace.instance.LeaveWorld(true);
		Engine.Frames(2);

		OpenColonialSpace();
		// Rating: the favourite toggle, then NR, 1 .. 8.
		GUI.QueueToggle("", false);
		for (int i = 0; i < 8; i++)
		{
			GUI.QueueToggle("", false);
		}
		GUI.QueueToggle("", true);
		Engine.Frame();
		Press("Submit");
		WaitFor(() => !Shows("Rate Map:"));
		Assert.Equal(8, MissionStats.GetData(map.guid).rating);
		// The server received exactly one rating.
		Assert.Single(File.ReadAllLines(Path.Combine(data, "ratings.txt")));

		OpenColonialSpace();
		Press("Details");
		Press("Restart Mission");
		WaitFor(() => Application.loadedLevelName == "Game");
		Assert.Equal(map.guid, GameSpace.instance.GUID);
	}

	[Fact]
	public void MapsAreReportedFavouredHiddenAndTheirScoresShown()
	{
		Screen.SetResolution(1800, 1400, false);
		Rec a = new Rec { id = 1 };
		Rec b = new Rec { id = 2 };
		Seed(a, b);
		Scores(b, "cat\tteam\t300\t5400", "dog\t\t900\t9000");
		OpenColonialSpace();

		Press("Scores");
		WaitFor(() => Shows("dog"));
		// Scores are drawn highest first, so "dog" with 900 comes before "cat" with 300.
		Assert.True(Shows("cat [team]"));
		Assert.True(Shows("900"));
		Assert.True(GUI.Drawn.FindIndex(c => c.text == "dog") < GUI.Drawn.FindIndex(c => c.text == "cat [team]"));
		Press("Return to Map List");

		// favourite: the first box's toggle, after the six filter toggles and the random order's
		for (int i = 0; i < 7; i++)
		{
			GUI.QueueToggle("", false);
		}
		GUI.QueueToggle("", true);
		Engine.Frame();
		// The first box is map 2, the newest.
		Assert.Contains(b.guid, SaveGameManager.LoadFavorites());

		Press("Details");
		Press("Report");
		Assert.True(Shows("Specify a reason for reporting the map:"));
		// Text field 0 is the report reason.
		GUI.QueueText(0, "rude words");
		Engine.Frame();
		Press("Report Map");
		WaitFor(() => File.Exists(Path.Combine(data, "reports.txt")));
		// The report line holds the map's guid and then the key's MD5, separated by a tab.
		Assert.Contains(b.guid + "\t" + MD5.Hash("TESTKEY-0042"), File.ReadAllText(Path.Combine(data, "reports.txt")));
		Assert.Contains("rude words", File.ReadAllText(Path.Combine(data, "reports.txt")));
		Assert.Contains(b.guid, SaveGameManager.LoadReports());

		// back on the map's details, now marked
		Assert.True(Shows("Reported"));
		Press("Hide");
		// Once hidden, map 2 leaves the list.
		WaitFor(() => ShownIds().SequenceEqual(new[] { 1 }));
		Assert.Contains(b.guid, SaveGameManager.LoadHidden());

		// The text filter is cleared so that only the hidden toggle decides what shows.
		GameSettings.cs_textFilter = string.Empty;
		for (int i = 0; i < 5; i++)
		{
			GUI.QueueToggle("", false);
		}
		GUI.QueueToggle("", true);
		Engine.Frame();
		Press(GUI.Drawn.First(c => c.text.StartsWith("Apply Filters")).text);
		Assert.Equal(new[] { 2 }, ShownIds());
		Press("Details");
		Press("Un-Hide");
		Assert.DoesNotContain(b.guid, SaveGameManager.LoadHidden());
	}

	// ----- upload from the world projects window -----

	private string Finalize(string name)
	{
		// Writes an editor map into its own folder under the finalized directory and gives the
		// map's hash a score and time in MissionStats.
		byte[] bytes = EditorMap(name);
		string dir = FileManager.GetFinalizedDir() + name + "/";
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(dir + name + ".cw3", bytes);
		MissionStats.SetData(MD5.Hash(bytes), 10, 300);
		return dir;
	}

	private static void OpenUploadForm(string mapName)
	{
		// Sets the ID to 999 and loads the Gal scene, then clicks the world editor button to open
		// the world projects window. The map's file must be listed there before Upload opens the
		// form.
		SectorManager.ID = 999;
		Engine.LoadScene("Gal");
		Engine.Frame();
		UICamera.Click(UberFind.Find("UI Root (2D)", "WorldEditorButton"));
		Engine.Frame();
		Assert.True(Shows(mapName + ".cw3"));
		Press("Upload");
		Assert.True(Shows("Upload Map:"));
	}

	[Fact]
	public void AFinalizedMapIsUploadedWithTheLicenseAndMarkedUploaded()
	{
		string dir = Finalize("Gamma");
		OpenUploadForm("Gamma");
		// OK does not show until the license is accepted.
		Assert.False(Shows("OK"));
		// fields 0-2 are the world projects window's; then name, author, e-mail, description
		GUI.QueueText(4, "Me");
		GUI.QueueText(5, "me@example.org");
		GUI.QueueText(6, "A small\nmap");
		GUI.QueueToggle("Accept License Agreement", true);
		Engine.Frame();
		Press("OK");
		WaitFor(() => Shows("Map Successfully Uploaded!"));
		Assert.True(File.Exists(dir + "uploaded"));
		Assert.Equal("Me", GameSettings.mapAuthor);
		// Reading the settings back from disk shows that the license and e-mail were written, not
		// only held in memory.
		GameSettings.Read();
		Assert.True(GameSettings.onlineLicenseAccepted);
		Assert.Equal("me@example.org", GameSettings.mapEmail);

		XmlDocument index = new XmlDocument();
		index.Load(Path.Combine(data, "index.xml"));
		// The new record is looked up by the MD5 of the finalized file's bytes.
		XmlNode rec = index.SelectSingleNode("/index/map[guid='" + MD5.Hash(File.ReadAllBytes(dir + "Gamma.cw3")) + "']");
		Assert.Equal("Gamma", rec.SelectSingleNode("title").InnerText);
		Assert.Equal("A small\nmap", rec.SelectSingleNode("desc").InnerText);
		Assert.Equal("64", rec.SelectSingleNode("width").InnerText);
		// The upload also left a thumbnail, named by the map's guid, on the server.
		Assert.True(new FileInfo(Path.Combine(data, "thumbnails", rec.SelectSingleNode("guid").InnerText)).Length > 0);

		// The second OK closes the message. The map is then listed as uploaded, with no Upload
		// button.
		Press("OK");
		Assert.True(Shows("Uploaded"));
		Assert.False(Shows("Upload"));
	}

	[Fact]
	public void ARefusedOrUnsentUploadShowsWhy()
	{
		string dir = Finalize("Delta");
		File.WriteAllText(Path.Combine(data, "refused.txt"), MD5.Hash("TESTKEY-0042") + "\n");
		// With the license already accepted and written, the form's OK shows at once.
		GameSettings.onlineLicenseAccepted = true;
		GameSettings.Write();
		OpenUploadForm("Delta");
		Press("OK");
		WaitFor(() => Shows("This game key is not allowed to upload maps."));
		Assert.False(File.Exists(dir + "uploaded"));

		// With the server down, the first OK closes the refusal. Upload reopens the form and OK
		// sends again, which fails with a communication error.
		server.Stop();
		Press("OK");
		Press("Upload");
		Press("OK");
		WaitFor(() => GUI.Drawn.Any(c => c.text != null && c.text.StartsWith("Communication Error: ")));
		Assert.False(File.Exists(dir + "uploaded"));
	}

	// ----- the main menu's update check and news (the menu's code after the key check) -----

	private static void Call(object target, string method)
	{
		// Calls a non-public, parameterless instance method by name. GetMethod returns null for an
		// unknown name, so Invoke then throws.
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
	}

	[Fact]
	public void TheUpdatePanelShowsWhenTheServerHasANewerVersion()
	{
		FieldInfo newVersionAvailable = typeof(MainMenu).GetField("newVersionAvailable", BindingFlags.Static | BindingFlags.NonPublic);
		// The flag is static and outlives scenes, so it is reset before and after this test.
		newVersionAvailable.SetValue(null, false);
		Engine.LoadScene("MainMenu");
		Call(MainMenu.instance, "UpdateCheck");
		// A fixed pause is used because the flag is expected to stay false with the server's
		// default version.
		Thread.Sleep(500);
		Assert.False((bool)newVersionAvailable.GetValue(null));

		// A version above the 2.12 that the game writes into its saves counts as newer.
		server.Version = "2.13";
		Call(MainMenu.instance, "UpdateCheck");
		for (int i = 0; i < 4000 && !(bool)newVersionAvailable.GetValue(null); i++)
		{
			Thread.Sleep(5);
		}
		Assert.True((bool)newVersionAvailable.GetValue(null));
		// Reloading the menu shows the update panel from the flag.
		Engine.LoadScene("MainMenu");
		Assert.True(MainMenu.instance.updatePanel.activeSelf);
		newVersionAvailable.SetValue(null, false);
	}

	[Fact]
	public void TheNewsBarShowsTheServersNewsWithItsLinks()
	{
		// The news is one '|'-separated line of plain texts and "u=" items, each holding a link
		// followed by its label.
		File.WriteAllText(Path.Combine(data, "news.txt"), "New maps this week|u=http://forum.example/t1 Forum|and more|u=http://wiki.example/ Wiki\n");
		Engine.LoadScene("MainMenu");
		Call(MainMenu.instance, "NewsCheck");
		FieldInfo news = typeof(MainMenu).GetField("_news", BindingFlags.Instance | BindingFlags.NonPublic);
		for (int i = 0; i < 4000 && news.GetValue(MainMenu.instance) == null; i++)
		{
			Thread.Sleep(5);
		}
		// The button is queued before the frame that draws it. Pressing it adds the link to
		// Application.openedURLs.
		GUI.QueueButton("Wiki");
		Engine.Frame();
		Assert.True(Shows("New maps this week"));
		Assert.True(Shows("Forum"));
		Assert.True(Shows("and more"));
		Assert.Contains("http://wiki.example/", Application.openedURLs);
	}
}
