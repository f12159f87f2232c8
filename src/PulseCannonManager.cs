/// <summary>
/// Fires every FIRE_INTERVAL ticks while armed, active and loaded: each shot costs AMMO_PER_SHOT
/// and takes DAMAGE creeper from the nearest creeper cell within RANGE (runners first when its
/// barrel is set to MIXED).
/// </summary>
public class PulseCannonManager : MoveManager
{
	public float RANGE = 8f;
	public int FIRE_INTERVAL = 5;
	public float AMMO_PER_SHOT = 0.25f;
	public int DAMAGE = 500000;
	
	private int fireTimer = 0;
	
	protected override void UnitUpdate()
	{
		if(!ReadyToFire(ref fireTimer, AMMO_PER_SHOT))
		{
			return;
		}
		PulseCannonBarrelManager barrel = GetComponentInChildren<PulseCannonBarrelManager>();
		if(barrel != null && barrel.firePriority == PulseCannonBarrelManager.FIRE_PRIORITY.MIXED)
		{
			foreach(RunnerManager rm in GameSpace.instance.runners)
			{
				if(!rm.destroyed && DistanceTo(rm) <= RANGE * NumenManager.GetTechFactor("TechFireRange"))
				{
					barrel.AimAt(rm.transform.position);
					rm.Damage(DAMAGE / CREEPER_UNIT);
					Fired(ref fireTimer, FIRE_INTERVAL, AMMO_PER_SHOT);
					return;
				}
			}
		}
		int tx;
		int ty;
		if(FindNearestCreeper(RANGE * NumenManager.GetTechFactor("TechFireRange"), out tx, out ty))
		{
			if(barrel != null)
			{
				barrel.AimAt(new UnityEngine.Vector3(GameSpace.instance.GetWorldX(tx), GameSpace.instance.GetWorldY(ty), 0));
			}
			RemoveCreeperAt(tx, ty, DAMAGE);
			Fired(ref fireTimer, FIRE_INTERVAL, AMMO_PER_SHOT);
		}
	}
}
