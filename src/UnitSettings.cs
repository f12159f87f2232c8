using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Per-map unit limits and the live count of every unit kind, keyed by prefab name (the UNIT_*
/// constants are the prefab names of the player's buildable units). A limit of -1 means no cap;
/// -1 is also the limit of any name not listed here. Limits are stored in the mission file.
/// </summary>
public static class UnitSettings
{
	public const string UNIT_COLLECTOR = "Collector";
	public const string UNIT_RELAY = "Relay";
	public const string UNIT_REACTOR = "Reactor";
	public const string UNIT_SHIELD = "ShieldGenerator";
	public const string UNIT_OREMINE = "OreMine";
	public const string UNIT_SIPHON = "Siphon";
	public const string UNIT_TERP = "TerraPod";
	public const string UNIT_GUPPYPAD = "SupplyDroneLandingPad";
	public const string UNIT_PULSECANNON = "PulseCannon";
	public const string UNIT_MORTAR = "Mortar";
	public const string UNIT_STRAFERPAD = "StrafeDroneLandingPad";
	public const string UNIT_BOMBERPAD = "BomberDroneLandingPad";
	public const string UNIT_NULLIFIER = "Nullifier";
	public const string UNIT_SPRAYER = "Sprayer";
	public const string UNIT_BEAM = "ParticleBeam";
	public const string UNIT_SNIPER = "Sniper";
	public const string UNIT_NUMEN = "Numen";
	public const string UNIT_BERTHA = "Bertha";
	public const string UNIT_THOR = "Thor";
	public const string UNIT_COMMANDNODE = "CommandNode";
	
	private static readonly string[] UNITS = new string[] {
		UNIT_COLLECTOR, UNIT_RELAY, UNIT_REACTOR, UNIT_SHIELD, UNIT_OREMINE, UNIT_SIPHON, UNIT_TERP,
		UNIT_GUPPYPAD, UNIT_PULSECANNON, UNIT_MORTAR, UNIT_STRAFERPAD, UNIT_BOMBERPAD, UNIT_NULLIFIER,
		UNIT_SPRAYER, UNIT_BEAM, UNIT_SNIPER, UNIT_NUMEN, UNIT_BERTHA, UNIT_THOR, UNIT_COMMANDNODE
	};
	
	private static Dictionary<string,int> limits = new Dictionary<string,int>();
	private static Dictionary<string,int> counts = new Dictionary<string,int>();
	
	/// <summary>Every listed kind unlimited, every count 0.</summary>
	public static void Init()
	{
		limits.Clear();
		counts.Clear();
		foreach(string unit in UNITS)
		{
			limits[unit] = -1;
		}
	}
	
	/// <summary>Only the listed kinds take a limit; any value below -1 counts as -1.</summary>
	public static void SetUnitLimit(string unit, int limit)
	{
		if(System.Array.IndexOf(UNITS, unit) < 0)
		{
			return;
		}
		limits[unit] = limit < -1 ? -1 : limit;
	}
	
	public static int GetUnitLimit(string unit)
	{
		int limit;
		if(unit != null && limits.TryGetValue(unit, out limit))
		{
			return limit;
		}
		return -1;
	}
	
	public static int GetUnitCount(string unit)
	{
		int count;
		if(unit != null && counts.TryGetValue(unit, out count))
		{
			return count;
		}
		return 0;
	}
	
	/// <summary>How many more may be built: -1 when unlimited, never below 0 otherwise.</summary>
	public static int GetRemainingCount(string unit)
	{
		int limit = GetUnitLimit(unit);
		if(limit < 0)
		{
			return -1;
		}
		int remaining = limit - GetUnitCount(unit);
		return remaining < 0 ? 0 : remaining;
	}
	
	public static void IncrementUnitCount(string unit, int amount = 1)
	{
		if(unit == null)
		{
			return;
		}
		int count = GetUnitCount(unit) + amount;
		counts[unit] = count < 0 ? 0 : count;
	}
	
	/// <summary>
	/// The limits element, directly under the root: one child per listed kind holding its limit.
	/// </summary>
	public static void WriteXML(XmlNode root)
	{
		XmlElement settings = XMLHelper.WriteNode(root, "UnitSettings");
		foreach(string unit in UNITS)
		{
			XMLHelper.WriteNode(settings, unit, GetUnitLimit(unit));
		}
	}
	
	/// <summary>
	/// Reads the limits before the units are made, so that what the load creates already sees
	/// them; counts come from the units themselves.
	/// </summary>
	public static void PreTemporaryReadXML(XmlNode doc)
	{
		ReadLimits(doc);
	}
	
	public static void ReadXML(XmlNode doc)
	{
		ReadLimits(doc);
	}
	
	private static void ReadLimits(XmlNode doc)
	{
		XmlNode settings = doc.SelectSingleNode("/Game/UnitSettings");
		if(settings == null)
		{
			return;
		}
		foreach(string unit in UNITS)
		{
			if(XMLHelper.NodeExists(settings, unit))
			{
				SetUnitLimit(unit, XMLHelper.ReadIntNode(settings, unit));
			}
		}
	}
}
