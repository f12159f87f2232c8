/*
 * Holds the player's settings as static fields, each given its default by SetDefaults, which the
 * static constructor runs on first use and Read runs again before it loads. Read opens
 * settings.xml, looks for a root element named Settings, and copies each child it finds and can
 * parse into the matching field through ReadBool, ReadInt, ReadFloat or ReadString;
 * dontShowAgainDialogIDs is a comma-separated list parsed by hand. Write builds a document with
 * one child per field under the same names, turning null strings into empty ones, and saves it.
 * Errors opening or parsing the file in Read, and saving it in Write, are logged and not thrown.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

/// <summary>
/// The player's settings. They live in settings.xml under the app-data folder (not the game data
/// folder, whose place is itself a setting). Read replaces every field, keeping the default of a
/// field the file lacks; Write stores all of them at once.
/// </summary>
public class GameSettings
{
	// video
	public static bool fullScreen;
	public static string fullScreenRes;
	public static int windowWidth;
	public static int windowHeight;
	public static bool vsyncWhenPossible;

	// sound
	public static float musicVolume;
	public static float soundEffectsVolume;
	public static bool mute;
	public static bool sporeAlarm;
	public static bool cnAlarm;

	// misc
	public static bool disablePopupMainMenu;
	public static bool noCloseConfirmation;
	public static bool noUnpauseAfterConversation;
	public static bool noPauseButton;
	public static bool checkForUpdate;
	public static bool noAutoSave;
	public static bool skipSplash;
	public static bool noTags;
	public static bool orbitingPlanets;
	/// <summary>
	/// IDs of dialogs the player asked not to see again, stored in the file as one comma-separated
	/// element; SetDefaults and every Read replace it with a new list, so a reference kept from
	/// before a Read no longer sees the loaded values.
	/// </summary>
	public static List<int> dontShowAgainDialogIDs;

	// colours
	public static float creeperRed;
	public static float creeperGreen;
	public static float creeperBlue;
	public static float acRed;
	public static float acGreen;
	public static float acBlue;

	// in-game visibility
	public static bool showDGrowth;
	public static bool showOpaqueAC;
	public static bool showCNInfoPanels;
	public static bool showSoylent;
	public static bool showExplosions;
	public static bool showMist;

	// progress
	public static bool seenPrelude;
	public static bool unlockProspector;
	public static bool unlockTormented;
	public static bool unlockAlpha;
	public static bool unlockCredits;
	public static bool unlockProjects;
	public static bool unlockColonialSpace;
	public static bool unlockDMD;
	public static bool unlockLoadFile;

	// files
	public static string lastLoadFileDir;
	public static bool useCustomDataPath;
	public static string customDataPath;

	// online
	public static string userName;
	public static string groupName;
	public static string mapAuthor;
	public static string mapEmail;
	public static bool onlineLicenseAccepted;
	public static bool cs_favoriteFilter;
	public static bool cs_inprogressFilter;
	public static bool cs_completedFilter;
	public static bool cs_notPlayedFilter;
	public static bool cs_downloadedFilter;
	public static bool cs_myRatingsFilter;
	public static bool cs_reverseSort;
	public static int cs_sortBy;
	public static string cs_textFilter;
	/// <summary>
	/// The paging and range filters of the online browser are kept as raw text and pass through
	/// Read and Write unparsed, so whatever was typed, numeric or not, comes back as it was.
	/// </summary>
	public static string cs_startNum;
	public static string cs_minWidth;
	public static string cs_maxWidth;
	public static string cs_minHeight;
	public static string cs_maxHeight;
	public static string cs_minRating;
	public static string cs_minNumRatings;

	const string ROOT = "Settings";

	/// <summary>
	/// Runs before any static member is first used, so every field already holds its default even
	/// if Read is never called.
	/// </summary>
	static GameSettings()
	{
		SetDefaults();
	}

	public static string GetSettingsFile()
	{
		// The directory string is joined to the file name with no separator added in between.
		return FileManager.GetAppDataDir() + "settings.xml";
	}

	/// <summary>
	/// Every field that Read and Write handle gets its value here; a field added to the class
	/// without a line here would keep the language default (false, 0 or null) instead.
	/// </summary>
	static void SetDefaults()
	{
		fullScreen = false;
		fullScreenRes = string.Empty;
		// The windowed size when no file or no valid value is present: 1024 by 768.
		windowWidth = 1024;
		windowHeight = 768;
		vsyncWhenPossible = false;

		musicVolume = 1f;
		soundEffectsVolume = 1f;
		mute = false;
		sporeAlarm = true;
		cnAlarm = true;

		disablePopupMainMenu = false;
		noCloseConfirmation = false;
		noUnpauseAfterConversation = false;
		noPauseButton = false;
		checkForUpdate = true;
		noAutoSave = false;
		skipSplash = false;
		noTags = false;
		orbitingPlanets = true;
		// A fresh list each time, so earlier contents are never carried over into a new Read.
		dontShowAgainDialogIDs = new List<int>();

		DefaultCreeperColor();
		DefaultACColor();

		showDGrowth = true;
		showOpaqueAC = false;
		showCNInfoPanels = true;
		showSoylent = true;
		showExplosions = true;
		showMist = true;

		seenPrelude = false;
		unlockProspector = false;
		unlockTormented = false;
		unlockAlpha = false;
		unlockCredits = false;
		unlockProjects = false;
		unlockColonialSpace = false;
		unlockDMD = false;
		unlockLoadFile = false;

		lastLoadFileDir = string.Empty;
		useCustomDataPath = false;
		customDataPath = string.Empty;

		userName = string.Empty;
		groupName = string.Empty;
		mapAuthor = string.Empty;
		mapEmail = string.Empty;
		onlineLicenseAccepted = false;
		cs_favoriteFilter = false;
		cs_inprogressFilter = false;
		cs_completedFilter = false;
		cs_notPlayedFilter = false;
		cs_downloadedFilter = false;
		cs_myRatingsFilter = false;
		cs_reverseSort = false;
		cs_sortBy = 0;
		cs_textFilter = string.Empty;
		cs_startNum = string.Empty;
		cs_minWidth = string.Empty;
		cs_maxWidth = string.Empty;
		cs_minHeight = string.Empty;
		cs_maxHeight = string.Empty;
		cs_minRating = string.Empty;
		cs_minNumRatings = string.Empty;
	}

	/// <summary>
	/// The creeper colour of the in-game creeper bars.
	/// </summary>
	public static void DefaultCreeperColor()
	{
		// Only these three fields change, so a caller can reset the creeper colour alone without
		// touching the other settings; the new values reach the file only when Write is called.
		creeperRed = 0.5f;
		creeperGreen = 0.55f;
		creeperBlue = 1f;
	}

	/// <summary>
	/// The anti-creeper colour of the in-game creeper bars.
	/// </summary>
	public static void DefaultACColor()
	{
		// Like DefaultCreeperColor, this resets only the three anti-creeper fields, to an even
		// grey of 0.7 on each channel.
		acRed = 0.7f;
		acGreen = 0.7f;
		acBlue = 0.7f;
	}

	/// <summary>
	/// Every field goes back to its default first, so a missing or unreadable file, or one that
	/// lacks some fields or holds values that don't parse, leaves the defaults in place.
	/// </summary>
	public static void Read()
	{
		// Besides the fallback, this also throws away any in-memory change that was not written
		// before this Read.
		SetDefaults();
		XmlNode root;
		try
		{
			string file = GetSettingsFile();
			if (!File.Exists(file))
			{
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			// The XPath matches only a top-level element named Settings; a file whose root has
			// another name gives null here.
			root = doc.SelectSingleNode("/" + ROOT);
		}
		catch (System.Exception e)
		{
			// Covers a file that exists but cannot be opened or is not well-formed XML; the
			// defaults set above stay, and the caller is not told.
			UnityEngine.Debug.Log("Settings not read: " + e.Message);
			return;
		}
		// A null root comes from a document whose root element has another name, and it is handled
		// like a missing file.
		if (root == null)
		{
			return;
		}

		// Each Read helper assigns only when the node is present and parses, so every field falls
		// back to its default on its own, independently of the others.
		ReadBool(root, "fullScreen", ref fullScreen);
		ReadString(root, "fullScreenRes", ref fullScreenRes);
		ReadInt(root, "windowWidth", ref windowWidth);
		ReadInt(root, "windowHeight", ref windowHeight);
		ReadBool(root, "vsyncWhenPossible", ref vsyncWhenPossible);

		ReadFloat(root, "musicVolume", ref musicVolume);
		ReadFloat(root, "soundEffectsVolume", ref soundEffectsVolume);
		ReadBool(root, "mute", ref mute);
		ReadBool(root, "sporeAlarm", ref sporeAlarm);
		ReadBool(root, "cnAlarm", ref cnAlarm);

		ReadBool(root, "disablePopupMainMenu", ref disablePopupMainMenu);
		ReadBool(root, "noCloseConfirmation", ref noCloseConfirmation);
		ReadBool(root, "noUnpauseAfterConversation", ref noUnpauseAfterConversation);
		ReadBool(root, "noPauseButton", ref noPauseButton);
		ReadBool(root, "checkForUpdate", ref checkForUpdate);
		ReadBool(root, "noAutoSave", ref noAutoSave);
		ReadBool(root, "skipSplash", ref skipSplash);
		ReadBool(root, "noTags", ref noTags);
		ReadBool(root, "orbitingPlanets", ref orbitingPlanets);
		if (XMLHelper.NodeExists(root, "dontShowAgainDialogIDs"))
		{
			// Each entry is trimmed and parsed as an invariant integer, and entries that fail are
			// skipped; for example "3, 7,x" gives [3, 7], and an empty element gives an empty list
			// because the single empty entry fails to parse. Duplicates are kept.
			foreach (string id in XMLHelper.ReadStringNode(root, "dontShowAgainDialogIDs").Split(','))
			{
				int v;
				if (int.TryParse(id.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v))
				{
					dontShowAgainDialogIDs.Add(v);
				}
			}
		}

		ReadFloat(root, "creeperRed", ref creeperRed);
		ReadFloat(root, "creeperGreen", ref creeperGreen);
		ReadFloat(root, "creeperBlue", ref creeperBlue);
		ReadFloat(root, "acRed", ref acRed);
		ReadFloat(root, "acGreen", ref acGreen);
		ReadFloat(root, "acBlue", ref acBlue);

		ReadBool(root, "showDGrowth", ref showDGrowth);
		ReadBool(root, "showOpaqueAC", ref showOpaqueAC);
		ReadBool(root, "showCNInfoPanels", ref showCNInfoPanels);
		ReadBool(root, "showSoylent", ref showSoylent);
		ReadBool(root, "showExplosions", ref showExplosions);
		ReadBool(root, "showMist", ref showMist);

		ReadBool(root, "seenPrelude", ref seenPrelude);
		ReadBool(root, "unlockProspector", ref unlockProspector);
		ReadBool(root, "unlockTormented", ref unlockTormented);
		ReadBool(root, "unlockAlpha", ref unlockAlpha);
		ReadBool(root, "unlockCredits", ref unlockCredits);
		ReadBool(root, "unlockProjects", ref unlockProjects);
		ReadBool(root, "unlockColonialSpace", ref unlockColonialSpace);
		ReadBool(root, "unlockDMD", ref unlockDMD);
		ReadBool(root, "unlockLoadFile", ref unlockLoadFile);

		ReadString(root, "lastLoadFileDir", ref lastLoadFileDir);
		ReadBool(root, "useCustomDataPath", ref useCustomDataPath);
		ReadString(root, "customDataPath", ref customDataPath);

		ReadString(root, "userName", ref userName);
		ReadString(root, "groupName", ref groupName);
		ReadString(root, "mapAuthor", ref mapAuthor);
		ReadString(root, "mapEmail", ref mapEmail);
		ReadBool(root, "onlineLicenseAccepted", ref onlineLicenseAccepted);
		ReadBool(root, "cs_favoriteFilter", ref cs_favoriteFilter);
		ReadBool(root, "cs_inprogressFilter", ref cs_inprogressFilter);
		ReadBool(root, "cs_completedFilter", ref cs_completedFilter);
		ReadBool(root, "cs_notPlayedFilter", ref cs_notPlayedFilter);
		ReadBool(root, "cs_downloadedFilter", ref cs_downloadedFilter);
		ReadBool(root, "cs_myRatingsFilter", ref cs_myRatingsFilter);
		ReadBool(root, "cs_reverseSort", ref cs_reverseSort);
		ReadInt(root, "cs_sortBy", ref cs_sortBy);
		ReadString(root, "cs_textFilter", ref cs_textFilter);
		ReadString(root, "cs_startNum", ref cs_startNum);
		ReadString(root, "cs_minWidth", ref cs_minWidth);
		ReadString(root, "cs_maxWidth", ref cs_maxWidth);
		ReadString(root, "cs_minHeight", ref cs_minHeight);
		ReadString(root, "cs_maxHeight", ref cs_maxHeight);
		ReadString(root, "cs_minRating", ref cs_minRating);
		ReadString(root, "cs_minNumRatings", ref cs_minNumRatings);
	}

	/// <summary>
	/// The whole document is built first and then saved in one go over the old file.
	/// </summary>
	public static void Write()
	{
		// The root element is named from ROOT, the same constant Read searches for, so the two
		// stay matched.
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement(ROOT);
		doc.AppendChild(root);

		XMLHelper.WriteNode(root, "fullScreen", fullScreen);
		// A null string is stored as empty; ReadString then gives back an empty string, so a null
		// never survives a write and read.
		XMLHelper.WriteNode(root, "fullScreenRes", fullScreenRes ?? string.Empty);
		XMLHelper.WriteNode(root, "windowWidth", windowWidth);
		XMLHelper.WriteNode(root, "windowHeight", windowHeight);
		XMLHelper.WriteNode(root, "vsyncWhenPossible", vsyncWhenPossible);

		XMLHelper.WriteNode(root, "musicVolume", musicVolume);
		XMLHelper.WriteNode(root, "soundEffectsVolume", soundEffectsVolume);
		XMLHelper.WriteNode(root, "mute", mute);
		XMLHelper.WriteNode(root, "sporeAlarm", sporeAlarm);
		XMLHelper.WriteNode(root, "cnAlarm", cnAlarm);

		XMLHelper.WriteNode(root, "disablePopupMainMenu", disablePopupMainMenu);
		XMLHelper.WriteNode(root, "noCloseConfirmation", noCloseConfirmation);
		XMLHelper.WriteNode(root, "noUnpauseAfterConversation", noUnpauseAfterConversation);
		XMLHelper.WriteNode(root, "noPauseButton", noPauseButton);
		XMLHelper.WriteNode(root, "checkForUpdate", checkForUpdate);
		XMLHelper.WriteNode(root, "noAutoSave", noAutoSave);
		XMLHelper.WriteNode(root, "skipSplash", skipSplash);
		XMLHelper.WriteNode(root, "noTags", noTags);
		XMLHelper.WriteNode(root, "orbitingPlanets", orbitingPlanets);
		// A list set to null elsewhere is replaced here, so the field holds an empty list after
		// Write as well.
		if (dontShowAgainDialogIDs == null)
		{
			dontShowAgainDialogIDs = new List<int>();
		}
		// The list is written in its own order with duplicates kept, so Read rebuilds the same
		// sequence.
		XMLHelper.WriteNode(root, "dontShowAgainDialogIDs", XMLHelper.GetCSVFromIntArray(dontShowAgainDialogIDs.ToArray()));

		XMLHelper.WriteNode(root, "creeperRed", creeperRed);
		XMLHelper.WriteNode(root, "creeperGreen", creeperGreen);
		XMLHelper.WriteNode(root, "creeperBlue", creeperBlue);
		XMLHelper.WriteNode(root, "acRed", acRed);
		XMLHelper.WriteNode(root, "acGreen", acGreen);
		XMLHelper.WriteNode(root, "acBlue", acBlue);

		XMLHelper.WriteNode(root, "showDGrowth", showDGrowth);
		XMLHelper.WriteNode(root, "showOpaqueAC", showOpaqueAC);
		XMLHelper.WriteNode(root, "showCNInfoPanels", showCNInfoPanels);
		XMLHelper.WriteNode(root, "showSoylent", showSoylent);
		XMLHelper.WriteNode(root, "showExplosions", showExplosions);
		XMLHelper.WriteNode(root, "showMist", showMist);

		XMLHelper.WriteNode(root, "seenPrelude", seenPrelude);
		XMLHelper.WriteNode(root, "unlockProspector", unlockProspector);
		XMLHelper.WriteNode(root, "unlockTormented", unlockTormented);
		XMLHelper.WriteNode(root, "unlockAlpha", unlockAlpha);
		XMLHelper.WriteNode(root, "unlockCredits", unlockCredits);
		XMLHelper.WriteNode(root, "unlockProjects", unlockProjects);
		XMLHelper.WriteNode(root, "unlockColonialSpace", unlockColonialSpace);
		XMLHelper.WriteNode(root, "unlockDMD", unlockDMD);
		XMLHelper.WriteNode(root, "unlockLoadFile", unlockLoadFile);

		XMLHelper.WriteNode(root, "lastLoadFileDir", lastLoadFileDir ?? string.Empty);
		XMLHelper.WriteNode(root, "useCustomDataPath", useCustomDataPath);
		XMLHelper.WriteNode(root, "customDataPath", customDataPath ?? string.Empty);

		XMLHelper.WriteNode(root, "userName", userName ?? string.Empty);
		XMLHelper.WriteNode(root, "groupName", groupName ?? string.Empty);
		XMLHelper.WriteNode(root, "mapAuthor", mapAuthor ?? string.Empty);
		XMLHelper.WriteNode(root, "mapEmail", mapEmail ?? string.Empty);
		XMLHelper.WriteNode(root, "onlineLicenseAccepted", onlineLicenseAccepted);
		XMLHelper.WriteNode(root, "cs_favoriteFilter", cs_favoriteFilter);
		XMLHelper.WriteNode(root, "cs_inprogressFilter", cs_inprogressFilter);
		XMLHelper.WriteNode(root, "cs_completedFilter", cs_completedFilter);
		XMLHelper.WriteNode(root, "cs_notPlayedFilter", cs_notPlayedFilter);
		XMLHelper.WriteNode(root, "cs_downloadedFilter", cs_downloadedFilter);
		XMLHelper.WriteNode(root, "cs_myRatingsFilter", cs_myRatingsFilter);
		XMLHelper.WriteNode(root, "cs_reverseSort", cs_reverseSort);
		XMLHelper.WriteNode(root, "cs_sortBy", cs_sortBy);
		XMLHelper.WriteNode(root, "cs_textFilter", cs_textFilter ?? string.Empty);
		XMLHelper.WriteNode(root, "cs_startNum", cs_startNum ?? string.Empty);
		XMLHelper.WriteNode(root, "cs_minWidth", cs_minWidth ?? string.Empty);
		XMLHelper.WriteNode(root, "cs_maxWidth", cs_maxWidth ?? string.Empty);
		XMLHelper.WriteNode(root, "cs_minHeight", cs_minHeight ?? string.Empty);
		XMLHelper.WriteNode(root, "cs_maxHeight", cs_maxHeight ?? string.Empty);
		XMLHelper.WriteNode(root, "cs_minRating", cs_minRating ?? string.Empty);
		XMLHelper.WriteNode(root, "cs_minNumRatings", cs_minNumRatings ?? string.Empty);

		try
		{
			// An error here is only logged; the values in memory stay as they are and the caller
			// is not told.
			doc.Save(GetSettingsFile());
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.Log("Settings not written: " + e.Message);
		}
	}

	// A value that doesn't parse keeps the field's default, as a missing one does.
	static void ReadBool(XmlNode root, string name, ref bool field)
	{
		// A null string from the helper is treated like a missing node. bool.TryParse accepts
		// "true" or "false" in any letter case, and Trim lets surrounding whitespace through, so "
		// True " reads as true.
		string s = XMLHelper.ReadStringNode(root, name);
		bool v;
		if (s != null && bool.TryParse(s.Trim(), out v))
		{
			field = v;
		}
	}

	static void ReadInt(XmlNode root, string name, ref int field)
	{
		int v;
		// Integer style allows surrounding whitespace and a leading sign but no decimal point or
		// group separator, so "1024.0" fails and the field keeps its default. TryParse on a null
		// string returns false, which covers a missing node.
		if (int.TryParse(XMLHelper.ReadStringNode(root, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
		{
			field = v;
		}
	}

	static void ReadFloat(XmlNode root, string name, ref float field)
	{
		double v;
		// Parsed as a double with the invariant culture, so the decimal point is always "."
		// whatever the system locale; AllowThousands accepts "," as a group separator, so
		// "1,000.5" reads as 1000.5. The result is then narrowed to float.
		if (double.TryParse(XMLHelper.ReadStringNode(root, name), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v))
		{
			field = (float)v;
		}
	}

	static void ReadString(XmlNode root, string name, ref string field)
	{
		// Only an existing node replaces the field; a missing one leaves the default set by
		// SetDefaults.
		if (XMLHelper.NodeExists(root, name))
		{
			// Read never leaves a string field null, because a null read becomes an empty string.
			field = XMLHelper.ReadStringNode(root, name) ?? string.Empty;
		}
	}
}
