/*
 * Each OnGUI call stores the current selection and opens one centered window chosen by the edit
 * mode; every window builds its rows with GUILayout and ends with CloseRow, which switches the
 * mode back to TERRAIN so the next call draws nothing. scrollPos and message are shared by all
 * windows, and fieldTexts keeps typed text per field so a half-typed entry survives from one GUI
 * pass to the next. A file pick records its target in pendingImageSlot or pendingCharacter before
 * the browser opens, and OpenCustomImageFile or FileWindowCustomImageClosed clears both. The unit
 * window reads and writes the members listed by GetEditableMembers through reflection, and
 * re-deploys a script tower whose size or footprint changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The IMGUI windows of the map editor's tabs, drawn for TerraformCommandCenter.editMode:
/// UNIT edits the selected units' settings (the values the editor copies when it clones a
/// unit) and their scripts; UNIT_SETTINGS the unit limits; SCRIPTS lists, creates, deletes and
/// compiles the map's scripts; CUSTOM_IMAGES and CUSTOM_CHARACTERS load images through the file
/// browser; CONVERSATION_EDITOR is the conversation's editor. The sounds and tech tabs have
/// nothing to edit and show an empty window. showingGUI is true while a window is up, so the
/// editor's buttons ignore clicks through it.
/// </summary>
public class EditMapGUI
{
	/// <summary>
	/// Window centers a rect of this size. Scroll views subtract a fixed amount from WINDOW_HEIGHT
	/// to leave room for the rows around them, e.g. 480 - 90 = 390 pixels in the unit limits
	/// window.
	/// </summary>
	public const int WINDOW_WIDTH = 520;
	public const int WINDOW_HEIGHT = 480;
	
	/// <summary>
	/// Set at the start of OnGUI and cleared only when no window is drawn: unit mode with nothing
	/// selected, or any mode without a case.
	/// </summary>
	public bool showingGUI = false;
	
	/// <summary>
	/// Which of the selected units the unit window shows; a new selection starts at 0.
	/// </summary>
	public int unitCount = 0;
	
	/// <summary>
	/// Replaced by reference on every OnGUI call; DoUnitWindow indexes it with unitCount.
	/// </summary>
	private List<UnitManager> selectedUnits = new List<UnitManager>();
	/// <summary>
	/// One offset for every window, so switching tabs keeps the previous tab's scroll position.
	/// </summary>
	private Vector2 scrollPos = Vector2.zero;
	private string newScriptName = string.Empty;
	/// <summary>
	/// Status line of the last action, shown by the scripts, images and characters windows alike,
	/// so a message from one tab can show in another.
	/// </summary>
	private string message = string.Empty;
	
	/// <summary>
	/// What the file being picked is for: a custom image slot, or a character portrait (-1 when
	/// no pick is pending).
	/// </summary>
	private int pendingImageSlot = -1;
	/// <summary>
	/// Both are set together when a pick starts, one to its target and the other to -1, so at most
	/// one is non-negative.
	/// </summary>
	private int pendingCharacter = -1;
	
	/// <summary>
	/// Text being typed into a field, by field, until it parses as the field's type.
	/// </summary>
	private Dictionary<string,string> fieldTexts = new Dictionary<string,string>();
	
	/// <summary>
	/// The rows of the unit limits window in this order, 20 kinds.
	/// </summary>
	private static readonly string[] UNIT_LIMITS = new string[] {
		UnitSettings.UNIT_COLLECTOR, UnitSettings.UNIT_RELAY, UnitSettings.UNIT_REACTOR, UnitSettings.UNIT_SHIELD,
		UnitSettings.UNIT_OREMINE, UnitSettings.UNIT_SIPHON, UnitSettings.UNIT_TERP, UnitSettings.UNIT_GUPPYPAD,
		UnitSettings.UNIT_PULSECANNON, UnitSettings.UNIT_MORTAR, UnitSettings.UNIT_STRAFERPAD, UnitSettings.UNIT_BOMBERPAD,
		UnitSettings.UNIT_NULLIFIER, UnitSettings.UNIT_SPRAYER, UnitSettings.UNIT_BEAM, UnitSettings.UNIT_SNIPER,
		UnitSettings.UNIT_NUMEN, UnitSettings.UNIT_BERTHA, UnitSettings.UNIT_THOR, UnitSettings.UNIT_COMMANDNODE
	};
	
	private TerraformCommandCenter terraformCommandCenter
	{
		get
		{
			return GameSpace.instance.commandCenter.terraformCommandCenter;
		}
	}
	
	public void OnGUI(List<UnitManager> selectedUnits)
	{
		this.selectedUnits = selectedUnits;
		// showingGUI is set before the switch so that every case drawing a window leaves it true.
		TerraformCommandCenter.EDIT_MODE mode = terraformCommandCenter.editMode;
		showingGUI = true;
		switch(mode)
		{
		case TerraformCommandCenter.EDIT_MODE.UNIT:
			// With no selection the unit window is skipped and clicks reach the editor again.
			if(selectedUnits.Count == 0)
			{
				showingGUI = false;
				return;
			}
			Window("Unit", DoUnitWindow);
			break;
		case TerraformCommandCenter.EDIT_MODE.UNIT_SETTINGS:
			Window("Unit Settings", DoUnitSettingsWindow);
			break;
		case TerraformCommandCenter.EDIT_MODE.SCRIPTS:
			Window("Scripts", DoScriptsWindow);
			break;
		case TerraformCommandCenter.EDIT_MODE.CUSTOM_IMAGES:
			Window("Custom Images", DoCustomImagesWindow);
			break;
		case TerraformCommandCenter.EDIT_MODE.CUSTOM_CHARACTERS:
			Window("Custom Characters", DoCustomCharactersWindow);
			break;
		case TerraformCommandCenter.EDIT_MODE.CONVERSATION_EDITOR:
			Window("Conversation", DoConversationWindow);
			break;
		case TerraformCommandCenter.EDIT_MODE.CUSTOM_SOUNDS:
			Window("Custom Sounds", DoEmptyWindow);
			break;
		case TerraformCommandCenter.EDIT_MODE.TECH_SETTINGS:
			Window("Tech Settings", DoEmptyWindow);
			break;
		default:
			showingGUI = false;
			break;
		}
	}
	
	private void Window(string title, GUI.WindowFunction func)
	{
		// Integer division centers the window, e.g. a 1280-wide screen gives x = 640 - 260 = 380.
		Rect rect = new Rect(Screen.width / 2 - WINDOW_WIDTH / 2, Screen.height / 2 - WINDOW_HEIGHT / 2, WINDOW_WIDTH, WINDOW_HEIGHT);
		GUIUtils.MyWindow(rect, func, title, GameSpace.instance.skin.GetStyle("MyWindow"));
	}
	
	/// <summary>
	/// Every window closes the same way: back to the terrain tab.
	/// </summary>
	private void CloseRow()
	{
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Close"))
		{
			// TERRAIN has no case in OnGUI, so from the next call on no window is drawn and
			// showingGUI is false.
			terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.TERRAIN;
		}
		GUILayout.EndHorizontal();
	}
	
	private void DoEmptyWindow(int windowID)
	{
		CloseRow();
	}
	
	private void DoConversationWindow(int windowID)
	{
		// The dialog is looked up on every draw; a true return from ShowEditGUI is taken as
		// closing the editor.
		MessageDialogManager mdm = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
		if(mdm.ShowEditGUI(WINDOW_WIDTH, WINDOW_HEIGHT))
		{
			terraformCommandCenter.editMode = TerraformCommandCenter.EDIT_MODE.TERRAIN;
		}
	}
	
	// ---------------------------------------------------------------- unit limits
	
	/// <summary>
	/// One field per unit kind: the most that may be built, -1 for no limit, 0 to forbid it.
	/// </summary>
	private void DoUnitSettingsWindow(int windowID)
	{
		GUILayout.Label("Unit limits: -1 for no limit, 0 to forbid the unit.");
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Height(WINDOW_HEIGHT - 90));
		foreach(string unit in UNIT_LIMITS)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(unit, GUILayout.Width(200));
			int limit = UnitSettings.GetUnitLimit(unit);
			int newLimit;
			// Nothing is written until the text parses and differs from the stored limit, so
			// redrawing an unchanged field costs nothing.
			if(IntField("limit:" + unit, limit, out newLimit) && newLimit != limit)
			{
				// Values below -1 are stored as -1 (no limit), e.g. -5 becomes -1; the build
				// labels are refreshed after each change.
				UnitSettings.SetUnitLimit(unit, newLimit < -1 ? -1 : newLimit);
				BuildHandlers.UpdateBuildLabels();
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		CloseRow();
	}
	
	/// <summary>
	/// A text field for an integer; returns true with the value once the text parses.
	/// </summary>
	private bool IntField(string key, int current, out int value)
	{
		string text;
		// Stored text wins over current, so once a field has been drawn it shows what was typed,
		// not later changes to the value.
		if(!fieldTexts.TryGetValue(key, out text))
		{
			text = current.ToString();
		}
		text = GUILayout.TextField(text, GUILayout.Width(80));
		fieldTexts[key] = text;
		// Text such as "12a" fails to parse: the method returns false and the caller writes
		// nothing, but the text stays in the field.
		return int.TryParse(text, out value);
	}
	
	// ---------------------------------------------------------------- scripts
	
	private void DoScriptsWindow(int windowID)
	{
		string dir = GameSpace.GetWorldEditorDir();
		GUILayout.Label("Scripts in " + FileManager.GetScriptsDir(dir));
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Height(WINDOW_HEIGHT - 170));
		// The clicked script is remembered and deleted only after the listing has been drawn.
		string deleteScript = null;
		foreach(string file in FileManager.GetScripts(dir))
		{
			string name = Path.GetFileName(file);
			CrplCompiler.CachedCompile cc;
			// The cache is keyed by file name; a missing entry leaves cc null, shown as not
			// compiled.
			GameSpace.instance.compileCache.TryGetValue(name, out cc);
			GUILayout.BeginHorizontal();
			GUILayout.Label(name + (cc == null ? "  (not compiled)" : cc.ok ? "  OK" : "  ERRORS"), GUILayout.Width(WINDOW_WIDTH - 100));
			if(GUILayout.Button("Delete"))
			{
				deleteScript = file;
			}
			GUILayout.EndHorizontal();
			if(cc != null)
			{
				foreach(string error in cc.errors)
				{
					GUILayout.Label("   " + error);
				}
			}
		}
		GUILayout.EndScrollView();
		if(deleteScript != null)
		{
			message = FileManager.DeleteScript(deleteScript) ? "Deleted " + Path.GetFileName(deleteScript) : "Could not delete " + Path.GetFileName(deleteScript);
		}
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("New script:", GUILayout.Width(90));
		newScriptName = GUILayout.TextField(newScriptName, GUILayout.Width(200));
		if(GUILayout.Button("Create"))
		{
			CreateScript();
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Compile All"))
		{
			int failed = GameSpace.instance.scriptManager.CompileAllScripts();
			message = failed == 0 ? "All scripts compiled." : failed + " script(s) did not compile.";
		}
		GUILayout.EndHorizontal();
		GUILayout.Label(message);
		CloseRow();
	}
	
	/// <summary>
	/// A script needs a plain file name; ".crpl" is added when it has no extension. An existing
	/// script is not overwritten.
	/// </summary>
	private void CreateScript()
	{
		string name = newScriptName.Trim();
		// An empty or blank name, or one with a character not allowed in file names, is refused
		// before any file work.
		if(name == string.Empty || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
		{
			message = "Not a valid script name.";
			return;
		}
		// Only a name without any dot gets the extension, e.g. "foo" becomes "foo.crpl" while
		// "foo.txt" is kept.
		if(!name.Contains("."))
		{
			name += ".crpl";
		}
		string dir = GameSpace.GetWorldEditorDir();
		// The name is appended directly to GetScriptsDir's result, so that path has to end with a
		// separator for this check to find the file.
		if(File.Exists(FileManager.GetScriptsDir(dir) + name))
		{
			message = name + " already exists.";
			return;
		}
		if(FileManager.CreateScript(dir, name, "# " + name + "\n"))
		{
			message = "Created " + name;
			// The name field is cleared only on success, so a failed name can be corrected.
			newScriptName = string.Empty;
		}
		else
		{
			message = "Could not create " + name;
		}
	}
	
	// ---------------------------------------------------------------- images
	
	private void OpenFileBrowser()
	{
		UniFileBrowser.use.SetPath(GameSpace.GetWorldEditorDir());
		// The browser starts in the world editor folder with the handlers for a chosen file and
		// for the window closing.
		UniFileBrowser.use.OpenFileWindow(CustomImagesHandlers.OpenFile);
		UniFileBrowser.use.SendWindowCloseMessage(CustomImagesHandlers.FileWindowClosed);
	}
	
	private void DoCustomImagesWindow(int windowID)
	{
		CustomImages customImages = GameSpace.instance.customImages;
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Height(WINDOW_HEIGHT - 85));
		for(int slot = 0; slot < CustomImages.IMAGE_COUNT; slot++)
		{
			Texture2D image = customImages.GetImage(slot);
			GUILayout.BeginHorizontal();
			GUILayout.Label("Custom" + slot, GUILayout.Width(90));
			if(image != null)
			{
				GUILayout.Box(image, GUILayout.Width(32), GUILayout.Height(32));
				GUILayout.Label(image.width + "x" + image.height, GUILayout.Width(80));
			}
			if(GUILayout.Button("Load Custom" + slot))
			{
				pendingImageSlot = slot;
				// Clearing the character target makes OpenCustomImageFile load into this image
				// slot.
				pendingCharacter = -1;
				OpenFileBrowser();
			}
			if(image != null && GUILayout.Button("Clear Custom" + slot))
			{
				// SetImage with null destroys the slot's texture and empties it.
				customImages.SetImage(slot, null);
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		GUILayout.Label(message);
		CloseRow();
	}
	
	private void DoCustomCharactersWindow(int windowID)
	{
		CustomCharacters characters = GameSpace.instance.customCharacters;
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Height(WINDOW_HEIGHT - 85));
		for(int c = 0; c < CustomCharacters.CHARACTER_COUNT; c++)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Character " + c, GUILayout.Width(90));
			string name = characters.GetCharacterName(c);
			// A slot without a custom name shows an empty field; the name is set only when the
			// text changes, and SetCharacterName turns empty text back into null, restoring the
			// built-in name.
			string newName = GUILayout.TextField(name == null ? string.Empty : name, GUILayout.Width(160));
			if(newName != (name == null ? string.Empty : name))
			{
				characters.SetCharacterName(c, newName);
			}
			Texture2D image = characters.GetCharacterImage(c);
			if(image != null)
			{
				GUILayout.Box(image, GUILayout.Width(32), GUILayout.Height(32));
			}
			if(GUILayout.Button("Portrait " + c))
			{
				pendingCharacter = c;
				pendingImageSlot = -1;
				OpenFileBrowser();
			}
			if(image != null && GUILayout.Button("Clear " + c))
			{
				characters.SetCharacterImage(c, null);
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		GUILayout.Label(message);
		CloseRow();
	}
	
	/// <summary>
	/// The file browser's choice: the image is loaded into the slot or portrait the pick was
	/// started for. A file that is not an image changes nothing.
	/// </summary>
	public void OpenCustomImageFile(string fileName)
	{
		// A choice with no pending target, such as one arriving after the browser was closed, is
		// ignored.
		if(pendingImageSlot < 0 && pendingCharacter < 0)
		{
			return;
		}
		try
		{
			// The 2x2 texture is a placeholder; LoadImage resizes it to the file's size when the
			// bytes decode.
			Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			if(tex.LoadImage(File.ReadAllBytes(fileName)))
			{
				// The image slot is checked first; the click handlers keep the other target at -1.
				if(pendingImageSlot >= 0)
				{
					GameSpace.instance.customImages.SetImage(pendingImageSlot, tex);
				}
				else
				{
					GameSpace.instance.customCharacters.SetCharacterImage(pendingCharacter, tex);
				}
				message = "Loaded " + Path.GetFileName(fileName);
			}
			else
			{
				// The texture that did not load is destroyed so it is not left unused.
				UnityEngine.Object.Destroy(tex);
				message = Path.GetFileName(fileName) + " is not an image.";
			}
		}
		catch(Exception e)
		{
			message = "Could not read " + fileName;
			Debug.Log(e.Message);
		}
		// Reached on success, failure and a caught exception alike, so every pick ends with no
		// target pending.
		pendingImageSlot = -1;
		pendingCharacter = -1;
	}
	
	public void FileWindowCustomImageClosed()
	{
		pendingImageSlot = -1;
		pendingCharacter = -1;
	}
	
	// ---------------------------------------------------------------- units
	
	/// <summary>
	/// The settings of a unit kind that the editor copies when cloning it, as (component type,
	/// member) pairs.
	/// </summary>
	private static List<KeyValuePair<Type,string>> GetEditableMembers(UnitManager um)
	{
		List<KeyValuePair<Type,string>> members = new List<KeyValuePair<Type,string>>();
		// The checks are an else-if chain: the first matching kind gives all the members, and a
		// unit matching none gets an empty list and no rows.
		if(um is EmitterManager || um is InhibitorManager)
		{
			members.Add(new KeyValuePair<Type,string>(typeof(ProducerManager), "startTime"));
			members.Add(new KeyValuePair<Type,string>(typeof(ProducerManager), "productionInterval"));
			members.Add(new KeyValuePair<Type,string>(typeof(ProducerManager), "productionBaseAmt"));
			if(um is InhibitorManager)
			{
				members.Add(new KeyValuePair<Type,string>(typeof(InhibitorManager), "RANGE"));
			}
		}
		else if(um is SporeTowerManager)
		{
			foreach(string m in new string[] {"initialDelay", "waveInterval", "waveCount", "sporePayload"})
			{
				members.Add(new KeyValuePair<Type,string>(typeof(SporeTowerManager), m));
			}
		}
		else if(um is RunnerNestManager)
		{
			foreach(string m in new string[] {"RUNNER_SPAWN_INTERVAL", "MAX_RUNNER_POPULATION", "RUNNER_MOVE_SPEED", "RUNNER_MAX_HEALTH", "RUNNER_CREEPER_PAYLOAD"})
			{
				members.Add(new KeyValuePair<Type,string>(typeof(RunnerNestManager), m));
			}
		}
		else if(um is AETowerManager)
		{
			members.Add(new KeyValuePair<Type,string>(typeof(AETowerManager), "RANGE"));
		}
		else if(um is TotemManager)
		{
			members.Add(new KeyValuePair<Type,string>(typeof(TotemManager), "startingExperience"));
			members.Add(new KeyValuePair<Type,string>(typeof(TotemManager), "experienceTime"));
		}
		else if(um is ResourcePackManager)
		{
			foreach(string m in new string[] {"resourceType", "amt", "max_amt"})
			{
				members.Add(new KeyValuePair<Type,string>(typeof(ResourcePackManager), m));
			}
		}
		else if(um is TechArtifactManager)
		{
			members.Add(new KeyValuePair<Type,string>(typeof(TechArtifactManager), "techType"));
			members.Add(new KeyValuePair<Type,string>(typeof(TechArtifactManager), "techCount"));
		}
		else if(um is ProspectorArtifactManager)
		{
			members.Add(new KeyValuePair<Type,string>(typeof(ProspectorArtifactManager), "artifactType"));
		}
		else if(um is ShieldKeyManager)
		{
			members.Add(new KeyValuePair<Type,string>(typeof(ShieldKeyManager), "shieldKeyName"));
		}
		else if(um is CRPLTowerManager)
		{
			// Eighteen members; the last three are the size and footprint that DoUnitWindow
			// watches to re-deploy the tower.
			foreach(string m in new string[] {"CONNECTABLE", "REQUEST_PACKETS", "REQUEST_PACKETACS", "CAN_REQUEST_AMMO", "PACKET_REQUEST_RATE", "PACKETAC_REQUEST_RATE", "MAX_AMMO", "MAX_AMMOAC", "createPowerZone", "supportsDigitalis", "countsForVictory", "nullifierDamages", "sniperTarget", "beamTarget", "destroyMode", "createFootprint", "unitGameSpaceWidth", "unitGameSpaceHeight"})
			{
				members.Add(new KeyValuePair<Type,string>(typeof(CRPLTowerManager), m));
			}
		}
		return members;
	}
	
	private void DoUnitWindow(int windowID)
	{
		// The selection can shrink between calls, so an index out of range goes back to the first
		// unit.
		if(unitCount < 0 || unitCount >= selectedUnits.Count)
		{
			unitCount = 0;
		}
		UnitManager um = selectedUnits[unitCount];
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(um.gameObject.name + " at " + um.gameSpaceX + "," + um.gameSpaceY + "  (" + (unitCount + 1) + " of " + selectedUnits.Count + ")");
		if(selectedUnits.Count > 1 && GUILayout.Button("Next Unit"))
		{
			// Wraps around, e.g. with 3 units index 2 goes back to 0.
			unitCount = (unitCount + 1) % selectedUnits.Count;
		}
		GUILayout.EndHorizontal();
		
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Height(WINDOW_HEIGHT - 80));
		// Taken before the member rows can change them, so a changed size or footprint can be
		// detected afterwards.
		int width = um.unitGameSpaceWidth;
		int height = um.unitGameSpaceHeight;
		bool footprint = um.createFootprint;
		foreach(KeyValuePair<Type,string> member in GetEditableMembers(um))
		{
			// Members whose component type the unit lacks get no row.
			Component target = um.GetComponent(member.Key);
			if(target != null)
			{
				// The unit's UID in the key keeps the text of the same member separate for
				// different units.
				MemberField(um.unitUID + ":" + member.Value, target, member.Value);
			}
		}
		if(um is CRPLTowerManager && (width != um.unitGameSpaceWidth || height != um.unitGameSpaceHeight || footprint != um.createFootprint))
		{
			// A script tower's footprint and cells follow its new size, as a clone's do.
			CRPLTowerManager tower = um as CRPLTowerManager;
			tower.UndeployFootprint();
			// The new size is clamped to at least 1 cell, e.g. a typed 0 becomes 1, before the
			// tower is scaled and deployed again.
			tower.unitGameSpaceWidth = Mathf.Max(1, tower.unitGameSpaceWidth);
			tower.unitGameSpaceHeight = Mathf.Max(1, tower.unitGameSpaceHeight);
			tower.SetEditHandleScale();
			tower.Redeploy();
		}
		DoScriptCores(um);
		GUILayout.EndScrollView();
		CloseRow();
	}
	
	/// <summary>
	/// One row editing a field or property of the target: numbers and strings in a text field
	/// (set once the text parses), booleans and enums by a button that steps to the next value.
	/// </summary>
	private void MemberField(string key, object target, string memberName)
	{
		Type type = target.GetType();
		// A public instance field is used first, then a public instance property; a read-only
		// property or a missing member gives no row.
		FieldInfo field = type.GetField(memberName, BindingFlags.Public | BindingFlags.Instance);
		PropertyInfo property = field == null ? type.GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance) : null;
		if(field == null && (property == null || !property.CanWrite))
		{
			return;
		}
		Type valueType = field != null ? field.FieldType : property.PropertyType;
		object value = field != null ? field.GetValue(target) : property.GetValue(target, null);
		object newValue = value;
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(memberName, GUILayout.Width(200));
		if(valueType == typeof(bool))
		{
			if(GUILayout.Button(memberName + ": " + value))
			{
				newValue = !(bool)value;
			}
		}
		else if(valueType.IsEnum)
		{
			if(GUILayout.Button(memberName + ": " + value))
			{
				Array values = Enum.GetValues(valueType);
				// The button steps to the next declared value, wrapping from the last to the
				// first; a value not among the declared ones gives index -1 and steps to the
				// first.
				int i = Array.IndexOf(values, value);
				newValue = values.GetValue((i + 1) % values.Length);
			}
		}
		else
		{
			string text;
			if(!fieldTexts.TryGetValue(key, out text))
			{
				// Invariant culture keeps decimals with a point, e.g. 1.5 shows as "1.5" and "1.5"
				// parses back the same on any system locale.
				text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			text = GUILayout.TextField(text, GUILayout.Width(120));
			fieldTexts[key] = text;
			try
			{
				// Text that does not convert, such as "abc" for an int, keeps the old value while
				// the typed text stays in the field.
				newValue = Convert.ChangeType(text, valueType, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch(Exception)
			{
				newValue = value;
			}
		}
		GUILayout.EndHorizontal();
		
		// Object.Equals compares the boxed values, so the member is written only when the edit
		// produced a different value, not on every redraw.
		if(!object.Equals(newValue, value))
		{
			if(field != null)
			{
				field.SetValue(target, newValue);
			}
			else
			{
				property.SetValue(target, newValue, null);
			}
		}
	}
	
	/// <summary>
	/// The unit's scripts with their input variables (a value set here overrides the script's
	/// default and recompiles the core), and buttons adding any of the map's scripts.
	/// </summary>
	private void DoScriptCores(UnitManager um)
	{
		List<CrplCore> cores = um.GetCrplCores();
		if(cores != null)
		{
			foreach(CrplCore core in cores)
			{
				// A core not yet compiled is compiled here so that errors is set before its Count
				// is read.
				if(core.errors == null)
				{
					core.Compile();
				}
				GUILayout.Label("Script: " + core.scriptName + (core.errors.Count == 0 ? string.Empty : "  (does not compile)"));
				foreach(KeyValuePair<string,CrplCore.Data> iv in core.GetInputVars())
				{
					string key = um.unitUID + ":" + core.scriptName + ":" + iv.Key;
					string text;
					if(!fieldTexts.TryGetValue(key, out text))
					{
						text = iv.Value.ToString();
					}
					GUILayout.BeginHorizontal();
					GUILayout.Label("  $" + iv.Key, GUILayout.Width(200));
					text = GUILayout.TextField(text, GUILayout.Width(120));
					GUILayout.EndHorizontal();
					fieldTexts[key] = text;
					if(text != iv.Value.ToString())
					{
						// A variable whose current value is a string takes the text verbatim; any
						// other type goes through Parse. The core is recompiled after each change.
						core.setInputVars[iv.Key] = iv.Value.type == CrplCore.Data.TYPE.STRING ? CrplCore.Data.FromString(text) : CrplCore.Data.Parse(text);
						core.Compile();
					}
				}
			}
		}
		// Only script towers get buttons adding scripts; each added core is compiled at once.
		if(um is CRPLTowerManager)
		{
			foreach(string name in GameSpace.instance.scriptManager.GetScriptNames())
			{
				if(GUILayout.Button("Add " + name))
				{
					um.AddCrplCore(name).Compile();
				}
			}
		}
	}
}
