/// <summary>
/// Holds creeper off the cells within RADIUS: each tick it removes up to PUSH creeper from each
/// of them, using AMMO_PER_TICK of the energy it is sent (operate packets).
/// </summary>
public class ShieldGeneratorManager : MoveManager
{
	public float RADIUS = 5f;
	public int PUSH = 100000;
	public float AMMO_PER_TICK = 0.01f;
	
	protected override void Register()
	{
		GameSpace.instance.shieldGenerators.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.shieldGenerators.Remove(this);
	}
	
	protected override PacketManager.PACKET_TYPE GetAmmoPacketType()
	{
		return PacketManager.PACKET_TYPE.OPERATE;
	}
	
	protected override void UnitUpdate()
	{
		if(!base.enabled || ammo < AMMO_PER_TICK)
		{
			return;
		}
		if(RemoveCreeperInCircle(gameSpaceX, gameSpaceY, RADIUS, PUSH) > 0)
		{
			ammo -= AMMO_PER_TICK;
		}
	}
}
