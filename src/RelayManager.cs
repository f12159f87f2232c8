/// <summary>
/// A network node with a long CONNECTION_RANGE; it only passes connections and packets on.
/// </summary>
public class RelayManager : UnitManager
{
}
