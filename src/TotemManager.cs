using System.Xml;
using UnityEngine;

/// <summary>
/// A totem: charged with energy packets up to MAX_AMMO, it gains one experience every
/// experienceTime ticks while charged. It asks for energy only while its command node holds at
/// least half of what it can, unless forceLoad makes it ask always. The experience of all totems is the energy the forge
/// (NumenManager) can spend: GameSpace.totemEnergy.
/// </summary>
public class TotemManager : UnitManager
{
	public int startingExperience = 0;
	public int experienceTime = 300;
	
	[System.NonSerialized]
	public int experience = 0;
	[System.NonSerialized]
	public bool forceLoad = false;
	private int experienceTimer = 0;
	
	protected override void Awake()
	{
		base.Awake();
		experience = startingExperience;
	}
	
	protected override void Register()
	{
		GameSpace.instance.totems.Add(this);
		UpdateTotemEnergy();
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.totems.Remove(this);
		UpdateTotemEnergy();
	}
	
	protected override PacketManager.PACKET_TYPE GetAmmoPacketType()
	{
		return PacketManager.PACKET_TYPE.OPERATE;
	}
	
	protected override bool WantsAmmo()
	{
		if(!resupplied || ammo + incomingPackets >= MAX_AMMO)
		{
			return false;
		}
		if(forceLoad)
		{
			return true;
		}
		CommandNodeManager cn = primaryCommandNode;
		return cn != null && !cn.destroyed && cn.energyManager.energyStash >= cn.energyManager.energyStashMax / 2;
	}
	
	protected override void UnitUpdate()
	{
		if(ammo >= MAX_AMMO && experienceTime > 0)
		{
			experienceTimer++;
			if(experienceTimer >= experienceTime)
			{
				experienceTimer = 0;
				experience++;
				UpdateTotemEnergy();
			}
		}
	}
	
	private static void UpdateTotemEnergy()
	{
		int sum = 0;
		foreach(TotemManager tm in GameSpace.instance.totems)
		{
			if(!tm.destroyed)
			{
				sum += tm.experience;
			}
		}
		GameSpace.instance.totemEnergy = sum;
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "experience", experience);
		XMLHelper.WriteNode(node, "startingExperience", startingExperience);
		XMLHelper.WriteNode(node, "experienceTime", experienceTime);
		XMLHelper.WriteNode(node, "forceLoad", forceLoad);
	}
	
	protected override void ReadState(XmlNode node)
	{
		experience = XMLHelper.ReadIntNode(node, "experience");
		startingExperience = XMLHelper.ReadIntNode(node, "startingExperience");
		experienceTime = XMLHelper.ReadIntNode(node, "experienceTime");
		forceLoad = XMLHelper.ReadBoolNode(node, "forceLoad");
	}
}
