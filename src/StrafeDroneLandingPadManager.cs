/// <summary>The pad of a strafer, a drone that shoots creeper along its run.</summary>
public class StrafeDroneLandingPadManager : LandingPadManager
{
}
