using UnityEngine;

/// <summary>
/// Reads and moves the game window's place on the desktop, which the engine keeps in
/// Screen.windowX/windowY. Used to put the window back where it was after a resize.
/// </summary>
public class WindowUtil
{
	public void GetWindowLocation(out int x, out int y)
	{
		x = Screen.windowX;
		y = Screen.windowY;
	}

	public void SetWindowLocation(int x, int y)
	{
		Screen.windowX = x;
		Screen.windowY = y;
	}
}
