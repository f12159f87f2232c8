using System.Xml;
using UnityEngine;

/// <summary>
/// The command node: dropped from orbit at a chosen cell, it makes energy, holds the network's
/// energy (its EnergyManager) and anti-creeper (its ACRefineryManager), sends packets to the
/// units of its network, keeps the figures of its info panel, and can ascend to orbit again. Its
/// slot (commandNodeNumber) then cools down before a new node can be dropped. Losing the last node
/// on the map to the creeper fails the mission.
/// </summary>
public class CommandNodeManager : UnitManager, IPacketDispatcher
{
	// energy made each tick
	public float ENERGY_PRODUCTION = 0.05f;
	// ticks of the drop and of the ascent
	public int ORBIT_TIME = 90;
	public float ORBIT_ALTITUDE = 300f;
	// ticks before a slot can drop a node again after its node left or was lost
	public int COOLDOWN_TIME = 1800;
	
	[System.NonSerialized]
	public int commandNodeNumber = 0;
	[System.NonSerialized]
	public bool droppingFromOrbit = false;
	[System.NonSerialized]
	public bool droppingFromOrbitJustBegan = false;
	[System.NonSerialized]
	public bool ascendingToOrbit = false;
	private int orbitTicks = 0;
	// pulses on the landing spot while the node drops
	private IndicatorRingEffectManager landingRing;
	private float baseStashMax;
	private float baseTankSize;
	// the last tick hurt the node (its alarm sounds when the damage begins)
	private bool creeperDamaged = false;
	
	[System.NonSerialized]
	public EnergyManager energyManager;
	[System.NonSerialized]
	public ACRefineryManager refineryManager;
	
	[System.NonSerialized]
	public bool dispatchConstructionPackets = true;
	[System.NonSerialized]
	public bool dispatchAmmoPackets = true;
	[System.NonSerialized]
	public bool dispatchACPackets = true;
	[System.NonSerialized]
	public bool receiveOrePackets = true;
	
	[System.NonSerialized]
	public float networkEnergyProduction;
	[System.NonSerialized]
	public float lastNetworkEnergyProduction;
	[System.NonSerialized]
	public float energyUse;
	[System.NonSerialized]
	public float acUse;
	[System.NonSerialized]
	public float acProduction;
	
	[System.NonSerialized]
	public int stats_energyDeficit;
	[System.NonSerialized]
	public int stats_acDeficit;
	[System.NonSerialized]
	public int stats_energyTotalVal;
	[System.NonSerialized]
	public float stats_energyProductionVal;
	[System.NonSerialized]
	public float stats_energyUseVal;
	[System.NonSerialized]
	public int stats_acTotalVal;
	[System.NonSerialized]
	public float stats_acProductionVal;
	[System.NonSerialized]
	public float stats_acUseVal;
	
	// the last second of per-tick figures, per second
	private FixedSizedQueue<float> energyProductionWindow = new FixedSizedQueue<float>(30);
	private FixedSizedQueue<float> energyUseWindow = new FixedSizedQueue<float>(30);
	private FixedSizedQueue<float> acProductionWindow = new FixedSizedQueue<float>(30);
	private FixedSizedQueue<float> acUseWindow = new FixedSizedQueue<float>(30);
	private int statsTicks = 0;
	
	// one point a second for the info panel's graphs
	[System.NonSerialized]
	public FixedSizedQueue<float> miniGraph_energyTotalData = new FixedSizedQueue<float>(60);
	[System.NonSerialized]
	public FixedSizedQueue<float> miniGraph_energyProductionData = new FixedSizedQueue<float>(60);
	[System.NonSerialized]
	public FixedSizedQueue<float> miniGraph_energyUseData = new FixedSizedQueue<float>(60);
	[System.NonSerialized]
	public FixedSizedQueue<float> miniGraph_acTotalData = new FixedSizedQueue<float>(60);
	[System.NonSerialized]
	public FixedSizedQueue<float> miniGraph_acProductionData = new FixedSizedQueue<float>(60);
	[System.NonSerialized]
	public FixedSizedQueue<float> miniGraph_acUseData = new FixedSizedQueue<float>(60);
	
	protected override void Awake()
	{
		energyManager = GetComponent<EnergyManager>();
		refineryManager = GetComponent<ACRefineryManager>();
		base.Awake();
		baseStashMax = energyManager.energyStashMax;
		baseTankSize = refineryManager.TANK_SIZE;
		MAX_AMMO = energyManager.energyStashMax;
		MAX_AMMOAC = refineryManager.TANK_SIZE;
	}
	
	protected override bool ClaimsFootprintAtStart()
	{
		return !droppingFromOrbit && !ascendingToOrbit;
	}
	
	protected override void Register()
	{
		GameSpace.instance.commandNodes.Add(this);
		GameSpace.instance.refineries.Add(refineryManager);
		GameSpace.instance.energyManagers.Add(energyManager);
		GameSpace.instance.GetComponent<OffscreenIndicatorManager>().AddObj(gameObject);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.commandNodes.Remove(this);
		GameSpace.instance.refineries.Remove(refineryManager);
		GameSpace.instance.energyManagers.Remove(energyManager);
		GameSpace.instance.UpdateNonOrbitalCommandNodeCount();
		GameSpace.instance.GetComponent<OffscreenIndicatorManager>().RemoveObj(gameObject);
	}
	
	public override bool IsNetworkable()
	{
		return base.IsNetworkable() && !droppingFromOrbit && !ascendingToOrbit;
	}
	
	protected override bool TakesCreeperDamage()
	{
		return !droppingFromOrbit && !ascendingToOrbit;
	}
	
	/// <summary>
	/// Starts the drop onto the cell under the world point; with claimLanding the landing cells
	/// are taken at once, so nothing is built there meanwhile.
	/// </summary>
	public void DropFromOrbit(float targetX, float targetY, bool claimLanding)
	{
		PlaceOverCell(targetX, targetY, ORBIT_ALTITUDE);
		droppingFromOrbit = true;
		droppingFromOrbitJustBegan = true;
		ascendingToOrbit = false;
		orbitTicks = 0;
		AbortLandingRing();
		landingRing = (IndicatorRingEffectManager)EffectManager.GetEffect("IndicatorRing", new Vector3(coordX, coordY, -1f), new Vector3(2f, 2f, 1f), 1f / 30f, 30);
		if(claimLanding)
		{
			DeployFootprint();
		}
		GameSpace.instance.cnMoveCount++;
	}
	
	/// <summary>The node leaves: it rises for ORBIT_TIME ticks and is gone.</summary>
	public void AscendToOrbit()
	{
		if(destroyed || ascendingToOrbit || droppingFromOrbit)
		{
			return;
		}
		ascendingToOrbit = true;
		orbitTicks = 0;
		selected = false;
	}
	
	public override void GameUpdate()
	{
		if(droppingFromOrbit)
		{
			droppingFromOrbitJustBegan = false;
			orbitTicks++;
			SetAltitude(ORBIT_ALTITUDE * (1f - orbitTicks / (float)ORBIT_TIME));
			if(orbitTicks >= ORBIT_TIME)
			{
				droppingFromOrbit = false;
				SetAltitude(0);
				DeployFootprint();
				AbortLandingRing();
			}
			return;
		}
		if(ascendingToOrbit)
		{
			orbitTicks++;
			SetAltitude(ORBIT_ALTITUDE * orbitTicks / (float)ORBIT_TIME);
			if(orbitTicks >= ORBIT_TIME)
			{
				SetCooldown();
				DestroyUnit(true, 1f, false);
			}
			return;
		}
		float healthBefore = health;
		base.GameUpdate();
		bool damaged = health < healthBefore;
		if(damaged && !creeperDamaged && GameSettings.cnAlarm)
		{
			AudioController.Play("CommandNodeAlert");
		}
		creeperDamaged = damaged;
	}
	
	private void AbortLandingRing()
	{
		if(landingRing != null)
		{
			landingRing.Abort();
			landingRing = null;
		}
	}
	
	private void SetCooldown()
	{
		if(commandNodeNumber == 0)
		{
			GameSpace.instance.cnTimer0 = COOLDOWN_TIME;
		}
		else if(commandNodeNumber == 1)
		{
			GameSpace.instance.cnTimer1 = COOLDOWN_TIME;
		}
		else if(commandNodeNumber == 2)
		{
			GameSpace.instance.cnTimer2 = COOLDOWN_TIME;
		}
	}
	
	protected override void UnitUpdate()
	{
		if(base.enabled)
		{
			energyManager.energyStash += ENERGY_PRODUCTION;
			networkEnergyProduction += ENERGY_PRODUCTION;
			GameSpace.instance.energyProduction += ENERGY_PRODUCTION;
		}
	}
	
	/// <summary>
	/// Sends one packet (1 energy) along the network to the unit; false when the node has less
	/// than 1 energy or no path.
	/// </summary>
	public bool DispatchPacket(UnitManager um, PacketManager.PACKET_TYPE packetType)
	{
		if(energyManager.energyStash < 1f)
		{
			return false;
		}
		if(PathFinder.GetTravelPath(this, um) == null)
		{
			return false;
		}
		energyManager.energyStash -= 1f;
		energyUse += 1f;
		PacketManager.GetPacket(packetType, this, um);
		um.PacketDispatched(packetType, 1f);
		return true;
	}
	
	/// <summary>The info panel's figures, after the tick's dispatch and balancing.</summary>
	public void LateGameUpdate()
	{
		energyManager.energyStashMax = baseStashMax * NumenManager.GetTechFactor("TechEnergyStorage");
		refineryManager.TANK_SIZE = baseTankSize * NumenManager.GetTechFactor("TechACStorage");
		MAX_AMMO = energyManager.energyStashMax;
		MAX_AMMOAC = refineryManager.TANK_SIZE;
		ammo = energyManager.energyStash;
		ammoAC = refineryManager.containedAC;
		
		energyProductionWindow.Enqueue(networkEnergyProduction * 30f);
		energyUseWindow.Enqueue(energyUse * 30f);
		acProductionWindow.Enqueue(acProduction * 30f);
		acUseWindow.Enqueue(acUse * 30f);
		acProduction = 0;
		
		stats_energyTotalVal = (int)energyManager.energyStash;
		stats_acTotalVal = (int)refineryManager.containedAC;
		stats_energyProductionVal = Average(energyProductionWindow);
		stats_energyUseVal = Average(energyUseWindow);
		stats_acProductionVal = Average(acProductionWindow);
		stats_acUseVal = Average(acUseWindow);
		
		if(statsTicks % 30 == 0)
		{
			miniGraph_energyTotalData.Enqueue(energyManager.energyStash);
			miniGraph_energyProductionData.Enqueue(stats_energyProductionVal);
			miniGraph_energyUseData.Enqueue(stats_energyUseVal);
			miniGraph_acTotalData.Enqueue(refineryManager.containedAC);
			miniGraph_acProductionData.Enqueue(stats_acProductionVal);
			miniGraph_acUseData.Enqueue(stats_acUseVal);
		}
		statsTicks++;
	}
	
	private static float Average(FixedSizedQueue<float> q)
	{
		if(q.Count == 0)
		{
			return 0;
		}
		float sum = 0;
		foreach(float f in q)
		{
			sum += f;
		}
		return sum / q.Count;
	}
	
	/// <summary>
	/// A node lost to the creeper puts its slot on cooldown; when it was the last node on the map
	/// the mission fails. A node recalled, or cancelled before its drop began, does neither.
	/// </summary>
	public override void DestroyUnit(bool userAction, float explosionScale = 1f, bool explode = true)
	{
		if(destroyed)
		{
			return;
		}
		bool cancelled = droppingFromOrbitJustBegan;
		bool lost = !userAction && !cancelled;
		AbortLandingRing();
		base.DestroyUnit(userAction, explosionScale, explode);
		if(lost)
		{
			SetCooldown();
			if(GameSpace.instance.commandNodes.Count == 0)
			{
				GameSpace.instance.FailMission();
			}
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "commandNodeNumber", commandNodeNumber);
		XMLHelper.WriteNode(node, "droppingFromOrbit", droppingFromOrbit);
		XMLHelper.WriteNode(node, "ascendingToOrbit", ascendingToOrbit);
		XMLHelper.WriteNode(node, "orbitTicks", orbitTicks);
		XMLHelper.WriteNode(node, "dispatchConstructionPackets", dispatchConstructionPackets);
		XMLHelper.WriteNode(node, "dispatchAmmoPackets", dispatchAmmoPackets);
		XMLHelper.WriteNode(node, "dispatchACPackets", dispatchACPackets);
		XMLHelper.WriteNode(node, "receiveOrePackets", receiveOrePackets);
	}
	
	protected override void ReadState(XmlNode node)
	{
		commandNodeNumber = XMLHelper.ReadIntNode(node, "commandNodeNumber");
		droppingFromOrbit = XMLHelper.ReadBoolNode(node, "droppingFromOrbit");
		ascendingToOrbit = XMLHelper.ReadBoolNode(node, "ascendingToOrbit");
		orbitTicks = XMLHelper.ReadIntNode(node, "orbitTicks");
		dispatchConstructionPackets = XMLHelper.ReadBoolNode(node, "dispatchConstructionPackets");
		dispatchAmmoPackets = XMLHelper.ReadBoolNode(node, "dispatchAmmoPackets");
		dispatchACPackets = XMLHelper.ReadBoolNode(node, "dispatchACPackets");
		receiveOrePackets = XMLHelper.ReadBoolNode(node, "receiveOrePackets");
	}
}
