using System.Xml;
using UnityEngine;

/// <summary>
/// A shell in flight (tagged "AmmoTag", from GameSpace.ammoPool): it flies from where it was fired
/// to its target cell and there removes DAMAGE creeper from every cell within RADIUS (or, with a
/// negative DAMAGE, lays anti-creeper). Then it goes back to the pool.
/// </summary>
public class AmmoManager : UnitManager
{
	// world units a tick
	public float SPEED = 4f;
	public float RADIUS = 2f;
	// creeper removed per cell, in creeper units
	public int DAMAGE = CreeperSimulation.CREEPER_UNIT;
	
	[System.NonSerialized]
	public string ammoName;
	[System.NonSerialized]
	public int targetX;
	[System.NonSerialized]
	public int targetY;
	
	public static AmmoManager GetAmmo(string name)
	{
		AmmoManager ammo = GameSpace.instance.ammoPool.Get(name);
		ammo.ammoName = name;
		ammo.destroyed = false;
		ammo.initialized = true;
		ammo.GetComponent<Renderer>().enabled = true;
		return ammo;
	}
	
	protected override void Start()
	{
	}
	
	/// <summary>Sends the shell from a world point towards a cell.</summary>
	public void Launch(Vector3 from, int x, int y)
	{
		transform.localPosition = new Vector3(from.x, from.y, -2f);
		targetX = x;
		targetY = y;
	}
	
	public override void GameUpdate()
	{
		if(destroyed)
		{
			return;
		}
		if(!MoveTowardsCell(targetX, targetY, SPEED))
		{
			return;
		}
		if(DAMAGE > 0)
		{
			RemoveCreeperInCircle(targetX, targetY, RADIUS, DAMAGE);
		}
		else
		{
			AddInCircle(targetX, targetY, RADIUS, DAMAGE);
		}
		Finish();
	}
	
	private static void AddInCircle(int cx, int cy, float radius, int amount)
	{
		int r = (int)radius;
		for(int y = cy - r; y <= cy + r; y++)
		{
			for(int x = cx - r; x <= cx + r; x++)
			{
				int dx = x - cx;
				int dy = y - cy;
				if(dx * dx + dy * dy <= radius * radius && x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
				{
					GameSpace.instance.creeperSimulation.AddCreeper(x, y, amount);
				}
			}
		}
	}
	
	private void Finish()
	{
		destroyed = true;
		GetComponent<Renderer>().enabled = false;
		GameSpace.instance.ammoPool.Pool(this);
	}
	
	public new XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, ammoName);
		XMLHelper.WriteNode(node, "x", coordX);
		XMLHelper.WriteNode(node, "y", coordY);
		XMLHelper.WriteNode(node, "tx", targetX);
		XMLHelper.WriteNode(node, "ty", targetY);
		return node;
	}
	
	public new void ReadXML(XmlNode node)
	{
		Launch(new Vector3((float)XMLHelper.ReadDoubleNode(node, "x"), (float)XMLHelper.ReadDoubleNode(node, "y"), 0), XMLHelper.ReadIntNode(node, "tx"), XMLHelper.ReadIntNode(node, "ty"));
	}
}
