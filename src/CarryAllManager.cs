/// <summary>
/// The carry-all of a carry-all pad.
/// </summary>
public class CarryAllManager : UnitManager
{
	[System.NonSerialized]
	public CarryAllLandingPadManager landingPadManager;
	
	protected override void Register()
	{
		GameSpace.instance.carryAlls.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.carryAlls.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
}
