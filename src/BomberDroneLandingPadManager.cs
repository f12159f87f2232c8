/// <summary>The pad of a bomber, a drone that drops anti-creeper along its run.</summary>
public class BomberDroneLandingPadManager : LandingPadManager
{
}
