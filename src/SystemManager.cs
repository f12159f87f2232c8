using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// The star system the ship is at in the Gal scene: its planets, each holding one mission, the
/// planet the ship orbits (currentGalObject), the system's archived transmissions, and the
/// launch of the selected planet's mission into the Game scene. The system file written by
/// SaveGameManager.SaveSystem holds the whole system (the ship's planet, the planets as edited)
/// and is read back over the sector's definition.
/// </summary>
public class SystemManager : MonoBehaviour
{
	// Artifact GUIDs of the story sector's shield keys.
	public const string Tempus_ShieldKey = "shieldkey_tempus";
	public const string Telos_ShieldKey = "shieldkey_telos";
	public const string FarYork_ShieldKey = "shieldkey_faryork";
	public const string Jojo_ShieldKey = "shieldkey_jojo";
	public const string Ormos_ShieldKey = "shieldkey_ormos";
	public const string Seedet1_ShieldKey = "shieldkey_seedet1";
	public const string Seedet2_ShieldKey = "shieldkey_seedet2";
	public const string Flick_ShieldKey = "shieldkey_flick";
	public const string Lemal1_ShieldKey = "shieldkey_lemal1";
	public const string Lemal2_ShieldKey = "shieldkey_lemal2";
	public const string Lemal3_ShieldKey = "shieldkey_lemal3";
	public const string Choix_ShieldKey = "shieldkey_choix";
	public const string Ruine_ShieldKey = "shieldkey_ruine";
	public const string Defi_ShieldKey = "shieldkey_defi";
	public const string Mistet_ShieldKey = "shieldkey_mistet";
	public const string Crosslaw_ShieldKey = "shieldkey_crosslaw";
	public const string Otrav_ShieldKey = "shieldkey_otrav";
	public const string Meso_ShieldKey = "shieldkey_meso";
	public const string Krig_ShieldKey = "shieldkey_krig";
	
	public static SystemManager instance;
	
	// The GUID of the current system; it names the system's folder under the sector's.
	public string GUID;
	public string systemName;
	
	public List<GalObject> galObjects = new List<GalObject>();
	public GalObject currentGalObject;
	public GalShip ship;
	
	[System.NonSerialized]
	public bool showScores = false;
	private bool scoresRequested = false;
	
	public Transform planetsRoot;
	public UILabel systemNameLabel;
	public UILabel missionTitleLabel;
	public UILabel missionStatusLabel;
	
	void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		if(SectorManager.instance != null)
		{
			EnterSystem(SectorManager.instance.currentStar);
		}
		// The ship warps in, unless the scene is entered back from a mission.
		if(!SectorManager.suppressWarp && ship != null)
		{
			ship.WarpIn();
		}
		SectorManager.suppressWarp = false;
	}
	
	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}
	
	private MessageDialogManager GetMessageDialog()
	{
		GameObject go = UberFind.Find("UI Root (2D)", "MessageDialog");
		return go != null ? go.GetComponent<MessageDialogManager>() : null;
	}
	
	/// <summary>
	/// Builds the system from its definition in the sector, then puts back what the system's
	/// file keeps.
	/// </summary>
	public void EnterSystem(string guid)
	{
		GUID = guid;
		ClearGalObjects();
		MessageDialogManager mdm = GetMessageDialog();
		if(mdm != null)
		{
			mdm.ClearMessages();
		}
		SectorManager.StarSystem s = SectorManager.instance.GetSystem(guid);
		if(s == null)
		{
			return;
		}
		ReadSystemNode(s.def);
		
		if(SaveGameManager.SystemDataExists())
		{
			try
			{
				SaveGameManager.LoadSystem();
			}
			catch(System.Exception e)
			{
				Debug.Log(e.ToString());
			}
		}
		if(currentGalObject == null && galObjects.Count > 0)
		{
			SelectGalObject(galObjects[0]);
		}
		
		if(systemNameLabel != null)
		{
			systemNameLabel.text = systemName;
		}
	}
	
	public GalObject GetGalObject(string guid)
	{
		foreach(GalObject go in galObjects)
		{
			if(go.guid == guid)
			{
				return go;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Puts the ship at the planet and shows the planet's mission: its title and whether it is
	/// complete (time and score), in progress (a save slot exists) or not played.
	/// </summary>
	public void SelectGalObject(GalObject go)
	{
		currentGalObject = go;
		showScores = false;
		scoresRequested = false;
		NGUITools.SetActive(UberFind.Find("UI Root (2D)", "LoadHUD"), false);
		if(missionTitleLabel != null)
		{
			missionTitleLabel.text = go.title;
		}
		if(missionStatusLabel != null)
		{
			MissionStats.MissionData data = MissionStats.GetData(go.guid);
			if(MissionStats.IsMissionComplete(go.guid))
			{
				missionStatusLabel.text = "Complete: " + GameSpace.GetTimeStringNoFrac(data.completionTime / 30f) + " / " + data.score;
			}
			else if(SaveGameManager.SaveGameExists(GetMissionBaseName(go)))
			{
				missionStatusLabel.text = "In Progress";
			}
			else
			{
				missionStatusLabel.text = "Not Played";
			}
		}
	}
	
	/// <summary>
	/// The mission file of a planet: its GUID with .cw3, in the system's folder.
	/// </summary>
	public string GetMissionFile(GalObject go)
	{
		return GetMissionBaseName(go) + ".cw3";
	}
	
	private string GetMissionBaseName(GalObject go)
	{
		return FileManager.GetDataDir() + "/" + SaveGameManager.GetSystemDirectory() + go.guid;
	}
	
	/// <summary>
	/// With a save slot of the mission on disk the load panel opens with the slots' times;
	/// otherwise the mission starts at once.
	/// </summary>
	public void StartMission()
	{
		if(currentGalObject == null)
		{
			return;
		}
		string baseName = GetMissionBaseName(currentGalObject);
		if(SaveGameManager.SaveGameExists(baseName))
		{
			ColonialSpaceManager.SetSlotLabels(baseName);
			NGUITools.SetActive(UberFind.Find("UI Root (2D)", "LoadHUD"), true);
		}
		else
		{
			LaunchMission(null);
		}
	}
	
	/// <summary>
	/// Loads the Game scene with the current planet's mission. slot picks the save slot file
	/// (base-slot.cw3); GameSpace falls back to the base file when that slot is absent, so an
	/// empty slot restarts the mission. A mission with no file is generated from its GUID. When
	/// the planet's mission opens an inhibited system, that system is passed on to be freed on
	/// victory.
	/// </summary>
	public void LaunchMission(string slot)
	{
		if(currentGalObject == null)
		{
			return;
		}
		string missionFile = GetMissionFile(currentGalObject);
		Directory.CreateDirectory(Path.GetDirectoryName(missionFile));
		
		string systemGUIDToUninhibit = null;
		if(currentGalObject.uninhibit != null && currentGalObject.uninhibit != string.Empty && InhibitedManager.IsInhibited(currentGalObject.uninhibit))
		{
			systemGUIDToUninhibit = currentGalObject.uninhibit;
		}
		
		SaveGameManager.SaveSector();
		SaveGameManager.SaveSystem();
		
		GameSpace.ProceduralPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, missionFile, slot, systemGUIDToUninhibit, null, currentGalObject.guid, currentGalObject.title);
		Application.LoadLevel("Game");
	}
	
	void OnGUI()
	{
		if(!showScores || currentGalObject == null)
		{
			return;
		}
		ScoreViewerManager svm = GetComponent<ScoreViewerManager>();
		if(!scoresRequested)
		{
			scoresRequested = true;
			svm.RetrieveScores(currentGalObject.guid);
		}
		GUIUtils.MyWindow(new Rect(Screen.width / 2 - 210, Screen.height / 2 - 250, 420, 500), DoScoresWindow, "Scores: " + currentGalObject.title, GalManager.instance.skin.GetStyle("MyWindow"));
	}
	
	private void DoScoresWindow(int windowID)
	{
		GetComponent<ScoreViewerManager>().DoEmbeddedScoreWindow(400);
		if(GUILayout.Button("Close"))
		{
			showScores = false;
			scoresRequested = false;
		}
	}
	
	private void ClearGalObjects()
	{
		foreach(GalObject go in galObjects)
		{
			DestroyImmediate(go.gameObject);
		}
		galObjects.Clear();
		currentGalObject = null;
	}
	
	/// <summary>
	/// Reads a System node: name, planets and transmissions (each only when the node has it) and
	/// the ship's planet.
	/// </summary>
	private void ReadSystemNode(XmlNode node)
	{
		if(XMLHelper.NodeExists(node, "name"))
		{
			systemName = XMLHelper.ReadStringNode(node, "name");
		}
		if(XMLHelper.NodeExists(node, "Planets"))
		{
			ClearGalObjects();
			foreach(XmlNode p in node.SelectNodes("Planets/Planet"))
			{
				GameObject planetObject = new GameObject("Planet " + XMLHelper.ReadStringNode(p, "guid"));
				if(planetsRoot != null)
				{
					planetObject.transform.parent = planetsRoot;
				}
				BoxCollider bc = planetObject.AddComponent<BoxCollider>();
				bc.size = new Vector3(16, 16, 1);
				planetObject.AddComponent<UILabel>().text = XMLHelper.ReadStringNode(p, "name");
				GalObject go = planetObject.AddComponent<GalObject>();
				go.guid = XMLHelper.ReadStringNode(p, "guid");
				go.title = XMLHelper.ReadStringNode(p, "name");
				go.orbitRadius = (float)XMLHelper.ReadDoubleNode(p, "orbit");
				go.orbitAngle = (float)XMLHelper.ReadDoubleNode(p, "angle");
				go.orbitSpeed = (float)XMLHelper.ReadDoubleNode(p, "speed");
				go.uninhibit = XMLHelper.ReadStringNode(p, "uninhibit");
				go.PlaceOnOrbit();
				galObjects.Add(go);
			}
		}
		if(XMLHelper.NodeExists(node, "Messages"))
		{
			MessageDialogManager mdm = GetMessageDialog();
			if(mdm != null)
			{
				mdm.ReadXML(node.SelectSingleNode("Messages"));
			}
		}
		if(XMLHelper.NodeExists(node, "GalShip"))
		{
			GalObject cgo = GetGalObject(XMLHelper.ReadStringNode(node.SelectSingleNode("GalShip"), "cgo"));
			if(cgo != null)
			{
				SelectGalObject(cgo);
			}
		}
	}
	
	public XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "System");
	}
	
	/// <summary>
	/// Writes the whole system: GUID, name, the ship's planet, the planets and the transmissions.
	/// </summary>
	public void WriteXML(XmlDocument doc)
	{
		XmlElement root = GetXMLRoot(doc);
		XMLHelper.WriteNode(root, "guid", GUID);
		XMLHelper.WriteNode(root, "name", systemName);
		XmlElement shipNode = XMLHelper.WriteNode(root, "GalShip");
		XMLHelper.WriteNode(shipNode, "cgo", currentGalObject != null ? currentGalObject.guid : null);
		XmlElement planets = XMLHelper.WriteNode(root, "Planets");
		foreach(GalObject go in galObjects)
		{
			XmlElement p = XMLHelper.WriteNode(planets, "Planet");
			XMLHelper.WriteNode(p, "guid", go.guid);
			XMLHelper.WriteNode(p, "name", go.title);
			XMLHelper.WriteNode(p, "orbit", go.orbitRadius);
			XMLHelper.WriteNode(p, "angle", go.orbitAngle);
			XMLHelper.WriteNode(p, "speed", go.orbitSpeed);
			if(go.uninhibit != null)
			{
				XMLHelper.WriteNode(p, "uninhibit", go.uninhibit);
			}
		}
		MessageDialogManager mdm = GetMessageDialog();
		if(mdm != null)
		{
			mdm.WriteXML(root);
		}
		if(SectorManager.instance != null)
		{
			SectorManager.instance.SetSystemDefinition(GUID, root);
		}
	}
	
	public void ReadXML(XmlDocument doc)
	{
		ReadSystemNode(doc.SelectSingleNode("/System"));
	}
}

/// <summary>
/// A planet of the system view; it orbits the system's star when the orbiting planets setting
/// is on, and a click puts the ship there.
/// </summary>
public class GalObject : MonoBehaviour
{
	public string guid;
	public string title;
	public float orbitRadius;
	public float orbitAngle;
	// degrees per second
	public float orbitSpeed;
	// The system the planet's mission frees when won, if any.
	public string uninhibit;
	public bool editSelected;
	
	public void PlaceOnOrbit()
	{
		float a = orbitAngle * Mathf.Deg2Rad;
		transform.localPosition = new Vector3(Mathf.Cos(a) * orbitRadius, Mathf.Sin(a) * orbitRadius, 0);
	}
	
	void Update()
	{
		if(GameSettings.orbitingPlanets)
		{
			orbitAngle = (orbitAngle + orbitSpeed * Time.deltaTime) % 360f;
			PlaceOnOrbit();
		}
	}
	
	public void OnClick()
	{
		SystemManager.instance.SelectGalObject(this);
	}
}

/// <summary>
/// The player's ship: it stays at the planet it orbits and warps between the sector's systems.
/// </summary>
public class GalShip : MonoBehaviour
{
	// seconds from the system's star to the planet
	public const float WARP_TIME = 1f;
	
	private bool warping = false;
	private float warpElapsed;
	
	/// <summary>
	/// The ship comes in from the system's star to its planet.
	/// </summary>
	public void WarpIn()
	{
		warping = true;
		warpElapsed = 0;
	}
	
	void LateUpdate()
	{
		SystemManager sm = SystemManager.instance;
		if(sm == null || sm.currentGalObject == null)
		{
			return;
		}
		Vector3 target = sm.currentGalObject.transform.position + new Vector3(0, 12, 0);
		if(warping)
		{
			warpElapsed += Time.deltaTime;
			float t = Mathf.Clamp01(warpElapsed / WARP_TIME);
			Vector3 star = sm.planetsRoot != null ? sm.planetsRoot.position : sm.transform.position;
			transform.position = Vector3.Lerp(star, target, t);
			if(t >= 1f)
			{
				warping = false;
			}
		}
		else
		{
			transform.position = target;
		}
	}
	
	/// <summary>
	/// Saves the system being left, moves the sector's current star to the target, saves the
	/// sector, enters the target system and warps in.
	/// </summary>
	public void WarpToSystem(string guid)
	{
		SaveGameManager.SaveSystem();
		SectorManager.instance.currentStar = guid;
		SaveGameManager.SaveSector();
		SystemManager.instance.EnterSystem(guid);
		WarpIn();
	}
}
