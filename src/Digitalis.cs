using System.Xml;
using UnityEngine;

/// <summary>
/// Digitalis lives only on growth spots (growthData, 1 where the map has growth). Creeper
/// standing on a growth spot seeds it; live digitalis thickens up to MAX_LIVE and spreads to the
/// neighbouring growth spots, one step every SPREAD_INTERVAL updates. AC on a cell kills the
/// digitalis there, and digitalis on a cell that lost its growth dies. Cells are indexed
/// x + y*width, row 0 at the top.
/// </summary>
public class Digitalis
{
	public const int MAX_LIVE = 100;
	private const int SPREAD_INTERVAL = 5;
	private const int GROWTH_STEP = 10;

	public int width;
	public int height;

	public int[] growthData;
	public int[] live;

	private bool _showGrowth = false;
	public bool showGrowth
	{
		get
		{
			return _showGrowth;
		}
		set
		{
			_showGrowth = value;
			Refresh();
		}
	}

	public float nudgeX;
	public float nudgeY;

	/// <summary>
	/// One pixel per cell, bottom row of the image = bottom row of the map: growth dim, live
	/// digitalis bright.
	/// </summary>
	public Texture2D digitalisTexture;

	private int updateCount;

	public Digitalis()
	{
		width = GameSpace.GAMESPACE_WIDTH;
		height = GameSpace.GAMESPACE_HEIGHT;
		growthData = new int[width*height];
		live = new int[width*height];
	}

	public void Start()
	{
		showGrowth = GameSettings.showDGrowth;
		digitalisTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		digitalisTexture.name = "DigitalisTexture";
		Refresh();
	}

	public void Finish()
	{
		if(digitalisTexture != null)
		{
			Object.Destroy(digitalisTexture);
			digitalisTexture = null;
		}
	}

	/// <summary>
	/// Marks a cell as growth; with draw set its pixel is redrawn at once.
	/// </summary>
	public void AddGrowthSpot(int x, int y, bool draw)
	{
		if(x < 0 || y < 0 || x >= width || y >= height)
		{
			return;
		}
		growthData[x + y*width] = 1;
		if(draw)
		{
			DrawCell(x, y);
		}
	}

	/// <summary>
	/// Takes the growth off a cell, and the digitalis living there.
	/// </summary>
	public void RemoveGrowthSpot(int x, int y, bool draw)
	{
		if(x < 0 || y < 0 || x >= width || y >= height)
		{
			return;
		}
		growthData[x + y*width] = 0;
		live[x + y*width] = 0;
		if(draw)
		{
			DrawCell(x, y);
		}
	}

	public void ClearAllLiveDigitalis()
	{
		for(int i=0;i<live.Length;i++)
		{
			live[i] = 0;
		}
	}

	public void SetNudge(float x, float y)
	{
		nudgeX = x;
		nudgeY = y;
	}

	public void GameUpdate()
	{
		updateCount++;
		CreeperSimulation creeper = GameSpace.instance.creeperSimulation;
		bool spread = updateCount % SPREAD_INTERVAL == 0;
		int[] next = spread ? (int[])live.Clone() : live;
		bool changed = false;
		for(int y=0;y<height;y++)
		{
			for(int x=0;x<width;x++)
			{
				int i = x + y*width;
				int c = creeper.GetCreeper(x, y, false);
				if(growthData[i] == 0 || c < 0)
				{
					if(live[i] != 0)
					{
						next[i] = 0;
						changed = true;
					}
					continue;
				}
				if(c > 0 && live[i] == 0)
				{
					// creeper seeds the growth it stands on
					next[i] = GROWTH_STEP;
					changed = true;
				}
				if(spread && live[i] > 0)
				{
					if(live[i] < MAX_LIVE)
					{
						next[i] = Mathf.Min(MAX_LIVE, live[i] + GROWTH_STEP);
					}
					SpreadTo(next, x-1, y, creeper);
					SpreadTo(next, x+1, y, creeper);
					SpreadTo(next, x, y-1, creeper);
					SpreadTo(next, x, y+1, creeper);
					changed = true;
				}
			}
		}
		live = next;
		if(changed)
		{
			Refresh();
		}
	}

	private void SpreadTo(int[] next, int x, int y, CreeperSimulation creeper)
	{
		if(x < 0 || y < 0 || x >= width || y >= height)
		{
			return;
		}
		int i = x + y*width;
		if(growthData[i] != 0 && live[i] == 0 && next[i] == 0 && creeper.GetCreeper(x, y, false) >= 0)
		{
			next[i] = GROWTH_STEP;
		}
	}

	/// <summary>
	/// Redraws the digitalis image.
	/// </summary>
	public void Refresh()
	{
		if(digitalisTexture == null)
		{
			return;
		}
		for(int y=0;y<height;y++)
		{
			for(int x=0;x<width;x++)
			{
				DrawCell(x, y);
			}
		}
		digitalisTexture.Apply();
	}

	private void DrawCell(int x, int y)
	{
		if(digitalisTexture == null)
		{
			return;
		}
		int i = x + y*width;
		Color c = new Color(0f, 0f, 0f, 0f);
		if(live[i] > 0)
		{
			c = new Color(0.9f, 0.2f, 0.9f, 0.4f + 0.6f * live[i] / MAX_LIVE);
		}
		else if(_showGrowth && growthData[i] != 0)
		{
			c = new Color(0.6f, 0.3f, 0.6f, 0.3f);
		}
		digitalisTexture.SetPixel(x, height-1-y, c);
	}

	/// <summary>
	/// Gives the map a new size, keeping the top-left part; new cells have no growth.
	/// </summary>
	public void ResizeMap(int w, int h)
	{
		growthData = Terrain.ResizeGrid(growthData, width, height, w, h, 0);
		live = Terrain.ResizeGrid(live, width, height, w, h, 0);
		width = w;
		height = h;
		if(digitalisTexture != null)
		{
			Object.Destroy(digitalisTexture);
			digitalisTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			digitalisTexture.name = "DigitalisTexture";
			Refresh();
		}
	}

	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "Digitalis");
		XMLHelper.WriteNode(node, "Width", width);
		XMLHelper.WriteNode(node, "Height", height);
		XMLHelper.WriteNode(node, "Growth", XMLHelper.GetCSVFromIntArray(growthData));
		XMLHelper.WriteNode(node, "Live", XMLHelper.GetCSVFromIntArray(live));
		return node;
	}

	/// <summary>
	/// Reads /Game/Digitalis; a missing part keeps its present value.
	/// </summary>
	public void ReadXML(XmlDocument doc)
	{
		XmlNode node = doc.SelectSingleNode("/Game/Digitalis");
		if(node == null)
		{
			return;
		}
		XMLHelper.ReadIntGridNode(node, "Growth", growthData, width, height);
		XMLHelper.ReadIntGridNode(node, "Live", live, width, height);
		Refresh();
	}
}
