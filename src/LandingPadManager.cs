using System.Xml;
using UnityEngine;

/// <summary>
/// A pad for a strafer or bomber drone (AIRCRAFT names the drone's prefab). Built, it makes its
/// drone and stocks ammo for it with packets. An order is given in two clicks: the start cell
/// (SetStart) and the finish (SetFinish) of the drone's run; with autoLaunch the drone flies it
/// whenever it is full, otherwise once per order.
/// </summary>
public class LandingPadManager : UnitManager
{
	public string AIRCRAFT = "StrafeDrone";
	
	[System.NonSerialized]
	public GameObject flyingUnit;
	[System.NonSerialized]
	public bool autoLaunch = true;
	[System.NonSerialized]
	public Vector2 start = new Vector2(-1, -1);
	[System.NonSerialized]
	public Vector2 finish = new Vector2(-1, -1);
	[System.NonSerialized]
	public Vector2 tempStart = new Vector2(-1, -1);
	[System.NonSerialized]
	public Vector2 tempFinish = new Vector2(-1, -1);
	
	public bool HasRoute()
	{
		return start.x >= 0 && finish.x >= 0;
	}
	
	public void CreateAircraft()
	{
		if(flyingUnit != null)
		{
			return;
		}
		flyingUnit = GameSpace.instance.commandCenter.CreateUnit(AIRCRAFT, gameSpaceX, gameSpaceY, true);
		if(flyingUnit != null)
		{
			flyingUnit.GetComponent<FlyManager>().landingPadManager = this;
		}
	}
	
	public void SetStart(int x, int y)
	{
		start = new Vector2(x, y);
		tempStart = new Vector2(-1, -1);
	}
	
	public void SetTempStart(int x, int y)
	{
		tempStart = new Vector2(x, y);
	}
	
	public void SetFinish(int x, int y)
	{
		finish = new Vector2(x, y);
		tempFinish = new Vector2(-1, -1);
		if(flyingUnit != null)
		{
			flyingUnit.GetComponent<FlyManager>().Launch();
		}
	}
	
	public void SetTempFinish(int x, int y)
	{
		tempFinish = new Vector2(x, y);
	}
	
	protected override void UnitUpdate()
	{
		if(flyingUnit == null)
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
		if(flyingUnit != null)
		{
			flyingUnit.GetComponent<UnitManager>().DestroyUnit(userAction, 0.5f, explode);
			flyingUnit = null;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "autoLaunch", autoLaunch);
		XMLHelper.WriteNode(node, "startX", (int)start.x);
		XMLHelper.WriteNode(node, "startY", (int)start.y);
		XMLHelper.WriteNode(node, "finishX", (int)finish.x);
		XMLHelper.WriteNode(node, "finishY", (int)finish.y);
	}
	
	protected override void ReadState(XmlNode node)
	{
		autoLaunch = XMLHelper.ReadBoolNode(node, "autoLaunch");
		start = new Vector2(XMLHelper.ReadIntNode(node, "startX"), XMLHelper.ReadIntNode(node, "startY"));
		finish = new Vector2(XMLHelper.ReadIntNode(node, "finishX"), XMLHelper.ReadIntNode(node, "finishY"));
	}
}
