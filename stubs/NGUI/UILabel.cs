// Stand-in of NGUI 2's UILabel: a widget showing a text.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField]
	private string mText = "";

	public string text
	{
		get
		{
			return mText;
		}
		set
		{
			mText = value ?? "";
		}
	}
}
