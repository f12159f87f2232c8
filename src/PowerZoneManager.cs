/// <summary>
/// A power zone marked on the map (GameSpace.powerZones).
/// </summary>
public class PowerZoneManager : UnitManager
{
	protected override void Register()
	{
		GameSpace.instance.powerZones.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.powerZones.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
}
