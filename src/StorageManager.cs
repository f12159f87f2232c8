using System.Xml;
using UnityEngine;

/// <summary>
/// Holds energy its network could not keep: GameSpace's balancing puts a command node's overflow
/// here, and the storage gives it back to its command node as soon as the node has room.
/// </summary>
public class StorageManager : UnitManager
{
	public float energyStashMax = 20f;
	
	[System.NonSerialized]
	public float energyStash = 0f;
	
	protected override void UnitUpdate()
	{
		if(!base.enabled || energyStash <= 0)
		{
			return;
		}
		CommandNodeManager cn = primaryCommandNode;
		if(cn == null || cn.destroyed)
		{
			return;
		}
		float room = cn.energyManager.energyStashMax - cn.energyManager.energyStash;
		float give = Mathf.Min(room, energyStash);
		if(give > 0)
		{
			cn.energyManager.energyStash += give;
			energyStash -= give;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "energyStash", energyStash);
	}
	
	protected override void ReadState(XmlNode node)
	{
		energyStash = (float)XMLHelper.ReadDoubleNode(node, "energyStash");
	}
}
