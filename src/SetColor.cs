using UnityEngine;

/// <summary>
/// Fades the text of its object once per tick: in by fadeInRate up to opaque, held for fadeDelay
/// ticks, then out by fadeRate; the object is destroyed once it is transparent again.
/// </summary>
public class SetColor : MonoBehaviour
{
	// Colour of the text; its alpha is where the fade starts (0 in the epilogue's text).
	public Color color = new Color(1f, 1f, 1f, 0f);
	public float fadeInRate = 0.05f;
	public int fadeDelay = 0;
	public float fadeRate = 0.03f;

	private Material material;
	private bool fadingIn = true;
	private int delayCount = 0;

	void Awake()
	{
		material = GetComponent<MeshRenderer>().material;
		material.SetColor("_Color", color);
	}

	void FixedUpdate()
	{
		// The alpha is read back each tick, so a caller that sets the text opaque skips the fade in.
		float alpha = material.GetColor("_Color").a;
		if (fadingIn)
		{
			alpha += fadeInRate;
			if (alpha >= 1f)
			{
				alpha = 1f;
				fadingIn = false;
			}
		}
		else if (delayCount < fadeDelay)
		{
			delayCount++;
		}
		else
		{
			alpha -= fadeRate;
			if (alpha <= 0f)
			{
				Destroy(gameObject);
				return;
			}
		}
		material.SetColor("_Color", new Color(color.r, color.g, color.b, alpha));
	}
}
