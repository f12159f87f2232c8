using System.Xml;

/// <summary>
/// A spore flying from its tower to a target cell at SPEED; there it drops its payload of creeper
/// (levels) and is gone. Beams can shoot it down on the way (its health).
/// </summary>
public class SporeManager : UnitManager
{
	// world units a tick
	public float SPEED = 0.5f;
	
	[System.NonSerialized]
	public int targetX;
	[System.NonSerialized]
	public int targetY;
	[System.NonSerialized]
	public float payload;
	
	public void Launch(int x, int y, float sporePayload)
	{
		targetX = x;
		targetY = y;
		payload = sporePayload;
	}
	
	protected override void Register()
	{
		GameSpace.instance.spores.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.spores.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void UnitUpdate()
	{
		if(!MoveTowardsCell(targetX, targetY, SPEED))
		{
			return;
		}
		GameSpace.instance.creeperSimulation.AddCreeper(targetX, targetY, (int)(payload * CREEPER_UNIT));
		DestroyUnit(true, 0.5f, true);
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "targetX", targetX);
		XMLHelper.WriteNode(node, "targetY", targetY);
		XMLHelper.WriteNode(node, "payload", payload);
	}
	
	protected override void ReadState(XmlNode node)
	{
		targetX = XMLHelper.ReadIntNode(node, "targetX");
		targetY = XMLHelper.ReadIntNode(node, "targetY");
		payload = (float)XMLHelper.ReadDoubleNode(node, "payload");
	}
}
