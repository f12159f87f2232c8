// Stand-in of the engine's GUI Event: one event per OnGUI pass, made from the host-set mouse input.
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		Repaint = 7,
		repaint = 7
	}

	public sealed class Event
	{
		public static Event current;

		public EventType type;
		public int button;
		Vector2 m_ScreenMouse;

		/// <summary>
		/// Mouse position in GUI coordinates (y down from the top), relative to the current area or
		/// scroll view.
		/// </summary>
		public Vector2 mousePosition
		{
			get { return m_ScreenMouse - GUILayoutUtility.ClipOrigin; }
			set { m_ScreenMouse = value + GUILayoutUtility.ClipOrigin; }
		}

		/// <summary>
		/// A mouse button pressed or released this frame makes the pass a MouseDown or MouseUp event;
		/// otherwise it is a Repaint.
		/// </summary>
		internal static void BeginPass()
		{
			Event e = new Event();
			e.type = EventType.Repaint;
			for (int b = 0; b < 3; b++)
			{
				if (Input.GetMouseButtonDown(b) || Input.GetMouseButtonUp(b))
				{
					e.type = Input.GetMouseButtonDown(b) ? EventType.MouseDown : EventType.MouseUp;
					e.button = b;
					break;
				}
			}
			Vector3 mouse = Input.mousePosition;
			e.m_ScreenMouse = new Vector2(mouse.x, Screen.height - mouse.y);
			current = e;
		}
	}
}
