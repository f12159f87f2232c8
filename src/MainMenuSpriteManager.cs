using UnityEngine;

/// <summary>
/// One of the main menu's clickable sprites (settings, credits, dial-map device, load file, exit,
/// link). MainMenu sets highlight while the mouse is over it and locked from the unlocks in the
/// settings; the sprite's tint shows both: dark while locked, bright while highlighted.
/// </summary>
public class MainMenuSpriteManager : MonoBehaviour
{
	public Color normalColor = new Color(0.75f, 0.75f, 0.75f, 1f);
	public Color highlightColor = Color.white;
	public Color lockedColor = new Color(0.3f, 0.3f, 0.3f, 1f);
	bool _locked;
	bool _highlight;

	public bool locked
	{
		get
		{
			return _locked;
		}
		set
		{
			_locked = value;
			Refresh();
		}
	}

	public bool highlight
	{
		get
		{
			return _highlight;
		}
		set
		{
			if (_highlight != value)
			{
				_highlight = value;
				Refresh();
			}
		}
	}

	void Awake()
	{
		Refresh();
	}

	void Refresh()
	{
		SpriteRoot sprite = GetComponent<SpriteRoot>();
		if (sprite != null)
		{
			sprite.SetColor(_locked ? lockedColor : (_highlight ? highlightColor : normalColor));
		}
	}
}
