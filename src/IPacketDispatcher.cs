/// <summary>
/// A source of energy packets (command nodes, landed supply drones): sends one packet of the
/// given type to the unit and returns false when it has not the energy for it.
/// </summary>
public interface IPacketDispatcher
{
	bool DispatchPacket(UnitManager target, PacketManager.PACKET_TYPE packetType);
}
