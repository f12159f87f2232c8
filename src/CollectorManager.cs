using UnityEngine;

/// <summary>
/// Extends the energy network (a network node over CONNECTION_RANGE) and, once built, collects
/// energy from the land around it: every cell of its field (COLLECTION_RADIUS) without creeper
/// gives CELL_ENERGY a tick, shared evenly with the other collectors whose fields hold the cell
/// (GameSpace.energyGrid counts them).
/// </summary>
public class CollectorManager : UnitManager
{
	public float COLLECTION_RADIUS = 4f;
	public float CELL_ENERGY = 0.0006f;
	
	[System.NonSerialized]
	public bool deployed = false;
	
	protected override void Register()
	{
		GameSpace.instance.collectors.Add(this);
		if(!isBuilding)
		{
			DeployEnergyGrid();
		}
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.collectors.Remove(this);
		UndeployEnergyGrid();
	}
	
	protected override void Built()
	{
		DeployEnergyGrid();
	}
	
	public void DeployEnergyGrid()
	{
		if(deployed)
		{
			return;
		}
		MarkGrid(1);
		deployed = true;
	}
	
	public void UndeployEnergyGrid()
	{
		if(!deployed)
		{
			return;
		}
		MarkGrid(-1);
		deployed = false;
	}
	
	private void MarkGrid(int delta)
	{
		int[] grid = GameSpace.instance.energyGrid;
		int r = (int)COLLECTION_RADIUS;
		int x0 = gameSpaceX;
		int y0 = gameSpaceY;
		for(int y = y0 - r; y <= y0 + r; y++)
		{
			for(int x = x0 - r; x <= x0 + r; x++)
			{
				if(InField(x, y, x0, y0))
				{
					grid[x + y * GameSpace.GAMESPACE_WIDTH] += delta;
				}
			}
		}
		GameSpace.instance.dirtySoylent = true;
	}
	
	private bool InField(int x, int y, int x0, int y0)
	{
		int dx = x - x0;
		int dy = y - y0;
		return x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && dx * dx + dy * dy <= COLLECTION_RADIUS * COLLECTION_RADIUS;
	}
	
	/// <summary>The energy the field gives this tick.</summary>
	public float GetProduction()
	{
		if(!deployed)
		{
			return 0;
		}
		int[] grid = GameSpace.instance.energyGrid;
		float sum = 0;
		int r = (int)COLLECTION_RADIUS;
		int x0 = gameSpaceX;
		int y0 = gameSpaceY;
		for(int y = y0 - r; y <= y0 + r; y++)
		{
			for(int x = x0 - r; x <= x0 + r; x++)
			{
				if(InField(x, y, x0, y0) && GetCreeperAt(x, y) <= 0)
				{
					int owners = grid[x + y * GameSpace.GAMESPACE_WIDTH];
					if(owners > 0)
					{
						sum += CELL_ENERGY / owners;
					}
				}
			}
		}
		return sum * NumenManager.GetTechFactor("TechEnergyEfficiency");
	}
	
	protected override void UnitUpdate()
	{
		if(base.enabled)
		{
			ProduceEnergy(GetProduction());
		}
	}
}
