// Stand-in of the engine's QualitySettings and SystemInfo: the values the game reads and sets; nothing is drawn, so there is no graphics device.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;

		// One quality level.
		public static int GetQualityLevel()
		{
			return 0;
		}

		internal static void Reset()
		{
			vSyncCount = 1;
		}
	}

	public static class SystemInfo
	{
		public static int graphicsShaderLevel
		{
			get { return 0; }
		}
	}
}
