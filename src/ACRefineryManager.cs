using System.Xml;
using UnityEngine;

/// <summary>
/// The anti-creeper tank of a command node: ore packets that reach the node are refined into AC
/// (ORE_TO_AC per ore), up to TANK_SIZE, and AC packets are sent from it to the units that ask.
/// </summary>
public class ACRefineryManager : MonoBehaviour, IPacketACDispatcher, IManager
{
	public float TANK_SIZE = 20f;
	public float ORE_TO_AC = 1f;
	
	[System.NonSerialized]
	public float containedAC = 0f;
	[System.NonSerialized]
	public CommandNodeManager baseUnit;
	
	void Awake()
	{
		baseUnit = GetComponent<CommandNodeManager>();
	}
	
	public void AddOre(float ore)
	{
		float ac = Mathf.Min(ore * ORE_TO_AC, TANK_SIZE - containedAC);
		if(ac > 0)
		{
			containedAC += ac;
			baseUnit.acProduction += ac;
		}
	}
	
	/// <summary>Sends one AC packet to the unit; false when the tank holds less than 1.</summary>
	public bool DispatchPacketAC(UnitManager um)
	{
		if(containedAC < 1f)
		{
			return false;
		}
		containedAC -= 1f;
		baseUnit.acUse += 1f;
		PacketManager.GetPacket(PacketManager.PACKET_TYPE.AC, baseUnit, um);
		um.PacketDispatched(PacketManager.PACKET_TYPE.AC, 1f);
		return true;
	}
	
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "ACRefineryManager");
		XMLHelper.WriteNode(node, "containedAC", containedAC);
		return node;
	}
	
	public void ReadXML(XmlNode node)
	{
		containedAC = (float)XMLHelper.ReadDoubleNode(node, "containedAC");
	}
	
	public void Reset()
	{
		containedAC = 0f;
	}
}
