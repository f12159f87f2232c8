/*
 * Loads saved settings into the options menu's widgets, writes widget values back to GameSettings
 * and applies video, color and sound changes. Awake finds every widget and fills it from
 * GameSettings. OnPress then handles the apply and restore buttons on press, and saves a volume
 * slider on release. SetFullScreen, SetCameraSize and DelayedCameraSize resize the screen and then
 * refit the orthographic camera using the zoom level that OnPress records. The color and volume
 * slider callbacks only update a preview swatch or SoundManager; the colors are stored only when
 * video settings are applied.
 */
using UnityEngine;
using System.Collections;

public class SettingsHandler : MonoBehaviour {
	/// <summary>
	/// Zoom captured from GameSpace in OnPress just before a resize, so SetCameraSize keeps the
	/// same zoom after the screen changes.
	/// </summary>
	private float zoomLevel;
	/// <summary>
	/// Name of the widget under the pointer at the last press, kept so the release branch of
	/// OnPress knows which slider was dragged.
	/// </summary>
	private string lastHit;
	private UISlider sliderCreeperRed;
	private UISlider sliderCreeperGreen;
	private UISlider sliderCreeperBlue;
	private UISlider sliderACRed;
	private UISlider sliderACGreen;
	private UISlider sliderACBlue;
	private UISprite creeperCurrentColor;
	private UISprite acCurrentColor;
	/// <summary>
	/// Each flag makes its volume callback ignore exactly its first call; neither flag is ever set
	/// back to true.
	/// </summary>
	private bool firstEffectsVolumeSliderChange = true;
	private bool firstMusicVolumeSliderChange = true;

	public void Awake ()
	{
		UICheckbox menuFullScreenCheckbox = UberFind.Find("UI Root (2D)", "MenuFullScreenCheckbox").GetComponent<UICheckbox>();
		UICheckbox menuWindowCheckbox = UberFind.Find("UI Root (2D)", "MenuWindowCheckbox").GetComponent<UICheckbox>();
		UIPopupList menuFullScreenResList = UberFind.Find("UI Root (2D)", "MenuFullScreenResList").GetComponent<UIPopupList>();
		UIPopupList menuWindowResList = UberFind.Find("UI Root (2D)", "MenuWindowResList").GetComponent<UIPopupList>();
		UICheckbox vSyncWhenPossibleCheckbox = UberFind.Find("UI Root (2D)", "VSyncWhenPossibleCheckbox").GetComponent<UICheckbox>();
		UISlider soundEffectsVolumeSlider = UberFind.Find("UI Root (2D)", "SoundEffectsVolumeSlider").GetComponent<UISlider>();
		UISlider musicVolumeSlider = UberFind.Find("UI Root (2D)", "MusicVolumeSlider").GetComponent<UISlider>();
		UICheckbox soundEffectsSporeAlarmCheckbox = UberFind.Find("UI Root (2D)", "SoundEffectsSporeAlarmCheckbox").GetComponent<UICheckbox>();
		UICheckbox soundEffectsCNAlarmCheckbox = UberFind.Find("UI Root (2D)", "SoundEffectsCNAlarmCheckbox").GetComponent<UICheckbox>();
		UICheckbox disablePopupMainMenuCheckbox = UberFind.Find("UI Root (2D)", "DisablePopupMainMenuCheckbox").GetComponent<UICheckbox>();
		UICheckbox noCloseConfirmationCheckbox = UberFind.Find("UI Root (2D)", "NoCloseConfirmationCheckbox").GetComponent<UICheckbox>();
		UICheckbox noUnpauseAfterConversationCheckbox = UberFind.Find("UI Root (2D)", "NoUnpauseAfterConversationCheckbox").GetComponent<UICheckbox>();
		UICheckbox noPauseButtonCheckbox = UberFind.Find("UI Root (2D)", "NoPauseButtonCheckbox").GetComponent<UICheckbox>();
		UICheckbox noUpdateCheckCheckbox = UberFind.Find("UI Root (2D)", "NoUpdateCheckCheckbox").GetComponent<UICheckbox>();
		UICheckbox noAutoSaveCheckbox = UberFind.Find("UI Root (2D)", "NoAutoSaveCheckbox").GetComponent<UICheckbox>();
		UICheckbox noSplashScreenCheckbox = UberFind.Find("UI Root (2D)", "NoSplashScreenCheckbox").GetComponent<UICheckbox>();
		UICheckbox noTagsCheckbox = UberFind.Find("UI Root (2D)", "NoTagsCheckbox").GetComponent<UICheckbox>();
		sliderCreeperRed = UberFind.Find("UI Root (2D)", "SliderCreeperRed").GetComponent<UISlider>();
		sliderCreeperGreen = UberFind.Find("UI Root (2D)", "SliderCreeperGreen").GetComponent<UISlider>();
		sliderCreeperBlue = UberFind.Find("UI Root (2D)", "SliderCreeperBlue").GetComponent<UISlider>();
		sliderACRed = UberFind.Find("UI Root (2D)", "SliderACRed").GetComponent<UISlider>();
		sliderACGreen = UberFind.Find("UI Root (2D)", "SliderACGreen").GetComponent<UISlider>();
		sliderACBlue = UberFind.Find("UI Root (2D)", "SliderACBlue").GetComponent<UISlider>();
		creeperCurrentColor = UberFind.Find("UI Root (2D)", "CreeperCurrentColor").GetComponent<UISprite>();
		acCurrentColor = UberFind.Find("UI Root (2D)", "ACCurrentColor").GetComponent<UISprite>();
		// Resolutions smaller than 800 in either dimension are dropped. For example, 1024x768 is
		// listed and 640x480 is skipped. Entries use the "WxH" form that OnPress later splits on
		// 'x'.
		Resolution[] res = Screen.resolutions;
		System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
		foreach (Resolution r in res) {
			if (r.width < 800 || r.height < 600) {
				continue;
			}
			items.Add(r.width + "x" + r.height);
		}
		menuFullScreenResList.items = items;
		// make sure previously saved settings are loaded
		GameSettings.Read();
		// With no saved full-screen resolution, the desktop's current resolution is stored and
		// written at once, so the popup list always has a value to select.
		if (GameSettings.fullScreenRes == null || GameSettings.fullScreenRes == string.Empty) {
			string fullScreenRes = Screen.currentResolution.width.ToString() + "x" + Screen.currentResolution.height.ToString();
			GameSettings.fullScreenRes = fullScreenRes;
			GameSettings.Write();
		}
		menuFullScreenResList.selection = GameSettings.fullScreenRes;
		// "Current" means "keep the stored window size"; OnPress only parses the window list when
		// something else is chosen.
		menuWindowResList.selection = "Current";
		menuFullScreenCheckbox.isChecked = GameSettings.fullScreen;
		menuWindowCheckbox.isChecked = !GameSettings.fullScreen;
		vSyncWhenPossibleCheckbox.isChecked = GameSettings.vsyncWhenPossible;
		soundEffectsVolumeSlider.sliderValue = GameSettings.soundEffectsVolume;
		musicVolumeSlider.sliderValue = GameSettings.musicVolume;
		soundEffectsSporeAlarmCheckbox.isChecked = GameSettings.sporeAlarm;
		soundEffectsCNAlarmCheckbox.isChecked = GameSettings.cnAlarm;
		disablePopupMainMenuCheckbox.isChecked = GameSettings.disablePopupMainMenu;
		noCloseConfirmationCheckbox.isChecked = GameSettings.noCloseConfirmation;
		noUnpauseAfterConversationCheckbox.isChecked = GameSettings.noUnpauseAfterConversation;
		noPauseButtonCheckbox.isChecked = GameSettings.noPauseButton;
		// The checkbox is the inverse of the stored flag: checked means checkForUpdate is false.
		noUpdateCheckCheckbox.isChecked = !GameSettings.checkForUpdate;
		noAutoSaveCheckbox.isChecked = GameSettings.noAutoSave;
		noSplashScreenCheckbox.isChecked = GameSettings.skipSplash;
		noTagsCheckbox.isChecked = GameSettings.noTags;
		sliderCreeperRed.sliderValue = GameSettings.creeperRed;
		sliderCreeperGreen.sliderValue = GameSettings.creeperGreen;
		sliderCreeperBlue.sliderValue = GameSettings.creeperBlue;
		sliderACRed.sliderValue = GameSettings.acRed;
		sliderACGreen.sliderValue = GameSettings.acGreen;
		sliderACBlue.sliderValue = GameSettings.acBlue;
	}

	public void OnPress(bool isDown)
	{
		if (isDown) {
			// The release branch below runs on a later call, so it relies on this name from the
			// matching press.
			lastHit = UICamera.lastHit.transform.name;
			
			// video settings
			if (lastHit == "MenuApplyVideoButton") {
				UICheckbox menuFullScreenCheckbox = GameObject.Find("MenuFullScreenCheckbox").GetComponent<UICheckbox>();
				UIPopupList menuFullScreenResList = GameObject.Find("MenuFullScreenResList").GetComponent<UIPopupList>();
				UIPopupList menuWindowResList = GameObject.Find("MenuWindowResList").GetComponent<UIPopupList>();
				UICheckbox vSyncWhenPossibleCheckbox = GameObject.Find("VSyncWhenPossibleCheckbox").GetComponent<UICheckbox>();
				// Fallback size used if the selection can't be parsed. For example, "1280x720"
				// splits into 1280 and 720, while a malformed string throws and is swallowed,
				// leaving 800x600 and the old fullScreenRes.
				int fullScreenWidth = 800;
				int fullScreenHeight = 600;
				// set fullscreen
				try {
					string res = menuFullScreenResList.selection;
					string[] resParts = res.Split (new char[] {'x'});
					fullScreenWidth = System.Int32.Parse(resParts[0]);
					fullScreenHeight = System.Int32.Parse(resParts[1]);
					GameSettings.fullScreenRes = res;
				} catch (System.Exception) { }
				// set window
				if (menuWindowResList.selection != "Current") {
					try {
						string res = menuWindowResList.selection;
						string[] resParts = res.Split (new char[] {'x'});
						int windowWidth = System.Int32.Parse(resParts[0]);
						int windowHeight = System.Int32.Parse(resParts[1]);
						GameSettings.windowWidth = windowWidth;
						GameSettings.windowHeight = windowHeight;
					} catch (System.Exception) { }
				}
				// Zoom must be read before SetFullScreen, because SetCameraSize multiplies by it.
				if (GameSpace.instance != null)
				{
					zoomLevel = GameSpace.instance.zoomLevel;
				}
				else
				{
					zoomLevel = 1.0f;
				}
				// set VSync
				GameSettings.vsyncWhenPossible = vSyncWhenPossibleCheckbox.isChecked;
				// apply video settings
				if (menuFullScreenCheckbox.isChecked) {
					SetFullScreen(true, fullScreenWidth, fullScreenHeight);
				} else {
					// Window mode uses the stored window size, which was updated just above only
					// if a size other than "Current" was picked.
					SetFullScreen(false, GameSettings.windowWidth, GameSettings.windowHeight);
				}
				if (GameSpace.instance != null)
				{
					// this is needed to keep from panning outside of the level when switching between window and fullscreen
					StartCoroutine (GameSpace.instance.DelayedEnsurePan());
				}
				// Color sliders are committed only through this Apply button; moving them alone
				// changes just the preview swatches.
				GameSettings.fullScreen = menuFullScreenCheckbox.isChecked;
				GameSettings.creeperRed = sliderCreeperRed.sliderValue;
				GameSettings.creeperGreen = sliderCreeperGreen.sliderValue;
				GameSettings.creeperBlue = sliderCreeperBlue.sliderValue;
				GameSettings.acRed = sliderACRed.sliderValue;
				GameSettings.acGreen = sliderACGreen.sliderValue;
				GameSettings.acBlue = sliderACBlue.sliderValue;
				if (GameSpace.instance != null)
				{
					GameSpace.instance.creeperSimulation.RefreshCreeperTexture(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue,
						GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
				}
				GameSettings.Write();
				// The window list goes back to "Current", so pressing Apply again does not
				// re-parse an old choice.
				menuWindowResList.selection = "Current";

			// misc settings
			} else if (lastHit == "MenuApplyMiscButton") {	
				GameSettings.disablePopupMainMenu = GameObject.Find("DisablePopupMainMenuCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noCloseConfirmation = GameObject.Find("NoCloseConfirmationCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noUnpauseAfterConversation = GameObject.Find("NoUnpauseAfterConversationCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noPauseButton = GameObject.Find("NoPauseButtonCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.checkForUpdate = !GameObject.Find("NoUpdateCheckCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noAutoSave = GameObject.Find("NoAutoSaveCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.skipSplash = GameObject.Find("NoSplashScreenCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.noTags = GameObject.Find("NoTagsCheckbox").GetComponent<UICheckbox>().isChecked;
				GameSettings.Write();
				// The pause indicator is hidden when the pause button is disabled; otherwise it is
				// shown only while the game is paused.
				GameObject pauseIndicatorButton = UberFind.Find("UI Root (2D)", "PauseIndicatorButton");
				if (pauseIndicatorButton != null) {
					if (GameSettings.noPauseButton) {
						pauseIndicatorButton.SetActiveRecursively(false);
					} else {
						pauseIndicatorButton.SetActiveRecursively(GameSpace.instance.paused);
					}
				}

			// creeper color restore
			} else if (lastHit == "RestoreCreeperColor") {
				// Restores the default creeper color, pushes it to the live texture when a game is
				// running, then moves the sliders to match. The antibody branch below does the
				// same for its own color.
				GameSettings.DefaultCreeperColor();
				if (GameSpace.instance != null)
				{
					GameSpace.instance.creeperSimulation.RefreshCreeperTexture(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue,
						GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
				}
				sliderCreeperRed.sliderValue = GameSettings.creeperRed;
				sliderCreeperGreen.sliderValue = GameSettings.creeperGreen;
				sliderCreeperBlue.sliderValue = GameSettings.creeperBlue;

			// antibody color restore
			} else if (lastHit == "RestoreACColor") {
				GameSettings.DefaultACColor();
				if (GameSpace.instance != null)
				{
					GameSpace.instance.creeperSimulation.RefreshCreeperTexture(GameSettings.creeperRed, GameSettings.creeperGreen, GameSettings.creeperBlue,
						GameSettings.acRed, GameSettings.acGreen, GameSettings.acBlue);
				}
				sliderACRed.sliderValue = GameSettings.acRed;
				sliderACGreen.sliderValue = GameSettings.acGreen;
				sliderACBlue.sliderValue = GameSettings.acBlue;
			}

		} else {

			// On release only, the volume slider that was pressed is read and saved. This writes
			// once per drag rather than on every change.
			if ((lastHit != null) && (lastHit == "SoundEffectsVolumeSlider")) {
				GameSettings.soundEffectsVolume = GameObject.Find("SoundEffectsVolumeSlider").GetComponent<UISlider>().sliderValue;
				GameSettings.Write();
			} else if ((lastHit != null) && (lastHit == "MusicVolumeSlider")) {
				GameSettings.musicVolume = GameObject.Find("MusicVolumeSlider").GetComponent<UISlider>().sliderValue;
				GameSettings.Write();
			}

		}
	}

	/// <summary>
	/// Does nothing when the size and mode already match. For example, asking for 1920x1080 full
	/// screen while already in 1920x1080 full screen leaves the screen, the vsync setting and the
	/// camera untouched.
	/// </summary>
	private void SetFullScreen(bool fullScreen, int w, int h) {
		if (fullScreen) {
			if (Screen.width != w || Screen.height != h || !Screen.fullScreen) {
				Screen.SetResolution(w, h, true);
				if (GameSettings.vsyncWhenPossible) {
					QualitySettings.vSyncCount = 1;
				} else {
					QualitySettings.vSyncCount = 0;					
				}
				// The camera is sized now from the desktop resolution and again one frame later,
				// because Unity does not switch resolution immediately and Screen.height can still
				// hold the old size.
				SetCameraSize(Screen.currentResolution.height);
				StartCoroutine (DelayedCameraSize());
			}
		} else {
			if (Screen.width != w || Screen.height != h || Screen.fullScreen) {
				Screen.SetResolution(w, h, false);
				if (GameSettings.vsyncWhenPossible) {
					QualitySettings.vSyncCount = 1;
				} else {
					QualitySettings.vSyncCount = 0;					
				}
			 	StartCoroutine(DelayedCameraSize());
			}
		}
	}

	public IEnumerator DelayedCameraSize()
	{
		// Waits one frame so that Screen.height reports the new resolution.
		yield return 0;
		SetCameraSize(Screen.height);
	}
	private void SetCameraSize(int screenHeight)
	{
		// The height is halved with integer division before scaling, so an odd height rounds down.
		// For example, a height of 767 at zoom 1.0 gives 383, and 1080 at zoom 0.5 gives 270. An
		// orthographic size of half the pixel height gives one world unit per pixel at zoom 1.
		Camera.main.orthographicSize = screenHeight / 2 * zoomLevel;
	}

	public void OnSoundEffectsVolumeSliderChange(float val) {
		// The first call is skipped; only later slider changes reach SoundManager. Saving to
		// GameSettings happens in OnPress on release.
		if (firstEffectsVolumeSliderChange) {
			firstEffectsVolumeSliderChange = false;
		} else {
			SoundManager.SetEffectsVolume(val);
		}
	}

	public void OnMusicVolumeSliderChange(float val) {
		if (firstMusicVolumeSliderChange) {
			firstMusicVolumeSliderChange = false;
		} else {
			SoundManager.SetMusicVolume(val);
		}
	}

	public void OnSoundEffectsSporeAlarmCheckbox(bool check) {
		// Alarm checkboxes are saved as soon as they change, with no Apply button involved.
		GameSettings.sporeAlarm = check;	
		GameSettings.Write();
	}

	public void OnSoundEffectsCNAlarmCheckbox(bool check) {
		GameSettings.cnAlarm = check;	
		GameSettings.Write();
	}

	private void SetCurrentCreeperColor() {
		// The check on the red slider covers calls made before Awake has assigned the sliders.
		// Slider values (0 to 1) become the RGB channels of an opaque preview color.
		if (sliderCreeperRed != null) {
			creeperCurrentColor.color = new Color(sliderCreeperRed.sliderValue, sliderCreeperGreen.sliderValue, sliderCreeperBlue.sliderValue);
		}
	}

	private void SetCurrentACColor() {
		if (sliderACRed != null) {
			acCurrentColor.color = new Color(sliderACRed.sliderValue, sliderACGreen.sliderValue, sliderACBlue.sliderValue);
		}
	}

	public void OnSliderCreeperRedChange(float val) {
		SetCurrentCreeperColor();		
	}

	public void OnSliderCreeperGreenChange(float val) {
		SetCurrentCreeperColor();		
	}

	public void OnSliderCreeperBlueChange(float val) {
		SetCurrentCreeperColor();		
	}

	public void OnSliderACRedChange(float val) {
		SetCurrentACColor();		
	}

	public void OnSliderACGreenChange(float val) {
		SetCurrentACColor();		
	}

	public void OnSliderACBlueChange(float val) {
		SetCurrentACColor();		
	}
	
}
