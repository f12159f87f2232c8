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
		XMLHelper.WriteNode(doc, "SystemStats", "System", entries);
	}
	
	/// <summary>
	/// Replaces every entry with those of the document.
	/// </summary>
	public static void ReadXML(XmlDocument doc)
	{
		entries = XMLHelper.ReadStringTableNode(doc, "SystemStats", "System");
	}
}
