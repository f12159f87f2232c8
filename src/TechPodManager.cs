using System.Xml;

/// <summary>
/// A tech pod: once built it can be upgraded level by level (up to MAX_LEVEL); an upgrade is
/// paid with energy packets, GetUpgradeCost of them, like a construction.
/// </summary>
public class TechPodManager : UnitManager
{
	public const int MAX_LEVEL = 2;
	
	[System.NonSerialized]
	public int upgradeLevel = 0;
	[System.NonSerialized]
	public bool isUpgrading = false;
	
	public static int GetUpgradeCost(string name, int level)
	{
		return 10 * level;
	}
	
	public bool CanUpgrade()
	{
		return !isBuilding && !isUpgrading && upgradeLevel < MAX_LEVEL;
	}
	
	public void Upgrade()
	{
		if(!CanUpgrade())
		{
			return;
		}
		isUpgrading = true;
		ammo = 0;
		MAX_AMMO = GetUpgradeCost(gameObject.name, upgradeLevel + 1);
	}
	
	protected override bool WantsAmmo()
	{
		return isUpgrading && ammo + incomingPackets < MAX_AMMO;
	}
	
	protected override void UnitUpdate()
	{
		if(isUpgrading && ammo >= MAX_AMMO)
		{
			isUpgrading = false;
			upgradeLevel++;
			ammo = 0;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "upgradeLevel", upgradeLevel);
		XMLHelper.WriteNode(node, "isUpgrading", isUpgrading);
		XMLHelper.WriteNode(node, "maxAmmo", MAX_AMMO);
	}
	
	protected override void ReadState(XmlNode node)
	{
		upgradeLevel = XMLHelper.ReadIntNode(node, "upgradeLevel");
		isUpgrading = XMLHelper.ReadBoolNode(node, "isUpgrading");
		MAX_AMMO = (float)XMLHelper.ReadDoubleNode(node, "maxAmmo");
	}
}
