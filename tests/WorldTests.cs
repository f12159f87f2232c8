/*
 * Runs the game world through the Game scene one Engine frame at a time and checks the terrain,
 * creeper, digitalis, map preview and generated maps. Each test first picks a map. PlayNew makes a
 * blank map of a chosen size with Prep, and PlayGuid makes a generated one with ProceduralPrep.
 * Play then loads the scene, and Launched steps frames until the picture is drawn and the first
 * update has run. The map size lives in static fields on GameSpace, so each test that wants a size
 * sets it itself. Launched leaves the game paused, so tests that run the simulation press the
 * pause button and step one frame before adding creeper.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// The world (terrain, creeper, digitalis, generated maps, the map preview), played in
// the Game scene as the start prepares it.
public class WorldTests : IDisposable
{
	/// <summary>
	/// Amounts are multiples of the creeper unit, so totals can be compared exactly, e.g. 20L *
	/// UNIT for twenty units.
	/// </summary>
	const int UNIT = CreeperSimulation.CREEPER_UNIT;

	/// <summary>
	/// Each test starts from a reset engine and home, with SectorManager.ID set to -1 before any
	/// scene loads.
	/// </summary>
	public WorldTests()
	{
		Engine.Reset();
		TestHome.Use();
		SectorManager.ID = -1;
	}

	/// <summary>
	/// Resetting again keeps a test's scene from reaching the next test.
	/// </summary>
	public void Dispose()
	{
		Engine.Reset();
	}

	// The Game scene after the map is drawn and the first update has launched it (still paused).
	internal static GameSpace Play()
	{
		Engine.LoadScene("Game");
		return Launched();
	}

	// Frames until the loaded Game scene has drawn its map and launched.
	internal static GameSpace Launched()
	{
		GameSpace gs = GameSpace.instance;
		// The loop is capped at 100 frames, so a launch that never finishes fails at the assert
		// below instead of hanging.
		for (int i = 0; i < 100 && (gs.terrain.initialRenderPending || gs.firstUpdate); i++)
		{
			Engine.Frame();
		}
		Assert.False(gs.firstUpdate);
		return gs;
	}

	internal static void Press(string name)
	{
		// The button is found by name under the 2D UI root, and a press down then up makes one
		// full click.
		GameObject button = UberFind.Find("UI Root (2D)", name);
		UICamera.Press(button, true);
		UICamera.Press(button, false);
	}

	// A blank map, as the world editor's Create makes it.
	internal static GameSpace PlayNew(int w, int h)
	{
		// The size goes into GameSpace's static fields before Prep; the blank-map test shows the
		// map takes it ("Map: 40x30").
		GameSpace.GAMESPACE_WIDTH = w;
		GameSpace.GAMESPACE_HEIGHT = h;
		// The project directory is made first and handed to Prep with the name, and the map's
		// saves go to it.
		string dir = FileManager.CreateWorldEditorDirectory("test");
		GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, dir, "test");
		return Play();
	}

	// The generated mission of a GUID, as a system's planet launches it.
	internal static GameSpace PlayGuid(string guid)
	{
		// The path is the data directory plus the GUID plus ".cw3"; the GUID test shows that with
		// no such file the map is generated from the GUID.
		GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetDataDir() + guid + ".cw3", null, null, null, guid, guid);
		return Play();
	}

	// The pause button, pressed as the player does.
	internal static void TogglePause()
	{
		Press("PauseButton");
	}

	static long Total(CreeperSimulation c)
	{
		// Each cell is widened to long before summing, so a large grid can't overflow int, and
		// negative cells (anti-creeper) subtract from the total.
		return c.creeper.Sum(v => (long)v);
	}

	// The editor's painting: new heights, then the map data and the picture made again.
	static void Paint(GameSpace gs, Func<int, int, int> height)
	{
		// Heights are row-major, at x + y * width; on a 20-wide map (7,5) is index 107.
		for (int y = 0; y < GameSpace.GAMESPACE_HEIGHT; y++)
		{
			for (int x = 0; x < GameSpace.GAMESPACE_WIDTH; x++)
			{
				gs.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH] = height(x, y);
			}
		}
		// The map data is rebuilt from the new heights before the picture is redrawn; the corners
		// test shows that shapes come from this step.
		gs.terrain.PostProcessTerrain();
		gs.terrain.RefreshAllTerrain();
	}

	[Fact]
	public void ANewMapIsBlankAndItsPictureIsBuiltBehindTheLoadingBar()
	{
		GameSpace.GAMESPACE_WIDTH = 40;
		GameSpace.GAMESPACE_HEIGHT = 30;
		string dir = FileManager.CreateWorldEditorDirectory("blank");
		GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, dir, "blank");
		Engine.LoadScene("Game");
		GameSpace gs = GameSpace.instance;
		UISlider bar = gs.loadingPanel.transform.Find("LoadingProgressBar").GetComponent<UISlider>();
		float last = 0;
		int frames = 0;
		// The do-while always runs at least one frame, and the bar may never go backwards between
		// frames.
		do
		{
			Engine.Frame();
			Assert.True(bar.sliderValue >= last);
			last = bar.sliderValue;
			frames++;
		}
		while (gs.terrain.initialRenderPending);
		// More than two frames shows that the picture is built over several updates, not at once.
		Assert.True(frames > 2, "built over several updates");
		Assert.Equal(1f, last);
		Assert.Equal(100f, gs.terrain.terrainImageMaker.renderPercentageDone);
		// The picture has PIXELS_PER_CELL pixels for each of the 40 cells across.
		Assert.Equal(40 * TerrainImageMaker.PIXELS_PER_CELL, gs.terrain.terrainImageMaker.terrainImage.width);
		Assert.All(gs.terrain.terrain, h => Assert.Equal(0, h));
		Assert.All(gs.terrain.mapData, m => Assert.Equal(0, m.shape));
		Assert.Equal(0, Total(gs.creeperSimulation));
		// One more frame passes before the MapSize label is read.
		Engine.Frame();
		Assert.Equal("Map: 40x30", GameObject.Find("MapSize").GetComponent<UILabel>().text);
		// the new map is kept in its project, so its saves go there
		Assert.Equal(dir + "/save.cw3", GameSpace.GetLoadFileName());
	}

	[Fact]
	public void AGuidWithNoFileGeneratesItsMapWithEmittersAndResources()
	{
		// The expected map is built straight from the same settings, outside the scene, so the
		// comparisons show the launched game uses the generator's output unchanged.
		ProceduralMap.Settings s = ProceduralMap.GetSettingsForGUID("Abc123", false);
		ProceduralMap expected = new ProceduralMap(s);
		expected.CreateMap();

		GameSpace gs = PlayGuid("Abc123");
		Assert.Equal("Abc123", gs.GUID);
		Assert.Equal(s.width, GameSpace.GAMESPACE_WIDTH);
		Assert.Equal(s.height, GameSpace.GAMESPACE_HEIGHT);
		Assert.Equal(expected.terrain, gs.terrain.terrain);
		Assert.Equal(expected.terrainTextures, gs.terrain.terrainTextures);
		Assert.Equal(expected.emitters.Count, gs.emitters.Count);
		Assert.True(gs.emitters.Count > 0);
		foreach (GameMap.MapEmitter me in expected.emitters)
		{
			// Emitters are matched by position only, in any order.
			Assert.Contains(gs.emitters, e => e.gameSpaceX == me.gameSpaceX && e.gameSpaceY == me.gameSpaceY);
		}
		Assert.Equal(expected.resourcePacks.Count, gs.resourcePacks.Count);
		// an emitter stands on flat, solid ground
		GameMap.MapEmitter first = expected.emitters[0];
		Assert.True(gs.IsTerrainFlat(3, 3, first.gameSpaceX, first.gameSpaceY));
	}

	[Fact]
	public void CreeperSpreadsFromAnEmitterTickByTick()
	{
		GameSpace gs = PlayNew(30, 20);
		// The emitter sits at the map's middle cell (15,10).
		GameObject emitter = gs.commandCenter.CreateUnit("Emitter", 15, 10, false);
		ProducerManager pm = emitter.GetComponent<ProducerManager>();
		TogglePause();
		Engine.Frame();
		Assert.False(gs.paused);

		int lastCells = 0;
		long lastTotal = 0;
		// Each step runs one production interval of frames, and both the total and the number of
		// covered cells must grow every time.
		for (int step = 0; step < 4; step++)
		{
			for (int i = 0; i < pm.productionInterval; i++)
			{
				Engine.Frame();
			}
			long total = Total(gs.creeperSimulation);
			int cells = gs.creeperSimulation.creeper.Count(v => v > 0);
			Assert.True(total > lastTotal);
			Assert.True(cells > lastCells);
			lastTotal = total;
			lastCells = cells;
		}
		// Creeper thins with distance from the emitter, and after four intervals the corner (0,0)
		// is still empty.
		Assert.True(gs.creeperSimulation.GetCreeper(15, 10, true) > gs.creeperSimulation.GetCreeper(18, 10, true));
		Assert.True(gs.creeperSimulation.GetCreeper(18, 10, true) > 0);
		Assert.Equal(0, gs.creeperSimulation.GetCreeper(0, 0, true));
		// what is cleared is gone, as the editor's Delete All Creeper does
		gs.creeperSimulation.ClearAllCreeper();
		Assert.Equal(0, Total(gs.creeperSimulation));
	}

	[Fact]
	public void APreviewOfASavedMapShowsGroundCreeperAndEnemies()
	{
		GameSpace gs = PlayNew(30, 20);
		// Columns 0 to 4 become void and the rest height 3.
		Paint(gs, (x, y) => x < 5 ? Terrain.VOID : 3);
		gs.commandCenter.CreateUnit("Emitter", 20, 10, false);
		gs.creeperSimulation.AddCreeper(10, 5, 3 * UNIT);
		gs.SaveMission(null);
		string file = GameSpace.GetLoadFileName();

		// The save is read back into XML and a GameMap, so the preview is made from the file and
		// not from the live game.
		XmlDocument xml = new XmlDocument();
		xml.Load(new MemoryStream(SaveGameManager.ReadData(file)));
		GameMap map = new GameMap();
		map.ReadXML(xml);
		Texture2D tex = map.GeneratePreviewTexture(FilterMode.Bilinear);
		int s = GameMap.PREVIEW_SCALE;
		Assert.Equal(30 * s, tex.width);
		Assert.Equal(20 * s, tex.height);
		Assert.Equal(FilterMode.Bilinear, tex.filterMode);
		// image rows run bottom to top
		Func<int, int, Color> cell = (x, y) => tex.GetPixel(x * s, (20 - 1 - y) * s);
		Assert.Equal(Color.black, cell(2, 2));
		Color ground = cell(15, 15);
		Assert.True(ground.r > 0.2f && ground.r < 0.9f);
		Color creeper = cell(10, 5);
		Assert.True(creeper.b > creeper.r && creeper.b > creeper.g);
		Assert.Equal(Color.red, cell(20, 10));
	}

	[Fact]
	public void CreeperRunsDownhillAndIsConservedAsItFlows()
	{
		GameSpace gs = PlayNew(20, 10);
		// a slope falling to the right
		Paint(gs, (x, y) => 9 - x / 2);
		TogglePause();
		Engine.Frame();
		gs.creeperSimulation.AddCreeper(2, 5, 5 * UNIT);
		long total = Total(gs.creeperSimulation);
		for (int i = 0; i < 300; i++)
		{
			Engine.Frame();
			// The total is checked on every frame, so flowing creeper is never made or lost.
			Assert.Equal(total, Total(gs.creeperSimulation));
		}
		int left = 0, right = 0;
		for (int y = 0; y < 10; y++)
		{
			for (int x = 0; x < 20; x++)
			{
				int c = gs.creeperSimulation.GetCreeper(x, y, true);
				// The split at x=10 puts heights 9..5 on the left and 4..0 on the right.
				if (x < 10)
				{
					left += c;
				}
				else
				{
					right += c;
				}
			}
		}
		Assert.True(right > left * 2, "most creeper is in the low half: " + left + " / " + right);
		Assert.True(gs.creeperSimulation.GetCreeper(19, 5, true) > 0);
	}

	[Fact]
	public void WallsAndVoidHoldNoCreeperAndBlockIt()
	{
		GameSpace gs = PlayNew(20, 10);
		// a wall down column 8, void over column 12
		for (int y = 0; y < 10; y++)
		{
			gs.terrain.walls[8 + y * 20] = 1000000;
		}
		// Paint sets only heights, so the wall written above stays in place.
		Paint(gs, (x, y) => x == 12 ? Terrain.VOID : 0);
		TogglePause();
		Engine.Frame();
		gs.creeperSimulation.AddCreeper(3, 5, 20 * UNIT);
		// Creeper is put straight onto the wall and void columns. Afterwards both hold nothing,
		// and the west still holds exactly the 20 units from (3,5), so nothing crossed the wall.
		gs.creeperSimulation.AddCreeper(8, 5, UNIT);
		gs.creeperSimulation.AddCreeper(12, 5, UNIT);
		gs.creeperSimulation.AddCreeper(10, 5, 5 * UNIT);
		for (int i = 0; i < 200; i++)
		{
			Engine.Frame();
		}
		for (int y = 0; y < 10; y++)
		{
			Assert.Equal(0, gs.creeperSimulation.GetCreeper(8, y, false));
			Assert.Equal(0, gs.creeperSimulation.GetCreeper(12, y, false));
			for (int x = 13; x < 20; x++)
			{
				Assert.Equal(0, gs.creeperSimulation.GetCreeper(x, y, false));
			}
		}
		long west = 0;
		for (int y = 0; y < 10; y++)
		{
			for (int x = 0; x < 8; x++)
			{
				west += gs.creeperSimulation.GetCreeper(x, y, false);
			}
		}
		Assert.Equal(20L * UNIT, west);
		// The creeper placed at column 10 stays between the wall and the void and spreads up to
		// row 0.
		Assert.True(gs.creeperSimulation.GetCreeper(11, 0, false) > 0);
	}

	[Fact]
	public void CreeperAndAntiCreeperCancelAndTheBiasPushesTheFlow()
	{
		GameSpace gs = PlayNew(20, 10);
		TogglePause();
		Engine.Frame();
		CreeperSimulation c = gs.creeperSimulation;
		c.AddCreeper(5, 5, 4 * UNIT);
		c.AddCreeper(6, 5, -3 * UNIT);
		// The signed total starts at 4 - 3 = 1 unit and stays there on every frame.
		long signed = Total(c);
		for (int i = 0; i < 200; i++)
		{
			Engine.Frame();
			Assert.Equal(signed, Total(c));
		}
		Assert.Equal(UNIT, signed);
		// The anti-creeper left over must be under 3% of the three units put in.
		long ac = -c.creeper.Where(v => v < 0).Sum(v => (long)v);
		Assert.True(ac < 3 * UNIT / 100, "the AC is used up: " + ac);

		// a rightward force sends the rest to the right edge
		c.ClearAllCreeper();
		c.AddCreeper(10, 5, 4 * UNIT);
		c.RIGHTBIAS = 50;
		for (int i = 0; i < 200; i++)
		{
			Engine.Frame();
		}
		Assert.True(c.GetCreeper(19, 5, true) > c.GetCreeper(1, 5, true));
		// One negative cell is added so that ClearAllAntiCreeper has something to remove;
		// afterwards no cell is below zero.
		c.AddCreeper(0, 0, -UNIT);
		c.ClearAllAntiCreeper();
		Assert.All(c.creeper, v => Assert.True(v >= 0));
	}

	[Fact]
	public void DigitalisGrowsFromCreeperAlongItsGrowthOnly()
	{
		GameSpace gs = PlayNew(20, 10);
		// Growth covers x 2..14 on row 5, and removing x=10 leaves a gap.
		for (int x = 2; x < 15; x++)
		{
			gs.digitalis.AddGrowthSpot(x, 5, true);
		}
		gs.digitalis.RemoveGrowthSpot(10, 5, true);
		TogglePause();
		Engine.Frame();
		gs.creeperSimulation.AddCreeper(2, 5, UNIT);
		for (int i = 0; i < 60; i++)
		{
			Engine.Frame();
			// Creeper is cleared after every frame, so only the start at (2,5) seeds digitalis. It
			// spreads along the growth to x=9, stops at the gap, and never reaches (11,5) or
			// (5,4), which have no growth.
			gs.creeperSimulation.ClearAllCreeper();
		}
		Assert.True(gs.digitalis.live[2 + 5 * 20] > 0);
		Assert.True(gs.digitalis.live[9 + 5 * 20] > 0, "spread along the growth");
		Assert.Equal(0, gs.digitalis.live[10 + 5 * 20]);
		Assert.Equal(0, gs.digitalis.live[11 + 5 * 20]);
		Assert.Equal(0, gs.digitalis.live[5 + 4 * 20]);
		// AC kills it where it lies
		gs.creeperSimulation.AddCreeper(3, 5, -UNIT);
		Engine.Frame();
		Assert.Equal(0, gs.digitalis.live[3 + 5 * 20]);
		gs.digitalis.ClearAllLiveDigitalis();
		Assert.All(gs.digitalis.live, v => Assert.Equal(0, v));
	}

	[Fact]
	public void ResizingInTheEditorKeepsTheTopLeftAndReloads()
	{
		GameSpace gs = PlayNew(30, 20);
		Paint(gs, (x, y) => (x + y) % 10);
		gs.creeperSimulation.AddCreeper(4, 3, 2 * UNIT);
		gs.digitalis.AddGrowthSpot(5, 6, false);
		gs.terrain.walls[7 + 2 * 30] = 1000000;
		// The button enters the map editor, and the next frame draws the resize controls. The two
		// text fields and Apply are queued and taken on the frame after.
		Press("EditMapButton");
		Assert.Equal(GameSpace.DISPLAY_MODE.EDITMAP, gs.displayMode);
		gs.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.RESIZE_MAP;
		Engine.Frame();
		GUI.QueueText(0, "25");
		GUI.QueueText(1, "40");
		GUI.QueueButton("Apply");
		Engine.Frame();
		// Apply reloads the scene, so a new GameSpace exists, and Launched waits for it.
		Assert.NotSame(gs, GameSpace.instance);
		gs = Launched();
		Assert.Equal(25, GameSpace.GAMESPACE_WIDTH);
		Assert.Equal(40, GameSpace.GAMESPACE_HEIGHT);
		for (int y = 0; y < 40; y++)
		{
			for (int x = 0; x < 25; x++)
			{
				// Columns 25..29 are cut and rows 20..39 are added at height 0. Kept cells keep
				// their (x,y), but their index uses the new width, so the wall at (7,2) moves from
				// index 67 to 57.
				Assert.Equal(y < 20 ? (x + y) % 10 : 0, gs.terrain.terrain[x + y * 25]);
			}
		}
		Assert.Equal(2 * UNIT, gs.creeperSimulation.GetCreeper(4, 3, false));
		Assert.Equal(1, gs.digitalis.growthData[5 + 6 * 25]);
		Assert.Equal(1000000, gs.terrain.walls[7 + 2 * 25]);
		Assert.Equal(25 * TerrainImageMaker.PIXELS_PER_CELL, gs.terrain.terrainImageMaker.terrainImage.width);
	}

	[Fact]
	public void InsideCornersCountAsTheHigherLevelForBuilding()
	{
		GameSpace gs = PlayNew(20, 20);
		// a plateau of level 3 over x 5..9, y 5..9; the rest level 1
		Paint(gs, (x, y) => x >= 5 && x <= 9 && y >= 5 && y <= 9 ? 3 : 1);
		// (4,4) touches the plateau only diagonally: plain; a notch cut into its edge at (7,5)
		gs.terrain.terrain[7 + 5 * 20] = 1;
		gs.terrain.PostProcessTerrain();
		Terrain.MapData notch = gs.terrain.mapData[7 + 5 * 20];
		Assert.Equal(7, notch.shape);
		Assert.Equal(3, notch.GetFauxHeight());
		Assert.Equal(1, notch.height);
		Assert.Equal(0, gs.terrain.mapData[4 + 4 * 20].shape);
		// a 3x3 unit fits on the plateau, not over the notch
		Assert.True(gs.IsTerrainFlat(3, 3, 8, 8));
		Assert.False(gs.IsTerrainFlat(3, 3, 7, 6));

		// a corner cut off the plateau at (9,9): its left and upper sides are higher
		gs.terrain.terrain[9 + 9 * 20] = 1;
		gs.terrain.PostProcessTerrain();
		Terrain.MapData corner = gs.terrain.mapData[9 + 9 * 20];
		Assert.Equal(2, corner.shape);
		Assert.Equal(3, corner.GetFauxHeight());
		// it may be the bottom-right cell of a footprint, not its middle
		Assert.True(gs.IsTerrainFlat(3, 3, 8, 8));
		// Centred at (9,8) the footprint reaches x=10, which is level-1 ground.
		Assert.False(gs.IsTerrainFlat(3, 3, 9, 8));
	}

	[Fact]
	public void TheSameSettingsGiveTheSameMapAndOtherGuidsOtherMaps()
	{
		// Two maps come from the same GUID and one from another, each built from its settings.
		ProceduralMap a = new ProceduralMap(ProceduralMap.GetSettingsForGUID("Tempus", false));
		ProceduralMap b = new ProceduralMap(ProceduralMap.GetSettingsForGUID("Tempus", false));
		ProceduralMap c = new ProceduralMap(ProceduralMap.GetSettingsForGUID("Krig", false));
		a.CreateMap();
		b.CreateMap();
		c.CreateMap();
		Assert.Equal(a.settings.GetEncoding(), b.settings.GetEncoding());
		Assert.Equal(a.terrain, b.terrain);
		Assert.Equal(a.digitalisGrowth, b.digitalisGrowth);
		// Each emitter's position is packed into one number, x*1000 + y, and the sequences must
		// match in order.
		Assert.Equal(a.emitters.Select(e => e.gameSpaceX * 1000 + e.gameSpaceY), b.emitters.Select(e => e.gameSpaceX * 1000 + e.gameSpaceY));
		Assert.NotEqual(a.settings.GetEncoding(), c.settings.GetEncoding());
		// Different GUIDs may give different sizes, so the heights are compared only when the
		// lengths match.
		Assert.False(a.terrain.Length == c.terrain.Length && a.terrain.SequenceEqual(c.terrain));
		// the mission that frees an inhibited system has an inhibitor
		ProceduralMap d = new ProceduralMap(ProceduralMap.GetSettingsForGUID("Tempus", true));
		d.CreateMap();
		Assert.Single(d.inhibitors);
		Assert.Empty(a.inhibitors);
		// Every height is either VOID or a level from 0 to LEVELS - 1.
		Assert.All(a.terrain, h => Assert.True(h == Terrain.VOID || (h >= 0 && h < Terrain.LEVELS)));
	}
}
