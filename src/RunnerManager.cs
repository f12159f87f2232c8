/*
 * Each tick a runner picks the nearest live, initialized player unit and steps toward it. It
 * bursts into creeper on its own cell once it is close enough. Register and UpdateMapCell keep it
 * in the runners list and in the runnerMap bucket of its cell, and Unregister takes it out of
 * both. Damage and the approach both end in Burst, so its payload lands whether it is shot down or
 * arrives.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// A runner: it runs at MOVE_SPEED (world units a tick) to the nearest player unit and bursts
/// there, leaving PAYLOAD creeper (in creeper units, a million to a level) on its cell.
/// GameSpace.runnerMap holds it by cell. Shot to 0 health, it bursts where it is.
/// </summary>
public class RunnerManager : UnitManager
{
	public float MOVE_SPEED = 0.5f;
	public float PAYLOAD = 20000000f;
	
	[System.NonSerialized]
	public RunnerNestManager nest;
	/// <summary>
	/// The runnerMap index the runner is filed under, x + y * GAMESPACE_WIDTH, or -1 when it is off
	/// the grid or no longer registered.
	/// </summary>
	private int mapCell = -1;
	
	protected override void Register()
	{
		GameSpace.instance.runners.Add(this);
		UpdateMapCell();
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.runners.Remove(this);
		if(mapCell != -1)
		{
			GameSpace.instance.runnerMap[mapCell].Remove(this);
			mapCell = -1;
		}
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	private void UpdateMapCell()
	{
		int x = gameSpaceX;
		int y = gameSpaceY;
		// With a width of 100, cell (3, 2) gives 203; a position outside the grid gives -1, so the
		// runner sits in no bucket.
		int cell = (x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT) ? x + y * GameSpace.GAMESPACE_WIDTH : -1;
		if(cell == mapCell)
		{
			return;
		}
		if(mapCell != -1)
		{
			GameSpace.instance.runnerMap[mapCell].Remove(this);
		}
		mapCell = cell;
		if(mapCell != -1)
		{
			GameSpace.instance.runnerMap[mapCell].Add(this);
		}
	}
	
	public void Damage(float amount)
	{
		health -= amount;
		// A runner already marked destroyed does not burst again, however much more damage it
		// takes.
		if(health <= 0 && !destroyed)
		{
			Burst();
		}
	}
	
	private void Burst()
	{
		GameSpace.instance.creeperSimulation.AddCreeper(gameSpaceX, gameSpaceY, (int)PAYLOAD);
		DestroyUnit(true, 0.5f, true);
	}
	
	protected override void UnitUpdate()
	{
		UnitManager target = null;
		float best = float.MaxValue;
		foreach(UnitManager um in GameSpace.instance.unitUIDTable.Values)
		{
			if(um != null && !um.destroyed && um.initialized && GameSpace.instance.IsPlayerUnit(um))
			{
				float d = DistanceTo(um);
				if(d < best)
				{
					best = d;
					target = um;
				}
			}
		}
		if(target == null)
		{
			return;
		}
		// The trigger distance grows with the target's size: half the target's width plus one, so
		// a wide unit is hit at its edge rather than its centre.
		if(best <= target.unitGameSpaceWidth / 2 + 1)
		{
			Burst();
			return;
		}
		Vector3 p = transform.localPosition;
		Vector3 toTarget = new Vector3(target.coordX - p.x, target.coordY - p.y, 0);
		// Moves MOVE_SPEED along the unit vector toward the target, then refiles the runner if the
		// step crossed into another cell.
		transform.localPosition = p + toTarget.normalized * MOVE_SPEED;
		UpdateMapCell();
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "nest", nest != null ? nest.unitUID : -1);
		XMLHelper.WriteNode(node, "moveSpeed", MOVE_SPEED);
		XMLHelper.WriteNode(node, "payload", PAYLOAD);
		XMLHelper.WriteNode(node, "maxHealth", MAX_HEALTH);
	}
	
	protected override void ReadState(XmlNode node)
	{
		UnitManager um;
		// The nest is saved by its unitUID, or -1 when there is none. An unknown UID leaves nest
		// as it was, and a unit that is not a nest sets it to null.
		if(GameSpace.instance.unitUIDTable.TryGetValue(XMLHelper.ReadIntNode(node, "nest"), out um))
		{
			nest = um as RunnerNestManager;
		}
		MOVE_SPEED = (float)XMLHelper.ReadDoubleNode(node, "moveSpeed");
		PAYLOAD = (float)XMLHelper.ReadDoubleNode(node, "payload");
		MAX_HEALTH = (float)XMLHelper.ReadDoubleNode(node, "maxHealth");
	}
}
