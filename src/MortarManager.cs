/// <summary>
/// Lobs a shell (AmmoManager "MortarShell") every FIRE_INTERVAL ticks at the deepest creeper
/// within RANGE, for AMMO_PER_SHOT ammo.
/// </summary>
public class MortarManager : MoveManager
{
	public float RANGE = 12f;
	public int FIRE_INTERVAL = 30;
	public float AMMO_PER_SHOT = 1f;
	
	private int fireTimer = 0;
	
	protected override void UnitUpdate()
	{
		if(!ReadyToFire(ref fireTimer, AMMO_PER_SHOT))
		{
			return;
		}
		MortarBarrelManager barrel = GetComponentInChildren<MortarBarrelManager>();
		if(barrel != null && barrel.fireMode == MortarBarrelManager.FIRE_MODE.DIGITALIS)
		{
			return;
		}
		int tx;
		int ty;
		if(FindDeepestCreeper(RANGE * NumenManager.GetTechFactor("TechFireRange"), out tx, out ty))
		{
			AmmoManager shell = AmmoManager.GetAmmo("MortarShell");
			shell.Launch(transform.localPosition, tx, ty);
			Fired(ref fireTimer, FIRE_INTERVAL, AMMO_PER_SHOT);
		}
	}
}
