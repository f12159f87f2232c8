/// <summary>
/// Holds two public, freely writable integers that the constructor sets together.
/// </summary>
public class IntPair
{
	public int x;
	public int y;
	
	public IntPair(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}
