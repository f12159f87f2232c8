// Stand-in of NGUI 2's UICheckbox: a checked state toggled by a click; each change is sent as functionName(isChecked) to eventReceiver; checkboxes sharing a radioButtonRoot are exclusive.
using UnityEngine;

/// <summary>
/// A click flips the state; Start reports the initial state, and in a radio group checking one
/// unchecks the rest, while unchecking needs optionCanBeNone.
/// </summary>
public class UICheckbox : MonoBehaviour
{
	public static UICheckbox current;

	public bool startsChecked = true;
	public Transform radioButtonRoot;
	public bool optionCanBeNone = false;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";

	private bool mChecked = true;
	private bool mStarted = false;

	public bool isChecked
	{
		get
		{
			return mChecked;
		}
		set
		{
			if (radioButtonRoot == null || value || optionCanBeNone || !mStarted)
			{
				Set(value);
			}
		}
	}

	private void Awake()
	{
		mChecked = startsChecked;
	}

	private void Start()
	{
		if (eventReceiver == null)
		{
			eventReceiver = gameObject;
		}
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked);
	}

	private void OnClick()
	{
		if (enabled)
		{
			isChecked = !isChecked;
		}
	}

	private void Set(bool state)
	{
		if (!mStarted)
		{
			mChecked = state;
			startsChecked = state;
		}
		else if (mChecked != state)
		{
			if (radioButtonRoot != null && state)
			{
				UICheckbox[] cbs = radioButtonRoot.GetComponentsInChildren<UICheckbox>(true);
				for (int i = 0; i < cbs.Length; i++)
				{
					UICheckbox cb = cbs[i];
					if (cb != this && cb.radioButtonRoot == radioButtonRoot)
					{
						cb.Set(false);
					}
				}
			}
			mChecked = state;
			current = this;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
			}
			current = null;
		}
	}
}
