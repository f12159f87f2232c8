// The start's options for the Game scene: they prepare GameSpace (GameSpace.Prep) as the scene
// before it would have (main menu, galaxy, world editor list). Each option re-applies the whole
// preparation, so the options may come in any order.
using System.IO;

public static class GameOptions
{
	private static string file;
	private static string slot;
	private static string guid;
	private static string editDir;
	private static int newWidth = -1;
	private static int newHeight = -1;
	
	// --load-file F: play the mission file F (a missing file gives the procedural map of --guid).
	public static void LoadFile(string f)
	{
		file = Path.GetFullPath(f);
		Apply();
	}
	
	// --slot S: load the save slot S of the mission (auto, 0..3) when it exists.
	public static void Slot(string s)
	{
		slot = s;
		Apply();
	}
	
	// --guid G: the mission's GUID; without a saved file the procedural map of G is made.
	public static void Guid(string g)
	{
		guid = g;
		Apply();
	}
	
	// --new W H: a blank W x H map in a new world editor project "new" (as the editor's Create).
	public static void New(int width, int height)
	{
		// each side 20..256, as the Create clamps it
		newWidth = UnityEngine.Mathf.Clamp(width, 20, 256);
		newHeight = UnityEngine.Mathf.Clamp(height, 20, 256);
		editDir = FileManager.CreateWorldEditorDirectory("new");
		Apply();
	}
	
	// --edit NAME: the world editor project NAME (as the editor list's Edit button).
	public static void Edit(string name)
	{
		editDir = FileManager.GetWorldEditorBaseDir() + name;
		newWidth = -1;
		Apply();
	}
	
	private static void Apply()
	{
		if(newWidth > 0)
		{
			GameSpace.GAMESPACE_WIDTH = newWidth;
			GameSpace.GAMESPACE_HEIGHT = newHeight;
			GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, editDir, "new");
		}
		else if(editDir != null)
		{
			GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetWorldEditorSaveFile(editDir), slot, null, editDir, null);
		}
		else if(guid != null)
		{
			string f = file != null ? file : FileManager.GetDataDir() + guid + ".cw3";
			GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, f, slot, null, null, guid, guid);
		}
		else if(file != null)
		{
			GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, file, slot, null, null, Path.GetFileNameWithoutExtension(file));
		}
	}
}
