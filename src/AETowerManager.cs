using System.Xml;

/// <summary>
/// An air exclusion tower: no drone flies, and no supply drone lands, within RANGE cells of it
/// (GameSpace.aeMap). It counts for victory until destroyed.
/// </summary>
public class AETowerManager : UnitManager
{
	public int RANGE = 10;
	
	[System.NonSerialized]
	public bool deployed = false;
	private int fieldX;
	private int fieldY;
	private int fieldRange;
	
	protected override void Register()
	{
		GameSpace.instance.aeTowers.Add(this);
		DeployField(true);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.aeTowers.Remove(this);
		DeployField(false);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	/// <summary>Lays (true) or lifts (false) the zone; lifting takes back what was laid.</summary>
	public void DeployField(bool deploy)
	{
		if(deploy == deployed)
		{
			return;
		}
		if(deploy)
		{
			fieldX = gameSpaceX;
			fieldY = gameSpaceY;
			fieldRange = RANGE;
		}
		InhibitorManager.MarkCircle(GameSpace.instance.aeMap, fieldX, fieldY, fieldRange, deploy ? 1 : -1);
		deployed = deploy;
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "RANGE", RANGE);
	}
	
	protected override void ReadState(XmlNode node)
	{
		RANGE = XMLHelper.ReadIntNode(node, "RANGE");
	}
}
