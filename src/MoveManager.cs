using System.Xml;
using UnityEngine;

/// <summary>
/// A built unit that can lift off and fly to another cell (weapons, shields, terps). While it
/// moves it is off the network and its destination cells are already claimed.
/// </summary>
public class MoveManager : UnitManager
{
	public enum UNIT_STATES
	{
		UNIT_IDLE,
		UNIT_MOVING
	}
	
	// world units a tick
	public float MOVE_SPEED = 1f;
	
	[System.NonSerialized]
	public UNIT_STATES currentState = UNIT_STATES.UNIT_IDLE;
	[System.NonSerialized]
	public int targetGameSpaceX = -1;
	[System.NonSerialized]
	public int targetGameSpaceY = -1;
	// the destination shown while a move is being chosen; (-1,-1) none
	[System.NonSerialized]
	public Vector2 tempTargetGameSpaceCoords = new Vector2(-1, -1);
	
	/// <summary>
	/// Orders a move to the cell. Refused (false) while building or when the unit may not stand
	/// there.
	/// </summary>
	public bool MoveToTempTargetCoords(int x, int y)
	{
		if(isBuilding || destroyed)
		{
			return false;
		}
		if(x == gameSpaceX && y == gameSpaceY && currentState == UNIT_STATES.UNIT_IDLE)
		{
			return true;
		}
		if(!GameSpace.instance.IsLegalPosition(this, x, y))
		{
			return false;
		}
		UndeployFootprint();
		targetGameSpaceX = x;
		targetGameSpaceY = y;
		currentState = UNIT_STATES.UNIT_MOVING;
		tempTargetGameSpaceCoords = new Vector2(-1, -1);
		DeployFootprintAt(x, y);
		return true;
	}
	
	/// <summary>Claims the cells of the destination while the unit stays where it is.</summary>
	private void DeployFootprintAt(int x, int y)
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(GameSpace.instance.GetWorldX(x), GameSpace.instance.GetWorldY(y), p.z);
		DeployFootprint();
		transform.localPosition = p;
	}
	
	public override bool IsNetworkable()
	{
		return base.IsNetworkable() && currentState == UNIT_STATES.UNIT_IDLE;
	}
	
	protected override bool TakesCreeperDamage()
	{
		return currentState == UNIT_STATES.UNIT_IDLE;
	}
	
	public override void GameUpdate()
	{
		if(currentState == UNIT_STATES.UNIT_MOVING)
		{
			if(MoveTowardsCell(targetGameSpaceX, targetGameSpaceY, MOVE_SPEED * NumenManager.GetTechFactor("TechMoveSpeed")))
			{
				currentState = UNIT_STATES.UNIT_IDLE;
			}
			return;
		}
		base.GameUpdate();
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "currentState", (int)currentState);
		XMLHelper.WriteNode(node, "targetX", targetGameSpaceX);
		XMLHelper.WriteNode(node, "targetY", targetGameSpaceY);
	}
	
	protected override void ReadState(XmlNode node)
	{
		currentState = (UNIT_STATES)XMLHelper.ReadIntNode(node, "currentState");
		targetGameSpaceX = XMLHelper.ReadIntNode(node, "targetX");
		targetGameSpaceY = XMLHelper.ReadIntNode(node, "targetY");
	}
	
	/// <summary>A unit loaded while moving claims its destination.</summary>
	protected override bool ClaimsFootprintAtStart()
	{
		if(currentState != UNIT_STATES.UNIT_MOVING)
		{
			return true;
		}
		DeployFootprintAt(targetGameSpaceX, targetGameSpaceY);
		return false;
	}
}
