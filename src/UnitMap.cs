using System.Collections.Generic;

/// <summary>
/// Which units stand on which cell (x + y*width): a unit adds itself to each cell of its
/// footprint and takes itself off when it leaves or dies.
/// </summary>
public class UnitMap
{
	private int width;
	private int height;
	private List<UnitManager>[] cells;
	private static readonly List<UnitManager> none = new List<UnitManager>();

	public UnitMap(int width, int height)
	{
		this.width = width;
		this.height = height;
		cells = new List<UnitManager>[width*height];
	}

	public void Add(UnitManager unit, int x, int y)
	{
		if(x < 0 || y < 0 || x >= width || y >= height)
		{
			return;
		}
		int i = x + y*width;
		if(cells[i] == null)
		{
			cells[i] = new List<UnitManager>();
		}
		if(!cells[i].Contains(unit))
		{
			cells[i].Add(unit);
		}
	}

	public void Remove(UnitManager unit, int x, int y)
	{
		if(x < 0 || y < 0 || x >= width || y >= height || cells[x + y*width] == null)
		{
			return;
		}
		cells[x + y*width].Remove(unit);
	}

	/// <summary>
	/// The units on a cell (an empty list when none or off the map); do not change it.
	/// </summary>
	public List<UnitManager> Get(int x, int y)
	{
		if(x < 0 || y < 0 || x >= width || y >= height || cells[x + y*width] == null)
		{
			return none;
		}
		return cells[x + y*width];
	}
}
