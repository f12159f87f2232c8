/*
 * Static callbacks for a file window that forward the chosen custom image file, or the closing of
 * the window, to the map editor GUI.
 */
using UnityEngine;

public class CustomImagesHandlers : MonoBehaviour {
    public static void OpenFile(string fileName) {
        GameSpace.instance.commandCenter.terraformCommandCenter.editMapGUI.OpenCustomImageFile(fileName);
    }

    public static void FileWindowClosed() {
        GameSpace.instance.commandCenter.terraformCommandCenter.editMapGUI.FileWindowCustomImageClosed();
    }
}
