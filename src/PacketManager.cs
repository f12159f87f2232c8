/*
 * Moves pooled packets tick by tick from a source unit to a target along waypoints taken from
 * PathFinder.GetTravelPath. GetPacket takes a packet from the pool for its type, resets it and
 * lays out its route. GameUpdate then advances it until Finish hands the payload over and returns
 * it to the same pool. WriteXML saves only the unfinished part of the route, and ReadXML rebuilds
 * the route from the saved position.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A packet on its way from a dispatcher to a unit, along the network path it was given. Packets
/// come from the three GameSpace pools (energy packets, ore, anti-creeper) and go back to their
/// pool when they arrive or their target is gone.
/// </summary>
public class PacketManager : MonoBehaviour
{
	/// <summary>
	/// AC and ORE packets each have their own pool; the other three types share packetPool.
	/// </summary>
	public enum PACKET_TYPE
	{
		CONSTRUCTION,
		AMMO,
		OPERATE,
		AC,
		ORE
	}
	
	// world units per tick
	public float SPEED = 3f;
	
	[System.NonSerialized]
	public PACKET_TYPE packetType;
	/// <summary>
	/// True while the packet sits in its pool, so GameUpdate ignores it; GetPacket clears it.
	/// </summary>
	[System.NonSerialized]
	public bool destroyed = true;
	[System.NonSerialized]
	public UnitManager source;
	[System.NonSerialized]
	public UnitManager target;
	[System.NonSerialized]
	public float payload = 1f;
	
	/// <summary>
	/// World positions at z -0.5; nextWaypoint is the one being travelled toward, and reaching
	/// Count ends the route.
	/// </summary>
	private List<Vector3> waypoints = new List<Vector3>();
	private int nextWaypoint = 0;
	
	public static PacketManager GetPacket(PACKET_TYPE packetType, UnitManager source, UnitManager target)
	{
		ManagerPool<PacketManager> pool = GetPool(packetType);
		PacketManager packet = pool.Get();
		packet.packetType = packetType;
		packet.source = source;
		packet.target = target;
		packet.payload = 1f;
		packet.destroyed = false;
		packet.waypoints.Clear();
		packet.nextWaypoint = 0;
		Renderer r = packet.GetComponent<Renderer>();
		if(r != null)
		{
			r.enabled = true;
		}
		// With a null source no waypoints are laid, so a packet whose target is alive finishes as
		// arrived on its first GameUpdate.
		if(source != null && target != null)
		{
			List<UnitManager> path = PathFinder.GetTravelPath(source, target);
			if(path != null && path.Count > 1)
			{
				foreach(UnitManager um in path)
				{
					packet.waypoints.Add(new Vector3(um.coordX, um.coordY, -0.5f));
				}
			}
			else
			{
				// With no network path, or a one-unit path, the packet flies straight from source
				// to target.
				packet.waypoints.Add(new Vector3(source.coordX, source.coordY, -0.5f));
				packet.waypoints.Add(new Vector3(target.coordX, target.coordY, -0.5f));
			}
			packet.transform.localPosition = packet.waypoints[0];
			packet.nextWaypoint = 1;
		}
		return packet;
	}
	
	private static ManagerPool<PacketManager> GetPool(PACKET_TYPE packetType)
	{
		if(packetType == PACKET_TYPE.AC)
		{
			return GameSpace.instance.packetACPool;
		}
		if(packetType == PACKET_TYPE.ORE)
		{
			return GameSpace.instance.packetOrePool;
		}
		return GameSpace.instance.packetPool;
	}
	
	/// <summary>Moves SPEED along the path; at its end the payload is handed over.</summary>
	public void GameUpdate()
	{
		if(destroyed)
		{
			return;
		}
		if(target == null || target.destroyed)
		{
			Finish(false);
			return;
		}
		// Example: SPEED 3 with two TechPacketSpeed levels (factor 1.2) gives 3.6; from (0,0) past
		// a waypoint at (2,0) toward (2,5), it uses 2 to reach (2,0) and ends at (2,1.6).
		float step = SPEED * NumenManager.GetTechFactor("TechPacketSpeed");
		Vector3 pos = transform.localPosition;
		while(step > 0 && nextWaypoint < waypoints.Count)
		{
			Vector3 wp = waypoints[nextWaypoint];
			float d = Vector2.Distance(new Vector2(pos.x, pos.y), new Vector2(wp.x, wp.y));
			// A duplicate waypoint gives d = 0 and is taken here, so step / d below never divides
			// by zero.
			if(d <= step)
			{
				pos = wp;
				step -= d;
				nextWaypoint++;
			}
			else
			{
				pos = pos + (wp - pos) * (step / d);
				step = 0;
			}
		}
		transform.localPosition = pos;
		if(nextWaypoint >= waypoints.Count)
		{
			Finish(true);
		}
	}
	
	private void Finish(bool arrived)
	{
		// Set first, so any later GameUpdate on this packet returns at once.
		destroyed = true;
		if(target != null)
		{
			// Ore for a command node goes to its refinery and only on a live arrival; every other
			// case tells the target whether the payload was delivered.
			if(packetType == PACKET_TYPE.ORE && target is CommandNodeManager)
			{
				if(arrived && !target.destroyed)
				{
					(target as CommandNodeManager).refineryManager.AddOre(payload);
				}
			}
			else
			{
				target.PacketArrived(packetType, payload, arrived && !target.destroyed);
			}
		}
		source = null;
		target = null;
		Renderer r = GetComponent<Renderer>();
		if(r != null)
		{
			r.enabled = false;
		}
		GetPool(packetType).Pool(this);
	}
	
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "Packet");
		XMLHelper.WriteNode(node, "t", (int)packetType);
		XMLHelper.WriteNode(node, "s", source != null ? source.unitUID : -1);
		XMLHelper.WriteNode(node, "d", target != null ? target.unitUID : -1);
		XMLHelper.WriteNode(node, "p", payload);
		XMLHelper.WriteNode(node, "x", transform.localPosition.x);
		XMLHelper.WriteNode(node, "y", transform.localPosition.y);
		// Only waypoints not yet reached are saved, and invariant culture keeps decimal commas
		// from clashing with the comma ReadXML splits on.
		string[] path = new string[waypoints.Count - nextWaypoint];
		for(int i = nextWaypoint; i < waypoints.Count; i++)
		{
			path[i - nextWaypoint] = waypoints[i].x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + waypoints[i].y.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		XMLHelper.WriteNode(node, "w", path);
		return node;
	}
	
	/// <summary>
	/// Source and target are found again by UID; the target counts the packet as coming again.
	/// A packet whose target is not in the game is dropped.
	/// </summary>
	public void ReadXML(XmlNode node)
	{
		payload = (float)XMLHelper.ReadDoubleNode(node, "p");
		UnitManager um;
		source = GameSpace.instance.unitUIDTable.TryGetValue(XMLHelper.ReadIntNode(node, "s"), out um) ? um : null;
		target = GameSpace.instance.unitUIDTable.TryGetValue(XMLHelper.ReadIntNode(node, "d"), out um) ? um : null;
		transform.localPosition = new Vector3((float)XMLHelper.ReadDoubleNode(node, "x"), (float)XMLHelper.ReadDoubleNode(node, "y"), -0.5f);
		waypoints.Clear();
		// The saved position becomes waypoint 0, so saved at (4,2) with two waypoints left gives
		// three entries and nextWaypoint 1.
		waypoints.Add(transform.localPosition);
		foreach(string s in XMLHelper.ReadStringArrayNode(node, "w"))
		{
			string[] xy = s.Split(',');
			waypoints.Add(new Vector3(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture), -0.5f));
		}
		nextWaypoint = 1;
		if(target == null)
		{
			Finish(false);
			return;
		}
		// Ore packets are not counted; AC payloads add to incomingPacketACs, and all other types
		// add to incomingPackets.
		if(packetType != PACKET_TYPE.ORE)
		{
			target.incomingPackets += packetType == PACKET_TYPE.AC ? 0 : payload;
			target.incomingPacketACs += packetType == PACKET_TYPE.AC ? payload : 0;
		}
	}
}
