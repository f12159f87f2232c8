// Stand-in of the engine's IMGUI styles: GUIStyle, GUIStyleState, GUISkin, GUIContent and their enums (approximate text metrics, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			this.text = text ?? "";
		}

		public GUIContent(Texture image)
		{
			this.image = image;
		}
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		/// <summary>
		/// Only the normal, hover and onHover states exist here, while Unity's GUIStyle also has
		/// active, focused, onNormal, onActive and onFocused.
		/// </summary>
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();
		public RectOffset overflow = new RectOffset();
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public Vector2 contentOffset;
		public bool stretchWidth = true;
		public bool stretchHeight;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = Copy(other.normal);
			hover = Copy(other.hover);
			onHover = Copy(other.onHover);
			border = Copy(other.border);
			margin = Copy(other.margin);
			padding = Copy(other.padding);
			overflow = Copy(other.overflow);
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			contentOffset = other.contentOffset;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
		}

		static GUIStyleState Copy(GUIStyleState s)
		{
			GUIStyleState c = new GUIStyleState();
			c.background = s.background;
			c.textColor = s.textColor;
			return c;
		}

		static RectOffset Copy(RectOffset r)
		{
			return new RectOffset(r.left, r.right, r.top, r.bottom);
		}

		/// <summary>
		/// Each read makes a new style, so changes made to one are not seen by later reads; Unity
		/// returns one shared instance instead.
		/// </summary>
		public static GUIStyle none { get { return new GUIStyle(); } }

		/// <summary>
		/// A name used as a style is the style of that name in the current skin.
		/// </summary>
		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.GetStyle(str);
		}

		// Approximate metrics: a character is 0.55 and a line 1.15 of the font size (13 when 0).
		float FontSize { get { return fontSize > 0 ? fontSize : 13; } }
		float LineHeight { get { return Mathf.Round(FontSize * 1.15f); } }

		float TextWidth(string line)
		{
			return line.Length * FontSize * 0.55f;
		}

		/// <summary>
		/// Size of the content on one line per text line, padding included.
		/// </summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = (content.text ?? "").Split('\n');
			float w = 0f;
			foreach (string line in lines)
			{
				w = Mathf.Max(w, TextWidth(line));
			}
			float h = lines.Length * LineHeight;
			if (content.image != null)
			{
				w += content.image.width;
				h = Mathf.Max(h, content.image.height);
			}
			return new Vector2(w + padding.horizontal, h + padding.vertical);
		}

		// Height at a given width: word-wrapped styles take as many lines as the text needs.
		internal float CalcHeight(GUIContent content, float width)
		{
			if (!wordWrap)
			{
				return CalcSize(content).y;
			}
			float avail = Mathf.Max(1f, width - padding.horizontal);
			int count = 0;
			foreach (string line in (content.text ?? "").Split('\n'))
			{
				count += Mathf.Max(1, Mathf.CeilToInt(TextWidth(line) / avail));
			}
			float h = count * LineHeight;
			if (content.image != null)
			{
				h = Mathf.Max(h, content.image.height);
			}
			return h + padding.vertical;
		}
	}

	/// <summary>
	/// Styles by name (any case). The standard styles are there from the start; any other name gets a
	/// plain style the first time it is asked for.
	/// </summary>
	public sealed class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> m_Styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

		public GUISkin()
		{
			Color text = new Color(0.9f, 0.9f, 0.9f);
			box = Standard("box", 4, 4, 4, 4, 4, 4, 4, 4, TextAnchor.UpperCenter, false, text);
			button = Standard("button", 4, 4, 4, 4, 6, 6, 3, 3, TextAnchor.MiddleCenter, false, text);
			toggle = Standard("toggle", 4, 4, 4, 4, 15, 0, 3, 0, TextAnchor.UpperLeft, false, text);
			toggle.stretchWidth = false;
			label = Standard("label", 4, 4, 2, 2, 2, 2, 1, 2, TextAnchor.UpperLeft, true, text);
			textField = Standard("textfield", 4, 4, 2, 2, 3, 3, 1, 2, TextAnchor.UpperLeft, false, text);
			textArea = Standard("textarea", 4, 4, 2, 2, 3, 3, 1, 2, TextAnchor.UpperLeft, true, text);
			window = Standard("window", 0, 0, 0, 0, 8, 8, 18, 8, TextAnchor.UpperCenter, false, text);
			scrollView = Standard("scrollview", 0, 0, 0, 0, 0, 0, 0, 0, TextAnchor.UpperLeft, false, text);
		}

		static GUIStyle Standard(string name, int ml, int mr, int mt, int mb, int pl, int pr, int pt, int pb, TextAnchor alignment, bool wordWrap, Color text)
		{
			GUIStyle s = new GUIStyle();
			s.name = name;
			s.margin = new RectOffset(ml, mr, mt, mb);
			s.padding = new RectOffset(pl, pr, pt, pb);
			s.alignment = alignment;
			s.wordWrap = wordWrap;
			s.normal.textColor = text;
			return s;
		}

		public GUIStyle box { get { return GetStyle("box"); } set { m_Styles["box"] = value; } }
		public GUIStyle button { get { return GetStyle("button"); } set { m_Styles["button"] = value; } }
		public GUIStyle toggle { get { return GetStyle("toggle"); } set { m_Styles["toggle"] = value; } }
		public GUIStyle label { get { return GetStyle("label"); } set { m_Styles["label"] = value; } }
		public GUIStyle textField { get { return GetStyle("textfield"); } set { m_Styles["textfield"] = value; } }
		public GUIStyle textArea { get { return GetStyle("textarea"); } set { m_Styles["textarea"] = value; } }
		public GUIStyle window { get { return GetStyle("window"); } set { m_Styles["window"] = value; } }
		public GUIStyle scrollView { get { return GetStyle("scrollview"); } set { m_Styles["scrollview"] = value; } }

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle style;
			if (!m_Styles.TryGetValue(styleName, out style))
			{
				// An unknown name makes, stores and returns a new plain style, so later lookups
				// get that same style; Unity instead logs a warning and returns the skin's error
				// style without storing anything.
				style = new GUIStyle();
				style.name = styleName;
				m_Styles[styleName] = style;
			}
			return style;
		}
	}
}
