// Stand-in of NGUI 2's UIFilledSprite: a UISprite drawn filled to fillAmount (0..1).
using UnityEngine;

public class UIFilledSprite : UISprite
{
	[SerializeField]
	private float mFillAmount = 1f;

	public float fillAmount
	{
		get
		{
			return mFillAmount;
		}
		set
		{
			mFillAmount = Mathf.Clamp01(value);
		}
	}
}
