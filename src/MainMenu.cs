/*
 * Runs the main menu scene. Awake applies culture and audio setup and reads the settings. Once the
 * stored key passes ValidateKey, it also reads the input bindings, sizes the window and starts
 * asynchronous update and news requests; their callbacks fill fields that Update and OnGUI read
 * later. Start turns completed missions into persisted unlock flags, sets the lock state of each
 * sector entry and menu sprite from those flags, and can open the world machine or colonial space
 * panel straight away if a public static jump flag is set. Each frame, Update keeps the window
 * size even, raycasts under the mouse to drive highlights and help popups, and routes clicks to
 * sector loads, the file browser, settings or quit. A small handler class passes dialog button
 * clicks to the MessageDialogManager on the button's parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public class MainMenu : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null whenever no menu instance is alive.
	/// </summary>
	public static MainMenu instance;
	/// <summary>
	/// Start reads these jump flags once and resets them to false, so the panel does not reopen on
	/// a later return to the menu.
	/// </summary>
	public static bool jumpIntoWorldMachine;
	public static bool jumpIntoColonialSpace;
	public static string jumpIntoColonialSpacePlayMap;
	public static string jumpIntoWorldMachinePlayMap;
	public static string jumpIntoWorldMachineCode;
	public GameObject audioControllerRef;
	public GameObject planet0;
	public MainMenuSpriteManager settingsSprite;
	public MainMenuSpriteManager creditsSprite;
	public MainMenuSpriteManager KCSprite;
	public MainMenuSpriteManager worldMachineSprite;
	public MainMenuSpriteManager exitGameSprite;
	public MainMenuSpriteManager loadFileSprite;
	public EntryManager arcEternalEntry;
	public EntryManager prospectorZoneEntry;
	public EntryManager tormentedSpaceEntry;
	public EntryManager alphaSectorEntry;
	public EntryManager colonialSpaceEntry;
	public EntryManager projectsEntry;
	public GameObject demoTitle;
	public GameObject demoBuyPanel;
	public StartHereManager startHereIndicator;
	public WorldMachineManager worldMachineManager;
	public ColonialSpaceManager colonialSpaceManager;
	public GameObject popupHelp;
	/// <summary>
	/// Static, so it outlives scene reloads. The saved window size is applied only on the first
	/// menu load of a run; later loads only resize the camera.
	/// </summary>
	public static bool resolutionSet = false;
	/// <summary>
	/// These static flags keep their values across menu reloads, which limits the update request to
	/// one per run.
	/// </summary>
	static bool phoned;
	static bool updateChecked;
	static bool newVersionAvailable;
	public GUISkin skin;
	public GameObject updatePanel;
	string _news;
	GUIStyle bStyle;
	string magicWord = "resetstats";
	int magicWordPos = 0;

	/// <summary>
	/// These flags record that the help popup was opened for the world machine or credits sprite,
	/// so Update hides it only once when the pointer leaves.
	/// </summary>
	bool overWorldMachineSprite;
	bool overCreditsSprite;
	/// <summary>
	/// Starting at -1 means the first windowed Update always sees a size change and processes the
	/// current size.
	/// </summary>
	int lastScreenWidth = -1;
	int lastScreenHeight = -1;
	public static bool focused = true;
	public static WindowUtil windowUtil = new WindowUtil();
	/// <summary>
	/// Guards OnApplicationQuit so its second call returns at once.
	/// </summary>
	static bool appQuit;
	string news {
		get {
			return _news;
		}
		set {
			_news = value;
		}
	}
	/// <summary>
	/// Runs before Start. It sets instance, the audio controller and the settings that Start and
	/// Update depend on.
	/// </summary>
	void Awake() {
		SplashManager.SetDefaultCulture();
		instance = this;
		Debug.Log("Using base settings dir: " + FileManager.GetAppDataDir());
		Debug.Log("Using base game data dir: " + FileManager.GetBaseDataDir());
		Debug.Log("Shader Quality: " + SystemInfo.graphicsShaderLevel);
		Debug.Log("Quality: " + QualitySettings.GetQualityLevel());
		// Makes the POST requests below send their body at once instead of waiting for an HTTP
		// 100-Continue reply.
		ServicePointManager.Expect100Continue = false;
		// The time is recorded only while it is still 0, so the first menu load of the run keeps
		// its timestamp across reloads.
		if (GameSpace.appStartTime == 0) {
			GameSpace.appStartTime = System.DateTime.Now.Ticks;
		}
		UILabel gvl = UberFind.Find("UI Root (2D)", "GameVersion").GetComponent<UILabel>();
		gvl.text = "2.12 Steam";
		Debug.Log ("Game Version: " + "2.12");
		// Prevents a second AudioController when the menu scene reloads. The copy is given the
		// exact name so this Find matches it next time.
		if (!GameObject.Find("AudioController")) {
			GameObject ac = Object.Instantiate(audioControllerRef) as GameObject;
			ac.name = "AudioController";
		}
		GameSettings.Read();
		// On failure ValidateKey has already requested the KeyEntry scene, so bindings, resolution
		// and the network checks are all skipped.
		if (ValidateKey()) {
			InputManager.Read();
			if (!resolutionSet) {
				SetFullScreen(GameSettings.fullScreen, GameSettings.windowWidth, GameSettings.windowHeight);
				resolutionSet = true;
			} else {
				SetCameraSize(Screen.currentResolution.height);
			}
			if (!updateChecked && GameSettings.checkForUpdate) {
				UpdateCheck();
			}
			if (GameSettings.checkForUpdate) {
				NewsCheck();
			}
		}
		// On a 60 Hz display, vSyncCount 2 presents every second refresh, which is 30 fps and
		// matches the target frame rate. Any other refresh rate, or vsync turned off in settings,
		// disables vsync.
		if (GameSettings.vsyncWhenPossible) {
			if (Screen.currentResolution.refreshRate == 60) {
				QualitySettings.vSyncCount = 2;
			} else {
				QualitySettings.vSyncCount = 0;
			}
		} else {
			QualitySettings.vSyncCount = 0;
		}
	 	Application.targetFrameRate = 30;
		// The flag is static, so a result from an earlier menu visit shows the panel right away. A
		// result that arrives later is caught in Update.
		if (newVersionAvailable) {
			ShowUpdatePanel();
		}
	}
	void OnDestroy() {
		instance = null;
	}
	/// <summary>
	/// Draws the news bar across the top of the screen, but not while the world machine or colonial
	/// space panel is open.
	/// </summary>
	void OnGUI() {
		if (worldMachineManager.gameObject.activeSelf || colonialSpaceManager.gameObject.activeSelf) {
			return;
		}
		if (news != null && news != string.Empty) {
			if (bStyle == null) {
				// The style is copied from the skin once and cached for later frames.
				bStyle = new GUIStyle(skin.GetStyle("BoxSemiTransparent"));
			}
			GUILayout.BeginArea(new Rect(0, 1, Screen.width, 40));
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal(bStyle);
			// The news is split on '|'. A segment starting with "u=" holds a URL, then a space and
			// a caption, and becomes a button; other segments are joined into a label, which is
			// drawn before the next button and at the end. For example, "New map|u=LINK Read more"
			// gives the label "New map" and a button captioned "Read", because only the first word
			// after the URL is used.
			string[] ts = news.Split('|');
			string tVal = string.Empty;
			foreach (string t in ts) {
				if (t.StartsWith("u=")) {
					string u = t.Substring(2);
					string[] us = u.Split(' ');
					string url = us[0];
					string txt = string.Empty;
					if (us.Length > 1) {
						txt = us[1];
					}
					if (tVal != string.Empty) {
						GUILayout.Label(tVal);
					}
					if (GUILayout.Button(txt)) {
						Application.OpenURL(url);		
					}
					tVal = string.Empty;
				} else {
					tVal += t;
				}
			}
			if (tVal != string.Empty) {
				GUILayout.Label(tVal);
			}
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}
	}
	public void SetRichPresence() {
	
	}
	/// <summary>
	/// The jump flags are handled before the unlock pass, but both run in the same frame.
	/// </summary>
	void Start() {
		Application.targetFrameRate = 30;
		SoundManager.SetMusicVolume(GameSettings.musicVolume);
		SoundManager.SetEffectsVolume(GameSettings.soundEffectsVolume);
		AudioController.PlayMusic("Main-Screen-Theme");
		if (jumpIntoWorldMachine) {
			worldMachineManager.Show();
			jumpIntoWorldMachine = false;
		} else if (jumpIntoColonialSpace) {
			jumpIntoColonialSpace = false;
			colonialSpaceManager.Show(true);
		}
		// Arc Eternal is always open, which is why its popup text has no lock hint.
		arcEternalEntry.locked = false;
		bool save = false;
		// Each completed mission sets its unlock flags to true, and none are cleared here.
		// Settings are written whenever any of these missions is complete, even if the flags were
		// already true.
		if (MissionStats.IsMissionComplete("Krig")) {
			GameSettings.unlockProspector = true;
			save = true;
		}
		if (MissionStats.IsMissionComplete("Meso")) {
			GameSettings.unlockTormented = true;
			save = true;
		}
		if (MissionStats.IsMissionComplete("Arca")) {
			GameSettings.unlockAlpha = true;
			save = true;
		}
		if (MissionStats.IsMissionComplete("Tiplex")) {
			GameSettings.unlockCredits = true;
			save = true;
		}
		if (MissionStats.IsMissionComplete("Starsync")) {
			GameSettings.unlockProjects = true;
			GameSettings.unlockColonialSpace = true;
			GameSettings.unlockDMD = true;
			GameSettings.unlockLoadFile = true;
			save = true;
		}
		if (save) {
			GameSettings.Write();
		}
		// Lock states come from the persisted flags, not from the missions directly.
		prospectorZoneEntry.locked = !GameSettings.unlockProspector;
		tormentedSpaceEntry.locked = !GameSettings.unlockTormented;
		alphaSectorEntry.locked = !GameSettings.unlockAlpha;
		projectsEntry.locked = !GameSettings.unlockProjects;
		colonialSpaceEntry.locked = !GameSettings.unlockColonialSpace;
		worldMachineSprite.GetComponent<MainMenuSpriteManager>().locked = !GameSettings.unlockDMD;
		loadFileSprite.GetComponent<MainMenuSpriteManager>().locked = !GameSettings.unlockLoadFile;
		creditsSprite.GetComponent<MainMenuSpriteManager>().locked = !GameSettings.unlockCredits;
		// The start-here indicator stays visible until Tempus is complete.
		startHereIndicator.gameObject.SetActiveRecursively(!MissionStats.IsMissionComplete("Tempus"));
	}
	/// <summary>
	/// Posts the stored key, or "NOKEY" when it is null or empty. Any reply other than "1" after
	/// trimming sends the player to the KeyEntry scene; a reply of "1" sets phoned.
	/// </summary>
	IEnumerator Phone() {
		string url = "http://daltador.com/creeperworld3/alphaCheck.php";
		WWWForm form = new WWWForm();
		string k = FileManager.GetKey();
		if (k == null || k == string.Empty) {
			k = "NOKEY";
		}
		form.AddField("k", k);
		WWW www = new WWW(url, form);
		yield return www;
		if (www.text.Trim() != "1") {
			Application.LoadLevel("KeyEntry");
		} else {
			phoned = true;
		}
	}
	/// <summary>
	/// Sends the POST without blocking; UpdateCallback handles the reply. updateChecked is set at
	/// once, so a failed request is not retried during this run.
	/// </summary>
	void UpdateCheck() {
		Debug.Log("Checking for Update...");
		WebClient client = new WebClient();
		client.UploadValuesCompleted += new UploadValuesCompletedEventHandler (UpdateCallback);
		NameValueCollection data = new NameValueCollection();
		data.Add("k", FileManager.GetKey());	
		client.UploadValuesAsync(new System.Uri("https://daltador.com/creeperworld3/currentversion.php"), "POST", data);
		updateChecked = true;
	}
	/// <summary>
	/// Only sets a static flag, which Update polls to show the panel. For example, a reply of
	/// "ver=2.12" becomes "VER=2.12", parses to the same value as the current version and is not
	/// greater, so nothing is flagged. A request error leaves the flag unchanged.
	/// </summary>
	void UpdateCallback(object sender, UploadValuesCompletedEventArgs e) {
		if (e.Error != null) {
			return;
 		}
		string result = Encoding.ASCII.GetString(e.Result);
		result.Trim();
		string uResult = result.ToUpper();
		string curVer = "2.12".ToUpper();
		// The reply must look like "VER=2.13"; the prefix check is case-insensitive because of
		// ToUpper. An unparsable number leaves replyVersion at 0, so no update is flagged.
		if (uResult.StartsWith("VER=")) {
			// Requires at least one character after the four-character "VER=" prefix.
			if (uResult.Length >= 5) {
				uResult = uResult.Substring(4);
				float currentVersion = 0;
				if (float.TryParse(curVer, out currentVersion)) {
					float replyVersion = 0;
					float.TryParse(uResult, out replyVersion);
					if (replyVersion > currentVersion) {
						newVersionAvailable = true;	
					}
				}
			}
		}
	}
	/// <summary>
	/// The reply is stored in news by NewsCallback and drawn by OnGUI on later frames.
	/// </summary>
	void NewsCheck() {
		Debug.Log("Checking for News...");
		WebClient client = new WebClient();
		client.UploadValuesCompleted += new UploadValuesCompletedEventHandler (NewsCallback);
		NameValueCollection data = new NameValueCollection();
		data.Add("k", FileManager.GetKey());	
		client.UploadValuesAsync(new System.Uri("https://daltador.com/creeperworld3/news.php"), "POST", data);
		updateChecked = true;
	}	
	/// <summary>
	/// An error sets news to null, which hides the bar. Otherwise the trimmed ASCII reply replaces
	/// any earlier news.
	/// </summary>
	void NewsCallback(object sender, UploadValuesCompletedEventArgs e) {
		if (e.Error != null) {
			//fail
			news = null;
		} else {
			news = Encoding.ASCII.GetString(e.Result).Trim();
			Debug.Log("News: " + news);
 		}
	}
	void ShowUpdatePanel() {
		NGUITools.SetActive(updatePanel, true);
	}
	/// <summary>
	/// Applies only in windowed mode. Odd sizes are rounded down to even: 1025x768 is set to
	/// 1024x768. lastScreenWidth and lastScreenHeight are left unchanged in that branch, so the
	/// next size change is checked again and, once both sides are even, it is saved.
	/// </summary>
	void CheckForResolutionChange() {
		if (!Screen.fullScreen) {
			if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight) {
				bool heightIsOdd = (Screen.height % 2 == 1);
				bool widthIsOdd = (Screen.width % 2 == 1);
				if (heightIsOdd || widthIsOdd) {
					int x;
					int y;
					// The window position is read before the resize and put back by
					// DelayedWindowLocation.
					windowUtil.GetWindowLocation(out x, out y);
					Screen.SetResolution((widthIsOdd ? Screen.width - 1 : Screen.width), (heightIsOdd ? Screen.height - 1 : Screen.height), false);
					StartCoroutine(DelayedWindowLocation(x, y));
				} else {
					lastScreenWidth = Screen.width;
					lastScreenHeight = Screen.height;
					// Settings are read again before the width and height are changed, so the
					// write does not overwrite other values with stale ones.
					GameSettings.Read();
					GameSettings.windowWidth = lastScreenWidth;
					GameSettings.windowHeight = lastScreenHeight;
					GameSettings.Write();
					SetCameraSize(Screen.height);
				}
			}
		}
	}

	/// <summary>
	/// Yielding a plain value resumes the coroutine on the next frame. The window is then moved
	/// back to the position saved before the resize.
	/// </summary>
	public IEnumerator DelayedWindowLocation(int x, int y) {
		yield return 30;
		windowUtil.SetWindowLocation(x, y);
	}
	void CheckSecretCodes() {	
	}
	/// <summary>
	/// Order matters here: the resize check runs first, and the exit key returns before any hover
	/// or click handling.
	/// </summary>
	void Update() {
		CheckForResolutionChange();
		CheckSecretCodes();
		if (InputManager.GetKeyDown("ExitGame") ) {
			Debug.Log("Key Exit");
			QuitGame();
			return;
		}
		// Hides the world machine popup when the pointer is on neither the sprite nor one of its
		// direct children.
		GameObject go = GetGameObjectUnderMouse();
		if (go == null
			|| (go != worldMachineSprite.gameObject && worldMachineSprite.transform != go.transform.parent)
		) {
			if (overWorldMachineSprite) {
				overWorldMachineSprite = false;
				NGUITools.SetActive(popupHelp, false);
			}
		}
		if (go == null
			|| (go != creditsSprite.gameObject && creditsSprite.transform != go.transform.parent)
		) {
			if (overCreditsSprite) {
				overCreditsSprite = false;
				NGUITools.SetActive(popupHelp, false);
			}
		}
		if (go != null) {
			// A sprite is highlighted when the hit object is the sprite itself or a direct child
			// of it.
			settingsSprite.highlight = (go == settingsSprite.gameObject || settingsSprite.transform == go.transform.parent);
			creditsSprite.highlight = (go == creditsSprite.gameObject || creditsSprite.transform == go.transform.parent);
			KCSprite.highlight = (go == KCSprite.gameObject || KCSprite.transform == go.transform.parent);
			worldMachineSprite.highlight = (go == worldMachineSprite.gameObject || worldMachineSprite.transform == go.transform.parent);
			exitGameSprite.highlight = (go == exitGameSprite.gameObject || exitGameSprite.transform == go.transform.parent);
			loadFileSprite.highlight = (go == loadFileSprite.gameObject || loadFileSprite.transform == go.transform.parent);
			if (!GameSettings.disablePopupMainMenu) { 
				// The popup is filled when the sprite itself is hit on any frame, or when a child
				// is hit before the popup is open. The NGUIFollower makes it track the sprite.
				if (go == worldMachineSprite.gameObject
					|| (worldMachineSprite.transform == go.transform.parent
						&& !overWorldMachineSprite)
					) {
					overWorldMachineSprite = true;
					NGUITools.SetActive(popupHelp, true);
					string helpText = "[ffffd0](D)ial (M)ap (D)evice.[ffffff]\nDial up the map of your nightmares.\nComplete and get online naming rights!";
					if (worldMachineSprite.GetComponent<MainMenuSpriteManager>().locked) {
						helpText += "\n[ff5050]To Access:\n[ff0000]Complete first 5 Arc Eternal missions.";
					}
					popupHelp.GetComponentInChildren<UILabel>().text = helpText;
					popupHelp.GetComponent<NGUIFollower>().target = worldMachineSprite.transform;
				} else if (go == creditsSprite.gameObject
					|| (creditsSprite.transform == go.transform.parent
						&& !overCreditsSprite)
					) {
					overCreditsSprite = true;
					NGUITools.SetActive(popupHelp, true);
					string helpText = null;
					if (creditsSprite.GetComponent<MainMenuSpriteManager>().locked) {
						helpText = "[ffffd0]Credits[ffffff]\nWhat could be so special about Credits\nthat they are locked?";
					} else {
						helpText = "[ffffd0]Credits[ffffff]\nExplore the dungeon...";	
					}
					if (creditsSprite.GetComponent<MainMenuSpriteManager>().locked) {
						helpText += "\n[ff5050]To Access:\n[ff0000]Complete first 10 Arc Eternal missions.";
					}
					popupHelp.GetComponentInChildren<UILabel>().text = helpText;
					popupHelp.GetComponent<NGUIFollower>().target = creditsSprite.transform;
				} 
			}
		} else {
			settingsSprite.highlight = false;
			creditsSprite.highlight = false;
			KCSprite.highlight = false;
			worldMachineSprite.highlight = false;
			exitGameSprite.highlight = false;
			loadFileSprite.highlight = false;
		}
		// Shows the update panel when the update reply arrives after Awake has run.
		if (newVersionAvailable && 
				updatePanel != null &&
				!updatePanel.active) {
			ShowUpdatePanel();
		}
		if (Input.GetMouseButtonDown(0)) {
			OnMyMouseDown();
		}
	}
	/// <summary>
	/// Chooses the popup text by the entry's GameObject name and adds a lock hint when that entry
	/// is locked. An unknown name still shows the popup, with empty text.
	/// </summary>
	public void OnMouseEnterEntryManager(EntryManager em) {
		string helpText = string.Empty;
		if (em.name == "ArcEternalEntrySprite") {
			helpText = "[ffffd0]Story Mode.[ffffff]\nPlay and complete missions to unlock\nother sectors.";
		} else if (em.name == "ProspectorZoneEntrySprite") {
			helpText = "[ffffd0]Many worlds... many Artifacts of Odin.[ffffff]\nPlay missions and collect as many\nArtifacts of Odin as you can.";
			if (prospectorZoneEntry.locked) {
				helpText += "\n[ff5050]To Access:\n[ff0000][ff0000]Unlock via Arc Eternal missions.";
			}
		} else if (em.name == "TormentedSpaceEntrySprite") {
			helpText = "[ffffd0]A vast and tormented region.[ffffff]\nFree as many systems as possible\nin these 'challenging' worlds.";
			if (tormentedSpaceEntry.locked) {
				helpText += "\n[ff5050]To Access:\n[ff0000]Unlock via Arc Eternal missions.";
			}
		} else if (em.name == "MySectorEntrySprite") {
			helpText = "[ffffd0]You are the supreme being.[ffffff]\nMake your own custom worlds and upload\nthem to DaltaDor.com.";
			if (projectsEntry.locked) {
				helpText += "\n[ff5050]To Access:\n[ff0000]Complete first 5 Arc Eternal missions.";
			}
		} else if (em.name == "AlphaEntrySprite") {
			helpText = "[ffffd0]Precursor worlds.[ffffff]\nBefore space as we know it was formed\nthese worlds were the pillars of reality.";
			if (alphaSectorEntry.locked) {
				helpText += "\n[ff5050]To Access:\n[ff0000]Complete All Arc Eternal missions.";
			}
		} else if (em.name == "ColonialSpaceEntrySprite") {
			helpText = "[ffffd0]Online Metaverse.[ffffff]\nBrowse and download the creations\nof other players.";
			if (colonialSpaceEntry.locked) {
				helpText += "\n[ff5050]To Access:\n[ff0000]Unlock via Arc Eternal missions.";
			}
		}
		NGUITools.SetActive(popupHelp, true);
		popupHelp.GetComponentInChildren<UILabel>().text = helpText;
		popupHelp.GetComponent<NGUIFollower>().target = em.transform;
	}
	public void OnMouseExitEntryManager(EntryManager em) {
		NGUITools.SetActive(popupHelp, false);
	}
	/// <summary>
	/// Clicks over an NGUI widget are ignored, so menu panels do not pass clicks through to the
	/// sprites.
	/// </summary>
	void OnMyMouseDown() {
		if (UICamera.hoveredObject != null) {
			return;
		}
		Vector3 loc = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		GameObject go = GetGameObjectUnderMouse();
		if (go != null) {
			if (go.name == "ArcEternalEntrySprite") {
				if (go.GetComponent<EntryManager>().locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					// Each sector entry sets SectorManager.ID before loading "Gal": Arc Eternal 1,
					// Prospector 100, Tormented 200, My Sector 999, Alpha 500 and Credits 5. The
					// first Arc Eternal entry goes to "Prelude" instead, and seenPrelude is saved
					// first so later entries go straight to "Gal".
					SectorManager.ID = 1;
					if (GameSettings.seenPrelude) {
						StartCoroutine(LoadLevel("Gal"));
					} else {
						GameSettings.seenPrelude = true;
						GameSettings.Write();
						StartCoroutine(LoadLevel("Prelude"));
					}
					AudioController.Play("EntryPointEnter");
				}
			} else if (go.name == "ProspectorZoneEntrySprite") {
				if (go.GetComponent<EntryManager>().locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					SectorManager.ID = 100;
					StartCoroutine(LoadLevel("Gal"));
					AudioController.Play("EntryPointEnter");
				}
			} else if (go.name == "TormentedSpaceEntrySprite") {
				if (go.GetComponent<EntryManager>().locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					SectorManager.ID = 200;
					StartCoroutine(LoadLevel("Gal"));
					AudioController.Play("EntryPointEnter");
				}
			} else if (go.name == "MySectorEntrySprite") {
				if (go.GetComponent<EntryManager>().locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					SectorManager.ID = 999;
					StartCoroutine(LoadLevel("Gal"));
					AudioController.Play("EntryPointEnter");
				}
			} else if (go.name == "AlphaEntrySprite") {
				if (go.GetComponent<EntryManager>().locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					SectorManager.ID = 500;
					StartCoroutine(LoadLevel("Gal"));
					AudioController.Play("EntryPointEnter");
				}
			} else if (go.name == "ColonialSpaceEntrySprite") {
				if (go.GetComponent<EntryManager>().locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					AudioController.Play("EntryPointEnter");
					colonialSpaceManager.Show(true);
				}
			} else if (go == loadFileSprite.gameObject
				|| loadFileSprite.transform == go.transform.parent
				) {
				if (loadFileSprite.locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					AudioController.Play("buttonClick");
					// CoverPanel is shown while the file browser is open. FileWindowClosed hides
					// it again one frame after the window closes.
					NGUITools.SetActive(UberFind.Find("UI Root (2D)", "CoverPanel"), true);
					string dir = GameSettings.lastLoadFileDir;
					if (dir == null || dir == string.Empty) {
						// Falls back to "devgames" under the base data folder. CreateDirectory
						// makes sure the folder exists before the browser opens it.
						dir = FileManager.GetBaseDataDir() + "devgames";
					}
					System.IO.Directory.CreateDirectory(dir);
					UniFileBrowser.use.SetPath(dir);
					UniFileBrowser.use.OpenFileWindow(OpenFile);
					UniFileBrowser.use.SendWindowCloseMessage(FileWindowClosed);
				}
			} else if (go == creditsSprite.gameObject
				|| creditsSprite.transform == go.transform.parent
				) {
				if (creditsSprite.locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					SectorManager.ID = 5;
					StartCoroutine(LoadLevel("Gal"));
					AudioController.Play("EntryPointEnter");
				}
			} else if (go == worldMachineSprite.gameObject
				|| worldMachineSprite.transform == go.transform.parent
				) {
				if (worldMachineSprite.locked) {
					AudioController.Play("EntryPointLocked");
				} else {
					AudioController.Play("buttonClick");
					worldMachineManager.Show();
				}
			} else if (go == settingsSprite.gameObject || settingsSprite.transform == go.transform.parent) {
				// Settings are read again so the panel shows the stored values.
				GameSettings.Read();
				UberFind.Find("UI Root (2D)", "SettingsPanel").SetActiveRecursively(true);
				InputManager.SetGUI();
			} else if (go == KCSprite.gameObject
				|| KCSprite.transform == go.transform.parent) {
				Application.OpenURL("http://daltador.com");
			} else if (go == exitGameSprite.gameObject
				|| exitGameSprite.transform == go.transform.parent
				) {
				QuitGame();
			}
		}
	}
	/// <summary>
	/// Application.Quit leads to OnApplicationQuit, which ends the process.
	/// </summary>
	void QuitGame() {
		Debug.Log("QuitGame");
		Application.Quit();
	}
	/// <summary>
	/// Returns null while either panel is open or the pointer is over an NGUI widget. Otherwise it
	/// returns the first hit, in array order, that has a collider.
	/// </summary>
	public GameObject GetGameObjectUnderMouse() {
		if (worldMachineManager.gameObject.active) {
			return null;
		}
		if (colonialSpaceManager.gameObject.active) {
			return null;
		}
		if (UICamera.hoveredObject != null) {
			return null;
		}
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] rhits = Physics.RaycastAll(ray);
		if (rhits.Length == 0) {
			return null;
		}
		foreach (RaycastHit rhit in rhits) {
			if (rhit.collider != null) {
				return rhit.collider.gameObject;
			}
		}
		return null;
	}
	/// <summary>
	/// Full screen always uses the desktop resolution, and the window size is used only to decide
	/// whether a change is needed. Windowed mode applies the stored size. No call is made when the
	/// size and mode already match.
	/// </summary>
	public static void SetFullScreen(bool fullScreen, int windowWidth, int windowHeight) {
		if (fullScreen) {
			if (Screen.width != windowWidth || Screen.height != windowHeight || !Screen.fullScreen) {
				Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
			}
		} else {
			if (Screen.width != windowWidth || Screen.height != windowHeight || Screen.fullScreen) {
				Screen.SetResolution(windowWidth, windowHeight, false);
			}
		}
	}
	/// <summary>
	/// Half the pixel height makes one world unit one pixel. The halving is integer division, so a
	/// height of 767 gives a size of 383.
	/// </summary>
	public static void SetCameraSize(int screenHeight) {
		Camera.main.orthographicSize = (screenHeight / 2) * 1f;
	}
	/// <summary>
	/// A null key, a failed CheckKey or an exception thrown by CheckKey all count as invalid. In
	/// that case the main camera is turned off and KeyEntry is loaded.
	/// </summary>
	bool ValidateKey() {
		bool validate = true;
		string key = FileManager.GetKey();
		if (key == null) {
			validate= false;
		}
		if (validate) {
			try {
				uint u;
				uint u2;
				validate = Encoder.CheckKey(key, out u, out u2);
			} catch (System.Exception) {
				validate = false;
			}
		}
		if (!validate) {
			if (Camera.main != null) {
				Camera.main.enabled = false;
			}
			Application.LoadLevel("KeyEntry");
			return false;
		}
		return true;
	}
	/// <summary>
	/// Fades all audio over 0.3 seconds and waits 0.35 seconds, so the fade ends before the scene
	/// changes.
	/// </summary>
	IEnumerator LoadLevel(string level) {
		AudioController.StopAll(0.3f);
		yield return new WaitForSeconds(0.35f);
		Application.LoadLevel(level);
	}
	/// <summary>
	/// Saves the chosen file's folder as the next start folder. An ID of -1 and a cleared GUID on
	/// any existing SystemManager come before GameSpace.Prep and the load of the Game scene.
	/// </summary>
	void OpenFile(string fileName) {
		GameSettings.lastLoadFileDir = System.IO.Path.GetDirectoryName(fileName);
		GameSettings.Write();
		SectorManager.ID = -1;
		if (SystemManager.instance != null) {
			SystemManager.instance.GUID = null;
		}
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, fileName, null, null, null, null);
		StartCoroutine(LoadLevel("Game"));
	}
	void FileWindowClosed() {
		StartCoroutine(DelayedCoverDismiss());
	}
	IEnumerator DelayedCoverDismiss() {
		yield return 1;
		NGUITools.SetActive(UberFind.Find("UI Root (2D)", "CoverPanel"), false);
	}
	/// <summary>
	/// Regaining focus resets the input axes, so keys held while the window was in the background
	/// do not stay active.
	/// </summary>
	public void OnApplicationFocus (bool focus){
		focused = focus;
		if (focus) {
			Input.ResetInputAxes();
		}
	}
	/// <summary>
	/// On the first quit request the quit is cancelled and the current process is killed. appQuit
	/// makes any repeated call return without doing this again.
	/// </summary>
	void OnApplicationQuit() {
		Debug.Log("OnApplicationQuit()");
		if (appQuit) {
			return;
		}
		appQuit = true;
		Application.CancelQuit();
		System.Diagnostics.Process.GetCurrentProcess().Kill();
	}
	public class DummyPolicy : ICertificatePolicy {
		/// <summary>
		/// Accepts a certificate only when the reported problem code is 0.
		/// </summary>
		public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem) {
			return certificateProblem == 0;
		}
	}
}
public class MessageDialogGUIHandlers : MonoBehaviour {
	/// <summary>
	/// Dispatches on the name of the last object NGUI hit: Next and Prev step currentMessage, and
	/// Skip hides the dialog.
	/// </summary>
	public void OnClick() {
		if (UICamera.lastHit.transform.name == "NextButton") {
			MessageDialogManager mdm = GetManager(UICamera.lastHit.transform);
			mdm.currentMessage++;
		} else if (UICamera.lastHit.transform.name == "PrevButton") {
			MessageDialogManager mdm = GetManager(UICamera.lastHit.transform);
			mdm.currentMessage--;
		} else if (UICamera.lastHit.transform.name == "SkipButton") {
			MessageDialogManager mdm = GetManager(UICamera.lastHit.transform);
			mdm.Hide ();
		}
	}
	/// <summary>
	/// Assumes each button is a direct child of the object that holds the MessageDialogManager.
	/// </summary>
	MessageDialogManager GetManager(Transform t) {
		return t.parent.GetComponent<MessageDialogManager>();
	}
}
