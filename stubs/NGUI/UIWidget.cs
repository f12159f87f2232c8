// Stand-in of NGUI 2's UIWidget: the colour a widget is drawn with (nothing is drawn).
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	[SerializeField]
	private Color mColor = Color.white;

	public Color color
	{
		get
		{
			return mColor;
		}
		set
		{
			mColor = value;
		}
	}
}
