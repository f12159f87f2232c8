/*
 * Drives the Game scene through simulated keys, mouse clicks, button presses and frames to check
 * units, energy networks, weapons, creeper damage, mission ends, unit limits, alarms, spores, and
 * saving and loading. The constructor gives each test a reset engine and a fresh TestHome folder.
 * Most tests begin with Play, which builds a blank map, waits for launch and leaves the game
 * running. The helpers count game ticks through gs.updateCount rather than frames, place units
 * either through buttons and map clicks or directly through the command center, and total creeper
 * from the simulation's cells. Play is internal, and VisualTests reuses it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Units and networks, played in the Game scene on a blank map.
public class UnitTests : IDisposable
{
	/// <summary>
	/// Runs before each test. TestHome.Use has already written a settings file, so Write is called
	/// again to store noAutoSave in that same file along with the other settings.
	/// </summary>
	public UnitTests()
	{
		Engine.Reset();
		TestHome.Use();
		GameSettings.noAutoSave = true;
		GameSettings.Write();
		SectorManager.ID = -1;
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	/// <summary>
	/// This is a property rather than a cached field, so code that loads the Game scene again (as
	/// the save test does) reaches whichever GameSpace instance is current at that moment.
	/// </summary>
	private static GameSpace gs
	{
		get { return GameSpace.instance; }
	}

	// A blank map outside the editor, launched and running.
	internal static void Play(int w = 40, int h = 30)
	{
		// The size is set before Prep builds the map. Tests that index occupiedMap as x + y * 40
		// depend on the default width of 40: cell (10, 15) is index 10 + 600 = 610. The orbital
		// test plays 60 wide and indexes with 60.
		GameSpace.GAMESPACE_WIDTH = w;
		GameSpace.GAMESPACE_HEIGHT = h;
		GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, null, "Test");
		Engine.LoadScene("Game");
		// There is no frame limit here, so the loop returns only once GameSpace reports launched.
		while (!gs.launched)
		{
			Engine.Frame();
		}
		// Space toggles the pause. The assertion confirms that after this one press the launched
		// game is running.
		Key(KeyCode.Space);
		Assert.False(gs.paused);
	}

	/// <summary>
	/// The key is held down for one frame and released for the next, so the game's input polling
	/// sees exactly one press and one release.
	/// </summary>
	private static void Key(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Frame();
		Input.SetKey(key, false);
		Engine.Frame();
	}

	/// <summary>
	/// Frames and ticks need not match; the FPS label test shows that 2X speed doubles the tick
	/// rate. So this helper counts updateCount instead of frames. It can overshoot the target when
	/// a single frame runs more than one tick.
	/// </summary>
	private static void Ticks(int n)
	{
		int end = gs.updateCount + n;
		while (gs.updateCount < end)
		{
			Engine.Frame();
		}
	}

	/// <summary>
	/// done is checked before each frame, so the helper returns at once if the condition already
	/// holds. Otherwise the test fails after max ticks. For example, with max 200 starting at
	/// updateCount 500, the test fails at 700 if done is still false.
	/// </summary>
	private static void TicksUntil(Func<bool> done, int max = 3000)
	{
		int end = gs.updateCount + max;
		while (!done())
		{
			Assert.True(gs.updateCount < end, "not within " + max + " ticks");
			Engine.Frame();
		}
	}

	// A left click on a map cell, as the player makes it.
	private static void ClickCell(int x, int y)
	{
		// The cell is converted to world coordinates by GameSpace, then to screen pixels through
		// the main camera. The mouse moves and one frame runs before the button goes down, so
		// hover and picking see the new position first. The button is then down for one frame and
		// up for the next.
		Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(gs.GetWorldX(x), gs.GetWorldY(y), 0));
		Input.SetMousePosition(new Vector3(p.x, p.y, 0));
		Engine.Frame();
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	private static void Press(string name)
	{
		// The assertion requires that the press was accepted. A disabled button returns false,
		// which the unit-limit test relies on. Clearing hover afterwards keeps the button's hover
		// state from carrying into the next action.
		GameObject button = UberFind.Find("UI Root (2D)", name);
		Assert.True(UICamera.Press(button, true), name);
		UICamera.Press(button, false);
		UICamera.Hover(button, false);
		Engine.Frame();
	}

	private static string Label(string button, string child)
	{
		return UberFind.Find("UI Root (2D)", button).transform.Find(child).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Returns the first live unit of type T standing on the cell, or null if there is none. Units
	/// marked destroyed are skipped because their objects can still be found.
	/// </summary>
	private static T At<T>(int x, int y) where T : UnitManager
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(u => u.gameSpaceX == x && u.gameSpaceY == y && !u.destroyed);
	}

	// The node of slot 0 dropped on a cell and landed.
	private static CommandNodeManager Node(int x, int y, int slot = 0)
	{
		// This calls DeployCommandNode directly instead of using the build button. One frame makes
		// the node exist. The helper then waits up to 3000 ticks for it to land.
		gs.DeployCommandNode(slot, gs.GetWorldX(x), gs.GetWorldY(y));
		Engine.Frame();
		CommandNodeManager cn = gs.GetCommandNode(slot);
		TicksUntil(() => !cn.droppingFromOrbit);
		return cn;
	}

	// A unit placed as the map editor places it: built and stocked.
	private static T Placed<T>(string name, int x, int y) where T : UnitManager
	{
		// The true flag is used as the map editor uses it. The unit is then forced finished and at
		// full health. Units created with false are instead built by packets; the tests that check
		// isBuilding show this.
		T um = gs.commandCenter.CreateUnit(name, x, y, true).GetComponent<T>();
		um.isBuilding = false;
		um.health = um.MAX_HEALTH;
		Engine.Frame();
		return um;
	}

	/// <summary>
	/// Adds levels * CREEPER_UNIT, truncated to an int, to every cell of a square with side 2r + 1
	/// centred on (x, y). So r = 0 fills one cell and r = 1 fills a 3x3 block of nine cells.
	/// </summary>
	private static void Flood(int x, int y, int r, float levels)
	{
		for (int j = y - r; j <= y + r; j++)
		{
			for (int i = x - r; i <= x + r; i++)
			{
				gs.creeperSimulation.AddCreeper(i, j, (int)(levels * CreeperSimulation.CREEPER_UNIT));
			}
		}
	}

	private static long Total()
	{
		long sum = 0;
		// Negative cells count as zero, so they cannot lower the total. The sum is a long so that
		// many full cells cannot overflow it.
		foreach (int c in gs.creeperSimulation.creeper)
		{
			sum += Math.Max(0, c);
		}
		return sum;
	}

	private static int Creeper(int x, int y, int r)
	{
		int sum = 0;
		for (int j = y - r; j <= y + r; j++)
		{
			for (int i = x - r; i <= x + r; i++)
			{
				sum += Math.Max(0, gs.creeperSimulation.GetCreeper(i, j, false));
			}
		}
		return sum;
	}

	[Fact]
	public void ANodeDropsFromOrbitAndACollectorIsBuiltByPacketsAndJoinsItsNetwork()
	{
		Play();
		Press("BuildButtonCommandNode0");
		ClickCell(10, 15);
		CommandNodeManager cn = gs.GetCommandNode(0);
		Assert.True(cn.droppingFromOrbit);
		// The node marks its footprint in occupiedMap while it is still falling. With width 40,
		// cell (10, 15) is index 610.
		Assert.Equal(1, gs.occupiedMap[10 + 15 * 40]);
		TicksUntil(() => !cn.droppingFromOrbit);
		Assert.Equal("DEPLOYED", Label("BuildButtonCommandNode0", "TimeLabel"));

		Press("BuildButtonCollector");
		ClickCell(16, 15);
		CollectorManager collector = At<CollectorManager>(16, 15);
		Assert.True(collector.isBuilding);
		// The collector is counted as soon as it is placed, before packets finish building it.
		Assert.Equal(1, UnitSettings.GetUnitCount("Collector"));
		TicksUntil(() => !collector.isBuilding);
		Assert.Equal(collector.MAX_HEALTH, collector.health);
		Assert.True(collector.deployed);

		// 1.5 energy a second is the node's own; the collector's field adds to it.
		Ticks(60);
		Assert.True(cn.stats_energyProductionVal > 1.5f + 0.5f, cn.stats_energyProductionVal.ToString());
		Assert.True(cn.energyManager.energyStash > 0);
	}

	[Fact]
	public void RequestsAreServedOldestFirstAndANodeShortOfEnergyCountsADeficit()
	{
		Play();
		CommandNodeManager cn = Node(10, 15);
		UnitManager first = gs.commandCenter.CreateUnit("Relay", 14, 15, false).GetComponent<UnitManager>();
		// One tick between the two CreateUnit calls makes the relay's request the older of the
		// two.
		Ticks(1);
		UnitManager second = gs.commandCenter.CreateUnit("Collector", 10, 20, false).GetComponent<UnitManager>();
		Ticks(2);
		// both wait now; the node holds one packet's energy
		cn.energyManager.energyStash = 1.05f;
		// With 1.05 in stock, this tick sends a single packet. It goes to the relay, which asked
		// first. The collector's request goes unmet and is counted as one deficit.
		Ticks(1);
		Assert.Equal(1f, first.incomingPackets);
		Assert.Equal(0f, second.incomingPackets);
		Assert.Equal(1, cn.stats_energyDeficit);
	}

	[Fact]
	public void LinkedNodesShareTheirEnergyAndTheOverflowGoesToAnEnergyPad()
	{
		Play();
		CommandNodeManager a = Node(10, 15, 0);
		CommandNodeManager b = Node(18, 15, 1);
		SupplyDroneLandingPadManager pad = Placed<SupplyDroneLandingPadManager>("SupplyDroneLandingPad", 14, 20);
		pad.currentResourceType = SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY;

		a.energyManager.energyStash = 10f;
		b.energyManager.energyStash = 2f;
		Ticks(1);
		Assert.Equal(a.energyManager.energyStash, b.energyManager.energyStash, 3);
		// The linked nodes even out at (10 + 2) / 2 = 6 each. Each node also adds its own 0.05 for
		// the tick, which is 1.5 a second at 30 ticks a second.
		Assert.Equal(6f + 0.05f, a.energyManager.energyStash, 3);

		a.energyManager.energyStash = 30f;
		b.energyManager.energyStash = 18f;
		pad.energyManager.energyStash = 0f;
		Ticks(1);
		Assert.Equal(20f, a.energyManager.energyStash, 3);
		Assert.Equal(20f, b.energyManager.energyStash, 3);
		// The total is 30 + 18 = 48, plus 0.05 from each node. Both nodes end at 20, and the pad
		// receives the rest: 48 + 0.1 - 40 = 8.1.
		Assert.Equal(48f + 0.1f - 40f, pad.energyManager.energyStash, 3);
	}

	[Fact]
	public void AWeaponIsArmedWithAmmoPacketsAndFiresAtCreeper()
	{
		Play();
		Node(10, 15);
		Press("WeaponsButton");
		Press("BuildButtonCannon");
		ClickCell(16, 15);
		PulseCannonManager cannon = At<PulseCannonManager>(16, 15);
		TicksUntil(() => !cannon.isBuilding && cannon.ammo >= cannon.MAX_AMMO);

		// Three levels go on one cell six columns right of the cannon at 16, 15. The cannon waited
		// until it was built and fully stocked with ammo before this.
		Flood(22, 15, 0, 3f);
		long before = Total();
		Ticks(30);
		Assert.True(Total() < before);
		Assert.True(cannon.ammo < cannon.MAX_AMMO);

		// disarmed, it holds its fire
		cannon.armed = false;
		before = Total();
		Ticks(10);
		Assert.Equal(before, Total());
	}

	[Fact]
	public void CreeperWearsAUnitDownAndDestroysIt()
	{
		Play();
		CollectorManager collector = Placed<CollectorManager>("Collector", 20, 15);
		// The collector's footprint is 3x3: cells 19-21 by 14-16 each hold 1, which sums to 9.
		// Flood with r = 1 below covers exactly this footprint.
		Assert.Equal(9, Enumerable.Range(19, 3).Sum(x => Enumerable.Range(14, 3).Sum(y => gs.occupiedMap[x + y * 40])));
		Flood(20, 15, 1, 1f);
		Ticks(1);
		Assert.True(collector.health < collector.MAX_HEALTH);
		Assert.True(gs.unitHasBeenDamaged);
		TicksUntil(() => collector.destroyed, 200);
		// A destroyed unit leaves the collector list, the unit count and the occupied map. Exactly
		// one pooled effect is still active afterwards.
		Assert.DoesNotContain(collector, gs.collectors);
		Assert.Equal(0, UnitSettings.GetUnitCount("Collector"));
		Assert.Equal(0, gs.occupiedMap.Sum());
		Assert.Single(EffectManager.effectPool.GetActiveManagers());
	}

	// The sample mission (as tests/Data/outpost.txt plays it from the start): a plateau at
	// level 5, a basin at level 1 with an emitter at 34,16.
	[Fact]
	public void TheOutpostMissionIsBuiltUpFoughtAndWonAndClaimingVictoryLeavesForTheResults()
	{
		string file = Path.Combine(TestHome.Dir, "Outpost.cw3");
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		// Walks up from the test binary's folder until it finds the sample file. There is no limit
		// on how far it climbs. Trimming the trailing '/' makes GetDirectoryName go up one level
		// instead of only removing the separator.
		while (!File.Exists(Path.Combine(dir, "tests/Data/Outpost.cw3")))
		{
			dir = Path.GetDirectoryName(dir.TrimEnd('/'));
		}
		// The game loads and saves a copy inside the temporary folder, never the file under
		// tests/Data.
		File.Copy(Path.Combine(dir, "tests/Data/Outpost.cw3"), file);
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, file, null, null, null, "Outpost");
		Engine.LoadScene("Game");
		// Ten frames let the loaded map come up. This path skips Play, so Space is pressed here to
		// set the game running.
		Engine.Frames(10);
		Assert.Single(gs.emitters);
		Key(KeyCode.Space);

		Press("BuildButtonCommandNode0");
		ClickCell(8, 16);
		Ticks(100);
		Press("BuildButtonCollector");
		ClickCell(14, 16);
		ClickCell(20, 16);
		ClickCell(14, 10);
		ClickCell(14, 22);
		Press("WeaponsButton");
		Press("BuildButtonCannon");
		ClickCell(23, 10);
		Press("BuildButtonNullifier");
		ClickCell(25, 16);
		Key(KeyCode.Escape);
		PulseCannonManager cannon = At<PulseCannonManager>(23, 10);
		TicksUntil(() => !cannon.isBuilding);
		long before = Total();
		// Up to 1500 ticks are allowed. The cannon check then accepts either sign of action: spent
		// ammo or less creeper on the map.
		TicksUntil(() => gs.completed, 1500);
		Assert.True(cannon.ammo < cannon.MAX_AMMO || Total() < before);
		Assert.Empty(gs.emitters);
		Assert.Equal(4, gs.collectors.Count);

		GameObject info = UberFind.Find("UI Root (2D)", "InfoPanel");
		Assert.StartsWith("World Secure!", info.transform.Find("InfoMessage").GetComponent<UILabel>().text);
		// The win is recorded in MissionStats under the world's GUID with the secured score.
		// Pressing OK then takes two frames to reach Results.
		Assert.True(MissionStats.IsMissionComplete(gs.GUID));
		Assert.Equal(gs.securedScore, MissionStats.GetData(gs.GUID).score);
		Assert.True(UICamera.Press(info.transform.Find("InfoOKButton").gameObject, true));
		Engine.Frames(2);
		Assert.Equal("Results", Application.loadedLevelName);
	}

	[Fact]
	public void AWorldIsWonOnlyOnceItHadEnemiesAndNoEnemyOrArtifactIsLeft()
	{
		Play();
		// A map that never had an enemy is not won, however long it runs.
		Ticks(5);
		Assert.False(gs.completed);
		CommandNodeManager cn = Node(10, 15);
		EmitterManager emitter = gs.commandCenter.CreateUnit("Emitter", 30, 15, false).GetComponent<EmitterManager>();
		ShieldKeyManager key = Placed<ShieldKeyManager>("ShieldKey", 10, 25);
		Ticks(2);
		emitter.DestroyUnit(false, 1f, true);
		Ticks(5);
		// the shield key still lies out of the network's reach
		Assert.False(gs.completed);
		// This collector extends the network from the node at 10, 15 toward the key at 10, 25.
		// Once the key is reached, it is destroyed and the world is won.
		gs.commandCenter.CreateUnit("Collector", 10, 21, false);
		TicksUntil(() => gs.completed, 600);
		Assert.True(key.destroyed);
	}

	[Fact]
	public void LosingTheLastNodeFailsTheMissionAndExitLeavesTheWorld()
	{
		Play();
		CommandNodeManager cn = Node(10, 15);
		// Eight levels go over the 5x5 square centred on the node.
		Flood(10, 15, 2, 8f);
		TicksUntil(() => cn.destroyed, 600);
		// Failure is checked one tick after the node is destroyed. A positive cnTimer0 shows the
		// slot's cool-down has started.
		Ticks(1);
		Assert.True(gs.failed);
		Assert.True(gs.cnTimer0 > 0);
		GameObject info = UberFind.Find("UI Root (2D)", "InfoPanel");
		Assert.Equal("Mission Failure", info.transform.Find("InfoMessage").GetComponent<UILabel>().text);
		Assert.True(UICamera.Press(info.transform.Find("InfoCancelButton").gameObject, true));
		Engine.Frames(2);
		// Engine.Log records each scene load, so this shows that Cancel returned to the main menu.
		Assert.Contains("Loaded scene MainMenu", Engine.Log);
	}

	[Fact]
	public void ARecalledNodeAscendsAndItsSlotCoolsDownBeforeTheNextDrop()
	{
		Play();
		CommandNodeManager cn = Node(10, 15);
		// Clicking the landed node's cell selects it, which makes the recall button usable.
		ClickCell(10, 15);
		Assert.True(cn.selected);
		Press("CNRecallButton");
		Assert.True(cn.ascendingToOrbit);
		TicksUntil(() => gs.GetCommandNode(0) == null, 200);
		// Once the recalled node is gone, its footprint is cleared, and a recall does not count as
		// a failure.
		Assert.Equal(0, gs.occupiedMap.Sum());
		Assert.False(gs.failed);
		Ticks(1);
		Assert.Equal("0:59", Label("BuildButtonCommandNode0", "TimeLabel"));

		// refused while cooling down
		gs.DeployCommandNode(0, gs.GetWorldX(20), gs.GetWorldY(15));
		Engine.Frame();
		Assert.Null(gs.GetCommandNode(0));
		// 0:59 one tick after the recall means about a minute: roughly 1800 ticks at 30 a second,
		// which fits within the 1900 allowed. One more frame lets the label change to READY.
		TicksUntil(() => gs.cnTimer0 == 0, 1900);
		Engine.Frame();
		Assert.Equal("READY", Label("BuildButtonCommandNode0", "TimeLabel"));
		Node(20, 15);
		Assert.NotNull(gs.GetCommandNode(0));
	}

	[Fact]
	public void ACollectedChargeFiresTheOrbitalWeaponButNotIntoAnInhibitorsField()
	{
		Play(60, 30);
		Node(10, 15);
		ProspectorArtifactManager artifact = Placed<ProspectorArtifactManager>("ProspectorArtifact", 16, 15);
		// Type 1 is set so that collecting the artifact raises prospectorArtifactType1Count, which
		// the mass-fire button shows as its count.
		artifact.artifactType = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1;
		TicksUntil(() => gs.prospectorArtifactType1Count == 1);
		Assert.Equal("1", Label("WeaponMassFireButton", "Count"));

		Flood(30, 10, 2, 2f);
		long before = Total();
		Press("OrbitalButton");
		Press("WeaponMassFireButton");
		ClickCell(30, 10);
		// Firing spends the charge at once. The test then waits for the orbital mass objects to
		// vanish and checks that more than half the creeper is gone.
		Assert.Equal(0, gs.prospectorArtifactType1Count);
		TicksUntil(() => UnityEngine.Object.FindObjectsOfType<OrbitalMassManager>().Length == 0, 100);
		Assert.True(Total() < before / 2);

		// frozen cells hold their creeper where it is
		gs.prospectorArtifactType0Count = 1;
		Flood(20, 24, 0, 5f);
		gs.FireOrbitalWeapon(1, 20, 24);
		// The map is 60 wide here, so cell (20, 24) is freezeMap index 20 + 1440.
		TicksUntil(() => gs.freezeMap[20 + 24 * 60] > 0, 100);
		int held = gs.creeperSimulation.GetCreeper(20, 24, false);
		Assert.True(held > 0);
		Ticks(30);
		Assert.Equal(held, gs.creeperSimulation.GetCreeper(20, 24, false));

		// an inhibitor's field keeps orbital fire off
		gs.commandCenter.CreateUnit("Inhibitor", 50, 15, false);
		Engine.Frame();
		gs.prospectorArtifactType2Count = 1;
		// The target at 45, 15 is five cells from the inhibitor at 50, 15. The unchanged count
		// shows the shot was refused without spending its charge.
		gs.FireOrbitalWeapon(3, 45, 15);
		Assert.Equal(1, gs.prospectorArtifactType2Count);
	}

	[Fact]
	public void AUnitLimitRefusesTheBuildOnceReached()
	{
		Play();
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_COLLECTOR, 1);
		// The build labels are refreshed after the limit is set, so the Count label shows the
		// remaining number.
		BuildHandlers.UpdateBuildLabels();
		Node(10, 15);
		Press("BuildButtonCollector");
		ClickCell(16, 15);
		Assert.Equal(0, UnitSettings.GetRemainingCount("Collector"));
		Assert.Equal("0", Label("BuildButtonCollector", "Count"));

		ClickCell(16, 20);
		Assert.Null(At<CollectorManager>(16, 20));
		// Both the map click and a direct CreateUnit are refused once the limit is used up;
		// CreateUnit returns null.
		Assert.Null(gs.commandCenter.CreateUnit("Collector", 20, 20, false));
		// the button is off and its key picks nothing
		Key(KeyCode.Escape);
		Assert.False(UICamera.Press(UberFind.Find("UI Root (2D)", "BuildButtonCollector"), true));
		Key(KeyCode.Q);
		Assert.Null(gs.unitToBuildManager.unitToBuild);

		// a forbidden kind cannot be picked at all; kinds not listed are unlimited
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_RELAY, 0);
		gs.commandCenter.OnBuildButtonRelayDown();
		Assert.Null(gs.unitToBuildManager.unitToBuild);
		// GetUnitLimit reports -1 for a kind with no limit set.
		Assert.Equal(-1, UnitSettings.GetUnitLimit("Emitter"));
	}

	// The audio controller comes from the menu, so a sound played in a tick is heard until the next frame.
	[Fact]
	public void CreeperReachingANodeSoundsTheAlarmOnceWhenTheSettingIsOn()
	{
		UnityEngine.Object.Instantiate(Resources.Load("AudioController")).name = "AudioController";
		Play();
		CommandNodeManager off = Node(10, 15);
		CommandNodeManager on = Node(30, 15, 1);
		// Advances one tick at a time and counts the ticks in which the alert is playing. A result
		// of 1 means the alarm sounded once, in a single tick.
		Func<int, int> alarms = ticks => Enumerable.Range(0, ticks).Count(i => { Ticks(1); return AudioController.IsPlaying("CommandNodeAlert"); });
		GameSettings.cnAlarm = false;
		Flood(10, 15, 1, 1f);
		// With the setting off, ten ticks of damage produce no alert.
		Assert.Equal(0, alarms(10));
		Assert.True(off.health < off.MAX_HEALTH);
		GameSettings.cnAlarm = true;
		Flood(30, 15, 1, 1f);
		Assert.Equal(1, alarms(30));
		Assert.True(on.health < on.MAX_HEALTH);
	}

	[Fact]
	public void TheSporeAlarmCountsDownAndTheWaveHitsThePlayer()
	{
		Play();
		CommandNodeManager cn = Node(10, 15);
		SporeTowerManager tower = gs.commandCenter.CreateUnit("SporeTower", 30, 15, false).GetComponent<SporeTowerManager>();
		// A 60-tick delay, two spores per wave, and a small payload. After two ticks, 58 ticks
		// remain, which is under two seconds and is shown as 0:01.
		tower.initialDelay = 60;
		tower.waveCount = 2;
		tower.sporePayload = 5f;
		Ticks(2);
		GameObject indicator = UberFind.Find("UI Root (2D)", "SporeLaunchIndicator");
		Assert.True(indicator.active);
		Assert.Equal("2 spore(s) in 0:01", indicator.transform.Find("Label").GetComponent<UILabel>().text);

		TicksUntil(() => gs.spores.Count == 2);
		Ticks(1);
		// One tick after both spores launch, the indicator is already counting down to the next
		// wave.
		Assert.Equal("2 spore(s) in 0:59", indicator.transform.Find("Label").GetComponent<UILabel>().text);
		TicksUntil(() => gs.spores.Count == 0, 600);
		Assert.True(Creeper(10, 15, 2) > 0);
	}

	[Fact]
	public void SavedUnitsLoadBackWithTheirStateAndTheirPacketsOnTheWay()
	{
		string file = Path.Combine(TestHome.Dir, "units.cw3");
		Play();
		CommandNodeManager cn = Node(10, 15);
		cn.energyManager.energyStash = 7.5f;
		PulseCannonManager cannon = Placed<PulseCannonManager>("PulseCannon", 16, 15);
		cannon.GetComponentInChildren<PulseCannonBarrelManager>().firePriority = PulseCannonBarrelManager.FIRE_PRIORITY.MIXED;
		UnitManager relay = gs.commandCenter.CreateUnit("Relay", 10, 22, false).GetComponent<UnitManager>();
		// Waits until the relay is partly built and a packet is in flight, so the save captures a
		// build in progress.
		TicksUntil(() => relay.health >= 2 && gs.packetPool.GetActiveManagers().Length > 0);
		float health = relay.health;
		float incoming = relay.incomingPackets;
		float stash = cn.energyManager.energyStash;
		SaveGameManager.SaveMission(file, true);

		// Reset drops the whole scene, so everything checked below comes from the saved file.
		Engine.Reset();
		GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, file, null, null, null, "Test");
		Engine.LoadScene("Game");
		Engine.Frames(2);
		CommandNodeManager cn2 = gs.GetCommandNode(0);
		Assert.Equal(stash, cn2.energyManager.energyStash, 3);
		Assert.Equal(cn.unitUID, cn2.unitUID);
		UnitManager relay2 = At<RelayManager>(10, 22);
		// The relay comes back still building, with the same health and the same packets on their
		// way to it.
		Assert.True(relay2.isBuilding);
		Assert.Equal(health, relay2.health);
		Assert.Equal(incoming, relay2.incomingPackets);
		Assert.Equal(PulseCannonBarrelManager.FIRE_PRIORITY.MIXED, At<PulseCannonManager>(16, 15).GetComponentInChildren<PulseCannonBarrelManager>().firePriority);
		// The unit counts are rebuilt from the loaded units: one node and one relay.
		Assert.Equal(2, UnitSettings.GetUnitCount("CommandNode") + UnitSettings.GetUnitCount("Relay"));
		// The UID counter is restored past the loaded relay's UID.
		Assert.True(UnitManager.currentUID > relay2.unitUID);
	}
}
