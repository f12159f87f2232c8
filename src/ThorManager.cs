/*
 * Flies the unit to an ordered cell and fires its weapons each tick, in flight or landed.
 * SetFinish starts a flight: the footprint is freed, and while flying is set the unit is off the
 * network and takes no creeper damage. UnitUpdate moves it MOVE_SPEED world units a tick and
 * claims the footprint again on arrival. Every enabled weapon that finds a target shares one
 * AMMO_PER_SHOT and one reload. The flight is saved as flying and the finish cell, so a unit
 * loaded mid-flight resumes it and claims no cells at Start.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// The flying titan. An order is given in two clicks (SetStart, then SetFinish); it flies to the
/// finish cell, off the network while it flies, and fights from wherever it is: its cannons take
/// CANNON_DAMAGE creeper from the nearest creeper within RANGE, its beam and sniper hit spores and
/// runners. Each weapon can be switched off.
/// </summary>
public class ThorManager : UnitManager
{
	/// <summary>
	/// Radius in cells, used both for the creeper search and for the distance to spores and
	/// runners.
	/// </summary>
	public float RANGE = 12f;
	public float MOVE_SPEED = 0.5f;
	public int FIRE_INTERVAL = 10;
	/// <summary>
	/// Creeper taken per cannon shot, in CreeperSimulation's units; the default is one full level.
	/// </summary>
	public int CANNON_DAMAGE = CreeperSimulation.CREEPER_UNIT;
	public float BEAM_DAMAGE = 0.5f;
	public float SNIPER_DAMAGE = 5f;
	public float AMMO_PER_SHOT = 0.5f;
	
	[System.NonSerialized]
	public bool beamEnabled = true;
	[System.NonSerialized]
	public bool sniperEnabled = true;
	[System.NonSerialized]
	public bool leftCannonEnabled = true;
	[System.NonSerialized]
	public bool rightCannonEnabled = true;
	[System.NonSerialized]
	public bool transparent = false;
	
	[System.NonSerialized]
	public Vector2 start = new Vector2(-1, -1);
	[System.NonSerialized]
	public Vector2 finish = new Vector2(-1, -1);
	[System.NonSerialized]
	public Vector2 tempStart = new Vector2(-1, -1);
	[System.NonSerialized]
	public Vector2 tempFinish = new Vector2(-1, -1);
	[System.NonSerialized]
	public bool flying = false;
	
	private int fireTimer = 0;
	
	public void SetStart(int x, int y)
	{
		start = new Vector2(x, y);
	}
	
	public void SetTempStart(int x, int y)
	{
		tempStart = new Vector2(x, y);
	}
	
	public void SetFinish(int x, int y)
	{
		// An order to a cell off the map, or given while the unit is still being built, is ignored
		// and leaves any current flight as it was.
		if(x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT || isBuilding)
		{
			return;
		}
		finish = new Vector2(x, y);
		flying = true;
		UndeployFootprint();
	}
	
	public void SetTempFinish(int x, int y)
	{
		tempFinish = new Vector2(x, y);
	}
	
	public override bool IsNetworkable()
	{
		return base.IsNetworkable() && !flying;
	}
	
	protected override bool TakesCreeperDamage()
	{
		return !flying;
	}
	
	protected override void UnitUpdate()
	{
		// MoveTowardsCell snaps to the cell centre once within MOVE_SPEED, so the flight ends
		// exactly there.
		if(flying && MoveTowardsCell((int)finish.x, (int)finish.y, MOVE_SPEED))
		{
			flying = false;
			DeployFootprint();
		}
		if(fireTimer > 0)
		{
			// A tick that counts down never fires, so shots are FIRE_INTERVAL + 1 ticks apart: set
			// to 10 at a shot, the timer reaches 0 ten ticks later and the following tick fires.
			fireTimer--;
			return;
		}
		if(!armed || !base.enabled || ammo < AMMO_PER_SHOT)
		{
			return;
		}
		bool fired = false;
		// Each enabled cannon searches again after the previous shot, so both may hit one cell if
		// creeper is left there.
		int cannons = (leftCannonEnabled ? 1 : 0) + (rightCannonEnabled ? 1 : 0);
		int tx;
		int ty;
		for(int i = 0; i < cannons; i++)
		{
			if(FindNearestCreeper(RANGE, out tx, out ty))
			{
				RemoveCreeperAt(tx, ty, CANNON_DAMAGE);
				fired = true;
			}
		}
		if(beamEnabled)
		{
			// The first live spore in range in list order is hit, not the nearest.
			foreach(SporeManager s in GameSpace.instance.spores)
			{
				if(!s.destroyed && DistanceTo(s) <= RANGE)
				{
					DamageUnit(s, BEAM_DAMAGE);
					fired = true;
					break;
				}
			}
		}
		if(sniperEnabled)
		{
			foreach(RunnerManager r in GameSpace.instance.runners)
			{
				if(!r.destroyed && DistanceTo(r) <= RANGE)
				{
					r.Damage(SNIPER_DAMAGE);
					fired = true;
					break;
				}
			}
		}
		// A volley costs one AMMO_PER_SHOT however many weapons hit; nothing is spent when none
		// found a target.
		if(fired)
		{
			ammo -= AMMO_PER_SHOT;
			fireTimer = FIRE_INTERVAL;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "beamEnabled", beamEnabled);
		XMLHelper.WriteNode(node, "sniperEnabled", sniperEnabled);
		XMLHelper.WriteNode(node, "leftCannonEnabled", leftCannonEnabled);
		XMLHelper.WriteNode(node, "rightCannonEnabled", rightCannonEnabled);
		XMLHelper.WriteNode(node, "transparent", transparent);
		XMLHelper.WriteNode(node, "flying", flying);
		XMLHelper.WriteNode(node, "finishX", (int)finish.x);
		XMLHelper.WriteNode(node, "finishY", (int)finish.y);
	}
	
	protected override void ReadState(XmlNode node)
	{
		beamEnabled = XMLHelper.ReadBoolNode(node, "beamEnabled");
		sniperEnabled = XMLHelper.ReadBoolNode(node, "sniperEnabled");
		leftCannonEnabled = XMLHelper.ReadBoolNode(node, "leftCannonEnabled");
		rightCannonEnabled = XMLHelper.ReadBoolNode(node, "rightCannonEnabled");
		transparent = XMLHelper.ReadBoolNode(node, "transparent");
		flying = XMLHelper.ReadBoolNode(node, "flying");
		finish = new Vector2(XMLHelper.ReadIntNode(node, "finishX"), XMLHelper.ReadIntNode(node, "finishY"));
	}
	
	protected override bool ClaimsFootprintAtStart()
	{
		// A unit loaded in flight claims no cells where it stands; it claims them on landing.
		return !flying;
	}
}
