// Stand-in of the engine's Input: reads the key, mouse and axis state that the host sets between frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly Dictionary<KeyCode, int> s_DownFrame = new Dictionary<KeyCode, int>();
		private static readonly Dictionary<KeyCode, int> s_UpFrame = new Dictionary<KeyCode, int>();
		private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		private static readonly Dictionary<string, int> s_AxisFrame = new Dictionary<string, int>();
		private static Vector3 s_MousePosition = Vector3.zero;
		private static int s_ResetFrame = -1;

		// Host side. A change is seen by the next frame: GetKeyDown/GetKeyUp are true during that one frame.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down == s_Held.Contains(key))
			{
				return;
			}
			if (down)
			{
				s_Held.Add(key);
				s_DownFrame[key] = Time.frameCount + 1;
			}
			else
			{
				s_Held.Remove(key);
				s_UpFrame[key] = Time.frameCount + 1;
			}
		}

		public static void SetMouseButton(int button, bool down)
		{
			SetKey(KeyCode.Mouse0 + button, down);
		}

		public static void SetMousePosition(Vector3 position)
		{
			s_MousePosition = position;
		}

		// Axes named "Mouse ..." are movements: the value holds for the next frame only. Others hold until set again.
		public static void SetAxis(string axisName, float value)
		{
			s_Axes[axisName] = value;
			s_AxisFrame[axisName] = Time.frameCount + 1;
		}

		private static bool Cleared
		{
			get { return s_ResetFrame == Time.frameCount; }
		}

		public static bool GetKey(KeyCode key)
		{
			return !Cleared && s_Held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			int frame;
			return !Cleared && s_DownFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			int frame;
			return !Cleared && s_UpFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
		}

		public static bool GetKey(string name)
		{
			return GetKey(KeyNamed(name));
		}

		public static bool GetKeyDown(string name)
		{
			return GetKeyDown(KeyNamed(name));
		}

		public static bool GetKeyUp(string name)
		{
			return GetKeyUp(KeyNamed(name));
		}

		// The engine's key names: a character for printable keys ("a", "1", ";", "*"), "[1]"/"[+]"... for the
		// keypad, words for the others ("left shift", "page up", "f1", "mouse 0").
		private static KeyCode KeyNamed(string name)
		{
			if (name.Length == 1 && name[0] > ' ' && name[0] < 127 && Enum.IsDefined(typeof(KeyCode), (int)char.ToLowerInvariant(name[0])))
			{
				return (KeyCode)char.ToLowerInvariant(name[0]);
			}
			if (name.Length == 3 && name[0] == '[' && name[2] == ']')
			{
				int i = "0123456789./*-+".IndexOf(name[1]);
				if (i >= 0)
				{
					return KeyCode.Keypad0 + i;
				}
			}
			if (name.StartsWith("mouse ") && name.Length == 7 && name[6] >= '0' && name[6] <= '6')
			{
				return KeyCode.Mouse0 + (name[6] - '0');
			}
			if (name.Length > 1 && name[0] == 'f')
			{
				int n;
				if (int.TryParse(name.Substring(1), out n) && n >= 1 && n <= 15)
				{
					return KeyCode.F1 + (n - 1);
				}
			}
			KeyCode key;
			if (s_Named.TryGetValue(name, out key))
			{
				return key;
			}
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		private static readonly Dictionary<string, KeyCode> s_Named = new Dictionary<string, KeyCode>
		{
			{ "backspace", KeyCode.Backspace }, { "tab", KeyCode.Tab }, { "clear", KeyCode.Clear }, { "return", KeyCode.Return },
			{ "pause", KeyCode.Pause }, { "escape", KeyCode.Escape }, { "space", KeyCode.Space }, { "delete", KeyCode.Delete },
			{ "enter", KeyCode.KeypadEnter }, { "equals", KeyCode.KeypadEquals }, { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow },
			{ "right", KeyCode.RightArrow }, { "left", KeyCode.LeftArrow }, { "insert", KeyCode.Insert }, { "home", KeyCode.Home },
			{ "end", KeyCode.End }, { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown }, { "numlock", KeyCode.Numlock },
			{ "caps lock", KeyCode.CapsLock }, { "scroll lock", KeyCode.ScrollLock }, { "right shift", KeyCode.RightShift },
			{ "left shift", KeyCode.LeftShift }, { "right ctrl", KeyCode.RightControl }, { "left ctrl", KeyCode.LeftControl },
			{ "right alt", KeyCode.RightAlt }, { "left alt", KeyCode.LeftAlt }, { "right cmd", KeyCode.RightCommand },
			{ "left cmd", KeyCode.LeftCommand }, { "left super", KeyCode.LeftWindows }, { "right super", KeyCode.RightWindows },
			{ "alt gr", KeyCode.AltGr }, { "help", KeyCode.Help }, { "print screen", KeyCode.Print }, { "sys req", KeyCode.SysReq },
			{ "break", KeyCode.Break }, { "menu", KeyCode.Menu }
		};

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static float GetAxis(string axisName)
		{
			float value;
			if (Cleared || !s_Axes.TryGetValue(axisName, out value))
			{
				// An axis that was never set reads 0 here; Unity throws an ArgumentException for
				// an axis that is not set up in the input settings.
				return 0f;
			}
			if (axisName.StartsWith("Mouse ") && s_AxisFrame[axisName] != Time.frameCount)
			{
				return 0f;
			}
			// The value comes back exactly as it was set, with none of the sensitivity and gravity
			// smoothing that Unity applies to key-driven axes.
			return value;
		}

		// Keys, buttons and axes read as released and zero for the rest of this frame.
		public static void ResetInputAxes()
		{
			s_ResetFrame = Time.frameCount;
			s_Axes.Clear();
		}

		internal static void Reset()
		{
			s_Held.Clear();
			s_DownFrame.Clear();
			s_UpFrame.Clear();
			s_Axes.Clear();
			s_AxisFrame.Clear();
			s_MousePosition = Vector3.zero;
			s_ResetFrame = -1;
		}
	}
}
