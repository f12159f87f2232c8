using System.Xml;

/// <summary>
/// What the three orbital weapons share: dropped from orbit onto a cell (DropFromOrbit), they fall
/// for DROP_TIME ticks and strike every cell within RADIUS (Strike), then are gone.
/// </summary>
public abstract class OrbitalWeaponManager : UnitManager
{
	public int DROP_TIME = 45;
	public float ALTITUDE = 300f;
	public float RADIUS = 6f;
	
	[System.NonSerialized]
	public bool droppingFromOrbit = false;
	protected int dropTicks = 0;
	
	public void DropFromOrbit(float targetX, float targetY, bool claimLanding)
	{
		PlaceOverCell(targetX, targetY, ALTITUDE);
		droppingFromOrbit = true;
		dropTicks = 0;
		if(claimLanding)
		{
			DeployFootprint();
		}
		GameSpace.instance.orbitalFireCount++;
	}
	
	protected override bool ClaimsFootprintAtStart()
	{
		return false;
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void UnitUpdate()
	{
		if(!droppingFromOrbit)
		{
			return;
		}
		dropTicks++;
		SetAltitude(ALTITUDE * (1f - dropTicks / (float)DROP_TIME));
		if(dropTicks >= DROP_TIME)
		{
			droppingFromOrbit = false;
			if(Strike())
			{
				DestroyUnit(true, RADIUS / unitGameSpaceWidth, true);
			}
		}
	}
	
	/// <summary>The weapon's effect on landing; false keeps the weapon in place afterwards.</summary>
	protected abstract bool Strike();
	
	protected void ForCells(System.Action<int,int> action)
	{
		int cx = gameSpaceX;
		int cy = gameSpaceY;
		int r = (int)RADIUS;
		for(int y = cy - r; y <= cy + r; y++)
		{
			for(int x = cx - r; x <= cx + r; x++)
			{
				if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && (x - cx) * (x - cx) + (y - cy) * (y - cy) <= RADIUS * RADIUS)
				{
					action(x, y);
				}
			}
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "droppingFromOrbit", droppingFromOrbit);
		XMLHelper.WriteNode(node, "dropTicks", dropTicks);
	}
	
	protected override void ReadState(XmlNode node)
	{
		droppingFromOrbit = XMLHelper.ReadBoolNode(node, "droppingFromOrbit");
		dropTicks = XMLHelper.ReadIntNode(node, "dropTicks");
	}
}
