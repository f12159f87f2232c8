// Stand-in of NGUI 2's UISprite: a widget showing a named sprite of its atlas (no atlas; the name is kept).
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField]
	private string mSpriteName = "";

	public string spriteName
	{
		get
		{
			return mSpriteName;
		}
		set
		{
			mSpriteName = value;
		}
	}
}
