using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Which star systems are inhibited, keyed by system GUID. Kept in inhibited.dat
/// (SaveGameManager.Save/LoadInhibited); read from there on first use; SetInhibited saves at
/// once.
/// </summary>
public class InhibitedManager
{
	private static Dictionary<string,bool> inhibited;
	
	private static void EnsureLoaded()
	{
		if(inhibited == null)
		{
			inhibited = new Dictionary<string,bool>();
			SaveGameManager.LoadInhibited();
		}
	}
	
	public static void SetInhibited(string systemGUID, bool value)
	{
		EnsureLoaded();
		inhibited[systemGUID] = value;
		SaveGameManager.SaveInhibited();
	}
	
	/// <summary>
	/// False for a system with no entry.
	/// </summary>
	public static bool IsInhibited(string systemGUID)
	{
		EnsureLoaded();
		bool value;
		return inhibited.TryGetValue(systemGUID, out value) && value;
	}
	
	public static void WriteXML(XmlDocument doc)
	{
		EnsureLoaded();
		XmlElement root = XMLHelper.WriteNode(doc, "Inhibited");
		foreach(KeyValuePair<string,bool> kv in inhibited)
		{
			XmlElement s = XMLHelper.WriteNode(root, "System");
			XMLHelper.WriteNode(s, "guid", kv.Key);
			XMLHelper.WriteNode(s, "inhibited", kv.Value);
		}
	}
	
	public static void ReadXML(XmlDocument doc)
	{
		inhibited = new Dictionary<string,bool>();
		foreach(XmlNode s in doc.SelectNodes("/Inhibited/System"))
		{
			inhibited[XMLHelper.ReadStringNode(s, "guid")] = XMLHelper.ReadBoolNode(s, "inhibited");
		}
	}
}
