// Stand-in of EZ GUI's PackedSprite: a sprite with named frame animations, advanced by game time while playing (or by StepAnim while paused).
using System.Collections.Generic;
using UnityEngine;

public class PackedSprite : SpriteBase
{
	/// <summary>
	/// The sprite's animations, one per entry, written "name:frames:framerate[:loopCycles]",
	/// e.g. "Default:16:30" (16 frames at 30 per second, played once).
	/// </summary>
	public string[] animations = new string[0];

	private Dictionary<string, UVAnimation> anims;
	private UVAnimation curAnim;
	private bool animating = false;
	private bool paused = false;
	private float timeSinceLastFrame = 0f;

	private void Build()
	{
		if (anims != null)
		{
			return;
		}
		anims = new Dictionary<string, UVAnimation>();
		foreach (string spec in animations)
		{
			string[] parts = spec.Split(':');
			int loops = parts.Length > 3 ? int.Parse(parts[3].Trim()) : 0;
			UVAnimation anim = new UVAnimation(parts[0].Trim(), int.Parse(parts[1].Trim()), float.Parse(parts[2].Trim(), System.Globalization.CultureInfo.InvariantCulture), loops);
			anims[anim.name] = anim;
		}
	}

	/// <summary>Starts the named animation from its first frame; an unknown name leaves the sprite as it is.</summary>
	public void PlayAnim(string name)
	{
		Build();
		UVAnimation anim;
		if (!anims.TryGetValue(name, out anim))
		{
			Debug.LogWarning("The specified animation (\"" + name + "\") could not be found.");
			return;
		}
		curAnim = anim;
		curAnim.Reset();
		timeSinceLastFrame = 0f;
		animating = true;
		paused = false;
	}

	/// <summary>The animation playing (or paused), null when none.</summary>
	public UVAnimation GetCurAnim()
	{
		return curAnim;
	}

	public void PauseAnim()
	{
		paused = true;
	}

	/// <summary>Stops the animation and rewinds it; the delegate is not told.</summary>
	public void StopAnim()
	{
		animating = false;
		if (curAnim != null)
		{
			curAnim.Reset();
		}
		timeSinceLastFrame = 0f;
	}

	/// <summary>Advances the current animation by time seconds, paused or not.</summary>
	public void StepAnim(float time)
	{
		if (curAnim == null || !animating)
		{
			return;
		}
		timeSinceLastFrame += time;
		float timeBetweenFrames = 1f / curAnim.framerate;
		// A small tolerance keeps float sums of a step equal to the frame time from falling short.
		while (animating && timeSinceLastFrame >= timeBetweenFrames - 0.00001f)
		{
			timeSinceLastFrame -= timeBetweenFrames;
			if (!curAnim.NextFrame())
			{
				animating = false;
				timeSinceLastFrame = 0f;
				if (animCompleteDelegate != null)
				{
					animCompleteDelegate(this);
				}
			}
		}
	}

	private void Update()
	{
		if (animating && !paused)
		{
			StepAnim(Time.deltaTime);
		}
	}
}
