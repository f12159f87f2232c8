using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Paths over the energy network. Two units are linked when one of them is a built network node
/// (IsRelay) and the other lies within that node's CONNECTION_RANGE; only network nodes pass a
/// path on, so other units are path ends. Distances are in cells.
/// </summary>
public static class PathFinder
{
	public static float Distance(UnitManager a, UnitManager b)
	{
		float dx = (a.coordX - b.coordX) / GameSpace.CELL_SIZE;
		float dy = (a.coordY - b.coordY) / GameSpace.CELL_SIZE;
		return Mathf.Sqrt(dx * dx + dy * dy);
	}
	
	public static bool Linked(UnitManager a, UnitManager b)
	{
		float d = Distance(a, b);
		return (a.IsRelay() && d <= a.CONNECTION_RANGE) || (b.IsRelay() && d <= b.CONNECTION_RANGE);
	}
	
	private static List<UnitManager> GetCandidates()
	{
		List<UnitManager> list = new List<UnitManager>();
		foreach(UnitManager um in GameSpace.instance.unitUIDTable.Values)
		{
			if(um != null && um.IsNetworkable())
			{
				list.Add(um);
			}
		}
		return list;
	}
	
	/// <summary>
	/// Every unit reached from start (start included); empty when start cannot be reached itself.
	/// </summary>
	public static List<UnitManager> GetNetwork(UnitManager start)
	{
		List<UnitManager> result = new List<UnitManager>();
		if(start == null || !(start.IsNetworkable() || start.IsRelay()))
		{
			return result;
		}
		List<UnitManager> candidates = GetCandidates();
		HashSet<UnitManager> visited = new HashSet<UnitManager>();
		Queue<UnitManager> queue = new Queue<UnitManager>();
		visited.Add(start);
		queue.Enqueue(start);
		while(queue.Count > 0)
		{
			UnitManager n = queue.Dequeue();
			result.Add(n);
			if(n != start && !n.IsRelay())
			{
				continue;
			}
			foreach(UnitManager m in candidates)
			{
				if(!visited.Contains(m) && Linked(n, m))
				{
					visited.Add(m);
					queue.Enqueue(m);
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// The shortest path from one unit to another over the network, both ends included; null when
	/// there is none.
	/// </summary>
	public static List<UnitManager> GetTravelPath(UnitManager from, UnitManager to)
	{
		if(from == null || to == null)
		{
			return null;
		}
		List<UnitManager> nodes = GetCandidates();
		if(!nodes.Contains(from))
		{
			nodes.Add(from);
		}
		if(!nodes.Contains(to))
		{
			nodes.Add(to);
		}
		int n = nodes.Count;
		int start = nodes.IndexOf(from);
		int goal = nodes.IndexOf(to);
		float[] dist = new float[n];
		int[] prev = new int[n];
		bool[] done = new bool[n];
		for(int i = 0; i < n; i++)
		{
			dist[i] = float.MaxValue;
			prev[i] = -1;
		}
		dist[start] = 0;
		while(true)
		{
			int u = -1;
			for(int i = 0; i < n; i++)
			{
				if(!done[i] && dist[i] < float.MaxValue && (u == -1 || dist[i] < dist[u]))
				{
					u = i;
				}
			}
			if(u == -1 || u == goal)
			{
				break;
			}
			done[u] = true;
			// only the start and network nodes pass a path on
			if(u != start && !nodes[u].IsRelay())
			{
				continue;
			}
			for(int v = 0; v < n; v++)
			{
				if(done[v] || v == u || !Linked(nodes[u], nodes[v]))
				{
					continue;
				}
				float alt = dist[u] + Distance(nodes[u], nodes[v]);
				if(alt < dist[v])
				{
					dist[v] = alt;
					prev[v] = u;
				}
			}
		}
		if(goal != start && prev[goal] == -1)
		{
			return null;
		}
		List<UnitManager> path = new List<UnitManager>();
		for(int i = goal; i != -1; i = prev[i])
		{
			path.Insert(0, nodes[i]);
		}
		return path;
	}
	
	/// <summary>Length of a path in cells; 0 for no path.</summary>
	public static float GetTravelPathDistance(List<UnitManager> path)
	{
		if(path == null || path.Count < 2)
		{
			return 0;
		}
		float d = 0;
		for(int i = 1; i < path.Count; i++)
		{
			d += Distance(path[i - 1], path[i]);
		}
		return d;
	}
	
	/// <summary>
	/// Of the command nodes that may send this type and the energy-carrying supply drones that
	/// reach the unit, the one with the shortest path to it.
	/// </summary>
	public static IPacketDispatcher FindNearestPacketDispatcher(UnitManager u, PacketManager.PACKET_TYPE packetType)
	{
		IPacketDispatcher best = null;
		float bestDistance = float.MaxValue;
		foreach(CommandNodeManager cn in GameSpace.instance.commandNodes)
		{
			if(cn.energyManager.connectedUnits.Contains(u) && GameSpace.instance.CanDispatchPacketType(cn, packetType))
			{
				float d = GetTravelPathDistance(GetTravelPath(u, cn));
				if(d != 0 && d < bestDistance)
				{
					bestDistance = d;
					best = cn;
				}
			}
		}
		foreach(SupplyDroneManager sd in GameSpace.instance.supplyDrones)
		{
			if(sd.currentResourceType != SupplyDroneManager.RESOURCE_TYPE.ENERGY || sd.connectedUnits == null || !sd.connectedUnits.Contains(u))
			{
				continue;
			}
			if(u is SupplyDroneLandingPadManager && sd.landingPadManager.energyManager.connectedUnits.Contains(u))
			{
				continue;
			}
			float d = GetTravelPathDistance(GetTravelPath(u, sd));
			if(d != 0 && d < bestDistance)
			{
				bestDistance = d;
				best = sd;
			}
		}
		return best;
	}
}
