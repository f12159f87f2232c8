/*
 * Static file-window callbacks that load a chosen file as the editing overlay's unit image.
 */
using UnityEngine;

public class EditingOverlayHandlers : MonoBehaviour {
    public static void OpenFile(string fileName) {
        GameSpace.instance.editingOverlay.LoadUnitImage(fileName);
    }

    public static void FileWindowClosed() {
    }
}
