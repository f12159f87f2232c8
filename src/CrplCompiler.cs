using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Compiles CRPL, the stack language of the map's scripts, into a list of instructions. Words are
/// separated by white space and "#" starts a comment to the end of the line. A word is a number,
/// a "string", $name:default (an input variable the editor can set), ->name / &lt;-name (store,
/// fetch a variable), :name (starts a function), @name (calls one), one of the control words
/// (if else endif, once endonce, return) or a command of CrplCore (dup pop swap add sub mul div
/// eq lt gt not trace SetImage ShowMessage). Everything before the first function is the
/// script's body; the function :GameLoaded runs when a saved game is loaded.
/// </summary>
public class CrplCompiler
{
	public enum OP
	{
		PUSH,
		GETVAR,
		SETVAR,
		CALL,
		COMMAND,
		IF,
		ELSE,
		ENDIF,
		ONCE,
		ENDONCE,
		RETURN,
		FUNCTION
	}
	
	public class Instruction
	{
		public OP op;
		public string name;
		public CrplCore.Data value;
		/// <summary>
		/// Jump target of a control word: past the matching else/endif for if, past endif for
		/// else, past endonce for once.
		/// </summary>
		public int target = -1;
		public int line;
	}
	
	/// <summary>
	/// The result of compiling one script: its instructions, the start of each function, the
	/// input variables with their defaults (in script order) and the errors found. A script with
	/// errors is not run.
	/// </summary>
	public class CachedCompile
	{
		public string scriptName;
		public List<Instruction> instructions = new List<Instruction>();
		public Dictionary<string,int> functions = new Dictionary<string,int>();
		public List<KeyValuePair<string,CrplCore.Data>> inputVars = new List<KeyValuePair<string,CrplCore.Data>>();
		public List<string> errors = new List<string>();
		
		/// <summary>
		/// Index of the first function definition, where the body stops.
		/// </summary>
		public int bodyEnd;
		
		public bool ok
		{
			get
			{
				return errors.Count == 0;
			}
		}
	}
	
	/// <summary>
	/// The cached compile of the named script, compiled from the map's source on the first
	/// request. A script the map does not have gives a compile with the error "Script not found".
	/// </summary>
	public static CachedCompile GetCachedCompile(string scriptName)
	{
		Dictionary<string,CachedCompile> cache = GameSpace.instance.compileCache;
		CachedCompile cc;
		if(cache.TryGetValue(scriptName, out cc))
		{
			return cc;
		}
		string source = GameSpace.instance.scriptManager.GetScript(scriptName);
		if(source == null)
		{
			cc = new CachedCompile();
			cc.scriptName = scriptName;
			cc.errors.Add(scriptName + ": Script not found");
		}
		else
		{
			cc = Compile(scriptName, source);
		}
		foreach(string error in cc.errors)
		{
			UnityEngine.Debug.Log("CRPL compile error: " + error);
		}
		cache[scriptName] = cc;
		return cc;
	}
	
	private class Token
	{
		public string text;
		public bool isString;
		public int line;
	}
	
	public static CachedCompile Compile(string scriptName, string source)
	{
		CachedCompile cc = new CachedCompile();
		cc.scriptName = scriptName;
		List<Token> tokens = Tokenize(scriptName, source, cc.errors);
		
		Stack<int> ifs = new Stack<int>();
		Stack<int> onces = new Stack<int>();
		bool inFunction = false;
		cc.bodyEnd = -1;
		
		foreach(Token token in tokens)
		{
			Instruction ins = new Instruction();
			ins.line = token.line;
			string word = token.text;
			string lower = word.ToLowerInvariant();
			int index = cc.instructions.Count;
			string where = scriptName + " line " + token.line + ": ";
			
			if(token.isString)
			{
				ins.op = OP.PUSH;
				ins.value = CrplCore.Data.FromString(word);
			}
			else if(word.StartsWith("$"))
			{
				int colon = word.IndexOf(':');
				if(colon < 2 || colon == word.Length - 1)
				{
					cc.errors.Add(where + "Input variable needs a name and a default value: " + word);
					continue;
				}
				string name = word.Substring(1, colon - 1);
				string text = word.Substring(colon + 1);
				// a quoted default is a string, as a literal "text" is
				CrplCore.Data value = text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"") ? CrplCore.Data.FromString(text.Substring(1, text.Length - 2)) : CrplCore.Data.Parse(text);
				cc.inputVars.Add(new KeyValuePair<string,CrplCore.Data>(name, value));
				continue;
			}
			else if(word.StartsWith("->") || word.StartsWith("<-"))
			{
				if(word.Length == 2)
				{
					cc.errors.Add(where + "Missing variable name: " + word);
					continue;
				}
				ins.name = word.Substring(2);
				ins.op = word.StartsWith("->") ? OP.SETVAR : OP.GETVAR;
			}
			else if(word.StartsWith(":") && word.Length > 1)
			{
				ins.op = OP.FUNCTION;
				ins.name = word.Substring(1);
				string key = ins.name.ToLowerInvariant();
				if(cc.functions.ContainsKey(key))
				{
					cc.errors.Add(where + "Function defined twice: " + ins.name);
				}
				if(ifs.Count > 0 || onces.Count > 0)
				{
					cc.errors.Add(where + "Block not closed before function " + ins.name);
					ifs.Clear();
					onces.Clear();
				}
				cc.functions[key] = index;
				if(!inFunction)
				{
					cc.bodyEnd = index;
					inFunction = true;
				}
			}
			else if(word.StartsWith("@") && word.Length > 1)
			{
				ins.op = OP.CALL;
				ins.name = word.Substring(1);
			}
			else if(IsNumber(word))
			{
				ins.op = OP.PUSH;
				ins.value = CrplCore.Data.Parse(word);
			}
			else if(lower == "if")
			{
				ins.op = OP.IF;
				ifs.Push(index);
			}
			else if(lower == "else")
			{
				ins.op = OP.ELSE;
				if(ifs.Count == 0 || cc.instructions[ifs.Peek()].op != OP.IF)
				{
					cc.errors.Add(where + "else without if");
					continue;
				}
				cc.instructions[ifs.Pop()].target = index + 1;
				ifs.Push(index);
			}
			else if(lower == "endif")
			{
				ins.op = OP.ENDIF;
				if(ifs.Count == 0)
				{
					cc.errors.Add(where + "endif without if");
					continue;
				}
				cc.instructions[ifs.Pop()].target = index + 1;
			}
			else if(lower == "once")
			{
				ins.op = OP.ONCE;
				onces.Push(index);
			}
			else if(lower == "endonce")
			{
				ins.op = OP.ENDONCE;
				if(onces.Count == 0)
				{
					cc.errors.Add(where + "endonce without once");
					continue;
				}
				cc.instructions[onces.Pop()].target = index + 1;
			}
			else if(lower == "return")
			{
				ins.op = OP.RETURN;
			}
			else if(CrplCore.IsCommand(lower))
			{
				ins.op = OP.COMMAND;
				ins.name = lower;
			}
			else
			{
				cc.errors.Add(where + "Unknown command: " + word);
				continue;
			}
			cc.instructions.Add(ins);
		}
		
		if(ifs.Count > 0)
		{
			cc.errors.Add(scriptName + ": if without endif");
		}
		if(onces.Count > 0)
		{
			cc.errors.Add(scriptName + ": once without endonce");
		}
		foreach(Instruction ins in cc.instructions)
		{
			if(ins.op == OP.CALL && !cc.functions.ContainsKey(ins.name.ToLowerInvariant()))
			{
				cc.errors.Add(scriptName + " line " + ins.line + ": Function not defined: " + ins.name);
			}
		}
		if(cc.bodyEnd < 0)
		{
			cc.bodyEnd = cc.instructions.Count;
		}
		return cc;
	}
	
	private static bool IsNumber(string word)
	{
		double d;
		return double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
	}
	
	/// <summary>
	/// Splits the source into words and "strings" (with \" \\ \n \t escapes), dropping comments.
	/// </summary>
	private static List<Token> Tokenize(string scriptName, string source, List<string> errors)
	{
		List<Token> tokens = new List<Token>();
		int line = 1;
		int i = 0;
		while(i < source.Length)
		{
			char c = source[i];
			if(c == '\n')
			{
				line++;
				i++;
			}
			else if(char.IsWhiteSpace(c))
			{
				i++;
			}
			else if(c == '#')
			{
				while(i < source.Length && source[i] != '\n')
				{
					i++;
				}
			}
			else if(c == '"')
			{
				int startLine = line;
				StringBuilder sb = new StringBuilder();
				i++;
				bool closed = false;
				while(i < source.Length)
				{
					char d = source[i];
					if(d == '"')
					{
						closed = true;
						i++;
						break;
					}
					if(d == '\\' && i + 1 < source.Length)
					{
						char e = source[i + 1];
						sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e);
						i += 2;
						continue;
					}
					if(d == '\n')
					{
						line++;
					}
					sb.Append(d);
					i++;
				}
				if(!closed)
				{
					errors.Add(scriptName + " line " + startLine + ": String not closed");
				}
				Token t = new Token();
				t.text = sb.ToString();
				t.isString = true;
				t.line = startLine;
				tokens.Add(t);
			}
			else
			{
				int start = i;
				while(i < source.Length && !char.IsWhiteSpace(source[i]) && source[i] != '#')
				{
					i++;
				}
				Token t = new Token();
				t.text = source.Substring(start, i - start);
				t.line = line;
				tokens.Add(t);
			}
		}
		return tokens;
	}
}
