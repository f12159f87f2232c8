/// <summary>
/// A message artifact: collected as soon as the network reaches it. The mission is not won while
/// one lies uncollected.
/// </summary>
public class MessageArtifactManager : UnitManager
{
	protected override void Register()
	{
		GameSpace.instance.messageArtifacts.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.messageArtifacts.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void UnitUpdate()
	{
		if(IsLinked())
		{
			DestroyUnit(true, 1f, false);
		}
	}
}
