using UnityEngine;

/// <summary>
/// Receiver for the buttons of the build panel (build buttons, tabs, orbital weapons) and of the
/// unit panel (destroy, deactivate, disarm, stop resupply, recall, Numen tech and discharge):
/// a press is dispatched on the name of the object hit. The static methods refresh the panels'
/// labels from the unit limits and the game state.
/// </summary>
public class BuildHandlers : MonoBehaviour
{
	/// <summary>
	/// Build button names with the UnitSettings entry that limits them.
	/// </summary>
	private static readonly string[,] BUILD_BUTTONS = new string[,] {
		{"BuildButtonCollector", UnitSettings.UNIT_COLLECTOR},
		{"BuildButtonRelay", UnitSettings.UNIT_RELAY},
		{"BuildButtonReactor", UnitSettings.UNIT_REACTOR},
		{"BuildButtonShield", UnitSettings.UNIT_SHIELD},
		{"BuildButtonOreMine", UnitSettings.UNIT_OREMINE},
		{"BuildButtonSiphon", UnitSettings.UNIT_SIPHON},
		{"BuildButtonTerp", UnitSettings.UNIT_TERP},
		{"BuildButtonGuppy", UnitSettings.UNIT_GUPPYPAD},
		{"BuildButtonCannon", UnitSettings.UNIT_PULSECANNON},
		{"BuildButtonMortar", UnitSettings.UNIT_MORTAR},
		{"BuildButtonStrafer", UnitSettings.UNIT_STRAFERPAD},
		{"BuildButtonBomber", UnitSettings.UNIT_BOMBERPAD},
		{"BuildButtonNullifier", UnitSettings.UNIT_NULLIFIER},
		{"BuildButtonSprayer", UnitSettings.UNIT_SPRAYER},
		{"BuildButtonBeam", UnitSettings.UNIT_BEAM},
		{"BuildButtonSniper", UnitSettings.UNIT_SNIPER},
		{"BuildButtonNumen", UnitSettings.UNIT_NUMEN},
		{"BuildButtonBertha", UnitSettings.UNIT_BERTHA},
		{"BuildButtonThor", UnitSettings.UNIT_THOR}
	};
	
	public void OnPress(bool isDown)
	{
		if(!isDown || UICamera.lastHit.transform == null || GameSpace.instance == null)
		{
			return;
		}
		CommandCenter cc = GameSpace.instance.commandCenter;
		string name = UICamera.lastHit.transform.name;
		switch(name)
		{
		case "BuildButtonCollector": cc.OnBuildButtonCollectorDown(); break;
		case "BuildButtonRelay": cc.OnBuildButtonRelayDown(); break;
		case "BuildButtonReactor": cc.OnBuildButtonReactorDown(); break;
		case "BuildButtonShield": cc.OnBuildButtonShieldDown(); break;
		case "BuildButtonOreMine": cc.OnBuildButtonOreMineDown(); break;
		case "BuildButtonSiphon": cc.OnBuildButtonSiphonDown(); break;
		case "BuildButtonTerp": cc.OnBuildButtonTerpDown(); break;
		case "BuildButtonGuppy": cc.OnBuildButtonGuppyDown(); break;
		case "BuildButtonCannon": cc.OnBuildButtonCannonDown(); break;
		case "BuildButtonMortar": cc.OnBuildButtonMortarDown(); break;
		case "BuildButtonStrafer": cc.OnBuildButtonStraferDown(); break;
		case "BuildButtonBomber": cc.OnBuildButtonBomberDown(); break;
		case "BuildButtonNullifier": cc.OnBuildButtonNullifierDown(); break;
		case "BuildButtonSprayer": cc.OnBuildButtonSprayerDown(); break;
		case "BuildButtonBeam": cc.OnBuildButtonBeamDown(); break;
		case "BuildButtonSniper": cc.OnBuildButtonSniperDown(); break;
		case "BuildButtonNumen": cc.OnBuildButtonNumenDown(); break;
		case "BuildButtonBertha": cc.OnBuildButtonBerthaDown(); break;
		case "BuildButtonThor": cc.OnBuildButtonThorDown(); break;
		case "InfrastructureButton": cc.OnInfrastructureButton(); break;
		case "WeaponsButton": cc.OnWeaponsButton(); break;
		case "TitansButton": cc.OnTitansButton(); break;
		case "OrbitalButton": cc.OnOrbitalButton(); break;
		case "UnitDestroyButton": cc.OnDestroyButtonDown(); break;
		case "UnitDeactivateButton": cc.DeactivateSelectedUnits(); break;
		case "UnitDisarmButton": cc.DisarmSelectedUnits(); break;
		case "UnitStopResupplyButton": cc.StopResupplySelectedUnits(); break;
		case "CNRecallButton": GameSpace.instance.RecallSelectedCommandNodes(); break;
		case "TechPacketSpeedButton": cc.OnTechPacketSpeedButtonDown(); break;
		case "TechEnergyStorageButton": cc.OnTechEnergyStorageButtonDown(); break;
		case "TechACStorageButton": cc.OnTechACStorageButtonDown(); break;
		case "TechEnergyEfficiencyButton": cc.OnTechEnergyEfficiencyButtonDown(); break;
		case "TechOreEfficiencyButton": cc.OnTechOreEfficiencyButtonDown(); break;
		case "TechBuildSpeedButton": cc.OnTechBuildSpeedButtonDown(); break;
		case "TechFireRateButton": cc.OnTechFireRateButtonDown(); break;
		case "TechFireRangeButton": cc.OnTechFireRangeButtonDown(); break;
		case "TechMoveSpeedButton": cc.OnTechMoveSpeedButtonDown(); break;
		case "DischargeButton": cc.OnDischargeButtonDown(); break;
		default: Debug.Log("Unknown: " + name); break;
		}
	}
	
	/// <summary>
	/// Each build button's "Count" label shows how many more of its unit may be built, or nothing
	/// when the map sets no limit (-1). A button whose unit is forbidden (limit 0) or used up is
	/// disabled.
	/// </summary>
	public static void UpdateBuildLabels()
	{
		for(int i = 0; i < BUILD_BUTTONS.GetLength(0); i++)
		{
			GameObject button = UberFind.Find("BuildPanelAnchor", BUILD_BUTTONS[i, 0]);
			if(button == null)
			{
				continue;
			}
			string unit = BUILD_BUTTONS[i, 1];
			int limit = UnitSettings.GetUnitLimit(unit);
			string count = string.Empty;
			bool enabled;
			if(limit < 0)
			{
				enabled = true;
			}
			else if(limit == 0)
			{
				enabled = false;
			}
			else
			{
				int remaining = UnitSettings.GetRemainingCount(unit);
				count = remaining.ToString();
				enabled = remaining > 0;
			}
			button.GetComponent<UIButton>().isEnabled = enabled;
			Transform countLabel = button.transform.Find("Count");
			if(countLabel != null)
			{
				countLabel.GetComponent<UILabel>().text = count;
			}
		}
	}
	
	/// <summary>
	/// The orbital weapon buttons show how many shots of their kind the collected artifacts give
	/// and are enabled only while at least one is left (covered otherwise).
	/// </summary>
	public static void UpdateOrbitalGUI()
	{
		if(GameSpace.instance == null)
		{
			return;
		}
		SetWeaponButton("WeaponFreezeFireButton", GameSpace.instance.prospectorArtifactType0Count);
		SetWeaponButton("WeaponMassFireButton", GameSpace.instance.prospectorArtifactType1Count);
		SetWeaponButton("WeaponConvertFireButton", GameSpace.instance.prospectorArtifactType2Count);
	}
	
	private static void SetWeaponButton(string buttonName, int count)
	{
		GameObject button = UberFind.Find("BuildPanelAnchor", buttonName);
		if(button == null)
		{
			return;
		}
		button.GetComponent<CoveredUIButton>().isEnabled = count > 0;
		button.transform.Find("Count").GetComponent<UILabel>().text = count.ToString();
	}
	
	/// <summary>
	/// The tech buttons live on the Numen's panel, which the Numen refreshes itself.
	/// </summary>
	public static void UpdateTechLabels()
	{
		if(GameSpace.instance != null && GameSpace.instance.numen != null)
		{
			GameSpace.instance.numen.RefreshPanel();
		}
	}
}
