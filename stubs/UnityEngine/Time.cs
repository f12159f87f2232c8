// Stand-in of the engine's Time: game time advanced by the host's frames (1/30 s each, scaled by timeScale).
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameStep = 1f / 30f;
		internal static double s_Time;
		private static double s_FixedTime;
		private static float s_DeltaTime;
		private static float s_TimeScale = 1f;
		private static float s_FixedDeltaTime = FrameStep;
		private static int s_FrameCount;
		private static bool s_InFixedStep;
		private static Stopwatch s_Clock = Stopwatch.StartNew();

		// Inside FixedUpdate these read the fixed step, as in the engine.
		public static float time
		{
			get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value; }
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		// Wall-clock seconds since the engine started (or was reset).
		public static float realtimeSinceStartup
		{
			get { return (float)s_Clock.Elapsed.TotalSeconds; }
		}

		internal static void BeginFrame()
		{
			s_FrameCount++;
			s_DeltaTime = FrameStep * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		// One more fixed step fits in the game time reached: FixedUpdate runs for it.
		internal static bool NextFixedStep()
		{
			if (s_FixedDeltaTime <= 0f || s_FixedTime + s_FixedDeltaTime > s_Time + 1e-6)
			{
				s_InFixedStep = false;
				return false;
			}
			s_FixedTime += s_FixedDeltaTime;
			s_InFixedStep = true;
			return true;
		}

		internal static void EndFixedSteps()
		{
			s_InFixedStep = false;
		}

		internal static void Reset()
		{
			s_Time = 0;
			s_FixedTime = 0;
			s_DeltaTime = 0f;
			s_TimeScale = 1f;
			s_FixedDeltaTime = FrameStep;
			s_FrameCount = 0;
			s_InFixedStep = false;
			s_Clock = Stopwatch.StartNew();
		}
	}
}
