// Stand-in of NGUI 2's TweenColor (with the part of UITweener it uses): moves a widget's colour from one value to another over a duration of game time.
using UnityEngine;

public class TweenColor : MonoBehaviour
{
	public Color from = Color.white;
	public Color to = Color.white;
	public float duration = 1f;

	private float mFactor = 0f;
	private UIWidget mWidget;
	private Renderer mRenderer;

	/// <summary>Colour of the widget (or else of the renderer's material) on this object or below.</summary>
	public Color color
	{
		get
		{
			Cache();
			if (mWidget != null)
			{
				return mWidget.color;
			}
			if (mRenderer != null)
			{
				return mRenderer.material.color;
			}
			return Color.black;
		}
		set
		{
			Cache();
			if (mWidget != null)
			{
				mWidget.color = value;
			}
			else if (mRenderer != null)
			{
				mRenderer.material.color = value;
			}
		}
	}

	private void Cache()
	{
		if (mWidget == null && mRenderer == null)
		{
			mWidget = GetComponentInChildren<UIWidget>();
			if (mWidget == null)
			{
				mRenderer = GetComponent<Renderer>();
			}
		}
	}

	private void Update()
	{
		mFactor += (duration > 0f) ? Time.deltaTime / duration : 1f;
		if (mFactor >= 1f)
		{
			mFactor = 1f;
			Sample(1f);
			enabled = false;
		}
		else
		{
			Sample(mFactor);
		}
	}

	private void Sample(float factor)
	{
		color = (factor >= 1f) ? to : Color.Lerp(from, to, Mathf.Clamp01(factor));
	}

	/// <summary>Starts a tween of go's colour from its current colour to color; a duration of 0 or less sets it at once.</summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = go.GetComponent<TweenColor>();
		if (comp == null)
		{
			comp = go.AddComponent<TweenColor>();
		}
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.enabled = true;
		comp.from = comp.color;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f);
			comp.enabled = false;
		}
		return comp;
	}
}
