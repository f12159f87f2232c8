using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// The map's ground: a height per cell (0..9, VOID = 500 for no ground), walls, the levels that
/// terraforming aims at, the texture and brightness of each of the 10 levels, and the terrain
/// image built from them. Every per-cell array is indexed x + y*width, row 0 at the top of the
/// map.
/// </summary>
public class Terrain
{
	public const int VOID = 500;
	public const int LEVELS = 10;

	/// <summary>
	/// What a cell looks like once its neighbours are taken into account (PostProcessTerrain).
	/// shape 0 is a plain cell. Shapes 1..4 are inside corners: two neighbouring sides are
	/// higher, and the corner between them is drawn filled at that higher level (1 left and
	/// down, 2 left and up, 3 right and up, 4 right and down). Shapes 5..8 are notches, three
	/// sides higher (5 open below, 6 open to the left, 7 open above, 8 open to the right).
	/// The faux height is the level the cell shows: the lowest of those higher sides, or the
	/// cell's own height for shape 0.
	/// </summary>
	public struct MapData
	{
		public int height;
		public int shape;
		public int fauxHeight;

		public int GetFauxHeight()
		{
			return fauxHeight;
		}
	}

	public static string[] themeNames = new string[] {
		"Standard",
		"Desert",
		"Ice",
		"Forest",
		"Volcanic"
	};

	public static int[][] themeTextures = new int[][] {
		new int[] {0,1,2,3,4,5,6,7,8,9},
		new int[] {16,17,18,19,20,21,22,23,24,25},
		new int[] {32,33,34,35,36,37,38,39,40,41},
		new int[] {48,49,50,51,52,53,54,55,56,57},
		new int[] {64,65,66,67,68,69,70,71,72,73}
	};

	public static int[][] themeBrightness = new int[][] {
		new int[] {30,34,38,42,46,50,54,58,62,66},
		new int[] {40,43,46,49,52,55,58,61,64,67},
		new int[] {45,48,51,54,57,60,63,66,69,72},
		new int[] {25,30,35,40,45,50,55,60,65,70},
		new int[] {20,25,30,35,40,45,50,55,60,65}
	};

	public int width;
	public int height;

	public int[] terrain;
	public int[] walls;
	public int[] terraformLevels;
	public MapData[] mapData;

	public int[] terrainTextures = new int[LEVELS];
	public int[] terrainBrightness = new int[LEVELS];

	public TerrainImageMaker terrainImageMaker;

	public bool initialRenderPending;
	public bool imageGenerationPending;
	public bool crossHairsActive;
	public bool terraformMode;

	public VectorLine crossHairs;
	public VectorLine crossHairsBox;

	/// <summary>
	/// A flat map of level 0 with the first theme, sized from GameSpace.GAMESPACE_WIDTH/HEIGHT.
	/// </summary>
	public Terrain()
	{
		width = GameSpace.GAMESPACE_WIDTH;
		height = GameSpace.GAMESPACE_HEIGHT;
		terrain = new int[width*height];
		walls = new int[width*height];
		terraformLevels = new int[width*height];
		for(int i=0;i<terraformLevels.Length;i++)
		{
			terraformLevels[i] = -1;
		}
		Array.Copy(themeTextures[0], terrainTextures, LEVELS);
		Array.Copy(themeBrightness[0], terrainBrightness, LEVELS);
		terrainImageMaker = new TerrainImageMaker(this);
		PostProcessTerrain();
	}

	public void Start()
	{
		// crosshair: two vertical and two horizontal lines, 8 points as 4 segments
		crossHairs = new VectorLine("CrossHairs", new Vector3[8], new Color(1f,1f,1f,0.5f), GameSpace.instance.vectorLineMaterial, 1f, LineType.Discrete, Joins.None);
		// brush box: up to 2*10 lines each way for the largest brush (10)
		crossHairsBox = new VectorLine("CrossHairsBox", new Vector3[80], new Color(1f,1f,1f,0.3f), GameSpace.instance.vectorLineMaterial, 1f, LineType.Discrete, Joins.None);
		crossHairs.active = false;
		crossHairsBox.active = false;

		RefreshAllTerrain();
	}

	/// <summary>
	/// Goes on with the terrain image while one is being generated.
	/// </summary>
	public void GameUpdate()
	{
		if(imageGenerationPending)
		{
			if(terrainImageMaker.GameUpdate())
			{
				imageGenerationPending = false;
				initialRenderPending = false;
			}
		}
	}

	public void LateGameUpdate()
	{
		if(!crossHairsActive && crossHairs != null)
		{
			crossHairs.active = false;
			crossHairsBox.active = false;
		}
		terrainImageMaker.ApplyIfChanged();
	}

	public void Finish()
	{
		if(crossHairs != null)
		{
			crossHairs.active = false;
			crossHairsBox.active = false;
		}
		terrainImageMaker.Finish();
	}

	/// <summary>
	/// Computes mapData (height, shape and faux height) for every cell from the heights.
	/// </summary>
	public void PostProcessTerrain()
	{
		if(mapData == null || mapData.Length != width*height)
		{
			mapData = new MapData[width*height];
		}
		for(int y=0;y<height;y++)
		{
			for(int x=0;x<width;x++)
			{
				mapData[x + y*width] = ComputeMapData(x, y);
			}
		}
	}

	private MapData ComputeMapData(int x, int y)
	{
		MapData md = new MapData();
		int h = terrain[x + y*width];
		md.height = h;
		md.shape = 0;
		md.fauxHeight = h;
		if(h == VOID)
		{
			return md;
		}

		// a side outside the map counts as the same level
		int left = x > 0 ? terrain[x-1 + y*width] : h;
		int right = x < width-1 ? terrain[x+1 + y*width] : h;
		int up = y > 0 ? terrain[x + (y-1)*width] : h;
		int down = y < height-1 ? terrain[x + (y+1)*width] : h;

		bool l = left > h;
		bool r = right > h;
		bool u = up > h;
		bool d = down > h;
		int count = (l?1:0) + (r?1:0) + (u?1:0) + (d?1:0);

		if(count == 3)
		{
			if(!d)
			{
				md.shape = 5;
				md.fauxHeight = Mathf.Min(left, Mathf.Min(up, right));
			}
			else if(!l)
			{
				md.shape = 6;
				md.fauxHeight = Mathf.Min(up, Mathf.Min(right, down));
			}
			else if(!u)
			{
				md.shape = 7;
				md.fauxHeight = Mathf.Min(right, Mathf.Min(down, left));
			}
			else
			{
				md.shape = 8;
				md.fauxHeight = Mathf.Min(down, Mathf.Min(left, up));
			}
		}
		else if(count == 2)
		{
			if(l && d)
			{
				md.shape = 1;
				md.fauxHeight = Mathf.Min(left, down);
			}
			else if(l && u)
			{
				md.shape = 2;
				md.fauxHeight = Mathf.Min(left, up);
			}
			else if(r && u)
			{
				md.shape = 3;
				md.fauxHeight = Mathf.Min(right, up);
			}
			else if(r && d)
			{
				md.shape = 4;
				md.fauxHeight = Mathf.Min(right, down);
			}
		}
		return md;
	}

	/// <summary>
	/// Redraws the cells within size+1 of (x,y) now (their neighbours' shapes change too), or
	/// the whole map when all is set.
	/// </summary>
	public void RenderTerrain(int x, int y, int size, bool all)
	{
		if(all)
		{
			terrainImageMaker.RenderCells(0, 0, width-1, height-1);
		}
		else
		{
			terrainImageMaker.RenderCells(x-size-1, y-size-1, x+size+1, y+size+1);
		}
	}

	/// <summary>
	/// Starts building the whole terrain image again (after the textures, the brightness or the
	/// heights changed). GameUpdate builds it over the following updates; imageGenerationPending
	/// stays true until it is done.
	/// </summary>
	public void RefreshAllTerrain()
	{
		terrainImageMaker.Begin();
		imageGenerationPending = true;
	}

	/// <summary>
	/// Gives the map a new size, keeping the top-left part. New cells are level 0 with no wall
	/// and no terraform target.
	/// </summary>
	public void ResizeMap(int w, int h)
	{
		terrain = ResizeGrid(terrain, width, height, w, h, 0);
		walls = ResizeGrid(walls, width, height, w, h, 0);
		terraformLevels = ResizeGrid(terraformLevels, width, height, w, h, -1);
		width = w;
		height = h;
		mapData = null;
		PostProcessTerrain();
		terrainImageMaker.Resize();
	}

	/// <summary>
	/// A grid of width*height cells (indexed x + y*width) made w*h, keeping the top-left part; new
	/// cells get fill.
	/// </summary>
	public static int[] ResizeGrid(int[] src, int width, int height, int w, int h, int fill)
	{
		int[] dst = new int[w*h];
		for(int y=0;y<h;y++)
		{
			for(int x=0;x<w;x++)
			{
				if(x < width && y < height)
				{
					dst[x + y*w] = src[x + y*width];
				}
				else
				{
					dst[x + y*w] = fill;
				}
			}
		}
		return dst;
	}

	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "Terrain");
		XMLHelper.WriteNode(node, "Width", width);
		XMLHelper.WriteNode(node, "Height", height);
		XMLHelper.WriteNode(node, "Heights", XMLHelper.GetCSVFromIntArray(terrain));
		XMLHelper.WriteNode(node, "Walls", XMLHelper.GetCSVFromIntArray(walls));
		XMLHelper.WriteNode(node, "TerraformLevels", XMLHelper.GetCSVFromIntArray(terraformLevels));
		XMLHelper.WriteNode(node, "Textures", XMLHelper.GetCSVFromIntArray(terrainTextures));
		XMLHelper.WriteNode(node, "Brightness", XMLHelper.GetCSVFromIntArray(terrainBrightness));
		// the custom texture atlas goes along when a level uses one of its images
		bool custom = false;
		foreach(int t in terrainTextures)
		{
			if(t >= 128)
			{
				custom = true;
			}
		}
		if(custom)
		{
			XMLHelper.WriteNode(node, "CustomTextures", Convert.ToBase64String(terrainImageMaker.textureAtlas3.EncodeToPNG()));
		}
		return node;
	}

	/// <summary>
	/// Reads /Game/Terrain, then computes the map data. A missing part keeps its present value.
	/// </summary>
	public void ReadXML(XmlDocument doc)
	{
		XmlNode node = doc.SelectSingleNode("/Game/Terrain");
		if(node == null)
		{
			return;
		}
		XMLHelper.ReadIntGridNode(node, "Heights", terrain, width, height);
		XMLHelper.ReadIntGridNode(node, "Walls", walls, width, height);
		XMLHelper.ReadIntGridNode(node, "TerraformLevels", terraformLevels, width, height);
		if(XMLHelper.NodeExists(node, "Textures"))
		{
			int[] t = XMLHelper.GetIntArrayFromCSV(XMLHelper.ReadStringNode(node, "Textures"));
			Array.Copy(t, terrainTextures, Mathf.Min(t.Length, LEVELS));
		}
		if(XMLHelper.NodeExists(node, "Brightness"))
		{
			int[] b = XMLHelper.GetIntArrayFromCSV(XMLHelper.ReadStringNode(node, "Brightness"));
			Array.Copy(b, terrainBrightness, Mathf.Min(b.Length, LEVELS));
		}
		if(XMLHelper.NodeExists(node, "CustomTextures"))
		{
			terrainImageMaker.textureAtlas3.LoadImage(Convert.FromBase64String(XMLHelper.ReadStringNode(node, "CustomTextures")));
		}
		PostProcessTerrain();
	}
}
