using System.Xml;

/// <summary>
/// Terraforms: every WORK_INTERVAL ticks, for AMMO_PER_STEP energy, it raises or lowers by one
/// level a cell within RANGE that is marked with a terraform level (Terrain.terraformLevels)
/// and not yet at it; a cell that reaches its level loses the mark. closestFirst picks the
/// nearest marked cell, otherwise the first in map order.
/// </summary>
public class TerraPodManager : MoveManager
{
	public float RANGE = 10f;
	public int WORK_INTERVAL = 15;
	public float AMMO_PER_STEP = 1f;
	
	[System.NonSerialized]
	public bool closestFirst = true;
	
	private int workTimer = 0;
	
	protected override void Register()
	{
		GameSpace.instance.terps.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.terps.Remove(this);
	}
	
	protected override PacketManager.PACKET_TYPE GetAmmoPacketType()
	{
		return PacketManager.PACKET_TYPE.OPERATE;
	}
	
	protected override void UnitUpdate()
	{
		if(workTimer > 0)
		{
			workTimer--;
			return;
		}
		if(!base.enabled || ammo < AMMO_PER_STEP)
		{
			return;
		}
		Terrain t = GameSpace.instance.terrain;
		int w = GameSpace.GAMESPACE_WIDTH;
		int bx = -1;
		int by = -1;
		int best = int.MaxValue;
		int r = (int)RANGE;
		int x0 = gameSpaceX;
		int y0 = gameSpaceY;
		for(int y = y0 - r; y <= y0 + r; y++)
		{
			for(int x = x0 - r; x <= x0 + r; x++)
			{
				if(x < 0 || y < 0 || x >= w || y >= GameSpace.GAMESPACE_HEIGHT)
				{
					continue;
				}
				int d = (x - x0) * (x - x0) + (y - y0) * (y - y0);
				if(d > RANGE * RANGE)
				{
					continue;
				}
				int i = x + y * w;
				int level = t.terraformLevels[i];
				if(level == -1 || t.terrain[i] == Terrain.VOID)
				{
					continue;
				}
				if(t.terrain[i] == level)
				{
					t.terraformLevels[i] = -1;
					GameSpace.instance.terraModFireTargets.Remove(i);
					continue;
				}
				int key = closestFirst ? d : i;
				if(key < best)
				{
					best = key;
					bx = x;
					by = y;
				}
			}
		}
		if(bx == -1)
		{
			return;
		}
		int idx = bx + by * w;
		t.terrain[idx] += t.terraformLevels[idx] > t.terrain[idx] ? 1 : -1;
		if(t.terrain[idx] == t.terraformLevels[idx])
		{
			t.terraformLevels[idx] = -1;
			GameSpace.instance.terraModFireTargets.Remove(idx);
		}
		t.PostProcessTerrain();
		t.RenderTerrain(bx, by, 1, false);
		ammo -= AMMO_PER_STEP;
		workTimer = WORK_INTERVAL;
	}
	
	protected override void WriteState(XmlElement node)
	{
		base.WriteState(node);
		XMLHelper.WriteNode(node, "closestFirst", closestFirst);
	}
	
	protected override void ReadState(XmlNode node)
	{
		base.ReadState(node);
		closestFirst = XMLHelper.ReadBoolNode(node, "closestFirst");
	}
}
