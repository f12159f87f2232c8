// Stand-in of NGUI 2's UIInput: an editable text shown in its label.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>Label that shows the text; optional.</summary>
	public UILabel label;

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
			mText = value;
			if (label != null)
			{
				label.text = value;
			}
		}
	}
}
