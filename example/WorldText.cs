// The start's text view of the Game scene's world ("world" input line) and of a saved map's
// preview ("preview FILE [PNG]" input line).
using System;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

public static class WorldText
{
	// The map row by row: terrain on the left (level 0-9, # wall, space void), creeper on the right
	// (. none, 1-9 depth in levels rounded up, * deeper, - anti-creeper); then the units.
	public static void Print()
	{
		GameSpace gs = GameSpace.instance;
		if (gs == null || gs.terrain == null)
		{
			Console.WriteLine("== world: no game");
			return;
		}
		int w = GameSpace.GAMESPACE_WIDTH;
		int h = GameSpace.GAMESPACE_HEIGHT;
		long total = 0;
		int cells = 0;
		for (int i = 0; i < w * h; i++)
		{
			int c = gs.creeperSimulation.creeper[i];
			total += c;
			if (c > 0)
			{
				cells++;
			}
		}
		Console.WriteLine("== world: " + w + "x" + h + ", update " + gs.updateCount + (gs.paused ? " (paused)" : "")
			+ ", terrain image " + gs.terrain.terrainImageMaker.renderPercentageDone + "%"
			+ ", creeper " + (total / (double)CreeperSimulation.CREEPER_UNIT).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
			+ " on " + cells + " cells");
		for (int y = 0; y < h; y++)
		{
			StringBuilder line = new StringBuilder("  ");
			for (int x = 0; x < w; x++)
			{
				int i = x + y * w;
				int t = gs.terrain.terrain[i];
				line.Append(gs.terrain.walls[i] > 0 ? '#' : t == Terrain.VOID ? ' ' : (char)('0' + t));
			}
			line.Append("  ");
			for (int x = 0; x < w; x++)
			{
				int c = gs.creeperSimulation.GetCreeper(x, y, false);
				int depth = (Math.Abs(c) + CreeperSimulation.CREEPER_UNIT - 1) / CreeperSimulation.CREEPER_UNIT;
				line.Append(c == 0 ? '.' : c < 0 ? '-' : depth > 9 ? '*' : (char)('0' + depth));
			}
			Console.WriteLine(line.ToString());
		}
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if (um != null && !um.destroyed)
			{
				Console.WriteLine("  unit " + go.name + " at " + um.gameSpaceX + "," + um.gameSpaceY);
			}
		}
	}

	// GameMap's preview of a mission file (as the upload makes it), printed one character per
	// cell by brightness; written as PNG when a second path is given.
	public static string Preview(string arg)
	{
		string[] parts = arg.Split(' ');
		if (!File.Exists(parts[0]))
		{
			return "no map file " + parts[0];
		}
		byte[] packed = SevenZip.Compression.LZMA.SevenZipHelper.Decompress(File.ReadAllBytes(parts[0]));
		XmlDocument xml = new XmlDocument();
		xml.Load(new MemoryStream(packed));
		GameMap map = new GameMap();
		map.ReadXML(xml);
		Texture2D tex = map.GeneratePreviewTexture(FilterMode.Bilinear);
		Console.WriteLine("== preview " + Path.GetFileName(parts[0]) + ": " + tex.width + "x" + tex.height + " (" + map.width + "x" + map.height + " cells, " + map.units.Count + " units)");
		const string shades = " .:-=+*#%@";
		int scale = GameMap.PREVIEW_SCALE;
		for (int y = tex.height - 1; y >= 0; y -= scale)
		{
			StringBuilder line = new StringBuilder("  ");
			for (int x = 0; x < tex.width; x += scale)
			{
				Color c = tex.GetPixel(x, y);
				if (c.r > 0.8f && c.g < 0.2f && c.b < 0.2f)
				{
					line.Append('E');
				}
				else if (c.b > c.r + 0.2f && c.b > c.g + 0.2f)
				{
					line.Append('~');
				}
				else
				{
					float v = (c.r + c.g + c.b) / 3f;
					line.Append(shades[Mathf.Clamp((int)(v * shades.Length), 0, shades.Length - 1)]);
				}
			}
			Console.WriteLine(line.ToString());
		}
		if (parts.Length > 1)
		{
			File.WriteAllBytes(parts[1], tex.EncodeToPNG());
			Console.WriteLine("  written " + parts[1]);
		}
		return null;
	}
}
