/*
 * Shows a centered IMGUI window for changing the map size and applies the new size. Apply clamps
 * the entered size to 20..256. When that size differs from the current one, it resizes terrain,
 * creeper and digitalis, drops units that fall outside, saves the mission and reloads it into the
 * Game scene. The class sets itself up lazily from OnGUI and resets that setup after Apply or
 * Cancel, so the fields show the current size the next time.
 */
using UnityEngine;
using System;

public class ResizeMapManager
{
    [NonSerialized]
    public int WINDOW_WIDTH = 400;
    [NonSerialized]
    public int WINDOW_HEIGHT = 230;

    private Rect windowRect;

    /// <summary>
    /// False until the text fields are filled from the current map size; Apply and Cancel clear it
    /// so the size is read again next time.
    /// </summary>
    private bool started = false;

    private string mapWidth;
    private string mapHeight;

    public bool showingGUI = false;

    private void Start()
    {
        started = true;

        mapWidth = GameSpace.GAMESPACE_WIDTH.ToString();
        mapHeight = GameSpace.GAMESPACE_HEIGHT.ToString();
    }

    /// <summary>
    /// Each call first runs Start if needed, then draws the window centered on the screen.
    /// </summary>
    public void OnGUI()
    {
        if (! started)
        {
            Start();
        }

        windowRect = new Rect(Screen.width / 2 - WINDOW_WIDTH / 2, Screen.height / 2 - WINDOW_HEIGHT / 2, WINDOW_WIDTH, WINDOW_HEIGHT);
        GUIUtils.MyWindow(windowRect, DoResizeMapWindow, "Resize Map", GameSpace.instance.skin.GetStyle("MyWindow"));
    }

    private void DoResizeMapWindow(int windowID)
    {
        GUILayout.Label("Resizing the map will increase or decrease the amount of land.\nIf you decrease either dimension, terrain/units will get clipped on the right and/or the bottom.  Any clipped items will be lost!\n\nNOTE THAT THE GAME WILL BE AUTOMATICALLY SAVED AND RELOADED AFTER YOU APPLY.  SO MAKE A BACKUP COPY FIRST!");

        GUILayout.Space(10);

        GUILayout.BeginHorizontal();
        GUILayout.Label("New Width (20-256):");
        mapWidth = GUILayout.TextField(mapWidth, GUILayout.Width(75));
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label("New Height (20-256):");
        mapHeight = GUILayout.TextField(mapHeight, GUILayout.Width(75));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Apply"))
        {
            GameSpace.instance.resizingMap = true;

            int w;
            int h;
            // Text that does not parse keeps the current size.
            if (!int.TryParse(mapWidth, out w)) w = GameSpace.GAMESPACE_WIDTH;
            if (!int.TryParse(mapHeight, out h)) h = GameSpace.GAMESPACE_HEIGHT;
            // Clamp to 20..256, so 5 becomes 20 and 300 becomes 256.
            if (w < 20)
            {
                w = 20;
            }
            if (h < 20)
            {
                h = 20;
            }
            if (w > 256)
            {
                w = 256;
            }
            if (h > 256)
            {
                h = 256;
            }

            // Nothing is resized, saved or reloaded when the clamped size matches the current one.
            if (w != GameSpace.GAMESPACE_WIDTH || h != GameSpace.GAMESPACE_HEIGHT)
            {
                GameSpace.instance.terrain.ResizeMap(w, h);
                GameSpace.instance.creeperSimulation.ResizeMap(w, h);
                GameSpace.instance.digitalis.ResizeMap(w, h);

                GameObject[] gos = GameObject.FindGameObjectsWithTag("UnitTag");
                foreach (GameObject go in gos)
                {
                    UnitManager um = go.GetComponent<UnitManager>();

                    // Units at or beyond the new width or height are destroyed. Kept units move by
                    // the height change times CELL_SIZE: going from 128 to 100 rows shifts coordY
                    // by -28 * CELL_SIZE.
                    if (um.gameSpaceX >= w || um.gameSpaceY >= h)
                    {
                        um.DestroyUnit(false, 1, false);
                    }
                    else
                    {
                        um.coordY += (h - GameSpace.GAMESPACE_HEIGHT) * GameSpace.CELL_SIZE;
                    }
                }

                // A second scan finds the units again and destroys any power zone still outside
                // the new bounds.
                gos = GameObject.FindGameObjectsWithTag("UnitTag");
                foreach (GameObject go in gos)
                {
                    UnitManager um = go.GetComponent<UnitManager>();

                    if (um is PowerZoneManager)
                    {
                        if (um.gameSpaceX >= w || um.gameSpaceY >= h)
                        {
                            um.DestroyUnit(false, 1, false);
                        }
                    }
                }

                // The size statics change only after the unit pass, which needs the old height for
                // the shift.
                GameSpace.GAMESPACE_WIDTH = w;
                GameSpace.GAMESPACE_HEIGHT = h;

                // The resized map is saved to the world editor file, and that same file is then
                // loaded into a fresh Game scene.
                SaveGameManager.SaveMission(FileManager.GetWorldEditorSaveFile(GameSpace.GetWorldEditorDir()), true);

                GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetWorldEditorSaveFile(GameSpace.GetWorldEditorDir()), null, null, GameSpace.GetWorldEditorDir(), GameSpace.mapTitleToApply);

                Application.LoadLevel("Game");
            }


            started = false;
        }
        if (GUILayout.Button("Cancel"))
        {
            // Cancel returns the editor to terrain mode and leaves the map unchanged.
            GameSpace.instance.commandCenter.terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.TERRAIN;
            started = false;
        }
        GUILayout.EndHorizontal();
    }
}
