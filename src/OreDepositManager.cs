using System.Xml;

/// <summary>
/// Ore in the ground: an ore mine built on it digs productionRate ore a second.
/// </summary>
public class OreDepositManager : UnitManager
{
	public float productionRate = 1f;
	
	protected override void Register()
	{
		GameSpace.instance.oreDeposits.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.oreDeposits.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "productionRate", productionRate);
	}
	
	protected override void ReadState(XmlNode node)
	{
		productionRate = (float)XMLHelper.ReadDoubleNode(node, "productionRate");
	}
}
