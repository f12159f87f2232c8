/// <summary>
/// A beam that burns airborne enemies within RANGE: spores, runners and scripted beam targets,
/// DAMAGE health a tick for AMMO_PER_TICK ammo.
/// </summary>
public class ParticleBeamManager : MoveManager
{
	public float RANGE = 10f;
	public float DAMAGE = 0.5f;
	public float AMMO_PER_TICK = 0.02f;
	
	protected override void UnitUpdate()
	{
		if(!armed || !base.enabled || ammo < AMMO_PER_TICK)
		{
			return;
		}
		UnitManager target = null;
		float best = float.MaxValue;
		foreach(SporeManager s in GameSpace.instance.spores)
		{
			Consider(s, ref target, ref best);
		}
		foreach(RunnerManager r in GameSpace.instance.runners)
		{
			Consider(r, ref target, ref best);
		}
		foreach(UnitManager um in GameSpace.instance.beamTargets)
		{
			Consider(um, ref target, ref best);
		}
		if(target == null)
		{
			return;
		}
		ammo -= AMMO_PER_TICK;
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
		if(d <= RANGE && d < best)
		{
			best = d;
			target = um;
		}
	}
}
