using System.Xml;
using UnityEngine;

/// <summary>
/// What an emitter or inhibitor makes: productionBaseAmt creeper (anti-creeper when negative) at
/// its unit's cell every productionInterval ticks, the first at game tick startTime.
/// </summary>
public class ProducerManager : MonoBehaviour, IManager
{
	public int productionBaseAmt = CreeperSimulation.CREEPER_UNIT;
	public int productionInterval = 30;
	public int startTime = 0;
	
	[System.NonSerialized]
	public int productionCount = 0;
	
	/// <summary>Called each tick by the unit; returns true when it produced.</summary>
	public bool Produce(int x, int y)
	{
		int now = GameSpace.instance.updateCount;
		if(now < startTime || productionInterval <= 0)
		{
			return false;
		}
		if((now - startTime) % productionInterval != 0)
		{
			return false;
		}
		GameSpace.instance.creeperSimulation.AddCreeper(x, y, productionBaseAmt);
		productionCount++;
		return true;
	}
	
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "ProducerManager");
		XMLHelper.WriteNode(node, "productionBaseAmt", productionBaseAmt);
		XMLHelper.WriteNode(node, "productionInterval", productionInterval);
		XMLHelper.WriteNode(node, "startTime", startTime);
		XMLHelper.WriteNode(node, "productionCount", productionCount);
		return node;
	}
	
	public void ReadXML(XmlNode node)
	{
		productionBaseAmt = XMLHelper.ReadIntNode(node, "productionBaseAmt");
		productionInterval = XMLHelper.ReadIntNode(node, "productionInterval");
		startTime = XMLHelper.ReadIntNode(node, "startTime");
		productionCount = XMLHelper.ReadIntNode(node, "productionCount");
	}
	
	public void Reset()
	{
		productionCount = 0;
	}
}
