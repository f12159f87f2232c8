/// <summary>
/// A unit that makes anti-creeper; GameSpace keeps them in its acmakers set.
/// </summary>
public class ACMakerManager : UnitManager
{
	protected override void Register()
	{
		GameSpace.instance.acmakers.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.acmakers.Remove(this);
	}
}
