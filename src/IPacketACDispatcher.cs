/// <summary>
/// A source of anti-creeper packets (refineries, supply drones carrying AC): sends one to the unit
/// and returns false when it holds none.
/// </summary>
public interface IPacketACDispatcher
{
	bool DispatchPacketAC(UnitManager target);
}
