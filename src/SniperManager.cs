/// <summary>
/// Shoots runners (and scripted sniper targets) within RANGE: one shot every FIRE_INTERVAL ticks
/// for AMMO_PER_SHOT, DAMAGE health each.
/// </summary>
public class SniperManager : MoveManager
{
	public float RANGE = 14f;
	public int FIRE_INTERVAL = 20;
	public float AMMO_PER_SHOT = 1f;
	public float DAMAGE = 5f;
	
	private int fireTimer = 0;
	
	protected override void UnitUpdate()
	{
		if(!ReadyToFire(ref fireTimer, AMMO_PER_SHOT))
		{
			return;
		}
		UnitManager target = null;
		float best = float.MaxValue;
		float range = RANGE * NumenManager.GetTechFactor("TechFireRange");
		foreach(RunnerManager r in GameSpace.instance.runners)
		{
			ConsiderTarget(r, range, ref target, ref best);
		}
		foreach(CRPLTowerManager t in GameSpace.instance.crplTowers)
		{
			if(t.sniperTarget)
			{
				ConsiderTarget(t, range, ref target, ref best);
			}
		}
		if(target == null)
		{
			return;
		}
		Fired(ref fireTimer, FIRE_INTERVAL, AMMO_PER_SHOT);
		DamageUnit(target, DAMAGE);
	}
}
