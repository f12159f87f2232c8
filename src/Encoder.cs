// The game's licence key check is not in the repository. This stand-in accepts no key: CheckKey
// returns false for every input, so the main menu always goes to key entry.

public class Encoder
{
	public static bool CheckKey(string key, out uint value1, out uint value2)
	{
		value1 = 0;
		value2 = 0;
		return false;
	}
}
