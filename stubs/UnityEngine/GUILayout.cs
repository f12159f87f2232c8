// Stand-in of the engine's automatic GUI layout: GUILayout, GUILayoutOption, GUILayoutUtility; controls are stacked in areas and groups with approximate sizes and recorded as GUI controls.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Lays out GUILayout calls in one pass: each control takes its rect at once from the group on
	/// top of a stack, whose cursor moves on by the item's size plus margins, and is then recorded
	/// through GUI.Record. Closing a group places the group as one item in its parent, sized by its
	/// contents unless Width or Height was given. Unity measures controls in a separate Layout
	/// event before placing them; here nothing is measured ahead.
	/// </summary>
	public sealed class GUILayoutOption
	{
		/// <summary>
		/// Only width, height and expand-width options exist in this stub; Unity also offers
		/// minimum, maximum and height-expansion options, which have no effect here because they do
		/// not exist.
		/// </summary>
		internal enum Type
		{
			Width,
			Height,
			ExpandWidth
		}

		internal readonly Type type;
		internal readonly float value;

		internal GUILayoutOption(Type type, float value)
		{
			this.type = type;
			this.value = value;
		}
	}

	public class GUILayoutUtility
	{
		// A vertical or horizontal run of controls. Areas and scroll views start a new coordinate space
		// (clip) whose screen position is clipX, clipY.
		sealed class Group
		{
			public bool horizontal;
			public float x, y;
			public float width;
			public float fixedWidth = -1f, fixedHeight = -1f;
			public float cx, cy;
			public float usedWidth, usedHeight;
			public RectOffset padding = new RectOffset();
			public RectOffset margin = new RectOffset();
			public float clipX, clipY;
			public bool area;
		}

		static readonly List<Group> s_Stack = new List<Group>();
		static Rect s_LastRect;

		internal static void BeginPass()
		{
			s_Stack.Clear();
			Group root = new Group();
			root.width = Screen.width;
			s_Stack.Add(root);
			s_LastRect = new Rect();
		}

		static Group Top
		{
			get
			{
				if (s_Stack.Count == 0)
				{
					BeginPass();
				}
				return s_Stack[s_Stack.Count - 1];
			}
		}

		// Screen position of the current coordinate space.
		internal static Vector2 ClipOrigin
		{
			get
			{
				if (s_Stack.Count == 0)
				{
					return Vector2.zero;
				}
				Group g = Top;
				return new Vector2(g.clipX, g.clipY);
			}
		}

		/// <summary>
		/// The rect of the last layout control or group, in the current area's coordinates.
		/// </summary>
		public static Rect GetLastRect()
		{
			return s_LastRect;
		}

		static float Option(GUILayoutOption[] options, GUILayoutOption.Type type, float none)
		{
			float v = none;
			if (options != null)
			{
				foreach (GUILayoutOption o in options)
				{
					if (o != null && o.type == type)
					{
						v = o.value;
					}
				}
			}
			return v;
		}

		// Width left for the next item of the current group.
		static float Available(RectOffset margin)
		{
			Group g = Top;
			float w = g.horizontal ? g.width - g.cx : g.width;
			return Mathf.Max(0f, w - margin.horizontal);
		}

		// Takes the next place in the current group for an item of this size.
		static Rect Place(float w, float h, RectOffset margin)
		{
			Group g = Top;
			Rect r = new Rect(g.x + g.padding.left + g.cx + margin.left, g.y + g.padding.top + g.cy + margin.top, w, h);
			if (g.horizontal)
			{
				g.cx += margin.left + w + margin.right;
				g.usedWidth = g.cx;
				g.usedHeight = Mathf.Max(g.usedHeight, margin.top + h + margin.bottom);
			}
			else
			{
				g.cy += margin.top + h + margin.bottom;
				g.usedHeight = g.cy;
				g.usedWidth = Mathf.Max(g.usedWidth, margin.left + w + margin.right);
			}
			s_LastRect = r;
			return r;
		}

		/// <summary>
		/// Rect of a control: Width/Height options win; otherwise the style's size of the content,
		/// stretched to the group's width in vertical groups (or when ExpandWidth(true) is given).
		/// </summary>
		internal static Rect GetRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			Vector2 size = style.CalcSize(content);
			float expand = Option(options, GUILayoutOption.Type.ExpandWidth, -1f);
			float w = Option(options, GUILayoutOption.Type.Width, -1f);
			if (w < 0f)
			{
				w = size.x;
				if (expand > 0f || (expand < 0f && style.stretchWidth && !Top.horizontal))
				{
					w = Mathf.Max(w, Available(style.margin));
				}
			}
			float h = Option(options, GUILayoutOption.Type.Height, -1f);
			if (h < 0f)
			{
				h = style.CalcHeight(content, w);
			}
			return Place(w, h, style.margin);
		}

		internal static void Space(float pixels)
		{
			Group g = Top;
			if (g.horizontal)
			{
				g.cx += pixels;
				g.usedWidth = g.cx;
			}
			else
			{
				g.cy += pixels;
				g.usedHeight = g.cy;
			}
		}

		internal static void BeginGroup(bool horizontal, GUIStyle style, GUILayoutOption[] options)
		{
			Group parent = Top;
			Group g = new Group();
			g.horizontal = horizontal;
			g.margin = style.margin;
			g.padding = style.padding;
			g.x = parent.x + parent.padding.left + parent.cx + g.margin.left;
			g.y = parent.y + parent.padding.top + parent.cy + g.margin.top;
			g.clipX = parent.clipX;
			g.clipY = parent.clipY;
			g.fixedWidth = Option(options, GUILayoutOption.Type.Width, -1f);
			g.fixedHeight = Option(options, GUILayoutOption.Type.Height, -1f);
			g.width = (g.fixedWidth >= 0f ? g.fixedWidth : Available(g.margin)) - g.padding.horizontal;
			s_Stack.Add(g);
		}

		/// <summary>
		/// A scroll view is a vertical group whose contents are shifted up and left by the scroll position.
		/// </summary>
		internal static void BeginScroll(Vector2 scrollPosition, GUIStyle style, GUILayoutOption[] options)
		{
			BeginGroup(false, style, options);
			Group g = Top;
			// Contents are only shifted by the scroll position and are never clipped to the view,
			// unlike Unity, which hides whatever lies outside the scroll view's visible rect.
			g.clipX += g.x + g.padding.left - scrollPosition.x;
			g.clipY += g.y + g.padding.top - scrollPosition.y;
			g.x = -g.padding.left;
			g.y = -g.padding.top;
		}

		internal static void EndGroup()
		{
			if (s_Stack.Count < 2 || Top.area)
			{
				Debug.LogError("GUILayout: Mismatched LayoutGroup.");
				return;
			}
			Group g = Top;
			s_Stack.RemoveAt(s_Stack.Count - 1);
			float w = g.fixedWidth >= 0f ? g.fixedWidth : g.usedWidth + g.padding.horizontal;
			float h = g.fixedHeight >= 0f ? g.fixedHeight : g.usedHeight + g.padding.vertical;
			Place(w, h, g.margin);
		}

		internal static void BeginArea(Rect screenRect, GUIStyle style)
		{
			Group parent = Top;
			Group g = new Group();
			g.area = true;
			g.clipX = parent.clipX + screenRect.x;
			g.clipY = parent.clipY + screenRect.y;
			g.padding = style.padding;
			g.width = screenRect.width - g.padding.horizontal;
			s_Stack.Add(g);
		}

		internal static void EndArea()
		{
			if (s_Stack.Count < 2 || !Top.area)
			{
				Debug.LogError("GUILayout: Mismatched LayoutGroup.");
				return;
			}
			s_Stack.RemoveAt(s_Stack.Count - 1);
		}
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.Width, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.Height, height); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.ExpandWidth, expand ? 1f : 0f); }

		public static void Label(string text, params GUILayoutOption[] options) { Draw("Label", new GUIContent(text), GUI.skin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Draw("Label", new GUIContent(text), style, options); }

		static void Draw(string kind, GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			GUI.Record(kind, content, null, GUILayoutUtility.GetRect(content, style, options));
		}

		public static void Box(Texture image, params GUILayoutOption[] options) { Draw("Box", new GUIContent(image), GUI.skin.box, options); }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { Draw("Box", new GUIContent(text), style, options); }
		public static void Box(Texture image, GUIStyle style, params GUILayoutOption[] options) { Draw("Box", new GUIContent(image), style, options); }

		public static bool Button(string text, params GUILayoutOption[] options) { return DoButton(new GUIContent(text), GUI.skin.button, options); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return DoButton(new GUIContent(text), style, options); }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return DoButton(new GUIContent(image), style, options); }

		static bool DoButton(GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			GUI.Record("Button", content, null, GUILayoutUtility.GetRect(content, style, options));
			return GUI.Pressed(content);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return DoToggle(value, new GUIContent(text), GUI.skin.toggle, options); }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return DoToggle(value, new GUIContent(text), style, options); }

		static bool DoToggle(bool value, GUIContent content, GUIStyle style, GUILayoutOption[] options)
		{
			Rect r = GUILayoutUtility.GetRect(content, style, options);
			value = GUI.Toggled(value, content);
			GUI.Record("Toggle", content, value ? "true" : "false", r);
			return value;
		}

		public static string TextField(string text, params GUILayoutOption[] options) { return DoText("TextField", text, GUI.skin.textField, options); }
		public static string TextArea(string text, params GUILayoutOption[] options) { return DoText("TextArea", text, GUI.skin.textArea, options); }

		static string DoText(string kind, string text, GUIStyle style, GUILayoutOption[] options)
		{
			Rect r = GUILayoutUtility.GetRect(new GUIContent(text), style, options);
			text = GUI.Typed(text);
			GUI.Record(kind, new GUIContent(""), text, r);
			return text;
		}

		public static void Space(float pixels)
		{
			GUILayoutUtility.Space(pixels);
		}

		/// <summary>
		/// Takes no room here: space is not shared out between flexible spaces.
		/// </summary>
		public static void FlexibleSpace()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(true, GUIStyle.none, options); }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(true, style, options); }
		public static void EndHorizontal() { GUILayoutUtility.EndGroup(); }
		public static void BeginVertical(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(false, GUIStyle.none, options); }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(false, style, options); }
		public static void EndVertical() { GUILayoutUtility.EndGroup(); }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			GUILayoutUtility.BeginScroll(scrollPosition, GUI.skin.scrollView, options);
			// The scroll position comes back unchanged, since no scrollbar or wheel input moves it
			// here; Unity returns the position as changed by the user.
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options)
		{
			GUILayoutUtility.BeginScroll(scrollPosition, style, options);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			GUILayoutUtility.EndGroup();
		}

		public static void BeginArea(Rect screenRect)
		{
			GUILayoutUtility.BeginArea(screenRect, GUIStyle.none);
		}

		/// <summary>
		/// A non-empty text is drawn as a box over the area.
		/// </summary>
		public static void BeginArea(Rect screenRect, string text, GUIStyle style)
		{
			if (!string.IsNullOrEmpty(text))
			{
				GUI.Record("Box", new GUIContent(text), null, screenRect);
			}
			GUILayoutUtility.BeginArea(screenRect, style);
		}

		public static void EndArea()
		{
			GUILayoutUtility.EndArea();
		}
	}
}
