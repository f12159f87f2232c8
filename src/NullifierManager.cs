using System.Collections.Generic;

/// <summary>
/// Charged with energy packets up to MAX_AMMO, it destroys every enemy structure whose centre lies
/// within RANGE (emitters, spore towers, runner nests, air exclusion towers, inhibitors, and
/// scripted towers that nullifiers may damage), and is used up with them. It waits, charged,
/// while nothing is in range.
/// </summary>
public class NullifierManager : UnitManager
{
	public float RANGE = 9f;
	
	protected override void UnitUpdate()
	{
		if(!armed || !base.enabled || ammo < MAX_AMMO)
		{
			return;
		}
		List<UnitManager> targets = new List<UnitManager>();
		foreach(UnitManager um in GameSpace.instance.unitUIDTable.Values)
		{
			if(um == null || um.destroyed || !um.initialized || DistanceTo(um) > RANGE)
			{
				continue;
			}
			if(um is EmitterManager || um is SporeTowerManager || um is RunnerNestManager || um is AETowerManager || um is InhibitorManager || (um is CRPLTowerManager && (um as CRPLTowerManager).nullifierDamages))
			{
				targets.Add(um);
			}
		}
		if(targets.Count == 0)
		{
			return;
		}
		foreach(UnitManager um in targets)
		{
			um.DestroyUnit(false, 2f, true);
		}
		DestroyUnit(true, 1f, true);
	}
}
