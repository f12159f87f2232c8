// Stand-in of NGUI 2's UIDraggablePanel: a panel whose content is dragged (scrolled) by moving the panel; ResetPosition scrolls back to the start.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	private bool mHasStart = false;
	private Vector3 mStartPosition;

	private void Awake()
	{
		mStartPosition = transform.localPosition;
		mHasStart = true;
	}

	/// <summary>Moves the panel back to where it was before any drag, so the content's start is in view.</summary>
	public void ResetPosition()
	{
		if (mHasStart)
		{
			transform.localPosition = mStartPosition;
		}
	}
}
