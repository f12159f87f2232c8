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
		if(fireTimer > 0)
		{
			fireTimer--;
		}
		if(fireTimer > 0 || !armed || !base.enabled || ammo < AMMO_PER_SHOT)
		{
			return;
		}
		UnitManager target = null;
		float best = float.MaxValue;
		foreach(RunnerManager r in GameSpace.instance.runners)
		{
			Consider(r, ref target, ref best);
		}
		foreach(CRPLTowerManager t in GameSpace.instance.crplTowers)
		{
			if(t.sniperTarget)
			{
				Consider(t, ref target, ref best);
			}
		}
		if(target == null)
		{
			return;
		}
		ammo -= AMMO_PER_SHOT;
		fireTimer = (int)(FIRE_INTERVAL / NumenManager.GetTechFactor("TechFireRate"));
		target.health -= DAMAGE;
		if(target.health <= 0)
		{
			target.DestroyUnit(false, 0.5f, true);
		}
	}
	
	private void Consider(UnitManager um, ref UnitManager target, ref float best)
	{
		if(um == null || um.destroyed)
		{
			return;
		}
		float d = DistanceTo(um);
		if(d <= RANGE * NumenManager.GetTechFactor("TechFireRange") && d < best)
		{
			best = d;
			target = um;
		}
	}
}
