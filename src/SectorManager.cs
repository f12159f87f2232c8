using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The sector map of the Gal scene: the sector's star systems (read from the built-in data file
/// "Sector&lt;ID&gt;" in Resources), which one the ship is at ("cs"), and the star objects drawn
/// while the sector view shows. The sector file written by SaveGameManager.SaveSector holds the
/// whole sector; for the built-in sectors only its current star is read back, for sector 999
/// (the player's own, saved only in edit mode) all of it.
/// </summary>
public class SectorManager : MonoBehaviour
{
	/// <summary>
	/// One star system of the sector, as the data file lists it. def is its System node, which
	/// SystemManager reads when the ship enters the system.
	/// </summary>
	public class StarSystem
	{
		public string guid;
		public string name;
		public Vector2 position;
		public bool inhibitedAtStart;
		public XmlNode def;
	}
	
	/// <summary>
	/// A star of the sector map with its system's name; a click warps the ship there.
	/// </summary>
	public class Star : MonoBehaviour
	{
		public string guid;
		
		void Update()
		{
			SectorManager sm = SectorManager.instance;
			string text = sm.GetSystem(guid).name;
			if(guid == sm.currentStar)
			{
				text += " (ship)";
			}
			else if(!sm.CanWarpTo(guid))
			{
				text += " (inhibited)";
			}
			GetComponent<UILabel>().text = text;
		}
		
		public void OnClick()
		{
			SectorManager.instance.StarClicked(guid);
		}
	}
	
	// Which sector the Gal scene opens: 1 story, 5 credits, 100 prospector zone, 200 tormented
	// space, 500 alpha, 999 the player's own, 0 the play sector (never saved), -1 none.
	public static int ID = -1;
	public static SectorManager instance;
	
	// Set when a mission is left, so the next Gal scene starts without the warp-in.
	public static bool suppressWarp = false;
	
	// True while the sector map shows (GalManager.ShowSector / ShowSystem).
	public bool active;
	
	public string sectorName;
	public string currentStar;
	public List<StarSystem> systems = new List<StarSystem>();
	
	public Transform starsRoot;
	
	private Vector3 scrollFrom;
	private Vector3 scrollTo;
	private float scrollTime;
	private float scrollElapsed;
	private bool scrolling;
	
	void Awake()
	{
		instance = this;
		
		TextAsset asset = Resources.Load("Sector" + ID) as TextAsset;
		if(asset != null)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(asset.text);
			ReadXML(doc);
		}
		
		if(SaveGameManager.SectorDataExists())
		{
			if(ID == 999)
			{
				SaveGameManager.LoadSector();
			}
			else
			{
				string cs = SaveGameManager.GetSectorCurrentStar();
				if(cs != null && GetSystem(cs) != null)
				{
					currentStar = cs;
				}
			}
		}
		else
		{
			// A sector entered for the first time starts with the systems its data marks as
			// inhibited; saving it at once keeps that from being done again.
			foreach(StarSystem s in systems)
			{
				if(s.inhibitedAtStart)
				{
					InhibitedManager.SetInhibited(s.guid, true);
				}
			}
			if(currentStar == null && systems.Count > 0)
			{
				currentStar = systems[0].guid;
			}
			SaveGameManager.SaveSector();
		}
		
		if(currentStar == null && systems.Count > 0)
		{
			currentStar = systems[0].guid;
		}
		
		CreateStars();
	}
	
	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}
	
	void Update()
	{
		if(scrolling)
		{
			scrollElapsed += Time.deltaTime;
			float t = scrollTime > 0 ? Mathf.Clamp01(scrollElapsed / scrollTime) : 1f;
			Camera.main.transform.position = Vector3.Lerp(scrollFrom, scrollTo, t);
			if(t >= 1f)
			{
				scrolling = false;
			}
		}
	}
	
	public StarSystem GetSystem(string guid)
	{
		foreach(StarSystem s in systems)
		{
			if(s.guid == guid)
			{
				return s;
			}
		}
		return null;
	}
	
	private void CreateStars()
	{
		if(starsRoot == null)
		{
			return;
		}
		for(int i = starsRoot.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(starsRoot.GetChild(i).gameObject);
		}
		foreach(StarSystem s in systems)
		{
			GameObject go = new GameObject("Star " + s.guid);
			go.transform.parent = starsRoot;
			go.transform.localPosition = new Vector3(s.position.x, s.position.y, 0);
			BoxCollider bc = go.AddComponent<BoxCollider>();
			bc.size = new Vector3(20, 20, 1);
			go.AddComponent<UILabel>();
			go.AddComponent<Star>().guid = s.guid;
		}
	}
	
	/// <summary>
	/// Moves the main camera over the current star in the given number of seconds.
	/// </summary>
	public void ScrollToCurrentStar(float time)
	{
		StarSystem s = GetSystem(currentStar);
		if(s == null || Camera.main == null)
		{
			return;
		}
		Vector3 starPos = starsRoot != null ? starsRoot.TransformPoint(new Vector3(s.position.x, s.position.y, 0)) : new Vector3(s.position.x, s.position.y, 0);
		scrollFrom = Camera.main.transform.position;
		scrollTo = new Vector3(starPos.x, starPos.y, scrollFrom.z);
		scrollTime = time;
		scrollElapsed = 0;
		scrolling = true;
	}
	
	/// <summary>
	/// A system can be warped to unless it is inhibited; the current one is always open.
	/// </summary>
	public bool CanWarpTo(string guid)
	{
		return guid == currentStar || !InhibitedManager.IsInhibited(guid);
	}
	
	public void StarClicked(string guid)
	{
		if(guid == currentStar)
		{
			GalManager.instance.ShowSystem();
			return;
		}
		StarSystem s = GetSystem(guid);
		if(s == null)
		{
			return;
		}
		if(!CanWarpTo(guid))
		{
			SystemMessage.Show("Warp to " + s.name + " is inhibited.");
			return;
		}
		SystemManager.instance.ship.WarpToSystem(guid);
		GalManager.instance.ShowSystem();
	}
	
	public XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "Sector");
	}
	
	public void WriteXML(XmlDocument doc)
	{
		XmlElement root = GetXMLRoot(doc);
		XMLHelper.WriteNode(root, "name", sectorName);
		XMLHelper.WriteNode(root, "cs", currentStar);
		XmlElement systemsNode = XMLHelper.WriteNode(root, "Systems");
		foreach(StarSystem s in systems)
		{
			systemsNode.AppendChild(doc.ImportNode(s.def, true));
		}
	}
	
	/// <summary>
	/// Reads a sector document: the current star, and the systems when the document lists them.
	/// </summary>
	public void ReadXML(XmlDocument doc)
	{
		XmlNode root = doc.SelectSingleNode("/Sector");
		if(XMLHelper.NodeExists(root, "name"))
		{
			sectorName = XMLHelper.ReadStringNode(root, "name");
		}
		XmlNodeList systemNodes = root.SelectNodes("Systems/System");
		if(systemNodes.Count > 0)
		{
			systems.Clear();
			foreach(XmlNode node in systemNodes)
			{
				StarSystem s = new StarSystem();
				s.guid = XMLHelper.ReadStringNode(node, "guid");
				s.name = XMLHelper.ReadStringNode(node, "name");
				s.position = new Vector2((float)XMLHelper.ReadDoubleNode(node, "x"), (float)XMLHelper.ReadDoubleNode(node, "y"));
				s.inhibitedAtStart = XMLHelper.ReadBoolNode(node, "inhibited");
				s.def = node;
				systems.Add(s);
			}
		}
		string cs = XMLHelper.ReadStringNode(root, "cs");
		if(cs != null && cs != string.Empty)
		{
			currentStar = cs;
		}
	}
	
	/// <summary>
	/// Keeps the definition of the current system in step with what SystemManager holds, so a
	/// saved sector 999 carries the player's edits.
	/// </summary>
	public void SetSystemDefinition(string guid, XmlNode def)
	{
		StarSystem s = GetSystem(guid);
		if(s != null)
		{
			s.def = def;
		}
	}
}
