/// <summary>
/// A great emitter (its ProducerManager makes the creeper) whose field, RANGE cells round it,
/// keeps orbital weapons off (GameSpace.antiOrbitalMap). It counts for victory until destroyed.
/// </summary>
public class InhibitorManager : UnitManager
{
	public int RANGE = 20;
	
	private ProducerManager producer;
	private bool fieldDeployed = false;
	private int fieldX;
	private int fieldY;
	private int fieldRange;
	
	protected override void Awake()
	{
		base.Awake();
		producer = GetComponent<ProducerManager>();
	}
	
	protected override void Register()
	{
		GameSpace.instance.inhibitors.Add(this);
		DeployField(true);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.inhibitors.Remove(this);
		DeployField(false);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	/// <summary>Lays (true) or lifts (false) the field; lifting takes back what was laid.</summary>
	public void DeployField(bool deploy)
	{
		if(deploy == fieldDeployed)
		{
			return;
		}
		if(deploy)
		{
			fieldX = gameSpaceX;
			fieldY = gameSpaceY;
			fieldRange = RANGE;
		}
		MarkCircle(GameSpace.instance.antiOrbitalMap, fieldX, fieldY, fieldRange, deploy ? 1 : -1);
		fieldDeployed = deploy;
	}
	
	internal static void MarkCircle(int[] map, int cx, int cy, int range, int delta)
	{
		for(int y = cy - range; y <= cy + range; y++)
		{
			for(int x = cx - range; x <= cx + range; x++)
			{
				if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT && (x - cx) * (x - cx) + (y - cy) * (y - cy) <= range * range)
				{
					map[x + y * GameSpace.GAMESPACE_WIDTH] += delta;
				}
			}
		}
	}
	
	protected override void UnitUpdate()
	{
		if(producer != null)
		{
			producer.Produce(gameSpaceX, gameSpaceY);
		}
	}
	
	protected override void WriteState(System.Xml.XmlElement node)
	{
		XMLHelper.WriteNode(node, "RANGE", RANGE);
	}
	
	protected override void ReadState(System.Xml.XmlNode node)
	{
		RANGE = XMLHelper.ReadIntNode(node, "RANGE");
	}
}
