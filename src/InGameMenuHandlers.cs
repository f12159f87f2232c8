using System.Collections;
using UnityEngine;

/// <summary>
/// Receiver for the buttons of the in-game menu (GameSpace.menuPanel): resume, save to and load
/// from the slots, leave the world and quit the game; the menu's settings controls belong to
/// SettingsHandler. ReadFromSettings refreshes the menu from the settings and the save slots.
/// </summary>
public class InGameMenuHandlers : MonoBehaviour
{
	/// <summary>
	/// The save slots the menu offers; "0" is also the quick save slot. "auto" can only be
	/// loaded, it is written when the world is left.
	/// </summary>
	private static readonly string[] SAVE_SLOTS = new string[] {"0", "1", "2", "3"};
	private static readonly string[] LOAD_SLOTS = new string[] {"auto", "0", "1", "2", "3"};
	
	public void OnPress(bool isDown)
	{
		if(!isDown || UICamera.lastHit.transform == null || GameSpace.instance == null)
		{
			return;
		}
		string name = UICamera.lastHit.transform.name;
		if(name == "ResumeButton")
		{
			// The same as the menu button: closing the menu takes back the pause it added.
			GameSpace.instance.paused = false;
			GameSpace.instance.ShowMenu(false);
		}
		else if(name.StartsWith("SaveButton"))
		{
			GameSpace.instance.SaveMission(name.Substring("SaveButton".Length));
			ReadFromSettings();
		}
		else if(name.StartsWith("LoadButton"))
		{
			string slot = name.Substring("LoadButton".Length);
			if(GameSpace.instance.SlotWriteTime(slot) != null)
			{
				GameSpace.ReprepLoadSlot(slot);
				StartCoroutine(LoadLevel("Game"));
			}
		}
		else if(name == "ExitMissionButton")
		{
			GameSpace.instance.LeaveWorld(false);
		}
		else if(name == "ExitGameButton")
		{
			Application.Quit();
		}
		else
		{
			Debug.Log("Unknown: " + name);
		}
	}
	
	/// <summary>
	/// Audio fades over 0.3 seconds and the scene reloads just after, as for a quick load.
	/// </summary>
	private IEnumerator LoadLevel(string level)
	{
		AudioController.StopAll(0.3f);
		yield return new WaitForSeconds(0.35f);
		Application.LoadLevel(level);
	}
	
	/// <summary>
	/// Sets the menu's settings controls from the settings in memory and labels each slot button
	/// with the time its save was written ("Empty" when there is none); load buttons of empty
	/// slots are disabled.
	/// </summary>
	public static void ReadFromSettings()
	{
		GameSpace gs = GameSpace.instance;
		if(gs == null)
		{
			return;
		}
		
		foreach(string slot in SAVE_SLOTS)
		{
			SetSlotLabel("SaveButton" + slot, slot, gs.SlotWriteTime(slot), true);
		}
		foreach(string slot in LOAD_SLOTS)
		{
			string time = gs.SlotWriteTime(slot);
			SetSlotLabel("LoadButton" + slot, slot, time, time != null);
		}
		
		if(GameSettings.fullScreen)
		{
			SetCheckbox("MenuFullScreenCheckbox", true);
		}
		else
		{
			SetCheckbox("MenuWindowCheckbox", true);
		}
		SetCheckbox("VSyncWhenPossibleCheckbox", GameSettings.vsyncWhenPossible);
		SetSlider("SoundEffectsVolumeSlider", GameSettings.soundEffectsVolume);
		SetSlider("MusicVolumeSlider", GameSettings.musicVolume);
		SetCheckbox("SoundEffectsSporeAlarmCheckbox", GameSettings.sporeAlarm);
		SetCheckbox("SoundEffectsCNAlarmCheckbox", GameSettings.cnAlarm);
		SetCheckbox("DisablePopupMainMenuCheckbox", GameSettings.disablePopupMainMenu);
		SetCheckbox("NoCloseConfirmationCheckbox", GameSettings.noCloseConfirmation);
		SetCheckbox("NoUnpauseAfterConversationCheckbox", GameSettings.noUnpauseAfterConversation);
		SetCheckbox("NoPauseButtonCheckbox", GameSettings.noPauseButton);
		SetCheckbox("NoUpdateCheckCheckbox", !GameSettings.checkForUpdate);
		SetCheckbox("NoAutoSaveCheckbox", GameSettings.noAutoSave);
		SetCheckbox("NoSplashScreenCheckbox", GameSettings.skipSplash);
		SetCheckbox("NoTagsCheckbox", GameSettings.noTags);
		SetSlider("SliderCreeperRed", GameSettings.creeperRed);
		SetSlider("SliderCreeperGreen", GameSettings.creeperGreen);
		SetSlider("SliderCreeperBlue", GameSettings.creeperBlue);
		SetSlider("SliderACRed", GameSettings.acRed);
		SetSlider("SliderACGreen", GameSettings.acGreen);
		SetSlider("SliderACBlue", GameSettings.acBlue);
	}
	
	private static void SetSlotLabel(string buttonName, string slot, string time, bool enabled)
	{
		GameObject button = UberFind.Find("UI Root (2D)", buttonName);
		if(button == null)
		{
			return;
		}
		button.transform.Find("Label").GetComponent<UILabel>().text = "Slot " + slot + ": " + (time != null ? time : "Empty");
		button.GetComponent<UIButton>().isEnabled = enabled;
	}
	
	private static void SetCheckbox(string name, bool value)
	{
		GameObject go = UberFind.Find("UI Root (2D)", name);
		if(go != null)
		{
			go.GetComponent<UICheckbox>().isChecked = value;
		}
	}
	
	private static void SetSlider(string name, float value)
	{
		GameObject go = UberFind.Find("UI Root (2D)", name);
		if(go != null)
		{
			go.GetComponent<UISlider>().sliderValue = value;
		}
	}
}
