// Stand-in of EZ GUI's UVAnimation: a named run of frames played at a frame rate, repeated loopCycles more times (-1: for ever).
using UnityEngine;

public class UVAnimation
{
	public string name;
	public int frameCount;
	public float framerate = 15f;
	public int loopCycles = 0;

	private int curFrame = 0;
	private int cyclesDone = 0;

	public UVAnimation(string name, int frameCount, float framerate, int loopCycles)
	{
		this.name = name;
		this.frameCount = frameCount;
		this.framerate = framerate;
		this.loopCycles = loopCycles;
	}

	public void Reset()
	{
		curFrame = 0;
		cyclesDone = 0;
	}

	/// <summary>Moves to the next frame; false when the animation has ended.</summary>
	public bool NextFrame()
	{
		if (curFrame + 1 < frameCount)
		{
			curFrame++;
			return true;
		}
		if (loopCycles < 0 || cyclesDone < loopCycles)
		{
			cyclesDone++;
			curFrame = 0;
			return true;
		}
		return false;
	}
}
