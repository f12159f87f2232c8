using UnityEngine;

/// <summary>
/// A sector entry point of the main menu. Its sprite is tinted dark while locked. It tells
/// MainMenu.instance when the mouse comes onto it and leaves it (the help popup), unless popups
/// are turned off in the settings. Leaving is handled in Update and arriving in LateUpdate, so
/// moving from one entry to the next hides the old popup before the new one shows.
/// </summary>
public class EntryManager : MonoBehaviour
{
	public Color normalColor = Color.white;
	public Color lockedColor = new Color(0.3f, 0.3f, 0.3f, 1f);
	bool _locked;
	bool over;
	bool overNow;

	public bool locked
	{
		get
		{
			return _locked;
		}
		set
		{
			_locked = value;
			SpriteRoot sprite = GetComponent<SpriteRoot>();
			if (sprite != null)
			{
				sprite.SetColor(_locked ? lockedColor : normalColor);
			}
		}
	}

	void Update()
	{
		overNow = MainMenu.instance != null && Camera.main != null && MainMenu.instance.GetGameObjectUnderMouse() == gameObject;
		if (over && !overNow)
		{
			over = false;
			if (MainMenu.instance != null)
			{
				MainMenu.instance.OnMouseExitEntryManager(this);
			}
		}
	}

	void LateUpdate()
	{
		if (!over && overNow)
		{
			over = true;
			if (!GameSettings.disablePopupMainMenu)
			{
				MainMenu.instance.OnMouseEnterEntryManager(this);
			}
		}
	}
}
