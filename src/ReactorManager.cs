/// <summary>
/// Makes ENERGY_PRODUCTION energy a tick for its network once built and active.
/// </summary>
public class ReactorManager : UnitManager
{
	public float ENERGY_PRODUCTION = 0.05f;
	
	protected override void UnitUpdate()
	{
		if(base.enabled)
		{
			ProduceEnergy(ENERGY_PRODUCTION);
		}
	}
}
