using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Per-mission progress, keyed by mission GUID: best score and completion time once won, the
/// player's rating, whether the intro conversation was shown and whether the score was
/// submitted. Kept in missionstats.dat (SaveGameManager.Save/LoadMissionStats); read from there on
/// first use. Setters save at once, except RemoveData, whose caller saves after its batch.
/// </summary>
public class MissionStats
{
	public class MissionData
	{
		public int score;
		// game ticks (30 per second)
		public int completionTime;
		public int rating;
		public bool completed;
		public bool conversationShown;
		public bool submittedScore;
	}
	
	private static Dictionary<string,MissionData> missions;
	
	private static void EnsureLoaded()
	{
		if(missions == null)
		{
			missions = new Dictionary<string,MissionData>();
			SaveGameManager.LoadMissionStats();
		}
	}
	
	private static MissionData GetOrCreate(string guid)
	{
		EnsureLoaded();
		MissionData data;
		if(!missions.TryGetValue(guid, out data))
		{
			data = new MissionData();
			missions[guid] = data;
		}
		return data;
	}
	
	public static bool IsMissionComplete(string guid)
	{
		MissionData data = GetData(guid);
		return data != null && data.completed;
	}
	
	/// <summary>
	/// The record of a mission, or null when nothing was stored for it.
	/// </summary>
	public static MissionData GetData(string guid)
	{
		EnsureLoaded();
		if(guid == null)
		{
			return null;
		}
		MissionData data;
		missions.TryGetValue(guid, out data);
		return data;
	}
	
	/// <summary>
	/// Records a win. The best score and the shortest time are kept. Returns true when this win
	/// is the first one or beats the score or the time on record.
	/// </summary>
	public static bool SetData(string guid, int score, int ticks)
	{
		MissionData data = GetOrCreate(guid);
		bool improved = false;
		if(!data.completed)
		{
			data.completed = true;
			data.score = score;
			data.completionTime = ticks;
			improved = true;
		}
		else
		{
			if(score > data.score)
			{
				data.score = score;
				improved = true;
			}
			if(ticks < data.completionTime)
			{
				data.completionTime = ticks;
				improved = true;
			}
		}
		SaveGameManager.SaveMissionStats();
		return improved;
	}
	
	public static void SetRating(string guid, int rating)
	{
		GetOrCreate(guid).rating = rating;
		SaveGameManager.SaveMissionStats();
	}
	
	public static bool GetConversationShown(string guid)
	{
		MissionData data = GetData(guid);
		return data != null && data.conversationShown;
	}
	
	public static void SetConversationShown(string guid, bool shown)
	{
		GetOrCreate(guid).conversationShown = shown;
		SaveGameManager.SaveMissionStats();
	}
	
	public static void SetSubmittedScore(string guid, bool submitted)
	{
		GetOrCreate(guid).submittedScore = submitted;
		SaveGameManager.SaveMissionStats();
	}
	
	public static void RemoveData(string guid)
	{
		EnsureLoaded();
		missions.Remove(guid);
	}
	
	public static void WriteXML(XmlDocument doc)
	{
		EnsureLoaded();
		XmlElement root = XMLHelper.WriteNode(doc, "MissionStats");
		foreach(KeyValuePair<string,MissionData> kv in missions)
		{
			XmlElement m = XMLHelper.WriteNode(root, "Mission");
			XMLHelper.WriteNode(m, "guid", kv.Key);
			XMLHelper.WriteNode(m, "score", kv.Value.score);
			XMLHelper.WriteNode(m, "time", kv.Value.completionTime);
			XMLHelper.WriteNode(m, "rating", kv.Value.rating);
			XMLHelper.WriteNode(m, "completed", kv.Value.completed);
			XMLHelper.WriteNode(m, "conversationShown", kv.Value.conversationShown);
			XMLHelper.WriteNode(m, "submittedScore", kv.Value.submittedScore);
		}
	}
	
	/// <summary>
	/// Replaces every record with those of the document.
	/// </summary>
	public static void ReadXML(XmlDocument doc)
	{
		missions = new Dictionary<string,MissionData>();
		foreach(XmlNode m in doc.SelectNodes("/MissionStats/Mission"))
		{
			MissionData data = new MissionData();
			data.score = XMLHelper.ReadIntNode(m, "score");
			data.completionTime = XMLHelper.ReadIntNode(m, "time");
			data.rating = XMLHelper.ReadIntNode(m, "rating");
			data.completed = XMLHelper.ReadBoolNode(m, "completed");
			data.conversationShown = XMLHelper.ReadBoolNode(m, "conversationShown");
			data.submittedScore = XMLHelper.ReadBoolNode(m, "submittedScore");
			missions[XMLHelper.ReadStringNode(m, "guid")] = data;
		}
	}
}
