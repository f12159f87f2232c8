using System.Linq;
using UnityEngine;
using Xunit;

// The first-commit files that need only the engine, run as a scene runs them.
public class EngineOnlyTests
{
	public EngineOnlyTests()
	{
		Engine.Reset();
	}

	[Fact]
	public void BrightColorWalksTheRingAndReadsItBack()
	{
		Color c = BrightColor.GetColor(300);
		Assert.Equal(211, Mathf.RoundToInt(c.r * 255));
		Assert.Equal(1f, c.g);
		Assert.Equal(0f, c.b);
		Assert.Equal(Color.white, BrightColor.GetColor(1536));
		for (int v = 0; v < 1535; v++)
		{
			// At the start of each sector after the first the colour is the previous sector's end.
			int expected = v % 256 == 0 && v > 0 ? v - 1 : v;
			Assert.Equal(expected, BrightColor.GetValue(BrightColor.GetColor(v)));
		}
		// The last hue is red again.
		Assert.Equal(0, BrightColor.GetValue(BrightColor.GetColor(1535)));
		Assert.Equal(1535, BrightColor.GetValue(Color.gray));
	}

	[Fact]
	public void FixedSizedQueueDropsTheOldest()
	{
		FixedSizedQueue<float> queue = new FixedSizedQueue<float>(3);
		for (int i = 1; i <= 5; i++)
		{
			queue.Enqueue(i);
		}
		Assert.Equal(new float[] { 3, 4, 5 }, queue.ToArray());
	}
}
