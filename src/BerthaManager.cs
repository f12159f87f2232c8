/*
 * Each ready tick, the gun picks a cell and hands the shot to a pooled shell. SetStart fixes a
 * manual cell and turns off autoTarget. UnitUpdate aims at that cell or at the deepest creeper in
 * range, launches the shell, spends AMMO_PER_SHOT and restarts fireTimer. The targeting choice is
 * written and read with the unit's state.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// A long-range gun: every FIRE_INTERVAL ticks, for AMMO_PER_SHOT, it fires a heavy shell
/// ("BerthaShell") at the cell it was given (SetStart) or, with autoTarget, at the deepest
/// creeper within RANGE.
/// </summary>
public class BerthaManager : UnitManager
{
	public float RANGE = 60f;
	public int FIRE_INTERVAL = 90;
	public float AMMO_PER_SHOT = 10f;
	
	[System.NonSerialized]
	public bool autoTarget = true;
	[System.NonSerialized]
	public int targetX = -1;
	[System.NonSerialized]
	public int targetY = -1;
	[System.NonSerialized]
	public Vector2 tempTarget = new Vector2(-1, -1);
	
	private int fireTimer = 0;
	
	public void SetStart(int x, int y)
	{
		targetX = x;
		targetY = y;
		autoTarget = false;
		tempTarget = new Vector2(-1, -1);
	}
	
	public void SetTempStart(int x, int y)
	{
		tempTarget = new Vector2(x, y);
	}
	
	protected override void UnitUpdate()
	{
		if(!ReadyToFire(ref fireTimer, AMMO_PER_SHOT))
		{
			return;
		}
		int tx = targetX;
		int ty = targetY;
		// A manual target still at -1, never set by SetStart, falls back to the creeper search
		// just as autoTarget does.
		if(autoTarget || tx < 0)
		{
			if(!FindDeepestCreeper(RANGE, out tx, out ty))
			{
				return;
			}
		}
		else if(GetCreeperAt(tx, ty) <= 0)
		{
			// With no creeper on the manual cell, no shell is fired, no ammo is spent and
			// fireTimer is left as it was.
			return;
		}
		AmmoManager shell = AmmoManager.GetAmmo("BerthaShell");
		shell.Launch(transform.localPosition, tx, ty);
		ammo -= AMMO_PER_SHOT;
		fireTimer = FIRE_INTERVAL;
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "autoTarget", autoTarget);
		XMLHelper.WriteNode(node, "targetX", targetX);
		XMLHelper.WriteNode(node, "targetY", targetY);
	}
	
	protected override void ReadState(XmlNode node)
	{
		autoTarget = XMLHelper.ReadBoolNode(node, "autoTarget");
		targetX = XMLHelper.ReadIntNode(node, "targetX");
		targetY = XMLHelper.ReadIntNode(node, "targetY");
	}
}
