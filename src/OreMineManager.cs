/// <summary>
/// Built on an ore deposit, it digs the deposit's productionRate ore a second and sends each full
/// unit of ore in an ore packet to its command node, which refines it into anti-creeper.
/// </summary>
public class OreMineManager : UnitManager
{
	[System.NonSerialized]
	public OreDepositManager deposit;
	
	protected override void Register()
	{
		GameSpace.instance.oreMines.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.oreMines.Remove(this);
	}
	
	protected override void UnitUpdate()
	{
		if(deposit == null || deposit.destroyed)
		{
			deposit = null;
			foreach(OreDepositManager odm in GameSpace.instance.oreDeposits)
			{
				if(odm.gameSpaceX == gameSpaceX && odm.gameSpaceY == gameSpaceY && !odm.destroyed)
				{
					deposit = odm;
				}
			}
			if(deposit == null)
			{
				return;
			}
		}
		if(!base.enabled)
		{
			return;
		}
		if(ammo < MAX_AMMO)
		{
			ammo += deposit.productionRate / 30f * NumenManager.GetTechFactor("TechOreEfficiency");
		}
		CommandNodeManager cn = primaryCommandNode;
		if(ammo >= 1 && cn != null && !cn.destroyed && cn.receiveOrePackets && cn.refineryManager.containedAC < cn.refineryManager.TANK_SIZE)
		{
			ammo -= 1;
			PacketManager.GetPacket(PacketManager.PACKET_TYPE.ORE, this, cn);
		}
	}
}
