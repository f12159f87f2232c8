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
		XmlElement root = XMLHelper.WriteNode(doc, "DMDStats");
		foreach(KeyValuePair<string,string> kv in entries)
		{
			XmlElement e = XMLHelper.WriteNode(root, "Map");
			XMLHelper.WriteNode(e, "key", kv.Key);
			XMLHelper.WriteNode(e, "value", kv.Value);
		}
	}
	
	/// <summary>
	/// Replaces every entry with those of the document.
	/// </summary>
	public static void ReadXML(XmlDocument doc)
	{
		entries = new Dictionary<string,string>();
		foreach(XmlNode e in doc.SelectNodes("/DMDStats/Map"))
		{
			entries[XMLHelper.ReadStringNode(e, "key")] = XMLHelper.ReadStringNode(e, "value");
		}
	}
}
