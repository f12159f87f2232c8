using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The supply drone (guppy) of a pad. At home (HOMING) it loads from its pad up to MAX_AMMO; loaded
/// and given a landing site, it flies there (ATTACKING), lands (LANDED) and serves the units its
/// landing site reaches over the network (connectedUnits) as a packet source: energy packets when
/// it carries energy, anti-creeper packets when it carries AC. Empty, it flies home (RETURNING).
/// For ore it brings the ore of the site's mines home to its pad's command node.
/// </summary>
public class SupplyDroneManager : UnitManager, IPacketDispatcher, IPacketACDispatcher
{
	public enum RESOURCE_TYPE
	{
		ENERGY,
		AC,
		ORE
	}
	
	// world units a tick
	public float SPEED = 1.5f;
	
	[System.NonSerialized]
	public FlyManager.STATES currentState = FlyManager.STATES.HOMING;
	[System.NonSerialized]
	public SupplyDroneLandingPadManager landingPadManager;
	[System.NonSerialized]
	public HashSet<UnitManager> connectedUnits = new HashSet<UnitManager>();
	// the most the drone holds after GameSpace's balancing gives it spare energy
	[System.NonSerialized]
	public float lastAmmo;
	
	public RESOURCE_TYPE currentResourceType
	{
		get
		{
			if(landingPadManager == null)
			{
				return RESOURCE_TYPE.ENERGY;
			}
			switch(landingPadManager.currentResourceType)
			{
			case SupplyDroneLandingPadManager.RESOURCE_TYPE.AC:
				return RESOURCE_TYPE.AC;
			case SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE:
				return RESOURCE_TYPE.ORE;
			default:
				return RESOURCE_TYPE.ENERGY;
			}
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		lastAmmo = MAX_AMMO;
	}
	
	protected override void Register()
	{
		GameSpace.instance.supplyDrones.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.supplyDrones.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	/// <summary>A landed drone passes connections on, like a network node.</summary>
	public override bool IsRelay()
	{
		return currentState == FlyManager.STATES.LANDED && !destroyed;
	}
	
	/// <summary>Only an empty drone at home takes the network's spare energy.</summary>
	public bool CanReceiveBalancedEnergy()
	{
		return !destroyed && currentState == FlyManager.STATES.HOMING && landingPadManager != null && landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY && ammo == 0;
	}
	
	public bool CanSupplyPacketACs()
	{
		return !destroyed && currentState == FlyManager.STATES.LANDED && currentResourceType == RESOURCE_TYPE.AC && ammo >= 1;
	}
	
	public void UpdateConnectedUnits()
	{
		if(connectedUnits == null)
		{
			connectedUnits = new HashSet<UnitManager>();
		}
		connectedUnits.Clear();
		if(currentState != FlyManager.STATES.LANDED || destroyed)
		{
			return;
		}
		foreach(UnitManager um in PathFinder.GetNetwork(this))
		{
			if(um == this)
			{
				continue;
			}
			connectedUnits.Add(um);
			if(um.primarySupplyDrone == null)
			{
				um.primarySupplyDrone = this;
			}
		}
	}
	
	public bool DispatchPacket(UnitManager um, PacketManager.PACKET_TYPE packetType)
	{
		if(ammo < 1 || currentResourceType != RESOURCE_TYPE.ENERGY)
		{
			return false;
		}
		ammo -= 1;
		PacketManager.GetPacket(packetType, this, um);
		um.PacketDispatched(packetType, 1f);
		return true;
	}
	
	public bool DispatchPacketAC(UnitManager um)
	{
		if(!CanSupplyPacketACs())
		{
			return false;
		}
		ammo -= 1;
		PacketManager.GetPacket(PacketManager.PACKET_TYPE.AC, this, um);
		um.PacketDispatched(PacketManager.PACKET_TYPE.AC, 1f);
		return true;
	}
	
	public override void GameUpdate()
	{
		if(landingPadManager == null || landingPadManager.destroyed)
		{
			DestroyUnit(false, 0.5f, true);
			return;
		}
		int siteX = landingPadManager.deployedStartGameSpaceX;
		int siteY = landingPadManager.deployedStartGameSpaceY;
		switch(currentState)
		{
		case FlyManager.STATES.HOMING:
			coordX = landingPadManager.coordX;
			coordY = landingPadManager.coordY;
			if(currentResourceType == RESOURCE_TYPE.ORE)
			{
				UnloadOre();
			}
			else
			{
				Load();
			}
			if(siteX >= 0 && landingPadManager.enabled && (currentResourceType == RESOURCE_TYPE.ORE ? ammo == 0 : ammo >= MAX_AMMO))
			{
				currentState = FlyManager.STATES.ATTACKING;
			}
			break;
		case FlyManager.STATES.ATTACKING:
			if(siteX < 0)
			{
				currentState = FlyManager.STATES.RETURNING;
			}
			else if(MoveTowardsCell(siteX, siteY, SPEED))
			{
				currentState = FlyManager.STATES.LANDED;
			}
			break;
		case FlyManager.STATES.LANDED:
			if(currentResourceType == RESOURCE_TYPE.ORE)
			{
				LoadOre();
				if(ammo >= MAX_AMMO)
				{
					currentState = FlyManager.STATES.RETURNING;
				}
			}
			else if(ammo < 1)
			{
				currentState = FlyManager.STATES.RETURNING;
			}
			if(siteX < 0 || GameSpace.instance.GetGameSpaceX(coordX) != siteX || GameSpace.instance.GetGameSpaceY(coordY) != siteY)
			{
				currentState = FlyManager.STATES.RETURNING;
			}
			break;
		case FlyManager.STATES.RETURNING:
			if(MoveTowardsCell(landingPadManager.gameSpaceX, landingPadManager.gameSpaceY, SPEED))
			{
				currentState = FlyManager.STATES.HOMING;
			}
			break;
		}
	}
	
	/// <summary>Takes what the pad stocks of the drone's cargo.</summary>
	private void Load()
	{
		float room = MAX_AMMO - ammo;
		if(room <= 0)
		{
			return;
		}
		float take = 0;
		if(landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET)
		{
			take = Mathf.Min(room, landingPadManager.ammo);
			landingPadManager.ammo -= take;
		}
		else if(landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC)
		{
			take = Mathf.Min(room, landingPadManager.ammoAC);
			landingPadManager.ammoAC -= take;
		}
		else if(landingPadManager.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY)
		{
			take = Mathf.Min(room, landingPadManager.energyManager.energyStash);
			landingPadManager.energyManager.energyStash -= take;
		}
		ammo += take;
	}
	
	/// <summary>At the site, the mines around it hand over their ore.</summary>
	private void LoadOre()
	{
		foreach(OreMineManager omm in GameSpace.instance.oreMines)
		{
			if(!omm.destroyed && connectedUnits.Contains(omm) && omm.ammo >= 1 && ammo < MAX_AMMO)
			{
				float take = Mathf.Min(Mathf.Floor(omm.ammo), MAX_AMMO - ammo);
				omm.ammo -= take;
				ammo += take;
			}
		}
	}
	
	/// <summary>At home the ore goes to the pad's command node.</summary>
	private void UnloadOre()
	{
		CommandNodeManager cn = landingPadManager.primaryCommandNode;
		if(ammo >= 1 && cn != null && !cn.destroyed)
		{
			ammo -= 1;
			PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, landingPadManager, cn);
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "pad", landingPadManager != null ? landingPadManager.unitUID : -1);
		XMLHelper.WriteNode(node, "state", (int)currentState);
	}
	
	protected override void ReadState(XmlNode node)
	{
		UnitManager pad;
		if(GameSpace.instance.unitUIDTable.TryGetValue(XMLHelper.ReadIntNode(node, "pad"), out pad) && pad is SupplyDroneLandingPadManager)
		{
			landingPadManager = pad as SupplyDroneLandingPadManager;
			landingPadManager.supplyDrone = gameObject;
		}
		currentState = (FlyManager.STATES)XMLHelper.ReadIntNode(node, "state");
	}
}
