// Stand-in of the engine's immediate-mode GUI: nothing is drawn; each OnGUI pass records its controls, and input queued by the host answers them in the next pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUI
	{
		public delegate void WindowFunction(int id);

		/// <summary>
		/// One control drawn in a pass: kind ("Label", "Button", "Toggle", "TextField", "TextArea",
		/// "Box", "Texture"), its text (or the name of its image), its value (toggle state as
		/// "true"/"false", the text of a text field, else null) and its rect on the screen.
		/// </summary>
		public sealed class Control
		{
			public string kind;
			public string text;
			public string value;
			public Rect rect;
		}

		static List<Control> s_Drawn = new List<Control>();
		static List<Control> s_Pass = new List<Control>();
		static readonly List<string> s_Buttons = new List<string>();
		static readonly List<KeyValuePair<string, bool>> s_Toggles = new List<KeyValuePair<string, bool>>();
		static readonly Dictionary<int, string> s_Texts = new Dictionary<int, string>();
		static readonly List<Vector2> s_Clicks = new List<Vector2>();
		static int s_TextIndex;
		static GUISkin s_Skin;

		/// <summary>
		/// The controls of the last completed pass, in drawing order.
		/// </summary>
		public static List<Control> Drawn { get { return s_Drawn; } }

		/// <summary>
		/// The next pass's first Button with this text returns true.
		/// </summary>
		public static void QueueButton(string text)
		{
			s_Buttons.Add(text ?? "");
		}

		/// <summary>
		/// The next pass's first Toggle with this text returns value.
		/// </summary>
		public static void QueueToggle(string text, bool value)
		{
			s_Toggles.Add(new KeyValuePair<string, bool>(text ?? "", value));
		}

		/// <summary>
		/// A mouse click at x, y (screen pixels, origin top left, as the drawn rects): the next pass's
		/// first Button whose rect holds the point returns true.
		/// </summary>
		public static void QueueClick(float x, float y)
		{
			s_Clicks.Add(new Vector2(x, y));
		}

		/// <summary>
		/// The next pass's index-th text field or text area (counted from 0 in drawing order) returns text.
		/// </summary>
		public static void QueueText(int index, string text)
		{
			s_Texts[index] = text ?? "";
		}

		public static void BeginFrame()
		{
			s_Pass = new List<Control>();
			s_TextIndex = 0;
			GUILayoutUtility.BeginPass();
			Event.BeginPass();
		}

		/// <summary>
		/// Ends the pass: its controls become Drawn, and queued input nothing took is dropped.
		/// </summary>
		public static void EndFrame()
		{
			s_Drawn = s_Pass;
			s_Buttons.Clear();
			s_Toggles.Clear();
			s_Texts.Clear();
			s_Clicks.Clear();
			Event.current = null;
		}

		public static void Reset()
		{
			s_Drawn = new List<Control>();
			s_Pass = new List<Control>();
			s_Buttons.Clear();
			s_Toggles.Clear();
			s_Texts.Clear();
			s_Clicks.Clear();
			s_TextIndex = 0;
			s_Skin = null;
			color = Color.white;
			contentColor = Color.white;
			backgroundColor = Color.white;
			GUIUtility.hotControl = 0;
			GUILayoutUtility.BeginPass();
			Event.current = null;
		}

		public static Color color = Color.white;
		public static Color contentColor = Color.white;
		public static Color backgroundColor = Color.white;

		/// <summary>
		/// The skin in use; null sets back the default skin.
		/// </summary>
		public static GUISkin skin
		{
			get
			{
				if (s_Skin == null)
				{
					s_Skin = new GUISkin();
					s_Skin.name = "Default";
				}
				return s_Skin;
			}
			set { s_Skin = value; }
		}

		// Records a control; rect is in the coordinates of the current area or scroll view.
		internal static void Record(string kind, GUIContent content, string value, Rect rect)
		{
			Control c = new Control();
			c.kind = kind;
			c.text = content.text;
			if (string.IsNullOrEmpty(c.text) && content.image != null)
			{
				c.text = content.image.name;
			}
			c.value = value;
			Vector2 origin = GUILayoutUtility.ClipOrigin;
			c.rect = new Rect(rect.x + origin.x, rect.y + origin.y, rect.width, rect.height);
			s_Pass.Add(c);
		}

		internal static bool Pressed(GUIContent content)
		{
			int i = s_Buttons.IndexOf(content.text ?? "");
			if (i < 0 && content.image != null)
			{
				i = s_Buttons.IndexOf(content.image.name);
			}
			if (i < 0)
			{
				// A queued click inside the button just recorded.
				Rect r = s_Pass[s_Pass.Count - 1].rect;
				i = s_Clicks.FindIndex(p => r.Contains(p));
				if (i < 0)
				{
					return false;
				}
				s_Clicks.RemoveAt(i);
				return true;
			}
			s_Buttons.RemoveAt(i);
			return true;
		}

		internal static bool Toggled(bool value, GUIContent content)
		{
			for (int i = 0; i < s_Toggles.Count; i++)
			{
				if (s_Toggles[i].Key == (content.text ?? ""))
				{
					value = s_Toggles[i].Value;
					s_Toggles.RemoveAt(i);
					break;
				}
			}
			return value;
		}

		internal static string Typed(string text)
		{
			string typed;
			return s_Texts.TryGetValue(s_TextIndex++, out typed) ? typed : text;
		}

		public static void Label(Rect position, string text)
		{
			Label(position, text, skin.label);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("Label", new GUIContent(text), null, position);
		}

		public static bool Button(Rect position, string text)
		{
			return Button(position, text, skin.button);
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			GUIContent content = new GUIContent(text);
			Record("Button", content, null, position);
			return Pressed(content);
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", new GUIContent(text), null, position);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			DrawTexture(position, image, ScaleMode.StretchToFill);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			if (image == null)
			{
				Debug.LogWarning("null texture passed to GUI.DrawTexture");
				return;
			}
			Record("Texture", new GUIContent(image), null, position);
		}

		/// <summary>
		/// No control takes keyboard focus here, so this is always empty.
		/// </summary>
		public static string GetNameOfFocusedControl()
		{
			return "";
		}
	}

	public class GUIUtility
	{
		/// <summary>
		/// The control the mouse is held on; 0 since controls here are not pressed by the mouse.
		/// </summary>
		public static int hotControl;
	}
}
