/// <summary>
/// A piece of creeper shrapnel; while it lies on the map it counts as an enemy for victory.
/// </summary>
public class CreeperShrapnelManager : UnitManager
{
	protected override void Register()
	{
		GameSpace.instance.creeperShrapnel.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.creeperShrapnel.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
}
