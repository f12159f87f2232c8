// Stand-in of NGUI 2's UISlider: a value 0..1; each change (and the first value at start) is sent as functionName(value) to eventReceiver.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public static UISlider current;

	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";

	[SerializeField]
	private float rawValue = 1f;

	private bool mStarted = false;

	public float sliderValue
	{
		get
		{
			return rawValue;
		}
		set
		{
			Set(value, false);
		}
	}

	private void Start()
	{
		mStarted = true;
		Set(rawValue, true);
	}

	private void Set(float input, bool force)
	{
		float val = Mathf.Clamp01(input);
		if (val < 0.001f)
		{
			val = 0f;
		}
		float prev = rawValue;
		rawValue = val;
		if (force || prev != val)
		{
			if (mStarted && eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				current = this;
				eventReceiver.SendMessage(functionName, val, SendMessageOptions.DontRequireReceiver);
				current = null;
			}
		}
	}
}
