using System.Xml;

/// <summary>
/// A store of energy, ore or aether lying on the map, emptied by a siphon next to it.
/// </summary>
public class ResourcePackManager : UnitManager
{
	public enum RESOURCE_TYPE
	{
		ENERGY,
		ORE,
		AETHER
	}
	
	public RESOURCE_TYPE resourceType = RESOURCE_TYPE.ENERGY;
	public float amt = 100f;
	public float max_amt = 100f;
	
	protected override void Register()
	{
		GameSpace.instance.resourcePacks.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.resourcePacks.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "resourceType", (int)resourceType);
		XMLHelper.WriteNode(node, "amt", amt);
		XMLHelper.WriteNode(node, "max_amt", max_amt);
	}
	
	protected override void ReadState(XmlNode node)
	{
		resourceType = (RESOURCE_TYPE)XMLHelper.ReadIntNode(node, "resourceType");
		amt = (float)XMLHelper.ReadDoubleNode(node, "amt");
		max_amt = (float)XMLHelper.ReadDoubleNode(node, "max_amt");
	}
}
