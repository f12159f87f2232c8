/*
 * Runs the map editor's per-frame input and drawing, and routes both by the current edit mode.
 * Each frame, HandleInteraction sends mouse and key input to a mode handler, and OnGUI picks which
 * GUI draws: the texture picker, the map-resize screen or the general edit GUI. Terrain mode
 * paints heights, walls or digitalis into GameSpace arrays around the cursor cell. Unit mode
 * drags, selects, deletes, clones and builds units by label. Both modes react only when the cursor
 * enters a new cell, and they share the last-cell tracker, the selected-unit list and the
 * crosshair drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

public class TerraformCommandCenter
{
	/// <summary>
	/// Builds the three GUI helpers once. OnGUI later calls into all of them, so none may be null.
	/// </summary>
	public TerraformCommandCenter()
	{
		this.editMapGUI = new EditMapGUI();
		this.texturePickerManager = new TexturePickerManager();
		this.resizeMapManager = new ResizeMapManager();
	}

	/// <summary>
	/// Setting the mode moves two panels under TerraFormPanelAnchor and redraws the crosshairs.
	/// TERRAIN, CUSTOM_CHARACTERS, TEXTURE_PICKER and RESIZE_MAP show the terrain panel. UNIT,
	/// UNIT_SETTINGS, SCRIPTS, CUSTOM_IMAGES and CUSTOM_SOUNDS show the unit panel. TECH_SETTINGS
	/// and CONVERSATION_EDITOR leave both panels where they were.
	/// </summary>
	public TerraformCommandCenter.EDIT_MODE editMode
	{
		get
		{
			return this._editMode;
		}
		set
		{
			this._editMode = value;
			// Both panels are looked up again on every assignment, so they must exist in the scene
			// whenever the mode changes.
			GameObject terrainPanel = UberFind.Find("TerraFormPanelAnchor", "TerrainPanel");
			GameObject unitPanel = UberFind.Find("TerraFormPanelAnchor", "UnitPanel");
			// The shown panel sits at local x 0, and the hidden one is moved 10000 units to the
			// left instead of being deactivated.
			if (this._editMode == TerraformCommandCenter.EDIT_MODE.TERRAIN)
			{
				terrainPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.UNIT)
			{
				terrainPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.UNIT_SETTINGS)
			{
				terrainPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.SCRIPTS)
			{
				terrainPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.CUSTOM_IMAGES)
			{
				terrainPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.CUSTOM_CHARACTERS)
			{
				terrainPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.CUSTOM_SOUNDS)
			{
				terrainPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.TEXTURE_PICKER)
			{
				terrainPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
			}
			else if (this._editMode == TerraformCommandCenter.EDIT_MODE.RESIZE_MAP)
			{
				terrainPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
				unitPanel.transform.localPosition = new Vector3(-10000f, 0f, 0f);
			}
			// Redraws the crosshairs at once, because the box outline and visibility depend on the
			// mode that was just set.
			this.UpdateCrossHairs();
		}
	}

	/// <summary>
	/// Only one GUI draws per call. Each showingGUI flag is set true only for the manager that
	/// drew, and false for the other.
	/// </summary>
	public void OnGUI()
	{
		// The texture picker and resize screens replace the edit GUI entirely, and the early
		// return keeps editMapGUI from drawing under them.
		if (this.editMode == TerraformCommandCenter.EDIT_MODE.TEXTURE_PICKER)
		{
			this.texturePickerManager.OnGUI();
			this.texturePickerManager.showingGUI = true;
			this.resizeMapManager.showingGUI = false;
			return;
		}
		if (this.editMode == TerraformCommandCenter.EDIT_MODE.RESIZE_MAP)
		{
			this.resizeMapManager.OnGUI();
			this.resizeMapManager.showingGUI = true;
			this.texturePickerManager.showingGUI = false;
			return;
		}
		this.texturePickerManager.showingGUI = false;
		this.resizeMapManager.showingGUI = false;
		// The selected-unit list is passed by reference, so the edit GUI sees the same list that
		// AddEditSelectedUnit and RemoveEditSelectedUnit change.
		this.editMapGUI.OnGUI(this.selectedUnits);
	}

	/// <summary>
	/// Called once per frame. It dispatches to the handler for the current mode, then handles
	/// right-drag panning, which works in every mode.
	/// </summary>
	public void HandleInteraction()
	{
		// The counter advances even when the game space is unfocused, because it is incremented
		// before the focus check.
		this.updateCount++;
		// Without focus nothing below runs, including panning and the right-button release, so
		// moveMapStart keeps whatever value it had.
		if (!GameSpace.instance.focused)
		{
			return;
		}
		if (this.editMode == TerraformCommandCenter.EDIT_MODE.TERRAIN)
		{
			this.HandleTerrainInteraction();
		}
		else if (this.editMode == TerraformCommandCenter.EDIT_MODE.UNIT)
		{
			this.HandleUnitInteraction();
		}
		else if (this.editMode == TerraformCommandCenter.EDIT_MODE.UNIT_SETTINGS)
		{
			this.HandleUnitSettingsInteraction();
		}
		else if (this.editMode == TerraformCommandCenter.EDIT_MODE.SCRIPTS)
		{
			this.HandleScriptsInteraction();
		}
		else if (this.editMode == TerraformCommandCenter.EDIT_MODE.CUSTOM_IMAGES)
		{
			this.HandleCustomImagesInteraction();
		}
		else if (this.editMode == TerraformCommandCenter.EDIT_MODE.CUSTOM_CHARACTERS)
		{
			this.HandleCustomCharactersInteraction();
		}
		else if (this.editMode == TerraformCommandCenter.EDIT_MODE.CUSTOM_SOUNDS)
		{
			this.HandleCustomSoundsInteraction();
		}
		// A pan starts only when the right button goes down off the NGUI widgets. A release is
		// accepted anywhere, so a pan always ends.
		if (Input.GetMouseButtonDown(1) && UICamera.hoveredObject == null)
		{
			this.OnMyRightMouseDown();
		}
		if (Input.GetMouseButtonUp(1))
		{
			this.OnMyRightMouseUp();
		}
		// moveMapStart.x differs from float.MaxValue only while a right-drag is active.
		if (this.moveMapStart.x != float.MaxValue)
		{
			// offset is how far the cursor's world point has drifted from the point grabbed on
			// right-down. Passing camera position minus offset to MoveMap moves the view against
			// the drag.
			Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Vector3 offset = worldPoint - this.moveMapStart;
			GameSpace.instance.MoveMap(Camera.main.transform.localPosition - offset);
		}
	}

	/// <summary>
	/// Records the world point under the cursor. HandleInteraction compares each later frame
	/// against it until the button is released.
	/// </summary>
	private void OnMyRightMouseDown()
	{
		this.moveMapStart = Camera.main.ScreenToWorldPoint(Input.mousePosition);
	}

	private void OnMyRightMouseUp()
	{
		// Resetting to float.MaxValue marks "no pan". HandleInteraction only tests the x component.
		this.moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
	}

	/// <summary>
	/// Adds a unit at most once. A duplicate add is ignored, and so the list holds each unit only
	/// once.
	/// </summary>
	public void AddEditSelectedUnit(UnitManager um)
	{
		if (!this.selectedUnits.Contains(um))
		{
			this.selectedUnits.Add(um);
		}
	}

	/// <summary>
	/// Removing a unit that is not in the list leaves the list unchanged.
	/// </summary>
	public void RemoveEditSelectedUnit(UnitManager um)
	{
		this.selectedUnits.Remove(um);
	}

	/// <summary>
	/// Returns true when nothing is selected, or when every selected unit's GameObject name equals
	/// um's name. One mismatch returns false right away.
	/// </summary>
	private bool UnitTypeMatches(UnitManager um)
	{
		if (this.selectedUnits.Count == 0)
		{
			return true;
		}
		foreach (UnitManager selectedUnit in this.selectedUnits)
		{
			if (selectedUnit.gameObject.name != um.name)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// UNIT_SETTINGS, SCRIPTS, CUSTOM_IMAGES, CUSTOM_CHARACTERS and CUSTOM_SOUNDS take no map
	/// input; their handlers only keep the crosshairs current.
	/// </summary>
	private void HandleUnitSettingsInteraction()
	{
		this.UpdateCrossHairs();
	}

	private void HandleScriptsInteraction()
	{
		this.UpdateCrossHairs();
	}

	private void HandleCustomImagesInteraction()
	{
		this.UpdateCrossHairs();
	}

	private void HandleCustomCharactersInteraction()
	{
		this.UpdateCrossHairs();
	}

	private void HandleCustomSoundsInteraction()
	{
		this.UpdateCrossHairs();
	}

	/// <summary>
	/// Unit mode input, in this order: click and drag, release, cell change, then the x, c, b and i
	/// hotkeys, all tested against the cursor's world point.
	/// </summary>
	private void HandleUnitInteraction()
	{
		// A nonzero hotControl means an IMGUI control owns the mouse, so map clicks and hotkeys
		// are skipped for this frame.
		if (GUIUtility.hotControl != 0)
		{
			return;
		}
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		if (Input.GetMouseButtonDown(0))
		{
			// A left click within 0.3 s of doubleClickStart counts as a double click and toggles
			// selection. doubleClickStart is set only on single clicks, so the window is measured
			// from the last click that started a drag.
			if (Time.time - this.doubleClickStart < 0.3f)
			{
				this.SelectionClickUnit(worldPoint);
			}
			else
			{
				// A single click grabs the unit under the cursor, or null. Moving to a new cell
				// while the button is held then relocates it.
				this.unitToDrag = this.GetClickedUnit(worldPoint);
				this.doubleClickStart = Time.time;
			}
			this.UpdateCrossHairs();
		}
		if (Input.GetMouseButtonUp(0))
		{
			// Releasing a dragged CRPL tower calls Redeploy on it, and every release drops the
			// drag reference.
			if (this.unitToDrag != null && this.unitToDrag is CRPLTowerManager)
			{
				(this.unitToDrag as CRPLTowerManager).Redeploy();
			}
			this.unitToDrag = null;
		}
		// Work is done only when the cursor enters a new cell. A drag therefore moves units in
		// whole-cell steps, not every frame.
		Vector2 cell = new Vector2((float)GameSpace.instance.GetGameSpaceX(worldPoint.x), (float)GameSpace.instance.GetGameSpaceY(worldPoint.y));
		if (cell != this.lastMouseMoveGameSpaceCoords)
		{
			this.OnUnitMouseMoveGameSpaceCell(cell);
			// The stored cell is recomputed from the same world point, so it equals cell.
			this.lastMouseMoveGameSpaceCoords = new Vector2((float)GameSpace.instance.GetGameSpaceX(worldPoint.x), (float)GameSpace.instance.GetGameSpaceY(worldPoint.y));
		}
		// x deletes every tagged unit whose position lies within its delete radius of the cursor,
		// but only while nothing is selected.
		if (this.selectedUnits.Count == 0 && Input.GetKeyDown("x"))
		{
			GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
			for (int i = 0; i < units.Length; i++)
			{
				UnitManager unit = units[i].GetComponent<UnitManager>();
				float dx = unit.transform.localPosition.x - worldPoint.x;
				float dy = unit.transform.localPosition.y - worldPoint.y;
				float distance = Mathf.Sqrt(dx * dx + dy * dy);
				// The radius is half the unit's width in world units. unitGameSpaceWidth *
				// CELL_SIZE is divided as an integer before the cast to float.
				float deleteRadius = (float)(unit.unitGameSpaceWidth * GameSpace.CELL_SIZE / 2);
				// Any radius of 5 or less is raised to 12, so small or zero-width units can still
				// be hit. For example, a width of 0 gives 0, which becomes 12.
				if (deleteRadius <= 5f)
				{
					deleteRadius = 12f;
				}
				if (distance < deleteRadius)
				{
					unit.DestroyUnit(false, 1f, true);
				}
			}
		}
		// c places a copy of the last double-click-selected unit at the cursor cell, if that unit
		// still exists.
		if (Input.GetKeyDown("c") && this.lastSelectedUnit != null && !this.lastSelectedUnit.destroyed)
		{
			int gameSpaceX = GameSpace.instance.GetGameSpaceX(worldPoint.x);
			int gameSpaceY = GameSpace.instance.GetGameSpaceY(worldPoint.y);
			this.CloneUnit(this.lastSelectedUnit, gameSpaceX, gameSpaceY);
		}
		if (this.selectedUnits.Count == 0 && Input.GetKeyDown("b"))
		{
			// b builds whatever label the UnitToBuildLabel widget shows. The text must match one
			// of the labels CreateUnit knows, or nothing is built.
			string unitLabel = UberFind.Find("UI Root (2D)", "UnitToBuildLabel").GetComponent<UILabel>().text;
			int gameSpaceX = GameSpace.instance.GetGameSpaceX(worldPoint.x);
			int gameSpaceY = GameSpace.instance.GetGameSpaceY(worldPoint.y);
			this.CreateUnit(unitLabel, gameSpaceX, gameSpaceY);
		}
		this.CheckImageExtractionKeyPress();
	}

	/// <summary>
	/// Copies a unit to a new cell. It maps the source GameObject name to a CreateUnit label,
	/// builds the unit, then copies shared stats, CRPL cores and type-specific settings. It returns
	/// null when creation fails.
	/// </summary>
	private UnitManager CloneUnit(UnitManager sourceUnit, int gsx, int gsy)
	{
		// Names not listed below, such as Collector or Relay, already equal their label and pass
		// through unchanged.
		string unitLabel = sourceUnit.name;
		if (unitLabel == "OreMine")
		{
			unitLabel = "Ore Mine";
		}
		else if (unitLabel == "Siphon")
		{
			unitLabel = "Siphon";
		}
		else if (unitLabel == "TerraPod")
		{
			unitLabel = "Terp";
		}
		else if (unitLabel == "SupplyDroneLandingPad")
		{
			unitLabel = "Guppy";
		}
		else if (unitLabel == "PulseCannon")
		{
			unitLabel = "Pulse Cannon";
		}
		else if (unitLabel == "StrafeDroneLandingPad")
		{
			unitLabel = "Strafer";
		}
		else if (unitLabel == "BomberDroneLandingPad")
		{
			unitLabel = "Bomber";
		}
		else if (unitLabel == "ShieldGenerator")
		{
			unitLabel = "Shield";
		}
		else if (unitLabel == "ParticleBeam")
		{
			unitLabel = "Beam";
		}
		else if (unitLabel == "SporeTower")
		{
			unitLabel = "Spore Tower";
		}
		else if (unitLabel == "AETower")
		{
			unitLabel = "Air Exclusion";
		}
		else if (unitLabel == "RunnerNest")
		{
			unitLabel = "Runner Nest";
		}
		else if (unitLabel == "CRPLTower")
		{
			unitLabel = "CRPLCore";
		}
		else if (unitLabel == "ResourcePack")
		{
			unitLabel = "Resource Pack";
		}
		else if (unitLabel == "PowerZone")
		{
			unitLabel = "Power Zone";
		}
		// These later checks are separate ifs, not part of the else-if chain above, so they run
		// after it; none of their names can appear as a label from that chain.
		if (unitLabel == "TechArtifact")
		{
			unitLabel = "Tech Artifact";
		}
		if (unitLabel == "ShieldKey")
		{
			unitLabel = "Shield Key";
		}
		if (unitLabel == "ProspectorArtifact")
		{
			unitLabel = "Orbital Weapon";
		}
		if (unitLabel == "MessageArtifact")
		{
			unitLabel = "Message Artifact";
		}
		if (unitLabel == "OreDeposit")
		{
			unitLabel = "Ore Deposit";
		}
		if (unitLabel == "PowerZone")
		{
			unitLabel = "Power Zone";
		}
		// The new unit gets CreateUnit's defaults first, and every assignment below overwrites
		// them.
		UnitManager unitManager = this.CreateUnit(unitLabel, gsx, gsy);
		if (unitManager != null)
		{
			unitManager.isBuilding = sourceUnit.isBuilding;
			// The clone starts at the source's maximum health and ammo, not at its current values.
			unitManager.health = sourceUnit.MAX_HEALTH;
			unitManager.ammo = sourceUnit.MAX_AMMO;
			unitManager.ammoAC = sourceUnit.MAX_AMMOAC;
			unitManager.createFootprint = sourceUnit.createFootprint;
			// Each core is added by script name, gets the source's input variables copied by key,
			// and is compiled only after all of them are in place.
			List<CrplCore> crplCores = sourceUnit.GetCrplCores();
			if (crplCores != null)
			{
				foreach (CrplCore sourceCore in crplCores)
				{
					CrplCore cloneCore = unitManager.AddCrplCore(sourceCore.scriptName);
					foreach (KeyValuePair<string, CrplCore.Data> inputVar in sourceCore.setInputVars)
					{
						cloneCore.setInputVars[inputVar.Key] = inputVar.Value;
					}
					cloneCore.Compile();
				}
			}
			// Placed after the shared ammo copy, so an orbital weapon clone always starts with
			// zero ammo of both kinds.
			if (unitManager is ProspectorArtifactManager)
			{
				unitManager.ammo = 0f;
				unitManager.ammoAC = 0f;
			}
			// Copies each custom image that has a GameObject, along with its transform and color.
			// The tower is then redeployed and its footprint removed before the size is copied.
			// The footprint is rebuilt only when createFootprint is set, so it matches the copied
			// width and height.
			if (unitManager is CRPLTowerManager)
			{
				foreach (KeyValuePair<string, CRPLTowerManager.ImageData> sourceImage in (sourceUnit as CRPLTowerManager).GetImages())
				{
					if (sourceImage.Value.go != null)
					{
						// SetImage returns the slot's ImageData, and its go is used right away, so
						// SetImage must create the GameObject.
						CRPLTowerManager.ImageData imageData = (unitManager as CRPLTowerManager).SetImage(sourceImage.Value.image, sourceImage.Value.slot);
						imageData.go.transform.localPosition = sourceImage.Value.go.transform.localPosition;
						imageData.go.transform.localRotation = sourceImage.Value.go.transform.localRotation;
						imageData.go.transform.localScale = sourceImage.Value.go.transform.localScale;
						imageData.go.GetComponent<CustomImageManager>().SetColor(sourceImage.Value.go.GetComponent<CustomImageManager>().GetColor());
					}
				}
				(unitManager as CRPLTowerManager).createFootprint = (sourceUnit as CRPLTowerManager).createFootprint;
				(unitManager as CRPLTowerManager).Redeploy();
				(unitManager as CRPLTowerManager).UndeployFootprint();
				(unitManager as CRPLTowerManager).unitGameSpaceWidth = (sourceUnit as CRPLTowerManager).unitGameSpaceWidth;
				(unitManager as CRPLTowerManager).unitGameSpaceHeight = (sourceUnit as CRPLTowerManager).unitGameSpaceHeight;
				(unitManager as CRPLTowerManager).SetEditHandleScale();
				if ((unitManager as CRPLTowerManager).createFootprint)
				{
					(unitManager as CRPLTowerManager).DeployFootprint();
				}
				(unitManager as CRPLTowerManager).CONNECTABLE = (sourceUnit as CRPLTowerManager).CONNECTABLE;
				(unitManager as CRPLTowerManager).REQUEST_PACKETS = (sourceUnit as CRPLTowerManager).REQUEST_PACKETS;
				(unitManager as CRPLTowerManager).REQUEST_PACKETACS = (sourceUnit as CRPLTowerManager).REQUEST_PACKETACS;
				(unitManager as CRPLTowerManager).CAN_REQUEST_AMMO = (sourceUnit as CRPLTowerManager).CAN_REQUEST_AMMO;
				(unitManager as CRPLTowerManager).PACKET_REQUEST_RATE = (sourceUnit as CRPLTowerManager).PACKET_REQUEST_RATE;
				(unitManager as CRPLTowerManager).PACKETAC_REQUEST_RATE = (sourceUnit as CRPLTowerManager).PACKETAC_REQUEST_RATE;
				(unitManager as CRPLTowerManager).MAX_AMMO = (sourceUnit as CRPLTowerManager).MAX_AMMO;
				(unitManager as CRPLTowerManager).MAX_AMMOAC = (sourceUnit as CRPLTowerManager).MAX_AMMOAC;
				(unitManager as CRPLTowerManager).createPowerZone = (sourceUnit as CRPLTowerManager).createPowerZone;
				(unitManager as CRPLTowerManager).supportsDigitalis = (sourceUnit as CRPLTowerManager).supportsDigitalis;
				(unitManager as CRPLTowerManager).countsForVictory = (sourceUnit as CRPLTowerManager).countsForVictory;
				(unitManager as CRPLTowerManager).nullifierDamages = (sourceUnit as CRPLTowerManager).nullifierDamages;
				(unitManager as CRPLTowerManager).sniperTarget = (sourceUnit as CRPLTowerManager).sniperTarget;
				(unitManager as CRPLTowerManager).beamTarget = (sourceUnit as CRPLTowerManager).beamTarget;
				(unitManager as CRPLTowerManager).destroyMode = (sourceUnit as CRPLTowerManager).destroyMode;
			}
			else if (unitManager is EmitterManager)
			{
				// Emitters keep their timing and amount on a separate ProducerManager component,
				// and both units must have one.
				unitManager.GetComponent<ProducerManager>().startTime = sourceUnit.GetComponent<ProducerManager>().startTime;
				unitManager.GetComponent<ProducerManager>().productionBaseAmt = sourceUnit.GetComponent<ProducerManager>().productionBaseAmt;
				unitManager.GetComponent<ProducerManager>().productionInterval = sourceUnit.GetComponent<ProducerManager>().productionInterval;
			}
			else if (unitManager is SporeTowerManager)
			{
				(unitManager as SporeTowerManager).initialDelay = (sourceUnit as SporeTowerManager).initialDelay;
				(unitManager as SporeTowerManager).waveInterval = (sourceUnit as SporeTowerManager).waveInterval;
				(unitManager as SporeTowerManager).waveCount = (sourceUnit as SporeTowerManager).waveCount;
				(unitManager as SporeTowerManager).sporePayload = (sourceUnit as SporeTowerManager).sporePayload;
			}
			else if (unitManager is RunnerNestManager)
			{
				(unitManager as RunnerNestManager).RUNNER_SPAWN_INTERVAL = (sourceUnit as RunnerNestManager).RUNNER_SPAWN_INTERVAL;
				(unitManager as RunnerNestManager).MAX_RUNNER_POPULATION = (sourceUnit as RunnerNestManager).MAX_RUNNER_POPULATION;
				(unitManager as RunnerNestManager).RUNNER_MOVE_SPEED = (sourceUnit as RunnerNestManager).RUNNER_MOVE_SPEED;
				(unitManager as RunnerNestManager).RUNNER_MAX_HEALTH = (sourceUnit as RunnerNestManager).RUNNER_MAX_HEALTH;
				(unitManager as RunnerNestManager).RUNNER_CREEPER_PAYLOAD = (sourceUnit as RunnerNestManager).RUNNER_CREEPER_PAYLOAD;
			}
			else if (unitManager is AETowerManager)
			{
				(unitManager as AETowerManager).RANGE = (sourceUnit as AETowerManager).RANGE;
			}
			else if (unitManager is InhibitorManager)
			{
				// The field is taken down before RANGE changes and deployed again afterwards, so
				// the deployed field uses the copied range.
				unitManager.GetComponent<ProducerManager>().startTime = sourceUnit.GetComponent<ProducerManager>().startTime;
				unitManager.GetComponent<ProducerManager>().productionInterval = sourceUnit.GetComponent<ProducerManager>().productionInterval;
				unitManager.GetComponent<ProducerManager>().productionBaseAmt = sourceUnit.GetComponent<ProducerManager>().productionBaseAmt;
				(unitManager as InhibitorManager).DeployField(false);
				(unitManager as InhibitorManager).RANGE = (sourceUnit as InhibitorManager).RANGE;
				(unitManager as InhibitorManager).DeployField(true);
			}
			else if (unitManager is TotemManager)
			{
				(unitManager as TotemManager).startingExperience = (sourceUnit as TotemManager).startingExperience;
				(unitManager as TotemManager).experienceTime = (sourceUnit as TotemManager).experienceTime;
			}
			else if (unitManager is RunnerNestManager)
			{
				(unitManager as RunnerNestManager).RUNNER_SPAWN_INTERVAL = (sourceUnit as RunnerNestManager).RUNNER_SPAWN_INTERVAL;
				(unitManager as RunnerNestManager).MAX_RUNNER_POPULATION = (sourceUnit as RunnerNestManager).MAX_RUNNER_POPULATION;
				(unitManager as RunnerNestManager).RUNNER_MOVE_SPEED = (sourceUnit as RunnerNestManager).RUNNER_MOVE_SPEED;
				(unitManager as RunnerNestManager).RUNNER_MAX_HEALTH = (sourceUnit as RunnerNestManager).RUNNER_MAX_HEALTH;
				(unitManager as RunnerNestManager).RUNNER_CREEPER_PAYLOAD = (sourceUnit as RunnerNestManager).RUNNER_CREEPER_PAYLOAD;
			}
			else if (unitManager is ResourcePackManager)
			{
				(unitManager as ResourcePackManager).resourceType = (sourceUnit as ResourcePackManager).resourceType;
				(unitManager as ResourcePackManager).amt = (sourceUnit as ResourcePackManager).amt;
				(unitManager as ResourcePackManager).max_amt = (sourceUnit as ResourcePackManager).max_amt;
			}
			else if (unitManager is TechArtifactManager)
			{
				(unitManager as TechArtifactManager).techType = (sourceUnit as TechArtifactManager).techType;
				(unitManager as TechArtifactManager).techCount = (sourceUnit as TechArtifactManager).techCount;
			}
			else if (unitManager is ProspectorArtifactManager)
			{
				(unitManager as ProspectorArtifactManager).artifactType = (sourceUnit as ProspectorArtifactManager).artifactType;
			}
			else if (unitManager is ShieldKeyManager)
			{
				(unitManager as ShieldKeyManager).shieldKeyName = (sourceUnit as ShieldKeyManager).shieldKeyName;
			}
		}
		return unitManager;
	}

	/// <summary>
	/// Maps an editor label to a prefab name and asks the game command center to create it at cell
	/// (gsx, gsy). An unknown label leaves the result null. Any exception is logged, and null is
	/// returned.
	/// </summary>
	private UnitManager CreateUnit(string s, int gsx, int gsy)
	{
		UnitManager result;
		try
		{
			UnitManager unitManager = null;
			if (s == "Collector")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Collector", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Relay")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Relay", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Reactor")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Reactor", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Shield")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("ShieldGenerator", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Ore Mine")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("OreMine", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Siphon")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Siphon", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Terp")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("TerraPod", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Guppy")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("SupplyDroneLandingPad", gsx, gsy, true).GetComponent<UnitManager>();
				(unitManager as SupplyDroneLandingPadManager).CreateAircraft();
			}
			else if (s == "Pulse Cannon")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("PulseCannon", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Mortar")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Mortar", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Strafer")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("StrafeDroneLandingPad", gsx, gsy, true).GetComponent<UnitManager>();
				(unitManager as LandingPadManager).CreateAircraft();
			}
			else if (s == "Bomber")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("BomberDroneLandingPad", gsx, gsy, true).GetComponent<UnitManager>();
				(unitManager as LandingPadManager).CreateAircraft();
			}
			else if (s == "Sprayer")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Sprayer", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Nullifier")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Nullifier", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Beam")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("ParticleBeam", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Sniper")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Sniper", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Forge")
			{
				// Forge builds a Numen only when none exists yet. A second request returns null.
				if (UnitSettings.GetUnitCount(UnitSettings.UNIT_NUMEN) == 0)
				{
					unitManager = GameSpace.instance.commandCenter.CreateUnit("Numen", gsx, gsy, true).GetComponent<UnitManager>();
				}
			}
			else if (s == "Bertha")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Bertha", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Thor")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Thor", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Emitter")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Emitter", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Spore Tower")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("SporeTower", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Air Exclusion")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("AETower", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Runner Nest")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("RunnerNest", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Inhibitor")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Inhibitor", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "CRPLCore")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("CRPLTower", gsx, gsy, true).GetComponent<UnitManager>();
				(unitManager as CRPLTowerManager).SetImage("Default", "MAIN");
			}
			else if (s == "Totem")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("Totem", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "AntiEmitter")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("AntiEmitter", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Ore Deposit")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("OreDeposit", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Resource Pack")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("ResourcePack", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Power Zone")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("PowerZone", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Tech Artifact")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("TechArtifact", gsx, gsy, true).GetComponent<UnitManager>();
				(unitManager as TechArtifactManager).techType = TechArtifactManager.TECH_TYPE.COLLECTOR;
			}
			else if (s == "Message Artifact")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("MessageArtifact", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Shield Key")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("ShieldKey", gsx, gsy, true).GetComponent<UnitManager>();
			}
			else if (s == "Orbital Weapon")
			{
				unitManager = GameSpace.instance.commandCenter.CreateUnit("ProspectorArtifact", gsx, gsy, true).GetComponent<UnitManager>();
			}
			// Every new unit starts as finished (isBuilding false) and at full health.
			if (unitManager != null)
			{
				unitManager.isBuilding = false;
				unitManager.health = unitManager.MAX_HEALTH;
				// Totems, Numens, spore towers and orbital weapons keep their spawn ammo. All
				// other units start with both ammo kinds full.
				if (!(unitManager is TotemManager) && !(unitManager is NumenManager) && !(unitManager is SporeTowerManager) && !(unitManager is ProspectorArtifactManager))
				{
					unitManager.ammo = unitManager.MAX_AMMO;
					unitManager.ammoAC = unitManager.MAX_AMMOAC;
				}
			}
			result = unitManager;
		}
		catch (Exception ex)
		{
			// Failures such as a missing component or a null cast are caught here, so a bad label
			// or prefab cannot break the frame.
			Debug.Log(ex.Message);
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Runs when the cursor enters a new cell in unit mode. If a unit is being dragged, it is moved
	/// to the cell's world position, and its footprint, grid and field are moved with it.
	/// </summary>
	private void OnUnitMouseMoveGameSpaceCell(Vector2 gameSpaceCoords)
	{
		int x = (int)gameSpaceCoords.x;
		int y = (int)gameSpaceCoords.y;
		this.UpdateCrossHairs();
		bool energyGridDeployed = false;
		bool fieldDeployed = false;
		// Before a dragged unit is moved, its footprint, energy grid and exclusion field are taken
		// down. After the move they are rebuilt at the new cell. energyGridDeployed and
		// fieldDeployed record which of these were deployed, so only those are restored.
		if (this.unitToDrag != null)
		{
			if (this.unitToDrag.createFootprint)
			{
				this.unitToDrag.UndeployFootprint();
			}
			if (this.unitToDrag is CollectorManager && (this.unitToDrag as CollectorManager).deployed)
			{
				(this.unitToDrag as CollectorManager).UndeployEnergyGrid();
				energyGridDeployed = true;
			}
			if (this.unitToDrag is AETowerManager && (this.unitToDrag as AETowerManager).deployed)
			{
				(this.unitToDrag as AETowerManager).DeployField(false);
				fieldDeployed = true;
			}
			// A landing pad's aircraft is redirected to the new cell only while it is homing. In
			// other states it keeps its course.
			if (this.unitToDrag is LandingPadManager && (this.unitToDrag as LandingPadManager).flyingUnit != null)
			{
				FlyManager flyManager = (this.unitToDrag as LandingPadManager).flyingUnit.GetComponent<FlyManager>();
				if (flyManager.currentState == FlyManager.STATES.HOMING)
				{
					flyManager.coordX = GameSpace.instance.GetWorldX(x);
					flyManager.coordY = GameSpace.instance.GetWorldY(y);
				}
			}
			if (this.unitToDrag is SupplyDroneLandingPadManager && (this.unitToDrag as SupplyDroneLandingPadManager).supplyDrone != null)
			{
				SupplyDroneManager supplyDrone = (this.unitToDrag as SupplyDroneLandingPadManager).supplyDrone.GetComponent<SupplyDroneManager>();
				if (supplyDrone.currentState == FlyManager.STATES.HOMING)
				{
					supplyDrone.coordX = GameSpace.instance.GetWorldX(x);
					supplyDrone.coordY = GameSpace.instance.GetWorldY(y);
				}
			}
			// The unit's coordinates are set first. HookUp then runs at the new spot, and only
			// after that are the grid, field and footprint deployed again.
			this.unitToDrag.coordX = GameSpace.instance.GetWorldX(x);
			this.unitToDrag.coordY = GameSpace.instance.GetWorldY(y);
			this.unitToDrag.HookUp();
			if (energyGridDeployed)
			{
				(this.unitToDrag as CollectorManager).DeployEnergyGrid();
			}
			if (fieldDeployed)
			{
				(this.unitToDrag as AETowerManager).DeployField(true);
			}
			if (this.unitToDrag.createFootprint)
			{
				this.unitToDrag.DeployFootprint();
			}
		}
	}

	/// <summary>
	/// A double-click toggles the clicked unit's selection but clears all other selections first,
	/// so at most one unit stays selected this way.
	/// </summary>
	private void SelectionClickUnit(Vector3 wp)
	{
		UnitManager clickedUnit = this.GetClickedUnit(wp);
		if (clickedUnit != null)
		{
			// The flag is read before ClearSelectedUnits, because clearing sets it false and the
			// toggle would then always select.
			bool editSelected = clickedUnit.editSelected;
			this.ClearSelectedUnits();
			this.editMapGUI.unitCount = 0;
			clickedUnit.editSelected = !editSelected;
			this.lastSelectedUnit = clickedUnit;
		}
	}

	/// <summary>
	/// Returns the first tagged unit whose footprint box holds the clicked cell, in
	/// FindGameObjectsWithTag order, or null if none does.
	/// </summary>
	private UnitManager GetClickedUnit(Vector3 wp)
	{
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(wp.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(wp.y);
		GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
		for (int i = 0; i < units.Length; i++)
		{
			UnitManager unit = units[i].GetComponent<UnitManager>();
			int dx = Mathf.Abs(gameSpaceX - unit.gameSpaceX);
			int dy = Mathf.Abs(gameSpaceY - unit.gameSpaceY);
			// Half-extents use integer division, so a width of 3 or 2 accepts cells within ±1, and
			// a width of 1 accepts only the unit's own cell.
			if (dx <= unit.unitGameSpaceWidth / 2 && dy <= unit.unitGameSpaceHeight / 2)
			{
				return unit;
			}
		}
		return null;
	}

	/// <summary>
	/// Clears the editSelected flag on every tagged unit. It does not change the selectedUnits
	/// list.
	/// </summary>
	public void ClearSelectedUnits()
	{
		GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
		for (int i = 0; i < units.Length; i++)
		{
			UnitManager unit = units[i].GetComponent<UnitManager>();
			unit.editSelected = false;
		}
	}

	/// <summary>
	/// Terrain mode: a left press starts painting, a release stops it, and painting continues only
	/// when the cursor reaches a new cell.
	/// </summary>
	private void HandleTerrainInteraction()
	{
		// No painting starts while the cursor is over an NGUI widget or the texture picker panel
		// is active, so UI clicks do not paint the map.
		if (Input.GetMouseButtonDown(0) && UICamera.hoveredObject == null && !GameSpace.instance.texturePickerPanel.active)
		{
			this.OnTerrainMouseDown();
		}
		if (Input.GetMouseButtonUp(0))
		{
			this.OnTerrainMouseUp();
		}
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Vector2 cell = new Vector2((float)GameSpace.instance.GetGameSpaceX(worldPoint.x), (float)GameSpace.instance.GetGameSpaceY(worldPoint.y));
		if (cell != this.lastMouseMoveGameSpaceCoords)
		{
			this.OnTerrainMouseMoveGameSpaceCell(cell);
			this.lastMouseMoveGameSpaceCoords = new Vector2((float)GameSpace.instance.GetGameSpaceX(worldPoint.x), (float)GameSpace.instance.GetGameSpaceY(worldPoint.y));
		}
		this.CheckImageExtractionKeyPress();
	}

	/// <summary>
	/// i writes each non-null unit image as a PNG under the world editor directory, in an
	/// extractedImages folder it creates if needed.
	/// </summary>
	private void CheckImageExtractionKeyPress()
	{
		if (Input.GetKeyDown("i"))
		{
			List<Texture2D> unitImages = GameSpace.instance.customImages.GetUnitImages();
			try
			{
				// Any exception ends the loop silently, so images after a failing one are not
				// written.
				for (int i = 0; i < unitImages.Count; i++)
				{
					if (unitImages[i] != null)
					{
						byte[] bytes = unitImages[i].EncodeToPNG();
						string dir = GameSpace.GetWorldEditorDir() + "/extractedImages/";
						Directory.CreateDirectory(dir);
						// Files are named by list index, so a null entry leaves a gap in the
						// numbering; for example, image0.png followed by image2.png.
						string path = dir + "image" + i.ToString() + ".png";
						File.WriteAllBytes(path, bytes);
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// While the button is held, each new cell the cursor enters is painted, so a stroke paints
	/// only the cells it passes through.
	/// </summary>
	private void OnTerrainMouseMoveGameSpaceCell(Vector2 gameSpaceCoords)
	{
		int x = (int)gameSpaceCoords.x;
		int y = (int)gameSpaceCoords.y;
		if (this.mouseDown)
		{
			this.DrawTerrain(x, y);
		}
		this.UpdateCrossHairs();
	}

	/// <summary>
	/// Paints the pressed cell at once, because OnTerrainMouseMoveGameSpaceCell paints only on a
	/// later cell change.
	/// </summary>
	private void OnTerrainMouseDown()
	{
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(worldPoint.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(worldPoint.y);
		this.mouseDown = true;
		this.DrawTerrain(gameSpaceX, gameSpaceY);
	}

	private void OnTerrainMouseUp()
	{
		this.mouseDown = false;
	}

	/// <summary>
	/// Paints a brush centred on (cellX, cellY) with the current paint mode, then refreshes
	/// digitalis or rebuilds and re-renders terrain around the centre.
	/// </summary>
	private void DrawTerrain(int cellX, int cellY)
	{
		// The range spans brushSize - 1 cells on each side. brushSize 2 at cell 10 covers 9
		// through 11, a 3×3 square, and brushSize 1 covers one cell.
		for (int i = cellX - (this.brushSize - 1); i < cellX + this.brushSize; i++)
		{
			for (int j = cellY - (this.brushSize - 1); j < cellY + this.brushSize; j++)
			{
				// Cells off the map are skipped, so brushes at the edge are clipped and not
				// shifted inward.
				if (i >= 0 && i < GameSpace.GAMESPACE_WIDTH && j >= 0 && j < GameSpace.GAMESPACE_HEIGHT)
				{
					int dx = cellX - i;
					int dy = cellY - j;
					float distance = Mathf.Sqrt((float)(dx * dx + dy * dy));
					// A round brush keeps cells within brushSize - 1 of the centre. For brushSize
					// 2 that gives the centre and its four neighbours, since the corners lie about
					// 1.41 away.
					if (this.brushShape == TerraformCommandCenter.BrushShape.SQUARE || distance <= (float)(this.brushSize - 1))
					{
						if (this.paintMode == TerraformCommandCenter.PAINT_MODE.ADD_DIGITALIS)
						{
							GameSpace.instance.digitalis.AddGrowthSpot(i, j, true);
						}
						else if (this.paintMode == TerraformCommandCenter.PAINT_MODE.REMOVE_DIGITALIS)
						{
							GameSpace.instance.digitalis.RemoveGrowthSpot(i, j, true);
						}
						else if (this.paintMode == TerraformCommandCenter.PAINT_MODE.ADD_WALL)
						{
							// walls, terrain and terraformLevels are flat row-major arrays indexed
							// as x + y * GAMESPACE_WIDTH.
							GameSpace.instance.terrain.walls[i + j * GameSpace.GAMESPACE_WIDTH] = 1000000;
						}
						else if (this.paintMode == TerraformCommandCenter.PAINT_MODE.REMOVE_WALL)
						{
							GameSpace.instance.terrain.walls[i + j * GameSpace.GAMESPACE_WIDTH] = 0;
						}
						else
						{
							GameSpace.instance.terrain.terrain[i + j * GameSpace.GAMESPACE_WIDTH] = this.brushTerrainHeight;
							// A terraform target equal to the newly painted height is cleared to
							// -1.
							if (GameSpace.instance.terrain.terraformLevels[i + j * GameSpace.GAMESPACE_WIDTH] == this.brushTerrainHeight)
							{
								GameSpace.instance.terrain.terraformLevels[i + j * GameSpace.GAMESPACE_WIDTH] = -1;
							}
						}
					}
				}
			}
		}
		// Digitalis and wall edits only refresh digitalis. Height edits rebuild the terrain
		// instead.
		if (this.paintMode == TerraformCommandCenter.PAINT_MODE.ADD_DIGITALIS || this.paintMode == TerraformCommandCenter.PAINT_MODE.REMOVE_DIGITALIS || this.paintMode == TerraformCommandCenter.PAINT_MODE.ADD_WALL || this.paintMode == TerraformCommandCenter.PAINT_MODE.REMOVE_WALL)
		{
			GameSpace.instance.digitalis.Refresh();
		}
		else
		{
			GameSpace.instance.terrain.PostProcessTerrain();
			// The render centre is clamped into the map, so a brush centred off the edge still
			// re-renders the nearby cells.
			int renderX = cellX;
			int renderY = cellY;
			if (renderX < 0)
			{
				renderX = 0;
			}
			else if (renderX > GameSpace.GAMESPACE_WIDTH - 1)
			{
				renderX = GameSpace.GAMESPACE_WIDTH - 1;
			}
			if (renderY < 0)
			{
				renderY = 0;
			}
			else if (renderY > GameSpace.GAMESPACE_HEIGHT - 1)
			{
				renderY = GameSpace.GAMESPACE_HEIGHT - 1;
			}
			GameSpace.instance.terrain.RenderTerrain(renderX, renderY, this.brushSize, false);
		}
	}

	/// <summary>
	/// Draws the crosshair lines and, in terrain mode, the brush grid at the cursor's cell, and
	/// updates the coordinate and height label.
	/// </summary>
	private void UpdateCrossHairs()
	{
		VectorLine crossHairs = GameSpace.instance.terrain.crossHairs;
		VectorLine crossHairsBox = GameSpace.instance.terrain.crossHairsBox;
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(worldPoint.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(worldPoint.y);
		float worldX = GameSpace.instance.GetWorldX(gameSpaceX);
		float worldY = GameSpace.instance.GetWorldY(gameSpaceY);
		// Off-map cells and void cells show height 0. Other cells show the stored height plus 1,
		// so a stored 0 shows as 1.
		int shownHeight = 0;
		if (gameSpaceX >= 0 && gameSpaceY >= 0 && gameSpaceX < GameSpace.GAMESPACE_WIDTH && gameSpaceY < GameSpace.GAMESPACE_HEIGHT)
		{
			shownHeight = GameSpace.instance.terrain.terrain[gameSpaceX + gameSpaceY * GameSpace.GAMESPACE_WIDTH];
			if (shownHeight == Terrain.VOID)
			{
				shownHeight = 0;
			}
			else
			{
				shownHeight++;
			}
		}
		UberFind.Find("TerraFormPanelAnchor", "CoordsLabel").GetComponent<UILabel>().text = string.Concat(new string[]
		{
			"M: ",
			gameSpaceX.ToString(),
			",",
			gameSpaceY.ToString(),
			"  T: ",
			shownHeight.ToString()
		});
		// Draws two vertical lines at worldX ± 4 and two horizontal lines at worldY ± 4, each
		// reaching 10000 units in both directions.
		crossHairs.points3[0] = new Vector2(worldX - 4f, 10000f);
		crossHairs.points3[1] = new Vector2(worldX - 4f, -10000f);
		crossHairs.points3[2] = new Vector2(worldX + 4f, 10000f);
		crossHairs.points3[3] = new Vector2(worldX + 4f, -10000f);
		crossHairs.points3[4] = new Vector2(-10000f, worldY - 4f);
		crossHairs.points3[5] = new Vector2(10000f, worldY - 4f);
		crossHairs.points3[6] = new Vector2(-10000f, worldY + 4f);
		crossHairs.points3[7] = new Vector2(10000f, worldY + 4f);
		// The brush grid is drawn only in terrain mode and hidden in every other mode.
		if (this.editMode == TerraformCommandCenter.EDIT_MODE.TERRAIN)
		{
			int verticalLine;
			// brushSize * 2 vertical lines, spaced CELL_SIZE apart, frame the brush's 2*brushSize
			// - 1 cells. For brushSize 2 that is 4 lines around 3 cells, using points 0 to 7.
			for (verticalLine = 0; verticalLine < this.brushSize * 2; verticalLine++)
			{
				float lineX = worldX - 4f - (float)((this.brushSize - 1) * GameSpace.CELL_SIZE) + (float)(verticalLine * GameSpace.CELL_SIZE);
				float bottom = worldY - 4f - (float)((this.brushSize - 1) * GameSpace.CELL_SIZE);
				float top = worldY + 4f + (float)((this.brushSize - 1) * GameSpace.CELL_SIZE);
				crossHairsBox.points3[verticalLine * 2] = new Vector3(lineX, bottom);
				crossHairsBox.points3[verticalLine * 2 + 1] = new Vector3(lineX, top);
			}
			int horizontalLine;
			// The horizontal lines follow the vertical ones in points3. The loop above leaves
			// verticalLine equal to brushSize * 2, so for brushSize 2 they use points 8 to 15.
			for (horizontalLine = 0; horizontalLine < this.brushSize * 2; horizontalLine++)
			{
				float lineY = worldY - 4f - (float)((this.brushSize - 1) * GameSpace.CELL_SIZE) + (float)(horizontalLine * GameSpace.CELL_SIZE);
				float left = worldX - 4f - (float)((this.brushSize - 1) * GameSpace.CELL_SIZE);
				float right = worldX + 4f + (float)((this.brushSize - 1) * GameSpace.CELL_SIZE);
				crossHairsBox.points3[verticalLine * 2 + horizontalLine * 2] = new Vector3(left, lineY);
				crossHairsBox.points3[verticalLine * 2 + horizontalLine * 2 + 1] = new Vector3(right, lineY);
			}
			// Unused points are moved far off the map, so lines left over from a larger brush are
			// not drawn.
			for (int i = verticalLine * 2 + horizontalLine * 2; i < crossHairsBox.points3.Length; i++)
			{
				crossHairsBox.points3[i] = new Vector3(-10000f, -1000f);
			}
			crossHairsBox.active = true;
			crossHairsBox.Draw3D();
		}
		else
		{
			crossHairsBox.active = false;
		}
		// The crosshairs show only while nothing is selected and the mode takes map input. They
		// are hidden in the settings, script and custom asset modes.
		if (this.selectedUnits.Count == 0 && this.editMode != TerraformCommandCenter.EDIT_MODE.SCRIPTS && this.editMode != TerraformCommandCenter.EDIT_MODE.UNIT_SETTINGS && this.editMode != TerraformCommandCenter.EDIT_MODE.CUSTOM_IMAGES && this.editMode != TerraformCommandCenter.EDIT_MODE.CUSTOM_CHARACTERS && this.editMode != TerraformCommandCenter.EDIT_MODE.CUSTOM_SOUNDS)
		{
			crossHairs.active = true;
			crossHairs.Draw3D();
		}
		else
		{
			crossHairs.active = false;
		}
	}

	/// <summary>
	/// The brush radius in cells. The painted square is 2*brushSize - 1 cells wide, so the default
	/// of 2 paints 3×3.
	/// </summary>
	public int brushSize = 2;

	public TerraformCommandCenter.BrushShape brushShape = TerraformCommandCenter.BrushShape.SQUARE;

	public EditMapGUI editMapGUI;

	public TexturePickerManager texturePickerManager;

	public ResizeMapManager resizeMapManager;

	public int brushTexture;

	/// <summary>
	/// The height written by TERRAIN paint mode. The coordinate label shows this value plus 1.
	/// </summary>
	public int brushTerrainHeight = 4;

	private int updateCount;

	/// <summary>
	/// The last cell handled in terrain or unit mode. It starts off the map, so the first real cell
	/// always counts as new.
	/// </summary>
	private Vector2 lastMouseMoveGameSpaceCoords = new Vector2(-1f, -1f);

	private bool mouseDown;

	/// <summary>
	/// Units selected through the edit GUI. Hotkeys x and b work only while this list is empty, and
	/// the crosshairs are hidden while it is not.
	/// </summary>
	public List<UnitManager> selectedUnits = new List<UnitManager>();

	private Vector3 moveMapStart = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

	/// <summary>
	/// Time of the last single left-click in unit mode. Starting at -1 keeps the first click from
	/// counting as a double click.
	/// </summary>
	private float doubleClickStart = -1f;

	/// <summary>
	/// The unit moved on each cell change while the left button is held. It is null when nothing is
	/// being dragged.
	/// </summary>
	private UnitManager unitToDrag;

	/// <summary>
	/// Set only by a double-click on a unit, and used as the source for the c clone hotkey.
	/// </summary>
	private UnitManager lastSelectedUnit;

	/// <summary>
	/// Chooses what DrawTerrain writes: terrain height, walls or digitalis growth spots.
	/// </summary>
	public TerraformCommandCenter.PAINT_MODE paintMode;

	private TerraformCommandCenter.EDIT_MODE _editMode;

	/// <summary>
	/// ROUND trims the SQUARE brush area to cells within brushSize - 1 of the centre.
	/// </summary>
	public enum BrushShape
	{
		ROUND,
		SQUARE
	}

	/// <summary>
	/// Chosen through the editMode property. The setter, HandleInteraction and UpdateCrossHairs
	/// each branch on it.
	/// </summary>
	public enum EDIT_MODE
	{
		TERRAIN,
		UNIT,
		UNIT_SETTINGS,
		SCRIPTS,
		CUSTOM_IMAGES,
		CUSTOM_SOUNDS,
		/// <summary>
		/// Neither the setter nor HandleInteraction has a branch for TECH_SETTINGS or
		/// CONVERSATION_EDITOR, so they move no panel and run no mode handler.
		/// </summary>
		TECH_SETTINGS,
		CONVERSATION_EDITOR,
		TEXTURE_PICKER,
		RESIZE_MAP,
		CUSTOM_CHARACTERS
	}

	/// <summary>
	/// Every mode other than TERRAIN makes DrawTerrain refresh digitalis, not re-render terrain.
	/// </summary>
	public enum PAINT_MODE
	{
		TERRAIN,
		ADD_DIGITALIS,
		REMOVE_DIGITALIS,
		ADD_WALL,
		REMOVE_WALL
	}
}
