using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Names given to map-generator codes, keyed by code. Kept in dmdnamecache.dat
/// (SaveGameManager); read from there on first use.
/// </summary>
public class DMDNameCache
{
	private static Dictionary<string,string> entries;
	
	private static void EnsureLoaded()
	{
		if(entries == null)
		{
			entries = new Dictionary<string,string>();
			SaveGameManager.LoadDMDNameCache();
		}
	}
	
	public static void WriteXML(XmlDocument doc)
	{
		EnsureLoaded();
		XMLHelper.WriteNode(doc, "DMDNameCache", "Name", entries);
	}
	
	/// <summary>
	/// Replaces every entry with those of the document.
	/// </summary>
	public static void ReadXML(XmlDocument doc)
	{
		entries = XMLHelper.ReadStringTableNode(doc, "DMDNameCache", "Name");
	}
}
