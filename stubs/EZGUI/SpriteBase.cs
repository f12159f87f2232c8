// Stand-in of EZ GUI's SpriteBase: a sprite that plays frame animations and tells a delegate when one completes.
using UnityEngine;

public abstract class SpriteBase : SpriteRoot
{
	public delegate void AnimCompleteDelegate(SpriteBase sprite);

	protected AnimCompleteDelegate animCompleteDelegate;

	public void SetAnimCompleteDelegate(AnimCompleteDelegate del)
	{
		animCompleteDelegate = del;
	}
}
