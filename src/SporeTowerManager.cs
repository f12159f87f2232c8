/*
 * Keeps the tower's wave clock and fires its waves. Register adds the tower to GameSpace's
 * sporeTowers and works out remainingLaunchTime from the current ammo. Each UnitUpdate advances
 * ammo by one tick, launches a wave on a due tick, then refreshes remainingLaunchTime. LaunchWave
 * creates Spore units at the tower's cell and hands each a random player unit's cell as its
 * target.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A spore tower: initialDelay ticks after the game starts, and every waveInterval ticks after
/// that, it launches a wave of waveCount spores at the player's units, each bringing sporePayload
/// levels of creeper. Its ammo counts the ticks since it began (the editor's reset sets it to 0).
/// Only towers with a payload count for victory.
/// </summary>
public class SporeTowerManager : UnitManager
{
	public int initialDelay = 3600;
	public int waveInterval = 1800;
	public int waveCount = 1;
	public float sporePayload = 20f;
	
	[System.NonSerialized]
	public int remainingLaunchTime = 0;
	
	protected override void Register()
	{
		GameSpace.instance.sporeTowers.Add(this);
		UpdateRemainingLaunchTime();
	}
	
	protected override void Unregister()
	{
		RemoveFromDatastructures();
	}
	
	public void RemoveFromDatastructures()
	{
		if(GameSpace.instance != null)
		{
			GameSpace.instance.sporeTowers.Remove(this);
		}
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	/// <summary>
	/// Ticks until the next wave, derived from ammo: with initialDelay 3600, waveInterval 1800 and
	/// ammo 4000, it is 1800 - (400 % 1800) = 1400.
	/// </summary>
	private void UpdateRemainingLaunchTime()
	{
		int elapsed = (int)ammo;
		if(elapsed < initialDelay)
		{
			remainingLaunchTime = initialDelay - elapsed;
		}
		else if(waveInterval > 0)
		{
			remainingLaunchTime = waveInterval - ((elapsed - initialDelay) % waveInterval);
		}
		else
		{
			remainingLaunchTime = 0;
		}
	}
	
	protected override void UnitUpdate()
	{
		ammo += 1;
		int elapsed = (int)ammo;
		// When waveInterval is 0 or less, only the single wave at initialDelay is launched.
		if(elapsed == initialDelay || (elapsed > initialDelay && waveInterval > 0 && (elapsed - initialDelay) % waveInterval == 0))
		{
			LaunchWave();
		}
		UpdateRemainingLaunchTime();
	}
	
	private void LaunchWave()
	{
		List<UnitManager> targets = new List<UnitManager>();
		foreach(UnitManager um in GameSpace.instance.unitUIDTable.Values)
		{
			// Collectible and zone units are left out, so spores aim only at units the player
			// builds.
			if(um != null && !um.destroyed && um.initialized && GameSpace.instance.IsPlayerUnit(um) && !(um is ShieldKeyManager || um is TechArtifactManager || um is MessageArtifactManager || um is PowerZoneManager))
			{
				targets.Add(um);
			}
		}
		// The tick count still advances when nothing is launched.
		if(targets.Count == 0 || sporePayload <= 0)
		{
			return;
		}
		for(int i = 0; i < waveCount; i++)
		{
			// The modulo keeps the index below Count even if the product reaches Count. Several
			// spores of one wave may pick the same target.
			UnitManager target = targets[(int)(GameSpace.instance.RandDouble() * targets.Count) % targets.Count];
			GameObject go = GameSpace.instance.commandCenter.CreateUnit("Spore", gameSpaceX, gameSpaceY, true);
			// A spore whose creation fails is skipped, so a wave may carry fewer than waveCount.
			if(go != null)
			{
				go.GetComponent<SporeManager>().Launch(target.gameSpaceX, target.gameSpaceY, sporePayload);
			}
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "initialDelay", initialDelay);
		XMLHelper.WriteNode(node, "waveInterval", waveInterval);
		XMLHelper.WriteNode(node, "waveCount", waveCount);
		XMLHelper.WriteNode(node, "sporePayload", sporePayload);
	}
	
	protected override void ReadState(XmlNode node)
	{
		initialDelay = XMLHelper.ReadIntNode(node, "initialDelay");
		waveInterval = XMLHelper.ReadIntNode(node, "waveInterval");
		waveCount = XMLHelper.ReadIntNode(node, "waveCount");
		sporePayload = (float)XMLHelper.ReadDoubleNode(node, "sporePayload");
	}
}
