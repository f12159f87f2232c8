using System.Xml;

/// <summary>
/// An orbital weapon charge lying on the map. Once the network reaches it and has armed it with
/// MAX_AMMO energy packets, it is collected: the charge of its type is added to the orbital
/// panel's count, and the artifact (by GUID) is recorded for the player when the mission is won.
/// </summary>
public class ProspectorArtifactManager : UnitManager
{
	[System.NonSerialized]
	public ArtifactStats.ARTIFACT_TYPE artifactType = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0;
	[System.NonSerialized]
	public string GUID;
	
	protected override void Register()
	{
		GameSpace.instance.prospectorArtifacts.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.prospectorArtifacts.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void UnitUpdate()
	{
		if(ammo < MAX_AMMO || !IsLinked())
		{
			return;
		}
		GameSpace gs = GameSpace.instance;
		if(artifactType == ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0)
		{
			gs.prospectorArtifactType0Count++;
		}
		else if(artifactType == ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1)
		{
			gs.prospectorArtifactType1Count++;
		}
		else if(artifactType == ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE2)
		{
			gs.prospectorArtifactType2Count++;
		}
		if(GUID != null)
		{
			ArtifactStats.ArtifactData data = new ArtifactStats.ArtifactData();
			data.GUID = GUID;
			data.type = artifactType;
			gs.AddArtifactToApplyOnVictory(data);
		}
		DestroyUnit(true, 1f, false);
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "artifactType", (int)artifactType);
		if(GUID != null)
		{
			XMLHelper.WriteNode(node, "GUID", GUID);
		}
	}
	
	protected override void ReadState(XmlNode node)
	{
		artifactType = (ArtifactStats.ARTIFACT_TYPE)XMLHelper.ReadIntNode(node, "artifactType");
		GUID = XMLHelper.NodeExists(node, "GUID") ? XMLHelper.ReadStringNode(node, "GUID") : null;
	}
}
