using System.Xml;
using UnityEngine;

/// <summary>
/// The drone of a strafer or bomber pad. It waits on its pad (HOMING) taking ammo from it; given
/// a route (the pad's start and finish cells) and full, it flies the route (ATTACKING): a strafer
/// shoots the creeper under it with its ammo, a bomber (BOMBER) drops anti-creeper from its
/// ammoAC on creeper below; then it flies home (RETURNING). Air exclusion zones turn it back.
/// </summary>
public class FlyManager : UnitManager
{
	public enum STATES
	{
		HOMING,
		ATTACKING,
		LANDED,
		RETURNING
	}
	
	public bool BOMBER = false;
	// world units a tick
	public float SPEED = 2f;
	public int FIRE_INTERVAL = 3;
	public int DAMAGE = CreeperSimulation.CREEPER_UNIT;
	public float AMMO_PER_SHOT = 0.5f;
	
	[System.NonSerialized]
	public STATES currentState = STATES.HOMING;
	[System.NonSerialized]
	public LandingPadManager landingPadManager;
	[System.NonSerialized]
	public bool transparent = false;
	private int leg = 0;
	private int fireTimer = 0;
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	public void MakeTransparent(bool t)
	{
		transparent = t;
		SetColorRecursive(new Color(1f, 1f, 1f, t ? 0.4f : 1f));
	}
	
	public void Launch()
	{
		if(currentState == STATES.HOMING)
		{
			currentState = STATES.ATTACKING;
			leg = 0;
		}
	}
	
	public override void GameUpdate()
	{
		if(landingPadManager == null || landingPadManager.destroyed)
		{
			DestroyUnit(false, 0.5f, true);
			return;
		}
		if(currentState == STATES.HOMING)
		{
			coordX = landingPadManager.coordX;
			coordY = landingPadManager.coordY;
			Reload();
			if(landingPadManager.autoLaunch && landingPadManager.HasRoute() && Full() && landingPadManager.enabled)
			{
				Launch();
			}
			return;
		}
		Vector2 goal;
		if(currentState == STATES.ATTACKING)
		{
			goal = leg == 0 ? landingPadManager.start : landingPadManager.finish;
		}
		else
		{
			goal = new Vector2(landingPadManager.gameSpaceX, landingPadManager.gameSpaceY);
		}
		if(FlyTowards((int)goal.x, (int)goal.y))
		{
			if(currentState == STATES.ATTACKING && leg == 0)
			{
				leg = 1;
			}
			else if(currentState == STATES.ATTACKING)
			{
				currentState = STATES.RETURNING;
			}
			else
			{
				currentState = STATES.HOMING;
			}
		}
		if(currentState == STATES.ATTACKING)
		{
			Attack();
		}
	}
	
	/// <summary>Moves SPEED towards the cell; true once there. An exclusion zone turns it home.</summary>
	private bool FlyTowards(int x, int y)
	{
		Vector3 p = transform.localPosition;
		if(MoveTowardsCell(x, y, SPEED))
		{
			return true;
		}
		int nx = gameSpaceX;
		int ny = gameSpaceY;
		if(currentState == STATES.ATTACKING && nx >= 0 && ny >= 0 && nx < GameSpace.GAMESPACE_WIDTH && ny < GameSpace.GAMESPACE_HEIGHT && GameSpace.instance.aeMap[nx + ny * GameSpace.GAMESPACE_WIDTH] > 0)
		{
			// the step into the zone is taken back
			transform.localPosition = p;
			currentState = STATES.RETURNING;
		}
		return false;
	}
	
	private bool Full()
	{
		return BOMBER ? ammoAC >= MAX_AMMOAC : ammo >= MAX_AMMO;
	}
	
	private void Reload()
	{
		if(BOMBER)
		{
			float take = Mathf.Min(MAX_AMMOAC - ammoAC, landingPadManager.ammoAC);
			ammoAC += take;
			landingPadManager.ammoAC -= take;
		}
		else
		{
			float take = Mathf.Min(MAX_AMMO - ammo, landingPadManager.ammo);
			ammo += take;
			landingPadManager.ammo -= take;
		}
	}
	
	private void Attack()
	{
		if(fireTimer > 0)
		{
			fireTimer--;
			return;
		}
		int x = gameSpaceX;
		int y = gameSpaceY;
		if(GetCreeperAt(x, y) <= 0)
		{
			return;
		}
		if(BOMBER && ammoAC >= 1)
		{
			GameSpace.instance.creeperSimulation.AddCreeper(x, y, GameSpace.AC_PACKET_PAYLOAD);
			ammoAC -= 1;
			fireTimer = FIRE_INTERVAL;
		}
		else if(!BOMBER && ammo >= AMMO_PER_SHOT)
		{
			RemoveCreeperAt(x, y, DAMAGE);
			ammo -= AMMO_PER_SHOT;
			fireTimer = FIRE_INTERVAL;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "pad", landingPadManager != null ? landingPadManager.unitUID : -1);
		XMLHelper.WriteNode(node, "state", (int)currentState);
		XMLHelper.WriteNode(node, "leg", leg);
	}
	
	protected override void ReadState(XmlNode node)
	{
		UnitManager pad;
		if(GameSpace.instance.unitUIDTable.TryGetValue(XMLHelper.ReadIntNode(node, "pad"), out pad) && pad is LandingPadManager)
		{
			landingPadManager = pad as LandingPadManager;
			landingPadManager.flyingUnit = gameObject;
		}
		currentState = (STATES)XMLHelper.ReadIntNode(node, "state");
		leg = XMLHelper.ReadIntNode(node, "leg");
	}
}
