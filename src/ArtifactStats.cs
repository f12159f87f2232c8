using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Artifacts the player has claimed (shield keys, prospector artifacts), keyed by the artifact's
/// GUID. An artifact picked up in a mission is held by GameSpace and stored here when the mission
/// is won. Kept in artifactstats.dat (SaveGameManager.Save/LoadArtifactStats); read from there on
/// first use. SetData saves at once; RemoveData's caller saves after its batch.
/// </summary>
public class ArtifactStats
{
	public enum ARTIFACT_TYPE
	{
		SHIELD_KEY,
		PROSPECTOR_TYPE0,
		PROSPECTOR_TYPE1,
		PROSPECTOR_TYPE2
	}
	
	public class ArtifactData
	{
		public string GUID;
		public ARTIFACT_TYPE type;
		
		public XmlNode WriteXML(XmlNode parent)
		{
			XmlElement node = XMLHelper.WriteNode(parent, "Artifact");
			XMLHelper.WriteNode(node, "guid", GUID);
			XMLHelper.WriteNode(node, "type", type.ToString());
			return node;
		}
		
		public void ReadXML(XmlNode node)
		{
			GUID = XMLHelper.ReadStringNode(node, "guid");
			type = (ARTIFACT_TYPE)System.Enum.Parse(typeof(ARTIFACT_TYPE), XMLHelper.ReadStringNode(node, "type"));
		}
	}
	
	private static Dictionary<string,ArtifactData> artifacts;
	
	private static void EnsureLoaded()
	{
		if(artifacts == null)
		{
			artifacts = new Dictionary<string,ArtifactData>();
			SaveGameManager.LoadArtifactStats();
		}
	}
	
	public static void SetData(ArtifactData data)
	{
		EnsureLoaded();
		artifacts[data.GUID] = data;
		SaveGameManager.SaveArtifactStats();
	}
	
	public static void RemoveData(string guid)
	{
		EnsureLoaded();
		artifacts.Remove(guid);
	}
	
	public static void WriteXML(XmlDocument doc)
	{
		EnsureLoaded();
		XmlElement root = XMLHelper.WriteNode(doc, "ArtifactStats");
		foreach(ArtifactData data in artifacts.Values)
		{
			data.WriteXML(root);
		}
	}
	
	/// <summary>
	/// Replaces every record with those of the document.
	/// </summary>
	public static void ReadXML(XmlDocument doc)
	{
		artifacts = new Dictionary<string,ArtifactData>();
		foreach(XmlNode node in doc.SelectNodes("/ArtifactStats/Artifact"))
		{
			ArtifactData data = new ArtifactData();
			data.ReadXML(node);
			artifacts[data.GUID] = data;
		}
	}
}
