using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// The dial-map device of the main menu: a panel where a map code is typed. Dialing decodes the
/// code into the ProceduralMap.Settings it stands for (the inverse of Settings.GetEncoding) and
/// launches that map through GameSpace.DMDPrep. MainMenu.jumpIntoWorldMachine is set for the
/// trip, so leaving the map comes back to the menu with this panel open on the same code.
/// </summary>
public class WorldMachineManager : MonoBehaviour
{
	public GUISkin skin;
	public Texture background;
	[System.NonSerialized]
	public int WINDOW_WIDTH = 500;
	[System.NonSerialized]
	public int WINDOW_HEIGHT = 220;
	GUIStyle winStyle;
	string code = string.Empty;
	string message = string.Empty;
	bool launching;

	/// <summary>
	/// Opens the panel. After a return from a dialed map it holds that map's code.
	/// </summary>
	public void Show()
	{
		gameObject.active = true;
		launching = false;
		message = string.Empty;
		if (MainMenu.jumpIntoWorldMachineCode != null)
		{
			code = MainMenu.jumpIntoWorldMachineCode;
			MainMenu.jumpIntoWorldMachineCode = null;
			MainMenu.jumpIntoWorldMachinePlayMap = null;
		}
	}

	void OnGUI()
	{
		if (winStyle == null)
		{
			winStyle = new GUIStyle(skin.GetStyle("MyWindow"));
		}
		Rect windowRect = new Rect(Screen.width / 2 - WINDOW_WIDTH / 2, Screen.height / 2 - WINDOW_HEIGHT / 2, WINDOW_WIDTH, WINDOW_HEIGHT);
		GUIUtils.MyWindowWithImage(windowRect, DoWorldMachineWindow, "Dial Map Device", background, winStyle);
	}

	void DoWorldMachineWindow(int windowID)
	{
		GUILayout.Label("Map code:");
		code = GUILayout.TextField(code ?? string.Empty);
		if (launching)
		{
			GUILayout.Label("Dialing " + code + " ...");
			return;
		}
		if (message != string.Empty)
		{
			GUILayout.Label(message);
		}
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Dial"))
		{
			Dial();
		}
		if (GUILayout.Button("Return"))
		{
			gameObject.active = false;
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// A code that decodes to no settings only tells so; a good one starts the map.
	/// </summary>
	public void Dial()
	{
		string c = (code ?? string.Empty).Trim();
		ProceduralMap.Settings settings = DecodeSettings(c);
		if (settings == null)
		{
			message = "No map answers to code '" + c + "'.";
			return;
		}
		AudioController.Play("buttonClick");
		code = c;
		string guid = GetMapGUID(c);
		string dir = SaveGameManager.GetDMDDirectory(guid);
		Directory.CreateDirectory(dir);
		MainMenu.jumpIntoWorldMachine = true;
		SectorManager.ID = -1;
		if (SystemManager.instance != null)
		{
			SystemManager.instance.GUID = null;
		}
		GameSpace.DMDPrep(GameSpace.LOAD_TYPE.LOADFILEGAME, dir + guid + ".cw3", null, null, null, guid, settings, "DMD " + c);
		launching = true;
		StartCoroutine(LoadLevel("Game"));
	}

	/// <summary>
	/// The mission GUID of a dialed map: the hash of its code, so one code is one mission for the
	/// stats and its files.
	/// </summary>
	public static string GetMapGUID(string code)
	{
		return MD5.Hash(code);
	}

	/// <summary>
	/// The settings a code stands for, or null when it is no code GetEncoding can give.
	/// </summary>
	public static ProceduralMap.Settings DecodeSettings(string code)
	{
		int[] v = ParseNumbers(code);
		if (v == null || v.Length != 38 || (v[13] != 0 && v[13] != 1))
		{
			return null;
		}
		ProceduralMap.Settings s = new ProceduralMap.Settings();
		s.seed = v[0];
		s.width = v[1];
		s.height = v[2];
		s.theme = v[3];
		s.roughness = v[4];
		s.voidPercent = v[5];
		s.digitalisPercent = v[6];
		s.emitterCount = v[7];
		s.emitterAmt = v[8];
		s.emitterInterval = v[9];
		s.sporeTowerCount = v[10];
		s.runnerNestCount = v[11];
		s.aeTowerCount = v[12];
		s.inhibitor = v[13] == 1;
		s.oreDepositCount = v[14];
		s.resourcePackCount = v[15];
		s.totemCount = v[16];
		s.prospectorArtifactCount = v[17];
		s.unitCollector = v[18];
		s.unitRelay = v[19];
		s.unitReactor = v[20];
		s.unitShield = v[21];
		s.unitOreMine = v[22];
		s.unitSiphon = v[23];
		s.unitTerp = v[24];
		s.unitGuppy = v[25];
		s.unitCannon = v[26];
		s.unitMortar = v[27];
		s.unitStrafer = v[28];
		s.unitBomber = v[29];
		s.unitNullifier = v[30];
		s.unitSprayer = v[31];
		s.unitBeam = v[32];
		s.unitSniper = v[33];
		s.unitForge = v[34];
		s.unitBertha = v[35];
		s.unitThor = v[36];
		s.unitCommandNode = v[37];
		return s;
	}

	/// <summary>
	/// The numbers of a code: integers joined by '-', so a negative number shows as a doubled
	/// '-' ("5--1" is 5 and -1). Null when the text is not such a list.
	/// </summary>
	static int[] ParseNumbers(string code)
	{
		if (code == null)
		{
			return null;
		}
		System.Collections.Generic.List<int> numbers = new System.Collections.Generic.List<int>();
		int i = 0;
		while (true)
		{
			int start = i;
			if (i < code.Length && code[i] == '-')
			{
				i++;
			}
			int digits = i;
			while (i < code.Length && char.IsDigit(code[i]))
			{
				i++;
			}
			int n;
			if (i == digits || !int.TryParse(code.Substring(start, i - start), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out n))
			{
				return null;
			}
			numbers.Add(n);
			if (i == code.Length)
			{
				return numbers.ToArray();
			}
			if (code[i] != '-')
			{
				return null;
			}
			i++;
		}
	}

	IEnumerator LoadLevel(string level)
	{
		AudioController.StopAll(0.3f);
		yield return new WaitForSeconds(0.35f);
		Application.LoadLevel(level);
	}
}
