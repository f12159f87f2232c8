using System.Xml;

/// <summary>
/// A shield key lying on the map: collected as soon as the network reaches it, and recorded (by
/// its shieldKeyName) for the player when the mission is won. The mission is not won while one
/// lies uncollected.
/// </summary>
public class ShieldKeyManager : UnitManager
{
	[System.NonSerialized]
	public string shieldKeyName = string.Empty;
	
	protected override void Register()
	{
		GameSpace.instance.shieldKeys.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.shieldKeys.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void UnitUpdate()
	{
		if(!IsLinked())
		{
			return;
		}
		if(shieldKeyName != null && shieldKeyName != string.Empty)
		{
			ArtifactStats.ArtifactData data = new ArtifactStats.ArtifactData();
			data.GUID = shieldKeyName;
			data.type = ArtifactStats.ARTIFACT_TYPE.SHIELD_KEY;
			GameSpace.instance.AddArtifactToApplyOnVictory(data);
		}
		DestroyUnit(true, 1f, false);
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "shieldKeyName", shieldKeyName);
	}
	
	protected override void ReadState(XmlNode node)
	{
		shieldKeyName = XMLHelper.ReadStringNode(node, "shieldKeyName");
	}
}
