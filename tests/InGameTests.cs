using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Playing a mission with mouse and keys in the Game scene, as the start loads it.
public class InGameTests : IDisposable
{
	GameSpace gs;
	CommandCenter cc;

	public InGameTests()
	{
		Engine.Reset();
		TestHome.Use();
		SectorManager.ID = -1;
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	// A blank 40x30 map (as the world editor's Create makes it), launched and still paused.
	void Play()
	{
		GameSpace.GAMESPACE_WIDTH = 40;
		GameSpace.GAMESPACE_HEIGHT = 30;
		GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, FileManager.CreateWorldEditorDirectory("test"), "test");
		Launch();
	}

	void Launch()
	{
		Engine.LoadScene("Game");
		gs = GameSpace.instance;
		cc = gs.commandCenter;
		for (int i = 0; i < 100 && (gs.terrain.initialRenderPending || gs.firstUpdate); i++)
		{
			Engine.Frame();
		}
		Assert.True(gs.launched);
	}

	void MouseAt(int x, int y)
	{
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(gs.GetWorldX(x), gs.GetWorldY(y), 0f)));
		Engine.Frame();
	}

	// A left click on the cell; the frames after it keep the next click from being a double click.
	void Click(int x, int y, int pause = 10)
	{
		MouseAt(x, y);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frames(1 + pause);
	}

	static void Key(KeyCode key, KeyCode modifier = KeyCode.None)
	{
		if (modifier != KeyCode.None)
		{
			Input.SetKey(modifier, true);
		}
		Input.SetKey(key, true);
		Engine.Frame();
		Input.SetKey(key, false);
		if (modifier != KeyCode.None)
		{
			Input.SetKey(modifier, false);
		}
		Engine.Frame();
	}

	static void Press(string name)
	{
		GameObject go = UberFind.Find("UI Root (2D)", name);
		Assert.True(UICamera.Press(go, true), name + " cannot be pressed");
		UICamera.Press(go, false);
		UICamera.Hover(go, false);
		Engine.Frame();
	}

	// No script failed while the test played.
	static void NoErrors()
	{
		Assert.DoesNotContain(Engine.Log, l => l.StartsWith("Error"));
	}

	static List<UnitManager> Units(string name = null)
	{
		return GameObject.FindGameObjectsWithTag("UnitTag").Select(g => g.GetComponent<UnitManager>())
			.Where(u => u != null && !u.destroyed && (name == null || u.gameObject.name == name)).ToList();
	}

	static string Label(string name, string child = null)
	{
		Transform t = UberFind.Find("UI Root (2D)", name).transform;
		return (child == null ? t : t.Find(child)).GetComponent<UILabel>().text;
	}

	UnitManager Create(string unit, int x, int y)
	{
		return cc.CreateUnit(unit, x, y).GetComponent<UnitManager>();
	}

	[Fact]
	public void BuildFromButtonOrKeyAndPlace()
	{
		Play();
		// The button picks the unit and lights its indicator; a click on the map places it.
		Press("BuildButtonCollector");
		Assert.Equal("Collector", gs.unitToBuildManager.unitToBuild);
		Click(10, 10);
		UnitManager collector = Assert.Single(Units("Collector"));
		Assert.Equal(10, collector.gameSpaceX);
		Assert.True(collector.isBuilding);
		// Build mode stays on: an overlapping place is refused, a free one is built.
		Click(11, 11);
		Assert.Single(Units("Collector"));
		Click(14, 10);
		Assert.Equal(2, Units("Collector").Count);
		// Off the map's edge (a 3x3 unit needs a cell of margin) nothing is built.
		Click(0, 5);
		Assert.Equal(2, Units("Collector").Count);

		// The key picks the relay; a limit of one is respected, and the button then refuses.
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_RELAY, 1);
		BuildHandlers.UpdateBuildLabels();
		Assert.Equal("1", Label("BuildButtonRelay", "Count"));
		Key(KeyCode.W);
		Assert.Equal("Relay", gs.unitToBuildManager.unitToBuild);
		Click(20, 20);
		Click(25, 20);
		Assert.Single(Units("Relay"));
		Assert.Equal("0", Label("BuildButtonRelay", "Count"));
		Assert.False(UberFind.Find("BuildPanelAnchor", "BuildButtonRelay").GetComponent<UIButton>().isEnabled);

		// Dragging from one cell to another places a line of previews, built where legal.
		Key(KeyCode.Q);
		MouseAt(5, 25);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		MouseAt(17, 25);
		Assert.Equal(4, gs.unitToBuildManager.secondaryUTBMs.Count);
		Input.SetMouseButton(0, false);
		Engine.Frames(2);
		Assert.Equal(new[] { 5, 8, 11, 14, 17 }, Units("Collector").Where(u => u.gameSpaceY == 25).Select(u => u.gameSpaceX).OrderBy(x => x));

		// Cancel ends build mode and clears every indicator, the Thor's too.
		Press("BuildButtonThor");
		Assert.Equal(1f, UberFind.Find("BuildPanelAnchor", "BuildButtonThor").transform.Find("Selection").GetComponent<UISlicedSprite>().color.a);
		Key(KeyCode.Escape);
		Assert.Null(gs.unitToBuildManager.unitToBuild);
		Assert.False(gs.unitToBuildManager.visible);
		Assert.Equal(0f, UberFind.Find("BuildPanelAnchor", "BuildButtonThor").transform.Find("Selection").GetComponent<UISlicedSprite>().color.a);
		NoErrors();
	}

	UnitManager Built(string unit, int x, int y)
	{
		UnitManager um = Create(unit, x, y);
		um.isBuilding = false;
		um.health = um.MAX_HEALTH;
		return um;
	}

	[Fact]
	public void SelectByClickBoxDoubleClickAndGroups()
	{
		Play();
		UnitManager a = Built("PulseCannon", 10, 10);
		UnitManager b = Built("PulseCannon", 14, 10);
		UnitManager far = Built("PulseCannon", 35, 25);
		UnitManager collector = Built("Collector", 10, 20);
		Engine.Frame();

		// A click selects the unit under the mouse and shows its panel; a shift-click adds one.
		Click(10, 10);
		Assert.True(a.selected);
		Assert.Equal(1, cc.selectedUnitCount);
		Assert.Equal(GameSpace.DISPLAY_MODE.UNIT, gs.displayMode);
		Assert.StartsWith(a.GetUnitGameName(), Label("UnitTitle"));
		Input.SetKey(KeyCode.LeftShift, true);
		Click(14, 10);
		Input.SetKey(KeyCode.LeftShift, false);
		Assert.True(a.selected && b.selected);
		Assert.Equal(2, cc.selectedUnitCount);
		Assert.Equal("Multiple Units Selected", Label("UnitTitle"));

		// Ctrl+1 makes them group 1; cancel empties the selection; 1 selects the group again.
		Key(KeyCode.Alpha1, KeyCode.LeftControl);
		Key(KeyCode.Escape);
		Assert.Equal(0, cc.selectedUnitCount);
		Assert.Equal(GameSpace.DISPLAY_MODE.BUILD, gs.displayMode);
		Key(KeyCode.Alpha1);
		Assert.True(a.selected && b.selected && !far.selected);
		Assert.Equal(2, cc.selectedUnitCount);
		Key(KeyCode.Escape);

		// A box dragged from an empty cell takes the movers inside it, not the collector.
		MouseAt(6, 6);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		MouseAt(20, 22);
		Input.SetMouseButton(0, false);
		Engine.Frames(12);
		Assert.True(a.selected && b.selected && !far.selected && !collector.selected);
		Key(KeyCode.Escape);

		// A double click selects the units of the same kind within 15 cells.
		Click(10, 10, 1);
		Click(10, 10);
		Assert.True(a.selected && b.selected && !far.selected);
		Assert.Equal(2, cc.selectedUnitCount);
		NoErrors();
	}

	[Fact]
	public void MoveAndFlightOrdersAndCancel()
	{
		Play();
		UnitManager cannon = Built("PulseCannon", 10, 10);
		Built("Collector", 25, 10);
		LandingPadManager pad = (LandingPadManager)Built("StrafeDroneLandingPad", 30, 22);
		pad.CreateAircraft();
		Engine.Frame();

		// With a mover selected the cell under the mouse shows where it would go; a click sends
		// it there and lets it go.
		Click(10, 10);
		MouseAt(18, 12);
		Assert.Equal(new Vector2(18, 12), ((MoveManager)cannon).tempTargetGameSpaceCoords);
		Click(18, 12);
		Assert.Equal(MoveManager.UNIT_STATES.UNIT_MOVING, ((MoveManager)cannon).currentState);
		Assert.Equal(18, ((MoveManager)cannon).targetGameSpaceX);
		Assert.False(cannon.selected);

		// A place it cannot go (on the collector) is refused and the mover stays selected.
		Input.SetKey(KeyCode.LeftShift, true);
		Click(10, 10);
		Input.SetKey(KeyCode.LeftShift, false);
		Assert.True(cannon.selected);
		Click(25, 10);
		Assert.Equal(18, ((MoveManager)cannon).targetGameSpaceX);
		Assert.True(cannon.selected);

		// Cancel, and the right button (set to cancel), drop the selection.
		Key(KeyCode.Escape);
		Assert.False(cannon.selected);

		// A pad's flight: the press gives the run's start, the release its finish.
		Click(30, 22);
		Assert.True(pad.selected);
		MouseAt(20, 5);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Assert.Equal(new Vector2(20, 5), pad.start);
		MouseAt(28, 8);
		Input.SetMouseButton(0, false);
		Engine.Frames(2);
		Assert.Equal(new Vector2(20, 5), pad.start);
		Assert.Equal(new Vector2(28, 8), pad.finish);
		Assert.False(pad.selected);

		Click(30, 22);
		Assert.True(pad.selected);
		Input.SetMouseButton(1, true);
		Engine.Frame();
		Input.SetMouseButton(1, false);
		Engine.Frame();
		Assert.False(pad.selected);
		NoErrors();
	}

	[Fact]
	public void DestroyDeactivateDisarmAndStopResupply()
	{
		Play();
		UnitManager a = Built("Mortar", 10, 10);
		UnitManager b = Built("Mortar", 14, 10);
		UnitManager artifact = Built("ProspectorArtifact", 30, 20);
		Engine.Frame();

		// Keys and the unit panel's buttons act on the selection; their labels say what the next
		// press does.
		Click(10, 10);
		Key(KeyCode.D, KeyCode.LeftControl);
		Assert.False(a.enabled);
		Assert.True(b.enabled);
		Assert.Equal("ACTIVATE", Label("UnitDeactivateButtonLabel"));
		Press("UnitDeactivateButton");
		Assert.True(a.enabled);
		Assert.Equal("DEACTIVATE", Label("UnitDeactivateButtonLabel"));
		Key(KeyCode.A, KeyCode.LeftControl);
		Assert.False(a.armed);
		Assert.Equal("ARM", Label("UnitDisarmButtonLabel"));
		Key(KeyCode.R, KeyCode.LeftControl);
		Assert.False(a.resupplied);
		Assert.Equal("RESUPPLY", Label("UnitStopResupplyButtonLabel"));
		Press("UnitStopResupplyButton");
		Assert.True(a.resupplied);
		// A mortar may be resupplied, so its panel offers the stop-resupply button.
		Assert.Equal(55f, UberFind.Find("UnitPanelAnchor", "UnitStopResupplyButton").transform.localPosition.x);
		Key(KeyCode.Delete);
		Assert.True(a.destroyed);
		Assert.False(b.destroyed);
		Assert.Equal(GameSpace.DISPLAY_MODE.BUILD, gs.displayMode);

		// An orbital weapon artifact cannot be destroyed: its panel has no destroy button and the
		// key leaves it.
		Click(30, 20);
		Assert.True(artifact.selected);
		Assert.Equal(-10000f, UberFind.Find("UnitPanelAnchor", "UnitDestroyButton").transform.localPosition.x);
		Key(KeyCode.Delete);
		Assert.False(artifact.destroyed);
		Key(KeyCode.Escape);
		Click(14, 10);
		Assert.Equal(40f, UberFind.Find("UnitPanelAnchor", "UnitDestroyButton").transform.localPosition.x);
		Press("UnitDestroyButton");
		Assert.True(b.destroyed);
		NoErrors();
	}

	[Fact]
	public void SupplyPadPanelShowsOnlyTheSelectedPadsResource()
	{
		Play();
		SupplyDroneLandingPadManager energyPad = (SupplyDroneLandingPadManager)Built("SupplyDroneLandingPad", 10, 10);
		SupplyDroneLandingPadManager packetPad = (SupplyDroneLandingPadManager)Built("SupplyDroneLandingPad", 20, 10);
		energyPad.CreateAircraft();
		packetPad.CreateAircraft();
		energyPad.currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY;
		packetPad.currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.PACKET;
		Engine.Frame();
		Func<string, bool> isChecked = name => UberFind.Find("SupplyDroneLandingPadPanel", name).GetComponent<UICheckbox>().isChecked;

		Click(10, 10);
		Assert.True(isChecked("EnergyCheckbox"));
		Key(KeyCode.Escape);
		Click(20, 10);
		Assert.True(isChecked("PacketsCheckbox"));
		Assert.False(isChecked("EnergyCheckbox") || isChecked("ACCheckbox") || isChecked("OreCheckbox"));
		NoErrors();
	}

	[Fact]
	public void PauseSpeedAndSingleStep()
	{
		Play();
		// The game starts paused; the pause key lets it flow.
		Assert.True(gs.paused);
		Assert.Equal("[ff0000]PAUSED", Label("PauseButton", "Label"));
		Key(KeyCode.Space);
		Assert.False(gs.paused);
		Assert.Equal("[00e000]FLOWING", Label("PauseButton", "Label"));
		int count = gs.updateCount;
		Engine.Frames(5);
		Assert.Equal(count + 5, gs.updateCount);

		// 3X runs three ticks a frame; the keys step the speed within 1..4.
		Press("3XButton");
		Assert.Equal("[00e000]3X", Label("3XButton", "Label"));
		count = gs.updateCount;
		Engine.Frames(5);
		Assert.Equal(count + 15, gs.updateCount);
		Key(KeyCode.Equals);
		Key(KeyCode.Equals);
		Assert.Equal(4, gs.speedMultiplier);
		Key(KeyCode.Minus);
		Assert.Equal(3, gs.speedMultiplier);
		Press("1XButton");

		// Pauses nest: paused by the key and by the open menu, the key alone no longer resumes;
		// closing the menu leaves the key's pause.
		Key(KeyCode.Space);
		Assert.Equal(1, gs.pauseCount);
		Press("MenuButton");
		Assert.True(gs.menuPanel.active);
		Assert.Equal(2, gs.pauseCount);
		Key(KeyCode.Space);
		Assert.Equal(2, gs.pauseCount);
		Press("ResumeButton");
		Assert.False(gs.menuPanel.active);
		Assert.True(gs.paused);

		// Paused, the single-step key runs exactly one tick.
		count = gs.updateCount;
		Engine.Frames(3);
		Assert.Equal(count, gs.updateCount);
		Key(KeyCode.Period);
		Assert.Equal(count + 1, gs.updateCount);
		NoErrors();
	}

	[Fact]
	public void MapPanZoomAndCursorReadout()
	{
		GameSpace.GAMESPACE_WIDTH = 150;
		GameSpace.GAMESPACE_HEIGHT = 100;
		GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, FileManager.CreateWorldEditorDirectory("test"), "test");
		Launch();
		Transform cam = Camera.main.transform;

		// The arrow keys move the view by the keyboard scroll value (16 units at zoom 1).
		float x = cam.position.x;
		Key(KeyCode.RightArrow);
		Assert.Equal(x + 16, cam.position.x);
		float y = cam.position.y;
		Key(KeyCode.DownArrow);
		Assert.Equal(y - 16, cam.position.y);

		// Page up zooms in one notch (7/8 of the view), page down back out; the slider follows.
		Key(KeyCode.PageUp);
		Assert.Equal(7, gs.GetZoomNotch());
		Assert.Equal(Screen.height / 2 * 7 / 8f, Camera.main.orthographicSize);
		Key(KeyCode.PageDown);
		Assert.Equal(8, gs.GetZoomNotch());
		Assert.Equal(8f / 12f, UberFind.Find("UI Root (2D)", "ZoomSlider").GetComponent<UISlider>().sliderValue, 3);

		// The middle button drags the map.
		Input.SetMousePosition(new Vector3(500, 400, 0));
		Engine.Frame();
		x = cam.position.x;
		Input.SetMouseButton(2, true);
		Engine.Frame();
		Input.SetMousePosition(new Vector3(460, 400, 0));
		Engine.Frame();
		Input.SetMouseButton(2, false);
		Engine.Frame();
		Assert.Equal(x + 40, cam.position.x, 0);

		// The readout shows the creeper under the mouse (raw / 1000000, anti-creeper marked AC)
		// and fills the height bars by level + 1 of 11.
		int height = gs.terrain.terrain[70 + 50 * 150];
		gs.creeperSimulation.AddCreeper(70, 50, 2500000);
		MouseAt(70, 50);
		Engine.Frames(6);
		Assert.Equal("2.50", Label("CreeperHeightDisplay"));
		Assert.Equal((height + 1) / 11f, UberFind.Find("UI Root (2D)", "TerrainHeightBar").GetComponent<UIFilledSprite>().fillAmount, 4);
		gs.creeperSimulation.AddCreeper(70, 50, -4000000);
		Engine.Frames(6);
		Assert.Equal("AC -1.50", Label("CreeperHeightDisplay"));
		NoErrors();
	}

	[Fact]
	public void VisibilityTogglesAreSavedInSettings()
	{
		Play();
		// Ctrl+G shows or hides the digitalis growth and saves the choice; the pane follows.
		bool growth = gs.digitalis.showGrowth;
		Key(KeyCode.G, KeyCode.LeftControl);
		Assert.Equal(!growth, gs.digitalis.showGrowth);
		Assert.Equal(!growth, UberFind.Find("VisibilityPanel", "ShowDGrowthCheckbox").GetComponent<UICheckbox>().isChecked);
		// The pane's mist checkbox does the same for the mist.
		Assert.True(gs.creeperSimulation.showMist);
		UICamera.Click(UberFind.Find("VisibilityPanel", "ShowMistCheckbox"));
		Engine.Frame();
		Assert.False(gs.creeperSimulation.showMist);

		// Read back from the settings file, and applied to the next game.
		GameSettings.showMist = true;
		GameSettings.showDGrowth = growth;
		GameSettings.Read();
		Assert.False(GameSettings.showMist);
		Assert.Equal(!growth, GameSettings.showDGrowth);
		GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, FileManager.CreateWorldEditorDirectory("test2"), "test2");
		Launch();
		Assert.False(gs.creeperSimulation.showMist);
		Assert.False(UberFind.Find("VisibilityPanel", "ShowMistCheckbox").GetComponent<UICheckbox>().isChecked);
		NoErrors();
	}

	static void ClickButton(string name)
	{
		Assert.True(UICamera.Click(UberFind.Find("UI Root (2D)", name)), name + " cannot be clicked");
		Engine.Frame();
	}

	[Fact]
	public void ConversationDialogShownOnceWithNextPreviousAndSkip()
	{
		Play();
		string dir = GameSpace.GetWorldEditorDir();
		MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
		mdm.AddMessage(MessageDialogManager.CHARACTER_ABRAXIS, "First");
		mdm.AddMessage(MessageDialogManager.CHARACTER_LIA, "Second");
		gs.SaveMission(null);
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, dir + "/save.cw3", null, null, dir, null);
		Launch();
		mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();

		// The map's intro opens on its first message, the game held paused behind it.
		Assert.True(mdm.gameObject.active);
		Assert.Equal("First", Label("MessageText"));
		Assert.Equal("Skarsgard Abraxis", Label("CharacterName"));
		Assert.False(UberFind.Find("MessageDialog", "PrevButton").active);
		Assert.True(gs.paused);
		ClickButton("NextButton");
		Assert.Equal("Second", Label("MessageText"));
		Assert.Equal("Lia", Label("CharacterName"));
		Assert.Equal("CLOSE", Label("NextButton", "Label"));
		Assert.False(UberFind.Find("MessageDialog", "SkipButton").active);
		ClickButton("PrevButton");
		Assert.Equal("First", Label("MessageText"));
		// Skip closes it and lets the game flow; the archive button now offers it again.
		ClickButton("SkipButton");
		Assert.False(mdm.gameObject.active);
		Assert.False(gs.paused);
		Assert.Equal(85f, UberFind.Find("UI Root (2D)", "ArchivedTransmissions").transform.localPosition.x);

		// The intro is shown only once: loaded again, the map starts without it.
		Launch();
		mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
		Assert.False(mdm.gameObject.active);
		Press("ArchivedTransmissions");
		Assert.True(mdm.gameObject.active);
		Assert.Equal("First", Label("MessageText"));
		NoErrors();
	}

	[Fact]
	public void OrbitalPanelCommandNodesAndWeapons()
	{
		Play();
		// F4 opens the orbital tab; a command node button drops a node where the map is clicked.
		Key(KeyCode.F4);
		Assert.Equal(95f, gs.orbitalTab.transform.localPosition.x);
		Assert.Equal("READY", Label("BuildButtonCommandNode0", "TimeLabel"));
		Press("BuildButtonCommandNode0");
		Assert.Equal("CommandNode", gs.unitToBuildManager.unitToBuild);
		Click(20, 15);
		CommandNodeManager cn = gs.GetCommandNode(0);
		Assert.NotNull(cn);
		Assert.True(cn.droppingFromOrbit);
		Assert.Null(gs.unitToBuildManager.unitToBuild);
		Assert.NotEqual("READY", Label("BuildButtonCommandNode0", "TimeLabel"));

		// A weapon button shows the shots left and is pressed to aim; a click on the map fires.
		gs.prospectorArtifactType0Count = 2;
		Assert.Equal("2", Label("WeaponFreezeFireButton", "Count"));
		Assert.False(UberFind.Find("UI Root (2D)", "WeaponMassFireButton").GetComponent<UIButton>().isEnabled);
		Press("WeaponFreezeFireButton");
		Assert.Equal(1, cc.orbitalFireMode);
		Click(10, 10);
		Assert.Single(Units("OrbitalFreeze"));
		Assert.Equal("1", Label("WeaponFreezeFireButton", "Count"));
		// Cancel ends the aiming.
		Key(KeyCode.Escape);
		Assert.Equal(0, cc.orbitalFireMode);
		NoErrors();
	}

	[Fact]
	public void TerraformBrushMarksTheTerpsWork()
	{
		Play();
		int w = GameSpace.GAMESPACE_WIDTH;
		int[] levels = gs.terrain.terraformLevels;
		// F7 opens the terraform tool with its sliders: size 3 reaches two cells out, level 9.
		Key(KeyCode.F7);
		Assert.Equal(GameSpace.DISPLAY_MODE.TERRAMOD, gs.displayMode);
		Assert.True(gs.terraModPanel.active);
		Assert.Contains("\"B\"", Label("PickLabel"));
		UberFind.Find("TerraModPanel", "BrushSizeSlider").GetComponent<UISlider>().sliderValue = 0.5f;
		UberFind.Find("TerraModPanel", "TerraModHeightSlider").GetComponent<UISlider>().sliderValue = 1f;
		Assert.Equal(3, cc.terraModCommandCenter.brushSize);
		Assert.Equal(9, cc.terraModCommandCenter.brushTerrainHeight);

		// A click marks the 5x5 cells around it with the level the terps shall make.
		Click(20, 15);
		Assert.Equal(25, gs.terraModFireTargets.Count);
		Assert.Equal(9, levels[18 + 13 * w]);
		Assert.Equal(9, levels[22 + 17 * w]);
		Assert.Equal(-1, levels[17 + 15 * w]);

		// B takes the level under the mouse; marking cells with their own level removes the marks.
		MouseAt(30, 5);
		Key(KeyCode.B);
		int height = gs.terrain.terrain[30 + 5 * w];
		Assert.Equal(height, cc.terraModCommandCenter.brushTerrainHeight);
		Assert.Equal(height, (int)(UberFind.Find("TerraModPanel", "TerraModHeightSlider").GetComponent<UISlider>().sliderValue * 9));
		Click(20, 15);
		Assert.Empty(gs.terraModFireTargets);
		Assert.Equal(-1, levels[20 + 15 * w]);

		// A drag marks every cell the brush passes; nothing can be built on marked cells.
		cc.terraModCommandCenter.brushTerrainHeight = (height + 1) % 10;
		MouseAt(5, 25);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		MouseAt(9, 25);
		Input.SetMouseButton(0, false);
		Engine.Frame();
		Assert.Equal(9 * 5, gs.terraModFireTargets.Count);
		Key(KeyCode.Escape);
		Assert.Equal(GameSpace.DISPLAY_MODE.BUILD, gs.displayMode);
		Key(KeyCode.Q);
		Click(7, 25);
		Assert.Empty(Units("Collector"));
		NoErrors();
	}

	[Fact]
	public void CommandNodeBarsAndInfoPanel()
	{
		Play();
		CommandNodeManager cn = (CommandNodeManager)Built("CommandNode", 20, 15);
		cn.commandNodeNumber = 0;
		cn.energyManager.energyStash = cn.energyManager.energyStashMax / 2;
		// Flowing, the node's energy bar shows its store, with its info panel and graphs.
		Key(KeyCode.Space);
		Engine.Frames(20);
		GameObject bar = UberFind.Find("UI Root (2D)", "CN0EnergyBar");
		Assert.True(bar.active);
		Assert.StartsWith("CN1 Energy: ", Label("CN0EnergyBar", "Label"));
		Assert.False(UberFind.Find("UI Root (2D)", "CN1EnergyBar").active);
		int total;
		Assert.True(int.TryParse(Label("EnergyTotal"), out total));
		Assert.NotNull(bar.transform.Find("CNInfoPanel/EnergyTotalGraph").GetComponent<UITexture>().mainTexture);

		// Hidden with the command node info panels (Ctrl+I), shown again with them.
		Key(KeyCode.I, KeyCode.LeftControl);
		Assert.False(bar.active);
		Key(KeyCode.I, KeyCode.LeftControl);
		Assert.True(bar.active);
		NoErrors();
	}

	[Fact]
	public void LeaveTheWorldFromTheMenu()
	{
		Play();
		Built("Relay", 12, 12);
		gs.SaveMission(null);
		string file = GameSpace.GetWorldEditorDir() + "/save.cw3";
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, file, null, null, null, "mission");
		Launch();

		// The menu's leave button saves to the auto slot and goes back to the menu scene.
		Press("MenuButton");
		Press("ExitMissionButton");
		Assert.True(File.Exists(file.Replace("save.cw3", "save-auto.cw3")));
		Engine.Frame();
		Assert.Contains("Loaded scene MainMenu", Engine.Log);
	}

	[Fact]
	public void QuitAsksForConfirmation()
	{
		Play();
		// Ctrl+Q asks the application to quit; the game cancels it and asks first.
		Key(KeyCode.Q, KeyCode.LeftControl);
		Assert.True(Application.quitRequested);
		Assert.False(Engine.Quit());
		GameObject infoPanel = UberFind.Find("UI Root (2D)", "InfoPanel");
		Assert.True(infoPanel.active);
		Assert.StartsWith("Closing the Game.", Label("InfoMessage"));
		Assert.Equal("Exit Game", Label("InfoOKButton", "Label"));
		// Cancel (the key presses the panel's cancel button) keeps the game going.
		Key(KeyCode.Escape);
		Assert.False(infoPanel.active);
		Assert.False(Application.quitRequested);
		Assert.Same(gs, GameSpace.instance);

		// A message while the panel is up waits its turn.
		InfoPanel.ShowInfoMessage("one");
		InfoPanel.ShowInfoMessage("two", -1, "OK", null, null);
		Assert.Equal("one", Label("InfoMessage"));
		Assert.False(UberFind.Find("InfoPanel", "InfoOKButton").active);
		Press("InfoCloseButton");
		Assert.Equal("two", Label("InfoMessage"));
		Key(KeyCode.Return);
		Assert.False(infoPanel.active);
		NoErrors();
	}

	[Fact]
	public void ScreenshotsAreWrittenAsJpeg()
	{
		Play();
		string dir = FileManager.GetBaseDataDir() + "Screenshots/";
		// F12 takes the screen, Ctrl+F12 the whole map at one pixel per world unit.
		Key(KeyCode.F12);
		Key(KeyCode.F12, KeyCode.LeftControl);
		byte[] screen = File.ReadAllBytes(dir + "cw3ss_1.jpg");
		byte[] map = File.ReadAllBytes(dir + "cw3ss_2.jpg");
		Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, screen.Take(3));
		Texture2D t = new Texture2D(2, 2);
		Assert.True(t.LoadImage(screen));
		Assert.Equal(Screen.width, t.width);
		Assert.True(t.LoadImage(map));
		Assert.Equal(40 * 8, t.width);
		Assert.Equal(30 * 8, t.height);
		NoErrors();
	}
}
