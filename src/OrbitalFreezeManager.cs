using System.Xml;

/// <summary>
/// The freezer: the cells it strikes are marked frozen in GameSpace.freezeMap for FREEZE_TIME
/// ticks; it stays until then and thaws them when it goes.
/// </summary>
public class OrbitalFreezeManager : OrbitalWeaponManager
{
	public int FREEZE_TIME = 900;
	
	private int freezeTicks = -1;
	
	protected override bool Strike()
	{
		ForCells(delegate(int x, int y)
		{
			GameSpace.instance.freezeMap[x + y * GameSpace.GAMESPACE_WIDTH]++;
		});
		freezeTicks = FREEZE_TIME;
		return false;
	}
	
	protected override void UnitUpdate()
	{
		base.UnitUpdate();
		if(freezeTicks < 0 || droppingFromOrbit)
		{
			return;
		}
		freezeTicks--;
		if(freezeTicks <= 0)
		{
			Thaw();
			DestroyUnit(true, 1f, false);
		}
	}
	
	private void Thaw()
	{
		ForCells(delegate(int x, int y)
		{
			int i = x + y * GameSpace.GAMESPACE_WIDTH;
			if(GameSpace.instance.freezeMap[i] > 0)
			{
				GameSpace.instance.freezeMap[i]--;
			}
		});
		freezeTicks = -1;
	}
	
	protected override void WriteState(XmlElement node)
	{
		base.WriteState(node);
		XMLHelper.WriteNode(node, "freezeTicks", freezeTicks);
	}
	
	protected override void ReadState(XmlNode node)
	{
		base.ReadState(node);
		freezeTicks = XMLHelper.ReadIntNode(node, "freezeTicks");
		if(freezeTicks > 0)
		{
			ForCells(delegate(int x, int y)
			{
				GameSpace.instance.freezeMap[x + y * GameSpace.GAMESPACE_WIDTH]++;
			});
		}
	}
}
