using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The energy store of a command node or a supply drone pad, and the network seen from it: every
/// unit its unit reaches through built network nodes (UpdateConnectedUnits, twice a tick), sorted
/// by kind for GameSpace's dispatch and balancing. The lists are emptied after each tick and
/// balanced is cleared with them.
/// </summary>
public class EnergyManager : MonoBehaviour, IManager
{
	public float energyStashMax = 20f;
	
	[System.NonSerialized]
	public float energyStash = 0f;
	[System.NonSerialized]
	public bool balanced = false;
	[System.NonSerialized]
	public UnitManager baseUnit;
	
	[System.NonSerialized]
	public HashSet<UnitManager> connectedUnits = new HashSet<UnitManager>();
	[System.NonSerialized]
	public List<CommandNodeManager> connectedCommandNodes = new List<CommandNodeManager>();
	[System.NonSerialized]
	public List<EnergyManager> connectedEnergyManagers = new List<EnergyManager>();
	[System.NonSerialized]
	public List<SiphonManager> connectedSiphons = new List<SiphonManager>();
	[System.NonSerialized]
	public List<StorageManager> connectedStorageUnits = new List<StorageManager>();
	[System.NonSerialized]
	public List<SupplyDroneLandingPadManager> connectedSupplyDroneLandingPads = new List<SupplyDroneLandingPadManager>();
	[System.NonSerialized]
	public List<SupplyDroneManager> connectedSupplyDrones = new List<SupplyDroneManager>();
	
	void Awake()
	{
		baseUnit = GetComponent<UnitManager>();
	}
	
	void Start()
	{
		if(GameSpace.instance != null && baseUnit != null && !baseUnit.destroyed)
		{
			GameSpace.instance.energyManagers.Add(this);
		}
	}
	
	void OnDestroy()
	{
		if(GameSpace.instance != null)
		{
			GameSpace.instance.energyManagers.Remove(this);
		}
	}
	
	/// <summary>
	/// Finds the network of the base unit afresh. Units a command node reaches take it as their
	/// primary command node when they have none.
	/// </summary>
	public void UpdateConnectedUnits()
	{
		ClearLists();
		CommandNodeManager cn = baseUnit as CommandNodeManager;
		foreach(UnitManager um in PathFinder.GetNetwork(baseUnit))
		{
			connectedUnits.Add(um);
			if(cn != null && um.primaryCommandNode == null)
			{
				um.primaryCommandNode = cn;
			}
			if(um is CommandNodeManager)
			{
				connectedCommandNodes.Add(um as CommandNodeManager);
			}
			else if(um is SiphonManager)
			{
				connectedSiphons.Add(um as SiphonManager);
			}
			else if(um is StorageManager)
			{
				connectedStorageUnits.Add(um as StorageManager);
			}
			else if(um is SupplyDroneLandingPadManager)
			{
				SupplyDroneLandingPadManager pad = um as SupplyDroneLandingPadManager;
				connectedSupplyDroneLandingPads.Add(pad);
				if(pad.supplyDrone != null)
				{
					SupplyDroneManager sdm = pad.supplyDrone.GetComponent<SupplyDroneManager>();
					if(sdm != null && !sdm.destroyed)
					{
						connectedSupplyDrones.Add(sdm);
					}
				}
			}
			EnergyManager em = um.GetComponent<EnergyManager>();
			if(em != null)
			{
				connectedEnergyManagers.Add(em);
			}
		}
	}
	
	public void ClearConnectedUnits()
	{
		ClearLists();
		balanced = false;
	}
	
	private void ClearLists()
	{
		connectedUnits.Clear();
		connectedCommandNodes.Clear();
		connectedEnergyManagers.Clear();
		connectedSiphons.Clear();
		connectedStorageUnits.Clear();
		connectedSupplyDroneLandingPads.Clear();
		connectedSupplyDrones.Clear();
	}
	
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "EnergyManager");
		XMLHelper.WriteNode(node, "energyStash", energyStash);
		return node;
	}
	
	public void ReadXML(XmlNode node)
	{
		energyStash = (float)XMLHelper.ReadDoubleNode(node, "energyStash");
	}
	
	public void Reset()
	{
		energyStash = 0f;
		balanced = false;
		ClearLists();
	}
}
