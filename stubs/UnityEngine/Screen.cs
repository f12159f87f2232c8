// Stand-in of the engine's Screen: the game window's size and mode (1280x720 windowed on a 1920x1080 60 Hz display by default).
namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public Resolution(int width, int height, int refreshRate)
		{
			this.width = width;
			this.height = height;
			this.refreshRate = refreshRate;
		}
	}

	public static class Screen
	{
		private static readonly Resolution s_Display = new Resolution(1920, 1080, 60);
		private static readonly Resolution[] s_Modes =
		{
			new Resolution(640, 480, 60),
			new Resolution(800, 600, 60),
			new Resolution(1024, 768, 60),
			new Resolution(1280, 720, 60),
			new Resolution(1280, 1024, 60),
			new Resolution(1366, 768, 60),
			new Resolution(1600, 900, 60),
			new Resolution(1920, 1080, 60)
		};
		private static int s_Width = 1280;
		private static int s_Height = 720;
		private static bool s_FullScreen;

		// Where the window sits on the desktop (read and set by the game's WindowUtil).
		public static int windowX;
		public static int windowY;

		public static int width
		{
			get { return s_Width; }
		}

		public static int height
		{
			get { return s_Height; }
		}

		public static bool fullScreen
		{
			get { return s_FullScreen; }
		}

		// The display's mode: the desktop's when windowed, the chosen size when full screen.
		public static Resolution currentResolution
		{
			get { return s_FullScreen ? new Resolution(s_Width, s_Height, s_Display.refreshRate) : s_Display; }
		}

		// The display's full-screen modes, smallest first.
		public static Resolution[] resolutions
		{
			get { return (Resolution[])s_Modes.Clone(); }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
			s_FullScreen = fullscreen;
		}

		internal static void Reset()
		{
			s_Width = 1280;
			s_Height = 720;
			s_FullScreen = false;
			windowX = 0;
			windowY = 0;
		}
	}
}
