using System.Xml;
using UnityEngine;

/// <summary>
/// Sprays anti-creeper: each spray uses one AC packet's worth of its ammoAC and lays
/// GameSpace.AC_PACKET_PAYLOAD on the nearest creeper within RANGE (on its own cell when
/// alwaysOn and no creeper is near). With collectionFieldEnabled it gathers loose anti-creeper
/// of its field back into its tank; with dispatchOre a full tank sends ore to its command node.
/// </summary>
public class SprayerManager : MoveManager
{
	public float RANGE = 8f;
	public int FIRE_INTERVAL = 15;
	
	[System.NonSerialized]
	public bool collectionFieldEnabled = false;
	[System.NonSerialized]
	public bool dispatchOre = false;
	[System.NonSerialized]
	public bool alwaysOn = false;
	
	private int fireTimer = 0;
	
	protected override void Register()
	{
		GameSpace.instance.sprayers.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.sprayers.Remove(this);
	}
	
	protected override void UnitUpdate()
	{
		if(!base.enabled)
		{
			return;
		}
		if(collectionFieldEnabled && ammoAC < MAX_AMMOAC)
		{
			Collect();
		}
		if(dispatchOre && ammoAC >= MAX_AMMOAC && ammoAC >= 1 && primaryCommandNode != null && !primaryCommandNode.destroyed && primaryCommandNode.receiveOrePackets)
		{
			ammoAC -= 1;
			PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, primaryCommandNode);
			return;
		}
		if(fireTimer > 0)
		{
			fireTimer--;
			return;
		}
		if(!armed || ammoAC < 1)
		{
			return;
		}
		int tx;
		int ty;
		if(!FindNearestCreeper(RANGE, out tx, out ty))
		{
			if(!alwaysOn)
			{
				return;
			}
			tx = gameSpaceX;
			ty = gameSpaceY;
		}
		GameSpace.instance.creeperSimulation.AddCreeper(tx, ty, GameSpace.AC_PACKET_PAYLOAD);
		ammoAC -= 1;
		fireTimer = FIRE_INTERVAL;
	}
	
	private void Collect()
	{
		int r = (int)RANGE;
		int x0 = gameSpaceX;
		int y0 = gameSpaceY;
		for(int y = y0 - r; y <= y0 + r && ammoAC < MAX_AMMOAC; y++)
		{
			for(int x = x0 - r; x <= x0 + r && ammoAC < MAX_AMMOAC; x++)
			{
				if((x - x0) * (x - x0) + (y - y0) * (y - y0) > RANGE * RANGE)
				{
					continue;
				}
				int c = GetCreeperAt(x, y);
				if(c < 0)
				{
					int take = Mathf.Min(-c, (int)((MAX_AMMOAC - ammoAC) * -GameSpace.AC_PACKET_PAYLOAD));
					GameSpace.instance.creeperSimulation.AddCreeper(x, y, take);
					ammoAC += take / (float)-GameSpace.AC_PACKET_PAYLOAD;
				}
			}
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		base.WriteState(node);
		XMLHelper.WriteNode(node, "collectionFieldEnabled", collectionFieldEnabled);
		XMLHelper.WriteNode(node, "dispatchOre", dispatchOre);
		XMLHelper.WriteNode(node, "alwaysOn", alwaysOn);
	}
	
	protected override void ReadState(XmlNode node)
	{
		base.ReadState(node);
		collectionFieldEnabled = XMLHelper.ReadBoolNode(node, "collectionFieldEnabled");
		dispatchOre = XMLHelper.ReadBoolNode(node, "dispatchOre");
		alwaysOn = XMLHelper.ReadBoolNode(node, "alwaysOn");
	}
}
