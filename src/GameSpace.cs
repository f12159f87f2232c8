/*
 * Runs one game session as the scene's central MonoBehaviour. The static Prep methods record what
 * to load before the scene starts; Awake then takes the map size from a save file or procedural
 * settings, sizes every per-cell grid to it and builds the simulation objects, and Start places
 * the camera and map border. Each frame, Update handles input and the HUD and, when the session is
 * launched and not paused, calls GameUpdate once per speed step. GameUpdate advances units,
 * packets, mist, effects, creeper and digitalis and checks for victory, while UnitsUpdate sets the
 * order of unit updates, packet dispatch and energy balancing within a step. The unit registries,
 * the per-cell maps indexed x + y × GAMESPACE_WIDTH and the static instance are shared with the
 * rest of the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GameSpace : MonoBehaviour
{
	/// <summary>
	/// Stack of CrplCore objects held for the session. Like every [NonSerialized] field here it is
	/// skipped by Unity serialization, so it comes back empty whenever the component is created.
	/// </summary>
	[NonSerialized]
	public Stack<CrplCore> corePool = new Stack<CrplCore>();
	
	[NonSerialized]
	public Dictionary<string,CrplCompiler.CachedCompile> compileCache = new Dictionary<string,CrplCompiler.CachedCompile>();
	
	/// <summary>
	/// Compared in Awake with loadedGameVersion through System.Version, so it must stay a dotted
	/// number string for that comparison to run.
	/// </summary>
	public const string GAME_VERSION = "2.12";
    /// <summary>
    /// When this is null or empty, Awake skips the version comparison.
    /// </summary>
    public string loadedGameVersion;

	public enum DISPLAY_MODE
	{
		ORBITAL,
		BUILD,
		UNIT,
		TERRAMOD,
		EDITMAP
	};
	
	public enum LOAD_TYPE
	{
		CREATENEW,
		LOADFILEGAME
	};

	/// <summary>
	/// World units per grid cell. A 150×100 map spans 1200×800 world units, and GetWorldX/Y and
	/// GetGameSpaceX/Y convert between cells and world units with it.
	/// </summary>
	public const int CELL_SIZE = 8;
	private bool DEV_KEYS_ENABLED = false;
	
	public const int AC_PACKET_PAYLOAD = -5000000;
	/// <summary>
	/// Used as the score decay constant and as the hour divisor in GetTimeString. At 30 updates per
	/// second, one hour of play (108000 updates) halves the base score from 10000 to 5000.
	/// </summary>
	private const float NORMALTIME = 3600f; //sec
	
	[NonSerialized]
	public bool focused = true;
	
	/// <summary>
	/// Static handle to the live session, set in Awake and cleared in Finish. OnGUI, GameUpdate and
	/// UpdateCommandNodeButtons test it for null before doing any work.
	/// </summary>
	public static GameSpace instance;
	[NonSerialized]
	public bool keyboardInput = true;
	[NonSerialized]
	public bool zoomControl = true;
	
	[NonSerialized]
	public bool userCancelAction = false;
	[NonSerialized]
	public bool showDroneTrails = true;
	
	public Material borderMaterial;
	private VectorLine border;
	private bool _borderVisible = true;
	
	public Material vectorLineMaterial;
	
	[NonSerialized]
	public Camera mainCamera;
	
	//debugging
	[NonSerialized]
	public int DEBUGCOUNT;

	//persistance for this instance
	public string GUID;
	/// <summary>
	/// Encoding of the settings passed to DMDPrep. Prep clears it, and LoadMission clears it again
	/// whenever SectorManager.ID is not -1. LeaveWorld hands it to the results and world-machine
	/// paths.
	/// </summary>
	public static string dmdCode;
	/// <summary>
	/// GUID that Awake assigns before Start would generate a new one. ProceduralPrep and
	/// ReprepLoadSlot set it, and Prep clears it.
	/// </summary>
	private static string guidToApply = null;
	/// <summary>
	/// Settings from DMDPrep. When present, LoadMission builds the procedural map from them instead
	/// of from the GUID.
	/// </summary>
	private static ProceduralMap.Settings settingsToApply = null;
	
	/// <summary>
	/// Stays -1 until victory. GameUpdate then stores the update count and score here, so the score
	/// property stops changing after the win.
	/// </summary>
	[NonSerialized]
	public int securedUpdateCount = -1;
	[NonSerialized]
	public int securedScore = -1;
	
	[NonSerialized]
	public bool reservedState0 = false;
	[NonSerialized]
	public bool reservedState1 = false;
	[NonSerialized]
	public bool reservedState7 = false;
	[NonSerialized]
	public bool reservedState8 = false;
	[NonSerialized]
	public bool creditsHiddenRoom1 = false;
	[NonSerialized]
	public bool creditsHiddenRoom2 = false;
	
	[NonSerialized]
	public bool unitHasBeenDamaged = false;
	
	[NonSerialized]
	public int cnMoveCount = 0;
	[NonSerialized]
	public int orbitalFireCount = 0;
	
	/// <summary>
	/// Ticks of the first Awake in this process. Because the field is static and only set while it
	/// is 0, later sessions keep the first value.
	/// </summary>
	public static long appStartTime = 0l;
	
	//-----
	
	[NonSerialized]
	public bool firstUpdate = true;
	
	public GameObject audioControllerRef;
	
	public MessageDialogManager crplMdm;
	
	[NonSerialized]
	public bool resizingMap;
	
	[NonSerialized]
	public List<ArtifactStats.ArtifactData> artifactsToApplyOnVictory;
	
	public EditingOverlay editingOverlay;
	public Texture2D customImageAtlas;
	public Texture2D customImagePPAtlas;
	
	/// <summary>
	/// Load parameters that Prep stores before the scene loads, because Awake and LoadMission read
	/// them as soon as this component wakes.
	/// </summary>
	private static LOAD_TYPE loadType;
	public static string systemGUIDToUninhibit;
	private static string loadFileName;
	private static string worldEditorDir;
	private static string loadSlot;
	
	[NonSerialized]
	public bool completed = false;
	[NonSerialized]
	public bool failed = false;
	private bool forceWin = false;
	
	/// <summary>
	/// Menu margins in screen pixels. ensurePan overwrites all four (136, 136, 60, 60) every time
	/// it runs, so BOTTOM_MENU_HEIGHT's 96 and TOP_MENU_HEIGHT's default of 0 only hold until the
	/// first clamp.
	/// </summary>
	public static int LEFT_MENU_WIDTH;
	public static int RIGHT_MENU_WIDTH;
	public static int BOTTOM_MENU_HEIGHT = 96;
	[NonSerialized]
	public int TOP_MENU_HEIGHT;
	
	public GUISkin skin;
	public static string mapTitleToApply;

	/// <summary>
	/// Map size in cells. LoadMission overwrites these from the file header or the procedural map
	/// before Awake allocates any per-cell array, which is why they are static and mutable.
	/// </summary>
	public static int GAMESPACE_WIDTH = 150;
	public static int GAMESPACE_HEIGHT = 100;
	
	[NonSerialized]
	public bool showCommandNodeInfoPanels = true;
	
	private bool _showExplosions = true;
	private bool _opaqueAirUnits = true;
	
	private UILabel mapTitleLabel;
	
	[NonSerialized]
	public int rawUpdateCount = 0;
	[NonSerialized]
	public int updateCount = 0;
	/// <summary>
	/// State of the generator behind RandDouble. Awake seeds it from masterRandom and puts 1 in
	/// place of 0, since a zero state would stay zero forever.
	/// </summary>
	[NonSerialized]
	public double randSeed = 0;
	[NonSerialized]
	public double creeperCoverage = 0;//0 -> 1
	/// <summary>
	/// Latches true in the first update where any enemy, shield key or artifact exists. Victory can
	/// only be detected once it is set, so a map that starts empty is not won at once.
	/// </summary>
	private bool initialCreeper = false;
	/// <summary>
	/// Set by the SingleStep key while paused. The paused getter ignores pauseCount while this is
	/// true, and Update clears it after one GameUpdate.
	/// </summary>
	[NonSerialized]
	public bool singleStep;
	private int singleStepFireCounter;
	private int singleStepFireCount;
	/// <summary>
	/// False during the first GameUpdate of a frame and true during each extra step run for
	/// speedMultiplier above 1. It is also false while paused.
	/// </summary>
	[NonSerialized]
	public bool speedFrame;
	
	[NonSerialized]
	public Vector3 lastMousePosition;
	
	public GameObject indicatorArrow;
	
	private GUIStyle dismissCloseButtonStyle;
	
	public GameObject infrastructureTab;
	public GameObject weaponsTab;
	public GameObject titansTab;
	public GameObject orbitalTab;
	public GameObject selectionIndicator;
	public GameObject terraModButton;
	public UILabel fpsLabel;
	public UILabel screenResLabel;
	private int fpsUpdateCount = 0;
	private float lastTime = 0f;
	
	/// <summary>
	/// Nesting counter behind the paused property. Each paused = true adds one, and each paused =
	/// false removes one, never going below zero.
	/// </summary>
	public int pauseCount=0;
	[NonSerialized]
	public bool launched = false;
	
	/// <summary>
	/// Reset to int.MaxValue, and the wave count to 0, at the start of every GameUpdate before the
	/// units update.
	/// </summary>
	[NonSerialized]
	public int nextSporeTime;
	[NonSerialized]
	public int nextSporeWaveCount = 0;
	private int lastSporeIndicatorCount = 0;
	
	private bool createdProceduralMap = false;
	
	[NonSerialized]
	public bool coverPanelVisible = false;
	
	private CNBarManager commandNode0EnergyBar;
	private CNBarManager commandNode0ACBar;
	private CNBarManager commandNode1EnergyBar;
	private CNBarManager commandNode1ACBar;
	private CNBarManager commandNode2EnergyBar;
	private CNBarManager commandNode2ACBar;
	
	public GameObject sporeLaunchIndicator;
	
	[NonSerialized]
	public bool triggerUnloadUnusedAssets = false;
	private UISlider loadingProgressBar;

	public GameObject loadingPanel;

	public GameObject loadingBackground;
	
	public GameObject texturePickerPanel;
	public GameObject menuPanel;
	public GameObject infoPanel;
	
	public GameObject packetPlane;
		
	public UnitToBuildManager unitToBuildManager;
	
	[NonSerialized]
	public ScriptManager scriptManager;
	[NonSerialized]
	public CustomImages customImages;
	public CustomCharacters customCharacters = null;
	
	public Material rangeIndicatorMaterial;

	public GameObject orbitalPanel;
	public GameObject generalPanel;
	public GameObject buildPanel;
	public GameObject unitPanel;
	public GameObject terraModPanel;
	public GameObject editMapPanel;
	
	public ManagerPool<PacketManager> packetPool;
	public ManagerPool<PacketManager> packetOrePool;
	public ManagerPool<PacketManager> packetACPool;
	public ManagerPool<MistManager> mistPool;
	public MultiManagerPool<EffectManager> effectPool;
	public MultiManagerPool<AmmoManager> ammoPool;
	public NumenManager numen;
	
	[NonSerialized]
	public int crplTowerCountsForVictoryCount = 0;

	/// <summary>
	/// Per-cell sets indexed x + y × GAMESPACE_WIDTH. Awake puts an empty set in every cell, so
	/// lookups never see null.
	/// </summary>
	[NonSerialized]
	public HashSet<UnitManager>[] runnerMap;
	
	[NonSerialized]
	public HashSet<UnitManager>[] crplTowerMap;
	
	/// <summary>
	/// Per-cell occupancy counts read by IsSpaceOccupied. A count above zero blocks placement once
	/// the ignored footprint has been discounted.
	/// </summary>
	[NonSerialized]
	public int[] occupiedMap;

	[NonSerialized]
	public int[] freezeMap;

	[NonSerialized]
	public UnitMap friendlyUnitMap;
		
	/// <summary>
	/// Per-cell coverage counts. IsSpaceInAE rejects landing pad positions where any footprint cell
	/// is above zero.
	/// </summary>
	[NonSerialized]
	public int[] aeMap;
	
	/// <summary>
	/// FireOrbitalWeapon refuses any target cell whose count here is above zero.
	/// </summary>
	[NonSerialized]
	public int[] antiOrbitalMap;
	
	[NonSerialized]
	public Terrain terrain;
	[NonSerialized]
	public CreeperSimulation creeperSimulation;
	[NonSerialized]
	public Digitalis digitalis;
	[NonSerialized]
	public CommandCenter commandCenter;
	[NonSerialized]
	public SaveGameManager saveGameManager;
	
	/// <summary>
	/// Display states for the three command-node deploy buttons. UpdateCommandNodeButtons picks a
	/// state each frame and SetCNButton draws it.
	/// </summary>
	private enum CNButtonState
	{
		UNSET,
		CANCEL,
		DEPLOYED,
		TIMER,
		READY
	}
	
	private GameObject cnButton0;
	private CNButtonState cnButtonState0;
	private GameObject cnButton1;
	private CNButtonState cnButtonState1;
	private GameObject cnButton2;
	private CNButtonState cnButtonState2;
	
	/// <summary>
	/// Cooldowns counted in game updates, one decrement per GameUpdate. While a timer is above
	/// zero, DeployCommandNode refuses that node number and its button shows the remaining time.
	/// </summary>
	[NonSerialized]
	public int cnTimer0 = 0;
	[NonSerialized]
	public int cnTimer1 = 0;
	[NonSerialized]
	public int cnTimer2 = 0;
	
	[NonSerialized]
	public int[] energyGrid;
	/// <summary>
	/// Number of command nodes that are not destroyed and are neither dropping from nor ascending
	/// to orbit. It is recomputed every GameUpdate and once before Launch.
	/// </summary>
	[NonSerialized]
	public int nonOrbitalCommandNodeCount = 0;
	
	[NonSerialized]
	public int totemEnergy;
	[NonSerialized]
	public float energyProduction;
	[NonSerialized]
	public float lastEnergyProduction;
	private bool missionDataExists;
	[NonSerialized]
	public int additionalScore;
	
	private float NUDGE;
	
	/// <summary>
	/// Last accepted even window size. The starting -1 makes the first check in
	/// CheckForResolutionChange run.
	/// </summary>
	private int lastScreenWidth = -1;
	private int lastScreenHeight = -1;
	
	/// <summary>
	/// Set by the quit confirmation, so the next OnApplicationQuit saves and exits instead of
	/// asking again.
	/// </summary>
	private static bool ALLOWQUIT;
		
	/// <summary>
	/// Registries of live units by kind, shared with the unit classes and walked by GameUpdate, the
	/// victory check, packet dispatch and energy balancing. Code that adds or removes members must
	/// not do so while a loop here is enumerating the same set, since a HashSet throws when it
	/// changes during enumeration.
	/// </summary>
	public HashSet<UnitManager> commandNodes = new HashSet<UnitManager>();
	public HashSet<TotemManager> totems = new HashSet<TotemManager>();
	public HashSet<EnergyManager> energyManagers = new HashSet<EnergyManager>();
	public HashSet<IPacketDispatcher> packetDispatchers = new HashSet<IPacketDispatcher>();
	
	public HashSet<SupplyDroneManager> supplyDrones = new HashSet<SupplyDroneManager>();
	public HashSet<SupplyDroneLandingPadManager> supplyDroneLandingPads = new HashSet<SupplyDroneLandingPadManager>();
	public HashSet<CarryAllManager> carryAlls = new HashSet<CarryAllManager>();
	public HashSet<UnitManager> collectors = new HashSet<UnitManager>();
	public HashSet<SprayerManager> sprayers = new HashSet<SprayerManager>();
	public HashSet<TerraPodManager> terps = new HashSet<TerraPodManager>();
	public HashSet<InhibitorManager> inhibitors = new HashSet<InhibitorManager>();
	public HashSet<EmitterManager> emitters = new HashSet<EmitterManager>();
	public HashSet<EmitterManager> antiEmitters = new HashSet<EmitterManager>();
	public HashSet<AETowerManager> aeTowers = new HashSet<AETowerManager>();
	public HashSet<CRPLTowerManager> crplTowers = new HashSet<CRPLTowerManager>();
	public HashSet<SporeTowerManager> sporeTowers = new HashSet<SporeTowerManager>();
	public HashSet<UnitManager> beamTargets = new HashSet<UnitManager>();
	public HashSet<RunnerNestManager> runnerNests = new HashSet<RunnerNestManager>();
	public HashSet<RunnerManager> runners = new HashSet<RunnerManager>();
	public HashSet<PowerZoneManager> powerZones = new HashSet<PowerZoneManager>();
	public HashSet<CreeperShrapnelManager> creeperShrapnel = new HashSet<CreeperShrapnelManager>();
	public HashSet<SporeManager> spores = new HashSet<SporeManager>();
	
	public HashSet<ShieldGeneratorManager> shieldGenerators = new HashSet<ShieldGeneratorManager>();
	public HashSet<OreDepositManager> oreDeposits = new HashSet<OreDepositManager>();
	public HashSet<ResourcePackManager> resourcePacks = new HashSet<ResourcePackManager>();
	public HashSet<OreMineManager> oreMines = new HashSet<OreMineManager>();
	public HashSet<SiphonManager> siphons = new HashSet<SiphonManager>();
	public HashSet<ACRefineryManager> refineries = new HashSet<ACRefineryManager>();
	public HashSet<ACMakerManager> acmakers = new HashSet<ACMakerManager>();
	public HashSet<ShieldKeyManager> shieldKeys = new HashSet<ShieldKeyManager>();
	public HashSet<TechArtifactManager> techArtifacts = new HashSet<TechArtifactManager>();
	public HashSet<MessageArtifactManager> messageArtifacts = new HashSet<MessageArtifactManager>();
	public HashSet<ProspectorArtifactManager> prospectorArtifacts = new HashSet<ProspectorArtifactManager>();

	public HashSet<int> terraModFireTargets = new HashSet<int>();
	
	public HashSet<UnitManager> thorTargets = new HashSet<UnitManager>();
	
	public Dictionary<int,UnitManager> unitUIDTable = new Dictionary<int, UnitManager>();
	
	[NonSerialized]
	public Dictionary<string,GameObject> indicatorArrows = new Dictionary<string, GameObject>();
	
	/// <summary>
	/// Unseeded System.Random, used once in Awake to pick randSeed, so each session starts the game
	/// generator at a different state.
	/// </summary>
	public System.Random masterRandom = new System.Random();
	
	[NonSerialized]
	public bool dirtySoylent = true;
	
	// ############################  
	
	public bool borderVisible
	{
		get
		{
			return _borderVisible;
		}
		// The value is stored even before Start creates the border, and Start applies it at that
		// point.
		set
		{
			_borderVisible = value;
			if(border!=null)
			{
				border.active = _borderVisible;
			}
		}
	}
	
	/// <summary>
	/// Paused while pauseCount is above zero unless a single step is pending, and always paused in
	/// EDITMAP whatever the counter says. Example: two callers set it true (count 2); one false
	/// leaves it paused, and the second false unpauses.
	/// </summary>
	public bool paused
	{
		get
		{
			return (!singleStep && pauseCount > 0 ) || displayMode == DISPLAY_MODE.EDITMAP;
		}
		// A false assignment at zero is ignored, so the count never goes negative. The pause
		// button is refreshed on every assignment.
		set
		{
			if(value)
			{
				pauseCount ++;
			}
			else
			{
				if(pauseCount > 0)
				{
					pauseCount --;
				}
			}
							
			GeneralHandlers.SetPauseButton();
		}
	}
	
	/// <summary>
	/// Draws the current message, if any, with an optional red X dismiss button. GameUpdate sets
	/// message to null every step, so while the game runs a message stays visible only if something
	/// sets it again each step. While paused it stays until dismissed.
	/// </summary>
	public void OnGUI()
	{
		// GUI show
		if(message != null && message != string.Empty && instance != null)
		{
			GUI.color = Color.white;
			Vector2 bounds = instance.skin.GetStyle("message").CalcSize(new GUIContent(message));
			// Widens the label by 20 pixels to leave room for the 14-pixel X button drawn inside
			// its right edge.
			if(messageDismissible)
			{
				bounds = new Vector2(bounds.x+20,bounds.y);
			}
			
			// Caps the width at 780 pixels. The height still comes from the uncapped text
			// measurement.
			if(bounds.x > 780)
			{
				bounds.x = 780;
			}
			
			float GUIMessageX = messageX;
			
			float GUIMessageY = messageY;
			
			// -1 means centre on that axis; e.g. a 400-wide label on a 1280-wide screen starts at
			// x 440.
			if(messageX == -1)
			{
				GUIMessageX = (Screen.width/2)-(bounds.x/2);
			}
			if(messageY == -1)
			{
				GUIMessageY = (Screen.height/2)-(bounds.y/2);
			}
			
			GUI.Label(new Rect(GUIMessageX,GUIMessageY,bounds.x,bounds.y),message,instance.skin.GetStyle("message"));
			
			if(messageDismissible) 
			{
				// Builds the button style lazily inside OnGUI, where GUI.skin is available, and
				// reuses it on later frames.
				if(dismissCloseButtonStyle==null)
				{
					dismissCloseButtonStyle = new GUIStyle(GUI.skin.button);
					dismissCloseButtonStyle.margin = new RectOffset(0,0,2,0);
					dismissCloseButtonStyle.padding = new RectOffset(0, 0, 0, 0);
					dismissCloseButtonStyle.border = new RectOffset(5,5,5,5);
					dismissCloseButtonStyle.contentOffset = new Vector2(-2,0);
					dismissCloseButtonStyle.alignment = TextAnchor.MiddleCenter;
					dismissCloseButtonStyle.fontStyle = FontStyle.Bold;
				}

				Color oldColor = GUI.contentColor;
				GUI.contentColor = new Color(1f,0.2f,0.2f);
				bool dismissClicked = GUI.Button(new Rect(GUIMessageX+bounds.x-16,GUIMessageY+2,14,13),"X",dismissCloseButtonStyle);
				
				// While paused, a click latches messageDismissed and clears the message at once.
				// While running, messageDismissed only reflects this frame's click.
				bool paused = this.paused;
				if(paused)
				{
					if(!messageDismissed)
					{
						messageDismissed =dismissClicked;
					}
					
					// clear the message once it has been dismissed
					if(messageDismissed)
					{
						message = null;
						messageDismissible = false;
					}
				}
				else
				{
					messageDismissed = dismissClicked;
				}
				
				GUI.contentColor = oldColor;
			}
		}
	}
	
	[NonSerialized]
	public string message = null;
	[NonSerialized]
	public bool messageDismissible = false;
	[NonSerialized]
	public bool messageDismissed = false;
	[NonSerialized]
	public float messageX = -1;
	[NonSerialized]
	public float messageY = -1;

	/// <summary>
	/// Returns securedScore once the mission is won. Otherwise a base of 10000 decays with game
	/// time as 10000 × 3600 / (seconds + 3600), and additionalScore is added. Example: 54000
	/// updates = 1800 s → 10000 × 3600/5400 = 6666.
	/// </summary>
	public int score
	{
		get
		{
			if(securedScore != -1)
			{
				return securedScore;
			}
			else
			{
				float timescale = NORMALTIME/(updateCount/30f + NORMALTIME);
				int currentScore = (int) (10000f * timescale);
				currentScore += additionalScore;
				return currentScore;
			}
		}
	}
		
	private int _speedMultiplier = 1;
	/// <summary>
	/// Number of GameUpdate calls per frame. HandleKeyMouseInput keeps it in 1..4, but this setter
	/// does not clamp.
	/// </summary>
	public int speedMultiplier
	{
		get
		{
			return _speedMultiplier;
		}
		set
		{
			_speedMultiplier = value;
			GeneralHandlers.SetPauseButton();
		}
	}
	
	/// <summary>
	/// Turning explosions off finishes every active pooled effect right away. Turning them on only
	/// stores the flag.
	/// </summary>
	public bool showExplosions
	{
		get
		{
			return _showExplosions;
		}
		set
		{
			_showExplosions = value;
			if(!_showExplosions && EffectManager.effectPool!=null)
			{
				EffectManager[] evs = EffectManager.effectPool.GetActiveManagers();
				foreach(EffectManager ev in evs)
				{
					ev.Finish();
				}
			}
		}
	}
	
	/// <summary>
	/// Applies at once to every FlyManager among objects tagged UnitTag; a false flag makes them
	/// transparent.
	/// </summary>
	public bool opaqueAirUnits
	{
		get
		{
			return _opaqueAirUnits;
		}
		set
		{
			_opaqueAirUnits = value;
			GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
			foreach(GameObject unit in units)
			{
				UnitManager um = unit.GetComponent<UnitManager>();
				if(um is FlyManager)
				{
					(um as FlyManager).MakeTransparent(!_opaqueAirUnits);
				}
			}
		}
	}
	
	private DISPLAY_MODE _displayMode;
	/// <summary>
	/// Each mode activates its own set of panels, refreshes the panels it shows and sets the
	/// crosshairs. Terrain terraform mode is on only in EDITMAP.
	/// </summary>
	public DISPLAY_MODE displayMode
	{
		get
		{
			return _displayMode;
		}
		set
		{
			// Entering EDITMAP first cancels any pending command-center action. While in that
			// mode, the paused getter reports the game as paused.
			if(value == DISPLAY_MODE.EDITMAP)
			{
				commandCenter.OnCancelButtonDown();
			}
			
			_displayMode = value;

			if(_displayMode == DISPLAY_MODE.ORBITAL)
			{
				NGUITools.SetActive(orbitalPanel, true);
				orbitalPanel.GetComponent<UIPanel>().Refresh();
				
				NGUITools.SetActive(generalPanel, false);
				NGUITools.SetActive(buildPanel, false);
				NGUITools.SetActive(unitPanel, false);
				NGUITools.SetActive(terraModPanel, false);
				NGUITools.SetActive(editMapPanel, false);
				
				terrain.crossHairsActive = false;
				
				// Shows the archived transmissions button at x 85 when there are messages and the
				// intro was already shown for this GUID. Otherwise the button is parked at -10000.
				UberFind.Find("UI Root (2D)","ArchivedTransmissions").transform.localPosition = new Vector3((ShouldShowArchivedTransmissionsButton() ? 85f : -10000f),11f,0f);
			}
			else if(_displayMode == DISPLAY_MODE.BUILD)
			{
				NGUITools.SetActive(generalPanel, true);
				generalPanel.GetComponent<UIPanel>().Refresh();
				
				NGUITools.SetActive(buildPanel, true);
				buildPanel.GetComponent<UIPanel>().Refresh();
				
				NGUITools.SetActive(orbitalPanel, false);
				NGUITools.SetActive(unitPanel, false);
				NGUITools.SetActive(terraModPanel, false);
				NGUITools.SetActive(editMapPanel, false);
				
				terrain.crossHairsActive = false;
			}
			else if(_displayMode == DISPLAY_MODE.UNIT)
			{
				NGUITools.SetActive(orbitalPanel, false);
				NGUITools.SetActive(generalPanel, true);
				generalPanel.GetComponent<UIPanel>().Refresh();
				
				NGUITools.SetActive(buildPanel, false);
				
				NGUITools.SetActive(unitPanel, true);
				unitPanel.GetComponent<UIPanel>().Refresh();
				
				NGUITools.SetActive(terraModPanel, false);
				NGUITools.SetActive(editMapPanel, false);
				
				terrain.crossHairsActive = false;

				UpdateUnitPanel();
			}
			else if(_displayMode == DISPLAY_MODE.TERRAMOD)
			{
				NGUITools.SetActive(orbitalPanel, false);
				NGUITools.SetActive(generalPanel, true);
				generalPanel.GetComponent<UIPanel>().Refresh();
				
				NGUITools.SetActive(buildPanel, false);
				NGUITools.SetActive(unitPanel, false);

				NGUITools.SetActive(terraModPanel, true);
				terraModPanel.GetComponent<UIPanel>().Refresh();

				NGUITools.SetActive(editMapPanel, false);
				terrain.crossHairsActive = true;
			}
			else if(_displayMode == DISPLAY_MODE.EDITMAP)
			{
				NGUITools.SetActive(orbitalPanel, false);
				NGUITools.SetActive(generalPanel, false);
				NGUITools.SetActive(buildPanel, false);
				NGUITools.SetActive(unitPanel, false);
				NGUITools.SetActive(terraModPanel, false);

				NGUITools.SetActive(editMapPanel, true);
				editMapPanel.GetComponent<UIPanel>().Refresh();
				
				terrain.crossHairsActive = true;
				
				digitalis.showGrowth = true;
			}
			
			terrain.terraformMode = _displayMode == DISPLAY_MODE.EDITMAP;
			
		}
	}
	
	private bool _alternateControlMode = false;
	/// <summary>
	/// Moves the orbital, build, unit and terra mod panels to y -10000 when the mode is on and back
	/// to y -1 when it is off, keeping each panel's x. In this mode Update also hides the
	/// command-node bars, and input skips keyboard map scrolling, zoom keys and SelectSimilar.
	/// </summary>
	public bool alternateControlMode
	{
		get
		{
			return _alternateControlMode;
		}
		set
		{
			_alternateControlMode = value;
			int off;
			if(value)
			{
				off = -10000;
			}
			else
			{
				off = -1;
			}
			orbitalPanel.transform.localPosition = new Vector3(orbitalPanel.transform.localPosition.x,off,0);
			buildPanel.transform.localPosition = new Vector3(buildPanel.transform.localPosition.x,off,0);
			unitPanel.transform.localPosition = new Vector3(unitPanel.transform.localPosition.x,off,0);
			terraModPanel.transform.localPosition = new Vector3(terraModPanel.transform.localPosition.x,off,0);
		}
	}
	
	private float _zoomLevel = 1;
	/// <summary>
	/// World units per screen pixel: 1 is one unit per pixel and 2 is zoomed out twice. Setting it
	/// resizes the camera and re-sends sub-pixel nudges to the creeper and digitalis renderers. On
	/// even screen heights both creeper offsets are -0.5 and +0.5 times zoom. On odd heights the
	/// second creeper offset is NUDGE at zoom 1.25 or more and 0 below.
	/// </summary>
	public float zoomLevel
	{
		get
		{
			return _zoomLevel;
		}
		set
		{
			_zoomLevel = value;
			SetCameraSize();
			if(creeperSimulation!=null)
			{
				if(Screen.height % 2 == 1)
				{
					float adjustmx = 0f;
					if(_zoomLevel >= 1.25f)
					{
						adjustmx = NUDGE;
					}
					creeperSimulation.SetNudge(-0.5f * _zoomLevel,adjustmx);
				}
				else
				{
					creeperSimulation.SetNudge(-0.5f * _zoomLevel,0.5f * _zoomLevel);
				}
			}
			if(digitalis!=null)
			{
				digitalis.SetNudge(-0.5f * _zoomLevel,0.5f * _zoomLevel);
			}
		}
	}
	
	/// <summary>
	/// Stock of each prospector artifact type, spent by FireOrbitalWeapon. Every change refreshes
	/// the orbital GUI.
	/// </summary>
	public int prospectorArtifactType0Count
	{
		get
		{
			return _prospectorArtifactType0Count;
		}
		set
		{
			_prospectorArtifactType0Count = value;
			BuildHandlers.UpdateOrbitalGUI();
		}
	}
	
	public int prospectorArtifactType1Count
	{
		get
		{
			return _prospectorArtifactType1Count;
		}
		set
		{
			_prospectorArtifactType1Count = value;
			BuildHandlers.UpdateOrbitalGUI();
		}
	}
	
	public int prospectorArtifactType2Count
	{
		get
		{
			return _prospectorArtifactType2Count;
		}
		set
		{
			_prospectorArtifactType2Count = value;
			BuildHandlers.UpdateOrbitalGUI();
		}
	}
	
	private int _prospectorArtifactType0Count = 0;
	private int _prospectorArtifactType1Count = 0;
	private int _prospectorArtifactType2Count = 0;
	
	public void UnitBuild(string unitType)
	{
	}
	
	/// <summary>
	/// Creates the list on first use. GameUpdate applies each entry and drops the list when it
	/// detects victory outside the world editor.
	/// </summary>
	public void AddArtifactToApplyOnVictory(ArtifactStats.ArtifactData data)
	{
		if(artifactsToApplyOnVictory == null)
		{
			artifactsToApplyOnVictory = new List<ArtifactStats.ArtifactData>();
		}
		artifactsToApplyOnVictory.Add(data);
	}

	
	/// <summary>
	/// Must run before the game scene loads, because Awake and LoadMission read these statics. It
	/// resets the GUID override, the procedural settings and dmdCode, so ProceduralPrep and DMDPrep
	/// can add their extras on top.
	/// </summary>
	public static void Prep(LOAD_TYPE lt, string lfn, string ls, string sgtu, string wed, string title)
	{
		loadType = lt;
		loadFileName = lfn;
		loadSlot = ls;
		systemGUIDToUninhibit = sgtu;
		worldEditorDir = wed;
		guidToApply = null;
		settingsToApply = null;
		
		mapTitleToApply = title;
		
		dmdCode = null;		
	}
	
	/// <summary>
	/// Adds a GUID that Awake assigns to the session. With no mission file on disk, LoadMission
	/// derives procedural settings from that GUID.
	/// </summary>
	public static void ProceduralPrep(LOAD_TYPE lt, string lfn, string ls, string sgtu, string wed,string gta, string title)
	{
		Prep(lt, lfn, ls, sgtu, wed, title);
		guidToApply = gta;
	}
	
	/// <summary>
	/// Adds explicit procedural settings and records their encoding in dmdCode. sta must not be
	/// null, because GetEncoding is called on it.
	/// </summary>
	public static void DMDPrep(LOAD_TYPE lt, string lfn, string ls, string sgtu, string wed,string gta, ProceduralMap.Settings sta, string title)
	{
		ProceduralPrep(lt, lfn, ls, sgtu, wed, gta, title);
		settingsToApply = sta;
		
		dmdCode = sta.GetEncoding();
	}
	
	/// <summary>
	/// Prepares a reload of the same mission: it keeps the current GUID for the next Awake and
	/// selects a save slot, where null means the base file.
	/// </summary>
	public static void ReprepLoadSlot(string ls)
	{
		if(instance.GUID!=null && instance.GUID != string.Empty)
		{
			guidToApply = instance.GUID;
		}
		loadSlot = ls;
	}
	
	public static string GetWorldEditorDir()
	{
		return worldEditorDir;
	}
	
	/// <summary>
	/// Edit mode means Prep was given a non-empty world editor directory.
	/// </summary>
	public static bool GetEditMode()
	{
		return worldEditorDir != null && worldEditorDir != string.Empty;
	}
	 
	public static string GetLoadFileName()
	{
		return loadFileName;
	}
	
	/// <summary>
	/// Each label offers the action that applies to at least one selected unit. If any selected
	/// unit is disabled the button reads ACTIVATE, otherwise DEACTIVATE, and arming and resupply
	/// follow the same rule. Example: two selected units, one of them disarmed → ARM.
	/// </summary>
	public void UpdateUnitPanel()
	{
		bool enable = false;
		bool arm = false;
		bool resupply = false;
		

		GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject unit in units)
		{
			UnitManager um = unit.GetComponent<UnitManager>();
			if(um!=null && um.selected)
			{
				if(!um.enabled)
				{
					enable = true;
				}
				if(!um.armed)
				{
					arm = true;
				}
				if(!um.resupplied)
				{
					resupply = true;
				}								
			}
		}
		
		string deactivateLabel = enable ? "ACTIVATE" : "DEACTIVATE";
		UberFind.Find("UI Root (2D)","UnitDeactivateButtonLabel").GetComponent<UILabel>().text = deactivateLabel;

		string disarmLabel = arm ? "ARM" : "DISARM";
		UberFind.Find("UI Root (2D)","UnitDisarmButtonLabel").GetComponent<UILabel>().text = disarmLabel;

		string stopResupplyLabel = resupply ? "RESUPPLY" : "STOP RESUPPLY";
		UberFind.Find("UI Root (2D)","UnitStopResupplyButtonLabel").GetComponent<UILabel>().text = stopResupplyLabel;
	}
	
	/// <summary>
	/// Regaining focus restores the 30 fps cap and clears input axes, so keys held while unfocused
	/// do not keep acting.
	/// </summary>
	public void OnApplicationFocus(bool focus)
	{
		focused = focus;

		if(focus)
		{
			Application.targetFrameRate = 30;		
			Input.ResetInputAxes();
		}
	}

	private void OnApplicationPause(bool b)
	{
		if(!b)
		{
			Input.ResetInputAxes();
		}
	}

	/// <summary>
	/// Showing the menu re-reads settings from storage before the menu handlers fill in their
	/// controls.
	/// </summary>
	public void ShowMenu(bool show)
	{
		menuPanel.SetActiveRecursively(show);
		
		if(show)
		{
			GameSettings.Read();
			InGameMenuHandlers.ReadFromSettings();
		}
	}
	
	/// <summary>
	/// Yields one frame, then fills the menu controls from the current settings.
	/// </summary>
	public IEnumerator DelayedReadSettings()
	{
		yield return 0;
		InGameMenuHandlers.ReadFromSettings();
	}
	
	/// <summary>
	/// Identifier derived only from the terrain array: the MD5 of its CSV text. Two maps with
	/// identical terrain give the same value.
	/// </summary>
	public string GetUID()
	{
		return MD5.Hash(XMLHelper.GetCSVFromIntArray(terrain.terrain));
	}
	
	/// <summary>
	/// Called once, from the first Update after loading. It switches to BUILD mode, marks the
	/// session launched so GameUpdate runs whenever unpaused, and forces full creeper and digitalis
	/// redraws.
	/// </summary>
	public void Launch()
	{
		displayMode = DISPLAY_MODE.BUILD;
		
		ShowScreenRes();
		
		launched = true;
		
		// With a command node already on the ground, only the infrastructure tab stays in view;
		// the other tabs are moved to x -10000.
		if(nonOrbitalCommandNodeCount > 0)
		{
			GameObject.Find("InfrastructureTab").transform.localPosition = new Vector3(95,0,0);
			GameObject.Find("WeaponsTab").transform.localPosition = new Vector3(-10000,0,0);
			GameObject.Find("SpecialTab").transform.localPosition = new Vector3(-10000,0,0);
			GameObject.Find("OrbitalTab").transform.localPosition = new Vector3(-10000,0,0);
		}
		
		creeperSimulation.Refresh();
		digitalis.Refresh();
	}
	
	/// <summary>
	/// Scales RandDouble's result to an int up to about 2^31−1. Each call advances randSeed.
	/// </summary>
	public int Rand()
    {
		return (int) (RandDouble()*2147483647);
    }
	
	/// <summary>
	/// Multiplicative congruential step with multiplier 16807 and modulus 2^31−1. Started in
	/// 1..2^31−2 the state stays there, so the result lies strictly between 0 and 1, and the small
	/// offset keeps it above zero. Every caller shares randSeed, so adding or reordering calls
	/// shifts all later values.
	/// </summary>
	public double RandDouble()
    {
		randSeed = (randSeed*16807)%2147483647;
		return (randSeed/2147483647) + 2.33e-10;
    }
	
	/// <summary>
	/// Applies the same step to a caller-supplied value without touching randSeed, so the same
	/// input always gives the same output.
	/// </summary>
	public double RandDoubleInput(double i)
    {
		i = (i * 16807) % 2147483647;
		return (i/2147483647) + 2.33e-10;
    }

		
    public void OnDestroy()
	{
		Finish();
    }
	
	/// <summary>
	/// Tears down the simulation objects and effects and clears instance, then forces garbage
	/// collection and unloads unused assets. OnDestroy calls it.
	/// </summary>
	public void Finish()
	{
		creeperSimulation.Finish();
		digitalis.Finish();
		terrain.Finish();
		EffectManager.CleanUp();
		
		instance = null;
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}

    /// <summary>
    /// The order here matters. LoadMission(true) must set GAMESPACE_WIDTH/HEIGHT before any
    /// per-cell array, the UnitMap or the collider is sized, and creeper and digitalis must start
    /// before the map's contents are created.
    /// </summary>
    void Awake()
    {
		mainCamera = Camera.main;
		if(guidToApply!=null)
		{
			GUID = guidToApply;
		}
		
		EffectManager.CleanUp();
		InfoPanel.ClearQueuedMessages();
		
		if(appStartTime == 0l)
		{
			appStartTime = DateTime.Now.Ticks;
		}
		
		instance = this;
		
		// With vsync requested on a 60 Hz display, syncing on every second blank gives 30 fps,
		// which matches the frame cap. Otherwise vsync is turned off.
		if(GameSettings.vsyncWhenPossible && Screen.currentResolution.refreshRate == 60)
		{
			QualitySettings.vSyncCount = 2;
		}
		else
		{
			QualitySettings.vSyncCount = 0;
		}

		// 30fps
		Application.targetFrameRate = 30;

		// randSeed lands in [0, 2^31−1), and 0 is replaced because the generator would stay at
		// zero.
		randSeed = masterRandom.NextDouble() * 2147483647;
		if(randSeed==0)
		{
			randSeed = 1;
		}
		
		// Creates an audio controller only if none exists yet.
		if(!GameObject.Find("AudioController"))
		{
			GameObject audioController = Instantiate(audioControllerRef) as GameObject;
			audioController.name = "AudioController";
		}
		
		UnitSettings.Init();

		
		// Pre-pass that only reads the map dimensions from a save file, or builds the procedural
		// map object when no file exists. A non-null result marks a procedural map.
		ProceduralMap map = LoadMission(true);
		if(map!=null)
		{
			createdProceduralMap = true;
		}
		
		packetPool = new ManagerPool<PacketManager>("Packet", 0);
		packetOrePool = new ManagerPool<PacketManager>("PacketOre", 0);
		packetACPool = new ManagerPool<PacketManager>("PacketAC", 0);
		mistPool = new ManagerPool<MistManager>("Mist", 3000);
		ammoPool = new MultiManagerPool<AmmoManager>();
		
		GameSettings.Read();
		
		InputManager.Read();
		
		// display the loading screen
		loadingPanel.SetActiveRecursively(true);
		loadingBackground.SetActiveRecursively(true);
		
		// Scripts are compiled before the terrain, the simulations and the map's units are
		// created.
		scriptManager = new ScriptManager();
		scriptManager.CompileAllScripts();
		
		terrain = new Terrain();
		creeperSimulation = new CreeperSimulation();
		digitalis = new Digitalis();
		
		
		// Every per-cell array holds GAMESPACE_WIDTH × GAMESPACE_HEIGHT entries, e.g. 15000 for a
		// 150×100 map, indexed x + y × width.
		energyGrid = new int[GAMESPACE_WIDTH*GAMESPACE_HEIGHT];
		occupiedMap = new int[GAMESPACE_WIDTH*GAMESPACE_HEIGHT];
		runnerMap = new HashSet<UnitManager>[GAMESPACE_WIDTH*GAMESPACE_HEIGHT];
		crplTowerMap = new HashSet<UnitManager>[GAMESPACE_WIDTH*GAMESPACE_HEIGHT];
		for(int i=0;i<GAMESPACE_WIDTH*GAMESPACE_HEIGHT;i++)
		{
			runnerMap[i] = new HashSet<UnitManager>();
			crplTowerMap[i] = new HashSet<UnitManager>();
		}
		freezeMap = new int[GAMESPACE_WIDTH*GAMESPACE_HEIGHT];

		aeMap = new int[GAMESPACE_WIDTH*GAMESPACE_HEIGHT];
		antiOrbitalMap = new int[GAMESPACE_WIDTH*GAMESPACE_HEIGHT];

		commandCenter = this.GetComponent<CommandCenter>();
		friendlyUnitMap = new UnitMap(GAMESPACE_WIDTH,GAMESPACE_HEIGHT);

		saveGameManager = new SaveGameManager();
		
		customImages = new CustomImages();
		customCharacters = new CustomCharacters();
		
		// generate a collider large enough to encompass the whole map
		BoxCollider boxCollider = (BoxCollider)transform.gameObject.AddComponent(typeof(BoxCollider));
		// For 150×100 cells the box is 1200×800 world units, centred at (600, 400), with zero
		// depth.
		boxCollider.center = new Vector3(GAMESPACE_WIDTH*CELL_SIZE/2,GAMESPACE_HEIGHT*CELL_SIZE/2,0);
		boxCollider.size = new Vector3(GAMESPACE_WIDTH*CELL_SIZE,GAMESPACE_HEIGHT*CELL_SIZE,0);

		creeperSimulation.Start();
		digitalis.Start();		
		
		// has to happen AFTER creeper/digitalis creation
		// and before  UpdateBuildLabels();
		if(createdProceduralMap)
		{
			CreateProceduralGame(map);
		}
		else
		{
			LoadMission(false);
		}
		
		// Switches a newly created map to file mode, with save.cw3 in the editor directory, so
		// later saves and slot lookups use that file.
		if(loadType == LOAD_TYPE.CREATENEW)
		{
			loadType = LOAD_TYPE.LOADFILEGAME;
			loadFileName = worldEditorDir+"/save.cw3";
		}
		
		BuildHandlers.UpdateBuildLabels();
		
		// Applies the stored window settings only once per process, since MainMenu.resolutionSet
		// stays true afterwards.
		if(!MainMenu.resolutionSet)
		{
			SetFullScreen(GameSettings.fullScreen,GameSettings.windowWidth,GameSettings.windowHeight);
			MainMenu.resolutionSet = true;
		}
		
		// The session starts unlaunched with one pause held. The first Update after loading
		// launches it, and the pause is released when the player unpauses or a conversation
		// closes.
		launched = false;
		paused = true;
								
		VisibilityHandlers.ReadPersistedSettings();
		
		commandNode0EnergyBar = UberFind.Find("UI Root (2D)","CN0EnergyBar").GetComponent<CNBarManager>();
		commandNode0ACBar = UberFind.Find("UI Root (2D)","CN0ACBar").GetComponent<CNBarManager>();
		commandNode1EnergyBar = UberFind.Find("UI Root (2D)","CN1EnergyBar").GetComponent<CNBarManager>();
		commandNode1ACBar = UberFind.Find("UI Root (2D)","CN1ACBar").GetComponent<CNBarManager>();
		commandNode2EnergyBar = UberFind.Find("UI Root (2D)","CN2EnergyBar").GetComponent<CNBarManager>();
		commandNode2ACBar = UberFind.Find("UI Root (2D)","CN2ACBar").GetComponent<CNBarManager>();
		
		mapTitleLabel = UberFind.Find("UI Root (2D)","MapTitleLabel").GetComponent<UILabel>();
		// The title from Prep replaces the label only when one was given.
		if(mapTitleToApply!=null)
		{
			mapTitleLabel.text = mapTitleToApply;
		}
		
		
		if(loadedGameVersion != null && loadedGameVersion != string.Empty)
        {
            System.Version loadedVal;
            System.Version curVal;
                       
            // Versions are compared part by part, so "2.2" is older than "2.12". Parse failures
            // skip the warning.
            if(System.Version.TryParse(loadedGameVersion,out loadedVal) &&
               System.Version.TryParse(GAME_VERSION,out curVal) &&
               curVal < loadedVal)
            {
                InfoPanel.ShowInfoMessage("This mission was made with a more recent version of the game. You should update to the latest game version else the mission may not play properly.");
            }
        }
		
    }

	//initialize values
    void Start()
    {
		// Runs after Awake. It gives the session a random 32-hex-digit GUID when none was loaded
		// or applied, hides the editor button outside edit mode, starts terrain rendering, centres
		// the camera at zoom notch 8 and draws the border.
		editingOverlay.enabled = false;
		
		Application.targetFrameRate = 30;

		if(GUID==null)
		{
			GUID = Guid.NewGuid().ToString("N");
		}
		
		if(!GetEditMode())
		{
			GameObject worldEditorBtn = UberFind.Find(generalPanel, "EditMapButton");
			worldEditorBtn.transform.localPosition = new Vector3(-10000,0,0);
		}
		
		SoundManager.ResetCounts();
		SoundManager.SetEffectsVolume(GameSettings.soundEffectsVolume);
		SoundManager.SetMusicVolume(GameSettings.musicVolume);
		GeneralHandlers.SetMuteButton();
		
        // While this stays true, Update only advances terrain rendering and the loading bar.
        terrain.initialRenderPending = true;
		terrain.Start();

		loadingProgressBar = (UISlider) loadingPanel.transform.Find("LoadingProgressBar").gameObject.GetComponent(typeof(UISlider));
		
		zoomLevel = 1;
		// Centres the camera on the map at zoom 1; SetZoom(8) then keeps zoom 1 and clamps the
		// camera again.
		mainCamera.transform.position = ensurePan(new Vector3(GAMESPACE_WIDTH*CELL_SIZE/2,GAMESPACE_HEIGHT*CELL_SIZE/2,mainCamera.transform.position.z),zoomLevel);
		
		SetZoom(8);
		SetZoomSliderBasedOnNotch();
		
		// The border is 32 units wide and drawn along a rectangle 16 units outside the map edges,
		// so its inner edge meets the map. The top edge sits one unit lower.
		int size = 32;
		Vector3[] vlPoints = new Vector3[]{
			new Vector3(-size/2,-size/2,0f),
			new Vector3(GAMESPACE_WIDTH*CELL_SIZE+size/2,-size/2,0f),
			new Vector3(GAMESPACE_WIDTH*CELL_SIZE+size/2,GAMESPACE_HEIGHT*CELL_SIZE+size/2-1,0f),
			new Vector3(-size/2,GAMESPACE_HEIGHT*CELL_SIZE+size/2-1,0f),
			new Vector3(-size/2,-size/2,0f)
		};
			   
		border = new VectorLine("border",vlPoints,new Color(1f,1f,1f,0.5f),borderMaterial,size,LineType.Continuous,Joins.Weld);
		border.Draw3D();
		border.active = borderVisible;
	}
	
	/// <summary>
	/// The button appears only when the dialog has messages and their intro has already been shown
	/// for this GUID.
	/// </summary>
	private bool ShouldShowArchivedTransmissionsButton()
	{
		MessageDialogManager mdm = UberFind.Find("UI Root (2D)","MessageDialog").GetComponent<MessageDialogManager>();
		return mdm.messages.Count > 0 && MissionStats.GetConversationShown(GUID);
	}
	
	/// <summary>
	/// Called when the message dialog closes. It repositions the archive button if that object
	/// exists, then releases one pause unless the player chose to stay paused.
	/// </summary>
	public void MessageDialogClosed()
	{
		UnityEngine.GameObject archivedTransmissions = UberFind.Find("UI Root (2D)","ArchivedTransmissions");
		if(archivedTransmissions != null)
		{
			archivedTransmissions.transform.localPosition = new Vector3((ShouldShowArchivedTransmissionsButton() ? 85f : -10000f),11f,0f);
		}
		
		// after message dialog closes (if opened on intro) game will still be paused unless we
		// close it out
		if(!GameSettings.noUnpauseAfterConversation)
		{
			paused = false;
		}
	}

	/// <summary>
	/// Records the mouse position after every Update in this frame, so the next frame can compare
	/// against it.
	/// </summary>
	void LateUpdate()
	{
		lastMousePosition = Input.mousePosition;
	}
	
	/// <summary>
	/// Keeps windowed sizes even. An odd width or height is cut by one pixel, with the window
	/// position saved first and restored later. Only when both are even does it store the size,
	/// write settings and resize the camera a frame later. Example: dragging to 1281×721 sets
	/// 1280×720, and the next frame sees the new even values and records them.
	/// </summary>
	private void CheckForResolutionChange()
	{
		// check for window resize, only windowed mode, active game
		if(!Screen.fullScreen)
        {
            if(Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
            {
                bool heightAdjust = Screen.height % 2 == 1;
                bool widthAdjust = Screen.width % 2 == 1;
                if(heightAdjust || widthAdjust)
                {
                    // get window position and size first, since those
                    // will change when we tweak the resolution below.
                    // so we can restore it.
                    int wx,wy;
                    MainMenu.windowUtil.GetWindowLocation(out wx,out wy);

                    Screen.SetResolution(widthAdjust?Screen.width-1:Screen.width,
                                         heightAdjust?Screen.height-1:Screen.height,
                                         false);

					StartCoroutine(DelayedWindowLocation(wx,wy));
                }
                else
                {
                    lastScreenWidth = Screen.width;
                    lastScreenHeight = Screen.height;
                    
                    GameSettings.windowWidth = lastScreenWidth;
                    GameSettings.windowHeight = lastScreenHeight;
                    GameSettings.Write();
                    
                    StartCoroutine(DelayedCameraSize());
				}
			}
		}
	}

	/// <summary>
	/// Moves the window back after a resize. The yield makes it run in a later frame, not in the
	/// frame that asked for the resize.
	/// </summary>
	public IEnumerator DelayedWindowLocation(int x, int y)
	{
		yield return 30;
        MainMenu.windowUtil.SetWindowLocation(x,y);
	}

    /// <summary>
    /// Per-frame driver. Until the terrain's first render finishes it only updates the loading bar.
    /// After that it handles pause input, the one-time launch setup, input and command-node
    /// buttons, then either the paused CRPL-tower update or speedMultiplier game steps, then the
    /// HUD bars. The terra mod button, asset unloading, rawUpdateCount and terrain.LateGameUpdate
    /// run every frame.
    /// </summary>
    void Update()
    {
		CheckForResolutionChange();
		
		fpsUpdateCount++;
		// Every 30 frames, divides the frames counted since the last sample by the real time
		// elapsed. Example: 30 frames in 1.25 s → 24.0 fps; at 2X the label reads 48.0 24.0 2X.
		if(rawUpdateCount % 30 == 0)
		{
            float ct = Time.realtimeSinceStartup;
            float td = ct-lastTime;
            // can hit zero if program is paused for a good while
            if(td == 0)
            {
                td = 1;
            }
			float fps = fpsUpdateCount/td;
            float gfps = fps*speedMultiplier;
			string fpsText = string.Format("{0:F1} {1:F1} {2}X", gfps, fps, speedMultiplier);
			fpsLabel.text = fpsText;
			screenResLabel.text = Screen.width.ToString()+"x"+Screen.height.ToString();
			fpsUpdateCount = 0;
            lastTime = ct;
		}
		
        if((terrain.initialRenderPending))
        {
            terrain.GameUpdate();
            loadingProgressBar.sliderValue = terrain.terrainImageMaker.renderPercentageDone/100f;
        }
        else
        {
			if(InputManager.GetKeyDown("Pause"))
			{
				// The key only toggles between zero and one pause. If other code holds more than
				// one pause, the key does nothing.
				if(pauseCount == 0)
				{
					paused = true;
				}
				else if(pauseCount == 1)
				{
					paused = false;
				}
			}
			
			// One-time setup after loading: show the pause and visibility controls, enter ORBITAL
			// mode, play the intro conversation once per GUID, hide the loading screen, count the
			// ground command nodes and Launch, which then switches to BUILD mode.
			if(firstUpdate)
			{
				// Pause indicator
				UberFind.Find("UI Root (2D)","PauseIndicatorButton").transform.localPosition = new Vector3(-71,-31,0);
				
				// Music / FX Buttons
				UberFind.Find("UI Root (2D)","VisibilityPanel").transform.localPosition = new Vector3(2,-11,0);
				
				displayMode = GameSpace.DISPLAY_MODE.ORBITAL;
				
				// determine if map has passed an 'intro' conversation
				MessageDialogManager mdm = UberFind.Find("UI Root (2D)","MessageDialog").GetComponent<MessageDialogManager>();
				// The intro plays from its first message only once per GUID. Marking it shown also
				// makes the archive button available later.
				if(mdm.messages.Count > 0 && !MissionStats.GetConversationShown(GUID))
				{
					mdm.currentMessage = 0;
					mdm.Show();
					MissionStats.SetConversationShown(GUID,true);
				}
				
				
				firstUpdate = false;
				loadingBackground.SetActiveRecursively(false);
				loadingPanel.SetActiveRecursively(false);

				UpdateNonOrbitalCommandNodeCount();
				Launch();

				// should happen after menu and stuff are loaded up
				Resources.UnloadUnusedAssets();

				// The playlist depends on the GUID: "credits" gets its own track list, and every
				// other mission shares one list.
				if(GUID == "credits")
				{
					AudioController.SetMusicPlaylist(new string[]{"Credits"});
				}
				else
				{
					AudioController.SetMusicPlaylist(new string[]{"Desperation","Mortars, Baby","Cue the Swarm","Sirens & Devils","The Chase","Thunderstorm"});
				}
				
				
				AudioController.PlayMusicPlaylist();
				
				// When muted, the playlist still starts but its music category is paused at once.
				if(GameSettings.mute)
				{
					AudioController.PauseCategory("Music",0f);
				}
				
				// Each script core on every live unit gets one notification that the game has
				// loaded.
				GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
				foreach(GameObject unit in units)
				{
					UnitManager u = unit.GetComponent<UnitManager>();
					if(u != null && !u.destroyed)
					{
	                    List<CrplCore> cs = u.GetCrplCores();
	                    if(cs != null)
	                    {
							  foreach(CrplCore c in cs)
							  {
								c.GameLoadedGameUpdate();
							  }
	                    }
					}
				}
			}
			
			HandleKeyMouseInput();
			
			UpdateCommandNodeButtons();
			
			terrain.GameUpdate();
			
			// While paused, only CRPL towers get an update, their paused variant, and speedFrame
			// stays false.
			if(paused) 
			{
				speedFrame = false;

				GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
				foreach(GameObject unit in units)
				{
					UnitManager um = unit.GetComponent<UnitManager>();
					if(um is CRPLTowerManager)
					{
						(um as CRPLTowerManager).PausedGameUpdate();
					}
				}
			} 
			else if(!paused && launched) 
			{
				speedFrame = false;
				// Runs up to speedMultiplier steps. singleStep is cleared after the first step, so
				// a single step taken while paused runs exactly one GameUpdate and then breaks,
				// because paused reads true again.
				for(int i=0;i<speedMultiplier;i++)
				{
					GameUpdate();
					singleStep = false;
					speedFrame = true;
					if(paused)
					{
						break;
					}
				}
			}
			
			// Lays out the command-node bars left to right in node-number order, 170 pixels apart,
			// starting further left as more nodes exist. Example: three nodes → x -196, -26, 144;
			// one node → -26.
			if(launched && commandNodes != null && showCommandNodeInfoPanels && !alternateControlMode)
			{
				bool got0 = false;
				bool got1 = false;
				bool got2 = false;
				bool got0ac = false;
				bool got1ac = false;
				bool got2ac = false;
				
				// Indexed by commandNodeNumber, so node numbers are expected to be 0..2 here.
				CommandNodeManager[] cns = new CommandNodeManager[3];
				foreach(CommandNodeManager cn in commandNodes)
				{
					cns[cn.commandNodeNumber] = cn;
				}
							
				int xpos = 0;
				if(commandNodes.Count==1)
				{
					xpos = -26;
				}
				else if(commandNodes.Count==2)
				{
					xpos = -111;
				}
				else
				{
					xpos = -196;
				}
				
				// If any siphon holds an ore pack or any sprayer dispatches ore, every command
				// node's AC bar is shown even without contained AC or ore mines.
				bool skipCheck = false;
				if(cns.Length > 0)
				{
					// check for ore contained?
					foreach(SiphonManager um in siphons)
					{
						if(um.resourcePack.resourceType == ResourcePackManager.RESOURCE_TYPE.ORE)
						{
							skipCheck = true;
							break;
						}
					}
					
					// check for sprayers for ore?
					if(!skipCheck)
					{
						foreach(SprayerManager sm in sprayers)
						{
							if(sm.dispatchOre)
							{
								skipCheck = true;
								break;
							}
						}
					}
				}
				
				float energyProductionSum = 0f;
				float energyTotalValSum = 0f;
				float acTotalValSum = 0f;
				
				for(int i=0;i<cns.Length;i++)
				{
					CommandNodeManager cn = cns[i];
					if(cn==null)
					{
						continue;
					}
					
					if(cn.commandNodeNumber == 0)
					{
						if(!commandNode0EnergyBar.gameObject.active)
						{
							NGUITools.SetActive(commandNode0EnergyBar.gameObject, true);
						}
						commandNode0EnergyBar.transform.localPosition = new Vector3(xpos, -35, 0);
						commandNode0EnergyBar.Refresh(cn,false);
						
						got0 = true;
						
						energyProductionSum += cn.networkEnergyProduction * 30;
						energyTotalValSum += cn.stats_energyTotalVal;
						acTotalValSum += cn.stats_acTotalVal;
						
						// The AC bar appears when the node's refinery holds AC, when any ore mine
						// exists, or when the ore check above matched.
						if(cn.refineryManager.containedAC>0 || oreMines.Count>0 || skipCheck)
						{
							if(!commandNode0ACBar.gameObject.active)
							{
								NGUITools.SetActive(commandNode0ACBar.gameObject, true);
							}
							commandNode0ACBar.transform.localPosition = new Vector3(xpos, -80, 0);
							commandNode0ACBar.Refresh(cn,true);
							got0ac = true;
						}
						
						xpos+=170;
					}
					else if(cn.commandNodeNumber == 1)
					{
						if(!commandNode1EnergyBar.gameObject.active)
						{
							NGUITools.SetActive(commandNode1EnergyBar.gameObject, true);
						}
						commandNode1EnergyBar.transform.localPosition = new Vector3(xpos, -35, 0);
						commandNode1EnergyBar.Refresh(cn,false);
						
						got1 = true;
						
						energyProductionSum += cn.networkEnergyProduction * 30;
						energyTotalValSum += cn.stats_energyTotalVal;
						acTotalValSum += cn.stats_acTotalVal;

						if(cn.refineryManager.containedAC>0 || oreMines.Count>0 || skipCheck)
						{
							if(!commandNode1ACBar.gameObject.active)
							{
								NGUITools.SetActive(commandNode1ACBar.gameObject, true);
							}
							commandNode1ACBar.transform.localPosition = new Vector3(xpos, -80, 0);
							commandNode1ACBar.Refresh(cn,true);
							got1ac = true;
						}
						
						xpos+=170;
					}
					else if(cn.commandNodeNumber == 2)
					{
						if(!commandNode2EnergyBar.gameObject.active)
						{
							NGUITools.SetActive(commandNode2EnergyBar.gameObject, true);
						}
						commandNode2EnergyBar.transform.localPosition = new Vector3(xpos, -35, 0);
						commandNode2EnergyBar.Refresh(cn,false);
						
						got2 = true;
						
						energyProductionSum += cn.networkEnergyProduction * 30;
						energyTotalValSum += cn.stats_energyTotalVal;
						acTotalValSum += cn.stats_acTotalVal;

						if(cn.refineryManager.containedAC>0 || oreMines.Count>0 || skipCheck)
						{
							if(!commandNode2ACBar.gameObject.active)
							{
								NGUITools.SetActive(commandNode2ACBar.gameObject, true);
							}
							commandNode2ACBar.transform.localPosition = new Vector3(xpos, -80, 0);
							commandNode2ACBar.Refresh(cn,true);
							got2ac = true;
						}
						
						xpos+=170;
					}
				}
				
				// Hides the bars of absent node numbers, so a recalled or destroyed node leaves no
				// stale bar.
				if(!got0 && commandNode0EnergyBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode0EnergyBar.gameObject, false);
				}
				if(!got1 && commandNode1EnergyBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode1EnergyBar.gameObject, false);
				}
				if(!got2 && commandNode2EnergyBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode2EnergyBar.gameObject, false);
				}
				
				if(!got0ac && commandNode0ACBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode0ACBar.gameObject, false);
				}
				if(!got1ac && commandNode1ACBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode1ACBar.gameObject, false);
				}
				if(!got2ac && commandNode2ACBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode2ACBar.gameObject, false);
				}
			}
			else
			{
				// Hides every bar when the bars are turned off, when the session is not launched,
				// or in alternate control mode.
				if(commandNode0EnergyBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode0EnergyBar.gameObject, false);
				}
				if(commandNode1EnergyBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode1EnergyBar.gameObject, false);
				}
				if(commandNode2EnergyBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode2EnergyBar.gameObject, false);
				}
				
				if(commandNode0ACBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode0ACBar.gameObject, false);
				}
				if(commandNode1ACBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode1ACBar.gameObject, false);
				}
				if(commandNode2ACBar.gameObject.active)
				{
					NGUITools.SetActive(commandNode2ACBar.gameObject, false);
				}
			}
			
			// userCancelAction lasts for at most one frame.
			userCancelAction = false;
		}
		
		// if map has terps, show the terra mod button
		if(terraModButton.transform.localPosition.x < -9999f && terps.Count>0)
		{
			Vector3 pos = terraModButton.transform.localPosition;
			pos.x = -158f;
			terraModButton.transform.localPosition = pos;
		}
		
		// Other code asks for an unload by setting this flag, and the request is served at most
		// once per frame.
		if(triggerUnloadUnusedAssets)
		{
			triggerUnloadUnusedAssets = false;
			Resources.UnloadUnusedAssets();
		}
		
		rawUpdateCount++;
		
		terrain.LateGameUpdate();
    }
	
	/// <summary>
	/// Awake calls this twice. With pre true it only reads the map size, or returns a procedural
	/// map when no file exists; with pre false it loads the full mission. A slot file
	/// prefix-slot.ext is preferred when it exists, e.g. m1.cw3 with slot auto → m1-auto.cw3, and
	/// otherwise the base file is used. Outside LOADFILEGAME it does nothing and returns null.
	/// </summary>
	private ProceduralMap LoadMission(bool pre)
	{
		if(SectorManager.ID != -1)
		{
			dmdCode = null;
		}
		
		if(loadType == LOAD_TYPE.LOADFILEGAME)
		{
			string _extension;
			if(SectorManager.ID == 500 || SectorManager.ID == 1 || SectorManager.ID == 5)
			{
				// load / copy the data from resources
				string strippedFile = Path.GetFileName(loadFileName);
				// Looks the resource up by file name without directory or extension, e.g.
				// maps/m1.cw3 → m1, and writes its bytes over loadFileName before loading.
				string resrcFile = StripExtension(strippedFile, out _extension);
				TextAsset ta = (Resources.Load(resrcFile) as TextAsset);
				if(ta!=null)
				{
					byte[] bytes = ta.bytes;
					
					FileStream outFile = null;
					try
					{
						// A failed write is only logged, and loading goes on with whatever file is
						// already on disk.
						outFile = new FileStream(loadFileName,FileMode.Create,FileAccess.Write);
						outFile.Write(bytes,0,bytes.Length);
						outFile.Close();
					}
					catch(System.Exception e)
					{
						UnityEngine.Debug.Log(e.StackTrace);
					}
					finally
					{
						if(outFile!=null)
						{
							try
							{
								outFile.Close();
							}
							catch
							{
								
							}
						}
					}
				}
			}

			string targetFile;
			if(loadSlot!=null)
			{
				string prefix = StripExtension(loadFileName, out _extension);
				targetFile = prefix + "-" + loadSlot + _extension;
				if(!SaveGameManager.DataExists(targetFile))
				{
					targetFile = loadFileName;
				}
			}
			else
			{
				targetFile = loadFileName;
			}
			
			if(SaveGameManager.DataExists(targetFile))
			{
				if(pre)
				{
					SaveGameManager.PreLoadMission(out GAMESPACE_WIDTH,out GAMESPACE_HEIGHT,targetFile);
				}
				else 
				{
					// The second argument is false for the same three sector IDs whose files come
					// from bundled resources.
					SaveGameManager.LoadMission(targetFile,!(SectorManager.ID == 500 || SectorManager.ID == 1 || SectorManager.ID == 5));
					if(SectorManager.ID != -1)
					{
						dmdCode = null;
					}
				}
			}
			else
			{
				// With no file on disk, the map is generated: from the DMD settings if given,
				// otherwise from settings derived from the GUID, where the second argument is
				// whether systemGUIDToUninhibit is set. The map size is taken from the generated
				// map.
				ProceduralMap map;
				if(settingsToApply!=null)
				{
					map = new ProceduralMap(settingsToApply);
				}
				else
				{
					map = new ProceduralMap(ProceduralMap.GetSettingsForGUID(GUID,systemGUIDToUninhibit!=null));
				}
				GAMESPACE_WIDTH = map.GAMESPACE_WIDTH;
				GAMESPACE_HEIGHT = map.GAMESPACE_HEIGHT;
				return map;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Cancels any pending action, then writes a named slot (prefix-slot.ext) or, for null, the
	/// base file. Nothing is saved outside file mode, and the GUID is left out while editing.
	/// </summary>
	public void SaveMission(string slotName)
	{
		bool includeGUID = !GetEditMode();
		
		commandCenter.OnCancelButtonDown();
		
		// SAVE-GAME SPECIFIC
		if(loadType == LOAD_TYPE.LOADFILEGAME)
		{
			string _extension;
			string prefix = StripExtension(loadFileName, out _extension);

			if(slotName!=null)
			{
				SaveGameManager.SaveMission(prefix + "-" + slotName + _extension,includeGUID);
			}
			else
			{
				SaveGameManager.SaveMission(loadFileName,includeGUID);
			}
			
			
		}
	}
	
	/// <summary>
	/// Returns the last write time of a slot, or of the base file for null, and null outside file
	/// mode. LeaveWorld and OnApplicationQuit treat a null for the base file as never saved.
	/// </summary>
	public string SlotWriteTime(string slotName)
	{
		if(loadType == LOAD_TYPE.LOADFILEGAME)
		{
			string _extension;
			string prefix = StripExtension(loadFileName, out _extension);
			if(slotName!=null)
			{
				return SaveGameManager.DataLastWriteTime(prefix+"-"+slotName+_extension);
			}
			else
			{
				return SaveGameManager.DataLastWriteTime(loadFileName);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Splits at the last dot: save.cw3 → save and .cw3; name. → name and an empty extension; no
	/// dot → the whole string and an empty extension.
	/// </summary>
	private string StripExtension(string s, out string extension)
	{
		if(s.Contains("."))
		{
			int pos = s.LastIndexOf(".");
			string first = s.Substring(0,pos);
	
			if(pos < s.Length-1)	
			{
				extension = s.Substring(pos);
			}
			else
			{
				extension = string.Empty;
			}
			return first;
		}
		else
		{
			extension = string.Empty;
			return s;
		}
	}
	
	/// <summary>
	/// Button 0, Claim Victory, leaves the world as a success.
	/// </summary>
	private void WorldSecureCallback(int button)
	{
		if(button==0)
		{
			LeaveWorld(false);
		}
	}
	
	/// <summary>
	/// Button 0 restarts, with the next load reusing this GUID and the base file rather than a
	/// slot. Any other button exits as a failure.
	/// </summary>
	private void MissionFailureCallback(int button)
	{
		if(button==0)
		{
			ReprepLoadSlot(null);
			StartCoroutine(LoadLevel("Game"));
		}
		else
		{
			LeaveWorld(true);
		}
	}
	
	/// <summary>
	/// On success it saves to the auto slot unless auto-save is off, and in the editor it also
	/// writes the base file if that was never written. It then picks the next scene: Gal in the
	/// editor, Results (or Epilogue for the Arca GUID) after a completed mission, otherwise
	/// MainMenu when SectorManager.ID is -1 and Gal for any other ID.
	/// </summary>
	public void LeaveWorld(bool fail = false)
	{
		AudioController.StopAll(0.3f);
		
		if(!fail)
		{
			if(!GameSettings.noAutoSave)
			{
				SaveMission("auto");
			}
			
			if(worldEditorDir!=null && SlotWriteTime(null)==null)
			{
				SaveMission(null);
			}
		}
		
		
		// Set on every exit, whichever scene comes next.
		SectorManager.suppressWarp = true;
		
		// When the menu asked to jump straight back into a play mode, the GUID, and for the world
		// machine also the DMD code, is recorded for it.
		if(MainMenu.jumpIntoColonialSpace)
		{
			MainMenu.jumpIntoColonialSpacePlayMap = GUID;
		}
		
		if(MainMenu.jumpIntoWorldMachine)
		{
			MainMenu.jumpIntoWorldMachinePlayMap = GUID;
			MainMenu.jumpIntoWorldMachineCode = dmdCode;
		}
		
		if(worldEditorDir != null)
		{
			Application.LoadLevel("Gal");
		}
		else if (completed && !fail)
		{
			ResultsManager.missionGUID = GUID;
			ResultsManager.dmdCode = dmdCode;
			ResultsManager.missionTitle = mapTitleToApply;
			
			if(GUID == "Arca")
			{
				Application.LoadLevel("Epilogue");
			}
			else
			{
				Application.LoadLevel("Results");
			}
		}
		else
		{
			if (SectorManager.ID == -1)
			{
				Application.LoadLevel("MainMenu");
			}
			else
			{
				Application.LoadLevel("Gal");
			}			
		}
	}
	
	/// <summary>
	/// Fades the audio over 0.3 s and waits 0.35 s before loading, so the fade completes first.
	/// </summary>
	private IEnumerator LoadLevel(string level)
	{
		AudioController.StopAll(0.3f);
		yield return new WaitForSeconds(0.35f);
		Application.LoadLevel(level);
	}
	
	/// <summary>
	/// Shows the failure dialog and sound only once. failed also blocks victory detection in
	/// GameUpdate.
	/// </summary>
	public void FailMission()
	{
		if(!failed)
		{
			InfoPanel.ShowInfoMessage("Mission Failure",-1,"Restart Mission","Exit Mission",MissionFailureCallback);
			AudioController.Play("missionFailure");
			failed = true;
		}
	}
	
	/// <summary>
	/// Victory is forced on the next GameUpdate that runs while the mission has not failed.
	/// </summary>
	public void WinMission()
	{
		forceWin = true;
	}
	
	private void SavePlayerBuildAndKillCounts()
	{
	}
	
	/// <summary>
	/// One simulation step. It resets the per-step tallies; updates units, packets, mist, effects,
	/// creeper and digitalis; checks for victory; clears the energy connection lists; counts down
	/// the command-node timers; and refreshes the spore warning.
	/// </summary>
	private void GameUpdate()
    {
		if(instance==null)
		{
			return;
		}
		
		// Any message must be set again during this step's updates to stay on screen.
		message = null;
		updateCount++;
		
		nextSporeTime = int.MaxValue;
		nextSporeWaveCount = 0;
		
		crplTowerCountsForVictoryCount = 0;
		
		energyProduction = 0;
		
		UpdateNonOrbitalCommandNodeCount();
		
		UnitsUpdate();
		PacketsUpdate();
        MistUpdate();
        EffectsUpdate();
		
		creeperSimulation.GameUpdate();
		digitalis.GameUpdate();
		
		lastEnergyProduction = energyProduction;
		
		// The latch is set by enemies, shield keys or artifacts existing at any point, including
		// in the update the victory check runs in.
		if(GetEnemyUnitCount() > 0 || shieldKeys.Count > 0 || techArtifacts.Count>0 || messageArtifacts.Count>0)
		{
			initialCreeper = true;
		}
		
		if(!failed) // prevent "restart mission" && mission is won behavior
		{
			// Won when forced, or when the latch is set and no enemies, shield keys, tech
			// artifacts or message artifacts remain. In the world editor this block does nothing.
			if(forceWin || (initialCreeper && GetEnemyUnitCount()==0 && shieldKeys.Count==0 && techArtifacts.Count==0 && messageArtifacts.Count==0))
			{
				bool wasComplete = false;
				if(worldEditorDir==null)
				{
					completed = true;
	
					if(artifactsToApplyOnVictory!=null && artifactsToApplyOnVictory.Count>0)
					{
						foreach(ArtifactStats.ArtifactData data in artifactsToApplyOnVictory)
						{
							ArtifactStats.SetData(data);
						}
						artifactsToApplyOnVictory = null;
					}
					
					AudioObject victoryMusic = AudioController.Play("Victory March");
					victoryMusic.completelyPlayedDelegate = VictoryMusicFinished;
					
					InfoPanel.ShowInfoMessage("World Secure!\n Completion Time: "+GetCurrentGameTimeString(),-1,"Claim Victory!","Continue Playing",WorldSecureCallback);
					initialCreeper = false;
					forceWin = false;
					SoundManager.MuteMusic();
					
					AudioController.Play("infoMessage");
					
					// Freezes the score and time here, before stats are compared, so the stored
					// score is the frozen one.
					securedUpdateCount = updateCount;
					securedScore = score;
					
					// update relevant stats
					wasComplete = MissionStats.IsMissionComplete(this.GUID);
					MissionStats.MissionData sd = MissionStats.GetData(this.GUID);
					bool newHighScore=false;
					bool newTimeRecord=false;
					if(sd != null)
					{
						if(this.score > sd.score)
						{
							newHighScore = true;
						}
						if(this.updateCount < sd.completionTime)
						{
							newTimeRecord = true;
						}
					}
					// When SetData returns true, the mission's submitted-score flag is cleared.
					bool resetScoreSubmitted = MissionStats.SetData(this.GUID,this.score,this.updateCount);
					if(resetScoreSubmitted)
					{
						MissionStats.SetSubmittedScore(this.GUID,false);
					}
					
					if(GUID == "Arca")
					{
						InhibitedManager.SetInhibited("story_6",false);
					}
				}
			}
		}
		
		// Clears the connection lists at the end of each step; UnitsUpdate calls
		// UpdateConnectedUnits on them at the start of the next.
		foreach(EnergyManager em in energyManagers)
		{
			em.ClearConnectedUnits();
		}
		
		foreach(SupplyDroneManager sdm in supplyDrones)
		{
			sdm.connectedUnits = null;
		}

		// Timers tick once per step, so at 2X speed they run twice as fast in real time.
		if(cnTimer0>0)
		{
			cnTimer0--;
		}
		if(cnTimer1>0)
		{
			cnTimer1--;
		}
		if(cnTimer2>0)
		{
			cnTimer2--;
		}
		
		// Lists the towers launching within 1800 updates (60 s), soonest first: wave counts, then
		// times. Example: towers at 900 and 300 updates with waves 3 and 2 → "2, 3 spore(s) in
		// 0:10, 0:30". The alarm plays only when the number of pending towers grows.
		bool showSporeIndicator = false;
		if(sporeTowers.Count > 0)
		{
			List<IntPair> checkTimes = null;
			foreach(SporeTowerManager stm in sporeTowers)
			{
				if(stm.remainingLaunchTime > 0 && stm.remainingLaunchTime < 1800)
				{
					if(checkTimes == null)
					{
						checkTimes = new List<IntPair>();
					}
					checkTimes.Add(new IntPair(stm.remainingLaunchTime,stm.waveCount));
				}
			}
			
			if(checkTimes!=null && checkTimes.Count > 0)
			{
				checkTimes.Sort(
					delegate(IntPair p1, IntPair p2)
					{
						return p1.x.CompareTo(p2.x);
					}
				);
				
				string timeString = string.Empty;
			
				for(int i=0;i<checkTimes.Count;i++)
				{
					timeString += checkTimes[i].y.ToString();
					if(i < checkTimes.Count-1)
					{
						timeString+=", ";
					}
				}
				timeString += " spore(s) in ";
				
				for(int i=0;i<checkTimes.Count;i++)
				{
					timeString += GetTimeString(checkTimes[i].x/30f,true);
					if(i < checkTimes.Count-1)
					{
						timeString+=", ";
					}
				}
				
				if(!sporeLaunchIndicator.active)
				{
					NGUITools.SetActive(sporeLaunchIndicator, true);
				}
				
				if(lastSporeIndicatorCount < checkTimes.Count)
				{
					if(GameSettings.sporeAlarm)
					{
						AudioController.Play("SporeTimerAlert");
					}
				}
				
				lastSporeIndicatorCount = checkTimes.Count;

				sporeLaunchIndicator.transform.Find("Label").GetComponent<UILabel>().text = timeString;
				showSporeIndicator = true;
			}
			else
			{
				lastSporeIndicatorCount = 0;
			}
		}
		else
		{	
			lastSporeIndicatorCount = 0;
		}
		
		if(!showSporeIndicator && sporeLaunchIndicator.active)
		{
			NGUITools.SetActive(sporeLaunchIndicator, false);
		}
	}
	
	private void VictoryMusicFinished(AudioObject ao)
	{
		SoundManager.UnmuteMusic();
	}
	
	/// <summary>
	/// Applies one colour to the button's background, label, sprite and time label.
	/// </summary>
	private void SetCNButtonColor(Color c, UnityEngine.GameObject cnButton)
	{
		cnButton.transform.Find("Background").GetComponent<UISprite>().color = c;
		cnButton.transform.Find("Label").GetComponent<UILabel>().color = c;
		cnButton.transform.Find("Sprite").GetComponent<UISprite>().color = c;
		cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().color = c;
	}
	
	/// <summary>
	/// Button update keyed by node number. A deployed node shows DEPLOYED, dimmed and unclickable;
	/// a running timer shows the remaining minutes:seconds; otherwise it shows READY. The stored
	/// state fields are checked to skip repeating the DEPLOYED and READY updates.
	/// </summary>
	private void SetCNButtonOld(bool deployed, int num)
	{
		CNButtonState state = CNButtonState.UNSET;
		GameObject cnButton = null;
		int timer = 0;
		
		if(num==0)
		{
			state = cnButtonState0;
			cnButton = this.cnButton0;
			timer = cnTimer0;
		}
		else if(num==1)
		{
			state = cnButtonState1;
			cnButton = this.cnButton1;
			timer = cnTimer1;
		}
		else if(num==2)
		{
			state = cnButtonState2;
			cnButton = this.cnButton2;
			timer = cnTimer2;
		}
		
		if(deployed)
		{
			if(state != CNButtonState.DEPLOYED)
			{
				cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().text = "DEPLOYED";
				SetCNButtonColor(new Color(1,1,1,0.4f),cnButton);
				cnButton.GetComponent<Collider>().enabled = false;
			}
		}
		else if(timer > 0)
		{
			int seconds = (int)(timer/30f);

			string eta = GetTimeString(seconds,true);
			cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().text = eta;
			
			SetCNButtonColor(new Color(1,1,1,0.4f),cnButton);
			cnButton.GetComponent<Collider>().enabled = false;
		}
		else if(state != CNButtonState.READY)
		{
			cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().text = "READY";
			SetCNButtonColor(new Color(1,1,1),cnButton);
			cnButton.GetComponent<Collider>().enabled = true;
		}
	}

	/// <summary>
	/// Draws one button state. CANCEL and READY are full white and clickable; DEPLOYED and TIMER
	/// are at 40% alpha and not clickable. The timer converts updates to whole seconds at 30 per
	/// second, e.g. 1950 → 65 s → 1:05.
	/// </summary>
	private void SetCNButton(GameObject cnButton, CNButtonState state, int timer = 0)
	{
		if(state == CNButtonState.CANCEL)
		{
			cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().text = "CANCEL";
			SetCNButtonColor(new Color(1,1,1),cnButton);
			cnButton.GetComponent<Collider>().enabled = true;
		}
		else if(state == CNButtonState.DEPLOYED)
		{
			cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().text = "DEPLOYED";
			SetCNButtonColor(new Color(1,1,1,0.4f),cnButton);
			cnButton.GetComponent<Collider>().enabled = false;
		}
		else if(state == CNButtonState.TIMER)
		{
			int seconds = (int)(timer/30f);

			string eta = GetTimeString(seconds,true);
			cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().text = eta;
			
			SetCNButtonColor(new Color(1,1,1,0.4f),cnButton);
			cnButton.GetComponent<Collider>().enabled = false;
		}
		else if(state == CNButtonState.READY)
		{
			cnButton.transform.Find("TimeLabel").GetComponent<UILabel>().text = "READY";
			SetCNButtonColor(new Color(1,1,1),cnButton);
			cnButton.GetComponent<Collider>().enabled = true;
		}		
	}
	
	/// <summary>
	/// Each button reflects its node: CANCEL while the node has just begun dropping, DEPLOYED while
	/// it exists, the countdown while its cooldown runs, and READY otherwise. The button objects
	/// are looked up once and cached.
	/// </summary>
	public void UpdateCommandNodeButtons()
	{
		if(instance == null)
		{
			return;
		}

		if(cnButton0 == null)
		{
			cnButton0 = UberFind.Find("UI Root (2D)","BuildButtonCommandNode0");
		}
		if(cnButton1 == null)
		{
			cnButton1 = UberFind.Find("UI Root (2D)","BuildButtonCommandNode1");
		}
		if(cnButton2 == null)
		{
			cnButton2 = UberFind.Find("UI Root (2D)","BuildButtonCommandNode2");
		}

		// Sized 5, so node numbers up to 4 can be stored; only slots 0–2 are read below.
		CommandNodeManager[] cns = new CommandNodeManager[5];
		foreach(CommandNodeManager cn in instance.commandNodes)
		{
			cns[cn.commandNodeNumber] = cn;
		}

		if(cns[0] != null)
		{
			if(cns[0].droppingFromOrbitJustBegan)
			{
				SetCNButton(cnButton0,CNButtonState.CANCEL,0);
			}
			else
			{
				SetCNButton(cnButton0,CNButtonState.DEPLOYED,0);
			}
		}
		else if(cnTimer0 > 0)
		{
			SetCNButton(cnButton0,CNButtonState.TIMER,cnTimer0);
		}
		else
		{
			SetCNButton(cnButton0,CNButtonState.READY,0);
		}
		
		if(cns[1] != null)
		{
			if(cns[1].droppingFromOrbitJustBegan)
			{
				SetCNButton(cnButton1,CNButtonState.CANCEL,0);
			}
			else
			{
				SetCNButton(cnButton1,CNButtonState.DEPLOYED,0);
			}
		}
		else if(cnTimer1 > 0)
		{
			SetCNButton(cnButton1,CNButtonState.TIMER,cnTimer1);
		}
		else
		{
			SetCNButton(cnButton1,CNButtonState.READY,0);
		}

		if(cns[2] != null)
		{
			if(cns[2].droppingFromOrbitJustBegan)
			{
				SetCNButton(cnButton2,CNButtonState.CANCEL,0);
			}
			else
			{
				SetCNButton(cnButton2,CNButtonState.DEPLOYED,0);
			}
		}
		else if(cnTimer2 > 0)
		{
			SetCNButton(cnButton2,CNButtonState.TIMER,cnTimer2);
		}
		else
		{
			SetCNButton(cnButton2,CNButtonState.READY,0);
		}
	}
	
	public void UpdateNonOrbitalCommandNodeCount()
	{
        nonOrbitalCommandNodeCount = 0;
        foreach(CommandNodeManager cn in instance.commandNodes)
		{
			if(!cn.destroyed && !cn.droppingFromOrbit && !cn.ascendingToOrbit)
			{
				nonOrbitalCommandNodeCount++;
			}
		}
	}
		
	/// <summary>
	/// Linear search of the command-node set, returning null when no node has that number.
	/// </summary>
	public CommandNodeManager GetCommandNode(int num)
	{

		foreach(CommandNodeManager cn in instance.commandNodes)
		{
			if(cn.commandNodeNumber == num)
			{
				return cn;
			}
		}
	
		return null;
	}
		
	/// <summary>
	/// Refused silently while that number's cooldown runs or a node with that number already
	/// exists. Otherwise a new node is created and sent dropping from orbit toward the target world
	/// position.
	/// </summary>
	public void DeployCommandNode(int num, float targetX, float targetY)
	{
		if(num==0 && cnTimer0 > 0)
		{
			return;
		}
		if(num==1 && cnTimer1 > 0)
		{
			return;
		}
		if(num==2 && cnTimer2 > 0)
		{
			return;
		}
		if(GetCommandNode(num) != null)
		{
			return;
		}
		
		GameObject go = commandCenter.CreateUnit("CommandNode",0,0,false);
		go.GetComponent<CommandNodeManager>().commandNodeNumber = num;
		go.GetComponent<CommandNodeManager>().DropFromOrbit(targetX,targetY,true);
	}
	
	public void RecallSelectedCommandNodes()
	{
		foreach(CommandNodeManager cn in instance.commandNodes)
		{
			if(cn.selected)
			{
				cn.AscendToOrbit();
			}
		}
	}
	
	/// <summary>
	/// Targets are grid cells. A cell outside the map or with anti-orbital coverage beeps and
	/// aborts. Modes 1, 2 and 3 each spend one prospector artifact of type 0, 1 or 2 and drop the
	/// matching unit at the cell's world centre. fromCode skips both the stock check and the
	/// spending. With no stock nothing happens and there is no beep, and any other mode does
	/// nothing.
	/// </summary>
	public void FireOrbitalWeapon(int orbitalFireMode, int targetX, int targetY, bool fromCode = false)
	{
		if(targetX<0 || targetY<0 || targetX >= GAMESPACE_WIDTH || targetY >= GAMESPACE_HEIGHT || antiOrbitalMap[targetX+targetY*GAMESPACE_WIDTH] > 0)
		{
			AudioController.Play("errorBeep");
			return;
		}
		
		if(orbitalFireMode == 1)
		{
			if(prospectorArtifactType0Count > 0 || fromCode)
			{
				GameObject go = commandCenter.CreateUnit("OrbitalFreeze",0,0,false);
				go.GetComponent<OrbitalFreezeManager>().DropFromOrbit(GetWorldX(targetX),GetWorldY(targetY),false);
				AudioController.Play("OrbitalFire");					
				if(!fromCode)
				{
					prospectorArtifactType0Count--;
				}
			}
		}
		else if(orbitalFireMode == 2)
		{
			if(prospectorArtifactType1Count > 0 || fromCode)
			{
				GameObject go = commandCenter.CreateUnit("OrbitalMass",0,0,false);
				go.GetComponent<OrbitalMassManager>().DropFromOrbit(GetWorldX(targetX),GetWorldY(targetY),false);
				AudioController.Play("OrbitalFire");
				if(!fromCode)
				{
					prospectorArtifactType1Count--;
				}
			}
		}
		else if(orbitalFireMode == 3)
		{
			if(prospectorArtifactType2Count > 0 || fromCode)
			{
				GameObject go = commandCenter.CreateUnit("OrbitalConvert",0,0,false);
				go.GetComponent<OrbitalConvertManager>().DropFromOrbit(GetWorldX(targetX),GetWorldY(targetY),false);
				AudioController.Play("OrbitalFire");					
				if(!fromCode)
				{
					prospectorArtifactType2Count--;
				}
			}
		}
	}
	
	/// <summary>
	/// True for the listed player-built and map-pickup types; null and any other type give false.
	/// </summary>
	public bool IsPlayerUnit(UnitManager um)
	{
		if(um!=null)
		{
			if(um is CollectorManager ||
				um is RelayManager ||
				um is ReactorManager ||
				um is StorageManager ||
				um is OreMineManager ||
				um is SiphonManager ||
				um is TerraPodManager ||
				um is SupplyDroneLandingPadManager ||
				um is PulseCannonManager ||
				um is MortarManager ||
				um is LandingPadManager ||
				um is SprayerManager ||
				um is NullifierManager ||
				um is ShieldGeneratorManager ||
				um is ParticleBeamManager ||
				um is SniperManager ||
				um is BerthaManager ||
				um is NumenManager ||
				um is ShieldKeyManager ||
				um is TechArtifactManager ||
				um is MessageArtifactManager ||
				um is PowerZoneManager ||
				um is CommandNodeManager )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Counts what must be cleared for victory. Spore towers count only when their payload is above
	/// zero, and CRPL towers use the tally that GameUpdate resets to zero before the units update.
	/// </summary>
	private int GetEnemyUnitCount()
	{
		int emittersCount = emitters.Count;
		int creeperShrapnelCount = creeperShrapnel.Count;
		int sporeTowersCount = sporeTowers.Count;
		int aeTowersCount = aeTowers.Count;
		int runnerNestsCount = runnerNests.Count;
		int crplTowersCount = crplTowerCountsForVictoryCount;
		int inhibitorsCount = inhibitors.Count;
		
		if(sporeTowersCount>0)
		{
			// not all spore towers are a threat
			sporeTowersCount = 0;
			foreach(SporeTowerManager stm in sporeTowers)
			{
				if(stm.sporePayload>0)
				{
					sporeTowersCount++;
				}
			}
		}
		
		return emittersCount + creeperShrapnelCount + sporeTowersCount + aeTowersCount + runnerNestsCount + crplTowersCount + inhibitorsCount;
	}
	
	/// <summary>
	/// Game time, assuming 30 updates per second.
	/// </summary>
	public string GetCurrentGameTimeString()
	{
		return GetTimeString(updateCount/30f);
	}
	
	/// <summary>
	/// Splits seconds into hours, minutes, seconds and tenths. Example: 3725.4 → 1:02:05.4, and
	/// under an hour 125.4 → 2:05.4. With onlySec only minutes:seconds are shown and hours are
	/// dropped, so 3725.4 gives 2:05.
	/// </summary>
	public static string GetTimeString(float sec,bool onlySec=false)
	{
		int hour = (int)(sec / NORMALTIME);
		int minute = (int)((sec - (hour * 3600))/60f);
		int second = (int)(sec - (hour * 3600) - (minute * 60));
		int fraction = (int)((sec - (int)sec) * 10f);
			
		if(onlySec)
		{
			return string.Format("{0:D}:{1:D2}", minute, second);
		}
		else if(hour==0)
		{
			return string.Format("{0:D}:{1:D2}.{2:D}", minute, second, fraction);
		}
		else
		{
			return string.Format("{0:D}:{1:D2}:{2:D2}.{3:D}", hour, minute, second, fraction);
		}		
	}
	
	/// <summary>
	/// Same split without tenths: 125.4 → 2:05, and 3725.4 → 1:02:05.
	/// </summary>
	public static string GetTimeStringNoFrac(float sec)
	{
		int hour = (int)(sec / NORMALTIME);
		int minute = (int)((sec - (hour * 3600))/60f);
		int second = (int)(sec - (hour * 3600) - (minute * 60));
		int fraction = (int)((sec - (int)sec) * 10f);

		if(hour==0)
		{
			return string.Format("{0:D}:{1:D2}", minute, second);
		}
		else
		{
			return string.Format("{0:D}:{1:D2}:{2:D2}", hour, minute, second);
		}		
	}
	
	/// <summary>
	/// Uses the unit's own footprint size.
	/// </summary>
	public bool IsLegalPosition(UnitManager unit, int gameSpaceX, int gameSpaceY)
	{
		return IsLegalPosition(unit,unit.unitGameSpaceWidth,unit.unitGameSpaceHeight,gameSpaceX,gameSpaceY);
	}

    /// <summary>
    /// Positions are footprint centres in cells, and the footprint spans centre ± size/2 with
    /// integer division, so a 3-wide unit needs x in 1..GAMESPACE_WIDTH−2. The terrain must be
    /// flat. The occupancy check then ignores one footprint: a moving unit's target, a supply drone
    /// pad's deployed start, or otherwise the unit's current cell.
    /// </summary>
    public bool IsLegalPosition(UnitManager optionalUM, int unitGameSpaceWidth, int unitGameSpaceHeight, int gameSpaceX, int gameSpaceY)
    {
		int srcWidth = unitGameSpaceWidth / 2;
		int srcHeight = unitGameSpaceHeight / 2;
		
		int ignoreX = -1;
		int ignoreY = -1;
		
		if(gameSpaceX < srcWidth || 
		   gameSpaceY < srcHeight || 
		   gameSpaceX >= GAMESPACE_WIDTH - srcWidth || 
		   gameSpaceY >= GAMESPACE_HEIGHT - srcHeight)
		{
			return false;
		}
		if(!IsTerrainFlat(unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY))
		{
			return false;
		}
		if(optionalUM != null)
		{
			if(optionalUM is MoveManager && (optionalUM as MoveManager).currentState != MoveManager.UNIT_STATES.UNIT_IDLE)
			{
				ignoreX = (optionalUM as MoveManager).targetGameSpaceX;
				ignoreY = (optionalUM as MoveManager).targetGameSpaceY;
			}
			else if(optionalUM is SupplyDroneLandingPadManager)
			{
				// Landing pads may not sit in AE coverage, and keeping their current cell is
				// always legal once the terrain is flat.
				ignoreX = (optionalUM as SupplyDroneLandingPadManager).deployedStartGameSpaceX;
				ignoreY = (optionalUM as SupplyDroneLandingPadManager).deployedStartGameSpaceY;
				if(IsSpaceInAE(unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY))
				{
					return false;
				}
				if(gameSpaceX == (optionalUM as SupplyDroneLandingPadManager).gameSpaceX &&
				   gameSpaceY == (optionalUM as SupplyDroneLandingPadManager).gameSpaceY)
				{
					return true;
				}
			}
			else if(optionalUM is CarryAllLandingPadManager)
			{
				
				// CarryAll pads only fit on an ore deposit that has no ore mine, outside AE
				// coverage and not on any carry-all's deployed start; their current cell is always
				// legal. Occupancy is not checked for them.
				if(IsSpaceInAE(unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY))
				{
					return false;
				}
				if(gameSpaceX == (optionalUM as CarryAllLandingPadManager).gameSpaceX &&
				   gameSpaceY == (optionalUM as CarryAllLandingPadManager).gameSpaceY)
				{
					return true;
				}
				
				foreach(CarryAllManager casdm in carryAlls)
				{
					if(casdm.landingPadManager.deployedStartGameSpaceX == gameSpaceX &&
					   casdm.landingPadManager.deployedStartGameSpaceY == gameSpaceY)
					{
						return false;
					}
				}
				
				// if there's an ore mine here
				foreach(OreDepositManager odm in oreDeposits)
				{
					if(odm.gameSpaceX == gameSpaceX && odm.gameSpaceY == gameSpaceY)
					{
						foreach(OreMineManager omm in oreMines)
						{
							if(omm.gameSpaceX == gameSpaceX && omm.gameSpaceY == gameSpaceY)
							{
								return false;
							}
						}
						return true;
					}
				}
				return false;
			}
			else
			{
				ignoreX = optionalUM.gameSpaceX;
				ignoreY = optionalUM.gameSpaceY;
			}
		}
		if(IsSpaceOccupied(unitGameSpaceWidth,unitGameSpaceHeight,gameSpaceX,gameSpaceY,ignoreX,ignoreY))
		{
			return false;
		}
		return true;
    }

    /// <summary>
    /// Every in-map footprint cell must have a terraformLevels value of -1, no wall, and a height
    /// matching the centre cell's faux height. Shapes 5–8 are always rejected, and shapes 1–4 are
    /// each allowed on only one footprint corner. A height of 500 at the centre or at any cell
    /// rejects the position, and cells outside the map are skipped.
    /// </summary>
    public bool IsTerrainFlat(int srcWidth, int srcHeight, int srcX, int srcY)
    {
        int refHeight = terrain.mapData[srcX + srcY * GAMESPACE_WIDTH].GetFauxHeight();
		if(refHeight == 500)
		{
			return false;
		}
        
        int halfWidth = srcWidth / 2;
        int halfHeight = srcHeight / 2;
        for (int yval = srcY - halfHeight; yval <= srcY + halfHeight; yval++)
        {
            for (int xval = srcX - halfWidth; xval <= srcX + halfWidth; xval++)
            {
                if (xval >= 0 && yval >= 0 && xval < GAMESPACE_WIDTH && yval < GAMESPACE_HEIGHT)
                {
                    Terrain.MapData mapData = terrain.mapData[xval + yval * GAMESPACE_WIDTH];
					if(terrain.terraformLevels[xval + yval * GAMESPACE_WIDTH] != -1)
					{
						return false;
					}
					if(terrain.walls[xval + yval * GAMESPACE_WIDTH] > 0)
					{
						return false;
					}
                    if (mapData.height == refHeight)
					{
						continue;
					}
					else if(mapData.height == 500)
					{
						return false;
					}
					
					if(mapData.shape == 5 ||
					   mapData.shape == 6 ||
					   mapData.shape == 7 ||
					   mapData.shape == 8)
					{
                        return false;
					}
					
                    // vertex
                    if (mapData.shape == 1)
                    {
                        // Shape 1 is allowed only at the max-x, min-y corner; shape 2 at max-x,
                        // max-y; shape 3 at min-x, max-y; shape 4 at min-x, min-y.
                        if (xval != srcX+halfWidth || yval != srcY-halfHeight)
                        {
                            return false;
                        }
                    }
                    if (mapData.shape == 2)
                    {
                        if (xval != srcX+halfWidth || yval != srcY+halfHeight)
                        {
                            return false;
                        }
                    }
                    if (mapData.shape == 3)
                    {
                        if (xval != srcX-halfWidth || yval != srcY+halfHeight)
                        {
                            return false;
                        }
                    }
                    if (mapData.shape == 4)
                    {
                        if (xval != srcX-halfWidth || yval != srcY-halfHeight)
                        {
                            return false;
                        }
                    }
                    // A cell passes this last test if either its faux height or its raw height
                    // equals the centre's faux height.
                    if (mapData.GetFauxHeight() != refHeight && mapData.height != refHeight)
					{
						return false;
					}
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// Any positive count in the footprint blocks the position. Inside the ignored footprint, of
    /// the same size and centred on ignoreX/ignoreY, one is subtracted to discount the unit's own
    /// occupancy, and ignoreX -1 turns this off. Example: a 3×3 unit moved one cell right reads 0
    /// on the overlapping cells that hold 1.
    /// </summary>
    public bool IsSpaceOccupied(int srcWidth, int srcHeight, int srcX, int srcY, int ignoreX, int ignoreY)
    {
        int halfWidth = srcWidth / 2;
        int halfHeight = srcHeight / 2;
        for (int yval = srcY - halfHeight; yval <= srcY + halfHeight; yval++)
        {
            for (int xval = srcX - halfWidth; xval <= srcX + halfWidth; xval++)
            {
                if (xval >= 0 && yval >= 0 && xval < GAMESPACE_WIDTH && yval < GAMESPACE_HEIGHT)
                {
                    int currentlyOccupied = occupiedMap[xval + yval * GAMESPACE_WIDTH];
                    if (ignoreX != -1)
                    {
                        if (Mathf.Abs(xval - ignoreX) <= halfWidth && Mathf.Abs(yval - ignoreY) <= halfHeight)
                        {
                            currentlyOccupied--;
                        }
                    }
                    if (currentlyOccupied > 0)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True if any in-map footprint cell has AE coverage above zero.
    /// </summary>
    public bool IsSpaceInAE(int srcWidth, int srcHeight, int srcX, int srcY)
    {
        int halfWidth = srcWidth / 2;
        int halfHeight = srcHeight / 2;
        for (int yval = srcY - halfHeight; yval <= srcY + halfHeight; yval++)
        {
            for (int xval = srcX - halfWidth; xval <= srcX + halfWidth; xval++)
            {
                if (xval >= 0 && yval >= 0 && xval < GAMESPACE_WIDTH && yval < GAMESPACE_HEIGHT)
                {
                    int aeCoverage = aeMap[xval + yval * GAMESPACE_WIDTH];
                    if (aeCoverage > 0)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
	
	/// <summary>
	/// Inclusive test on centre distance. Two 3×3 boxes at x 10 and 12 overlap (|2| ≤ 1+1, and both
	/// cover column 11); at x 10 and 13 they do not.
	/// </summary>
	public bool BoxesOverlap(int srcWidth, int srcHeight, int srcX, int srcY,
			                 int targetWidth, int targetHeight, int targetX, int targetY)
	{
        int halfWidth = srcWidth / 2;
        int halfHeight = srcHeight / 2;
		int targetHalfWidth = targetWidth / 2;
		int targetHalfHeight = targetHeight / 2;
		
		bool ret = (Mathf.Abs(srcX-targetX) <= halfWidth + targetHalfWidth &&
				Mathf.Abs(srcY-targetY) <= halfHeight + targetHalfHeight);
		
		return ret;
	}
	
	/// <summary>
	/// Moves the camera, then clamps it with ensurePan.
	/// </summary>
	public void MoveMap(Vector3 position)
	{
		mainCamera.transform.localPosition = position;
		mainCamera.transform.position = ensurePan(mainCamera.transform.position,zoomLevel);
	}

	/// <summary>
	/// Edge scrolling works only in full screen, with the cursor on the outermost pixel.
	/// </summary>
	private bool BumpLeft()
	{
		return Screen.fullScreen && Input.mousePosition.x == 0;
	}
	
	private bool BumpRight()
	{
		return Screen.fullScreen && Input.mousePosition.x == Screen.width-1;
	}
	
	private bool BumpUp()
	{
		return Screen.fullScreen && Input.mousePosition.y == Screen.height-1;
	}
	
	private bool BumpDown()
	{
		return Screen.fullScreen && Input.mousePosition.y == 0;
	}
	
	/// <summary>
	/// Runs only after the initial terrain render. Command-center interaction goes first, then
	/// zoom, scrolling and toggles, then at most one key from the long else-if chain per frame. The
	/// first match in that chain wins, so pressing Screenshot while holding SingleStep skips that
	/// frame's step.
	/// </summary>
	private void HandleKeyMouseInput()
	{
		commandCenter.HandleInteraction();
		
		float t = Input.GetAxis("Mouse ScrollWheel");
		if(InputManager.middleScroll && t > 0 && !coverPanelVisible && zoomControl)
		{
			ZoomIn();
		}
		else if(InputManager.middleScroll && t < 0 && !coverPanelVisible && zoomControl)
		{
			ZoomOut();
		}
		
		// Scroll steps are at least 4 and scale with zoom: a setting of 2 at zoom 1.5 → 4 × 1.5 =
		// 6 world units per frame.
		int KB_MAP_ADJUST = InputManager.keyboardScrollValue;
		if(KB_MAP_ADJUST < 4)
		{
			KB_MAP_ADJUST = 4;
		}
		
		int BUMP_MAP_ADJUST = InputManager.bumpScrollValue;
		if(BUMP_MAP_ADJUST < 4)
		{
			BUMP_MAP_ADJUST = 4;
		}
		
		int scaledKeys = (int)(KB_MAP_ADJUST * zoomLevel);
        int scaledBumpKeys = (int)(BUMP_MAP_ADJUST * zoomLevel);
        
        if(InputManager.GetKeyDown("Mute"))
        {
            GameSettings.mute = !GameSettings.mute;
            GameSettings.Write();
            GeneralHandlers.SetMuteButton();
        }
        
		// Map Scrolling
		if(!alternateControlMode)
		{
	        if(InputManager.GetKey("MoveMapLeft") || BumpLeft())
	        {
	            mainCamera.transform.Translate(BumpLeft()?-scaledBumpKeys:-scaledKeys, 0, 0);
	            mainCamera.transform.position = ensurePan(mainCamera.transform.position,zoomLevel);
	        }
	        if(InputManager.GetKey("MoveMapRight") || BumpRight())
	        {
	            mainCamera.transform.Translate(BumpRight()?scaledBumpKeys:scaledKeys, 0, 0);
	            mainCamera.transform.position = ensurePan(mainCamera.transform.position,zoomLevel);
	        }
	        if(InputManager.GetKey("MoveMapUp") || BumpUp())
	        {
	            mainCamera.transform.Translate(0, BumpUp()?scaledBumpKeys:scaledKeys, 0);
	            mainCamera.transform.position = ensurePan(mainCamera.transform.position,zoomLevel);
	        }			
	        if(InputManager.GetKey("MoveMapDown") || BumpDown())
	        {
	            mainCamera.transform.Translate(0, BumpDown()?-scaledBumpKeys:-scaledKeys, 0);
	            mainCamera.transform.position = ensurePan(mainCamera.transform.position,zoomLevel);
	        }
		}
		
        // With DEV_KEYS_ENABLED these keys change the running game: they reset the clock or clear
        // creeper or anti-creeper, and further down they remove units near the cursor or spawn
        // units at the cursor cell.
        if(DEV_KEYS_ENABLED && Input.GetKey(";"))
		{
			updateCount = 0;
		}
		    
        if(DEV_KEYS_ENABLED && Input.GetKey("["))
        {
			creeperSimulation.ClearAllCreeper();
			creeperSimulation.Refresh();
		}
		else if(DEV_KEYS_ENABLED && Input.GetKey("]"))
		{
			creeperSimulation.ClearAllAntiCreeper();
			creeperSimulation.Refresh();
		}
		
        if(InputManager.GetKeyDown("MapInfo"))
        {
            Transform statsLoc = UberFind.Find("GeneralPanelAnchor","StatsDisplay").transform;
            if(statsLoc.localPosition.y < 0)
            {
                statsLoc.localPosition = new Vector3(statsLoc.localPosition.x,0,statsLoc.localPosition.z);
            }
            else
            {
                statsLoc.localPosition = new Vector3(statsLoc.localPosition.x,-10000,statsLoc.localPosition.z);
            }
        }
		
		if(!alternateControlMode && InputManager.GetKeyDown("SelectSimilar"))
		{
			commandCenter.SelectSimilar();
		}
        
		if(InputManager.GetKeyDown("Screenshot"))
        {
			TakeScreenShot(false);
        }
		else if(InputManager.GetKeyDown("MapScreenshot"))
		{
			TakeScreenShot(true);
		}
        else if(InputManager.GetKeyDown("IncreaseSpeed"))
        {
            // Speed is clamped to 1..4. An out-of-range value is written briefly before the clamp,
            // and each write refreshes the pause button.
            speedMultiplier++;
            if(speedMultiplier > 4)
            {
                speedMultiplier = 4;
            }
			
        }
        else if(InputManager.GetKeyDown("DecreaseSpeed"))
        {
            speedMultiplier--;
            if(speedMultiplier < 1)
            {
                speedMultiplier = 1;
            }
        }
		else if(InputManager.GetKeyDown("ZoomMapOut") && !alternateControlMode && zoomControl)
		{
			ZoomOut();
		}
		else if(InputManager.GetKeyDown("ZoomMapIn") && !alternateControlMode && zoomControl)
		{
			ZoomIn();
		}
		else if(InputManager.GetKey("SingleStep"))
		{
			// Holding the key steps once, waits 15 frames, then steps every frame until release.
			// Trace: frame 1 steps and sets the counter to 15, frames 2–16 count down, and frame
			// 17 onward steps each frame. Steps only take effect while paused.
			if(singleStepFireCounter<=0)
			{
				singleStepFireCount++;
				
				if(singleStepFireCount==1)
				{
					singleStepFireCounter=15;
				}
				else
				{
					singleStepFireCounter = 0;
				}
				
				if(paused)
				{
					singleStep = true;
				}
			}
			else if(singleStepFireCounter>0)
			{
				singleStepFireCounter--;
			}
		}
		else if(InputManager.GetKeyUp("SingleStep"))
		{
			singleStepFireCounter=0;
			singleStepFireCount=0;
		}
        else if(DEV_KEYS_ENABLED && Input.GetKeyDown(KeyCode.Backspace))
        {
			if(commandCenter.terraformCommandCenter.selectedUnits.Count==0)
			{
	            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
				GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
				foreach(GameObject unit in units)
				{
					UnitManager um = unit.GetComponent<UnitManager>();
		            float dx = um.transform.localPosition.x - p.x;
			        float dy = um.transform.localPosition.y - p.y;
					float dist = Mathf.Sqrt(dx*dx + dy*dy);
					// Removes units within half their footprint width, in world units, of the
					// cursor. Units where that is 5 or less use 12 instead.
					float distThreshold = um.unitGameSpaceWidth * CELL_SIZE / 2;
					if(distThreshold <= 5)
				    {
						distThreshold = CELL_SIZE + CELL_SIZE/2;
					}
					if(dist < distThreshold)
					{
						um.DestroyUnit(false,1f,true);
					}
					
				}
			}
        }
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("*"))
		{
			GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
			foreach(GameObject unit in units)
			{
				UnitManager um = unit.GetComponent<UnitManager>();
				if(um is EmitterManager || um is SporeTowerManager || um is AETowerManager)
				{
					um.DestroyUnit(false,1f,true);
				}
				
			}
		}
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("e"))
        {
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			commandCenter.CreateUnit("Emitter",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
        }
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("m"))
		{
			Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			commandCenter.CreateUnit("Totem",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
			
			BuildHandlers.UpdateBuildLabels();
		}
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown(KeyCode.Keypad1))
        {
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			GameObject go = commandCenter.CreateUnit("ResourcePack",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
			go.GetComponent<ResourcePackManager>().resourceType = ResourcePackManager.RESOURCE_TYPE.ENERGY;
        }
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown(KeyCode.Keypad2))
        {
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			GameObject go = commandCenter.CreateUnit("ResourcePack",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
			go.GetComponent<ResourcePackManager>().resourceType = ResourcePackManager.RESOURCE_TYPE.ORE;
        }
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown(KeyCode.Keypad3))
        {
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			GameObject go = commandCenter.CreateUnit("ResourcePack",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
			go.GetComponent<ResourcePackManager>().resourceType = ResourcePackManager.RESOURCE_TYPE.AETHER;
        }
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("f"))
		{
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			commandCenter.CreateUnit("AntiEmitter",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
		}
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("o"))
		{
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			commandCenter.CreateUnit("OreDeposit",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
		}
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("["))
		{
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			GameObject go = commandCenter.CreateUnit("ProspectorArtifact",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
			go.GetComponent<ProspectorArtifactManager>().artifactType = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE0;
		}
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("]"))
		{
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			GameObject go = commandCenter.CreateUnit("ProspectorArtifact",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
			go.GetComponent<ProspectorArtifactManager>().artifactType = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1;
		}
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("\\"))
		{
		}
		else if(DEV_KEYS_ENABLED && Input.GetKeyDown("."))
		{
            Vector3 p = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			GameObject go = commandCenter.CreateUnit("Runner",GetGameSpaceX(p.x),GetGameSpaceY(p.y),false);
		}
    }
	
	/// <summary>
	/// The slider runs 0..1 over notches 16..4; notch 8 → (16−8)/12 ≈ 0.667. functionName is
	/// cleared while the value is set, so setting it does not call the slider's change function.
	/// </summary>
	public void SetZoomSliderBasedOnNotch()
	{
		UISlider slider = UberFind.Find("UI Root (2D)","ZoomSlider").GetComponent<UISlider>();
		string ofn = slider.functionName;
		slider.functionName = null;
		slider.sliderValue = (16f-zoomNotch)/12f;
		slider.functionName = ofn;
	}
	
	public float GetZoomNotch()
	{
		return zoomNotch;
	}
	
	/// <summary>
	/// Zoom notch, kept in 4..16 by the notch paths, which set zoomLevel to notch / 8, i.e. 0.5..2.
	/// </summary>
	private float zoomNotch = 8;

	/// <summary>
	/// Zooms toward the cursor: the camera moves three quarters of the way to the cursor's world
	/// point. Example: camera x 400, cursor x 480 → 480 − 80/4 = 460, then clamped by ensurePan.
	/// </summary>
	private void ZoomIn()
	{
		if(zoomNotch > 4)
		{
			zoomNotch--;
			zoomLevel = zoomNotch/8f;

			Vector3 mousePosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			Vector3 newPosition = mousePosition - mainCamera.transform.position;
			newPosition /= 4;
			Vector3 target = ensurePan(mousePosition-newPosition,zoomLevel);
			mainCamera.gameObject.transform.position = target;
		}
		SetZoomSliderBasedOnNotch();
	}
	
	/// <summary>
	/// Zooms out around the current centre, clamped to the map.
	/// </summary>
	private void ZoomOut()
	{
		if(zoomNotch < 16)
		{
			zoomNotch++;
			zoomLevel = zoomNotch/8f;
			Vector3 target = ensurePan(mainCamera.transform.position,zoomLevel);
			mainCamera.gameObject.transform.position = target;
		}
		SetZoomSliderBasedOnNotch();
	}
	
	/// <summary>
	/// Clamps to notches 4..16, e.g. 20 → 16 (zoom 2).
	/// </summary>
	public void SetZoom(float z)
	{
		zoomNotch = z;
		if(zoomNotch < 4)
		{
			zoomNotch = 4;
		}
		if(zoomNotch > 16)
		{
			zoomNotch = 16;
		}
		
		zoomLevel = zoomNotch/8f;
		Vector3 target = ensurePan(mainCamera.transform.position,zoomLevel);
		mainCamera.gameObject.transform.position = target;
	}
	
	/// <summary>
	/// Fits the map height into the screen height minus both menus, rounding the resulting world
	/// height down to a multiple of 4. Example: screen 800, menus 136 each, map 800 units → 800/528
	/// ≈ 1.515 → 1212.1 → 1212 → zoom 1.515. It is tween-driven, so zoomLevel leaves the notch
	/// grid, and it is skipped while a zoom tween runs.
	/// </summary>
	private void ZoomIdeal()
	{
		int cellSize = 4;
		Debug.Log("Map Size: "+GAMESPACE_WIDTH+" "+GAMESPACE_HEIGHT);
        float idealAdjustment = 1/((float) (Screen.height-BOTTOM_MENU_HEIGHT-TOP_MENU_HEIGHT)/(float)(GAMESPACE_HEIGHT*CELL_SIZE));
		Debug.Log("ZoomIdeal: "+idealAdjustment);
		float newHeight = idealAdjustment * (GAMESPACE_HEIGHT*CELL_SIZE);
		Debug.Log("newHeight: "+newHeight);
		int cellRoundedHeight = ((int) (newHeight/cellSize))*cellSize;
		Debug.Log("cellRoundedHeight: "+cellRoundedHeight);
		idealAdjustment = ((float) cellRoundedHeight) / ((float) (GAMESPACE_HEIGHT*CELL_SIZE));
		
		Debug.Log("ZoomIdeal final s: "+idealAdjustment); 
		Debug.Log("ZoomIdeal final height: "+idealAdjustment * GAMESPACE_HEIGHT * CELL_SIZE);
		
        if(!IsTweenPlaying("zoom"))
        {
            panCameraIn(idealAdjustment);
            iTween.ValueTo(transform.gameObject,iTween.Hash("name","zoom","from",zoomLevel,"to",idealAdjustment,"time",.2,"onupdate","updateZoomCallback"));
        }
	}
	
	/// <summary>
	/// Tweens zoom to 2 over 0.2 s while panning the camera to a target clamped for that zoom.
	/// </summary>
	private void ZoomDouble()
	{
        if(!IsTweenPlaying("zoom"))
        {
            panCameraOut(2);
            iTween.ValueTo(transform.gameObject,iTween.Hash("name","zoom","from",zoomLevel,"to",2,"time",.2,"onupdate","updateZoomCallback"));
        }
        else
        {
            
        }
	}
	
	private void ZoomHalf()
	{
        if(!IsTweenPlaying("zoom"))
        {
            panCameraIn(.5f);
            iTween.ValueTo(transform.gameObject,iTween.Hash("name","zoom","from",zoomLevel,"to",.5,"time",.2,"onupdate","updateZoomCallback"));
        }
        else
        {
            
        }
	}
	
	void ZoomOne(bool down)
	{
        if(!IsTweenPlaying("zoom"))
        {
            if(down)
            {
                panCameraIn(1);
            }
            else
            {
                panCameraOut(1);
            }
            iTween.ValueTo(transform.gameObject,iTween.Hash("name","zoom","from",zoomLevel,"to",1,"time",.2,"onupdate","updateZoomCallback"));
        }
        else
        {
            
        }
	}

	/// <summary>
	/// Same three-quarters move toward the cursor as ZoomIn, but tweened and clamped for the target
	/// zoom.
	/// </summary>
	private void panCameraIn(float targetZoom)
	{
		Vector3 mousePosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
		Vector3 newPosition = mousePosition - mainCamera.transform.position;
		newPosition /= 4;
		Vector3 target = ensurePan(mousePosition-newPosition,targetZoom);
		iTween.MoveTo(mainCamera.gameObject,iTween.Hash("position",target,"time",0.2,"easetype",iTween.EaseType.linear));
	}
	
	private void panCameraOut(float targetZoom)
	{
		Vector3 target = ensurePan(mainCamera.transform.position,targetZoom);
		iTween.MoveTo(mainCamera.gameObject,iTween.Hash("position",target,"time",0.2,"easetype",iTween.EaseType.linear));
	}
	
	/// <summary>
	/// Clamps a camera centre for a zoom level. If the map fits between the menus it is centred;
	/// otherwise the view may extend past the map by the menu size on each side. Results are
	/// rounded down to even world units. Example: 1280×720 screen, zoom 1, 1200×800 map, target
	/// (0,0): bottom −360 &lt; −136 → y 224; left −640 &lt; −60 → x 580.
	/// </summary>
	private Vector3 ensurePan(Vector3 target, float targetZoom)
	{
		
		int screenWidth = Screen.width;
		int screenHeight = Screen.height;
		
		// An odd height is treated as one pixel shorter, matching CheckForResolutionChange.
		if(screenHeight % 2 != 0)
		{
			screenHeight--;
		}
		
		float screenWidthWO = screenWidth * targetZoom;
		float screenHeightWO = screenHeight * targetZoom;
		
		float mapPixelWidth = GAMESPACE_WIDTH * CELL_SIZE;
		float mapPixelHeight = GAMESPACE_HEIGHT * CELL_SIZE;
		
		float left = target.x - screenWidthWO/2;
		float right = target.x + screenWidthWO/2;
		float top = target.y + screenHeightWO/2;
		float bottom = target.y - screenHeightWO/2;
		
		float extraLimit = 0 * targetZoom;
		
		BOTTOM_MENU_HEIGHT = 136;
		TOP_MENU_HEIGHT = 136;
		LEFT_MENU_WIDTH = 60;
		RIGHT_MENU_WIDTH = 60;
		
		if(mapPixelHeight / targetZoom <= screenHeightWO / targetZoom - BOTTOM_MENU_HEIGHT - TOP_MENU_HEIGHT)
		{
			// allow extra space at top(bottom) if bottom menu(top menu) versions are shown
			target.y = (int)(mapPixelHeight/2)+0.1f - ((BOTTOM_MENU_HEIGHT/2)*targetZoom) + ((TOP_MENU_HEIGHT/2)*targetZoom);
		}
		else if(bottom < -extraLimit - BOTTOM_MENU_HEIGHT * targetZoom)
		{
			// allow extra space at top+bottom if bottom menu versions are shown
			target.y = (int)(-extraLimit - BOTTOM_MENU_HEIGHT * targetZoom + screenHeightWO/2) + 0.1f;
		}
		else if(top >= mapPixelHeight + TOP_MENU_HEIGHT * targetZoom + extraLimit)
		{
			// allow extra space at top+bottom if top menu versions are shown
			target.y = (int)(mapPixelHeight + TOP_MENU_HEIGHT * targetZoom + extraLimit - screenHeightWO/2) + 0.1f;
		}
		
		if(mapPixelWidth / targetZoom <= screenWidthWO / targetZoom - LEFT_MENU_WIDTH - RIGHT_MENU_WIDTH)
		{
			target.x = (int)(mapPixelWidth/2)+0.1f - ((LEFT_MENU_WIDTH/2)*targetZoom) + ((RIGHT_MENU_WIDTH/2)*targetZoom);
		}
		else if(left < -extraLimit - LEFT_MENU_WIDTH * targetZoom)
		{
			target.x = (int)(-extraLimit - LEFT_MENU_WIDTH * targetZoom + screenWidthWO/2) + 0.1f;
		}
		else if(right >= mapPixelWidth + RIGHT_MENU_WIDTH * targetZoom + extraLimit)
		{
			target.x = (int)(mapPixelWidth + RIGHT_MENU_WIDTH * targetZoom + extraLimit - screenWidthWO/2) + 0.1f;
		}

		// Snaps to even coordinates, e.g. 224.1 → 224 and 581 → 580.
		target.x = ((int)(target.x/2))*2;
		target.y = ((int)(target.y/2))*2;
		
		return target;
	}
	
	/// <summary>
	/// The new value reaches the renderers through the zoomLevel setter.
	/// </summary>
	public float nudgeX
	{
		get
		{
			return creeperSimulation.manualNudgeX;
		}
		set
		{
			creeperSimulation.manualNudgeX = value;
			zoomLevel = zoomLevel; // forces update
		}
	}
	public float nudgeY
	{
		get
		{
			return creeperSimulation.manualNudgeY;
		}
		set
		{
			creeperSimulation.manualNudgeY = value;
			zoomLevel = zoomLevel; // forces update
		}
	}
	
	/// <summary>
	/// Looks for an iTween component on this object with that name; the zoom tweens use the name
	/// "zoom".
	/// </summary>
	private bool IsTweenPlaying(string name)
	{
		Component[] iTweens = GetComponents(typeof(iTween));
		foreach(iTween tween in iTweens)
		{
			if(tween._name == name)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// iTween calls this on each tween frame with the interpolated zoom.
	/// </summary>
	private void updateZoomCallback(float zoom)
	{
		zoomLevel = zoom;
	}
	
	/// <summary>
	/// Full screen uses the desktop resolution and windowed mode uses the given size; the
	/// resolution changes only when it differs. The camera size is set again a frame later, after
	/// the new size applies, and the camera is clamped again a frame later in every case.
	/// </summary>
	public void SetFullScreen(bool fullScreen, int windowWidth, int windowHeight)
	{
	    if(fullScreen)
		{
			if(Screen.width != windowWidth || Screen.height != windowHeight || !Screen.fullScreen)
			{
				Screen.SetResolution(Screen.currentResolution.width,Screen.currentResolution.height,true);
				SetCameraSize(Screen.currentResolution.height);
				StartCoroutine(DelayedCameraSize());
			}
		}
		else
		{
			if(Screen.width != windowWidth || Screen.height != windowHeight || Screen.fullScreen)
			{
	            Screen.SetResolution(windowWidth, windowHeight, false);
				StartCoroutine(DelayedCameraSize());
	        }
		}
		StartCoroutine(DelayedEnsurePan());
	}

	public IEnumerator DelayedCameraSize()
	{
		yield return 0;
		SetCameraSize(Screen.height);
	}
	
	public IEnumerator DelayedEnsurePan()
	{
		yield return 0;
		mainCamera.transform.position = ensurePan(mainCamera.transform.position,zoomLevel);
		ShowScreenRes();
	}
	
	/// <summary>
	/// Half the screen height, by integer division, times zoom, so one world unit spans 1/zoom
	/// pixels; 720 at zoom 1 → 360.
	/// </summary>
	private void SetCameraSize(int screenHeight)
	{
		mainCamera.orthographicSize = (screenHeight/2)*_zoomLevel;
	}

	private void SetCameraSize()
	{
		SetCameraSize(Screen.height);
	}

	/// <summary>
	/// Either reads the current screen, or renders the whole map once into a map-sized texture, one
	/// world unit per pixel, with the camera centred on the map. It then restores the camera's
	/// position, size and aspect.
	/// </summary>
	public Texture2D GetScreenShotTexture(bool fullMap)
	{
		Texture2D newScreenshot;
		
		if(!fullMap)
		{
			int width = Screen.width;
			int height = Screen.height;
			
			newScreenshot = new Texture2D(width,height,TextureFormat.RGB24,false);
			newScreenshot.ReadPixels(new Rect(0,0,width,height),0,0);
			newScreenshot.Apply(); //apply pixels
		}
		else
		{		
			// preserve any original camera information so we can set it back later
			Vector3 cameraPosition = mainCamera.transform.position;
			float cameraSize = mainCamera.orthographicSize;
			float cameraAspect = mainCamera.aspect;
			
			// get rid of all creep lines from view
			GameEventWidgetLine[] lines = UnityEngine.Object.FindObjectsOfType<GameEventWidgetLine>();
			foreach(GameEventWidgetLine line in lines)
			{
				line.gameObject.SetActive(false);
			}
		
			mainCamera.transform.position = new Vector3(GAMESPACE_WIDTH*CELL_SIZE/2,GAMESPACE_HEIGHT*CELL_SIZE/2,cameraPosition.z);
			mainCamera.orthographicSize = GAMESPACE_HEIGHT*CELL_SIZE/2;
			
			RenderTexture renderTexture = new RenderTexture(GAMESPACE_WIDTH*CELL_SIZE,GAMESPACE_HEIGHT*CELL_SIZE,24);
			mainCamera.targetTexture = renderTexture;
			newScreenshot = new Texture2D(GAMESPACE_WIDTH*CELL_SIZE,GAMESPACE_HEIGHT*CELL_SIZE,TextureFormat.RGB24,false);
			mainCamera.Render();
			RenderTexture.active = renderTexture;
			newScreenshot.ReadPixels(new Rect(0,0,GAMESPACE_WIDTH*CELL_SIZE,GAMESPACE_HEIGHT*CELL_SIZE),0,0);
			mainCamera.targetTexture = null;
			RenderTexture.active = null;
			UnityEngine.Object.Destroy(renderTexture);
		
			// put lines back into view
			foreach(GameEventWidgetLine line in lines)
			{
				line.gameObject.SetActive(true);
			}
		
			mainCamera.transform.position = cameraPosition;
			mainCamera.orthographicSize = cameraSize;
			
			// put stuff back the way it was
			mainCamera.aspect = cameraAspect;
            mainCamera.ResetAspect();
		}
		
		return newScreenshot;
	}
	
	/// <summary>
	/// Encodes at quality 85 and writes to the file name from FileManager; the texture is destroyed
	/// right after encoding.
	/// </summary>
	private void TakeScreenShot(bool fullMap)
	{
		Texture2D newScreenshot = GetScreenShotTexture(fullMap);
	
		if(newScreenshot != null)
		{		
			JPGEncoder encoder = new JPGEncoder(newScreenshot, 85f);
			byte[] tb = encoder.GetBytes();
			
			UnityEngine.Object.DestroyImmediate(newScreenshot);
			
			if(tb!=null)
			{
				System.IO.File.WriteAllBytes(FileManager.GetScreenShotFileName(), tb);
			}
			else
			{
				Debug.Log("Null Screenshot data");
			}
		}		
	}
	
	/// <summary>
	/// Bilinear resize into a new texture. Each output pixel maps to source x = i × (source width /
	/// target width), and the right and top neighbours are clamped at the edge. Alpha is not
	/// carried over, since a Color built from three values is opaque. Example: 2→4 wide gives dx
	/// 0.5, so i 1 falls halfway between source pixels 0 and 1, and at i 3 x2 is clamped to 1.
	/// </summary>
	public static Texture2D ResizeTexture(Texture2D tex, int width, int height)
    {
		Texture2D texR = new Texture2D(width, height);
		// The source texture is copied before sampling; the copy is destroyed once sampled.
		Texture2D target = (Texture2D)Instantiate(tex, Vector3.zero, Quaternion.identity);

		float xacc, yacc, xxacc, yyacc, row1, row2, blue;
		int x1, x2, y1, y2;
		Color c11 = new Color();
		Color c12 = new Color();
		Color c21 = new Color();
		Color c22 = new Color();

		float dx = (float)target.width / (float)width;
		float dy = (float)target.height / (float)height;

		for(int i = 0; i < width; i++)
			for(int j = 0; j < height; j++){
				
				x1 = (int)Mathf.Floor(i * dx);  
				y1 = (int)Mathf.Floor(j * dy);
				x2 = x1+1; // no repeat
				y2 = y1+1;
				
				if(x2 >= target.width){
					x2 = x1;
				}
				
				if(y2 >= target.height){
					y2 = y1;
				}
				
				xacc = (float)i * dx - x1;
				yacc = (float)j * dy - y1;
				xxacc = 1 - xacc;
				yyacc = 1 - yacc;										
				
			    c11 = target.GetPixel(x1, y1);
			    c12 = target.GetPixel(x2, y1);
		
				c21 = target.GetPixel(x1, y2);
				c22 = target.GetPixel(x2, y2);
				
				// Bilinear blend per channel: the two rows are blended along x, then along y.
				row1 = xxacc * c11.b + xacc * c12.b;
				row2 = xxacc * c21.b + xacc * c22.b;
				blue = yyacc * row1 + yacc * row2;
				row1 = xxacc * c11.g + xacc * c12.g;
				row2 = xxacc * c21.g + xacc * c22.g;
				float green = yyacc * row1 + yacc * row2;
				row1 = xxacc * c11.r + xacc * c12.r;
				row2 = xxacc * c21.r + xacc * c22.r;
				float red = yyacc * row1 + yacc * row2;												
				
				texR.SetPixel(i, j, new Color(red,green,blue));  
			}

		texR.Apply();
		Destroy(target);
		return texR;
	}
	
	/// <summary>
	/// Updates the live packets in all three pools, skipping destroyed ones.
	/// </summary>
	private void PacketsUpdate()
	{
		PacketManager[] packets = packetPool.GetActiveManagers();
        foreach(PacketManager packet in packets)
        {
            if(!packet.destroyed)
            {
                packet.GameUpdate();
            }
        }
		
		packets = packetOrePool.GetActiveManagers();
        foreach(PacketManager packet in packets)
        {
            if(!packet.destroyed)
            {
                packet.GameUpdate();
            }
        }
		
		packets = packetACPool.GetActiveManagers();
        foreach(PacketManager packet in packets)
        {
            if(!packet.destroyed)
            {
                packet.GameUpdate();
            }
        }
	}
	
	/// <summary>
	/// Order within a step: network connections (command nodes first), per-node tally reset, supply
	/// drone links, command node updates, every other unit by ascending unitUID while collecting
	/// packet requests, clearing primary links, ammo objects, recomputed connections, the energy
	/// production snapshot, packet and AC dispatch, energy balancing, and finally command-node late
	/// updates.
	/// </summary>
	private void UnitsUpdate()
	{
		foreach(EnergyManager em in energyManagers)
		{
			if(em.baseUnit is CommandNodeManager)
			{
				em.UpdateConnectedUnits();
			}
		}
		foreach(EnergyManager em in energyManagers)
		{
			if(!(em.baseUnit is CommandNodeManager))
			{
				em.UpdateConnectedUnits();
			}
		}
        
		// Per-node production, use and deficit tallies restart at zero each step, before any unit
		// adds to them.
		foreach(CommandNodeManager cn in commandNodes)
		{
			cn.networkEnergyProduction = 0;
			cn.energyUse = 0;
			cn.stats_energyDeficit = 0;
			
			cn.stats_acDeficit = 0;
			cn.acUse = 0;
		}
		
		foreach(SupplyDroneManager sdm in supplyDrones)
		{
			sdm.UpdateConnectedUnits();
		}

		// update unit status and spawn packets
		List<UnitManager> packetRequesters = new List<UnitManager>();
		List<UnitManager> packetACRequesters = new List<UnitManager>();

		// process command nodes first, for energy availability reasons
		UnitManager[] ar = new UnitManager[commandNodes.Count];
		commandNodes.CopyTo(ar);
		
		for(int i=0;i<ar.Length;i++)
		{
			CommandNodeManager cn = ar[i] as CommandNodeManager;
			
			if(cn.GetComponent<Renderer>().enabled && cn.gameObject.active && !cn.destroyed)
			{
	            cn.GameUpdate();
			}
		}
	    
	    GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
	    // Sorting by unitUID gives a fixed update order from run to run. UIDs must be unique,
	    // because SortedList.Add throws on a duplicate key.
	    System.Collections.Generic.SortedList<int,UnitManager> sorted = new System.Collections.Generic.SortedList<int, UnitManager>();
	    foreach(GameObject go in units)
	    {
			UnitManager unit = go.GetComponent<UnitManager>();
			sorted.Add(unit.unitUID,unit);
		}
		foreach(var pair in sorted)
	    {
			UnitManager unit = pair.Value;
			if(unit != null && !(unit is CommandNodeManager))
			{
				// Units without a Renderer are updated, while units whose Renderer is disabled are
				// skipped.
				if(unit.GetComponent<Renderer>() == null || unit.GetComponent<Renderer>().enabled) 
				{
					if(unit.gameObject.active && !unit.destroyed && unit.initialized) 
					{
						unit.GameUpdate();
	                    
						if(unit.NeedsPacket()) 
						{
	                        packetRequesters.Add(unit);
						}
						
						if(unit.NeedsPacketAC()) 
						{
	                        packetACRequesters.Add(unit);
						}
					}
				}
			}
	    }
	    
	    // update BEFORE AMMO in case of miner tower + amtrac - refer to CarryAllLandingPadManager
	    foreach(var pair in sorted)
	    {
			UnitManager unit = pair.Value;
			if(unit != null && unit.gameObject.active && !unit.destroyed) 
			{
				unit.primaryCommandNode = null;
				unit.primarySupplyDrone = null;
			}
		}
	    
	    units = GameObject.FindGameObjectsWithTag("AmmoTag");
	    foreach(GameObject unit in units)
	    {
			UnitManager nextUnit = unit.GetComponent<UnitManager>();
			if(nextUnit != null && nextUnit.GetComponent<Renderer>().enabled)
			{
				if(unit.active && !nextUnit.destroyed)
				{
		            nextUnit.GameUpdate();
	            }
			}
	    }
	    
		// for circular dependency reasons, update these after ammo manager
		foreach(EnergyManager em in energyManagers)
		{
			em.UpdateConnectedUnits();
		}
		
		// The snapshot is taken after all units and ammo have updated this step.
		foreach(CommandNodeManager cn in commandNodes)
		{
			cn.lastNetworkEnergyProduction = cn.networkEnergyProduction;
		}
		
		foreach(SupplyDroneManager sdm in supplyDrones)
		{
			sdm.UpdateConnectedUnits();
		}
		
		// sorts packet requests and processes them FIFO, which also prioritizes
		// older order
		if(packetRequesters.Count > 0)
		{
			DispatchPackets(packetRequesters);
		}

		// same deal for AC stuff
		if(packetACRequesters.Count > 0)
		{
			DispatchPacketACs(packetACRequesters);
		}
		
		// routine to balance out excess overflow energy in command node -> storage unit relationship
		BalanceEnergy();
		
		foreach(CommandNodeManager cn in commandNodes)
		{
			cn.LateGameUpdate();
		}
	}
	
	/// <summary>
	/// Pushes overflow out of supply drone pads and into siphons, then evens out command nodes. A
	/// pad over its max keeps the max and splits the excess equally among its connected command
	/// nodes (e.g. 120 of 100 with two nodes → +10 each). With no nodes, the excess goes to
	/// BalanceRemainderEnergy.
	/// </summary>
	private void BalanceEnergy()
	{
		float carryOver;
		foreach(EnergyManager em in energyManagers)
		{
			if(em.baseUnit is SupplyDroneLandingPadManager)
			{
				if(em.energyStash > em.energyStashMax)
				{
					carryOver = em.energyStash - em.energyStashMax;
					em.energyStash = em.energyStashMax;
					
					if(em.connectedCommandNodes.Count > 0)
					{
						float share = carryOver/em.connectedCommandNodes.Count;
						foreach(CommandNodeManager cnm in em.connectedCommandNodes)
						{
							cnm.energyManager.energyStash += share;
						}
					}
					else
					{
						BalanceRemainderEnergy(em,carryOver);
					}
				}
			}
			// might have a siphon here
			else if(em.energyStash > 0 && em.connectedSiphons.Count > 0)
			{
				// Fills siphons in turn up to their last storage, skipping ones that are building,
				// disabled, at -1 or not holding energy; what is left stays in the stash. Example:
				// stash 50; siphon A 90/100 → 100 with 40 carried; siphon B at 10 → 50; stash 0.
				carryOver = em.energyStash;
				foreach(SiphonManager sm in em.connectedSiphons)
				{
					if(sm.isBuilding || !sm.enabled || sm.lastResourceStorage == -1  || 
					   sm.resourcePack.resourceType != ResourcePackManager.RESOURCE_TYPE.ENERGY)
					{
						continue;
					}
					sm.resourcePack.amt+=carryOver;
					if(sm.resourcePack.amt > sm.lastResourceStorage)
					{
						carryOver = sm.resourcePack.amt-sm.lastResourceStorage;
						sm.resourcePack.amt = sm.lastResourceStorage;
					}
					else
					{
						carryOver = 0;
					}
				}
				em.energyStash = carryOver;
			}
		}
		
		BalanceCNEnergy();
	}
	
	/// <summary>
	/// For each enabled command-node manager not yet balanced, every enabled command-node manager
	/// it connects to gets the group average. Overflow above a max passes to the next one, and any
	/// leftover goes to BalanceRemainderEnergy. Marking balanced stops the group from being redone.
	/// Example: 30 and 70 with max 40 → average 50 → 40 with 10 carried, then 60 → 40 with 20 left
	/// over.
	/// </summary>
	private void BalanceCNEnergy()
	{
		foreach(EnergyManager em in energyManagers)
		{
			bool fromCN = em.baseUnit is CommandNodeManager;
			float carryOver = 0;
			if(em.enabled && !em.balanced && fromCN)
			{
				float avg = 0;
				int count = 0;
				foreach(EnergyManager em2 in em.connectedEnergyManagers)
				{
					bool toCN = em2.baseUnit is CommandNodeManager;
					if(em2.enabled && toCN)
					{
						count++;
						avg += em2.energyStash;
					}
				}
				avg /= count;
				
				foreach(EnergyManager em2 in em.connectedEnergyManagers)
				{
					bool toCN = em2.baseUnit is CommandNodeManager;
					if(em2.enabled && toCN)
					{
						em2.energyStash = avg + carryOver;
						if(em2.energyStash > em2.energyStashMax)
						{
							carryOver = em2.energyStash - em2.energyStashMax;
							em2.energyStash = em2.energyStashMax;
						}
						else
						{
							carryOver = 0;
						}
						em2.balanced = true;
					}
				}
				
				if(carryOver > 0)
				{
					BalanceRemainderEnergy(em,carryOver);
				}
			}
		}
	}
	
	/// <summary>
	/// Spreads leftover energy in tiers: energy-mode pads below max, then finished enabled storage
	/// units, then supply drones that can take it. Each tier splits evenly and passes overflow
	/// along; if no recipient in a tier qualifies, the whole amount moves on to the next tier.
	/// </summary>
	private void BalanceRemainderEnergy(EnergyManager em, float carryOver)
	{
		if(em.enabled)
		{
			float split;
			
			// balance out remainder: supply drone pads
			if(carryOver > 0)
			{
				int useableLandingPads = 0;
				foreach(SupplyDroneLandingPadManager sdlpm in em.connectedSupplyDroneLandingPads)
				{
					if(sdlpm.enabled && sdlpm.energyManager.enabled && 
					   sdlpm.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY && 
					   sdlpm.energyManager.energyStash < sdlpm.energyManager.energyStashMax)
					{
						useableLandingPads++;
					}
				}				
				// Example: 30 over three pads → 10 each; a pad with room for only 4 ends full and
				// passes 6 on to the next pad.
				split = carryOver/useableLandingPads;
				float originalValue = carryOver;
				bool validPass = false;
				carryOver = 0;
				foreach(SupplyDroneLandingPadManager sdlpm in em.connectedSupplyDroneLandingPads)
				{
					if(!sdlpm.enabled || !sdlpm.energyManager.enabled || 
					   sdlpm.currentResourceType != SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY || 
					   sdlpm.energyManager.energyStash >= sdlpm.energyManager.energyStashMax)
					{
						continue;
					}
					
					validPass = true;
					
					sdlpm.energyManager.energyStash += split + carryOver;
					if(sdlpm.energyManager.energyStash > sdlpm.energyManager.energyStashMax)
					{
						carryOver = sdlpm.energyManager.energyStash - sdlpm.energyManager.energyStashMax;
						sdlpm.energyManager.energyStash = sdlpm.energyManager.energyStashMax;
					}
					else
					{
						carryOver = 0;
					}
				}
				
				if(!validPass)
				{
					carryOver = originalValue;
				}
			}
			
			// storage units
			if(carryOver > 0)
			{
				int useableSUs = 0;
				foreach(StorageManager sm in em.connectedStorageUnits)
				{
					if(!sm.isBuilding && sm.enabled)
					{
						useableSUs++;
					}
				}
				
				split = carryOver/useableSUs;
				float originalValue = carryOver;
				bool validPass = false;
				carryOver = 0;
				foreach(StorageManager sm in em.connectedStorageUnits)
				{
					if(sm.isBuilding || !sm.enabled)
					{
						continue;
					}
					
					validPass = true;
						
					sm.energyStash = split + carryOver;
					if(sm.energyStash > sm.energyStashMax)
					{
						carryOver = sm.energyStash - sm.energyStashMax;
						sm.energyStash = sm.energyStashMax;
					}
					else
					{
						carryOver = 0;
					}
				}
				
				if(!validPass)
				{
					carryOver = originalValue;
				}
			}
			
			// collectors
			if(carryOver > 0)
			{
				int useableCollectors = 0;
				foreach(SupplyDroneManager sdm in em.connectedSupplyDrones)
				{
	                if(sdm.landingPadManager.enabled && sdm.CanReceiveBalancedEnergy())
	                {
						useableCollectors++;
					}
				}
				
				split = carryOver/useableCollectors;
				float originalValue = carryOver;
				bool validPass = false;
				carryOver = 0;
				foreach(SupplyDroneManager sdm in em.connectedSupplyDrones)
				{
	                if(!sdm.enabled || !sdm.CanReceiveBalancedEnergy())
	                {
						continue;
					}
					
					validPass = true;
	                
	                sdm.ammo = split + carryOver;
	                if(sdm.ammo > sdm.lastAmmo)
					{
						carryOver = sdm.ammo - sdm.lastAmmo;
						sdm.ammo = sdm.lastAmmo;
					}
					else
					{
						carryOver = 0;
					}
				}
				
				if(!validPass)
				{
					carryOver = originalValue;
				}
			}
		}
	}
	
	/// <summary>
	/// Balancer that works per command node: it averages the stash across connected nodes, then
	/// cascades the leftover to pads (by ammo), storage units and supply drones (by MAX_AMMO).
	/// </summary>
	private void BalanceEnergyOld()
	{
		// FIRST: perform global averaging of energy levels
		foreach(CommandNodeManager cnm in commandNodes)
		{
			// this node's energy
			if(!cnm.energyManager.balanced)
			{
				float total = 0;
				// tabulate the total
				foreach(CommandNodeManager cnm2 in cnm.energyManager.connectedCommandNodes)
				{
					total += cnm2.energyManager.energyStash;
				}
				float split = total / cnm.energyManager.connectedCommandNodes.Count;
				float carryOver = 0;
				foreach(CommandNodeManager cnm2 in cnm.energyManager.connectedCommandNodes)
				{
					cnm2.energyManager.energyStash = split + carryOver;
					if(cnm2.energyManager.energyStash > cnm2.energyManager.energyStashMax)
					{
						carryOver = cnm2.energyManager.energyStash - cnm2.energyManager.energyStashMax;
						cnm2.energyManager.energyStash = cnm2.energyManager.energyStashMax;
					}
					else
					{
						carryOver = 0;
					}
					cnm2.energyManager.balanced = true;
				}
				
				// some energy may still be in carry over mode, balance it out amongst all non-full supply drone landing pads,
				// then storage units, then supply drones
				if(carryOver > 0)
				{
					int useableLandingPads = 0;
					foreach(SupplyDroneLandingPadManager sdlpm in cnm.energyManager.connectedSupplyDroneLandingPads)
					{
						if(sdlpm.enabled && sdlpm.currentResourceType == SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY && sdlpm.ammo < sdlpm.MAX_AMMO)
						{
							useableLandingPads++;
						}
					}
					
					split = carryOver/useableLandingPads;
					float originalValue = carryOver;
					bool validPass = false;
					carryOver = 0;
					foreach(SupplyDroneLandingPadManager sdlpm in cnm.energyManager.connectedSupplyDroneLandingPads)
					{
						if(!sdlpm.enabled || sdlpm.currentResourceType != SupplyDroneLandingPadManager.RESOURCE_TYPE.ENERGY || sdlpm.ammo >= sdlpm.MAX_AMMO)
						{
							continue;
						}
						
						validPass = true;
						
						sdlpm.ammo += split + carryOver;
						if(sdlpm.ammo > sdlpm.MAX_AMMO)
						{
							carryOver = sdlpm.ammo - sdlpm.MAX_AMMO;
							sdlpm.ammo = sdlpm.MAX_AMMO;
						}
						else
						{
							carryOver = 0;
						}
					}
					
					if(!validPass)
					{
						carryOver = originalValue;
					}
				}
				
				if(carryOver > 0)
				{
					int useableSUs = 0;
					foreach(StorageManager sm in cnm.energyManager.connectedStorageUnits)
					{
						if(!sm.isBuilding && sm.enabled)
						{
							useableSUs++;
						}
					}
					
					split = carryOver/useableSUs;
					float originalValue = carryOver;
					bool validPass = false;
					carryOver = 0;
					foreach(StorageManager sm in cnm.energyManager.connectedStorageUnits)
					{
						if(sm.isBuilding || !sm.enabled)
						{
							continue;
						}
						
						validPass = true;
							
						sm.energyStash = split + carryOver;
						if(sm.energyStash > sm.energyStashMax)
						{
							carryOver = sm.energyStash - sm.energyStashMax;
							sm.energyStash = sm.energyStashMax;
						}
						else
						{
							carryOver = 0;
						}
					}
					
					if(!validPass)
					{
						carryOver = originalValue;
					}
				}
				
				if(carryOver > 0)
				{
					int useableCollectors = 0;
					foreach(SupplyDroneManager sdm in cnm.energyManager.connectedSupplyDrones)
					{
		                if(sdm.landingPadManager.enabled && sdm.CanReceiveBalancedEnergy())
		                {
							useableCollectors++;
						}
					}
					
					split = carryOver/useableCollectors;
					float originalValue = carryOver;
					bool validPass = false;
					carryOver = 0;
					foreach(SupplyDroneManager sdm in cnm.energyManager.connectedSupplyDrones)
					{
		                if(!sdm.enabled || !sdm.CanReceiveBalancedEnergy())
		                {
							continue;
						}
						
						validPass = true;
		                
		                sdm.ammo = split + carryOver;
		                if(sdm.ammo > sdm.MAX_AMMO)
						{
							carryOver = sdm.ammo - sdm.MAX_AMMO;
							sdm.ammo = sdm.MAX_AMMO;
						}
						else
						{
							carryOver = 0;
						}
					}
					
					if(!validPass)
					{
						carryOver = originalValue;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Serves requests oldest first, breaking ties by lower unitUID, so the order is deterministic.
	/// A request a command node fails to serve adds to that node's energy deficit.
	/// </summary>
	private void DispatchPackets(List<UnitManager> packetRequesters)
	{
		packetRequesters.Sort(
				delegate(UnitManager um1, UnitManager um2)
				{
					int timeDifference = um1.packetRequestTime - um2.packetRequestTime;
					if(timeDifference==0)
					{
						return um1.unitUID - um2.unitUID;
					}
					return timeDifference;
				}
				);
		
		// process them in FIFO order
		foreach(UnitManager um in packetRequesters)
		{
			IPacketDispatcher dispatcher = GetDispatcherForPacket(um);
			if(dispatcher != null)
			{
				bool dispatched = dispatcher.DispatchPacket(um,um.packetRequestType);
				if(!dispatched && dispatcher is CommandNodeManager)
				{
					(dispatcher as CommandNodeManager).stats_energyDeficit++;
				}
			}
			else
			{
				// no dispatchers available, maybe all working / busy
			}
		}
	}
	
	/// <summary>
	/// Same ordering for AC requests; a refinery that fails adds to its base unit's AC deficit.
	/// </summary>
	private void DispatchPacketACs(List<UnitManager> packetACRequesters)
	{
		packetACRequesters.Sort(
				delegate(UnitManager um1, UnitManager um2)
				{
					int timeDifference = um1.packetACRequestTime - um2.packetACRequestTime;
					if(timeDifference==0)
					{
						return um1.unitUID - um2.unitUID;
					}
					return timeDifference;
				}
				);			
		
		foreach(UnitManager um in packetACRequesters)
		{
			IPacketACDispatcher dispatcher = GetDispatcherForPacketAC(um);
			if(dispatcher != null)
			{
				bool dispatched = dispatcher.DispatchPacketAC(um);
				if(!dispatched && dispatcher is ACRefineryManager)
				{
					(dispatcher as ACRefineryManager).baseUnit.stats_acDeficit++;
				}
			}
		}
	}
	
	/// <summary>
	/// Construction packets need the construction flag, ammo and operate packets need the ammo
	/// flag, and AC packets need the AC flag; any other type is never dispatched.
	/// </summary>
	public bool CanDispatchPacketType(CommandNodeManager cnm, PacketManager.PACKET_TYPE pt)
	{
		if(pt == PacketManager.PACKET_TYPE.CONSTRUCTION && cnm.dispatchConstructionPackets)
		{
			return true;
		}
		if((pt == PacketManager.PACKET_TYPE.AMMO || pt == PacketManager.PACKET_TYPE.OPERATE) && cnm.dispatchAmmoPackets)
		{
			return true;
		}
		if(pt == PacketManager.PACKET_TYPE.AC && cnm.dispatchACPackets)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Candidates are command nodes whose network contains the unit and that allow the packet type,
	/// plus energy-mode supply drones linked to it; a drone skips landing-pad requesters on its own
	/// pad's network. Exactly one node or one drone serves directly, and none returns null. Several
	/// nodes alone: under 1 total stash gives each a deficit and returns null, otherwise the
	/// nearest is found via PathFinder. Any other mix also uses PathFinder.
	/// </summary>
	private IPacketDispatcher GetDispatcherForPacket(UnitManager u)
	{
		int candidates = 0;
		int droneCandidates = 0;
		CommandNodeManager picked = null;
		SupplyDroneManager pickedDrone = null;
		if(commandNodes.Count > 0)
		{
			foreach(CommandNodeManager cn in commandNodes)
			{
				if(cn.energyManager.connectedUnits.Contains(u))
				{
					if(CanDispatchPacketType(cn,u.packetRequestType))
					{
						candidates++;
						picked = cn;
					}
				}
			}
		}
		if(supplyDrones.Count > 0)
		{
			foreach(SupplyDroneManager sd in supplyDrones)
			{
				if(sd.currentResourceType != SupplyDroneManager.RESOURCE_TYPE.ENERGY)
				{
					continue;
				}
				if(u is SupplyDroneLandingPadManager && sd.landingPadManager.energyManager.connectedUnits.Contains(u))
				{
					continue;
				}
				
				if(sd.connectedUnits.Contains(u))
				{
					droneCandidates++;
					pickedDrone = sd;
				}
			}
		}
		
		if(candidates == 1 && droneCandidates == 0)
		{
			return picked;
		}
		else if(candidates==0 && droneCandidates==0)
		{
			return null;
		}
		else if(candidates==0 && droneCandidates==1)
		{
			return pickedDrone;
		}
		else if(candidates>1 && droneCandidates==0)
		{
			// check to see if there's enough energy to handle
			// dispatch requests
			float total = 0;
			foreach(CommandNodeManager cn2 in commandNodes)
			{
				if(cn2.energyManager.connectedUnits.Contains(u))
				{
					if(CanDispatchPacketType(cn2,u.packetRequestType))
					{
						total += cn2.energyManager.energyStash;
					}
				}
			}
			if(total < 1)
			{
				foreach(CommandNodeManager cn2 in commandNodes)
				{
					if(cn2.energyManager.connectedUnits.Contains(u))
					{
						if(CanDispatchPacketType(cn2,u.packetRequestType))
						{
							cn2.stats_energyDeficit++;
						}
					}
				}
				return null;
			}
			else
			{
				return PathFinder.FindNearestPacketDispatcher(u,u.packetRequestType);
			}
		}
		else//(droneCandidates>0 && candidates>0)
		{
			return PathFinder.FindNearestPacketDispatcher(u,u.packetRequestType);
		}
	}
	
	/// <summary>
	/// Refineries count only when their base unit is enabled, its network contains the unit and it
	/// allows AC. With one refinery: if supply drones exist its distance is the bar to beat;
	/// otherwise it serves if it holds at least 1 AC, and if not, connected nodes record a deficit
	/// and null is returned. With several, the nearest holding at least 1 AC wins. Enabled drones
	/// able to supply AC then compete by path distance, and a zero distance is never accepted.
	/// </summary>
	private IPacketACDispatcher GetDispatcherForPacketAC(UnitManager u)
	{
		if(u == null)
		{
			return null;
		}
		IPacketACDispatcher dispatcher = null;
		float distance = System.Single.MaxValue;
		ACRefineryManager bestCandidate = null;
		float otherDistance;
		foreach(ACRefineryManager rm in refineries)
		{
			if(rm.baseUnit == null || !rm.baseUnit.enabled)
			{
				continue;
			}
			if(rm.baseUnit.energyManager.connectedUnits != null && 
			   rm.baseUnit.energyManager.connectedUnits.Contains(u) && 
			   CanDispatchPacketType(rm.baseUnit,PacketManager.PACKET_TYPE.AC))
			{
				if(refineries.Count == 1)
				{
					// if there are supply drones, use the nearest refinery
					if(supplyDrones.Count > 0)
					{
						distance = PathFinder.GetTravelPathDistance(PathFinder.GetTravelPath(u,rm.baseUnit));
						dispatcher = rm;
						bestCandidate = rm;
					}
					else if(rm.containedAC >= 1)
					{
						return rm;
					}
					else
					{
						foreach(CommandNodeManager cn in commandNodes)
						{
							if(cn.energyManager.connectedUnits.Contains(u) &&
							   CanDispatchPacketType(cn,PacketManager.PACKET_TYPE.AC))
							{
								cn.stats_acDeficit++;
							}
						}
						return null;
					}
					break;
				}
				else
				{
					if(rm.containedAC >= 1)
					{
						otherDistance = PathFinder.GetTravelPathDistance(
								PathFinder.GetTravelPath(u,rm.baseUnit));
						if(otherDistance!=0 && otherDistance < distance)
						{
							distance = otherDistance;
							dispatcher = rm;
							bestCandidate = rm;
						}
					}
					else
					{
						bestCandidate = rm;
					}
				}
			}
		}
		foreach(SupplyDroneManager sdpm in supplyDrones)
		{
			if(!sdpm.enabled)
			{
				continue;
			}
			if(!sdpm.landingPadManager.enabled)
			{
				continue;
			}
			if(!sdpm.CanSupplyPacketACs())
			{
				continue;
			}
			if(sdpm.landingPadManager == u)
			{
				continue;
			}
			if(u is SupplyDroneLandingPadManager && sdpm.landingPadManager.energyManager.connectedUnits.Contains(u))
			{
				continue;
			}
			
			if(sdpm.connectedUnits.Contains(u))
			{
				otherDistance = PathFinder.GetTravelPathDistance(PathFinder.GetTravelPath(u,sdpm));
				if(otherDistance!=0 && otherDistance < distance)
				{
					distance = otherDistance;
					dispatcher = sdpm;
				}
			}
		}
		
		if(distance < System.Single.MaxValue && dispatcher != null)
		{
			return dispatcher;
		}
		// When no dispatcher was found but a connected refinery existed, each command node linked
		// to the unit with AC dispatch records an AC deficit.
		if(bestCandidate!=null)
		{
			foreach(CommandNodeManager cn in commandNodes)
			{
				if(cn.energyManager.connectedUnits.Contains(u) && CanDispatchPacketType(cn,PacketManager.PACKET_TYPE.AC))
				{
					cn.stats_acDeficit++;
				}
			}
		}
		return null;
	}
	
	private void MistUpdate()
	{
		MistManager[] mists = mistPool.GetActiveManagers();
        foreach(MistManager mist in mists)
        {
			mist.GameUpdate();
        }
	}

    private void EffectsUpdate()
    {
        EffectManager.EffectsUpdate();
    }
	
	
    /// <summary>
    /// Cell of an object's local position, with y inverted as in GetGameSpaceY.
    /// </summary>
    public Vector2 GetGameSpaceCoords(GameObject go)
    {
        return new Vector2(GetGameSpaceX(go.transform.localPosition.x), GetGameSpaceY(go.transform.localPosition.y));
    }

	/// <summary>
	/// Cell centre in world units: x 0 → 4, x 10 → 84.
	/// </summary>
	public float GetWorldX(int gameSpaceX)
	{
		return ((gameSpaceX * CELL_SIZE)+CELL_SIZE/2);
	}
	
	/// <summary>
	/// Grid y grows downward while world y grows upward: with height 100, y 0 → 796 and y 99 → 4.
	/// </summary>
	public float GetWorldY(int gameSpaceY)
	{
		return ((GAMESPACE_HEIGHT-gameSpaceY-1)*CELL_SIZE) + CELL_SIZE/2;
	}
	
    /// <summary>
    /// Truncates toward zero, so world x 0 to 7.99 → cell 0.
    /// </summary>
    public int GetGameSpaceX(float worldX)
    {
        return (int)(worldX / CELL_SIZE);
    }

    /// <summary>
    /// Inverse of GetWorldY: with height 100, world y 796 → 100 − 99 − 1 = 0.
    /// </summary>
    public int GetGameSpaceY(float worldY)
    {
        return GAMESPACE_HEIGHT-((int)(worldY / CELL_SIZE))-1;
    }
	
	/// <summary>
	/// If either label is missing, the resulting exception is swallowed and nothing is shown.
	/// </summary>
	public void ShowScreenRes()
	{
		try
		{
			UILabel resLabel = GameObject.Find("ScreenRes").GetComponent<UILabel>();
			resLabel.text = Screen.width.ToString()+"x"+Screen.height.ToString();
			UILabel mapLabel = GameObject.Find("MapSize").GetComponent<UILabel>();
			mapLabel.text = "Map: "+GAMESPACE_WIDTH+"x"+GAMESPACE_HEIGHT;
		}
		catch (System.Exception)
		{
		
		}
	}
	
	/// <summary>
	/// Generates the map, copies its terrain data into the live terrain and refreshes it, then
	/// creates each placed unit through the command center with its map parameters. Finally it sets
	/// the unit build limits from the map settings.
	/// </summary>
	private void CreateProceduralGame(ProceduralMap map)
	{
		map.CreateMap();
		terrain.terrain = map.terrain;
		terrain.terrainTextures = map.terrainTextures;
		terrain.terrainBrightness = map.terrainBrightness;
		terrain.PostProcessTerrain();
		terrain.RefreshAllTerrain();
		
		digitalis.growthData = map.digitalisGrowth;
		
		if(map.inhibitors!=null)
		{
			foreach(GameMap.MapInhibitor mi in map.inhibitors)
			{
				GameObject go = instance.commandCenter.CreateUnit("Inhibitor",mi.gameSpaceX,mi.gameSpaceY,false);
				ProducerManager pm = go.GetComponent<ProducerManager>();
				pm.productionInterval = mi.productionInterval;
				pm.productionBaseAmt = mi.baseAmt;
				InhibitorManager im = go.GetComponent<InhibitorManager>();
				im.RANGE = mi.range;
			}
		}
		
		if(map.emitters!=null)
		{
			foreach(GameMap.MapEmitter me in map.emitters)
			{
				GameObject go = instance.commandCenter.CreateUnit("Emitter",me.gameSpaceX,me.gameSpaceY,false);
				ProducerManager pm = go.GetComponent<ProducerManager>();
				pm.productionInterval = me.productionInterval;
				pm.productionBaseAmt = me.baseAmt;
			}
		}
		
		if(map.runnerNests!=null)
		{
			foreach(GameMap.MapRunnerNest mrn in map.runnerNests)
			{
				GameObject go = instance.commandCenter.CreateUnit("RunnerNest",mrn.gameSpaceX,mrn.gameSpaceY,false);
				RunnerNestManager rnm = go.GetComponent<RunnerNestManager>();
				rnm.RUNNER_SPAWN_INTERVAL = mrn.spawnCount;
				rnm.MAX_RUNNER_POPULATION = mrn.runnerPopulation;
				rnm.RUNNER_MOVE_SPEED = mrn.runnerMoveSpeed;
				rnm.RUNNER_MAX_HEALTH = mrn.runnerHealth;
				rnm.RUNNER_CREEPER_PAYLOAD = mrn.runnerPayload;
			}
		}
		
		if(map.sporeTowers!=null)
		{
			foreach(GameMap.MapSporeTower mst in map.sporeTowers)
			{
				GameObject go = instance.commandCenter.CreateUnit("SporeTower",mst.gameSpaceX,mst.gameSpaceY,false);
				SporeTowerManager stm = go.GetComponent<SporeTowerManager>();
				stm.initialDelay = mst.initialDelay;
				stm.waveInterval = mst.waveInterval;
				stm.waveCount = mst.waveCount;
				stm.sporePayload = mst.sporePayload;
			}
		}
		
		if(map.airExclusionTowers!=null)
		{
			foreach(GameMap.MapAirExclusionTower maet in map.airExclusionTowers)
			{
				GameObject go = instance.commandCenter.CreateUnit("AETower",maet.gameSpaceX,maet.gameSpaceY,false);
				AETowerManager aetm = go.GetComponent<AETowerManager>();
				aetm.RANGE = maet.range;
			}
		}
		
		if(map.oreDeposits!=null)
		{
			foreach(GameMap.MapOreDeposit mod in map.oreDeposits)
			{
				GameObject go = instance.commandCenter.CreateUnit("OreDeposit",mod.gameSpaceX,mod.gameSpaceY,false);
				OreDepositManager odm = go.GetComponent<OreDepositManager>();
				odm.productionRate = mod.productionRate;
			}
		}
		
		if(map.totems!=null)
		{
			foreach(GameMap.MapTotem mt in map.totems)
			{
				GameObject go = instance.commandCenter.CreateUnit("Totem",mt.gameSpaceX,mt.gameSpaceY,false);
				TotemManager tm = go.GetComponent<TotemManager>();
			}
		}
		
		if(map.prospectorArtifacts!=null)
		{
			int pCount = 0;
			foreach(GameMap.MapProspectorArtifact mpa in map.prospectorArtifacts)
			{
				GameObject go = instance.commandCenter.CreateUnit("ProspectorArtifact",mpa.gameSpaceX,mpa.gameSpaceY,false);
				ProspectorArtifactManager pam = go.GetComponent<ProspectorArtifactManager>();
				// Each artifact GUID is the map GUID plus "-pam-" plus the artifact's index, e.g.
				// abc-pam-0, abc-pam-1.
				pam.GUID = GUID+"-pam-"+pCount;
				pam.artifactType = mpa.artifactType;
				pCount++;
			}
		}
		
		if(map.resourcePacks!=null)
		{
			foreach(GameMap.MapResourcePack mrp in map.resourcePacks)
			{
				GameObject go = instance.commandCenter.CreateUnit("ResourcePack",mrp.gameSpaceX,mrp.gameSpaceY,false);
				ResourcePackManager rpm = go.GetComponent<ResourcePackManager>();
				rpm.resourceType = mrp.resourceType;
				rpm.max_amt = mrp.amt;
				rpm.amt = mrp.amt;
			}
		}
		
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_COLLECTOR,map.settings.unitCollector);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_RELAY,map.settings.unitRelay);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_REACTOR,map.settings.unitReactor);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_SHIELD,map.settings.unitShield);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_OREMINE,map.settings.unitOreMine);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_SIPHON,map.settings.unitSiphon);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_TERP,map.settings.unitTerp);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_GUPPYPAD,map.settings.unitGuppy);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_PULSECANNON,map.settings.unitCannon);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_MORTAR,map.settings.unitMortar);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_STRAFERPAD,map.settings.unitStrafer);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_BOMBERPAD,map.settings.unitBomber);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_NULLIFIER,map.settings.unitNullifier);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_SPRAYER,map.settings.unitSprayer);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_BEAM,map.settings.unitBeam);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_SNIPER,map.settings.unitSniper);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_NUMEN,map.settings.unitForge);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_BERTHA,map.settings.unitBertha);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_THOR,map.settings.unitThor);
		UnitSettings.SetUnitLimit(UnitSettings.UNIT_COMMANDNODE,map.settings.unitCommandNode);		
	}
	
	/// <summary>
	/// The first quit request shows a confirmation and cancels the quit. Confirming sets ALLOWQUIT
	/// and quits again, which re-enters here to auto-save unless disabled, save an editor base file
	/// that was never written, cancel the normal quit and kill the process. With close confirmation
	/// off, it goes straight to saving.
	/// </summary>
	void OnApplicationQuit()
	{
		UnityEngine.Debug.Log("GameSpace.OnApplicationQuit");
		
		if(ALLOWQUIT || GameSettings.noCloseConfirmation)
		{
			if(!GameSettings.noAutoSave)
			{
				SaveMission("auto");
			}
			
			if(worldEditorDir!=null && SlotWriteTime(null)==null)
			{
				SaveMission(null);
			}
			
			// required to get the application to close altogether
			Application.CancelQuit();
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
		else
		{
			InfoPanel.ShowInfoMessage("Closing the Game.  Are you sure you want to exit? Game will be auto saved to the 'auto' slot.",-1,"Exit Game","CANCEL",ApplicationQuitCallback);
			Application.CancelQuit();
		}
	}
	
	/// <summary>
	/// Button 0, Exit Game, allows the quit and requests it again.
	/// </summary>
	private void ApplicationQuitCallback(int button)
	{
		if(button==0)
		{
			ALLOWQUIT = true;
			Application.Quit();
		}		
	}
}
