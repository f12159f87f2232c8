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
		XmlElement root = XMLHelper.WriteNode(doc, "DMDNameCache");
		foreach(KeyValuePair<string,string> kv in entries)
		{
			XmlElement e = XMLHelper.WriteNode(root, "Name");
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
		foreach(XmlNode e in doc.SelectNodes("/DMDNameCache/Name"))
		{
			entries[XMLHelper.ReadStringNode(e, "key")] = XMLHelper.ReadStringNode(e, "value");
		}
	}
}
