/// <summary>
/// The converter: the creeper of every cell it strikes becomes as much anti-creeper.
/// </summary>
public class OrbitalConvertManager : OrbitalWeaponManager
{
	protected override bool Strike()
	{
		ForCells(delegate(int x, int y)
		{
			int c = GetCreeperAt(x, y);
			if(c > 0)
			{
				GameSpace.instance.creeperSimulation.AddCreeper(x, y, -2 * c);
			}
		});
		return true;
	}
}
