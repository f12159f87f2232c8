using System.Xml;
using UnityEngine;

/// <summary>
/// Creeper and anti-creeper (AC) over the map, one signed amount per cell (x + y*width, row 0 at
/// the top): positive is creeper, negative is AC, CREEPER_UNIT (1,000,000) is one terrain level
/// deep. Each GameUpdate the fluid flows between neighbouring cells toward the lower surface
/// (terrain level plus depth); RIGHTBIAS and DOWNBIAS tilt that surface. Walls and void cells
/// hold nothing and let nothing through. Flowing creeper and AC that meet cancel, so the
/// signed total only changes where something adds or removes fluid.
/// </summary>
public class CreeperSimulation
{
	public const int CREEPER_UNIT = 1000000;
	// a cell passes on 1/FLOW_DIVISOR of the difference to each lower neighbour per update
	private const int FLOW_DIVISOR = 8;
	// smaller moves are not made, so a thin film stops spreading
	private const int MIN_FLOW = 1000;
	// one bias step tilts the surface by 1/100 of a level per cell
	private const int BIAS_UNIT = CREEPER_UNIT / 100;
	// depth at which a cell shows full colour in the creeper image
	private const float FULL_COLOR_DEPTH = 4f * CREEPER_UNIT;

	public int width;
	public int height;

	public int[] creeper;

	public int RIGHTBIAS = 0;
	public int DOWNBIAS = 0;

	public float manualNudgeX = 0f;
	public float manualNudgeY = 0f;
	public float nudgeX;
	public float nudgeY;

	public bool showPowerSections = true;
	public bool showMist = true;

	private bool _showCreeperSections = true;
	public bool showCreeperSections
	{
		get
		{
			return _showCreeperSections;
		}
		set
		{
			_showCreeperSections = value;
			Refresh();
		}
	}

	private bool _transparentAC = false;
	public bool transparentAC
	{
		get
		{
			return _transparentAC;
		}
		set
		{
			_transparentAC = value;
			Refresh();
		}
	}

	public Color creeperColor;
	public Color acColor;
	/// <summary>
	/// One pixel per cell, bottom row of the image = bottom row of the map.
	/// </summary>
	public Texture2D creeperTexture;

	private int[] delta;

	public CreeperSimulation()
	{
		width = GameSpace.GAMESPACE_WIDTH;
		height = GameSpace.GAMESPACE_HEIGHT;
		creeper = new int[width*height];
		delta = new int[width*height];
	}

	public void Start()
	{
		showMist = GameSettings.showMist;
		transparentAC = !GameSettings.showOpaqueAC;
		creeperTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		creeperTexture.name = "CreeperTexture";
		RefreshCreeperTexture(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue,
			GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
	}

	public void Finish()
	{
		if(creeperTexture != null)
		{
			Object.Destroy(creeperTexture);
			creeperTexture = null;
		}
	}

	/// <summary>
	/// The amount at a cell (0 outside the map). With creeperOnly, AC reads as 0.
	/// </summary>
	public int GetCreeper(int x, int y, bool creeperOnly)
	{
		if(x < 0 || y < 0 || x >= width || y >= height)
		{
			return 0;
		}
		int v = creeper[x + y*width];
		if(creeperOnly && v < 0)
		{
			return 0;
		}
		return v;
	}

	/// <summary>
	/// Adds to a cell (negative adds AC). Creeper and AC cancel. Walls, void and cells off the
	/// map take nothing.
	/// </summary>
	public void AddCreeper(int x, int y, int amount)
	{
		if(x < 0 || y < 0 || x >= width || y >= height || Blocked(x + y*width))
		{
			return;
		}
		creeper[x + y*width] += amount;
	}

	public void ClearAllCreeper()
	{
		for(int i=0;i<creeper.Length;i++)
		{
			if(creeper[i] > 0)
			{
				creeper[i] = 0;
			}
		}
	}

	public void ClearAllAntiCreeper()
	{
		for(int i=0;i<creeper.Length;i++)
		{
			if(creeper[i] < 0)
			{
				creeper[i] = 0;
			}
		}
	}

	public void SetNudge(float x, float y)
	{
		nudgeX = x;
		nudgeY = y;
	}

	private bool Blocked(int i)
	{
		Terrain terrain = GameSpace.instance.terrain;
		return terrain.terrain[i] == Terrain.VOID || terrain.walls[i] > 0;
	}

	/// <summary>
	/// One step of flow.
	/// </summary>
	public void GameUpdate()
	{
		// The creeper menu's Clear button (Menu), as the dev clear key does.
		if(Menu.clearCreeper)
		{
			ClearAllCreeper();
			Menu.clearCreeper = false;
		}
		Terrain terrain = GameSpace.instance.terrain;
		int[] levels = terrain.terrain;
		int[] walls = terrain.walls;
		// cells struck by the orbital freezer hold their fluid where it is
		int[] frozen = GameSpace.instance.freezeMap;
		for(int i=0;i<delta.Length;i++)
		{
			delta[i] = 0;
		}

		for(int y=0;y<height;y++)
		{
			for(int x=0;x<width;x++)
			{
				int i = x + y*width;
				int v = creeper[i];
				if(v == 0 || levels[i] == Terrain.VOID || walls[i] > 0 || (frozen != null && frozen.Length == creeper.Length && frozen[i] > 0))
				{
					continue;
				}
				int depth = v > 0 ? v : -v;
				int sign = v > 0 ? 1 : -1;
				long surface = (long)levels[i]*CREEPER_UNIT + depth;
				Flow(i, x-1, y, sign, depth, surface + (long)RIGHTBIAS*BIAS_UNIT * -1, levels, walls);
				Flow(i, x+1, y, sign, depth, surface + (long)RIGHTBIAS*BIAS_UNIT, levels, walls);
				Flow(i, x, y-1, sign, depth, surface + (long)DOWNBIAS*BIAS_UNIT * -1, levels, walls);
				Flow(i, x, y+1, sign, depth, surface + (long)DOWNBIAS*BIAS_UNIT, levels, walls);
			}
		}

		for(int i=0;i<creeper.Length;i++)
		{
			creeper[i] += delta[i];
		}

		if(showMist && GameSpace.instance.mistPool != null)
		{
			MistManager.Spawn(this);
		}

		Refresh();
	}

	// Moves part of cell i's fluid to (nx,ny) when that side's surface is lower. A neighbour
	// holding the other fluid counts at its bare terrain level, so the two meet and cancel.
	private void Flow(int i, int nx, int ny, int sign, int depth, long surface, int[] levels, int[] walls)
	{
		if(nx < 0 || ny < 0 || nx >= width || ny >= height)
		{
			return;
		}
		int n = nx + ny*width;
		if(levels[n] == Terrain.VOID || walls[n] > 0)
		{
			return;
		}
		int nv = creeper[n];
		long neighbourSurface = (long)levels[n]*CREEPER_UNIT;
		if(nv * sign > 0)
		{
			neighbourSurface += nv > 0 ? nv : -nv;
		}
		long diff = surface - neighbourSurface;
		if(diff <= 0)
		{
			return;
		}
		if(diff > depth)
		{
			diff = depth;
		}
		int amount = (int)(diff / FLOW_DIVISOR);
		if(amount < MIN_FLOW)
		{
			if(nv * sign >= 0)
			{
				return;
			}
			// where the two fluids touch, even a thin film meets the other and cancels
			amount = Mathf.Min(depth / 4, MIN_FLOW);
			if(amount == 0)
			{
				return;
			}
		}
		delta[i] -= sign*amount;
		delta[n] += sign*amount;
	}

	/// <summary>
	/// Sets the creeper and AC colours (0..1 each) and redraws the creeper image.
	/// </summary>
	public void RefreshCreeperTexture(float r, float g, float b, float acr, float acg, float acb)
	{
		creeperColor = new Color(r, g, b, 1f);
		acColor = new Color(acr, acg, acb, 1f);
		Refresh();
	}

	/// <summary>
	/// Redraws the creeper image from the amounts: colour by kind, more opaque with depth.
	/// Hidden creeper (showCreeperSections off) is drawn clear; transparent AC at half opacity.
	/// </summary>
	public void Refresh()
	{
		if(creeperTexture == null)
		{
			return;
		}
		for(int y=0;y<height;y++)
		{
			for(int x=0;x<width;x++)
			{
				int v = creeper[x + y*width];
				Color c;
				if(v > 0)
				{
					c = creeperColor;
					c.a = _showCreeperSections ? Mathf.Clamp01(0.25f + v / FULL_COLOR_DEPTH) : 0f;
				}
				else if(v < 0)
				{
					c = acColor;
					c.a = Mathf.Clamp01(0.25f - v / FULL_COLOR_DEPTH);
					if(_transparentAC)
					{
						c.a *= 0.5f;
					}
				}
				else
				{
					c = new Color(0f, 0f, 0f, 0f);
				}
				creeperTexture.SetPixel(x, height-1-y, c);
			}
		}
		creeperTexture.Apply();
	}

	/// <summary>
	/// Gives the map a new size, keeping the top-left part; new cells are empty.
	/// </summary>
	public void ResizeMap(int w, int h)
	{
		creeper = Terrain.ResizeGrid(creeper, width, height, w, h, 0);
		delta = new int[w*h];
		width = w;
		height = h;
		if(creeperTexture != null)
		{
			Object.Destroy(creeperTexture);
			creeperTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			creeperTexture.name = "CreeperTexture";
			Refresh();
		}
	}

	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "Creeper");
		XMLHelper.WriteNode(node, "Width", width);
		XMLHelper.WriteNode(node, "Height", height);
		XMLHelper.WriteNode(node, "RightBias", RIGHTBIAS);
		XMLHelper.WriteNode(node, "DownBias", DOWNBIAS);
		XMLHelper.WriteNode(node, "Amounts", XMLHelper.GetCSVFromIntArray(creeper));
		return node;
	}

	/// <summary>
	/// Reads /Game/Creeper; a missing part keeps its present value.
	/// </summary>
	public void ReadXML(XmlDocument doc)
	{
		XmlNode node = doc.SelectSingleNode("/Game/Creeper");
		if(node == null)
		{
			return;
		}
		RIGHTBIAS = XMLHelper.ReadIntNode(node, "RightBias");
		DOWNBIAS = XMLHelper.ReadIntNode(node, "DownBias");
		XMLHelper.ReadIntGridNode(node, "Amounts", creeper, width, height);
		Refresh();
	}
}
