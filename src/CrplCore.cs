using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// One script running on a unit. Compile takes the script's cached compile (CrplCompiler) and
/// sets its input variables, those set in the editor (setInputVars) over the script's defaults.
/// GameUpdate runs the body once per game tick unless a Delay is pending; GameLoadedGameUpdate
/// runs the :GameLoaded function. A script that is missing or does not compile does nothing.
/// Cores are reused through GameSpace.corePool; assigning scriptName starts a core afresh.
/// </summary>
public class CrplCore
{
	/// <summary>
	/// A CRPL value: an integer, a float or a string.
	/// </summary>
	public class Data
	{
		public enum TYPE
		{
			INT,
			FLOAT,
			STRING
		}
		
		public TYPE type;
		public int i;
		public float f;
		public string s;
		
		public static Data FromInt(int v)
		{
			Data d = new Data();
			d.type = TYPE.INT;
			d.i = v;
			return d;
		}
		
		public static Data FromFloat(float v)
		{
			Data d = new Data();
			d.type = TYPE.FLOAT;
			d.f = v;
			return d;
		}
		
		public static Data FromString(string v)
		{
			Data d = new Data();
			d.type = TYPE.STRING;
			d.s = v;
			return d;
		}
		
		public static Data FromBool(bool v)
		{
			return FromInt(v ? 1 : 0);
		}
		
		/// <summary>
		/// An integer, a float (invariant culture) or, for anything else, the text itself.
		/// </summary>
		public static Data Parse(string text)
		{
			int iv;
			if(int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out iv))
			{
				return FromInt(iv);
			}
			float fv;
			if(float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out fv))
			{
				return FromFloat(fv);
			}
			return FromString(text);
		}
		
		public bool isNumber
		{
			get
			{
				return type != TYPE.STRING;
			}
		}
		
		/// <summary>
		/// A string reads as the number it spells, or 0.
		/// </summary>
		public float AsFloat()
		{
			if(type == TYPE.INT)
			{
				return i;
			}
			if(type == TYPE.FLOAT)
			{
				return f;
			}
			Data d = Parse(s == null ? string.Empty : s.Trim());
			return d.type == TYPE.STRING ? 0f : d.AsFloat();
		}
		
		public int AsInt()
		{
			return type == TYPE.INT ? i : (int)AsFloat();
		}
		
		/// <summary>
		/// 0 and the empty string are false, everything else true.
		/// </summary>
		public bool AsBool()
		{
			if(type == TYPE.STRING)
			{
				return !string.IsNullOrEmpty(s);
			}
			return AsFloat() != 0f;
		}
		
		public override string ToString()
		{
			if(type == TYPE.INT)
			{
				return i.ToString(CultureInfo.InvariantCulture);
			}
			if(type == TYPE.FLOAT)
			{
				return f.ToString(CultureInfo.InvariantCulture);
			}
			return s;
		}
	}
	
	/// <summary>
	/// A script stops for the tick after this many instructions, so an endless loop cannot hang
	/// the game.
	/// </summary>
	public const int MAX_INSTRUCTIONS_PER_RUN = 100000;
	
	private static readonly HashSet<string> COMMANDS = new HashSet<string>(new string[] {
		"dup", "dup2", "pop", "swap", "clearstack", "stacksize",
		"add", "sub", "mul", "div", "mod", "neg", "abs", "min", "max",
		"floor", "ceil", "round", "sqrt", "pow",
		"eq", "neq", "lt", "lte", "gt", "gte", "and", "or", "xor", "not", "true", "false",
		"concat", "randfloat", "randint", "delay", "getgameupdatecount",
		"trace", "traceallsp", "self", "currentcoords", "currentx", "currenty",
		"mapwidth", "mapheight", "getterrain", "getcreeper", "i", "j", "setimage", "showmessage"
	});
	
	public static bool IsCommand(string lowerWord)
	{
		return COMMANDS.Contains(lowerWord);
	}
	
	/// <summary>
	/// The unit the script runs on.
	/// </summary>
	public UnitManager unit;
	
	/// <summary>
	/// Input variables given values in the editor; they win over the script's defaults.
	/// </summary>
	public Dictionary<string,Data> setInputVars = new Dictionary<string,Data>();
	
	public Dictionary<string,Data> vars = new Dictionary<string,Data>();
	
	private string _scriptName;
	private CrplCompiler.CachedCompile compiled;
	private int delay = 0;
	private HashSet<int> oncesDone = new HashSet<int>();
	private List<Data> stack = new List<Data>();
	private List<int[]> loops = new List<int[]>();
	
	public string scriptName
	{
		get
		{
			return _scriptName;
		}
		set
		{
			_scriptName = value;
			setInputVars.Clear();
			vars.Clear();
			compiled = null;
			delay = 0;
			oncesDone.Clear();
			stack.Clear();
			loops.Clear();
		}
	}
	
	/// <summary>
	/// The errors of the script's compile, empty when it compiled (null before Compile).
	/// </summary>
	public List<string> errors
	{
		get
		{
			return compiled == null ? null : compiled.errors;
		}
	}
	
	/// <summary>
	/// The script's input variables in script order, with the value this core uses.
	/// </summary>
	public List<KeyValuePair<string,Data>> GetInputVars()
	{
		List<KeyValuePair<string,Data>> list = new List<KeyValuePair<string,Data>>();
		if(compiled != null)
		{
			foreach(KeyValuePair<string,Data> iv in compiled.inputVars)
			{
				Data value;
				if(!setInputVars.TryGetValue(iv.Key, out value))
				{
					value = iv.Value;
				}
				list.Add(new KeyValuePair<string,Data>(iv.Key, value));
			}
		}
		return list;
	}
	
	/// <summary>
	/// Takes the script's compile from the cache (compiling it on first use) and sets the input
	/// variables. Returns whether the script compiled.
	/// </summary>
	public bool Compile()
	{
		compiled = CrplCompiler.GetCachedCompile(_scriptName);
		foreach(KeyValuePair<string,Data> iv in GetInputVars())
		{
			vars[iv.Key] = iv.Value;
		}
		return compiled.ok;
	}
	
	/// <summary>
	/// Runs the body for this tick, or counts down a pending Delay.
	/// </summary>
	public void GameUpdate()
	{
		if(compiled == null)
		{
			Compile();
		}
		if(!compiled.ok)
		{
			return;
		}
		if(delay > 0)
		{
			delay--;
			return;
		}
		Run(0, false);
	}
	
	/// <summary>
	/// Runs the script's :GameLoaded function, if it has one, after a saved game is loaded.
	/// </summary>
	public void GameLoadedGameUpdate()
	{
		if(compiled == null)
		{
			Compile();
		}
		int start;
		if(compiled.ok && compiled.functions.TryGetValue("gameloaded", out start))
		{
			Run(start + 1, true);
		}
	}
	
	/// <summary>
	/// Saves the script name and the editor's input variable values.
	/// </summary>
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "CrplCore");
		XMLHelper.WriteNode(node, "scriptName", _scriptName);
		foreach(KeyValuePair<string,Data> iv in setInputVars)
		{
			XmlElement v = XMLHelper.WriteNode(node, "InputVar");
			XMLHelper.WriteNode(v, "name", iv.Key);
			XMLHelper.WriteNode(v, "type", (int)iv.Value.type);
			XMLHelper.WriteNode(v, "value", iv.Value.ToString());
		}
		return node;
	}
	
	public void ReadXML(XmlNode node)
	{
		scriptName = XMLHelper.ReadStringNode(node, "scriptName");
		foreach(XmlNode v in node.SelectNodes("InputVar"))
		{
			Data.TYPE type = (Data.TYPE)XMLHelper.ReadIntNode(v, "type");
			string text = XMLHelper.ReadStringNode(v, "value");
			Data d = type == Data.TYPE.STRING ? Data.FromString(text) : Data.Parse(text);
			setInputVars[XMLHelper.ReadStringNode(v, "name")] = d;
		}
	}
	
	private void Fail(string message)
	{
		Debug.Log("CRPL error: " + _scriptName + ": " + message);
	}
	
	private Data Pop()
	{
		if(stack.Count == 0)
		{
			throw new InvalidOperationException("Stack empty");
		}
		Data d = stack[stack.Count - 1];
		stack.RemoveAt(stack.Count - 1);
		return d;
	}
	
	private void Push(Data d)
	{
		stack.Add(d);
	}
	
	/// <summary>
	/// Runs from pc to the end of the body (or, for a function, to its return or the next
	/// function). The stack and the do loops start empty on each run.
	/// </summary>
	private void Run(int pc, bool inFunction)
	{
		List<CrplCompiler.Instruction> code = compiled.instructions;
		Stack<int> calls = new Stack<int>();
		stack.Clear();
		loops.Clear();
		int end = inFunction ? code.Count : compiled.bodyEnd;
		int count = 0;
		try
		{
			while(true)
			{
				if(++count > MAX_INSTRUCTIONS_PER_RUN)
				{
					Fail("Too many instructions in one tick");
					return;
				}
				if(pc >= end || pc >= code.Count || code[pc].op == CrplCompiler.OP.FUNCTION || code[pc].op == CrplCompiler.OP.RETURN)
				{
					// The end of the body, or of a function (the next function or a return).
					if(calls.Count == 0)
					{
						return;
					}
					pc = calls.Pop();
					if(calls.Count == 0 && !inFunction)
					{
						end = compiled.bodyEnd;
					}
					continue;
				}
				CrplCompiler.Instruction ins = code[pc];
				pc++;
				switch(ins.op)
				{
				case CrplCompiler.OP.PUSH:
					Push(ins.value);
					break;
				case CrplCompiler.OP.GETVAR:
					{
						Data v;
						Push(vars.TryGetValue(ins.name, out v) ? v : Data.FromInt(0));
					}
					break;
				case CrplCompiler.OP.SETVAR:
					vars[ins.name] = Pop();
					break;
				case CrplCompiler.OP.EXISTSVAR:
					Push(Data.FromBool(vars.ContainsKey(ins.name)));
					break;
				case CrplCompiler.OP.DELETEVAR:
					vars.Remove(ins.name);
					break;
				case CrplCompiler.OP.CALL:
					calls.Push(pc);
					pc = compiled.functions[ins.name.ToLowerInvariant()] + 1;
					end = code.Count;
					break;
				case CrplCompiler.OP.IF:
				case CrplCompiler.OP.REPEAT:
					if(!Pop().AsBool())
					{
						pc = ins.target;
					}
					break;
				case CrplCompiler.OP.ELSE:
				case CrplCompiler.OP.ENDWHILE:
					pc = ins.target;
					break;
				case CrplCompiler.OP.DO:
					{
						int start = Pop().AsInt();
						int limit = Pop().AsInt();
						if(start >= limit)
						{
							pc = ins.target;
						}
						else
						{
							loops.Add(new int[] {start, limit});
						}
					}
					break;
				case CrplCompiler.OP.LOOP:
					{
						int[] loop = loops[loops.Count - 1];
						loop[0]++;
						if(loop[0] < loop[1])
						{
							pc = ins.target;
						}
						else
						{
							loops.RemoveAt(loops.Count - 1);
						}
					}
					break;
				case CrplCompiler.OP.ONCE:
					if(oncesDone.Contains(pc - 1))
					{
						pc = ins.target;
					}
					else
					{
						oncesDone.Add(pc - 1);
					}
					break;
				case CrplCompiler.OP.COMMAND:
					if(Execute(ins.name))
					{
						return;
					}
					break;
				}
			}
		}
		catch(InvalidOperationException e)
		{
			Fail(e.Message);
		}
	}
	
	private static Data Arith(Data a, Data b, char op)
	{
		if(a.type == Data.TYPE.INT && b.type == Data.TYPE.INT)
		{
			switch(op)
			{
			case '+': return Data.FromInt(a.i + b.i);
			case '-': return Data.FromInt(a.i - b.i);
			case '*': return Data.FromInt(a.i * b.i);
			case '/': return Data.FromInt(b.i == 0 ? 0 : a.i / b.i);
			default: return Data.FromInt(b.i == 0 ? 0 : a.i % b.i);
			}
		}
		float x = a.AsFloat();
		float y = b.AsFloat();
		switch(op)
		{
		case '+': return Data.FromFloat(x + y);
		case '-': return Data.FromFloat(x - y);
		case '*': return Data.FromFloat(x * y);
		case '/': return Data.FromFloat(y == 0f ? 0f : x / y);
		default: return Data.FromFloat(y == 0f ? 0f : x % y);
		}
	}
	
	private static bool Equal(Data a, Data b)
	{
		if(a.isNumber && b.isNumber)
		{
			return a.AsFloat() == b.AsFloat();
		}
		return a.ToString() == b.ToString();
	}
	
	/// <summary>
	/// Runs one command; returns true when the run must stop for this tick (Delay).
	/// </summary>
	private bool Execute(string command)
	{
		GameSpace gs = GameSpace.instance;
		Data a;
		Data b;
		switch(command)
		{
		case "dup": a = Pop(); Push(a); Push(a); break;
		case "dup2": b = Pop(); a = Pop(); Push(a); Push(b); Push(a); Push(b); break;
		case "pop": Pop(); break;
		case "swap": b = Pop(); a = Pop(); Push(b); Push(a); break;
		case "clearstack": stack.Clear(); break;
		case "stacksize": Push(Data.FromInt(stack.Count)); break;
		case "add": b = Pop(); a = Pop(); Push(Arith(a, b, '+')); break;
		case "sub": b = Pop(); a = Pop(); Push(Arith(a, b, '-')); break;
		case "mul": b = Pop(); a = Pop(); Push(Arith(a, b, '*')); break;
		case "div": b = Pop(); a = Pop(); Push(Arith(a, b, '/')); break;
		case "mod": b = Pop(); a = Pop(); Push(Arith(a, b, '%')); break;
		case "neg": a = Pop(); Push(a.type == Data.TYPE.INT ? Data.FromInt(-a.i) : Data.FromFloat(-a.AsFloat())); break;
		case "abs": a = Pop(); Push(a.type == Data.TYPE.INT ? Data.FromInt(Math.Abs(a.i)) : Data.FromFloat(Math.Abs(a.AsFloat()))); break;
		case "min": b = Pop(); a = Pop(); Push(a.AsFloat() <= b.AsFloat() ? a : b); break;
		case "max": b = Pop(); a = Pop(); Push(a.AsFloat() >= b.AsFloat() ? a : b); break;
		case "floor": Push(Data.FromInt((int)Math.Floor(Pop().AsFloat()))); break;
		case "ceil": Push(Data.FromInt((int)Math.Ceiling(Pop().AsFloat()))); break;
		case "round": Push(Data.FromInt((int)Math.Round(Pop().AsFloat(), MidpointRounding.AwayFromZero))); break;
		case "sqrt": Push(Data.FromFloat(Mathf.Sqrt(Pop().AsFloat()))); break;
		case "pow": b = Pop(); a = Pop(); Push(Data.FromFloat(Mathf.Pow(a.AsFloat(), b.AsFloat()))); break;
		case "eq": b = Pop(); a = Pop(); Push(Data.FromBool(Equal(a, b))); break;
		case "neq": b = Pop(); a = Pop(); Push(Data.FromBool(!Equal(a, b))); break;
		case "lt": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsFloat() < b.AsFloat())); break;
		case "lte": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsFloat() <= b.AsFloat())); break;
		case "gt": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsFloat() > b.AsFloat())); break;
		case "gte": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsFloat() >= b.AsFloat())); break;
		case "and": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsBool() && b.AsBool())); break;
		case "or": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsBool() || b.AsBool())); break;
		case "xor": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsBool() != b.AsBool())); break;
		case "not": Push(Data.FromBool(!Pop().AsBool())); break;
		case "true": Push(Data.FromInt(1)); break;
		case "false": Push(Data.FromInt(0)); break;
		case "concat": b = Pop(); a = Pop(); Push(Data.FromString(a.ToString() + b.ToString())); break;
		case "randfloat": Push(Data.FromFloat((float)gs.RandDouble())); break;
		case "randint":
			{
				// An integer from min up to but not including max.
				int max = Pop().AsInt();
				int min = Pop().AsInt();
				Push(Data.FromInt(max <= min ? min : min + (int)(gs.RandDouble() * (max - min))));
			}
			break;
		case "delay":
			delay = Math.Max(0, Pop().AsInt());
			return delay > 0;
		case "getgameupdatecount": Push(Data.FromInt(gs.updateCount)); break;
		case "trace": Debug.Log("CRPL " + _scriptName + ": " + Pop()); break;
		case "traceallsp":
			{
				StringBuilder sb = new StringBuilder();
				foreach(Data d in stack)
				{
					if(sb.Length > 0)
					{
						sb.Append(' ');
					}
					sb.Append(d.ToString());
				}
				stack.Clear();
				Debug.Log("CRPL " + _scriptName + ": " + sb);
			}
			break;
		case "self": Push(Data.FromInt(unit != null ? unit.unitUID : 0)); break;
		case "currentcoords": Push(Data.FromInt(unit != null ? unit.gameSpaceX : 0)); Push(Data.FromInt(unit != null ? unit.gameSpaceY : 0)); break;
		case "currentx": Push(Data.FromInt(unit != null ? unit.gameSpaceX : 0)); break;
		case "currenty": Push(Data.FromInt(unit != null ? unit.gameSpaceY : 0)); break;
		case "mapwidth": Push(Data.FromInt(GameSpace.GAMESPACE_WIDTH)); break;
		case "mapheight": Push(Data.FromInt(GameSpace.GAMESPACE_HEIGHT)); break;
		case "getterrain":
			{
				// Off the map, and on void cells (500), the height reads -1.
				int y = Pop().AsInt();
				int x = Pop().AsInt();
				int h = -1;
				if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
				{
					h = gs.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
					if(h == 500)
					{
						h = -1;
					}
				}
				Push(Data.FromInt(h));
			}
			break;
		case "getcreeper":
			{
				// Creeper depth as the cursor readout shows it, raw amount / 1000000.
				int y = Pop().AsInt();
				int x = Pop().AsInt();
				float c = 0f;
				if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
				{
					c = gs.creeperSimulation.GetCreeper(x, y, false) / 1000000f;
				}
				Push(Data.FromFloat(c));
			}
			break;
		case "setimage":
			{
				// slot image: a script tower shows "Default" or the map's "CustomN" in the slot.
				string image = Pop().ToString();
				string slot = Pop().ToString();
				if(unit is CRPLTowerManager)
				{
					(unit as CRPLTowerManager).SetImage(image, slot);
				}
			}
			break;
		case "showmessage":
			{
				// text id: the scripts' message box, with a "don't show again" box for an id other
				// than -1. The game pauses while it is up; a message already turned off pauses nothing.
				int id = Pop().AsInt();
				string text = Pop().ToString();
				if(CRPLInfoPanel.WillShowInfoMessage(id))
				{
					if(!UberFind.Find("UI Root (2D)", "CRPLInfoPanel").active)
					{
						gs.paused = true;
					}
					CRPLInfoPanel.ShowInfoMessage(text, id);
				}
			}
			break;
		case "i": Push(Data.FromInt(loops.Count > 0 ? loops[loops.Count - 1][0] : 0)); break;
		case "j": Push(Data.FromInt(loops.Count > 1 ? loops[loops.Count - 2][0] : 0)); break;
		}
		return false;
	}
}
