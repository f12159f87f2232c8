/*
 * Routes clicks on main-menu buttons by the name of the object that NGUI last hit, switching which
 * panels are active, loading scenes and filling the world and size inputs. Scene changes set
 * SectorManager.ID and then go through LoadLevel, which stops all audio and waits briefly before
 * loading. Panels are looked up through UberFind with a root and a child name. The size and world
 * inputs use GameObject.Find, which Unity limits to active objects, so those panels must be
 * showing when their buttons are pressed. RefreshWorldEditorPanel rebuilds the list of world
 * editor folders each time that panel opens.
 */
using System;
using System.IO;
using UnityEngine;

/**
 * This script handles pushing menu buttons
 */
public class MenuHandlers : MonoBehaviour
{
    void Awake()
    {
    }

    void Start()
    {
    }

    /// <summary>
    /// Each branch compares the name of UICamera.lastHit, so renaming a button in the scene sends
    /// its clicks to the Unknown log branch at the end.
    /// </summary>
    public void OnClick()
    {
        if (UICamera.lastHit.transform.name == "ExitGameButton")
        {
            // Quits only while neither the world machine nor the colonial space manager object is
            // active; otherwise the click does nothing.
            if (!MainMenu.instance.worldMachineManager.gameObject.active && !MainMenu.instance.colonialSpaceManager.gameObject.active)
            {
                Debug.Log("Quit");
                Application.Quit();
            }
        }
        else if (UICamera.lastHit.transform.name == "MusicCreditsButton")
        {
            UberFind.Find("UI Root (2D)", "MusicCreditsPanel").SetActiveRecursively(true);
        }
        else if (UICamera.lastHit.transform.name == "MusicCreditsCloseButton")
        {
            UberFind.Find("UI Root (2D)", "MusicCreditsPanel").SetActiveRecursively(false);
        }
        else if (UICamera.lastHit.transform.name == "PlayButton")
        {
            // Play and My Sector both load the same scene and differ only in the SectorManager.ID
            // they set: 0 here, 999 below, and -1 in OpenFile.
            SectorManager.ID = 0;
            StartCoroutine(LoadLevel("Gal"));
        }
        else if (UICamera.lastHit.transform.name == "UpdateButton")
        {
            // Opens the update page in the browser only while the world machine manager object is
            // not active.
            if (!MainMenu.instance.worldMachineManager.gameObject.activeSelf)
            {
                Application.OpenURL("http://game-updates.example");
            }
        }
        else if (UICamera.lastHit.transform.name == "SettingsButton")
        {
            // Opening Settings hides the other menu panels and the sample world; each panel switch
            // in this method sets every panel it touches, so the result does not depend on which
            // panel was open before.
            UberFind.Find("UI Root (2D)", "DevMenuPanel").SetActiveRecursively(false);
            UberFind.Find("GameWorld", "SampleWorld").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "MenuPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(true);
            UberFind.Find("UI Root (2D)", "WorldEditorPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "DevPanel").SetActiveRecursively(false);
        }
        else if (UICamera.lastHit.transform.name == "QuitGameButton")
        {
            Application.Quit();
        }
        else if (UICamera.lastHit.transform.name == "MySectorButton")
        {
            SectorManager.ID = 999;
            StartCoroutine(LoadLevel("Gal"));
        }
        else if (UICamera.lastHit.transform.name == "WorldEditorButton")
        {
            UberFind.Find("UI Root (2D)", "DevMenuPanel").SetActiveRecursively(false);
            UberFind.Find("GameWorld", "SampleWorld").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "MenuPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "DevPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "WorldEditorPanel").SetActiveRecursively(true);
            // Runs after the panel is shown, so the folder list is rebuilt on every opening.
            RefreshWorldEditorPanel();
        }
        else if (UICamera.lastHit.transform.name == "DevButton" || UICamera.lastHit.transform.name == "QuitGameButton")
        {
        }
        else if (UICamera.lastHit.transform.name == "SettingsCloseButton" || UICamera.lastHit.transform.name == "MenuApplyVideoButton")
        {
            // Both the close and apply buttons only hide the settings panel; the check skips a
            // null result from UberFind.
            GameObject settingsPanel = UberFind.Find("UI Root (2D)", "SettingsPanel");
            if (settingsPanel != null)
                settingsPanel.SetActiveRecursively(false);
        }
        else if (UICamera.lastHit.transform.name == "SettingsVideoButton")
        {
            // Tab switching keeps every tab loaded. It moves the chosen tab to x = -170 (Keys uses
            // x = 0) and sends the others to x = -17000, and each tab keeps its fixed y value.
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-170f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(-17000f, -30f, 0f);
            UberFind.Find("UI Root (2D)", "AdvancedTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
        }
        else if (UICamera.lastHit.transform.name == "SettingsSoundButton")
        {
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-170f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(-17000f, -30f, 0f);
            UberFind.Find("UI Root (2D)", "AdvancedTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
        }
        else if (UICamera.lastHit.transform.name == "SettingsMiscButton")
        {
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-170f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(-17000f, -30f, 0f);
            UberFind.Find("UI Root (2D)", "AdvancedTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
        }
        else if (UICamera.lastHit.transform.name == "SettingsKeysButton")
        {
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(0f, -30f, 0f);
            UberFind.Find("UI Root (2D)", "AdvancedTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
        }
        else if (UICamera.lastHit.transform.name == "SettingsAdvancedButton")
        {
            UberFind.Find("UI Root (2D)", "VideoTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "SoundTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "MiscTab").transform.localPosition = new Vector3(-17000f, -135f, 0f);
            UberFind.Find("UI Root (2D)", "KeysTab").transform.localPosition = new Vector3(-17000f, -30f, 0f);
            UberFind.Find("UI Root (2D)", "AdvancedTab").transform.localPosition = new Vector3(-170f, -135f, 0f);
        }
        else if (UICamera.lastHit.transform.name == "WorldEditorCloseButton")
        {
            // Closing the editor or the dev panel restores the main menu panel and hides the rest.
            UberFind.Find("UI Root (2D)", "DevMenuPanel").SetActiveRecursively(false);
            UberFind.Find("GameWorld", "SampleWorld").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "MenuPanel").SetActiveRecursively(true);
            UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "WorldEditorPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "DevPanel").SetActiveRecursively(false);
        }
        else if (UICamera.lastHit.transform.name == "DevCloseButton")
        {
            UberFind.Find("UI Root (2D)", "DevMenuPanel").SetActiveRecursively(false);
            UberFind.Find("GameWorld", "SampleWorld").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "MenuPanel").SetActiveRecursively(true);
            UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "WorldEditorPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "DevPanel").SetActiveRecursively(false);
        }
        else if (UICamera.lastHit.transform.name == "DevCreateMapButton" || UICamera.lastHit.transform.name == "DevLoadGameButton")
        {
        }
        else if (UICamera.lastHit.transform.name == "MainMenuButton")
        {
            // Unlike the close buttons above, this branch leaves DevPanel as it is.
            UberFind.Find("UI Root (2D)", "DevMenuPanel").SetActiveRecursively(false);
            UberFind.Find("GameWorld", "SampleWorld").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "MenuPanel").SetActiveRecursively(true);
            UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "WorldEditorPanel").SetActiveRecursively(false);
        }
        else if (UICamera.lastHit.transform.name == "WorldMachineButton")
        {
            // Shows the dev menu together with the sample world, and hides the main and settings
            // panels.
            UberFind.Find("UI Root (2D)", "DevMenuPanel").SetActiveRecursively(true);
            UberFind.Find("GameWorld", "SampleWorld").SetActiveRecursively(true);
            UberFind.Find("UI Root (2D)", "MenuPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(false);
            UberFind.Find("UI Root (2D)", "WorldEditorPanel").SetActiveRecursively(false);
        }
        else if (UICamera.lastHit.transform.name == "SmallButton")
        {
            // Preset sizes go through SetDimensions; for example, 100 x 63 shows 800x600 and 320 x
            // 168 shows 2560x1440.
            SetDimensions(100, 63);
        }
        else if (UICamera.lastHit.transform.name == "MediumButton")
        {
            SetDimensions(128, 84);
        }
        else if (UICamera.lastHit.transform.name == "LargeButton")
        {
            SetDimensions(170, 84);
        }
        else if (UICamera.lastHit.transform.name == "HugeButton")
        {
            SetDimensions(180, 100);
        }
        else if (UICamera.lastHit.transform.name == "MassiveButton")
        {
            SetDimensions(240, 123);
        }
        else if (UICamera.lastHit.transform.name == "OhMyButton")
        {
            SetDimensions(320, 168);
        }
        else if (UICamera.lastHit.transform.name == "LoadButton" || UICamera.lastHit.transform.name == "CreateButton")
        {
        }
        else if (UICamera.lastHit.transform.name == "RandomWorldButton")
        {
            // A new Random is made on each click; X and Y land in 0 to 9999 and Z in 0 to 15.
            System.Random random = new System.Random();
            int x = random.Next(10000);
            int y = random.Next(10000);
            int z = random.Next(16);
            GameObject.Find("InputWorldX").GetComponent<UIInput>().text = x.ToString();
            GameObject.Find("InputWorldY").GetComponent<UIInput>().text = y.ToString();
            GameObject.Find("InputWorldZ").GetComponent<UIInput>().text = z.ToString();
        }
        else if (UICamera.lastHit.transform.name == "WorldButton" || UICamera.lastHit.transform.name == "WorldEditorLoadButton" ||
                 UICamera.lastHit.transform.name == "WorldEditorCreateButton")
        {
        }
        else
        {
            // Any other name is only logged, which shows buttons that have no branch here.
            Debug.Log("Unknown: " + UICamera.lastHit.transform.name);
        }
    }

    /// <summary>
    /// Stops all audio through AudioController, waits 0.35 seconds (just over the 0.3 passed to
    /// StopAll), then replaces the current scene with the named one.
    /// </summary>
    private System.Collections.IEnumerator LoadLevel(string level)
    {
        AudioController.StopAll(0.3f);
        yield return new WaitForSeconds(0.35f);
        Application.LoadLevel(level);
    }

    /// <summary>
    /// Writes the size into both inputs and shows it in pixels: times 8, plus 96 on the height. For
    /// example, 128 x 84 gives 1024x768 and 240 x 123 gives 1920x1080. PixelSizeScript applies the
    /// same formula while the user types.
    /// </summary>
    private void SetDimensions(int width, int height)
    {
        UIInput wInput = GameObject.Find("InputWidth").GetComponent<UIInput>();
        UIInput hInput = GameObject.Find("InputHeight").GetComponent<UIInput>();
        UILabel label = GameObject.Find("PixelSizeLabel").GetComponent<UILabel>();
        wInput.text = width.ToString();
        hInput.text = height.ToString();
        int wReal = width * 8;
        int hReal = height * 8 + 96;
        label.text = "Screen Res: (" + wReal.ToString() + "x" + hReal.ToString() + ")";
    }

    /// <summary>
    /// Hides the cover sprite and sets the sector ID to -1. It clears any SystemManager GUID, then
    /// preps GameSpace to load the given file before switching to the Game scene.
    /// </summary>
    private void OpenFile(string fileName)
    {
        UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;
        SectorManager.ID = -1;
        if (SystemManager.instance != null)
        {
            // When no SystemManager instance exists, the reset is skipped and loading goes ahead.
            SystemManager.instance.GUID = null;
        }
        GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, fileName, null, null, null, null);
        StartCoroutine(LoadLevel("Game"));
    }

    /// <summary>
    /// Copies the path into the custom data path input only when the directory exists; otherwise
    /// the input keeps its text and the path is logged.
    /// </summary>
    private void OpenFolder(string folderName)
    {
        UIInput input = UberFind.Find("UI Root (2D)", "CustomDataPathInput").GetComponent<UIInput>();
        if (Directory.Exists(folderName))
        {
            input.text = folderName;
        }
        else
        {
            Debug.Log("Directory does not exist: " + folderName);
        }
    }

    /// <summary>
    /// Only hides the cover sprite, the same step OpenFile starts with.
    /// </summary>
    private void FileWindowClosed()
    {
        UberFind.Find("UI Root (2D)", "CoverPanelSprite").active = false;
    }

    /// <summary>
    /// Rebuilds the world editor list from FileManager.GetWorldEditorDirectories on each call.
    /// </summary>
    private void RefreshWorldEditorPanel()
    {
        UIInput input = UberFind.Find("UI Root (2D)", "WorldEditorNameInput").GetComponent<UIInput>();
        // An empty name is replaced with NewWorld plus a number from 0 to 9999, for example
        // NewWorld4821; a typed name is kept.
        if (input.text == null || input.text == String.Empty)
        {
            System.Random random = new System.Random();
            string name = "NewWorld" + random.Next(10000);
            input.text = name;
        }

        string[] dirs = FileManager.GetWorldEditorDirectories();
        GameObject table = UberFind.Find("UI Root (2D)", "WorldEditorUIGrid");
        // Resets the scroll of the draggable panel that holds the grid before its content changes.
        table.transform.parent.GetComponent<UIDraggablePanel>().ResetPosition();
        int childCount = table.transform.childCount;
        // Counts down from the last child so each index stays valid even if a destroyed child
        // leaves the hierarchy at once.
        for (int i = childCount - 1; i >= 0; i--)
        {
            NGUITools.Destroy(table.transform.GetChild(i).gameObject);
        }

        foreach (string dir in dirs)
        {
            string shortName = Path.GetFileName(dir);
            // Each folder gets one prefab item, loaded from Resources and labelled with the last
            // part of its path.
            GameObject newProject = (GameObject)Instantiate(Resources.Load("WorldEditorProjectItem"), Vector3.zero, Quaternion.identity);
            Transform t = newProject.transform;
            t.parent = table.transform;
            // Setting the parent keeps the world transform, so local position, rotation and scale
            // are reset here, and the layer is copied from the grid.
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            newProject.layer = table.layer;
            newProject.transform.Find("Label").GetComponent<UILabel>().text = shortName;
        }
        // Reposition lays out the new children in the grid.
        table.GetComponent<UIGrid>().Reposition();
    }
}
