using UnityEngine;

/// <summary>
/// Receiver for the checkboxes of the visibility pane ("VisibilityPanel"). Each checkbox sends
/// its own message, which goes through the CommandCenter setter (the same as the keys), so the
/// choice is saved in the settings where the setter saves it. The static methods refresh the
/// checkboxes from the game and apply the saved choices when a game loads.
/// </summary>
public class VisibilityHandlers : MonoBehaviour
{
	/// <summary>
	/// Set while the pane is refreshed from the game, so the checkbox messages that refresh sends
	/// are not taken as the player's choices.
	/// </summary>
	private static bool refreshing = false;
	
	private static CommandCenter commandCenter
	{
		get
		{
			return GameSpace.instance.commandCenter;
		}
	}
	
	public void OnShowDGrowthCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowDigitalisGrowth(c);
		}
	}
	
	public void OnShowOpaqueACCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowOpaqueAC(c);
		}
	}
	
	public void OnShowCNInfoPanelsCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowCNInfoPanels(c);
		}
	}
	
	public void OnShowSoylentCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowSoylent(c);
		}
	}
	
	public void OnShowExplosionsCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowExplosions(c);
		}
	}
	
	public void OnShowMistCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowMist(c);
		}
	}
	
	public void OnShowAirUnitsCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowAirUnits(c);
		}
	}
	
	public void OnShowCreeperCheckbox(bool c)
	{
		if(!refreshing)
		{
			commandCenter.SetShowCreeper(c);
		}
	}
	
	/// <summary>
	/// Sets every checkbox of the pane to what the game shows now.
	/// </summary>
	public static void UpdateVisibilityPane()
	{
		GameSpace gs = GameSpace.instance;
		if(gs == null)
		{
			return;
		}
		refreshing = true;
		try
		{
			SetCheckbox("ShowDGrowthCheckbox", gs.digitalis.showGrowth);
			SetCheckbox("ShowOpaqueACCheckbox", !gs.creeperSimulation.transparentAC);
			SetCheckbox("ShowCNInfoPanelsCheckbox", gs.showCommandNodeInfoPanels);
			SetCheckbox("ShowSoylentCheckbox", gs.creeperSimulation.showPowerSections);
			SetCheckbox("ShowExplosionsCheckbox", gs.showExplosions);
			SetCheckbox("ShowMistCheckbox", gs.creeperSimulation.showMist);
			SetCheckbox("ShowAirUnitsCheckbox", gs.opaqueAirUnits);
			SetCheckbox("ShowCreeperCheckbox", gs.creeperSimulation.showCreeperSections);
		}
		finally
		{
			refreshing = false;
		}
	}
	
	private static void SetCheckbox(string name, bool value)
	{
		GameObject checkbox = UberFind.Find("VisibilityPanel", name);
		if(checkbox != null)
		{
			checkbox.GetComponent<UICheckbox>().isChecked = value;
		}
	}
	
	/// <summary>
	/// Applies the choices kept in the settings to the game just loaded (air units and creeper
	/// are not kept and stay as the game starts them).
	/// </summary>
	public static void ReadPersistedSettings()
	{
		GameSpace gs = GameSpace.instance;
		gs.digitalis.showGrowth = GameSettings.showDGrowth;
		gs.creeperSimulation.transparentAC = !GameSettings.showOpaqueAC;
		gs.showCommandNodeInfoPanels = GameSettings.showCNInfoPanels;
		gs.creeperSimulation.showPowerSections = GameSettings.showSoylent;
		gs.showExplosions = GameSettings.showExplosions;
		gs.creeperSimulation.showMist = GameSettings.showMist;
		UpdateVisibilityPane();
	}
}
