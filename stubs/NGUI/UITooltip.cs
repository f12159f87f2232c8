// Stand-in of NGUI 2's UITooltip: the scene's tooltip; ShowText puts a text in its label and shows it, an empty text hides it.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
	private static UITooltip mInstance;

	public UILabel text;

	private void Awake()
	{
		mInstance = this;
	}

	private void OnDestroy()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}

	public static void ShowText(string tooltipText)
	{
		if (mInstance != null && mInstance.text != null)
		{
			bool show = !string.IsNullOrEmpty(tooltipText);
			if (show)
			{
				mInstance.text.text = tooltipText;
			}
			Color c = mInstance.text.color;
			c.a = show ? 1f : 0f;
			mInstance.text.color = c;
		}
	}
}
