using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Per-system progress, keyed by system GUID. Kept in systemstats.dat (SaveGameManager);
/// read from there on first use.
/// </summary>
public class SystemStats
{
	private static Dictionary<string,string> entries;
	
	private static void EnsureLoaded()
	{
		if(entries == null)
		{
			entries = new Dictionary<string,string>();
			SaveGameManager.LoadSystemStats();
		}
	}
	
	public static void WriteXML(XmlDocument doc)
	{
		EnsureLoaded();
		XmlElement root = XMLHelper.WriteNode(doc, "SystemStats");
		foreach(KeyValuePair<string,string> kv in entries)
		{
			XmlElement e = XMLHelper.WriteNode(root, "System");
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
		foreach(XmlNode e in doc.SelectNodes("/SystemStats/System"))
		{
			entries[XMLHelper.ReadStringNode(e, "key")] = XMLHelper.ReadStringNode(e, "value");
		}
	}
}
