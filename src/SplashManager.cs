using System.Globalization;
using System.Threading;

public class SplashManager
{
	/// <summary>
	/// Numbers in the game's files and settings are written with a '.' decimal point, so the
	/// process runs under the invariant culture, this thread and every thread started later.
	/// </summary>
	public static void SetDefaultCulture()
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
	}
}
