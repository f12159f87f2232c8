// The start: does the host's part of the engine for one run. Loads a scene, feeds it the lines of an
// input file (frames, clicks, keys, mouse, IMGUI input) and prints what the screen shows.
//   Example.exe <Scene> [input-file] [--option value ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Options are matched by exact name and carry a fixed count of values; all of them are parsed
/// before any runs, then each runs in command-line order, and only after that is the scene loaded.
/// </summary>
public static class Program
{
	private class Option
	{
		public readonly string name;
		public readonly int values;
		public readonly Action<string[]> run;
		public readonly string help;

		public Option(string name, int values, string help, Action<string[]> run)
		{
			this.name = name;
			this.values = values;
			this.help = help;
			this.run = run;
		}
	}

	// Options: name, number of values after it, what it does; all run, in order, before the scene loads.
	private static readonly List<Option> Options = new List<Option>
	{
		new Option("--screen", 1, "WxH: the window's size (default 1280x720)", v =>
		{
			string[] size = v[0].Split('x');
			Screen.SetResolution(int.Parse(size[0]), int.Parse(size[1]), false);
		}),
		new Option("--sector", 1, "N: the sector the Gal scene opens (1 story, 5 credits, 100, 200, 500, 999 own, 0 play)", v =>
		{
			SectorManager.ID = int.Parse(v[0]);
		}),
		new Option("--load-file", 1, "F: the Game scene plays the mission file F", v => GameOptions.LoadFile(v[0])),
		new Option("--slot", 1, "S: the Game scene loads the mission's save slot S (auto, 0..3) when it exists", v => GameOptions.Slot(v[0])),
		new Option("--guid", 1, "G: the Game scene's mission GUID; with no saved file, the procedural map of G", v => GameOptions.Guid(v[0])),
		new Option("--new", 2, "W H: the Game scene makes a blank W x H map in the world editor project \"new\"", v => GameOptions.New(int.Parse(v[0]), int.Parse(v[1]))),
		new Option("--edit", 1, "NAME: the Game scene opens the world editor project NAME", v => GameOptions.Edit(v[0])),
		new Option("--server", 1, "URL: the game's server addresses go to the server stand-in there (http://127.0.0.1:PORT)", v =>
		{
			ServerAddress.Use(v[0]);
		}),
	};

	public static int Main(string[] args)
	{
		List<string> plain = new List<string>();
		List<KeyValuePair<Option, string[]>> chosen = new List<KeyValuePair<Option, string[]>>();
		for (int i = 0; i < args.Length; i++)
		{
			if (!args[i].StartsWith("--"))
			{
				plain.Add(args[i]);
				continue;
			}
			Option option = Options.Find(o => o.name == args[i]);
			// All of the option's values must follow it. For example, with args "Game --new 40
			// 30", i is 1 and values is 2, and 1 + 2 = 3 is less than 4, so it passes; "Game --new
			// 40" fails and prints the usage.
			if (option == null || i + option.values >= args.Length)
			{
				Console.Error.WriteLine(option == null ? "unknown option " + args[i] : args[i] + " needs " + option.values + " value(s)");
				return Usage();
			}
			string[] values = new string[option.values];
			Array.Copy(args, i + 1, values, 0, option.values);
			chosen.Add(new KeyValuePair<Option, string[]>(option, values));
			// Skips the consumed values, so a value starting with "--" is never read as an option.
			i += option.values;
		}
		// Exactly one scene name is required, and at most one input file.
		if (plain.Count < 1 || plain.Count > 2)
		{
			return Usage();
		}
		string[] lines = null;
		if (plain.Count == 2)
		{
			if (!File.Exists(plain[1]))
			{
				Console.Error.WriteLine("no input file " + plain[1]);
				return 2;
			}
			lines = File.ReadAllLines(plain[1]);
		}
		Engine.Echo = true;
		foreach (KeyValuePair<Option, string[]> c in chosen)
		{
			// A bad value surfaces here rather than while parsing. For example, "--screen 1280"
			// has no 'x', so size[1] throws IndexOutOfRangeException, and "--sector x" throws
			// FormatException; both print the usage and exit with 2.
			try
			{
				c.Key.run(c.Value);
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.Error.WriteLine(c.Key.name + " " + string.Join(" ", c.Value) + ": " + e.Message);
				return Usage();
			}
		}
		Engine.LoadScene(plain[0]);
		// A scene that did not load leaves a different loadedLevelName, and the run exits with 1
		// before any input is fed.
		if (Application.loadedLevelName != plain[0])
		{
			return 1;
		}
		if (lines == null)
		{
			// Without an input file the scene just runs 60 frames and the final screen is printed.
			lines = new string[] { "frames 60" };
		}
		for (int n = 0; n < lines.Length; n++)
		{
			string error;
			try
			{
				// FormatException from the int, float and bool parses inside Run is reported like
				// a returned error, with the 1-based line number; other exceptions are not caught
				// here.
				error = Run(lines[n].Trim());
			}
			catch (FormatException e)
			{
				error = e.Message;
			}
			if (error != null)
			{
				Console.Error.WriteLine("line " + (n + 1) + ": " + error);
				return 1;
			}
			// A quit goes ahead unless a script cancels it (a confirmation); then the input goes on.
			if (Application.quitRequested)
			{
				PrintScreen();
				Console.WriteLine("Application.Quit requested");
				if (Engine.Quit())
				{
					return 0;
				}
				Console.WriteLine("quit cancelled");
			}
		}
		PrintScreen();
		return 0;
	}

	private static int Usage()
	{
		Console.Error.WriteLine("usage: Example.exe <Scene> [input-file] [options]");
		foreach (Option o in Options)
		{
			Console.Error.WriteLine("  " + o.name + " " + o.help);
		}
		return 2;
	}

	// One input line; returns an error or null.
	private static string Run(string line)
	{
		// Blank lines and lines starting with '#' are skipped.
		if (line.Length == 0 || line.StartsWith("#"))
		{
			return null;
		}
		// For example, "click Panel/Button" gives command "click" and arg "Panel/Button"; a line
		// with no space gives an empty arg.
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		GameObject target;
		switch (command)
		{
			case "frames":
				// Frames stop early once a quit is requested, so Main can handle the quit before
				// the next input line.
				for (int i = int.Parse(arg); i > 0 && !Application.quitRequested; i--)
				{
					Engine.Frame();
				}
				return null;
			case "click":
			case "press":
			case "release":
			case "hover":
				target = GameObject.Find(arg);
				if (target == null)
				{
					return "no active object " + arg;
				}
				if (command == "click")
				{
					UICamera.Click(target);
				}
				else if (command == "hover")
				{
					UICamera.Hover(target, true);
				}
				else
				{
					UICamera.Press(target, command == "press");
				}
				return null;
			// The key is held down for exactly one frame, then released; keydown and keyup leave
			// it in whichever state they set.
			case "key":
				Input.SetKey(Key(arg), true);
				Engine.Frame();
				Input.SetKey(Key(arg), false);
				return null;
			case "keydown":
			case "keyup":
				Input.SetKey(Key(arg), command == "keydown");
				return null;
			case "mouse":
				// Only the first and last pieces are used, so extra spaces are tolerated. For
				// example, "100  200" splits into "100", "" and "200", giving x 100 and y 200.
				string[] xy = arg.Split(' ');
				Input.SetMousePosition(new Vector3(Number(xy[0]), Number(xy[xy.Length - 1]), 0f));
				// The mouse leaves the NGUI widget it was over.
				if (UICamera.hoveredObject != null)
				{
					UICamera.Hover(UICamera.hoveredObject, false);
				}
				return null;
			case "slider":
			case "select":
			case "input":
				// <object> = <value>: a UISlider's value, a UIPopupList's choice, or the text typed
				// over a UIInput (sent on as OnInput, as NGUI does with typed text).
				int eq = arg.IndexOf(" = ");
				// For example, "slider Panel/Volume = 0.5" gives the object "Panel/Volume" and the
				// value "0.5"; with no " = " the line is reported as a missing object.
				target = eq < 0 ? null : GameObject.Find(arg.Substring(0, eq));
				if (target == null)
				{
					return "no active object " + (eq < 0 ? arg : arg.Substring(0, eq));
				}
				string value = arg.Substring(eq + 3);
				if (command == "slider")
				{
					target.GetComponent<UISlider>().sliderValue = Number(value);
				}
				else if (command == "select")
				{
					target.GetComponent<UIPopupList>().selection = value;
				}
				else
				{
					target.GetComponent<UIInput>().text = value;
					target.SendMessage("OnInput", value, SendMessageOptions.DontRequireReceiver);
				}
				return null;
			case "mousedown":
			case "mouseup":
				// The button index is parsed as an integer.
				Input.SetMouseButton(int.Parse(arg), command == "mousedown");
				return null;
			case "button":
				GUI.QueueButton(arg);
				return null;
			case "guiclick":
				string[] at = arg.Split(' ');
				GUI.QueueClick(Number(at[0]), Number(at[at.Length - 1]));
				return null;
			case "toggle":
				int last = arg.LastIndexOf(' ');
				// The last space separates the control's text from the bool. For example, "toggle
				// Sound on true" gives "Sound on" and true. With no space, last is -1, the text is
				// "" and the whole arg is parsed as the bool.
				GUI.QueueToggle(last < 0 ? "" : arg.Substring(0, last), bool.Parse(arg.Substring(last + 1)));
				return null;
			case "type":
				int split = arg.IndexOf(' ');
				// The first word is an integer and the rest is the text. For example, "type 2
				// hello world" gives 2 and "hello world"; with no space the text is "".
				GUI.QueueText(int.Parse(split < 0 ? arg : arg.Substring(0, split)), split < 0 ? "" : arg.Substring(split + 1));
				return null;
			case "choose":
				if (!UniFileBrowser.Choose(arg))
				{
					return "no open file window";
				}
				return null;
			case "print":
				PrintScreen();
				return null;
			case "world":
				WorldText.Print();
				return null;
			case "preview":
				// Preview's own error, such as a missing map file, ends the run like any other
				// input error.
				return WorldText.Preview(arg);
			default:
				return "unknown command " + command;
		}
	}

	/// <summary>
	/// The match ignores case, so "space" and "Space" give the same KeyCode; an unknown name throws
	/// ArgumentException, which Main does not catch.
	/// </summary>
	private static KeyCode Key(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same on every system locale.
	/// </summary>
	private static float Number(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	// The IMGUI controls of the last OnGUI pass, then the text of every NGUI label on an active object.
	private static void PrintScreen()
	{
		Console.WriteLine("== screen: " + Application.loadedLevelName + ", frame " + Time.frameCount + ", " + Screen.width + "x" + Screen.height);
		foreach (GUI.Control c in GUI.Drawn)
		{
			string line = "  " + c.kind + " \"" + c.text + "\"";
			if (c.value != null)
			{
				line += " = \"" + c.value + "\"";
			}
			Console.WriteLine(line + " at " + c.rect.x + "," + c.rect.y + " " + c.rect.width + "x" + c.rect.height);
		}
		// Every loaded Component is scanned. UILabel is matched by its type name, and its text is
		// read through reflection by Member, the same way as for TextMesh.
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Component)))
		{
			if (o.GetType().Name != "UILabel" && !(o is TextMesh))
			{
				continue;
			}
			object text = Member(o, "text");
			Console.WriteLine("  " + o.GetType().Name + " " + PathOf(((Component)o).transform) + ": \"" + text + "\"");
		}
	}

	/// <summary>
	/// A property of that name is tried first, then a field, public or not; null when neither
	/// exists.
	/// </summary>
	private static object Member(object target, string name)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		PropertyInfo p = target.GetType().GetProperty(name, flags);
		if (p != null)
		{
			return p.GetValue(target, null);
		}
		FieldInfo f = target.GetType().GetField(name, flags);
		return f == null ? null : f.GetValue(target);
	}

	/// <summary>
	/// Recurses to the root first, so the path reads "Root/Panel/Label".
	/// </summary>
	private static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}
}
