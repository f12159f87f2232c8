using System.Xml;
using UnityEngine;

/// <summary>
/// The pad of a supply drone (guppy). It stocks what its drone carries, by currentResourceType:
/// energy packets (PACKET) or anti-creeper packets (AC) it asks its network for, or the network's
/// spare energy (ENERGY) that GameSpace's balancing puts in its store; for ORE the drone brings
/// ore home from its landing site. The drone's landing site is set with SetStart, on a cell where
/// the pad itself could stand.
/// </summary>
public class SupplyDroneLandingPadManager : UnitManager
{
	public enum RESOURCE_TYPE
	{
		PACKET,
		AC,
		ORE,
		ENERGY
	}
	
	[System.NonSerialized]
	public RESOURCE_TYPE currentResourceType = RESOURCE_TYPE.PACKET;
	[System.NonSerialized]
	public GameObject supplyDrone;
	[System.NonSerialized]
	public EnergyManager energyManager;
	[System.NonSerialized]
	public int deployedStartGameSpaceX = -1;
	[System.NonSerialized]
	public int deployedStartGameSpaceY = -1;
	[System.NonSerialized]
	public Vector2 tempStart = new Vector2(-1, -1);
	
	protected override void Awake()
	{
		energyManager = GetComponent<EnergyManager>();
		base.Awake();
	}
	
	protected override void Register()
	{
		GameSpace.instance.supplyDroneLandingPads.Add(this);
		GameSpace.instance.energyManagers.Add(energyManager);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.supplyDroneLandingPads.Remove(this);
		GameSpace.instance.energyManagers.Remove(energyManager);
	}
	
	protected override bool WantsAmmo()
	{
		return currentResourceType == RESOURCE_TYPE.PACKET && base.WantsAmmo();
	}
	
	public override bool NeedsPacketAC()
	{
		return currentResourceType == RESOURCE_TYPE.AC && base.NeedsPacketAC();
	}
	
	public void CreateAircraft()
	{
		if(supplyDrone != null)
		{
			return;
		}
		supplyDrone = GameSpace.instance.commandCenter.CreateUnit("SupplyDrone", gameSpaceX, gameSpaceY, true);
		if(supplyDrone != null)
		{
			supplyDrone.GetComponent<SupplyDroneManager>().landingPadManager = this;
		}
	}
	
	/// <summary>
	/// Sets the drone's landing site; a site the pad could not stand on is refused with a beep.
	/// A pad whose site lies in an air exclusion zone is deselected.
	/// </summary>
	public void SetStart(int x, int y)
	{
		tempStart = new Vector2(-1, -1);
		if(x == gameSpaceX && y == gameSpaceY)
		{
			deployedStartGameSpaceX = -1;
			deployedStartGameSpaceY = -1;
			return;
		}
		if(!GameSpace.instance.IsLegalPosition(this, x, y))
		{
			AudioController.Play("errorBeep");
			if(GameSpace.instance.IsSpaceInAE(unitGameSpaceWidth, unitGameSpaceHeight, x, y))
			{
				selected = false;
			}
			return;
		}
		deployedStartGameSpaceX = x;
		deployedStartGameSpaceY = y;
	}
	
	public void SetTempStart(int x, int y)
	{
		tempStart = new Vector2(x, y);
	}
	
	protected override void UnitUpdate()
	{
		if(supplyDrone == null)
		{
			CreateAircraft();
		}
	}
	
	public override void DestroyUnit(bool userAction, float explosionScale = 1f, bool explode = true)
	{
		if(destroyed)
		{
			return;
		}
		base.DestroyUnit(userAction, explosionScale, explode);
		if(supplyDrone != null)
		{
			supplyDrone.GetComponent<UnitManager>().DestroyUnit(userAction, 0.5f, explode);
			supplyDrone = null;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "resourceType", (int)currentResourceType);
		XMLHelper.WriteNode(node, "deployedX", deployedStartGameSpaceX);
		XMLHelper.WriteNode(node, "deployedY", deployedStartGameSpaceY);
	}
	
	protected override void ReadState(XmlNode node)
	{
		currentResourceType = (RESOURCE_TYPE)XMLHelper.ReadIntNode(node, "resourceType");
		deployedStartGameSpaceX = XMLHelper.ReadIntNode(node, "deployedX");
		deployedStartGameSpaceY = XMLHelper.ReadIntNode(node, "deployedY");
	}
}
