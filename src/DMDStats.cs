using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Progress on maps made from a map-generator code (GameSpace.dmdCode), keyed by that code.
/// Kept in dmd.dat (SaveGameManager); read from there on first use.
/// </summary>
public class DMDStats
{
	private static Dictionary<string,string> entries;
	
	private static void EnsureLoaded()
	{
		if(entries == null)
		{
			entries = new Dictionary<string,string>();
			SaveGameManager.LoadDMDStats();
		}
	}
	
	public static void WriteXML(XmlDocument doc)
	{
		EnsureLoaded();
		XMLHelper.WriteNode(doc, "DMDStats", "Map", entries);
	}
	
	/// <summary>
	/// Replaces every entry with those of the document.
	/// </summary>
	public static void ReadXML(XmlDocument doc)
	{
		entries = XMLHelper.ReadStringTableNode(doc, "DMDStats", "Map");
	}
}
