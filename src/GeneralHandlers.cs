/*
 * Handles HUD button presses during a mission by the name of the last hit object, changing
 * GameSpace state such as pause, menu, display mode and game speed. Presses are ignored while the
 * map editor GUI is showing. The static SetMuteButton and SetPauseButton bring the sound and the
 * mute, pause, pause-indicator and speed-button visuals in line with GameSettings and GameSpace.
 * They are therefore called after those values change.
 */
using UnityEngine;

public class GeneralHandlers : MonoBehaviour {

    /// <summary>
    /// Acts only on press-down with touch ID -1; releases and other touch IDs are ignored.
    /// </summary>
    public void OnPress(bool isDown) {
        if(GameSpace.instance.commandCenter.terraformCommandCenter.editMapGUI.showingGUI) {
            return;
        }
        if(isDown && UICamera.currentTouchID == -1) {
            if(UICamera.lastHit.transform.name == "CancelButton") {
                GameSpace.instance.commandCenter.OnCancelButtonDown();
                GameSpace.instance.userCancelAction = true;
            } else if(UICamera.lastHit.transform.name == "MenuButton") {
                // Both lines read menuPanel.active before ShowMenu changes it, so opening the menu
                // pauses the game and closing it unpauses.
                GameSpace.instance.paused = !GameSpace.instance.menuPanel.active;
                GameSpace.instance.ShowMenu(!GameSpace.instance.menuPanel.active);
            } else if(UICamera.lastHit.transform.name == "EditMapButton") {
                GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.EDITMAP;
            } else if(UICamera.lastHit.transform.name == "TerraModButton") {
                GameSpace.instance.commandCenter.OnTerraformButtonDown();
            } else if(UICamera.lastHit.transform.name == "ForgeButton") {
                GameSpace.instance.commandCenter.OnForgeButtonDown();
            } else if(UICamera.lastHit.transform.name == "PauseButton" || UICamera.lastHit.transform.name == "PauseIndicatorButton") {
                // Pauses when pauseCount is 0 and unpauses when it is 1; with any other count the
                // press leaves paused alone and only refreshes the visuals.
                if(GameSpace.instance.pauseCount == 0) {
                    GameSpace.instance.paused = true;
                } else if(GameSpace.instance.pauseCount == 1) {
                    GameSpace.instance.paused = false;
                }
                SetPauseButton();
            } else if(UICamera.lastHit.transform.name == "MuteButton") {
                // Flips and stores the setting, then SetMuteButton applies it to SoundManager and
                // to the button.
                GameSettings.mute = !GameSettings.mute;
                GameSettings.Write();
                SetMuteButton();
            } else if(UICamera.lastHit.transform.name == "1XButton") {
                // The speed buttons only set the multiplier; their labels are recoloured by
                // SetPauseButton.
                GameSpace.instance.speedMultiplier = 1;
            } else if(UICamera.lastHit.transform.name == "2XButton") {
                GameSpace.instance.speedMultiplier = 2;
            } else if(UICamera.lastHit.transform.name == "3XButton") {
                GameSpace.instance.speedMultiplier = 3;
            } else if(UICamera.lastHit.transform.name == "4XButton") {
                GameSpace.instance.speedMultiplier = 4;
            } else {
                Debug.Log("Unknown: "+UICamera.lastHit.transform.name);
            }
        }
    }

    /// <summary>
    /// Callback for a choice dialog: only button 0 leaves the world, passing false to LeaveWorld.
    /// </summary>
    private void LeaveMissionCallback(int button) {
        if(button == 0) {
            GameSpace.instance.LeaveWorld(false);
        }
    }

    private void OnSliderChange(float value) {
        if(GameSpace.instance.zoomControl) {
            // Maps the slider to zoom levels 16 down to 4, truncated toward zero: a value of 0
            // gives 16, 0.5 gives 10, and 1 gives 4.
            GameSpace.instance.SetZoom((int)(16-(value-0.00001)*12));
        }
    }

    /// <summary>
    /// Applies GameSettings.mute to all sounds, then updates the icon and the red or green label;
    /// if a lookup fails, the remaining updates are skipped and the exception is dropped.
    /// </summary>
    public static void SetMuteButton() {
        try {
            if(GameSettings.mute) {
                SoundManager.MuteAll();
            } else {
                SoundManager.UnmuteAll();
            }
            UISprite muteButtonIconSprite = UberFind.Find("UI Root (2D)", "MuteButton").transform.Find("Icon").GetComponent<UISlicedSprite>();
            UILabel muteButtonLabel = UberFind.Find("UI Root (2D)", "MuteButton").transform.Find("Label").GetComponent<UILabel>();
            muteButtonIconSprite.spriteName = GameSettings.mute ? "soundOffIcon" : "soundOnIcon";
            muteButtonLabel.text = GameSettings.mute ? "[ff0000]Sound Off" : "[00e000]Sound On";
        } catch(System.Exception e) {
            //doesn't matter since object always exists
        }
    }

    public static void SetPauseButton() {
        try {
            UISprite pauseButtonIconSprite = UberFind.Find("UI Root (2D)", "PauseButton").transform.Find("Icon").GetComponent<UISlicedSprite>();
            UILabel pauseButtonLabel = UberFind.Find("UI Root (2D)", "PauseButton").transform.Find("Label").GetComponent<UILabel>();
            pauseButtonIconSprite.spriteName = GameSpace.instance.paused ? "pauseIcon" : "playIcon";
            pauseButtonLabel.text = GameSpace.instance.paused ? "[ff0000]PAUSED" : "[00e000]FLOWING";

            GameObject pauseIndObj = UberFind.Find("UI Root (2D)", "PauseIndicatorButton");
            // The indicator is shown only while paused, and only when noPauseButton is off.
            if(!GameSettings.noPauseButton) {
                pauseIndObj.SetActiveRecursively(GameSpace.instance.paused);
            } else {
                pauseIndObj.SetActiveRecursively(false);
            }

            // The indicator's second line reads "Click or '<key text>'" when the Pause mapping has
            // a key or modifier, and plain "Click" when the mapping is missing or unset.
            InputManager.KeyMapping km = InputManager.GetKeyMapping("Pause");
            string pauseButtonKeyText;
            if(km != null) {
                if(km.primaryModifier != KeyCode.None || km.primaryKey != KeyCode.None) {
                    pauseButtonKeyText = "Click or '" + InputManager.GetKeyText(km.primaryModifier, km.primaryKey) + "'";
                } else {
                    pauseButtonKeyText = "Click";
                }
            } else {
                pauseButtonKeyText = "Click";
            }
            UILabel pauseIndLabel2 = pauseIndObj.transform.Find("PauseIndicatorButtonLabel2").GetComponent<UILabel>();
            pauseIndLabel2.text = pauseButtonKeyText;

            // Each speed label gets the green tag only when it matches speedMultiplier; at 3, for
            // example, only the 3X label reads "[00e000]3X" and the others are plain.
            string ts;
            if(GameSpace.instance.speedMultiplier == 1) {
                ts = "[00e000]"; //green
            } else {
                ts = string.Empty; //gray
            }
            UILabel speed1ButtonLabel = UberFind.Find("UI Root (2D)", "1XButton").transform.Find("Label").GetComponent<UILabel>();
            speed1ButtonLabel.text = ts + "1X";
            if(GameSpace.instance.speedMultiplier == 2) {
                ts = "[00e000]"; //green
            } else {
                ts = string.Empty; //gray
            }
            UILabel speed2ButtonLabel = UberFind.Find("UI Root (2D)", "2XButton").transform.Find("Label").GetComponent<UILabel>();
            speed2ButtonLabel.text = ts + "2X";

            if(GameSpace.instance.speedMultiplier == 3) {
                ts = "[00e000]"; //green
            } else {
                ts = string.Empty; //gray
            }
            UILabel speed3ButtonLabel = UberFind.Find("UI Root (2D)", "3XButton").transform.Find("Label").GetComponent<UILabel>();
            speed3ButtonLabel.text = ts + "3X";

            if(GameSpace.instance.speedMultiplier == 4) {
                ts = "[00e000]"; //green
            } else {
                ts = string.Empty; //gray
            }
            UILabel speed4ButtonLabel = UberFind.Find("UI Root (2D)", "4XButton").transform.Find("Label").GetComponent<UILabel>();
            speed4ButtonLabel.text = ts + "4X";
        } catch(System.Exception e) {
            //doesn't matter since object always exists
        }
    }
}
