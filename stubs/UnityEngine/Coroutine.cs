// Stand-in of the engine's coroutine types: what a coroutine yields to wait (a frame, seconds of game time, another coroutine).
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	// A running coroutine; yielding it waits until it has finished.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal object m_Waiting;
		internal double m_ResumeTime;
		internal int m_LastFrame;
		internal bool m_Done;

		internal Coroutine()
		{
		}
	}
}
