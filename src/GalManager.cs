using UnityEngine;

/// <summary>
/// The Gal scene's switch between the system view and the sector map, and its windows: the world
/// projects dialog (MySectorGUI), the conversation editor of the system's transmissions and the
/// editor of the planet chosen with Edit Planet.
/// </summary>
public class GalManager : MonoBehaviour
{
	public static GalManager instance;
	
	// Sector 999's own systems are saved only in edit mode.
	public static bool editMode = false;
	
	public GUISkin skin;
	public GameObject audioControllerRef;
	
	public GameObject systemView;
	public GameObject sectorView;
	public GameObject systemPanel;
	public GameObject sectorPanel;
	
	// Buttons shown only in the sectors they serve.
	public GameObject worldEditorButton;
	public GameObject resetCampaignButton;
	public GameObject replayPreludeButton;
	public UICheckbox orbitingPlanetsCheckbox;
	
	[System.NonSerialized]
	public bool showWorldEditorDialog = false;
	
	private MySectorGUI mySectorGUI;
	private MessageDialogManager conversationManager;
	
	private const int CONVERSATION_WINDOW_WIDTH = 500;
	private const int CONVERSATION_WINDOW_HEIGHT = 500;
	
	private GalObject editedGalObject;
	private const int PLANET_WINDOW_WIDTH = 400;
	private const int PLANET_WINDOW_HEIGHT = 120;
	
	void Awake()
	{
		instance = this;
		GameSettings.Read();
		if(!GameObject.Find("AudioController"))
		{
			GameObject ac = Instantiate(audioControllerRef) as GameObject;
			ac.name = "AudioController";
		}
		// The checkbox reports its state once it starts, so it starts with the setting.
		if(orbitingPlanetsCheckbox != null)
		{
			orbitingPlanetsCheckbox.startsChecked = GameSettings.orbitingPlanets;
		}
	}
	
	void Start()
	{
		NGUITools.SetActive(worldEditorButton, SectorManager.ID == 999);
		NGUITools.SetActive(resetCampaignButton, SectorManager.ID == 1);
		NGUITools.SetActive(replayPreludeButton, SectorManager.ID == 1);
		ShowSystem();
	}
	
	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}
	
	public void ShowSector()
	{
		SectorManager.instance.active = true;
		NGUITools.SetActive(systemView, false);
		NGUITools.SetActive(systemPanel, false);
		NGUITools.SetActive(sectorView, true);
		NGUITools.SetActive(sectorPanel, true);
	}
	
	public void ShowSystem()
	{
		SectorManager.instance.active = false;
		NGUITools.SetActive(sectorView, false);
		NGUITools.SetActive(sectorPanel, false);
		NGUITools.SetActive(systemView, true);
		NGUITools.SetActive(systemPanel, true);
		if(Camera.main != null)
		{
			Camera.main.transform.position = new Vector3(systemView.transform.position.x, systemView.transform.position.y, Camera.main.transform.position.z);
		}
	}
	
	/// <summary>
	/// Opens the conversation editor on the scene's message dialog, which holds the current
	/// system's transmissions.
	/// </summary>
	public void SetMessageDialogManagerReference()
	{
		conversationManager = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
	}
	
	public void ClearSelectedGalObjects()
	{
		foreach(GalObject go in SystemManager.instance.galObjects)
		{
			go.editSelected = false;
		}
	}
	
	void Update()
	{
		if(showWorldEditorDialog && Input.GetKeyDown(KeyCode.Escape))
		{
			showWorldEditorDialog = false;
		}
	}
	
	void OnGUI()
	{
		if(showWorldEditorDialog)
		{
			if(mySectorGUI == null)
			{
				mySectorGUI = new MySectorGUI();
			}
			mySectorGUI.OnGUI();
		}
		if(conversationManager != null)
		{
			GUIUtils.MyWindow(new Rect(Screen.width / 2 - CONVERSATION_WINDOW_WIDTH / 2, Screen.height / 2 - CONVERSATION_WINDOW_HEIGHT / 2, CONVERSATION_WINDOW_WIDTH, CONVERSATION_WINDOW_HEIGHT), DoConversationWindow, "Conversation", skin.GetStyle("MyWindow"));
		}
		editedGalObject = SystemManager.instance != null ? SystemManager.instance.galObjects.Find(go => go.editSelected) : null;
		if(editedGalObject != null)
		{
			GUIUtils.MyWindow(new Rect(Screen.width / 2 - PLANET_WINDOW_WIDTH / 2, Screen.height / 2 - PLANET_WINDOW_HEIGHT / 2, PLANET_WINDOW_WIDTH, PLANET_WINDOW_HEIGHT), DoPlanetWindow, "Planet", skin.GetStyle("MyWindow"));
		}
	}
	
	/// <summary>
	/// The planet's title and its mission's GUID, shown in the system view as they change and
	/// saved with the system on Close.
	/// </summary>
	private void DoPlanetWindow(int windowID)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Title", GUILayout.Width(100));
		string title = GUILayout.TextField(editedGalObject.title ?? string.Empty);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Mission GUID", GUILayout.Width(100));
		string guid = GUILayout.TextField(editedGalObject.guid ?? string.Empty);
		GUILayout.EndHorizontal();
		if(title != (editedGalObject.title ?? string.Empty) || guid != (editedGalObject.guid ?? string.Empty))
		{
			editedGalObject.title = title;
			editedGalObject.guid = guid;
			editedGalObject.GetComponent<UILabel>().text = title;
			if(editedGalObject == SystemManager.instance.currentGalObject)
			{
				SystemManager.instance.SelectGalObject(editedGalObject);
			}
		}
		if(GUILayout.Button("Close"))
		{
			editedGalObject.editSelected = false;
			SaveGameManager.SaveSystem();
		}
	}
	
	private void DoConversationWindow(int windowID)
	{
		if(conversationManager.ShowEditGUI(CONVERSATION_WINDOW_WIDTH, CONVERSATION_WINDOW_HEIGHT))
		{
			conversationManager = null;
			SaveGameManager.SaveSystem();
		}
	}
}
