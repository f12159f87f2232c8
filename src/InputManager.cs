/*
 * Maps named game actions to keyboard bindings and answers each frame's queries about them through
 * Unity's Input class. The static constructor fills in the defaults, so lookups work before Read
 * is ever called. Read goes back to the defaults and then lays the mouse options and bindings from
 * the XML file over them. Every query looks the action up by name, and a binding counts only when
 * its key is set and ModifierMatches accepts the modifiers held. The ordered list sets the order
 * of the text in the settings Keys tab, while the dictionary serves lookups by name; all of this
 * state is static and shared by every caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Named actions mapped to keys. Each action has a primary and a secondary binding, each a key
/// with an optional modifier. Read loads the mappings saved as keymappings.xml beside the
/// settings; actions the file does not name keep their defaults.
/// </summary>
public class InputManager
{
	/// <summary>
	/// Read takes the value from the file by its name with case ignored, so "movesmap" works as
	/// well as "MovesMap".
	/// </summary>
	public enum MouseAction
	{
		None,
		MovesMap,
		Cancels
	}

	/// <summary>
	/// A modifier of KeyCode.None means no modifier is needed. A key of KeyCode.None means that
	/// binding never fires and shows as empty text.
	/// </summary>
	public class KeyMapping
	{
		public string action;
		public KeyCode primaryModifier;
		public KeyCode primaryKey;
		public KeyCode secondaryModifier;
		public KeyCode secondaryKey;

		public KeyMapping(string action, KeyCode primaryModifier, KeyCode primaryKey, KeyCode secondaryModifier, KeyCode secondaryKey)
		{
			this.action = action;
			this.primaryModifier = primaryModifier;
			this.primaryKey = primaryKey;
			this.secondaryModifier = secondaryModifier;
			this.secondaryKey = secondaryKey;
		}
	}

	// In context-sensitive mode the primary build keys act only for the open build tab.
	public static bool contextSensitive;
	public static MouseAction rightClick;
	public static MouseAction middleClick;
	// Map scroll steps, in world units per frame, for the arrow keys and for the screen edge.
	public static int keyboardScrollValue;
	public static int bumpScrollValue;
	// The mouse wheel zooms the map.
	public static bool middleScroll;

	/// <summary>
	/// Both collections hold the same KeyMapping objects. Read edits them in place through the
	/// dictionary, and SetGUI shows those edits in the list's order.
	/// </summary>
	static List<KeyMapping> mappings;
	static Dictionary<string, KeyMapping> mappingsByAction;

	const KeyCode NONE = KeyCode.None;
	/// <summary>
	/// Stands for either Ctrl key, because ModifierMatches also accepts the twin of a modifier.
	/// </summary>
	const KeyCode CTRL = KeyCode.LeftControl;

	/// <summary>
	/// Runs before the first use of any member, so GetKey and the others never see null
	/// collections, even if Read is never called.
	/// </summary>
	static InputManager()
	{
		SetDefaults();
	}

	public static string GetMappingsFile()
	{
		return FileManager.GetAppDataDir() + "keymappings.xml";
	}

	/// <summary>
	/// Builds new collections each time it runs, so any earlier bindings are dropped rather than
	/// merged. Read depends on this to start each load from a clean state.
	/// </summary>
	static void SetDefaults()
	{
		contextSensitive = false;
		rightClick = MouseAction.Cancels;
		middleClick = MouseAction.MovesMap;
		keyboardScrollValue = 16;
		bumpScrollValue = 16;
		middleScroll = true;

		mappings = new List<KeyMapping>();
		mappingsByAction = new Dictionary<string, KeyMapping>();

		Add("OK", NONE, KeyCode.Return, NONE, KeyCode.KeypadEnter);
		Add("Cancel", NONE, KeyCode.Escape, NONE, NONE);
		Add("ExitGame", CTRL, KeyCode.Q, NONE, NONE);
		Add("Pause", NONE, KeyCode.Space, NONE, KeyCode.P);
		Add("Mute", NONE, KeyCode.M, NONE, NONE);
		Add("QuickSave", NONE, KeyCode.F5, NONE, NONE);
		Add("QuickLoad", NONE, KeyCode.F9, NONE, NONE);
		Add("Screenshot", NONE, KeyCode.F12, NONE, NONE);
		Add("MapScreenshot", CTRL, KeyCode.F12, NONE, NONE);
		Add("MapInfo", NONE, KeyCode.Tab, NONE, NONE);

		Add("MoveMapLeft", NONE, KeyCode.LeftArrow, NONE, NONE);
		Add("MoveMapRight", NONE, KeyCode.RightArrow, NONE, NONE);
		Add("MoveMapUp", NONE, KeyCode.UpArrow, NONE, NONE);
		Add("MoveMapDown", NONE, KeyCode.DownArrow, NONE, NONE);
		Add("ZoomMapIn", NONE, KeyCode.PageUp, NONE, NONE);
		Add("ZoomMapOut", NONE, KeyCode.PageDown, NONE, NONE);
		Add("IncreaseSpeed", NONE, KeyCode.Equals, NONE, KeyCode.KeypadPlus);
		Add("DecreaseSpeed", NONE, KeyCode.Minus, NONE, KeyCode.KeypadMinus);
		Add("SingleStep", NONE, KeyCode.Period, NONE, NONE);

		Add("ShowDGrowth", CTRL, KeyCode.G, NONE, NONE);
		Add("ShowOpaqueCreeper", CTRL, KeyCode.O, NONE, NONE);
		Add("ShowCNInfoPanels", CTRL, KeyCode.I, NONE, NONE);
		Add("ShowSoylent", CTRL, KeyCode.S, NONE, NONE);
		Add("ShowExplosions", CTRL, KeyCode.E, NONE, NONE);
		Add("ShowMist", CTRL, KeyCode.M, NONE, NONE);
		Add("ShowAirUnits", CTRL, KeyCode.U, NONE, NONE);
		Add("ShowCreeper", CTRL, KeyCode.C, NONE, NONE);

		KeyCode[] digits = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9 };
		// Nine group pairs, one for each digit from 1 to 9. For i = 0 this gives CreateGroup1 on
		// Ctrl+1 and SelectGroup1 on the plain 1. ModifierMatches keeps the plain binding from
		// firing while Ctrl is held.
		for (int i = 0; i < digits.Length; i++)
		{
			Add("CreateGroup" + (i + 1), CTRL, digits[i], NONE, NONE);
			Add("SelectGroup" + (i + 1), NONE, digits[i], NONE, NONE);
		}

		Add("MultiSelect", NONE, KeyCode.LeftShift, NONE, KeyCode.RightShift);
		Add("FormationMove", NONE, KeyCode.G, NONE, NONE);
		Add("SelectSimilar", NONE, KeyCode.N, NONE, NONE);
		Add("Destroy", NONE, KeyCode.Delete, NONE, NONE);
		Add("Deactivate", CTRL, KeyCode.D, NONE, NONE);
		Add("Disarm", CTRL, KeyCode.A, NONE, NONE);
		Add("StopResupply", CTRL, KeyCode.R, NONE, NONE);
		Add("SetBrushToTerrain", NONE, KeyCode.B, NONE, NONE);

		Add("StructureButton", NONE, KeyCode.F1, NONE, NONE);
		Add("WeaponsButton", NONE, KeyCode.F2, NONE, NONE);
		Add("TitansButton", NONE, KeyCode.F3, NONE, NONE);
		Add("OrbitalButton", NONE, KeyCode.F4, NONE, NONE);
		Add("ForgeButton", NONE, KeyCode.F6, NONE, NONE);
		Add("TerraformButton", NONE, KeyCode.F7, NONE, NONE);

		Add("BuildCollector", NONE, KeyCode.Q, NONE, NONE);
		Add("BuildRelay", NONE, KeyCode.W, NONE, NONE);
		Add("BuildReactor", NONE, KeyCode.E, NONE, NONE);
		Add("BuildShield", NONE, KeyCode.R, NONE, NONE);
		Add("BuildOreMine", NONE, KeyCode.T, NONE, NONE);
		Add("BuildSiphon", NONE, KeyCode.Y, NONE, NONE);
		Add("BuildTerp", NONE, KeyCode.U, NONE, NONE);
		Add("BuildGuppy", NONE, KeyCode.I, NONE, NONE);
		Add("BuildPulseCannon", NONE, KeyCode.A, NONE, NONE);
		Add("BuildMortar", NONE, KeyCode.S, NONE, NONE);
		Add("BuildStrafer", NONE, KeyCode.D, NONE, NONE);
		Add("BuildBomber", NONE, KeyCode.F, NONE, NONE);
		Add("BuildNullifier", NONE, KeyCode.H, NONE, NONE);
		Add("BuildSprayer", NONE, KeyCode.J, NONE, NONE);
		Add("BuildBeam", NONE, KeyCode.K, NONE, NONE);
		Add("BuildSniper", NONE, KeyCode.L, NONE, NONE);
		Add("BuildForge", NONE, KeyCode.Z, NONE, NONE);
		Add("BuildBertha", NONE, KeyCode.X, NONE, NONE);
		Add("BuildThor", NONE, KeyCode.C, NONE, NONE);
	}

	/// <summary>
	/// If an action name were added twice, it would appear twice in the list, but the dictionary
	/// lookup would find only the later mapping.
	/// </summary>
	static void Add(string action, KeyCode primaryModifier, KeyCode primaryKey, KeyCode secondaryModifier, KeyCode secondaryKey)
	{
		KeyMapping km = new KeyMapping(action, primaryModifier, primaryKey, secondaryModifier, secondaryKey);
		mappings.Add(km);
		mappingsByAction[action] = km;
	}

	/// <summary>
	/// Starts from the defaults, then takes from the file the mouse options and each mapping it
	/// names. A missing or unreadable file leaves the defaults.
	/// </summary>
	public static void Read()
	{
		// Runs before the file is read, so anything the file leaves out comes back to its default.
		// Settings changed in memory since the last load are lost.
		SetDefaults();
		XmlNode root;
		// Only opening and parsing the file sit inside the try. Any exception there is logged and
		// leaves the defaults in place.
		try
		{
			string file = GetMappingsFile();
			if (!File.Exists(file))
			{
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			root = doc.SelectSingleNode("/KeyMappings");
		}
		catch (System.Exception e)
		{
			Debug.Log("Key mappings not read: " + e.Message);
			return;
		}
		// A file whose root element is not KeyMappings changes nothing.
		if (root == null)
		{
			return;
		}
		if (XMLHelper.NodeExists(root, "contextSensitive"))
		{
			contextSensitive = XMLHelper.ReadBoolNode(root, "contextSensitive");
		}
		if (XMLHelper.NodeExists(root, "rightClick"))
		{
			rightClick = ParseMouseAction(XMLHelper.ReadStringNode(root, "rightClick"), rightClick);
		}
		if (XMLHelper.NodeExists(root, "middleClick"))
		{
			middleClick = ParseMouseAction(XMLHelper.ReadStringNode(root, "middleClick"), middleClick);
		}
		if (XMLHelper.NodeExists(root, "keyboardScrollValue"))
		{
			keyboardScrollValue = XMLHelper.ReadIntNode(root, "keyboardScrollValue");
		}
		if (XMLHelper.NodeExists(root, "bumpScrollValue"))
		{
			bumpScrollValue = XMLHelper.ReadIntNode(root, "bumpScrollValue");
		}
		if (XMLHelper.NodeExists(root, "middleScroll"))
		{
			middleScroll = XMLHelper.ReadBoolNode(root, "middleScroll");
		}
		// A Mapping element with no action attribute, or with an action name not in the defaults,
		// is skipped, so a file cannot add new actions.
		foreach (XmlNode node in root.SelectNodes("Mapping"))
		{
			XmlAttribute action = node.Attributes["action"];
			if (action == null || !mappingsByAction.ContainsKey(action.Value))
			{
				continue;
			}
			KeyMapping km = mappingsByAction[action.Value];
			// Each attribute that is missing or cannot be parsed keeps the key already there. A
			// partial entry such as primaryKey="F8" alone changes only that one key.
			km.primaryModifier = ParseKey(node, "primaryModifier", km.primaryModifier);
			km.primaryKey = ParseKey(node, "primaryKey", km.primaryKey);
			km.secondaryModifier = ParseKey(node, "secondaryModifier", km.secondaryModifier);
			km.secondaryKey = ParseKey(node, "secondaryKey", km.secondaryKey);
		}
	}

	static MouseAction ParseMouseAction(string text, MouseAction fallback)
	{
		try
		{
			// Enum.Parse also accepts numbers, so "1" gives MovesMap. Null text throws in Trim,
			// the exception is caught, and the fallback is returned.
			return (MouseAction)System.Enum.Parse(typeof(MouseAction), text.Trim(), true);
		}
		catch (System.Exception)
		{
			return fallback;
		}
	}

	static KeyCode ParseKey(XmlNode node, string attribute, KeyCode fallback)
	{
		XmlAttribute a = node.Attributes[attribute];
		if (a == null)
		{
			return fallback;
		}
		try
		{
			// The match ignores case, so "f5" reads as F5. The value "None" clears a binding,
			// because it parses to KeyCode.None.
			return (KeyCode)System.Enum.Parse(typeof(KeyCode), a.Value.Trim(), true);
		}
		catch (System.Exception)
		{
			return fallback;
		}
	}

	/// <summary>
	/// Null for an action that has no mapping.
	/// </summary>
	public static KeyMapping GetKeyMapping(string action)
	{
		KeyMapping km;
		if (mappingsByAction.TryGetValue(action, out km))
		{
			return km;
		}
		return null;
	}

	public static bool GetKey(string action)
	{
		KeyMapping km = GetKeyMapping(action);
		if (km == null)
		{
			return false;
		}
		// True while either binding is held down, on every frame that it is held.
		return Held(km.primaryModifier, km.primaryKey) || Held(km.secondaryModifier, km.secondaryKey);
	}

	public static bool GetKeyDown(string action)
	{
		// True only on the frame the key of either binding goes down.
		return GetKeyDownPrimary(action) || GetKeyDownSecondary(action);
	}

	public static bool GetKeyDownPrimary(string action)
	{
		KeyMapping km = GetKeyMapping(action);
		return km != null && Down(km.primaryModifier, km.primaryKey);
	}

	public static bool GetKeyDownSecondary(string action)
	{
		KeyMapping km = GetKeyMapping(action);
		return km != null && Down(km.secondaryModifier, km.secondaryKey);
	}

	/// <summary>
	/// A release counts whatever modifiers are held then, so letting go of the modifier first
	/// still ends the action.
	/// </summary>
	public static bool GetKeyUp(string action)
	{
		KeyMapping km = GetKeyMapping(action);
		if (km == null)
		{
			return false;
		}
		return (km.primaryKey != NONE && Input.GetKeyUp(km.primaryKey))
			|| (km.secondaryKey != NONE && Input.GetKeyUp(km.secondaryKey));
	}

	/// <summary>
	/// A binding with no key never fires, so a secondary binding left as NONE does nothing.
	/// </summary>
	static bool Down(KeyCode modifier, KeyCode key)
	{
		return key != NONE && Input.GetKeyDown(key) && ModifierMatches(modifier, key);
	}

	static bool Held(KeyCode modifier, KeyCode key)
	{
		return key != NONE && Input.GetKey(key) && ModifierMatches(modifier, key);
	}

	/// <summary>
	/// A binding with a modifier needs that modifier (left or right) held. A binding without one
	/// acts only while no Ctrl, Alt or Cmd is held, so Ctrl+1 does not also fire the plain 1.
	/// Shift is left out of that rule because it is held for multi-select.
	/// </summary>
	static bool ModifierMatches(KeyCode modifier, KeyCode key)
	{
		// With Twin, a binding saved with LeftControl also fires when RightControl is held. For a
		// modifier that is not a modifier key, such as G, Twin returns G itself, so that key must
		// be held.
		if (modifier != NONE)
		{
			return Input.GetKey(modifier) || Input.GetKey(Twin(modifier));
		}
		// When the bound key is itself a modifier, the check is skipped. Otherwise a binding on
		// LeftControl could never fire, because holding it would count as a Ctrl being held.
		if (IsModifier(key))
		{
			return true;
		}
		return !(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
			|| Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)
			|| Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));
	}

	static bool IsModifier(KeyCode key)
	{
		return key == KeyCode.LeftControl || key == KeyCode.RightControl
			|| key == KeyCode.LeftAlt || key == KeyCode.RightAlt
			|| key == KeyCode.LeftShift || key == KeyCode.RightShift
			|| key == KeyCode.LeftCommand || key == KeyCode.RightCommand;
	}

	static KeyCode Twin(KeyCode modifier)
	{
		switch (modifier)
		{
		case KeyCode.LeftControl: return KeyCode.RightControl;
		case KeyCode.RightControl: return KeyCode.LeftControl;
		case KeyCode.LeftAlt: return KeyCode.RightAlt;
		case KeyCode.RightAlt: return KeyCode.LeftAlt;
		case KeyCode.LeftShift: return KeyCode.RightShift;
		case KeyCode.RightShift: return KeyCode.LeftShift;
		case KeyCode.LeftCommand: return KeyCode.RightCommand;
		case KeyCode.RightCommand: return KeyCode.LeftCommand;
		}
		// Keys that are not modifiers come back unchanged.
		return modifier;
	}

	/// <summary>
	/// The text a player reads for a binding, e.g. "Ctrl+Q", "Space" or "1".
	/// </summary>
	public static string GetKeyText(KeyCode modifier, KeyCode key)
	{
		// Both parts set to NONE give an empty string, and SetGUI reads that to mean there is no
		// secondary binding. Examples: (CTRL, F12) gives "Ctrl+F12", and (NONE, Space) gives
		// "Space".
		if (modifier == NONE)
		{
			return GetKeyName(key);
		}
		if (key == NONE)
		{
			return GetModifierName(modifier);
		}
		return GetModifierName(modifier) + "+" + GetKeyName(key);
	}

	static string GetModifierName(KeyCode modifier)
	{
		switch (modifier)
		{
		case KeyCode.LeftControl:
		case KeyCode.RightControl: return "Ctrl";
		case KeyCode.LeftAlt:
		case KeyCode.RightAlt: return "Alt";
		case KeyCode.LeftShift:
		case KeyCode.RightShift: return "Shift";
		case KeyCode.LeftCommand:
		case KeyCode.RightCommand: return "Cmd";
		}
		// For a modifier that is not a modifier key, the ordinary key name is used, so (G, Q)
		// gives "G+Q".
		return GetKeyName(modifier);
	}

	static string GetKeyName(KeyCode key)
	{
		switch (key)
		{
		case KeyCode.None: return string.Empty;
		case KeyCode.LeftControl: return "Left Ctrl";
		case KeyCode.RightControl: return "Right Ctrl";
		case KeyCode.LeftAlt: return "Left Alt";
		case KeyCode.RightAlt: return "Right Alt";
		case KeyCode.LeftShift: return "Left Shift";
		case KeyCode.RightShift: return "Right Shift";
		case KeyCode.LeftCommand: return "Left Cmd";
		case KeyCode.RightCommand: return "Right Cmd";
		case KeyCode.Return: return "Enter";
		case KeyCode.Escape: return "Esc";
		case KeyCode.Equals: return "=";
		case KeyCode.Minus: return "-";
		case KeyCode.Period: return ".";
		}
		// This relies on Alpha0 to Alpha9 being consecutive in the enum. For example, Alpha7 minus
		// Alpha0 is 7, which gives "7".
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
		{
			return (key - KeyCode.Alpha0).ToString();
		}
		// Other keys use the enum name itself, such as "F5", "PageUp" or "KeypadPlus".
		return key.ToString();
	}

	/// <summary>
	/// Fills the Keys tab of the settings panel: one line per action with its bindings.
	/// </summary>
	public static void SetGUI()
	{
		// If either UI object is missing, the method returns and the label keeps its old text.
		GameObject keysTab = UberFind.Find("UI Root (2D)", "KeysTab");
		if (keysTab == null)
		{
			return;
		}
		GameObject labelObject = UberFind.Find(keysTab, "KeysLabel");
		if (labelObject == null)
		{
			return;
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		// One line per action, in the order of the defaults. For example, OK gives "OK: Enter /
		// KeypadEnter", and Cancel gives "Cancel: Esc" with no separator. An action with no
		// primary key shows nothing after the colon.
		foreach (KeyMapping km in mappings)
		{
			string primary = GetKeyText(km.primaryModifier, km.primaryKey);
			string secondary = GetKeyText(km.secondaryModifier, km.secondaryKey);
			sb.Append(km.action);
			sb.Append(": ");
			sb.Append(primary);
			if (secondary != string.Empty)
			{
				sb.Append(" / ");
				sb.Append(secondary);
			}
			sb.Append("\n");
		}
		// Removes the newline after the last line, so the label does not end with a blank line.
		labelObject.GetComponent<UILabel>().text = sb.ToString().TrimEnd('\n');
	}
}
