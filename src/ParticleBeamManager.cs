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
			ConsiderTarget(s, RANGE, ref target, ref best);
		}
		foreach(RunnerManager r in GameSpace.instance.runners)
		{
			ConsiderTarget(r, RANGE, ref target, ref best);
		}
		foreach(UnitManager um in GameSpace.instance.beamTargets)
		{
			ConsiderTarget(um, RANGE, ref target, ref best);
		}
		if(target == null)
		{
			return;
		}
		ammo -= AMMO_PER_TICK;
		DamageUnit(target, DAMAGE);
	}
}
