using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A map as a mission file holds it, read without starting a game (for the preview image of an
/// upload), and the records of the enemy and resource units a generated map places
/// (ProceduralMap).
/// </summary>
public class GameMap
{
	public class MapEmitter
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public int productionInterval;
		public int baseAmt;
	}

	public class MapInhibitor
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public int productionInterval;
		public int baseAmt;
		public int range;
	}

	public class MapRunnerNest
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public int spawnCount;
		public int runnerPopulation;
		public float runnerMoveSpeed;
		public float runnerHealth;
		public int runnerPayload;
	}

	public class MapSporeTower
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public int initialDelay;
		public int waveInterval;
		public int waveCount;
		public int sporePayload;
	}

	public class MapAirExclusionTower
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public int range;
	}

	public class MapOreDeposit
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public int productionRate;
	}

	public class MapTotem
	{
		public int gameSpaceX;
		public int gameSpaceY;
	}

	public class MapProspectorArtifact
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public ArtifactStats.ARTIFACT_TYPE artifactType;
	}

	public class MapResourcePack
	{
		public int gameSpaceX;
		public int gameSpaceY;
		public ResourcePackManager.RESOURCE_TYPE resourceType;
		public int amt;
	}

	/// <summary>
	/// A unit of the file: its prefab name and cell.
	/// </summary>
	public class MapUnit
	{
		public string name;
		public int gameSpaceX;
		public int gameSpaceY;
	}

	public int width;
	public int height;
	public int[] terrain;
	public int[] walls;
	public int[] terrainBrightness = new int[Terrain.LEVELS];
	public int[] creeper;
	public List<MapUnit> units = new List<MapUnit>();

	/// <summary>
	/// Reads the size, terrain, creeper and units of a mission file's XML.
	/// </summary>
	public void ReadXML(XmlDocument doc)
	{
		width = int.Parse(doc.SelectSingleNode("/Game/Info/Width").InnerText);
		height = int.Parse(doc.SelectSingleNode("/Game/Info/Height").InnerText);
		terrain = new int[width*height];
		walls = new int[width*height];
		creeper = new int[width*height];

		XmlNode t = doc.SelectSingleNode("/Game/Terrain");
		ReadCells(t, "Heights", terrain);
		ReadCells(t, "Walls", walls);
		if(XMLHelper.NodeExists(t, "Brightness"))
		{
			int[] b = XMLHelper.GetIntArrayFromCSV(XMLHelper.ReadStringNode(t, "Brightness"));
			System.Array.Copy(b, terrainBrightness, Mathf.Min(b.Length, Terrain.LEVELS));
		}
		else
		{
			System.Array.Copy(Terrain.themeBrightness[0], terrainBrightness, Terrain.LEVELS);
		}
		ReadCells(doc.SelectSingleNode("/Game/Creeper"), "Amounts", creeper);

		units.Clear();
		XmlNode unitsNode = doc.SelectSingleNode("/Game/Units");
		if(unitsNode != null)
		{
			foreach(XmlNode u in unitsNode.ChildNodes)
			{
				// a unit keeps its world position (x, y), GameSpace.CELL_SIZE units a cell, y up
				if(XMLHelper.NodeExists(u, "x") && XMLHelper.NodeExists(u, "y"))
				{
					MapUnit mu = new MapUnit();
					mu.name = u.Name;
					mu.gameSpaceX = (int)(XMLHelper.ReadDoubleNode(u, "x") / GameSpace.CELL_SIZE);
					mu.gameSpaceY = height - (int)(XMLHelper.ReadDoubleNode(u, "y") / GameSpace.CELL_SIZE) - 1;
					units.Add(mu);
				}
			}
		}
	}

	private void ReadCells(XmlNode node, string name, int[] dst)
	{
		if(!XMLHelper.NodeExists(node, name))
		{
			return;
		}
		int[] src = XMLHelper.GetIntArrayFromCSV(XMLHelper.ReadStringNode(node, name));
		System.Array.Copy(src, dst, Mathf.Min(src.Length, dst.Length));
	}

	/// <summary>
	/// A picture of the map, PREVIEW_SCALE pixels a side per cell: ground shaded by level and
	/// brightness (void black, walls grey), creeper blue and AC green over it, enemy units red
	/// and other units white.
	/// </summary>
	public const int PREVIEW_SCALE = 2;

	public Texture2D GeneratePreviewTexture(FilterMode filterMode)
	{
		Texture2D tex = new Texture2D(width*PREVIEW_SCALE, height*PREVIEW_SCALE, TextureFormat.ARGB32, false);
		tex.filterMode = filterMode;
		Color[] cells = new Color[width*height];
		for(int y=0;y<height;y++)
		{
			for(int x=0;x<width;x++)
			{
				int i = x + y*width;
				int h = terrain[i];
				Color c;
				if(h == Terrain.VOID)
				{
					c = Color.black;
				}
				else if(walls[i] > 0)
				{
					c = new Color(0.6f, 0.6f, 0.65f);
				}
				else
				{
					int level = Mathf.Clamp(h, 0, Terrain.LEVELS-1);
					float g = 0.25f + 0.06f * level;
					c = new Color(g, g * 0.9f, g * 0.75f);
					TerrainImageMaker.ColorTransformPixel(ref c, terrainBrightness[level] / 50f);
				}
				int v = creeper[i];
				if(v > 0)
				{
					c = Color.Lerp(c, new Color(0.1f, 0.2f, 1f), Mathf.Clamp01(0.4f + v / 4000000f));
				}
				else if(v < 0)
				{
					c = Color.Lerp(c, new Color(0.1f, 0.9f, 0.2f), Mathf.Clamp01(0.4f - v / 4000000f));
				}
				c.a = 1f;
				cells[i] = c;
			}
		}
		foreach(MapUnit u in units)
		{
			if(u.gameSpaceX < 0 || u.gameSpaceY < 0 || u.gameSpaceX >= width || u.gameSpaceY >= height)
			{
				continue;
			}
			cells[u.gameSpaceX + u.gameSpaceY*width] = IsEnemy(u.name) ? Color.red : Color.white;
		}
		for(int y=0;y<height;y++)
		{
			for(int x=0;x<width;x++)
			{
				Color c = cells[x + y*width];
				for(int py=0;py<PREVIEW_SCALE;py++)
				{
					for(int px=0;px<PREVIEW_SCALE;px++)
					{
						// image rows run bottom to top
						tex.SetPixel(x*PREVIEW_SCALE + px, (height-1-y)*PREVIEW_SCALE + py, c);
					}
				}
			}
		}
		tex.Apply();
		return tex;
	}

	private static bool IsEnemy(string name)
	{
		return name == "Emitter" || name == "SporeTower" || name == "RunnerNest" || name == "Inhibitor" || name == "AETower" || name == "CRPLTower";
	}
}
