using UnityEngine;

/// <summary>
/// Built next to a resource pack (within SIPHON_RANGE), it draws the pack: energy goes to its
/// command node (SIPHON_RATE a tick), ore is sent to it in ore packets. An energy pack also takes
/// back what its network could not use (GameSpace's balancing), up to what the pack held at
/// first (lastResourceStorage, -1 until the siphon is built).
/// </summary>
public class SiphonManager : UnitManager
{
	public float SIPHON_RANGE = 3f;
	public float SIPHON_RATE = 1f;
	
	[System.NonSerialized]
	public ResourcePackManager resourcePack;
	[System.NonSerialized]
	public float lastResourceStorage = -1;
	
	protected override void Register()
	{
		GameSpace.instance.siphons.Add(this);
		FindResourcePack();
		if(!isBuilding)
		{
			Built();
		}
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.siphons.Remove(this);
	}
	
	private void FindResourcePack()
	{
		float best = float.MaxValue;
		foreach(ResourcePackManager rpm in GameSpace.instance.resourcePacks)
		{
			float d = DistanceTo(rpm);
			if(!rpm.destroyed && d <= SIPHON_RANGE && d < best)
			{
				best = d;
				resourcePack = rpm;
			}
		}
	}
	
	protected override void Built()
	{
		if(resourcePack != null)
		{
			lastResourceStorage = resourcePack.max_amt;
			MAX_AMMO = resourcePack.max_amt;
		}
	}
	
	protected override void UnitUpdate()
	{
		if(resourcePack == null || resourcePack.destroyed)
		{
			resourcePack = null;
			FindResourcePack();
			lastResourceStorage = -1;
			if(resourcePack == null)
			{
				return;
			}
			Built();
		}
		ammo = resourcePack.amt;
		if(!base.enabled || primaryCommandNode == null || primaryCommandNode.destroyed)
		{
			return;
		}
		if(resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ENERGY)
		{
			EnergyManager em = primaryCommandNode.energyManager;
			float take = Mathf.Min(SIPHON_RATE, resourcePack.amt);
			take = Mathf.Min(take, em.energyStashMax - em.energyStash);
			if(take > 0)
			{
				resourcePack.amt -= take;
				ProduceEnergy(take);
			}
		}
		else if(resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ORE)
		{
			if(resourcePack.amt >= 1 && primaryCommandNode.receiveOrePackets && GameSpace.instance.updateCount % 30 == 0)
			{
				resourcePack.amt -= 1;
				PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, primaryCommandNode);
			}
		}
		ammo = resourcePack.amt;
	}
}
