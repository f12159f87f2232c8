/*
 * Turns keyboard and mouse input into game actions: selecting units, placing buildings, ordering
 * moves and flights, firing orbital weapons, panning the map and toggling display options, while
 * keeping the unit panel and cursor readouts up to date. HandleInteraction is the public entry
 * point and is called repeatedly by its owner. It runs HandleGlobalInteraction first, then hands
 * control to the terraform helper, the terramod helper or HandleGameInteraction depending on
 * GameSpace's display mode. Selection lives on each UnitManager's selected flag, so most
 * operations rescan every object tagged "UnitTag" instead of keeping a list. A press and its
 * release are paired through mouseWasDown, dragMode and flyingUnitsMode, so what the press did
 * decides whether the release places a building, closes a drag box or sets a flight destination.
 * Awake must run before Start, and Start before any input handling, because Start caches the UI
 * references and builds the selection box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CommandCenter : MonoBehaviour {
	
	/// <summary>
	/// Time.time of the last left press that was not itself a double click; -1 means none yet.
	/// Together with lastGameSpaceX and lastGameSpaceY it lets OnMyMouseDown treat a second press
	/// on the same cell within 0.3 s as a double click.
	/// </summary>
	private float doubleClickStart = -1.0f;
	private int lastGameSpaceX = -1;
	private int lastGameSpaceY = -1;
	
	/// <summary>
	/// Cell last sent to OnMouseMoveGameSpaceCell by the hover path. (-1,-1) means none, so the
	/// next in-bounds cell under the cursor always differs and is processed.
	/// </summary>
	private Vector2 lastMouseMoveGameSpaceCoords = new Vector2(-1, -1);
	
	/// <summary>
	/// Last totemEnergy seen by RefreshNumenPanel; -1 means nothing seen yet, so the first call
	/// with a numen present refreshes the panel.
	/// </summary>
	private int lastTotemEnergy = -1;
	
	/// <summary>
	/// Counts HandleInteraction calls. HandleGlobalInteraction refreshes the height and time
	/// readouts only when this is a multiple of 6, so they update on one call in six.
	/// </summary>
	private int updateCount = 0;
	
	/// <summary>
	/// Helpers for the EDITMAP and TERRAMOD display modes. Awake replaces whatever was assigned in
	/// the inspector with new instances.
	/// </summary>
	public TerraformCommandCenter terraformCommandCenter;
	public TerraModCommandCenter terraModCommandCenter;
	
	/// <summary>
	/// HUD widgets looked up in Start under "UI Root (2D)" and written by HandleGlobalInteraction
	/// while the cursor is over the map.
	/// </summary>
	private UILabel creeperHeightDisplay;
	private UIFilledSprite terrainHeightBar;
	private UIFilledSprite terrainHeightBar2;
	private UIFilledSprite creeperHeightBar;
	private UILabel gameTimeDisplay;
	
	/// <summary>
	/// When true, the left, right and middle press handlers and the right and middle release
	/// handlers return at once. OnMyMouseUp has no such check, but it only acts after an accepted
	/// press has set mouseWasDown.
	/// </summary>
	public bool mouseDisabled = false;
	
	
	
	/// <summary>
	/// Panels whose colliders IsOverMenu raycasts against to decide whether the cursor is over the
	/// interface rather than the map.
	/// </summary>
	private GameObject buildPanel;
	private GameObject generalPanel;
	private GameObject unitPanel;
	private GameObject menuPanel;
	private GameObject terraModPanel;
	
	/// <summary>
	/// Five-point closed rectangle drawn while dragging. Its active flag mirrors dragMode through
	/// the property setter.
	/// </summary>
	private VectorLine selectionBox;
	
	/// <summary>
	/// State of the "MultiSelect" binding, sampled only when alternateControlMode is off. While
	/// held, clicks add to or toggle the selection instead of replacing it, and hover previews are
	/// suspended.
	/// </summary>
	private bool multiSelectKey = false;
	private bool multiSelectKeyDown = false;
	private bool multiSelectKeyUp = false;
	
	/// <summary>
	/// cancelButtonDown is set by OnCancelButtonDown and cleared at the end of
	/// HandleGameInteraction. A cancel earlier in the same frame therefore blocks MoveSelectedUnits
	/// in the mouse handlers that run later in that frame.
	/// </summary>
	private bool cancelKeyDown = false;
	private bool cancelButtonDown = false;
	
	private bool buildCN1ButtonDown = false;
	private bool buildCN2ButtonDown = false;
	private bool buildCN3ButtonDown = false;
	
	/// <summary>
	/// State of the "FormationMove" binding. While it is held, move previews keep the selected
	/// units' offsets from each other instead of sending all of them to the cursor cell.
	/// </summary>
	private bool keyGPressed = false;
	private bool keyGDown = false;
	private bool keyGUp = false;
	
	/// <summary>
	/// Command node slot (0, 1 or 2) chosen by the last command node button. OnMyMouseUp reads it
	/// when a "CommandNode" placement completes.
	/// </summary>
	private int commandNodeNumber = 0;
	
	/// <summary>
	/// Marker instantiated in Awake and kept hidden until orbital fire mode is on and the cursor
	/// moves to a cell.
	/// </summary>
	private GameObject orbitalWeaponTargetIndicator;
	
	/// <summary>
	/// 0 means orbital fire is off; OnMyMouseDown passes any other value to FireOrbitalWeapon.
	/// Setting 0 hides the target marker. The setter dereferences the marker, so it must not be
	/// assigned before Awake has run.
	/// </summary>
	public int orbitalFireMode {
		get { return _orbitalFireMode; }
		set {
			_orbitalFireMode = value;
			if (_orbitalFireMode == 0 && orbitalWeaponTargetIndicator.GetComponent<Renderer>().enabled) {
				orbitalWeaponTargetIndicator.GetComponent<Renderer>().enabled = false;
			}
		}
	}
	
	private int _orbitalFireMode = 0;
	
	private int _selectedUnitCount = 0;
	
	/// <summary>
	/// The setter drives the display mode from the selection size unless the console is in ORBITAL
	/// mode. A count above 0 switches to UNIT and rebuilds the unit panel through UnitsSelected. A
	/// count of 0 switches to BUILD and blanks the unit title; the title is blanked even in ORBITAL
	/// mode.
	/// </summary>
	public int selectedUnitCount {
		get { return _selectedUnitCount; }
		set {
			_selectedUnitCount = value;
			if (_selectedUnitCount > 0) {
				if (GameSpace.instance.displayMode != GameSpace.DISPLAY_MODE.ORBITAL) {
					GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.UNIT;
					UnitsSelected();
				}
			}
			else {
				if (GameSpace.instance.displayMode != GameSpace.DISPLAY_MODE.ORBITAL) {
					GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
				}
				GameObject unitTitleNGUIGO = UberFind.Find("UnitPanelAnchor", "UnitTitle");
				unitTitleNGUIGO.GetComponent<UILabel>().text = string.Empty;
			}
		}
	}
	
	/// <summary>
	/// dragStart is the world point where a box drag began. flyingUnitsMode is set when
	/// MoveSelectedUnits gave a landing pad or Thor its start point, so the next click or release
	/// sets the destination instead.
	/// </summary>
	private Vector3 dragStart;
	private bool _dragMode = false;
	private bool flyingUnitsMode = false;

	/// <summary>
	/// Shows or hides the selection box along with the flag, so it needs the box built in Start.
	/// </summary>
	public bool dragMode {
		get { return _dragMode; }
		set {
			_dragMode = value;
			selectionBox.active = _dragMode;
		}
	}

	private Camera mainCamera;
	
	/// <summary>
	/// True while the selection holds a LandingPadManager or SupplyDroneLandingPadManager.
	/// NonSerialized keeps Unity from saving the value with the component.
	/// </summary>
	[System.NonSerialized]
	public bool aeTowerAffectUnitsAreSelected = false;

	/// <summary>
	/// Rebuilt by UnitsSelected and read by HandleUnitTitle; null until the first selection.
	/// </summary>
	private List<UnitManager> selectedUnits;
	
	/// <summary>
	/// Camera that renders the NGUI panels, found on first use in IsOverMenu from the build panel's
	/// layer.
	/// </summary>
	private Camera uiCam;
	
	private UILabel unitTitle;
	
	/// <summary>
	/// Display mode at the end of the previous HandleInteraction, used to detect entering and
	/// leaving EDITMAP.
	/// </summary>
	GameSpace.DISPLAY_MODE lastDisplayMode;
	
	private GameObject infoPanel;
	
	/// <summary>
	/// Build tab transforms, looked up on first use by the context-sensitive hotkeys. The shown tab
	/// sits at x 95 and hidden tabs at x -10000, so x &gt; -1 identifies the visible one.
	/// </summary>
	private Transform infrastructureTabTransform;
	private Transform weaponsTabTransform;
	private Transform titansTabTransform;
	private Transform orbitalTabTransform;
	
	/// <summary>
	/// Unity immediate-mode GUI callback, forwarded to the terraform helper only while editing the
	/// map.
	/// </summary>
	public void OnGUI() {
		if (GameSpace.instance != null && GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP) {
			terraformCommandCenter.OnGUI();
		}
	}
	
	/// <summary>
	/// Builds the mode helpers and the orbital target marker before Start. The marker is placed at
	/// z -0.01 and hidden until orbital fire needs it.
	/// </summary>
	void Awake() {
		terraformCommandCenter = new TerraformCommandCenter();
		terraModCommandCenter = new TerraModCommandCenter();
		orbitalWeaponTargetIndicator = (GameObject)Instantiate(
			Resources.Load("TargetIndicator")
			, new Vector3(0.0f, 0.0f, -0.01f)
			, Quaternion.identity
			);
		orbitalWeaponTargetIndicator.GetComponent<Renderer>().enabled = false;
	}

	/// <summary>
	/// Caches the camera, HUD widgets and panels by parent and child name. Any missing object makes
	/// the GetComponent calls throw, so this needs the full UI hierarchy to be loaded.
	/// </summary>
	void Start() {
		mainCamera = Camera.main;
		
		creeperHeightDisplay = UberFind.Find("UI Root (2D)", "CreeperHeightDisplay").GetComponent<UILabel>();
		terrainHeightBar = UberFind.Find("UI Root (2D)", "TerrainHeightBar").GetComponent<UIFilledSprite>();
		terrainHeightBar2 = UberFind.Find("UI Root (2D)", "TerrainHeightBar2").GetComponent<UIFilledSprite>();
		creeperHeightBar = UberFind.Find("UI Root (2D)", "CreeperHeightBar").GetComponent<UIFilledSprite>();
		gameTimeDisplay = UberFind.Find("UI Root (2D)", "GameTimeDisplay").GetComponent<UILabel>();
		
		buildPanel = UberFind.Find("UI Root (2D)", "BuildPanel");
		generalPanel = UberFind.Find("UI Root (2D)", "GeneralPanel");
		unitPanel = UberFind.Find("UI Root (2D)", "UnitPanel");
		menuPanel = UberFind.Find("UI Root (2D)", "MenuPanel");
		terraModPanel = UberFind.Find("UI Root (2D)", "TerraModPanel");

        GameObject unitTitleNGUIGO = UberFind.Find("UnitPanelAnchor", "UnitTitle");
		unitTitle = unitTitleNGUIGO.GetComponent<UILabel>();

		// Five points so the last can repeat the first and close the rectangle.
		// HandleGameInteraction writes the real corners on every drag frame.
		Vector3[] dummies = new Vector3[5];
		selectionBox = new VectorLine("SelectionBox", dummies, Color.white, GameSpace.instance.vectorLineMaterial, 2.0f, LineType.Continuous, Joins.Weld);
		selectionBox.active = false;
	}
	
	/// <summary>
	/// Rebuilds the unit panel for the current selection. The scan collects the selected units,
	/// takes the first one's exact type as selType, and sets diffUnits if any later unit has
	/// another type. All type-specific sub-panels are then parked off screen and the shared buttons
	/// laid out for selType. When every selected unit shares one type, one sub-panel is brought in
	/// at x 110 and its checkboxes are filled from the units.
	/// </summary>
	public void UnitsSelected() {
		aeTowerAffectUnitsAreSelected = false;
		
		GameObject[] sprites = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		Type selType = null;
		bool allMortars = false;
		bool diffUnits = false;
		selectedUnits = new List<UnitManager>();
		// The first selected unit in the array returned by FindGameObjectsWithTag decides selType
		// and allMortars.
		foreach(GameObject s in sprites) {
			um = s.GetComponent<UnitManager>();
			if (um != null) {
				if (um.selected) {
					selectedUnits.Add(um);
					// allMortars depends only on that first unit. For example, a sprayer followed
					// by a pulse cannon gives true, and the resupply button is shown for both.
					if (selType == null) {
						selType = um.GetType();
						
						if (
							um.CAN_REQUEST_AMMO
							|| um is BomberDroneLandingPadManager
							|| um is SprayerManager
							) {
							allMortars = true;
						}
					}
					// Exact type comparison, so a subclass and its base class count as different
					// units and suppress the type-specific panel.
					if (um.GetType() != selType ) {
						diffUnits = true;
					}
					
					if (um is LandingPadManager || um is SupplyDroneLandingPadManager) {
						aeTowerAffectUnitsAreSelected = true;
					}
				}
			}
		}
		
		// The title is refreshed before the panels are laid out; HandleGameInteraction also
		// refreshes it on each of its calls so the numbers stay live.
		HandleUnitTitle();
		
		// Panels are hidden by moving them to x -10000 rather than deactivating them, so their
		// objects stay findable by name.
		UberFind.Find("UnitPanelAnchor", "BerthaPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "SupplyDroneLandingPadPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "CommandNodePanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "LandingPadPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "PulseCannonPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "MortarPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "SprayerPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "TechPodPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "NumenPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "TotemPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "SiphonPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "ThorPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		UberFind.Find("UnitPanelAnchor", "TerraPodPanel").transform.localPosition = new Vector3(-10000f, 0, 0);
		
		GameObject destroyButton = UberFind.Find("UnitPanelAnchor", "UnitDestroyButton");
		GameObject deactivateButton = UberFind.Find("UnitPanelAnchor", "UnitDeactivateButton");
		GameObject disarmButton = UberFind.Find("UnitPanelAnchor", "UnitDisarmButton");
		GameObject stopResupplyButton = UberFind.Find("UnitPanelAnchor", "UnitStopResupplyButton");
		
		// The resupply button is placed first and may be hidden again by the command node branch
		// below.
		if (allMortars) {
			stopResupplyButton.transform.localPosition = new Vector3(55, 36, 0);
		}
		else {
			stopResupplyButton.transform.localPosition = new Vector3(-10000f, 36, 0);
		}
		
		// IsAssignableFrom is true when selType is CommandNodeManager or one of its base types. In
		// that case deactivate, disarm and stop resupply are all moved off screen.
		if (selType.IsAssignableFrom(typeof(CommandNodeManager))) {
			deactivateButton.transform.localPosition = new Vector3(-10000f, 80, 0);
			disarmButton.transform.localPosition = new Vector3(-10000f, 58, 0);
			stopResupplyButton.transform.localPosition = new Vector3(-10000f, 36, 0);
		}
		else {
			deactivateButton.transform.localPosition = new Vector3(55, 80, 0);
			disarmButton.transform.localPosition = new Vector3(55, 58, 0);
		}
		
		// The destroy button is hidden for the same six unit kinds that DestroySelectedUnits
		// refuses to destroy.
		if (
			selType.IsAssignableFrom(typeof(CommandNodeManager))
			|| selType.IsAssignableFrom(typeof(TotemManager))
			|| selType.IsAssignableFrom(typeof(ShieldKeyManager))
			|| selType.IsAssignableFrom(typeof(ProspectorArtifactManager))
			|| selType.IsAssignableFrom(typeof(TechArtifactManager))
			|| selType.IsAssignableFrom(typeof(MessageArtifactManager))
		) {
			destroyButton.transform.localPosition = new Vector3(-10000f, 10, 0);
		}
		else {
			destroyButton.transform.localPosition = new Vector3(40, 10, 0);
		}
		
		// Only the first matching branch of this chain runs. Because IsAssignableFrom also matches
		// base types, the order of the branches decides which panel a shared base type gets.
		if (!diffUnits && selType != null) {
			if (selType.IsAssignableFrom(typeof(SupplyDroneLandingPadManager))) {
				// The sub-panel is located with GameObject.Find rather than UberFind, so it relies
				// on its name being unique in the scene.
				GameObject.Find("SupplyDroneLandingPadPanel").transform.localPosition = new Vector3(110, 0, 0);
				SupplyDroneLandingPadManager.RESOURCE_TYPE prevType = SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET;
				bool prevTypeSet = false;
				bool mixedTypes = false;
				// The foreach casts each element to SupplyDroneLandingPadManager, which holds
				// because the check above found every selected unit to share one type.
				foreach(SupplyDroneLandingPadManager sdlpm in selectedUnits) {
					if (!prevTypeSet) {
						prevType = sdlpm.currentResourceType;
						prevTypeSet = true;
					}
					if (prevType != sdlpm.currentResourceType) {
						mixedTypes = true;
					}
				}
				// All four resource checkboxes are cleared first. One is ticked only when every
				// pad uses the same resource, so a mixed selection shows none ticked.
				UberFind.Find("SupplyDroneLandingPadPanel", "PacketsCheckbox").GetComponent<UICheckbox>().isChecked = false;
				UberFind.Find("SupplyDroneLandingPadPanel", "OreCheckbox").GetComponent<UICheckbox>().isChecked = false;
				UberFind.Find("SupplyDroneLandingPadPanel", "ACCheckbox").GetComponent<UICheckbox>().isChecked = false;
				UberFind.Find("SupplyDroneLandingPadPanel", "EnergyCheckbox").GetComponent<UICheckbox>().isChecked = false;
				if (!mixedTypes) {
					if (prevType == SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET) {
						UberFind.Find("SupplyDroneLandingPadPanel", "PacketsCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
					else if (prevType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC) {
						UberFind.Find("SupplyDroneLandingPadPanel", "ACCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
					else if (prevType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ORE) {
						UberFind.Find("SupplyDroneLandingPadPanel", "OreCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
					else if (prevType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY) {
						UberFind.Find("SupplyDroneLandingPadPanel", "EnergyCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
				}
			}
			else if (selType.IsAssignableFrom(typeof(TechPodManager)) && selectedUnits.Count == 1) {
				GameObject.Find("TechPodPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				GameObject upgradeTechPodGO = UberFind.Find("UnitPanelAnchor", "UpgradeTechPodButton");
				TechPodManager currentTechPod = selectedUnits[0] as TechPodManager;
				if (currentTechPod.isBuilding) {
					upgradeTechPodGO.GetComponent<UIButton>().isEnabled = false;
					upgradeTechPodGO.transform.Find("Label").GetComponent<UILabel>().text = "Building...";
				}
				else if (currentTechPod.isUpgrading) {
					upgradeTechPodGO.GetComponent<UIButton>().isEnabled = false;
					// The label names the next level as upgradeLevel + 2; for upgradeLevel 0 it
					// reads "Upgrading to Lvl: 2...".
					upgradeTechPodGO.transform.Find("Label").GetComponent<UILabel>().text = "Upgrading to Lvl: " + (currentTechPod.upgradeLevel + 2) + "...";
				}
				else if (!currentTechPod.CanUpgrade()) {
					upgradeTechPodGO.GetComponent<UIButton>().isEnabled = false;
					upgradeTechPodGO.transform.Find("Label").GetComponent<UILabel>().text = "Fully Upgraded!";
				}
				else {
					upgradeTechPodGO.GetComponent<UIButton>().isEnabled = true;
					// The cost is queried for index upgradeLevel + 1 while the label shows
					// upgradeLevel + 2. For upgradeLevel 1 the label reads "Lvl: 3" and the cost
					// lookup uses 2.
					upgradeTechPodGO.transform.Find("Label").GetComponent<UILabel>().text = "Upgrade to Lvl: " + (currentTechPod.upgradeLevel + 2) + " for " + TechPodManager.GetUpgradeCost(currentTechPod.name, currentTechPod.upgradeLevel + 1);
				}
			}
			else if (selType.IsAssignableFrom(typeof(NumenManager)) && !(selectedUnits[0] as NumenManager).isBuilding) {
				GameObject.Find("NumenPanel").transform.localPosition = new Vector3(110, 0, 0);
			}
			else if (selType.IsAssignableFrom(typeof(CommandNodeManager))) {
				// The command node checkboxes mirror only the first selected node's dispatch
				// settings.
				GameObject.Find("CommandNodePanel").transform.localPosition = new Vector3(110, 0, 0);
				UberFind.Find("CommandNodePanel", "CNACPacketCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().dispatchACPackets;
				UberFind.Find("CommandNodePanel", "CNAmmoPacketCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().dispatchAmmoPackets;
				UberFind.Find("CommandNodePanel", "CNConstructionPacketCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().dispatchConstructionPackets;
				UberFind.Find("CommandNodePanel", "CNOrePacketCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<CommandNodeManager>().receiveOrePackets;
			}
			else if (selType.IsAssignableFrom(typeof(StrafeDroneLandingPadManager))) {
				// Strafer pads share the landing pad panel with bomber pads. If the pads disagree
				// on autoLaunch, the checkbox keeps whatever state it already had.
				GameObject.Find("LandingPadPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				bool autoLaunchDiffValues = false;
				bool prevAutoLaunchValue = selectedUnits[0].GetComponentInChildren<StrafeDroneLandingPadManager>().autoLaunch;
				foreach(StrafeDroneLandingPadManager sdlpm in selectedUnits) {
					if (prevAutoLaunchValue != sdlpm.GetComponentInChildren<StrafeDroneLandingPadManager>().autoLaunch) {
						autoLaunchDiffValues = true;
						break;
					}
				}
				if (!autoLaunchDiffValues) {
					UberFind.Find("LandingPadPanel", "AutoLaunchCheckbox").GetComponent<UICheckbox>().isChecked = prevAutoLaunchValue;
				}
			}
			else if (selType.IsAssignableFrom(typeof(TerraPodManager))) {
				// Same agreement check as the landing pads: closestFirst is shown only when every
				// selected terra pod has the same value.
				GameObject.Find("TerraPodPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				bool closestFirstDiffValues = false;
				bool prevClosestFirstValue = selectedUnits[0].GetComponentInChildren<TerraPodManager>().closestFirst;
				foreach(TerraPodManager tpm in selectedUnits) {
					if (prevClosestFirstValue != tpm.GetComponentInChildren<TerraPodManager>().closestFirst) {
						closestFirstDiffValues = true;
						break;
					}
				}
				if (!closestFirstDiffValues) {
					UberFind.Find("TerraPodPanel", "ClosestFirstCheckbox").GetComponent<UICheckbox>().isChecked = prevClosestFirstValue;
				}
			}
			else if (selType.IsAssignableFrom(typeof(SprayerManager))) {
				// Each of the three sprayer flags is checked separately, so one checkbox can be
				// set while another keeps its previous state.
				GameObject.Find("SprayerPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				bool diffValues = false;
				bool prevValue = selectedUnits[0].GetComponentInChildren<SprayerManager>().collectionFieldEnabled;
				foreach(SprayerManager sm in selectedUnits) {
					if (prevValue != sm.GetComponentInChildren<SprayerManager>().collectionFieldEnabled) {
						diffValues = true;
						break;
					}
				}
				if (!diffValues) {
					UberFind.Find("SprayerPanel", "ACCollectionFieldCheckbox").GetComponent<UICheckbox>().isChecked = prevValue;
				}
				
				diffValues = false;
				prevValue = selectedUnits[0].GetComponentInChildren<SprayerManager>().dispatchOre;
				foreach(SprayerManager sm in selectedUnits) {
					if (prevValue != sm.GetComponentInChildren<SprayerManager>().dispatchOre) {
						diffValues = true;
						break;
					}
				}
				if (!diffValues) {
					UberFind.Find("SprayerPanel", "SprayerDispatchOreCheckbox").GetComponent<UICheckbox>().isChecked = prevValue;
				}
				
				diffValues = false;
				prevValue = selectedUnits[0].GetComponentInChildren<SprayerManager>().alwaysOn;
				foreach(SprayerManager sm in selectedUnits) {
					if (prevValue != sm.GetComponentInChildren<SprayerManager>().alwaysOn) {
						diffValues = true;
						break;
					}
				}
				if (!diffValues) {
					UberFind.Find("SprayerPanel", "SprayerAlwaysOnCheckbox").GetComponent<UICheckbox>().isChecked = prevValue;
				}
			}
			else if (selType.IsAssignableFrom(typeof(TotemManager))) {
				// Totem force-load checkbox, set only when all selected totems agree.
				GameObject.Find("TotemPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				bool diffValues = false;
				bool prevValue = selectedUnits[0].GetComponentInChildren<TotemManager>().forceLoad;
				foreach(TotemManager tm in selectedUnits) {
					if (prevValue != tm.GetComponentInChildren<TotemManager>().forceLoad) {
						diffValues = true;
						break;
					}
				}
				if (!diffValues) {
					UberFind.Find("TotemPanel", "TotemForceLoadCheckbox").GetComponent<UICheckbox>().isChecked = prevValue;
				}
			}
			else if (selType.IsAssignableFrom(typeof(BomberDroneLandingPadManager))) {
				GameObject.Find("LandingPadPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				bool autoLaunchDiffValues = false;
				bool prevAutoLaunchValue = selectedUnits[0].GetComponentInChildren<BomberDroneLandingPadManager>().autoLaunch;
				foreach(BomberDroneLandingPadManager bdlpm in selectedUnits) {
					if (prevAutoLaunchValue != bdlpm.GetComponentInChildren<BomberDroneLandingPadManager>().autoLaunch) {
						autoLaunchDiffValues = true;
						break;
					}
				}
				if (!autoLaunchDiffValues) {
					UberFind.Find("LandingPadPanel", "AutoLaunchCheckbox").GetComponent<UICheckbox>().isChecked = prevAutoLaunchValue;
				}
			}
			else if (selType.IsAssignableFrom(typeof(BerthaManager))) {
				// Bertha auto-target checkbox, set only when all selected units agree.
				GameObject.Find("BerthaPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				bool diffValues = false;
				bool prevValue = selectedUnits[0].GetComponentInChildren<BerthaManager>().autoTarget;
				foreach(BerthaManager bm in selectedUnits) {
					if (prevValue != bm.GetComponentInChildren<BerthaManager>().autoTarget) {
						diffValues = true;
						break;
					}
				}
				if (!diffValues) {
					UberFind.Find("BerthaPanel", "BerthaAutoTargetCheckbox").GetComponent<UICheckbox>().isChecked = prevValue;
				}
			}
			else if (selType.IsAssignableFrom(typeof(PulseCannonManager))) {
				// All three fire-priority checkboxes are cleared, and one is ticked only if every
				// cannon's barrel has the same priority. MIXED maps to the runners checkbox.
				GameObject.Find("PulseCannonPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				UberFind.Find("PulseCannonPanel", "PulseCannonTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked = false;
				UberFind.Find("PulseCannonPanel", "PulseCannonTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked = false;
				UberFind.Find("PulseCannonPanel", "PulseCannonTargetRunnersCheckbox").GetComponent<UICheckbox>().isChecked = false;
				
				bool diffValues = false;
				PulseCannonBarrelManager.FIRE_PRIORITY prevValue = selectedUnits[0].GetComponentInChildren<PulseCannonBarrelManager>().firePriority;
				foreach(PulseCannonManager pcm in selectedUnits) {
					if (prevValue != pcm.GetComponentInChildren<PulseCannonBarrelManager>().firePriority) {
						diffValues = true;
						break;
					}
				}
				if (!diffValues) {
					if (prevValue == PulseCannonBarrelManager.FIRE_PRIORITY.CREEPER) {
						UberFind.Find("PulseCannonPanel", "PulseCannonTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
					else if (prevValue == PulseCannonBarrelManager.FIRE_PRIORITY.DIGITALIS) {
						UberFind.Find("PulseCannonPanel", "PulseCannonTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
					else if (prevValue == PulseCannonBarrelManager.FIRE_PRIORITY.MIXED) {
						UberFind.Find("PulseCannonPanel", "PulseCannonTargetRunnersCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
				}
			}
			else if (selType.IsAssignableFrom(typeof(MortarManager))) {
				// Same pattern for mortars: BOTH, CREEPER and DIGITALIS each map to one checkbox,
				// and any disagreement leaves all three clear.
				GameObject.Find("MortarPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				UberFind.Find("MortarPanel", "MortarTargetBothCheckbox").GetComponent<UICheckbox>().isChecked = false;
				UberFind.Find("MortarPanel", "MortarTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked = false;
				UberFind.Find("MortarPanel", "MortarTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked = false;
				
				bool diffValues = false;
				MortarBarrelManager.FIRE_MODE prevValue = selectedUnits[0].GetComponentInChildren<MortarBarrelManager>().fireMode;
				foreach(MortarManager pcm in selectedUnits) {
					if (prevValue != pcm.GetComponentInChildren<MortarBarrelManager>().fireMode) {
						diffValues = true;
						break;
					}
				}
				if (!diffValues) {
					if (prevValue == MortarBarrelManager.FIRE_MODE.BOTH) {
						UberFind.Find("MortarPanel", "MortarTargetBothCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
					else if (prevValue == MortarBarrelManager.FIRE_MODE.CREEPER) {
						UberFind.Find("MortarPanel", "MortarTargetCreeperCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
					else if (prevValue == MortarBarrelManager.FIRE_MODE.DIGITALIS) {
						UberFind.Find("MortarPanel", "MortarTargetDigitalisCheckbox").GetComponent<UICheckbox>().isChecked = true;
					}
				}
			}
			else if (selType.IsAssignableFrom(typeof(ThorManager))) {
				// Thor checkboxes reflect only the first selected Thor.
				GameObject.Find("ThorPanel").transform.localPosition = new Vector3(110, 0, 0);
				
				UberFind.Find("ThorPanel", "ThorBeamCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<ThorManager>().beamEnabled;
				UberFind.Find("ThorPanel", "ThorSniperCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<ThorManager>().sniperEnabled;
				UberFind.Find("ThorPanel", "ThorLeftCannonCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<ThorManager>().leftCannonEnabled;
				UberFind.Find("ThorPanel", "ThorRightCannonCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<ThorManager>().rightCannonEnabled;
				UberFind.Find("ThorPanel", "ThorTransparentCheckbox").GetComponent<UICheckbox>().isChecked = selectedUnits[0].GetComponentInChildren<ThorManager>().transparent;
			}
			else if (selType.IsAssignableFrom(typeof(SiphonManager))) {
				// The destroy-resource button is enabled unless the first selected siphon is still
				// building.
				GameObject.Find("SiphonPanel").transform.localPosition = new Vector3(110, 0, 0);
				UberFind.Find("SiphonPanel", "DestroyResourceButton").GetComponent<UIButton>().isEnabled = !selectedUnits[0].GetComponent<SiphonManager>().isBuilding;
			}
			
		}
	}
	
	/// <summary>
	/// Decides whether a screen point is over the interface. Points above BOTTOM_MENU_HEIGHT are
	/// treated as over the map without raycasting; otherwise a ray from the UI camera is tested
	/// against each panel collider up to 1000 units.
	/// </summary>
	public bool IsOverMenu(float screenX, float screenY) {
		
		if (screenY > GameSpace.BOTTOM_MENU_HEIGHT) {
			return false;
		}
		
		// Negative y is counted as over the menu.
		if (screenY < 0) {
			return true;// We are editing a name for example 
		}

		// The UI camera is found once from the build panel's layer and reused.
		if (uiCam == null) {
			uiCam = NGUITools.FindCameraForLayer(buildPanel.layer);
		}
		// One ray is built and tested against each panel collider in turn, so the first panel hit
		// ends the check.
		Ray ray = uiCam.ScreenPointToRay(new Vector2(screenX, screenY)); // Store the ray in a variable in case we need it again later
		RaycastHit hit;
		if (buildPanel.GetComponent<Collider>().Raycast(ray, out hit, 1000)) {
			return true;
		}
		if (generalPanel.GetComponent<Collider>().Raycast(ray, out hit, 1000)) {
			return true;
		}
		if (unitPanel.GetComponent<Collider>().Raycast(ray, out hit, 1000)) {
			return true;
		}		
		if (menuPanel.GetComponent<Collider>().Raycast(ray, out hit, 1000)) {
			return true;
		}	
		if (terraModPanel.GetComponent<Collider>().Raycast(ray, out hit, 1000)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Per-call driver. Global input runs first so the cancel key and the cursor readouts work in
	/// every mode, then the info panel keys, then mode-specific input, and finally EDITMAP entry
	/// and exit are detected against lastDisplayMode.
	/// </summary>
	public void HandleInteraction() {
		if (GameSpace.instance == null) {
			return;
		}
		updateCount++;
		
		HandleGlobalInteraction();
		
		// The info panel is looked up on first use. While it is shown, OK and Cancel press its
		// buttons. Cancel has already triggered OnCancelButtonDown in HandleGlobalInteraction
		// during the same call.
		if (infoPanel == null) {
			infoPanel = UberFind.Find("UI Root (2D)", "InfoPanel");
		}
		if (infoPanel.active) {
			if (InputManager.GetKeyDown("OK")) {
				infoPanel.transform.Find("InfoOKButton").GetComponent<InfoPanel>().OnPressButton("InfoOKButton");
			}
			else if (InputManager.GetKeyDown("Cancel")) {
				infoPanel.transform.Find("InfoCancelButton").GetComponent<InfoPanel>().OnPressButton("InfoCancelButton");
			}
		}
		
		// Mode-specific input and the numen refresh are skipped while the in-game menu is open.
		// The cancel key and the readouts still update.
		if (!GameSpace.instance.menuPanel.active) {
			if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP) {
				terraformCommandCenter.HandleInteraction();
			}
			else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.TERRAMOD) {
				terraModCommandCenter.HandleInteraction();
			}
			else {
				HandleGameInteraction();
			}
			RefreshNumenPanel();
		}
		
		// On entering EDITMAP, edit handles are shown on every CRPL tower; on leaving, they are
		// hidden. Either transition also asks Resources to unload unused assets. Comparing with
		// lastDisplayMode makes this run once per transition instead of on every call.
		if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP && lastDisplayMode != GameSpace.DISPLAY_MODE.EDITMAP) {
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
			UnitManager um;
			foreach(GameObject go in gameObjects) {
				um = go.GetComponent<UnitManager>();
				if (um is CRPLTowerManager) {
					(um as CRPLTowerManager).ShowEditHandle();
				}
			}
			Resources.UnloadUnusedAssets();
		}
		else if (GameSpace.instance.displayMode != GameSpace.DISPLAY_MODE.EDITMAP && lastDisplayMode == GameSpace.DISPLAY_MODE.EDITMAP) {
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
			UnitManager um;
			foreach(GameObject go in gameObjects) {
				um = go.GetComponent<UnitManager>();
				if (um is CRPLTowerManager) {
					(um as CRPLTowerManager).HideEditHandle();
				}
			}
			Resources.UnloadUnusedAssets();
		}
		// Stored last so the next call can detect a change of mode made by anything during this
		// call.
		lastDisplayMode = GameSpace.instance.displayMode;
	}
	
	/// <summary>
	/// Handles input that matters in every display mode. The cancel key is polled, then on one call
	/// in six the terrain height, creeper depth and game time under the cursor are written to the
	/// HUD.
	/// </summary>
	private void HandleGlobalInteraction() {
		if (GameSpace.instance == null) {
			return;
		}
		
		// Besides the cancel handler, GameSpace.userCancelAction is raised for code elsewhere to
		// react to.
		cancelKeyDown = InputManager.GetKeyDown("Cancel");
		if (cancelKeyDown) {
			OnCancelButtonDown();
			GameSpace.instance.userCancelAction = true;
		}
		
		Vector3 coords = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(coords.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(coords.y);
		// Readouts refresh only when updateCount is a multiple of 6 and terrain data exists.
		// mapData is a flat array in row-major order, so cell (x, y) sits at x + y *
		// GAMESPACE_WIDTH; cell (3, 2) is index 3 + 2 * GAMESPACE_WIDTH.
		if (updateCount % 6 == 0 && GameSpace.instance.terrain.mapData != null && GameSpace.instance.terrain.mapData.Length > 0) {
			if (gameSpaceX >= 0 && gameSpaceY >= 0 && gameSpaceX < GameSpace.GAMESPACE_WIDTH && gameSpaceY < GameSpace.GAMESPACE_HEIGHT) {
				int terrainHeight = GameSpace.instance.terrain.mapData[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH].GetFauxHeight();
				int terrainHeight2 = GameSpace.instance.terrain.mapData[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH].height;
				
				// Creeper is stored as an integer scaled by 1,000,000; 2,500,000 becomes 2.5 and
				// shows as "2.50". Positive amounts below 0.01 are shown as 0.01 so a trace does
				// not read as zero. Negative amounts are shown with an "AC" prefix and clamped to
				// -0.01 in the same way.
				float creeperHeight = (float)GameSpace.instance.creeperSimulation.GetCreeper(gameSpaceX, gameSpaceY, false) / 1000000;
				if (creeperHeight > 0) {
					if (creeperHeight < 0.01f) {
						creeperHeight = 0.01f;
					}
					creeperHeightDisplay.text = string.Format("{0:F2}", (creeperHeight == -1 ? 0 : creeperHeight));
				}
				else if (creeperHeight < 0) {
					if (creeperHeight > -0.01f) {
						creeperHeight = -0.01f;
					}
					creeperHeightDisplay.text = "AC " + string.Format("{0:F2}", (creeperHeight == -1 ? 0 : creeperHeight));
				}
				else {
					creeperHeightDisplay.text = "0";
				}
				
				// Converts the stored heights into display levels. The value 500 is handled
				// specially: if both heights are 500 the level is 0; if only the faux height is
				// 500, the real height plus 1 is used; otherwise the faux height plus 1. A faux
				// height of 4 therefore displays as level 5.
				if (terrainHeight == 500 && terrainHeight2 == 500) {
					terrainHeight = 0;
				}
				else if (terrainHeight == 500 && terrainHeight2 != 500) {
					terrainHeight = terrainHeight2 + 1;
				}
				else {
					terrainHeight = terrainHeight + 1;
				}
				
				// The bar is filled with a positive amount, so a negative (AC) depth is flipped
				// and drawn grey instead of blue.
				if (creeperHeight < 0) {
					creeperHeight = -creeperHeight;		// flip to positive for the sprite
					creeperHeightBar.color = new Color(0.7f, 0.7f, 0.7f);
				}
				else {
					creeperHeightBar.color = new Color(0.5f, 0.55f, 1f);
				}
				
				// Levels are scaled by 11 into the 0..1 fill range; level 5 gives 5/11 ≈ 0.45.
				float terrainHeightAmount = ((float)terrainHeight / 11);
				terrainHeightBar.fillAmount = terrainHeightAmount;
				
				// The second bar uses the real height with the same 500-to-0 mapping and +1
				// offset, so a real height of 2 fills 3/11.
				int terrainHeight2plus = terrainHeight2;
				if (terrainHeight2plus == 500) {
					terrainHeight2plus = 0;
				}
				else {
					terrainHeight2plus = terrainHeight2plus + 1;
				}
				terrainHeightBar2.fillAmount = ((float)terrainHeight2plus / 11);
				
				// The creeper bar starts from the terrain level and stacks the depth on top of it.
				// With a real height of 2 the base is 3; a creeper depth of 1.5 then gives (3 +
				// 1.5) / 11 ≈ 0.41.
				float creeperHeightBaseAmount = terrainHeight2;
				if (terrainHeight == 0) {
					creeperHeightBaseAmount = 0;
				}
				else if (terrainHeight == 500 && terrainHeight2 != 500) {
					creeperHeightBaseAmount = terrainHeight2 + 1;
				}
				else {
					creeperHeightBaseAmount = creeperHeightBaseAmount + 1;
				}
				float creeperHeightAmount = (creeperHeightBaseAmount / 11) + (creeperHeight / 11);
				
				creeperHeightBar.fillAmount = creeperHeightAmount;
			}
			else {
				// A cursor outside the map shows a depth of "0" but leaves the bars as they were.
				creeperHeightDisplay.text = "0";
			}
			
			gameTimeDisplay.text = GameSpace.instance.GetCurrentGameTimeString();
		}
	}
	
	/// <summary>
	/// Builds the single-unit title from the unit's game name plus status text. NGUI reads
	/// "[rrggbb]" as the start of a colour and "[-]" as its end. Units still building show health
	/// against BUILD_COST; other units show health and ammo lines chosen by their type.
	/// </summary>
	string GetUnitTitleDisplay(UnitManager um) {
		string title = um.GetUnitGameName();
		if (um.isBuilding) {
			// While building, health counts toward BUILD_COST, so a unit at 12 of 40 shows
			// "Building: 12/40".
			title += "  [ffffff]Building:[-][00ff00] " + um.health + "/" + um.BUILD_COST + "[-]";
		}
		else if (um is TechPodManager) {
			TechPodManager tp = um as TechPodManager;
			if (tp.isBuilding) {
				title += "  [ffffff]Building...[-]";
			}
			else if (tp.isUpgrading) {
				title += "  [ffffff]Upgrading to Lvl: " + (tp.upgradeLevel + 2) + "[-] [00ff00]" + um.ammo + "/" + um.MAX_AMMO + "[-]";
			}
			else if (!tp.CanUpgrade()) {
				title += "  [ffffff]Fully Upgraded![-]";
			}
		}
		else {
			// The percentage is truncated to a whole number by integer division. Health 37.46 of
			// 50 gives (int)(749.2) = 749, then 749 / 10 = 74, shown as "74%". Units with
			// MAX_HEALTH 0 show no health.
			if (um.MAX_HEALTH != 0f) {
				if (um is SupplyDroneLandingPadManager) {
					// A supply pad's health line shows its drone's health rather than the pad's.
					SupplyDroneManager supplyDrone = (um as SupplyDroneLandingPadManager).supplyDrone.GetComponent<SupplyDroneManager>();
					title += "  [ffffff]Health:[-][00ff00] " + ((int)((supplyDrone.health / supplyDrone.MAX_HEALTH) * 1000)) / 10 + "%[-]";
				}
				else {
					title += "  [ffffff]Health:[-][00ff00] " + ((int)((um.health / um.MAX_HEALTH) * 1000)) / 10 + "%[-]";
				}
			}
			// Numen titles are blanked entirely, which also drops the name and health built above.
			if (um is NumenManager) {
				title = string.Empty;
			}
			else if (um is StrafeDroneLandingPadManager) {
				// The strafer line shows the drone's ammo and the pad's reserve side by side.
				FlyManager fm = (um as LandingPadManager).flyingUnit.GetComponent<FlyManager>();
				title += "  [ffffff]Ammo:[-][ff0000] " + fm.ammo.ToString("F1") + "/" + fm.MAX_AMMO + "[-][ffffff]  Pad:[-][ff7f7f] " + (um.ammo) + "/" + um.MAX_AMMO + "[-]";
			}
			else if (um is BomberDroneLandingPadManager) {
				FlyManager fm = (um as LandingPadManager).flyingUnit.GetComponent<FlyManager>();
				// (int)(x * 10) / 10f truncates to one decimal; an AC reserve of 3.47 shows as
				// 3.4.
				title += "  [ffffff]Ammo:[-][00ffff] " + fm.ammoAC + "/" + fm.MAX_AMMOAC + "[-][ffffff]  Pad:[-][a0ffff] " + (((int)(um.ammoAC * 10))/10f) + "/" + um.MAX_AMMOAC + "[-]";
			}
			else if (um is SupplyDroneLandingPadManager) {
				UnitManager droneUM = (um as SupplyDroneLandingPadManager).supplyDrone.GetComponent<UnitManager>();
				// The pad reserve shown depends on the cargo type: AC cargo shows the pad's
				// ammoAC, every other type shows its ammo.
				if ((um as SupplyDroneLandingPadManager).currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.AC) {
					title += "  [ffffff]Cargo:[-][ff0000] " + (((int)(droneUM.ammo * 10))/10f) + "/" + droneUM.MAX_AMMO + "[-][ffffff]  Pad:[-][ff7f7f] " + (((int)(um.ammoAC * 10))/10f) + "/" + um.MAX_AMMOAC + "[-]";
				}
				else {
					title += "  [ffffff]Cargo:[-][ff0000] " + (((int)(droneUM.ammo * 10))/10f) + "/" + droneUM.MAX_AMMO + "[-][ffffff]  Pad:[-][ff7f7f] " + (((int)(um.ammo * 10))/10f) + "/" + um.MAX_AMMO + "[-]";
				}
			}
			else if (um is CommandNodeManager) {
				// Command nodes show energy from ammo and AC against the refinery's tank size.
				title += "  [ffffff]Energy:[-][00ff00] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
				title += "  [ffffff]AC:[-][00ffff] " + (((int)(um.ammoAC * 10))/10f) + "/" + (um as CommandNodeManager).refineryManager.TANK_SIZE + "[-]";
			}
			else if (um is OreMineManager) {
			}
			else if (um is SiphonManager) {
				// Siphons label their store by resource pack type; a siphon without a pack gets no
				// resource line.
				if ((um as SiphonManager).resourcePack != null && (um as SiphonManager).resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ENERGY) {
					title += "  [ffffff]Energy:[-][ff0000] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
				}
				else if ((um as SiphonManager).resourcePack != null && (um as SiphonManager).resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ORE) {
					title += "  [ffffff]Ore:[-][ff0000] " + um.ammo.ToString("F0") + "/" + um.MAX_AMMO + "[-]";
				}
				else if ((um as SiphonManager).resourcePack != null && (um as SiphonManager).resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.AETHER) {
					title += "  [ffffff]Aether:[-][ff0000] " + um.ammo.ToString("F0") + "/" + um.MAX_AMMO + "[-]";
				}
			}
			else if (um is TotemManager || um is ShieldGeneratorManager) {
				title += "  [ffffff]Energy:[-][ff0000] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
			}
			else if (um is ProspectorArtifactManager) {
				title += "  [ffffff]Armed:[-][ff0000] " + um.ammo.ToString("F0") + "/" + um.MAX_AMMO + "[-]";
			}
			else {
				// The generic fallback shows ammo and AC only for the kinds the unit can hold,
				// that is, when the matching maximum is non-zero.
				if (um.MAX_AMMO != 0f) {
					title += "  [ffffff]Ammo:[-][ff0000] " + um.ammo.ToString("F1") + "/" + um.MAX_AMMO + "[-]";
				}
				if (um.MAX_AMMOAC != 0f) {
					title += "  [ffffff]AC:[-][00ffff] " + (((int)(um.ammoAC * 10))/10f) + "/" + um.MAX_AMMOAC + "[-]";
				}
			}
		}
		return title;
	}
	
	/// <summary>
	/// Refreshes the unit title from selectedUnits. No units gives an empty title, several give a
	/// fixed text, and one gives the full status line unless that unit is destroyed, in which case
	/// the previous text stays.
	/// </summary>
	private void HandleUnitTitle() {
		if (unitTitle == null) {
			return;
		}
		int count = (selectedUnits == null) ? 0 : selectedUnits.Count;
		if (count == 0) {
			unitTitle.text = string.Empty;
		}
		else if (count == 1) {
			if (!selectedUnits[0].destroyed) {
				unitTitle.text = GetUnitTitleDisplay(selectedUnits[0]);
			}
		}
		else {
			unitTitle.text = "Multiple Units Selected";
		}
	}
	
	/// <summary>
	/// Redraws the numen panel only when totemEnergy has changed since the last call. The value is
	/// stored even when there is no numen, so a numen that appears later is not refreshed until the
	/// energy changes again.
	/// </summary>
	void RefreshNumenPanel() {
		if (GameSpace.instance.totemEnergy != lastTotemEnergy && GameSpace.instance.numen != null) {
			GameSpace.instance.numen.RefreshPanel();
		}
		lastTotemEnergy = GameSpace.instance.totemEnergy;
	}
	
	/// <summary>
	/// Main input handler for the BUILD, UNIT and ORBITAL modes. Keys are handled first, then mouse
	/// buttons, hover previews, the drag box and map panning. The cancel flag is cleared at the
	/// very end so every step in between can see a cancel made during this call.
	/// </summary>
	private void HandleGameInteraction() {
		// Quitting returns at once, so nothing else is processed on this call.
		if (InputManager.GetKeyDown("ExitGame")) {
			Application.Quit();
			return;
		}
		
		HandleUnitTitle();
		
		// Quick save and quick load both use save slot "0".
		if (InputManager.GetKeyDown("QuickSave")) {
			QuickSave();
		}
		if (InputManager.GetKeyDown("QuickLoad")) {
			QuickLoad();
		}

		if (InputManager.GetKeyDown("ShowDGrowth")) {
			ToggleShowDigitalisGrowth();
		}
		if (InputManager.GetKeyDown("ShowOpaqueCreeper")) {
			ToggleShowOpaqueAC();
		}
		if (InputManager.GetKeyDown("ShowCNInfoPanels")) {
			ToggleShowCNInfoPanels();
		}
		if (InputManager.GetKeyDown("ShowSoylent")) {
			ToggleShowSoylent();
		}
		if (InputManager.GetKeyDown("ShowExplosions")) {
			ToggleShowExplosions();
		}
		if (InputManager.GetKeyDown("ShowMist")) {
			ToggleShowMist();
		}
		if (InputManager.GetKeyDown("ShowAirUnits")) {
			ToggleShowAirUnits();
		}
		if (InputManager.GetKeyDown("ShowCreeper")) {
			ToggleShowCreeper();
		}
		
		// Groups, the multi-select and formation keys, unit commands and build hotkeys are all
		// skipped in alternate control mode. The mouse handlers also return early in that mode.
		if (!GameSpace.instance.alternateControlMode) {
			if(InputManager.GetKeyDown("CreateGroup1")) {
				SetGroupOnUnits(1);
			}
			if (InputManager.GetKeyDown("CreateGroup2")) {	
				SetGroupOnUnits(2);
			}
			if (InputManager.GetKeyDown("CreateGroup3")) {
				SetGroupOnUnits(3);
			}
			if (InputManager.GetKeyDown("CreateGroup4")) {
				SetGroupOnUnits(4);
			}
			if (InputManager.GetKeyDown("CreateGroup5")) {
				SetGroupOnUnits(5);
			}
			if (InputManager.GetKeyDown("CreateGroup6")) {
				SetGroupOnUnits(6);
			}
			if (InputManager.GetKeyDown("CreateGroup7")) {
				SetGroupOnUnits(7);
			}
			if (InputManager.GetKeyDown("CreateGroup8")) {
				SetGroupOnUnits(8);
			}
			if (InputManager.GetKeyDown("CreateGroup9")) {
				SetGroupOnUnits(9);
			}
			
			if(InputManager.GetKeyDown("SelectGroup1")) {
				SelectGroup(1);
			}
			if (InputManager.GetKeyDown("SelectGroup2")) {
				SelectGroup(2);
			}
			if (InputManager.GetKeyDown("SelectGroup3")) {
				SelectGroup(3);
			}
			if (InputManager.GetKeyDown("SelectGroup4")) {
				SelectGroup(4);
			}
			if (InputManager.GetKeyDown("SelectGroup5")) {
				SelectGroup(5);
			}
			if (InputManager.GetKeyDown("SelectGroup6")) {
				SelectGroup(6);
			}
			if (InputManager.GetKeyDown("SelectGroup7")) {
				SelectGroup(7);
			}
			if (InputManager.GetKeyDown("SelectGroup8")) {
				SelectGroup(8);
			}
			if (InputManager.GetKeyDown("SelectGroup9")) {
				SelectGroup(9);
			}
			
			// Down and up edges are kept as well as the held state: the down edge clears the move
			// previews and the up edge resets the hover memory further below.
			multiSelectKey = InputManager.GetKey("MultiSelect");
			multiSelectKeyDown = InputManager.GetKeyDown("MultiSelect");
			multiSelectKeyUp = InputManager.GetKeyUp("MultiSelect");
			
			keyGDown = InputManager.GetKeyDown("FormationMove");
			keyGUp = InputManager.GetKeyUp("FormationMove");
			keyGPressed = InputManager.GetKey("FormationMove");
			// When the formation key changes state, the hover preview is recomputed at the last
			// cell so the ghosts switch between formation and single-point targets without moving
			// the mouse.
			if (keyGDown || keyGUp) {
				OnMouseMoveGameSpaceCell(lastMouseMoveGameSpaceCoords);
			}
			
			if (InputManager.GetKeyDown("Destroy")) {
				OnDestroyButtonDown();
			}

			if (InputManager.GetKeyDown("Deactivate")) {
				DeactivateSelectedUnits();
			}
			
			if (InputManager.GetKeyDown("Disarm")) {
				DisarmSelectedUnits();
			}
			
			if (InputManager.GetKeyDown("StopResupply")) {
				StopResupplySelectedUnits();
			}
			
			if (InputManager.GetKeyDown("TerraformButton")) {
				OnTerraformButtonDown();
			}

			if (InputManager.GetKeyDown("ForgeButton")) {
				OnForgeButtonDown();
			}
			
			if (InputManager.GetKeyDown("StructureButton")) {
				OnInfrastructureButton();
			}
			if (InputManager.GetKeyDown("WeaponsButton")) {
				OnWeaponsButton();
			}
			if (InputManager.GetKeyDown("TitansButton")) {
				OnTitansButton();
			}
			if (InputManager.GetKeyDown("OrbitalButton")) {
				OnOrbitalButton();
			}
			
			// Build hotkeys work only in BUILD mode. In the else-if chains only the first matching
			// key is honoured on a given call.
			if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.BUILD) {
				// In context-sensitive mode a primary binding builds only units on the visible
				// tab, while a secondary binding builds any unit whatever tab is shown. The
				// orbital tab has no primary bindings here.
				if (InputManager.contextSensitive) {
					if (infrastructureTabTransform == null) {
						infrastructureTabTransform = GameObject.Find("InfrastructureTab").transform;
					}
					if (weaponsTabTransform == null) {
						weaponsTabTransform = GameObject.Find("WeaponsTab").transform;
					}
					if (titansTabTransform == null) {
						titansTabTransform = GameObject.Find("SpecialTab").transform;
					}
					if (orbitalTabTransform == null) {
						orbitalTabTransform = GameObject.Find("OrbitalTab").transform;
					}
					
					// Tab visibility is read from position: the shown tab sits at x 95 and hidden
					// tabs at x -10000, so x > -1 picks the shown one.
					if (infrastructureTabTransform.transform.localPosition.x > -1f) {
						if (InputManager.GetKeyDownPrimary("BuildCollector")) {
							OnBuildButtonCollectorDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildRelay")) {
							OnBuildButtonRelayDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildReactor")) {
							OnBuildButtonReactorDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildShield")) {
							OnBuildButtonShieldDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildOreMine")) {
							OnBuildButtonOreMineDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildSiphon")) {
							OnBuildButtonSiphonDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildTerp")) {
							OnBuildButtonTerpDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildGuppy")) {
							OnBuildButtonGuppyDown();
						}
					}
					else if (weaponsTabTransform.transform.localPosition.x > -1f) {
						if (InputManager.GetKeyDownPrimary("BuildPulseCannon")) {
							OnBuildButtonCannonDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildMortar")) {
							OnBuildButtonMortarDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildStrafer")) {
							OnBuildButtonStraferDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildBomber")) {
							OnBuildButtonBomberDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildNullifier")) {
							OnBuildButtonNullifierDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildSprayer")) {
							OnBuildButtonSprayerDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildBeam")) {
							OnBuildButtonBeamDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildSniper")) {
							OnBuildButtonSniperDown();
						}
					}
					else if (titansTabTransform.transform.localPosition.x > -1f) {
						if (InputManager.GetKeyDownPrimary("BuildForge")) {
							OnBuildButtonNumenDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildBertha")) {
							OnBuildButtonBerthaDown();
						}
						else if (InputManager.GetKeyDownPrimary("BuildThor")) {
							OnBuildButtonThorDown();
						}
					}
					
					// Secondary bindings are checked even when a primary binding already fired, so
					// both can start a placement on the same call; the later one replaces the
					// earlier through OnCancelButtonDown.
					if (InputManager.GetKeyDownSecondary("BuildCollector")) {
						OnBuildButtonCollectorDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildRelay")) {
						OnBuildButtonRelayDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildReactor")) {
						OnBuildButtonReactorDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildShield")) {
						OnBuildButtonShieldDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildOreMine")) {
						OnBuildButtonOreMineDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildSiphon")) {
						OnBuildButtonSiphonDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildTerp")) {
						OnBuildButtonTerpDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildGuppy")) {
						OnBuildButtonGuppyDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildPulseCannon")) {
						OnBuildButtonCannonDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildMortar")) {
						OnBuildButtonMortarDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildStrafer")) {
						OnBuildButtonStraferDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildBomber")) {
						OnBuildButtonBomberDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildNullifier")) {
						OnBuildButtonNullifierDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildSprayer")) {
						OnBuildButtonSprayerDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildBeam")) {
						OnBuildButtonBeamDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildSniper")) {
						OnBuildButtonSniperDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildForge")) {
						OnBuildButtonNumenDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildBertha")) {
						OnBuildButtonBerthaDown();
					}
					else if (InputManager.GetKeyDownSecondary("BuildThor")) {
						OnBuildButtonThorDown();
					}
				}
				else {
					// Without context sensitivity any binding of a build action starts its
					// placement, whatever tab is visible.
					if (InputManager.GetKeyDown("BuildCollector")) {
						OnBuildButtonCollectorDown();
					}
					else if (InputManager.GetKeyDown("BuildRelay")) {
						OnBuildButtonRelayDown();
					}
					else if (InputManager.GetKeyDown("BuildReactor")) {
						OnBuildButtonReactorDown();
					}
					else if (InputManager.GetKeyDown("BuildShield")) {
						OnBuildButtonShieldDown();
					}
					else if (InputManager.GetKeyDown("BuildOreMine")) {
						OnBuildButtonOreMineDown();
					}
					else if (InputManager.GetKeyDown("BuildSiphon")) {
						OnBuildButtonSiphonDown();
					}
					else if (InputManager.GetKeyDown("BuildTerp")) {
						OnBuildButtonTerpDown();
					}
					else if (InputManager.GetKeyDown("BuildGuppy")) {
						OnBuildButtonGuppyDown();
					}
					else if (InputManager.GetKeyDown("BuildPulseCannon")) {
						OnBuildButtonCannonDown();
					}
					else if (InputManager.GetKeyDown("BuildMortar")) {
						OnBuildButtonMortarDown();
					}
					else if (InputManager.GetKeyDown("BuildStrafer")) {
						OnBuildButtonStraferDown();
					}
					else if (InputManager.GetKeyDown("BuildBomber")) {
						OnBuildButtonBomberDown();
					}
					else if (InputManager.GetKeyDown("BuildNullifier")) {
						OnBuildButtonNullifierDown();
					}
					else if (InputManager.GetKeyDown("BuildSprayer")) {
						OnBuildButtonSprayerDown();
					}
					else if (InputManager.GetKeyDown("BuildBeam")) {
						OnBuildButtonBeamDown();
					}
					else if (InputManager.GetKeyDown("BuildSniper")) {
						OnBuildButtonSniperDown();
					}
					else if (InputManager.GetKeyDown("BuildForge")) {
						OnBuildButtonNumenDown();
					}
					else if (InputManager.GetKeyDown("BuildBertha")) {
						OnBuildButtonBerthaDown();
					}
					else if (InputManager.GetKeyDown("BuildThor")) {
						OnBuildButtonThorDown();
					}
				}
			}
		}
		
		// A left press is ignored when it lands on the menu or on any NGUI object. The release is
		// always forwarded, and OnMyMouseUp ignores releases that had no accepted press.
		if (Input.GetMouseButtonDown(0)) {
			if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y) && UICamera.hoveredObject == null) {
				OnMyMouseDown();
			}
		}
		
		if (Input.GetMouseButtonUp(0)) {
			OnMyMouseUp();
		}
		
		// Right and middle presses get the same menu and NGUI filtering; their releases are
		// forwarded unconditionally so panning always stops.
		if (Input.GetMouseButtonDown(1) && UICamera.hoveredObject == null) {
			if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)) {
				OnMyRightMouseDown();
			}
		}
		
		if (Input.GetMouseButtonUp(1)) {
			OnMyRightMouseUp();
		}

		if (Input.GetMouseButtonDown(2) && UICamera.hoveredObject == null) {
			if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)) {
				OnMyMiddleMouseDown();
			}
		}
		
		if (Input.GetMouseButtonUp(2)) {
			OnMyMiddleMouseUp();
		}
		
		Vector3 coords = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		
		// Pressing multi-select sends (-1,-1), which clears any move target previews in progress.
		if (multiSelectKeyDown) {
			OnMouseMoveGameSpaceCell(new Vector2(-1, -1)); // This will remove move target indicators that are in progress
		}
		
		// Releasing multi-select forgets the last hovered cell, so the cell under the cursor is
		// processed again on the next call.
		if (multiSelectKeyUp) {
			lastMouseMoveGameSpaceCoords = new Vector2(-1, -1);
		}
		
		// Hover previews run only over the map with multi-select up, and only when the cursor has
		// entered a new in-bounds cell. This keeps the preview work to one run per cell change.
		if (
			!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)
			&& !multiSelectKey
			) {
			Vector2 newCoords = new Vector2(GameSpace.instance.GetGameSpaceX(coords.x), GameSpace.instance.GetGameSpaceY(coords.y));
			if (
			newCoords.x >= 0 && newCoords.y >= 0 && newCoords.x < GameSpace.GAMESPACE_WIDTH && newCoords.y < GameSpace.GAMESPACE_HEIGHT
			&& newCoords != lastMouseMoveGameSpaceCoords
			) {
				OnMouseMoveGameSpaceCell(newCoords);
				lastMouseMoveGameSpaceCoords = new Vector2(GameSpace.instance.GetGameSpaceX(coords.x), GameSpace.instance.GetGameSpaceY(coords.y));
			}
		}
	
		if (dragMode) {
			Vector3 dragCoords = mainCamera.ScreenToWorldPoint(Input.mousePosition);

			// Rectangle corners in world space from the drag start to the current cursor, all at z
			// -10. The fifth point repeats the first to close the outline.
			selectionBox.points3[0] = new Vector3(dragStart.x, dragStart.y, -10f);
			selectionBox.points3[1] = new Vector3(dragCoords.x, dragStart.y, -10f);
			selectionBox.points3[2] = new Vector3(dragCoords.x, dragCoords.y, -10f);
			selectionBox.points3[3] = new Vector3(dragStart.x, dragCoords.y, -10f);
			selectionBox.points3[4] = new Vector3(dragStart.x, dragStart.y, -10f);
			selectionBox.Draw3D();
		}
		
		// A moveMapStart of float.MaxValue means no pan is active. Otherwise the camera shifts by
		// the change in the world point under the cursor, keeping the grabbed point under it: a
		// press at world x 10 with the cursor now at x 12 gives dir +2, and the camera moves 2
		// left.
		if (moveMapStart.x != float.MaxValue) {
			Vector3 dir = mainCamera.ScreenToWorldPoint(Input.mousePosition) - moveMapStart;
			GameSpace.instance.MoveMap(mainCamera.transform.localPosition - dir);
		}
		
		cancelButtonDown = false;
	}
	
	/// <summary>
	/// Shared reset used by the cancel key, most buttons and many commands. It ends flight
	/// targeting and orbital fire, cancels terramod work, and then acts by mode: ORBITAL returns to
	/// BUILD if launched, or else clears the build ghost and selection; TERRAMOD returns to BUILD;
	/// EDITMAP is left alone; BUILD and UNIT drop the build ghost and selection. Build button
	/// highlights are always cleared.
	/// </summary>
	public void OnCancelButtonDown() {
		cancelButtonDown = true;
		flyingUnitsMode = false;
		// Going through the property also hides the orbital target marker.
		orbitalFireMode = 0;
		terraModCommandCenter.OnCancel();
		if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.ORBITAL) { // Cancel means close the console
			if (GameSpace.instance.launched) {
				GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
			}
			else {
				GameSpace.instance.unitToBuildManager.unitToBuild = null;
				GameSpace.instance.unitToBuildManager.visible = false;
				UnselectAllUnits();
			}
		}
		else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.TERRAMOD) {
			GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
		}
		else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.EDITMAP) {
			// Do nothing
		}
		else if (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.BUILD || GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.UNIT) {
			GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.BUILD;
			GameSpace.instance.unitToBuildManager.unitToBuild = null;
			GameSpace.instance.unitToBuildManager.visible = false;
			UnselectAllUnits();
		}
		// Clear button selections
		ResetButtonSelectionIndicators();
		
		// Clear AE selections (Else is does not change the legal sites structure correctly)
		aeTowerAffectUnitsAreSelected = false;
	}
	
	/// <summary>
	/// Each toggle reads the current state and passes the opposite to the matching setter.
	/// </summary>
	public void ToggleShowDigitalisGrowth() {
		SetShowDigitalisGrowth(!GameSpace.instance.digitalis.showGrowth);
	}
	
	/// <summary>
	/// Passes transparentAC unchanged because the setter stores the inverse. With transparentAC
	/// true, choice is true and transparentAC becomes false, so each call flips it.
	/// </summary>
	public void ToggleShowOpaqueAC() {
		SetShowOpaqueAC(GameSpace.instance.creeperSimulation.transparentAC);
	}
	
	public void ToggleShowCNInfoPanels() {
		SetShowCNInfoPanels(!GameSpace.instance.showCommandNodeInfoPanels);
	}
	
	public void ToggleShowSoylent() {
		SetShowSoylent(!GameSpace.instance.creeperSimulation.showPowerSections);
	}
	
	public void ToggleShowExplosions() {
		SetShowExplosions(!GameSpace.instance.showExplosions);
	}
	
	public void ToggleShowMist() {
		SetShowMist(!GameSpace.instance.creeperSimulation.showMist);
	}
	
	public void ToggleShowAirUnits() {
		SetShowAirUnits(!GameSpace.instance.opaqueAirUnits);
	}
	
	public void ToggleShowCreeper() {
		SetShowCreeper(!GameSpace.instance.creeperSimulation.showCreeperSections);
	}
	
	/// <summary>
	/// Each setter applies the choice to the live game, and most also store it in GameSettings and
	/// write the settings out before refreshing the visibility pane.
	/// </summary>
	public void SetShowDigitalisGrowth(bool choice) {
		GameSpace.instance.digitalis.showGrowth = choice;
		GameSettings.showDGrowth = choice;
		GameSettings.Write();
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	public void SetShowOpaqueAC(bool choice) {
		GameSpace.instance.creeperSimulation.transparentAC = !choice;
		GameSettings.showOpaqueAC = choice;
		GameSettings.Write();
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	public void SetShowCNInfoPanels(bool choice) {
		GameSpace.instance.showCommandNodeInfoPanels = choice;
		GameSettings.showCNInfoPanels = choice;
		GameSettings.Write();
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	public void SetShowSoylent(bool choice) {
		GameSpace.instance.creeperSimulation.showPowerSections = choice;
		GameSettings.showSoylent = choice;
		GameSettings.Write();
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	public void SetShowExplosions(bool choice) {
		GameSpace.instance.showExplosions = choice;
		GameSettings.showExplosions = choice;
		GameSettings.Write();
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	public void SetShowMist(bool choice) {
		GameSpace.instance.creeperSimulation.showMist = choice;
		GameSettings.showMist = choice;
		GameSettings.Write();
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	/// <summary>
	/// Unlike the setters above, the air unit and creeper choices are applied without being stored
	/// in GameSettings.
	/// </summary>
	public void SetShowAirUnits(bool choice) {
		GameSpace.instance.opaqueAirUnits = choice;
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	public void SetShowCreeper(bool choice) {
		GameSpace.instance.creeperSimulation.showCreeperSections = choice;
		VisibilityHandlers.UpdateVisibilityPane();
	}
	
	/// <summary>
	/// The buttons for each of the three command node slots toggle that slot. An empty slot starts
	/// a "CommandNode" placement, and an occupied one has its node destroyed. The slot number is
	/// stored for OnMyMouseUp, which deploys the node there.
	/// </summary>
	private void HandleCNButton(int commandNodeNumber) {
		this.commandNodeNumber = commandNodeNumber;
		CommandNodeManager cnm = GameSpace.instance.GetCommandNode(commandNodeNumber);
		if (cnm == null) {
			GameSpace.instance.unitToBuildManager.visible = true;
			GameSpace.instance.unitToBuildManager.unitToBuild = "CommandNode";
		}
		else {
			cnm.DestroyUnit(false, 1f, true);
		}
	}
	
	/// <summary>
	/// Cancel first so any earlier placement, selection and highlight are cleared before this
	/// button's highlight is set.
	/// </summary>
	public void OnBuildCN1ButtonDown() {
		OnCancelButtonDown();
		HandleCNButton(0);
		SetButtonSelectionIndicator("BuildButtonCommandNode0", true);
	}
	
	public void OnBuildCN2ButtonDown() {
		OnCancelButtonDown();
		HandleCNButton(1);
		SetButtonSelectionIndicator("BuildButtonCommandNode1", true);
	}
	
	public void OnBuildCN3ButtonDown() {
		OnCancelButtonDown();
		HandleCNButton(2);
		SetButtonSelectionIndicator("BuildButtonCommandNode2", true);
	}
	
	/// <summary>
	/// A limit of 0 forbids the unit, a negative limit means unlimited, and a positive limit needs
	/// a remaining count above zero. For example, limit 3 with 0 remaining returns false.
	/// </summary>
	private bool CanBuildUnit(string unit) {
		int limit = UnitSettings.GetUnitLimit(unit);
		if (limit == 0) {
			return false;
		}
		else if (limit < 0) {
			return true;
		}
		else {
			return UnitSettings.GetRemainingCount(unit) > 0;
		}
	}
	
	/// <summary>
	/// Every build button follows this pattern. The limit is checked before cancelling, so pressing
	/// an unavailable unit leaves the current placement untouched. The resource name of the prefab
	/// then becomes the unit to build, its ghost is shown, and the button is highlighted.
	/// </summary>
	public void OnBuildButtonCollectorDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_COLLECTOR)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Collector";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonCollector", true);
	}
	
	public void OnBuildButtonRelayDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_RELAY)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Relay";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonRelay", true);
	}
	
	public void OnBuildButtonReactorDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_REACTOR)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Reactor";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonReactor", true);
	}
	
	public void OnBuildButtonShieldDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_SHIELD)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "ShieldGenerator";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonShield", true);
	}
	
	public void OnBuildButtonOreMineDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_OREMINE)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "OreMine";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonOreMine", true);
	}
	
	public void OnBuildButtonSiphonDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_SIPHON)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Siphon";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonSiphon", true);
	}
	
	public void OnBuildButtonTerpDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_TERP)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "TerraPod";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonTerp", true);
	}
	
	public void OnBuildButtonGuppyDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_GUPPYPAD)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "SupplyDroneLandingPad";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonGuppy", true);
	}
	
	/// <summary>
	/// Tech upgrade buttons only forward a tech name to the numen and do nothing when no numen
	/// exists.
	/// </summary>
	public void OnTechPacketSpeedButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechPacketSpeed");
		}
	}
	
	public void OnTechEnergyStorageButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechEnergyStorage");
		}
	}
	
	public void OnTechACStorageButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechACStorage");
		}
	}
	
	public void OnTechEnergyEfficiencyButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechEnergyEfficiency");
		}
	}
	
	public void OnTechOreEfficiencyButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechOreEfficiency");
		}
	}
	
	public void OnTechBuildSpeedButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechBuildSpeed");
		}
	}
	
	public void OnTechFireRateButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechFireRate");
		}
	}
	
	public void OnTechFireRangeButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechFireRange");
		}
	}
	
	public void OnTechMoveSpeedButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.UpgradeTech("TechMoveSpeed");
		}
	}
	
	/// <summary>
	/// The numen target is chosen from the discharge slider's current value.
	/// </summary>
	public void OnDischargeButtonDown() {
		if (GameSpace.instance.numen != null) {
			GameSpace.instance.numen.ChooseTarget(UberFind.Find("NumenPanel", "DischargeSlider").GetComponent<UISlider>().sliderValue);
		}
	}
	
	public void OnBuildButtonCannonDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_PULSECANNON)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "PulseCannon";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonCannon", true);
	}
	
	public void OnBuildButtonMortarDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_MORTAR)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Mortar";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonMortar", true);
	}
	
	public void OnBuildButtonStraferDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_STRAFERPAD)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "StrafeDroneLandingPad";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonStrafer", true);
	}
	
	public void OnBuildButtonBomberDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_BOMBERPAD)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "BomberDroneLandingPad";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonBomber", true);
	}
	
	public void OnBuildButtonNullifierDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_NULLIFIER)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Nullifier";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonNullifier", true);
	}
	
	public void OnBuildButtonSprayerDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_SPRAYER)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Sprayer";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonSprayer", true);
	}
	
	public void OnBuildButtonBeamDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_BEAM)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "ParticleBeam";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonBeam", true);
	}
	
	public void OnBuildButtonSniperDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_SNIPER)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Sniper";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonSniper", true);
	}
	
	public void OnBuildButtonNumenDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_NUMEN)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Numen";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonNumen", true);
	}
	
	public void OnBuildButtonBerthaDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_BERTHA)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Bertha";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonBertha", true);
	}
	
	public void OnBuildButtonThorDown() {
		if (!CanBuildUnit(UnitSettings.UNIT_THOR)) {
			return;
		}
		OnCancelButtonDown();
		GameSpace.instance.unitToBuildManager.unitToBuild = "Thor";
		GameSpace.instance.unitToBuildManager.visible = true;
		SetButtonSelectionIndicator("BuildButtonThor", true);
	}
	
	/// <summary>
	/// Clears the highlight on all 22 build and command node buttons that the build handlers can
	/// set.
	/// </summary>
	private void ResetButtonSelectionIndicators() {
		SetButtonSelectionIndicator("BuildButtonCollector", false);
		SetButtonSelectionIndicator("BuildButtonRelay", false);
		SetButtonSelectionIndicator("BuildButtonReactor", false);
		SetButtonSelectionIndicator("BuildButtonShield", false);
		SetButtonSelectionIndicator("BuildButtonOreMine", false);
		SetButtonSelectionIndicator("BuildButtonSiphon", false);
		SetButtonSelectionIndicator("BuildButtonTerp", false);
		SetButtonSelectionIndicator("BuildButtonGuppy", false);
		SetButtonSelectionIndicator("BuildButtonCannon", false);
		SetButtonSelectionIndicator("BuildButtonMortar", false);
		SetButtonSelectionIndicator("BuildButtonStrafer", false);
		SetButtonSelectionIndicator("BuildButtonBomber", false);
		SetButtonSelectionIndicator("BuildButtonNullifier", false);
		SetButtonSelectionIndicator("BuildButtonSprayer", false);
		SetButtonSelectionIndicator("BuildButtonBeam", false);
		SetButtonSelectionIndicator("BuildButtonSniper", false);
		SetButtonSelectionIndicator("BuildButtonCommandNode0", false);
		SetButtonSelectionIndicator("BuildButtonCommandNode1", false);
		SetButtonSelectionIndicator("BuildButtonCommandNode2", false);
		SetButtonSelectionIndicator("BuildButtonNumen", false);
		SetButtonSelectionIndicator("BuildButtonBertha", false);
		SetButtonSelectionIndicator("BuildButtonThor", false);
	}
	
	/// <summary>
	/// Caches each button's "Selection" child by button name so UberFind runs once per button. A
	/// missing child is cached as null and SetUIComponentColor then skips it.
	/// </summary>
	private Dictionary<string, Transform> buttonCache = new Dictionary<string, Transform>();
	/// <summary>
	/// Selection is shown by alpha alone: 1 shows the highlight sprite and 0 hides it.
	/// </summary>
	public void SetButtonSelectionIndicator(string buttonName, bool selected) {
		if (!buttonCache.ContainsKey(buttonName)) {
			buttonCache[buttonName] = UberFind.Find("BuildPanelAnchor", buttonName).transform.Find("Selection");
		}
		Transform tweenTarget = buttonCache[buttonName];
        if (selected)
        {
			SetUIComponentColor(tweenTarget, new Color(1f, 1f, 1f, 1f));
		}
		else {
			SetUIComponentColor(tweenTarget, new Color(1f, 1f, 1f, 0f));
		}
	}

    void SetUIComponentColor(Transform tweenTarget, Color c) {
		if (tweenTarget != null) {
			tweenTarget.GetComponent<UISlicedSprite>().color = c;
		}
	}
	
	/// <summary>
	/// Destroys before cancelling because the cancel clears the selection that DestroySelectedUnits
	/// reads.
	/// </summary>
	public void OnDestroyButtonDown() {
		DestroySelectedUnits();
		OnCancelButtonDown();
	}
	
	/// <summary>
	/// The mode is read before cancelling because the cancel switches TERRAMOD back to BUILD.
	/// Pressing the button while already in terramod therefore just leaves it. On entry, a hint
	/// label shows the key bound to picking the terrain height under the mouse.
	/// </summary>
	public void OnTerraformButtonDown() {
		bool wasInTerraModMode = (GameSpace.instance.displayMode == GameSpace.DISPLAY_MODE.TERRAMOD);
		OnCancelButtonDown();
		if (!wasInTerraModMode) {
			GameSpace.instance.displayMode = GameSpace.DISPLAY_MODE.TERRAMOD;
			InputManager.KeyMapping setTerrainToolKeyMapping = InputManager.GetKeyMapping("SetBrushToTerrain");
			UberFind.Find("UI Root (2D)", "PickLabel").GetComponent<UILabel>().text = "[ffffa0]\"" + InputManager.GetKeyText(setTerrainToolKeyMapping.primaryModifier, setTerrainToolKeyMapping.primaryKey) + "\"  to select terrain height under mouse.";
		}
	}
	
	public void OnForgeButtonDown() {
		if (GameSpace.instance.numen != null) {
			OnCancelButtonDown();
			GameSpace.instance.numen.selected = true;
		}
	}
	
	/// <summary>
	/// Updates previews for the cell under the cursor, in priority order. With a build ghost
	/// showing nothing is drawn; with orbital fire on, the target marker follows the cell;
	/// otherwise every selected unit gets a preview of where a click would send it.
	/// </summary>
	private void OnMouseMoveGameSpaceCell(Vector2 gameSpaceCoords) {
		// This method is only used for indicating the end-points of movements and the move paths for moving units
		
		if (GameSpace.instance.unitToBuildManager.visible) {
			// Dont draw ghosts - it will be the unit to build if anything
			// But clear the ghosts - we don't want them around if we build a unit over them, or to move them
		}
		else if (orbitalFireMode != 0) {
			if (!orbitalWeaponTargetIndicator.GetComponent<Renderer>().enabled) {
				orbitalWeaponTargetIndicator.GetComponent<Renderer>().enabled = true;
			}
			orbitalWeaponTargetIndicator.transform.position = new Vector3(GameSpace.instance.GetWorldX((int)gameSpaceCoords.x), GameSpace.instance.GetWorldY((int)gameSpaceCoords.y), -0.01f);
		}
		else if (selectedUnitCount > 0) {
			Vector2 selectedUnitStart;
			MoveManager[] selectedMovingUnits;
			LandingPadManager[] selectedLandingPadUnits;
			SupplyDroneLandingPadManager[] selectedSupplyDroneLandingPadUnits;
			BerthaManager[] selectedBerthaUnits;
			NumenManager[] selectedNumenManagers;
			ThorManager[] selectedThorManagers;
			CarryAllLandingPadManager[] selectedCarryAllLandingPadUnits;
			GetSelectedUnits(
				out selectedUnitStart
				, out selectedMovingUnits
				, out selectedLandingPadUnits
				, out selectedSupplyDroneLandingPadUnits
				, out selectedCarryAllLandingPadUnits
				, out selectedBerthaUnits
				, out selectedNumenManagers
				, out selectedThorManagers
				);
			
			// All temporary targets are reset first so units skipped below, such as ones still
			// building, show no preview.
			if (selectedMovingUnits.Length > 0) {
				foreach(MoveManager selectedUnit in selectedMovingUnits) {
					selectedUnit.tempTargetGameSpaceCoords = new Vector2(-1, -1);
				}
				int rangeHint = 1;
				Dictionary<int, int> placements = new Dictionary<int, int>();
				foreach(MoveManager selectedUnit in selectedMovingUnits) {
					if (selectedUnit.isBuilding) {
						continue;
					}
					// diff is the unit's offset from the group's start cell. With the formation
					// key held the target keeps that offset: start (10,10), unit at (12,9) and
					// cursor (50,40) give diff (-2,1) and target (52,39). Without the key every
					// unit targets the cursor cell.
					int diffX = (int)selectedUnitStart.x - selectedUnit.gameSpaceX;
					int diffY = (int)selectedUnitStart.y - selectedUnit.gameSpaceY;
					int newX;
					int newY;
					if (!keyGPressed) {
						newX = (int)gameSpaceCoords.x;
						newY = (int)gameSpaceCoords.y;
					}
					else {
						newX = (int)gameSpaceCoords.x - diffX;
						newY = (int)gameSpaceCoords.y - diffY;
					}
					// A negative x is the clear signal sent by the multi-select key press; it
					// removes the preview.
					if (gameSpaceCoords.x < 0) {
						selectedUnit.tempTargetGameSpaceCoords = new Vector2(-1, -1);
					}
					else if (GameSpace.instance.IsLegalPosition(selectedUnit, newX, newY)) {
						selectedUnit.tempTargetGameSpaceCoords = new Vector2(newX, newY);
					}
					else if (selectedMovingUnits.Length > 1) {
						// For an illegal target with several units, a nearby free cell is searched
						// for starting at ring 1. placements is shared across units so two units
						// are not parked on the same cells. A lone unit keeps its illegal target.
						rangeHint = 1;
						Vector2 newCoords = ParkUnit(selectedUnit, newX, newY, ref rangeHint, ref placements);
						selectedUnit.tempTargetGameSpaceCoords = newCoords;
					}
					else {
						selectedUnit.tempTargetGameSpaceCoords = new Vector2(newX, newY);
					}
				}
			}
			// Landing pads and Thors preview either their start or their finish cell depending on
			// whether a flight is already being targeted.
			if (selectedLandingPadUnits.Length > 0) {
				if (flyingUnitsMode) {
					foreach(LandingPadManager selectedUnit in selectedLandingPadUnits) {
						selectedUnit.SetTempFinish((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
					}
				}
				else {
					foreach(LandingPadManager selectedUnit in selectedLandingPadUnits) {
						selectedUnit.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
					}
				}
			}
			
			if (selectedSupplyDroneLandingPadUnits.Length > 0) {
				foreach(SupplyDroneLandingPadManager sdlpm in selectedSupplyDroneLandingPadUnits) {
					sdlpm.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
				}
			}
			
			if (selectedCarryAllLandingPadUnits.Length > 0) {
				foreach(CarryAllLandingPadManager calpm in selectedCarryAllLandingPadUnits) {
					calpm.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
				}
			}
			
			if (selectedBerthaUnits.Length > 0) {
				foreach(BerthaManager bm in selectedBerthaUnits) {
					bm.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
				}
			}
			
			// A numen previews a target only while it is in target mode.
			if (selectedNumenManagers.Length > 0) {
				foreach(NumenManager nm in selectedNumenManagers) {
					if (nm.targetMode) {
						nm.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
					}
				}
			}
			
			if (selectedThorManagers.Length > 0) {
				if (flyingUnitsMode) {
					foreach(ThorManager tm in selectedThorManagers) {
						tm.SetTempFinish((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
					}
				}
				else {
					foreach(ThorManager tm in selectedThorManagers) {
						tm.SetTempStart((int)gameSpaceCoords.x, (int)gameSpaceCoords.y);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// float.MaxValue marks no pan in progress; HandleGameInteraction pans only when x differs from
	/// it.
	/// </summary>
	private Vector3 moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
	
	/// <summary>
	/// The right button's role comes from InputManager: it either grabs the map for panning or acts
	/// as cancel.
	/// </summary>
	private void OnMyRightMouseDown() {
		if (mouseDisabled) {
			return;
		}
		if (GameSpace.instance.alternateControlMode) {
			return;
		}
		if (InputManager.rightClick == InputManager.MouseAction.MovesMap) {
			moveMapStart = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		}
		else if (InputManager.rightClick == InputManager.MouseAction.Cancels) {
			OnCancelButtonDown();
		}
	}
	
	/// <summary>
	/// Release ends panning only when the right button is set to move the map.
	/// </summary>
	private void OnMyRightMouseUp() {
		if (mouseDisabled) {
			return;
		}
		if (GameSpace.instance.alternateControlMode) {
			return;
		}
		if (InputManager.rightClick == InputManager.MouseAction.MovesMap) {
			moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		}
	}
	
	/// <summary>
	/// The middle button follows the same rules as the right button using its own setting.
	/// </summary>
	private void OnMyMiddleMouseDown() {
		if (mouseDisabled) {
			return;
		}
		if (GameSpace.instance.alternateControlMode) {
			return;
		}
		if (InputManager.middleClick == InputManager.MouseAction.MovesMap) {
			moveMapStart = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		}
		else if (InputManager.middleClick == InputManager.MouseAction.Cancels) {
			OnCancelButtonDown();
		}
	}
	
	private void OnMyMiddleMouseUp() {
		if (mouseDisabled) {
			return;
		}
		if (GameSpace.instance.alternateControlMode) {
			return;
		}
		if (InputManager.middleClick == InputManager.MouseAction.MovesMap) {
			moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		}
	}
	
	/// <summary>
	/// Handles an accepted left press in priority order: double click selection, build placement,
	/// orbital fire, moving selected units, and finally selecting, toggling or starting a box drag.
	/// The press time and cell are stored at the end for double click detection.
	/// </summary>
	private void OnMyMouseDown() {
		if (mouseDisabled) {
			return;
		}
		if (GameSpace.instance.alternateControlMode) {
			return;
		}
		
		Vector3 coords = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(coords.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(coords.y);
		
		bool doubleClick = false;
		
		// Marks that the next release belongs to an accepted press.
		mouseWasDown = true;
		
		// A double click is a press within 0.3 s on the same cell as the previous press.
		// doubleClickStart is not refreshed by a double click, so a third press still within 0.3 s
		// of the first also counts.
		if (Time.time - doubleClickStart < 0.3f && gameSpaceX == lastGameSpaceX && gameSpaceY == lastGameSpaceY) {
			doubleClick = true;
			DoubleClickSelect();
		}
		else if (GameSpace.instance.unitToBuildManager.visible) {
			// Records the cell where a multi-placement drag starts; command nodes are always
			// placed singly.
			if (GameSpace.instance.unitToBuildManager.unitToBuild != "CommandNode") {
				GameSpace.instance.unitToBuildManager.multiModeStartPoint = new Vector2(gameSpaceX, gameSpaceY);
			}
		}
		else if (orbitalFireMode != 0) {
			GameSpace.instance.FireOrbitalWeapon(orbitalFireMode, gameSpaceX, gameSpaceY, false);
		}
		else if (selectedUnitCount > 0 && !multiSelectKey && MovingUnitsSelected()) {
			// No move is issued if cancel fired earlier in this call. flyingUnitsMode becomes true
			// when a pad or Thor only received its start point.
			if (!cancelButtonDown) {
				flyingUnitsMode = MoveSelectedUnits(gameSpaceX, gameSpaceY);
			}
		}
		else {
			// Without multi-select, the old selection is cancelled before the toggle, so a plain
			// click leaves only the clicked unit selected.
			if (!multiSelectKey && selectedUnitCount > 0) {
				OnCancelButtonDown();
			}
			UnitManager clickGhostOwner;
			// A click on a unit toggles that unit, and a click on a visible ghost toggles the
			// ghost's owner. The preview is then drawn at once for the new selection.
			UnitManager um = GetClickedUnit(out clickGhostOwner);
			if (um != null) {
				um.selected = !um.selected;
				if (!multiSelectKey) {
					OnMouseMoveGameSpaceCell(new Vector2(gameSpaceX, gameSpaceY));	// This is not done for other place/move cases because it kind of steps on going into flying mode with a landing pad first unit
				}
			}
			else if (clickGhostOwner != null) {
				clickGhostOwner.selected = !clickGhostOwner.selected;
				if (!multiSelectKey) {
					OnMouseMoveGameSpaceCell(new Vector2(gameSpaceX, gameSpaceY));	// This is not done for other place/move cases because it kind of steps on going into flying mode with a landing pad first unit
				}
			}
			else {
				// A press on empty map starts a box selection from this world point.
				dragMode = true;
				dragStart = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			}
		}
		
		if (!doubleClick) {
			doubleClickStart = Time.time;
		}
		lastGameSpaceX = gameSpaceX;
		lastGameSpaceY = gameSpaceY;
	}
	
	/// <summary>
	/// Pairs each release with an accepted press so releases after presses over menus or with the
	/// mouse disabled are ignored.
	/// </summary>
	private bool mouseWasDown = false;
	
	/// <summary>
	/// Finishes what the matching press began. A pending flight gets its destination, a box drag
	/// selects units inside the box, and otherwise a visible build ghost is placed at the cell
	/// under GameSpace's lastMousePosition.
	/// </summary>
	private void OnMyMouseUp() {
		if (!mouseWasDown) {
			return;
		}
		
		Vector3 coords = mainCamera.ScreenToWorldPoint(GameSpace.instance.lastMousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(coords.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(coords.y);
		
		// The second click of a flight sets the destination unless the release is over a menu or
		// cancel fired during this call. Flight targeting ends only when the release is over the
		// map.
		if (flyingUnitsMode && !multiSelectKey) {
			if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)) {
				if (!cancelButtonDown) {
					MoveSelectedUnits(gameSpaceX, gameSpaceY);
				}
				flyingUnitsMode = false;
			}
		}
		else if (dragMode) {
			Vector3 dragEnd = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			// Box centred on the midpoint of the drag with the absolute width and height, and 200
			// deep so z does not matter. A drag from (0,0) to (4,-2) gives centre (2,-1) and size
			// (4,2,200).
			Bounds bounds = new Bounds(new Vector3(dragStart.x + (dragEnd.x - dragStart.x) / 2, dragStart.y + (dragEnd.y - dragStart.y) / 2, 0f), new Vector3(Mathf.Abs(dragEnd.x - dragStart.x), Mathf.Abs(dragEnd.y - dragStart.y), 200));
			DragSelect(bounds);
			dragMode = false;
		}
		else { // This indicates a single select and not a drag
			if (!IsOverMenu(Input.mousePosition.x, Input.mousePosition.y)) {
				if (GameSpace.instance.unitToBuildManager.visible) {
					List<UnitManager> occupied;
					// Secondary ghosts from a multi-placement are built first, each one only if
					// its own position is legal.
					if (GameSpace.instance.unitToBuildManager.secondaryUTBMs.Count > 0) {
						foreach(UnitToBuildManager utbm in GameSpace.instance.unitToBuildManager.secondaryUTBMs) {
							int utbmLocX = GameSpace.instance.GetGameSpaceX(utbm.transform.localPosition.x);
							int utbmLocY = GameSpace.instance.GetGameSpaceY(utbm.transform.localPosition.y);
							if (utbm.IsLegalPosition(utbmLocX, utbmLocY, out occupied)) {
								CreateUnit(utbm.unitToBuild, utbmLocX, utbmLocY);
							}
						}
					}
					
					// The main ghost is then built if legal. Command nodes are deployed at world
					// coordinates into the stored slot.
					if (GameSpace.instance.unitToBuildManager.IsLegalPosition(gameSpaceX, gameSpaceY, out occupied)) {
						AudioController.Play("unitPlaced");
						string unitToBuild = GameSpace.instance.unitToBuildManager.unitToBuild;
						if (unitToBuild == "CommandNode") {
							GameSpace.instance.DeployCommandNode(commandNodeNumber, coords.x, coords.y);
							OnCancelButtonDown();
						}
						else {
							CreateUnit(unitToBuild, gameSpaceX, gameSpaceY);
							// Numen and tech pod placements end the build mode after one unit;
							// other units keep the ghost for repeated placement.
							if (unitToBuild == "Numen") {
								OnCancelButtonDown();
							}
							
							if (
							unitToBuild == "TechPodPacketSpeed"
							|| unitToBuild == "TechPodEnergyStorage"
							|| unitToBuild == "TechPodACStorage"
							|| unitToBuild == "TechPodFireRange"
							|| unitToBuild == "TechPodFireRate"
							|| unitToBuild == "TechPodMoveSpeed"
							|| unitToBuild == "TechPodCollectorEfficiency"
							|| unitToBuild == "TechPodReactorEfficiency"
							|| unitToBuild == "TechPodOreMineEfficiency"
							) {
								BuildHandlers.UpdateTechLabels();
								OnCancelButtonDown();
							}
						}
					}
				}
			}
		}
		
		// Any multi-placement drag ends with the release, whatever branch ran.
		GameSpace.instance.unitToBuildManager.multiModeStartPoint = new Vector2(-1, -1);
		
		mouseWasDown = false;
	}
	
	/// <summary>
	/// Sets every unit with the same GameObject name within 15 cells of the clicked unit to the
	/// clicked unit's current selected state. Comparing squared distance avoids a square root:
	/// offset (10,11) gives 221 &lt; 225 and is included, offset (12,9) gives 225 and is not.
	/// </summary>
	private void DoubleClickSelect() {
		const int DoubleClickRadius = 225;// = 15 * 15 - this is squared so we dont have to take roots
		UnitManager clickGhostOwner;
		UnitManager um = GetClickedUnit(out clickGhostOwner);
		if (um != null) {
			
			string unitName = um.gameObject.name;
			bool select = um.selected;
			
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
			UnitManager ums;
			foreach(GameObject go in gameObjects) {
				ums = go.GetComponent<UnitManager>();
				if (ums != null && go.name == unitName) {
					int diffX = ums.gameSpaceX - um.gameSpaceX;
					int diffY = ums.gameSpaceY - um.gameSpaceY;
					int dist2 = diffX * diffX + diffY * diffY;
					if (dist2 < DoubleClickRadius) {
						ums.selected = select;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// True if any selected unit can be given a destination: movers, landing pads, supply pads,
	/// Berthas, Thors, and numens in target mode.
	/// </summary>
	public bool MovingUnitsSelected() {
		GameObject[] sprites = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject s in sprites) {
			um = s.GetComponent<UnitManager>();
			if (um.selected) {
				if (um is MoveManager || um is LandingPadManager || um is SupplyDroneLandingPadManager || um is BerthaManager || (um is NumenManager && (um as NumenManager).targetMode) || um is ThorManager) {
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Adds to the selection every unit anywhere on the map whose exact type matches a type already
	/// selected.
	/// </summary>
	public void SelectSimilar() {
		HashSet<Type> unitTypesSelected = new HashSet<Type>();
		
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject go in gameObjects) {
			um = go.GetComponent<UnitManager>();
			if (um != null && um.selected) {
				unitTypesSelected.Add(um.GetType());
			}
		}
		
		foreach(Type unitType in unitTypesSelected) {
			foreach(GameObject go in gameObjects) {
				um = go.GetComponent<UnitManager>();
				if (um != null && !um.selected && unitType.Equals(um.GetType())) {
					um.selected = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Finds a free legal cell near a target by scanning square rings outward, from rangeHint up to
	/// 49. Each ring checks its top and bottom rows left to right, then both side columns without
	/// the corners. For range 1 around (5,5) that is (4..6, 4), (4..6, 6), then (4,5) and (6,5).
	/// The first legal cell not in placements is claimed and returned.
	/// </summary>
	private Vector2 ParkUnit(UnitManager um, int gameSpaceX, int gameSpaceY, ref int rangeHint, ref Dictionary<int, int> placements) {
		const int maxRange = 50;
		int range = rangeHint;
		for(; range < maxRange; range++) {
			int u;
			int v = gameSpaceX - range;
			for(; v <= gameSpaceX + range; v++) {
				if (v >= 0 && v < GameSpace.GAMESPACE_WIDTH) {
					u = gameSpaceY - range;
					if (u >= 0 && u < GameSpace.GAMESPACE_HEIGHT) {
						if (GameSpace.instance.IsLegalPosition(um, v, u) && !PlacementTaken(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
							rangeHint = range;
							AddPlacement(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
							return new Vector2(v, u);
						}
					}
					u = gameSpaceY + range;
					if (u >= 0 && u < GameSpace.GAMESPACE_HEIGHT) {
						if (GameSpace.instance.IsLegalPosition(um, v, u) && !PlacementTaken(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
							rangeHint = range;
							AddPlacement(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
							return new Vector2(v, u);
						}
					}
				}
			}
			u = gameSpaceY - range + 1;
			for(; u <= gameSpaceY + range - 1; u++) {
				if (u >= 0 && u < GameSpace.GAMESPACE_HEIGHT) {
					v = gameSpaceX - range;
					if (v >= 0 && v < GameSpace.GAMESPACE_WIDTH) {
						if (GameSpace.instance.IsLegalPosition(um, v, u) && !PlacementTaken(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
							rangeHint = range;
							AddPlacement(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
							return new Vector2(v, u);
						}
					}
					v = gameSpaceX + range;
					if (v >= 0 && v < GameSpace.GAMESPACE_WIDTH) {
						if (GameSpace.instance.IsLegalPosition(um, v, u) && !PlacementTaken(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight)) {
							rangeHint = range;
							AddPlacement(ref placements, v, u, um.unitGameSpaceWidth, um.unitGameSpaceHeight);
							return new Vector2(v, u);
						}
					}
				}
			}
		}
		// No cell within range 49 was free, so (-1,-1) is returned as an unusable target.
		rangeHint = range;
		return new Vector2(-1, -1);
	}
	
	/// <summary>
	/// Tests the unit's footprint, which spans width / 2 cells on each side of the centre. Integer
	/// division makes widths 2 and 3 both cover 3 cells. Cells off the map are skipped, and keys
	/// use the same row-major index as the map data.
	/// </summary>
	private bool PlacementTaken(ref Dictionary<int, int> placements, int locX, int locY, int width, int height) {
		int halfWidth = width / 2;
		int halfHeight = height / 2;
		for(int u = locY - halfHeight; u <= locY + halfHeight; u++) {
			for(int v = locX - halfWidth; v <= locX + halfWidth; v++) {
				if (v >= 0 && u >= 0 && v < GameSpace.GAMESPACE_WIDTH && u < GameSpace.GAMESPACE_HEIGHT) {
					if (placements.ContainsKey(v + u * GameSpace.GAMESPACE_WIDTH)) {
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Claims the footprint cells. Dictionary.Add throws on a key that already exists, which the
	/// PlacementTaken check before each call avoids; only the keys are used.
	/// </summary>
	private void AddPlacement(ref Dictionary<int, int> placements, int locX, int locY, int width, int height) {
		int halfWidth = width / 2;
		int halfHeight = height / 2;
		for(int u = locY - halfHeight; u <= locY + halfHeight; u++) {
			for(int v = locX - halfWidth; v <= locX + halfWidth; v++) {
				if (v >= 0 && u >= 0 && v < GameSpace.GAMESPACE_WIDTH && u < GameSpace.GAMESPACE_HEIGHT) {
					placements.Add(v + u * GameSpace.GAMESPACE_WIDTH, 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Adds movers and landing pads whose colliders touch the box to the selection; nothing is
	/// deselected, and command nodes are skipped. The preview is then refreshed at the release cell
	/// unless multi-select is held.
	/// </summary>
	private void DragSelect(Bounds bounds) {
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject go in gameObjects) {
			um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um is CommandNodeManager) {
					continue;
				}
				else if (um is MoveManager || um is LandingPadManager) {
					if (go.GetComponent<Collider>().bounds.Intersects(bounds)) {
						um.selected = true;
					}
				}
			}
		}
		
		Vector3 coords = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(coords.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(coords.y);
		
		if (!multiSelectKey) {
			OnMouseMoveGameSpaceCell(new Vector2(gameSpaceX, gameSpaceY));	// This is not done for other place/move cases because it kind of steps on going into flying mode with a landing pad first unit
		}
	}
	
	/// <summary>
	/// Loads the prefab named unit + "Ghost"; a missing prefab gives null. The owner is stored in
	/// the ghost's MetaData so a click on the ghost can select the owner. A non-interactive ghost
	/// loses its collider so raycasts pass through it. The prefab must carry a MetaData component.
	/// </summary>
	public GameObject CreateGhost(string unit, UnitManager owner, bool interactive) {
		string resourceName = unit + "Ghost";
		UnityEngine.Object ghostResource = Resources.Load(resourceName);
		if (ghostResource == null) {
			return null;	// The absence of ghost resource is allowed
		}
		GameObject ghost = (GameObject)Instantiate(ghostResource
			, new Vector3(0f, 0f, 0f)
			, Quaternion.identity
			);
		if (ghost != null) {
			ghost.name = resourceName;
            MetaData md = ghost.GetComponent<MetaData>();
			md.Add("owner", owner);
			if (!interactive) {
				Component c = ghost.GetComponent<Collider>();
				if (c != null) {
					Destroy(c);
				}
			}
		}
		return ghost;
	}
	
	/// <summary>
	/// Applies the colour to this object's sprite and then recursively to every child, so composite
	/// units change colour as a whole.
	/// </summary>
	public void SetUnitColor(Color c, GameObject go) {
		if (go == null) {
			return;
		}
		
		SpriteRoot sr = go.GetComponent<SpriteRoot>();
		if (sr != null) {
			sr.SetColor(c);
		}
		
		foreach (Transform transform in go.transform) {
			SetUnitColor(c, transform.gameObject);
		}
	}
	
	/// <summary>
	/// Raycasts through every collider under the cursor. Hits on drones and carry-alls resolve to
	/// their landing pads; fly units count only when air units are opaque. A hit on a visible ghost
	/// reports the ghost's owner through the out parameter. Among units, the one with the lowest
	/// local z is returned.
	/// </summary>
	private UnitManager GetClickedUnit(out UnitManager clickedGhostOwner) {
		clickedGhostOwner = null;
		Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] hitAny = Physics.RaycastAll(ray);
		if (hitAny.Length == 0) {
			return null;
		}
		List<UnitManager> clickeds = new List<UnitManager>();
		for(int i = 0; i < hitAny.Length; i++) {
			RaycastHit hit = hitAny[i];
			if (hit.collider != null) {
				if (hit.collider.gameObject.tag == "UnitTag") {
					UnitManager um = (UnitManager)hit.collider.gameObject.GetComponent(typeof(UnitManager));
					if (um is FlyManager) {
						if (GameSpace.instance.opaqueAirUnits) {
							clickeds.Add((um as FlyManager).landingPadManager);
						}
					}
					else if (um is SupplyDroneManager) {
						clickeds.Add((um as SupplyDroneManager).landingPadManager);
					}
					else if (um is CarryAllManager) {
						clickeds.Add((um as CarryAllManager).landingPadManager);
					}
					else {
						clickeds.Add(um);
					}
				}
				else if (hit.collider.gameObject.tag == "GhostTag" && hit.collider.gameObject.GetComponent<Renderer>().enabled) {
					MetaData md = (MetaData)hit.collider.gameObject.GetComponent(typeof(MetaData));
					if (md != null) {
						clickedGhostOwner = (UnitManager)md.Get("owner");
					}
				}
			}
		}
		UnitManager[] clickedsA = clickeds.ToArray();
		// The comparer never returns 0, so units at equal z are ordered arbitrarily.
		Array.Sort(clickedsA, delegate(UnitManager um1, UnitManager um2) {
			return (um1.transform.localPosition.z < um2.transform.localPosition.z) ? -1 : 1;
		});
		if (clickedsA.Length > 0) {
			return clickedsA[0];
		}
		return null;
	}

	/// <summary>
	/// Returns the selected units of type T. Through the out parameters it also gives their count
	/// and the count of all selected units, so callers can tell whether the whole selection is of
	/// type T.
	/// </summary>
	public List<T> GetSelectedUnitsOfType<T>(out int numUnitsOfType, out int numUnitsTotal) where T : UnitManager {
		List<T> result = new List<T>();
		numUnitsOfType = 0;
		numUnitsTotal = 0;
		
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject go in gameObjects) {
			um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null && um.selected) {
				numUnitsTotal++;
				if (um is T) {
					numUnitsOfType++;
					result.Add((T)um);
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Destroys every selected unit except totems, command nodes, shield keys and the three
	/// artifact kinds, matching the kinds whose destroy button is hidden.
	/// </summary>
	private void DestroySelectedUnits() {
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject go in gameObjects) {
			um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um.selected) {
					if (
					um is TotemManager
					|| um is CommandNodeManager
					|| um is ShieldKeyManager
					|| um is ProspectorArtifactManager
					|| um is TechArtifactManager
					|| um is MessageArtifactManager
					) {
						continue;
					}
					um.DestroyUnit(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Uses the button label to choose the direction: "ACTIVATE" enables the selected units,
	/// anything else disables them. The unit panel is then refreshed so the label can change.
	/// </summary>
	public void DeactivateSelectedUnits() {
		bool val = false;
		if (UberFind.Find("UI Root (2D)", "UnitDeactivateButtonLabel").GetComponent<UILabel>().text == "ACTIVATE") {
			val = true;
		}
		
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject go in gameObjects) {
			UnitManager um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um.selected) {
					um.enabled = val;
				}
			}
		}
		
		GameSpace.instance.UpdateUnitPanel();
	}
	
	/// <summary>
	/// Same label-driven pattern: "ARM" arms the selected units, anything else disarms them.
	/// </summary>
	public void DisarmSelectedUnits() {
		bool val = false;
		if (UberFind.Find("UI Root (2D)", "UnitDisarmButtonLabel").GetComponent<UILabel>().text == "ARM") {
			val = true;
		}
		
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject go in gameObjects) {
			UnitManager um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um.selected) {
					um.armed = val;
				}
			}
		}
		
		GameSpace.instance.UpdateUnitPanel();
	}
	
	/// <summary>
	/// Same pattern for resupply: the label "RESUPPLY" turns resupply on, anything else turns it
	/// off.
	/// </summary>
	public void StopResupplySelectedUnits() {
		bool val = false;
		if (UberFind.Find("UI Root (2D)", "UnitStopResupplyButtonLabel").GetComponent<UILabel>().text == "RESUPPLY") {
			val = true;
		}
		
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject go in gameObjects) {
			UnitManager um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um.selected) {
					um.resupplied = val;
				}
			}
		}
		
		GameSpace.instance.UpdateUnitPanel();
	}

	/// <summary>
	/// Issues a click on a cell to every selected unit by type. A cell off the map does nothing and
	/// returns false. Most units are deselected once their order is given. Returns true when a pad
	/// or Thor only received its start point, so the caller waits for a second click to set the
	/// finish.
	/// </summary>
	private bool MoveSelectedUnits(int gameSpaceX, int gameSpaceY) {
		if (gameSpaceX < 0 || gameSpaceY < 0 || gameSpaceX >= GameSpace.GAMESPACE_WIDTH || gameSpaceY >= GameSpace.GAMESPACE_HEIGHT) {
			return false;
		}
		
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		bool potentialFlights = false;
		foreach(GameObject go in gameObjects) {
			um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um.selected) {
					if (um is SupplyDroneLandingPadManager) {
						(um as SupplyDroneLandingPadManager).SetStart(gameSpaceX, gameSpaceY);
						// SetStart can deselect the pad; the AE flag is then cleared along with
						// it.
						if (!um.selected) {	// it has been deselected because it is part of an AE group whose membership has changed.
							aeTowerAffectUnitsAreSelected = false;
						}
					}
					else if (um is CarryAllLandingPadManager) {
						(um as CarryAllLandingPadManager).SetStart(gameSpaceX, gameSpaceY);
					}
					else if (um is LandingPadManager) {
						// On the first click a pad records its start and stays selected; in flight
						// mode the click sets its finish and deselects it.
						if (!flyingUnitsMode) {
							(um as LandingPadManager).SetStart(gameSpaceX, gameSpaceY);
							potentialFlights = true;
						}
						else {
							(um as LandingPadManager).SetFinish(gameSpaceX, gameSpaceY);
							um.selected = false;
							aeTowerAffectUnitsAreSelected = false;
						}
					}
					else if (um is BerthaManager) {
						(um as BerthaManager).SetStart(gameSpaceX, gameSpaceY);
						um.selected = false;
					}
					else if (um is NumenManager) {
						if ((um as NumenManager).targetMode) {
							(um as NumenManager).SetStart(gameSpaceX, gameSpaceY);
						}
						um.selected = false;
					}
					else if (um is ThorManager) {
						if (!flyingUnitsMode) {
							(um as ThorManager).SetStart(gameSpaceX, gameSpaceY);
							potentialFlights = true;
						}
						else {
							(um as ThorManager).SetFinish(gameSpaceX, gameSpaceY);
							um.selected = false;
						}
					}
					else if (um is MoveManager) {
						if (um.isBuilding) {
							um.selected = false;
						}
						else {
							if ((um as MoveManager).MoveToTempTargetCoords(gameSpaceX, gameSpaceY)) {
								um.selected = false;
							}
							else {
								AudioController.Play("errorBeep");
							}
						}
					}
					else {
						// Units with no dedicated case are handed the clicked cell and deselected.
						um.TerrainClicked(gameSpaceX, gameSpaceY);
						um.selected = false;
					}
				}
			}
		}
		return potentialFlights;
	}
		
	
	/// <summary>
	/// Assigns the group to the selected units and takes it away from every unselected unit that
	/// had it, so a group number belongs only to the latest set.
	/// </summary>
	private void SetGroupOnUnits(int group) {
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject go in gameObjects) {
			um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um.selected) {
					um.group = group;
				}
				else if (um.group == group) {
					um.group = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Adds the group's units to the current selection without clearing it first.
	/// </summary>
	private void SelectGroup(int group) {
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject go in gameObjects) {
			um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (!um.selected && um.group == group) {
					um.selected = true;
				}
			}
		}
	}
	
	private void UnselectAllUnits() {
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		UnitManager um;
		foreach(GameObject go in gameObjects) {
			um = (UnitManager)go.GetComponent(typeof(UnitManager));
			if (um != null) {
				if (um.selected) {
					if (um.selected) {
						um.selected = false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Builds a playable unit with its collider kept and unit limits enforced unless ignoreLimits
	/// is set; the footprint outputs are discarded.
	/// </summary>
	public GameObject CreateUnit(string unit, int gameSpaceX, int gameSpaceY, bool ignoreLimits = false) {
		int unitGameSpaceWidth;
		int unitGameSpaceHeight;
		return CreateUnit(unit, gameSpaceX, gameSpaceY, false, out unitGameSpaceWidth, out unitGameSpaceHeight, true, ignoreLimits);
	}
	
	/// <summary>
	/// Builds a display-only copy at cell (0,0) without a collider or limit checks, returning its
	/// footprint in cells for the caller.
	/// </summary>
	public GameObject CreateUnitImage(string unit, out int unitGameSpaceWidth, out int unitGameSpaceHeight) {
		return CreateUnit(unit, 0, 0, true, out unitGameSpaceWidth, out unitGameSpaceHeight, false, true);
	}

	/// <summary>
	/// Creates a unit prefab from Resources by name. Cells off the map return null. For real
	/// builds, a limit other than -1 that the current count already meets returns null.
	/// </summary>
	public GameObject CreateUnit(string unit, int gameSpaceX, int gameSpaceY, bool imageOnly, out int unitGameSpaceWidth, out int unitGameSpaceHeight, bool keepCollider, bool ignoreLimits = true) {
		unitGameSpaceWidth = 0;
		unitGameSpaceHeight = 0;
		if (gameSpaceX < 0 || gameSpaceY < 0 || gameSpaceX >= GameSpace.GAMESPACE_WIDTH || gameSpaceY >= GameSpace.GAMESPACE_HEIGHT) {
			return null;
		}
		if (!imageOnly && !ignoreLimits) { // For building
			// If building not allowed, bounce
			if (UnitSettings.GetUnitLimit(unit) != -1) {
				if (UnitSettings.GetUnitLimit(unit) <= UnitSettings.GetUnitCount(unit)) {
					return null;
				}
			}
		}
		Vector3 vec3 = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), 0);
		GameObject go = null;
		// A prefab that cannot be loaded or instantiated makes Instantiate throw; that is caught
		// and reported as null.
		try {
			go = (GameObject)Instantiate(Resources.Load(unit), vec3, Quaternion.identity);
		}
		catch (Exception) {
			return null;
		}
		go.name = unit;
		// Image copies get a translucent command node, are removed from the emitter or spore tower
		// bookkeeping they joined, and are stripped of behaviour.
		if (imageOnly) {
			if (unit == "CommandNode") {
				go.GetComponent<UnitManager>().SetColorRecursive(new Color(1f, 1f, 1f, 0.6f));
			}
			if (unit == "Emitter") {
				go.GetComponent<EmitterManager>().RemoveFromDatastructures();	// It adds itself in Start()
			}
			else if (unit == "SporeTower") {
				go.GetComponent<SporeTowerManager>().RemoveFromDatastructures();	// It adds itself in Start()
			}
			RemoveUnessentialComponents(go, out unitGameSpaceWidth, out unitGameSpaceHeight, keepCollider);
			// Changing the tag from "UnitTag" keeps the image out of every unit scan in this
			// class.
			go.tag = "None";
		}
		else {
			UnitManager um = go.GetComponent<UnitManager>();
			if (um != null) {
				// Real units are lifted to their base height, their sub-managers are reset, and
				// the unit count is incremented for the limit checks.
				vec3.z = um.baseHeight;
				um.coords = vec3;
				if (um != null) {
					foreach(IManager manager in um.managers) {
						manager.Reset();
					}
				}
				UnitSettings.IncrementUnitCount(unit);
			}
		}
		return go;
	}
	
	/// <summary>
	/// Strips an image copy down to what draws it. Width and height in cells come from the last
	/// BoxCollider found, truncated: a collider 3.9 cells wide gives 3.
	/// </summary>
	private void RemoveUnessentialComponents(GameObject go, out int unitGameSpaceWidth, out int unitGameSpaceHeight, bool keepCollider) {
		unitGameSpaceWidth = 0;
		unitGameSpaceHeight = 0;
		
		Component[] components = go.GetComponentsInChildren(typeof(Component));
		
		foreach(Component comp in components) {
			if (comp is BoxCollider) {	// Obtain the size of the image when it was built
				BoxCollider bc = (BoxCollider)comp;
				unitGameSpaceWidth = (int)(bc.size.x / GameSpace.CELL_SIZE);
				unitGameSpaceHeight = (int)(bc.size.y / GameSpace.CELL_SIZE);
			}
			if (comp is Transform || comp is SpriteRoot || comp is MeshRenderer || comp is MeshFilter || comp is MetaData || (keepCollider && comp is Collider)) {
				continue;
			}
			// DestroyImmediate removes components at once, so the copy stops acting on the same
			// call.
			DestroyImmediate(comp);
		}
		
		// The shadow child is removed with Destroy, which takes effect at the end of the frame.
		Transform childTransform = go.transform.Find("UnitShadow");
		if (childTransform != null) {
			Destroy(childTransform.gameObject);
		}
	}
	
	/// <summary>
	/// Shows one build tab by placing it at x 95 and hides the others at x -10000; the hotkey code
	/// reads these positions.
	/// </summary>
	public void OnInfrastructureButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(95, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(-10000f, 0, 0);
	}
		
	public void OnWeaponsButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(95, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(-10000f, 0, 0);
	}
	
	public void OnTitansButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(95, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(-10000f, 0, 0);
	}
	
	public void OnOrbitalButton() {
		GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("SpecialTab").transform.localPosition = new Vector3(-10000f, 0, 0);
		GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(95, 0, 0);
	}
	
	/// <summary>
	/// Loads only when slot "0" has a write time, meaning something has been saved there.
	/// </summary>
	public void QuickLoad() {
		if (GameSpace.instance.SlotWriteTime("0") != null) {
			GameSpace.ReprepLoadSlot("0");
			StartCoroutine(LoadLevel("Game"));
		}
	}
	
	/// <summary>
	/// Saves to slot "0" and reloads the in-game menu from settings.
	/// </summary>
	public void QuickSave() {
		GameSpace.instance.SaveMission("0");

		InGameMenuHandlers.ReadFromSettings();
	}
	
	/// <summary>
	/// Fades all audio over 0.3 s and waits 0.35 s before loading, so the fade ends before the
	/// scene changes.
	/// </summary>
	IEnumerator LoadLevel(string level) {
		AudioController.StopAll(0.3f);
		yield return new WaitForSeconds(0.35f);
		Application.LoadLevel(level);
	}
}
