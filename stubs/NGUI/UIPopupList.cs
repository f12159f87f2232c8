// Stand-in of NGUI 2's UIPopupList: a list of items and the chosen one; each change of the choice is shown in textLabel and sent as functionName(selection) to eventReceiver.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public UILabel textLabel;
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	[SerializeField]
	private string mSelectedItem;

	public string selection
	{
		get
		{
			return mSelectedItem;
		}
		set
		{
			if (mSelectedItem != value)
			{
				mSelectedItem = value;
				if (textLabel != null)
				{
					textLabel.text = value;
				}
				current = this;
				if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				{
					eventReceiver.SendMessage(functionName, mSelectedItem, SendMessageOptions.DontRequireReceiver);
				}
				current = null;
			}
		}
	}

	/// <summary>With a label and nothing chosen yet, the first item is chosen.</summary>
	private void Start()
	{
		if (textLabel != null)
		{
			if (string.IsNullOrEmpty(mSelectedItem))
			{
				if (items.Count > 0)
				{
					selection = items[0];
				}
			}
			else
			{
				string s = mSelectedItem;
				mSelectedItem = null;
				selection = s;
			}
		}
	}
}
