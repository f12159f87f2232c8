using System.Xml;

/// <summary>
/// A tech artifact: collected as soon as the network reaches it, it allows techCount more of its
/// unit kind (techType) to be built, unless that kind is unlimited. The mission is not won while
/// one lies uncollected.
/// </summary>
public class TechArtifactManager : UnitManager
{
	public enum TECH_TYPE
	{
		COLLECTOR,
		RELAY,
		REACTOR,
		SHIELD,
		OREMINE,
		SIPHON,
		TERP,
		GUPPY,
		PULSECANNON,
		MORTAR,
		STRAFER,
		BOMBER,
		NULLIFIER,
		SPRAYER,
		BEAM,
		SNIPER,
		FORGE,
		BERTHA,
		THOR
	}
	
	/// <summary>
	/// Indexed by (int)TECH_TYPE, so the entries must stay in the enum's order; FORGE gives
	/// UNIT_NUMEN.
	/// </summary>
	private static readonly string[] UNITS = new string[] {
		UnitSettings.UNIT_COLLECTOR, UnitSettings.UNIT_RELAY, UnitSettings.UNIT_REACTOR, UnitSettings.UNIT_SHIELD,
		UnitSettings.UNIT_OREMINE, UnitSettings.UNIT_SIPHON, UnitSettings.UNIT_TERP, UnitSettings.UNIT_GUPPYPAD,
		UnitSettings.UNIT_PULSECANNON, UnitSettings.UNIT_MORTAR, UnitSettings.UNIT_STRAFERPAD, UnitSettings.UNIT_BOMBERPAD,
		UnitSettings.UNIT_NULLIFIER, UnitSettings.UNIT_SPRAYER, UnitSettings.UNIT_BEAM, UnitSettings.UNIT_SNIPER,
		UnitSettings.UNIT_NUMEN, UnitSettings.UNIT_BERTHA, UnitSettings.UNIT_THOR
	};
	
	[System.NonSerialized]
	public TECH_TYPE techType = TECH_TYPE.COLLECTOR;
	[System.NonSerialized]
	public int techCount = 1;
	
	public static string GetUnitName(TECH_TYPE techType)
	{
		// A techType outside 0..18, such as a saved number beyond the enum, throws
		// IndexOutOfRangeException.
		return UNITS[(int)techType];
	}
	
	protected override void Register()
	{
		GameSpace.instance.techArtifacts.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.techArtifacts.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	/// <summary>
	/// Runs each update and does nothing until the artifact is linked; the first linked update
	/// collects it.
	/// </summary>
	protected override void UnitUpdate()
	{
		if(!IsLinked())
		{
			return;
		}
		string unit = GetUnitName(techType);
		int limit = UnitSettings.GetUnitLimit(unit);
		// A negative limit means the kind is unlimited, so it is left as it is, but the artifact
		// is still collected.
		if(limit >= 0)
		{
			UnitSettings.SetUnitLimit(unit, limit + techCount);
		}
		BuildHandlers.UpdateBuildLabels();
		DestroyUnit(true, 1f, false);
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "techType", (int)techType);
		XMLHelper.WriteNode(node, "techCount", techCount);
	}
	
	protected override void ReadState(XmlNode node)
	{
		techType = (TECH_TYPE)XMLHelper.ReadIntNode(node, "techType");
		techCount = XMLHelper.ReadIntNode(node, "techCount");
	}
}
