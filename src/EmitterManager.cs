/// <summary>
/// An emitter: its ProducerManager adds creeper at its cell. It counts for victory until
/// destroyed. An anti-emitter (ANTI) makes anti-creeper and counts for nothing.
/// </summary>
public class EmitterManager : UnitManager
{
	public bool ANTI = false;
	
	private ProducerManager producer;
	
	protected override void Awake()
	{
		base.Awake();
		producer = GetComponent<ProducerManager>();
	}
	
	protected override void Register()
	{
		if(ANTI)
		{
			GameSpace.instance.antiEmitters.Add(this);
		}
		else
		{
			GameSpace.instance.emitters.Add(this);
		}
	}
	
	protected override void Unregister()
	{
		RemoveFromDatastructures();
	}
	
	/// <summary>Takes the emitter out of GameSpace's sets (for unit images).</summary>
	public void RemoveFromDatastructures()
	{
		if(GameSpace.instance != null)
		{
			GameSpace.instance.emitters.Remove(this);
			GameSpace.instance.antiEmitters.Remove(this);
		}
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void UnitUpdate()
	{
		if(producer != null)
		{
			producer.Produce(gameSpaceX, gameSpaceY);
		}
	}
}
