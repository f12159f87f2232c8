/*
 * Static file-browser callbacks that pass a chosen custom image file, or the window closing, to
 * the texture picker manager.
 */
using UnityEngine;

public class TextureButtonHandlers : MonoBehaviour 
{
	public static void OpenFile(string fileName)
	{
		GameSpace.instance.commandCenter.terraformCommandCenter.texturePickerManager.OpenCustomImageFile(fileName);
	}
	
	public static void FileWindowClosed()
	{
		GameSpace.instance.commandCenter.terraformCommandCenter.texturePickerManager.FileWindowCustomImageClosed();
	}
}
