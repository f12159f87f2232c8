// Stand-in of UniFileBrowser: the scene's file window; the host (start line "choose <path>", or a test) picks the file with UniFileBrowser.Choose(path).
using System.IO;
using UnityEngine;

public class UniFileBrowser : MonoBehaviour
{
	public delegate void FileFunction(string path);
	public delegate void CloseFunction();

	/// <summary>The scene's file browser, set when its object wakes.</summary>
	public static UniFileBrowser use;

	/// <summary>Folder the window opens in.</summary>
	public string filePath = "";

	private FileFunction fileFunction;
	private CloseFunction closeFunction;
	private bool windowOpen = false;

	private void Awake()
	{
		use = this;
	}

	private void OnDestroy()
	{
		if (use == this)
		{
			use = null;
		}
	}

	public void SetPath(string path)
	{
		filePath = path;
	}

	/// <summary>Opens the window; the file chosen in it is handed to fileFunction.</summary>
	public void OpenFileWindow(FileFunction fileFunction)
	{
		this.fileFunction = fileFunction;
		windowOpen = true;
	}

	/// <summary>closeFunction is called whenever the window closes.</summary>
	public void SendWindowCloseMessage(CloseFunction closeFunction)
	{
		this.closeFunction = closeFunction;
	}

	/// <summary>
	/// The host picks a file in the open window: a relative path is taken in the window's folder.
	/// The file is handed to the window's function, then the window closes. False when no window is open.
	/// </summary>
	public static bool Choose(string path)
	{
		if (use == null || !use.windowOpen)
		{
			return false;
		}
		string full = Path.IsPathRooted(path) || string.IsNullOrEmpty(use.filePath) ? path : Path.Combine(use.filePath, path);
		FileFunction function = use.fileFunction;
		CloseFunction close = use.closeFunction;
		use.windowOpen = false;
		use.fileFunction = null;
		if (function != null)
		{
			function(full);
		}
		if (close != null)
		{
			close();
		}
		return true;
	}

	private void OnGUI()
	{
		if (windowOpen)
		{
			GUI.Box(new Rect(Screen.width / 2 - 250, Screen.height / 2 - 200, 500, 400), "Open file");
			GUI.Label(new Rect(Screen.width / 2 - 240, Screen.height / 2 - 170, 480, 20), filePath);
		}
	}
}
