using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// One script running on a unit. Compile takes the script's cached compile (CrplCompiler) and
/// sets its input variables, those set in the editor (setInputVars) over the script's defaults.
/// GameUpdate runs the body once per game tick; GameLoadedGameUpdate runs the :GameLoaded
/// function. A script that is missing or does not compile does nothing.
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
	/// A script stops for the tick after this many instructions, so a function that calls itself
	/// without end cannot hang the game.
	/// </summary>
	public const int MAX_INSTRUCTIONS_PER_RUN = 100000;
	
	private static readonly HashSet<string> COMMANDS = new HashSet<string>(new string[] {
		"dup", "pop", "swap", "add", "sub", "mul", "div", "eq", "lt", "gt", "not",
		"trace", "setimage", "showmessage"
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
	private HashSet<int> oncesDone = new HashSet<int>();
	private List<Data> stack = new List<Data>();
	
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
			oncesDone.Clear();
			stack.Clear();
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
	/// Runs the body for this tick.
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
	/// function). The stack starts empty on each run.
	/// </summary>
	private void Run(int pc, bool inFunction)
	{
		List<CrplCompiler.Instruction> code = compiled.instructions;
		Stack<int> calls = new Stack<int>();
		stack.Clear();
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
				case CrplCompiler.OP.CALL:
					calls.Push(pc);
					pc = compiled.functions[ins.name.ToLowerInvariant()] + 1;
					end = code.Count;
					break;
				case CrplCompiler.OP.IF:
					if(!Pop().AsBool())
					{
						pc = ins.target;
					}
					break;
				case CrplCompiler.OP.ELSE:
					pc = ins.target;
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
					Execute(ins.name);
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
			default: return Data.FromInt(b.i == 0 ? 0 : a.i / b.i);
			}
		}
		float x = a.AsFloat();
		float y = b.AsFloat();
		switch(op)
		{
		case '+': return Data.FromFloat(x + y);
		case '-': return Data.FromFloat(x - y);
		case '*': return Data.FromFloat(x * y);
		default: return Data.FromFloat(y == 0f ? 0f : x / y);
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
	/// Runs one command.
	/// </summary>
	private void Execute(string command)
	{
		GameSpace gs = GameSpace.instance;
		Data a;
		Data b;
		switch(command)
		{
		case "dup": a = Pop(); Push(a); Push(a); break;
		case "pop": Pop(); break;
		case "swap": b = Pop(); a = Pop(); Push(b); Push(a); break;
		case "add": b = Pop(); a = Pop(); Push(Arith(a, b, '+')); break;
		case "sub": b = Pop(); a = Pop(); Push(Arith(a, b, '-')); break;
		case "mul": b = Pop(); a = Pop(); Push(Arith(a, b, '*')); break;
		case "div": b = Pop(); a = Pop(); Push(Arith(a, b, '/')); break;
		case "eq": b = Pop(); a = Pop(); Push(Data.FromBool(Equal(a, b))); break;
		case "lt": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsFloat() < b.AsFloat())); break;
		case "gt": b = Pop(); a = Pop(); Push(Data.FromBool(a.AsFloat() > b.AsFloat())); break;
		case "not": Push(Data.FromBool(!Pop().AsBool())); break;
		case "trace": Debug.Log("CRPL " + _scriptName + ": " + Pop()); break;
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
		}
	}
}
