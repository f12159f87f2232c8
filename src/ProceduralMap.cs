using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A map generated from its Settings: the seed decides the terrain and every placement, so the
/// same settings always give the same map. GetSettingsForGUID derives the settings of a mission
/// from its GUID.
/// </summary>
public class ProceduralMap
{
	public class Settings
	{
		public int seed;
		public int width;
		public int height;
		// terrain
		public int theme;
		public int roughness;		// 1..4: how many hills and valleys
		public int voidPercent;		// share of the lowest ground that is void, 0..30
		public int digitalisPercent;	// share of the map with digitalis growth, 0..20
		// enemies and resources
		public int emitterCount;
		public int emitterAmt;
		public int emitterInterval;
		public int sporeTowerCount;
		public int runnerNestCount;
		public int aeTowerCount;
		public bool inhibitor;
		public int oreDepositCount;
		public int resourcePackCount;
		public int totemCount;
		public int prospectorArtifactCount;
		// unit limits, -1 unlimited
		public int unitCollector = -1;
		public int unitRelay = -1;
		public int unitReactor = -1;
		public int unitShield = -1;
		public int unitOreMine = -1;
		public int unitSiphon = -1;
		public int unitTerp = -1;
		public int unitGuppy = -1;
		public int unitCannon = -1;
		public int unitMortar = -1;
		public int unitStrafer = -1;
		public int unitBomber = -1;
		public int unitNullifier = -1;
		public int unitSprayer = -1;
		public int unitBeam = -1;
		public int unitSniper = -1;
		public int unitForge = -1;
		public int unitBertha = -1;
		public int unitThor = -1;
		public int unitCommandNode = -1;

		/// <summary>
		/// Every setting in one line of dash-separated numbers, in declaration order: the code a
		/// generated map is known by (GameSpace.dmdCode).
		/// </summary>
		public string GetEncoding()
		{
			int[] values = new int[] {
				seed, width, height, theme, roughness, voidPercent, digitalisPercent,
				emitterCount, emitterAmt, emitterInterval, sporeTowerCount, runnerNestCount,
				aeTowerCount, inhibitor ? 1 : 0, oreDepositCount, resourcePackCount, totemCount,
				prospectorArtifactCount,
				unitCollector, unitRelay, unitReactor, unitShield, unitOreMine, unitSiphon,
				unitTerp, unitGuppy, unitCannon, unitMortar, unitStrafer, unitBomber,
				unitNullifier, unitSprayer, unitBeam, unitSniper, unitForge, unitBertha,
				unitThor, unitCommandNode
			};
			string[] parts = new string[values.Length];
			for(int i=0;i<values.Length;i++)
			{
				parts[i] = values[i].ToString(CultureInfo.InvariantCulture);
			}
			return string.Join("-", parts);
		}
	}

	/// <summary>
	/// The settings of the mission with this GUID: the seed is taken from the GUID's MD5, and the
	/// size, terrain and enemies from that seed. With inhibitor set the map has an inhibitor
	/// (the mission that frees an inhibited system).
	/// </summary>
	public static Settings GetSettingsForGUID(string guid, bool inhibitor)
	{
		string hash = MD5.Hash(guid == null ? string.Empty : guid);
		int seed = (int)(uint.Parse(hash.Substring(0, 8), NumberStyles.HexNumber) & 0x7fffffff);
		Random32 r = new Random32(seed);
		Settings s = new Settings();
		s.seed = seed;
		s.width = r.Range(64, 129);
		s.height = r.Range(48, 97);
		s.theme = r.Range(0, Terrain.themeNames.Length);
		s.roughness = r.Range(1, 5);
		s.voidPercent = r.Range(0, 4) * 10;
		s.digitalisPercent = r.Range(0, 3) * 5;
		s.emitterCount = r.Range(1, 6);
		s.emitterAmt = r.Range(1, 6) * CreeperSimulation.CREEPER_UNIT;
		s.emitterInterval = r.Range(1, 5) * 15;
		s.sporeTowerCount = r.Range(0, 3);
		s.runnerNestCount = r.Range(0, 2);
		s.aeTowerCount = r.Range(0, 2);
		s.inhibitor = inhibitor;
		s.oreDepositCount = r.Range(0, 3);
		s.resourcePackCount = r.Range(1, 5);
		s.totemCount = r.Range(0, 2);
		s.prospectorArtifactCount = r.Range(0, 2);
		return s;
	}

	public Settings settings;

	public int GAMESPACE_WIDTH;
	public int GAMESPACE_HEIGHT;

	public int[] terrain;
	public int[] terrainTextures;
	public int[] terrainBrightness;
	public int[] digitalisGrowth;

	public List<GameMap.MapEmitter> emitters;
	public List<GameMap.MapInhibitor> inhibitors;
	public List<GameMap.MapRunnerNest> runnerNests;
	public List<GameMap.MapSporeTower> sporeTowers;
	public List<GameMap.MapAirExclusionTower> airExclusionTowers;
	public List<GameMap.MapOreDeposit> oreDeposits;
	public List<GameMap.MapTotem> totems;
	public List<GameMap.MapProspectorArtifact> prospectorArtifacts;
	public List<GameMap.MapResourcePack> resourcePacks;

	private Random32 random;
	// cells already taken by a placed unit (its 3x3 footprint and a margin)
	private bool[] taken;

	public ProceduralMap(Settings settings)
	{
		this.settings = settings;
		GAMESPACE_WIDTH = settings.width;
		GAMESPACE_HEIGHT = settings.height;
	}

	/// <summary>
	/// Generates the terrain, textures, growth and unit placements from the settings.
	/// </summary>
	public void CreateMap()
	{
		int w = GAMESPACE_WIDTH;
		int h = GAMESPACE_HEIGHT;
		random = new Random32(settings.seed);
		taken = new bool[w*h];

		// heights: smooth noise (a coarse and a fine layer) cut into the 10 levels
		float[] noise = new float[w*h];
		AddNoiseLayer(noise, w, h, Mathf.Max(8, 48 / settings.roughness), 1f);
		AddNoiseLayer(noise, w, h, Mathf.Max(4, 16 / settings.roughness), 0.25f);
		float min = float.MaxValue;
		float max = float.MinValue;
		foreach(float f in noise)
		{
			min = Mathf.Min(min, f);
			max = Mathf.Max(max, f);
		}
		terrain = new int[w*h];
		float voidCut = settings.voidPercent / 100f * 0.5f;
		for(int i=0;i<w*h;i++)
		{
			float n = max > min ? (noise[i] - min) / (max - min) : 0f;
			if(n < voidCut)
			{
				terrain[i] = Terrain.VOID;
			}
			else
			{
				terrain[i] = Mathf.Min(Terrain.LEVELS-1, (int)(n * Terrain.LEVELS));
			}
		}

		int theme = Mathf.Clamp(settings.theme, 0, Terrain.themeNames.Length-1);
		terrainTextures = (int[])Terrain.themeTextures[theme].Clone();
		terrainBrightness = (int[])Terrain.themeBrightness[theme].Clone();

		// growth in patches where the fine noise is highest
		digitalisGrowth = new int[w*h];
		if(settings.digitalisPercent > 0)
		{
			float[] g = new float[w*h];
			AddNoiseLayer(g, w, h, 6, 1f);
			List<float> sorted = new List<float>(g);
			sorted.Sort();
			float cut = sorted[(int)((w*h-1) * (1f - settings.digitalisPercent / 100f))];
			for(int i=0;i<w*h;i++)
			{
				if(g[i] >= cut && terrain[i] != Terrain.VOID)
				{
					digitalisGrowth[i] = 1;
				}
			}
		}

		// enemies on the right part of the map, the rest anywhere
		emitters = new List<GameMap.MapEmitter>();
		for(int n=0;n<settings.emitterCount;n++)
		{
			int x, y;
			if(Place(w/2, w, out x, out y))
			{
				GameMap.MapEmitter me = new GameMap.MapEmitter();
				me.gameSpaceX = x;
				me.gameSpaceY = y;
				me.baseAmt = settings.emitterAmt;
				me.productionInterval = settings.emitterInterval;
				emitters.Add(me);
			}
		}
		sporeTowers = new List<GameMap.MapSporeTower>();
		for(int n=0;n<settings.sporeTowerCount;n++)
		{
			int x, y;
			if(Place(w/2, w, out x, out y))
			{
				GameMap.MapSporeTower mst = new GameMap.MapSporeTower();
				mst.gameSpaceX = x;
				mst.gameSpaceY = y;
				mst.initialDelay = random.Range(3, 8) * 1800;
				mst.waveInterval = random.Range(2, 6) * 1800;
				mst.waveCount = random.Range(1, 5);
				mst.sporePayload = random.Range(1, 5) * 5;
				sporeTowers.Add(mst);
			}
		}
		runnerNests = new List<GameMap.MapRunnerNest>();
		for(int n=0;n<settings.runnerNestCount;n++)
		{
			int x, y;
			if(Place(w/2, w, out x, out y))
			{
				GameMap.MapRunnerNest mrn = new GameMap.MapRunnerNest();
				mrn.gameSpaceX = x;
				mrn.gameSpaceY = y;
				mrn.spawnCount = random.Range(1, 4) * 300;
				mrn.runnerPopulation = random.Range(2, 7);
				mrn.runnerMoveSpeed = 1f;
				mrn.runnerHealth = random.Range(1, 4) * 10f;
				mrn.runnerPayload = random.Range(1, 4) * 1000000;
				runnerNests.Add(mrn);
			}
		}
		airExclusionTowers = new List<GameMap.MapAirExclusionTower>();
		for(int n=0;n<settings.aeTowerCount;n++)
		{
			int x, y;
			if(Place(w/2, w, out x, out y))
			{
				GameMap.MapAirExclusionTower maet = new GameMap.MapAirExclusionTower();
				maet.gameSpaceX = x;
				maet.gameSpaceY = y;
				maet.range = random.Range(5, 13);
				airExclusionTowers.Add(maet);
			}
		}
		inhibitors = new List<GameMap.MapInhibitor>();
		if(settings.inhibitor)
		{
			int x, y;
			if(Place(w*3/4, w, out x, out y))
			{
				GameMap.MapInhibitor mi = new GameMap.MapInhibitor();
				mi.gameSpaceX = x;
				mi.gameSpaceY = y;
				mi.baseAmt = settings.emitterAmt * 2;
				mi.productionInterval = settings.emitterInterval;
				mi.range = 20;
				inhibitors.Add(mi);
			}
		}
		oreDeposits = new List<GameMap.MapOreDeposit>();
		for(int n=0;n<settings.oreDepositCount;n++)
		{
			int x, y;
			if(Place(0, w, out x, out y))
			{
				GameMap.MapOreDeposit mod = new GameMap.MapOreDeposit();
				mod.gameSpaceX = x;
				mod.gameSpaceY = y;
				mod.productionRate = random.Range(1, 4);
				oreDeposits.Add(mod);
			}
		}
		resourcePacks = new List<GameMap.MapResourcePack>();
		for(int n=0;n<settings.resourcePackCount;n++)
		{
			int x, y;
			if(Place(0, w, out x, out y))
			{
				GameMap.MapResourcePack mrp = new GameMap.MapResourcePack();
				mrp.gameSpaceX = x;
				mrp.gameSpaceY = y;
				mrp.resourceType = random.Range(0, 2) == 0 ? ResourcePackManager.RESOURCE_TYPE.ENERGY : ResourcePackManager.RESOURCE_TYPE.ORE;
				mrp.amt = random.Range(1, 6) * 100;
				resourcePacks.Add(mrp);
			}
		}
		totems = new List<GameMap.MapTotem>();
		for(int n=0;n<settings.totemCount;n++)
		{
			int x, y;
			if(Place(0, w, out x, out y))
			{
				GameMap.MapTotem mt = new GameMap.MapTotem();
				mt.gameSpaceX = x;
				mt.gameSpaceY = y;
				totems.Add(mt);
			}
		}
		prospectorArtifacts = new List<GameMap.MapProspectorArtifact>();
		for(int n=0;n<settings.prospectorArtifactCount;n++)
		{
			int x, y;
			if(Place(0, w, out x, out y))
			{
				GameMap.MapProspectorArtifact mpa = new GameMap.MapProspectorArtifact();
				mpa.gameSpaceX = x;
				mpa.gameSpaceY = y;
				mpa.artifactType = random.Range(0, 2) == 0 ? ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0 : ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1;
				prospectorArtifacts.Add(mpa);
			}
		}
	}

	// Adds value noise: random values on a grid of the given spacing, smoothly interpolated.
	private void AddNoiseLayer(float[] noise, int w, int h, int spacing, float weight)
	{
		int gw = w / spacing + 2;
		int gh = h / spacing + 2;
		float[] grid = new float[gw*gh];
		for(int i=0;i<grid.Length;i++)
		{
			grid[i] = (float)random.NextDouble();
		}
		for(int y=0;y<h;y++)
		{
			for(int x=0;x<w;x++)
			{
				float fx = (float)x / spacing;
				float fy = (float)y / spacing;
				int gx = (int)fx;
				int gy = (int)fy;
				float tx = Smooth(fx - gx);
				float ty = Smooth(fy - gy);
				float a = Mathf.Lerp(grid[gx + gy*gw], grid[gx+1 + gy*gw], tx);
				float b = Mathf.Lerp(grid[gx + (gy+1)*gw], grid[gx+1 + (gy+1)*gw], tx);
				noise[x + y*w] += Mathf.Lerp(a, b, ty) * weight;
			}
		}
	}

	private static float Smooth(float t)
	{
		return t * t * (3f - 2f * t);
	}

	// Picks a free cell with x in [minX, maxX) away from the map edge and from other units,
	// makes the 3x3 ground around it flat and solid, and marks it taken. False when no cell was
	// found.
	private bool Place(int minX, int maxX, out int x, out int y)
	{
		int w = GAMESPACE_WIDTH;
		int h = GAMESPACE_HEIGHT;
		const int margin = 3;
		minX = Mathf.Max(minX, margin);
		maxX = Mathf.Min(maxX, w - margin);
		for(int tries=0;tries<200 && minX < maxX && margin < h - margin;tries++)
		{
			x = random.Range(minX, maxX);
			y = random.Range(margin, h - margin);
			if(taken[x + y*w])
			{
				continue;
			}
			int level = terrain[x + y*w];
			if(level == Terrain.VOID)
			{
				level = 0;
			}
			for(int j=-2;j<=2;j++)
			{
				for(int i=-2;i<=2;i++)
				{
					int cx = x + i;
					int cy = y + j;
					if(cx >= 0 && cy >= 0 && cx < w && cy < h)
					{
						taken[cx + cy*w] = true;
						if(Mathf.Abs(i) <= 1 && Mathf.Abs(j) <= 1)
						{
							terrain[cx + cy*w] = level;
						}
					}
				}
			}
			return true;
		}
		x = 0;
		y = 0;
		return false;
	}

	/// <summary>
	/// Park-Miller minimal standard generator (as GameSpace.RandDouble), so a seed gives the
	/// same numbers on every runtime.
	/// </summary>
	private class Random32
	{
		private long state;

		public Random32(int seed)
		{
			state = seed % 2147483647;
			if(state <= 0)
			{
				state += 2147483646;
			}
		}

		public double NextDouble()
		{
			state = (state * 16807) % 2147483647;
			return (double)state / 2147483647;
		}

		// min inclusive, max exclusive
		public int Range(int min, int max)
		{
			return min + (int)(NextDouble() * (max - min));
		}
	}
}
