// Stand-in of EZ GUI's SpriteRoot: the base of its sprites, holding the colour the sprite is tinted with (nothing is drawn).
using UnityEngine;

public abstract class SpriteRoot : MonoBehaviour
{
	public Color color = Color.white;

	public virtual void SetColor(Color c)
	{
		color = c;
	}
}
