// Stand-in of NGUI 2's UICamera: nothing is ray-cast; the host (start or test) names the object under the mouse and the event is delivered to it as NGUI does.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>Hit of the last event; its collider (and so its transform) is the object the event went to.</summary>
	public static RaycastHit lastHit;

	/// <summary>Object the mouse is over, null when over no widget.</summary>
	public static GameObject hoveredObject;

	/// <summary>-1 left mouse button, -2 right, -3 middle, as in NGUI.</summary>
	public static int currentTouchID = -1;

	/// <summary>Screen position of the last event.</summary>
	public static Vector2 lastTouchPosition = Vector2.zero;

	/// <summary>Seconds the mouse rests over a widget before it is sent OnTooltip(true).</summary>
	public float tooltipDelay = 1f;

	// The object showing its tooltip, and the game time the mouse came onto the hovered object
	// (-1 when no tooltip is waiting).
	private static GameObject mTooltip;
	private static float mHoverTime = -1f;

	/// <summary>As NGUI: the hovered object gets OnTooltip(true) once the mouse has rested on it for tooltipDelay.</summary>
	private void Update()
	{
		if (mHoverTime >= 0f && hoveredObject != null && Time.time >= mHoverTime + tooltipDelay)
		{
			mHoverTime = -1f;
			mTooltip = hoveredObject;
			mTooltip.SendMessage("OnTooltip", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>A shown tooltip gets OnTooltip(false); a waiting one is dropped.</summary>
	private static void HideTooltip()
	{
		mHoverTime = -1f;
		if (mTooltip != null)
		{
			GameObject go = mTooltip;
			mTooltip = null;
			go.SendMessage("OnTooltip", false, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// A click with the left button on go at the current mouse position: OnClick is sent to go. Like a
	/// ray, it reaches only an active object whose collider is enabled; returns whether it did.
	/// </summary>
	public static bool Click(GameObject go)
	{
		if (!Hit(go))
		{
			return false;
		}
		hoveredObject = go;
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>The left button goes down (or up) over go: OnPress(isPressed) is sent to go.</summary>
	public static bool Press(GameObject go, bool isPressed)
	{
		if (!Hit(go))
		{
			return false;
		}
		hoveredObject = go;
		HideTooltip();
		go.SendMessage("OnPress", isPressed, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>The mouse enters (or leaves) go: OnHover(isOver) is sent to go.</summary>
	public static bool Hover(GameObject go, bool isOver)
	{
		if (isOver)
		{
			if (!Hit(go))
			{
				return false;
			}
			HideTooltip();
			hoveredObject = go;
			mHoverTime = Time.time;
		}
		else if (hoveredObject == go)
		{
			HideTooltip();
			hoveredObject = null;
		}
		go.SendMessage("OnHover", isOver, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	public static bool IsHighlighted(GameObject go)
	{
		return hoveredObject != null && hoveredObject == go;
	}

	private static bool Hit(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return false;
		}
		Collider col = go.GetComponent<Collider>();
		if (col == null || !col.enabled)
		{
			return false;
		}
		currentTouchID = -1;
		Vector3 mouse = Input.mousePosition;
		lastTouchPosition = new Vector2(mouse.x, mouse.y);
		lastHit = new RaycastHit();
		lastHit.collider = col;
		lastHit.point = go.transform.position;
		return true;
	}
}
