// Stand-in of the engine's Application: scene loads (performed by Engine at the end of the frame), quit requests, URLs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		PS3 = 9,
		XBOX360 = 10,
		Android = 11,
		NaCl = 12,
		LinuxPlayer = 13
	}

	public static class Application
	{
		internal static string s_LoadedLevelName = "";
		internal static bool s_QuitCancelled;
		private static readonly List<string> s_OpenedURLs = new List<string>();

		// The scene to load is built at the end of the current frame.
		public static void LoadLevel(string name)
		{
			Engine.s_PendingLevel = name;
		}

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
		}

		public static int targetFrameRate { get; set; } = -1;

		// Set by Quit; the host (Engine.Quit) then sends OnApplicationQuit.
		public static bool quitRequested { get; set; }

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void CancelQuit()
		{
			s_QuitCancelled = true;
		}

		// Recorded, nothing is opened.
		public static List<string> openedURLs
		{
			get { return s_OpenedURLs; }
		}

		public static void OpenURL(string url)
		{
			s_OpenedURLs.Add(url);
		}

		public static RuntimePlatform platform
		{
			get
			{
				switch (Environment.OSVersion.Platform)
				{
					case PlatformID.Win32NT:
					case PlatformID.Win32S:
					case PlatformID.Win32Windows:
					case PlatformID.WinCE:
						return RuntimePlatform.WindowsPlayer;
					case PlatformID.MacOSX:
						return RuntimePlatform.OSXPlayer;
					default:
						return RuntimePlatform.LinuxPlayer;
				}
			}
		}

		public static bool isEditor
		{
			get { return false; }
		}

		internal static void Reset()
		{
			s_LoadedLevelName = "";
			s_QuitCancelled = false;
			s_OpenedURLs.Clear();
			quitRequested = false;
			targetFrameRate = -1;
		}
	}
}
