/// <summary>
/// The mass driver: takes up to DAMAGE creeper from every cell it strikes.
/// </summary>
public class OrbitalMassManager : OrbitalWeaponManager
{
	public int DAMAGE = 20000000;
	
	protected override bool Strike()
	{
		RemoveCreeperInCircle(gameSpaceX, gameSpaceY, RADIUS, DAMAGE);
		return true;
	}
}
