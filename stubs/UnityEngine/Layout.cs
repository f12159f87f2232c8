// Stand-in of the engine's scene and prefab files: builds objects from a plain-text layout (format in README.md, "Layouts").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	internal class Layout
	{
		private static readonly Regex s_Member = new Regex(@"^(?<comp>[A-Za-z_][A-Za-z0-9_.]*)\.(?<member>[A-Za-z_][A-Za-z0-9_]*)\s*=\s*(?<value>.*)$");
		private static Dictionary<string, List<Type>> s_Types;
		private static int s_AssemblyCount;

		private readonly string m_File;
		private readonly bool m_IsAsset;
		private readonly Dictionary<string, GameObject> m_Paths = new Dictionary<string, GameObject>();
		private readonly List<GameObject> m_Created = new List<GameObject>();
		private int m_Line;

		private Layout(string file, bool isAsset)
		{
			m_File = file;
			m_IsAsset = isAsset;
		}

		// Builds the file's objects; scene objects (not prefab assets) are then woken. root: the first object made.
		internal static List<GameObject> Build(string file, bool isAsset, out GameObject root)
		{
			Layout layout = new Layout(file, isAsset);
			Engine.s_Quiet++;
			try
			{
				layout.Read();
			}
			finally
			{
				Engine.s_Quiet--;
			}
			root = layout.m_Created.Count > 0 ? layout.m_Created[0] : null;
			if (!isAsset)
			{
				Engine.Wake(layout.m_Created);
			}
			return layout.m_Created;
		}

		private void Read()
		{
			string[] lines = File.ReadAllLines(m_File);
			List<KeyValuePair<int, string[]>> members = new List<KeyValuePair<int, string[]>>();
			for (int i = 0; i < lines.Length; i++)
			{
				m_Line = i + 1;
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				string path = line;
				string rest = "";
				int colon = line.IndexOf(" : ", StringComparison.Ordinal);
				if (colon >= 0)
				{
					path = line.Substring(0, colon).Trim();
					rest = line.Substring(colon + 3).Trim();
				}
				else if (line.EndsWith(" :"))
				{
					path = line.Substring(0, line.Length - 2).Trim();
				}
				Match m = s_Member.Match(rest);
				if (m.Success)
				{
					members.Add(new KeyValuePair<int, string[]>(m_Line, new string[] { path, m.Groups["comp"].Value, m.Groups["member"].Value, m.Groups["value"].Value.Trim() }));
				}
				else
				{
					ReadObject(path, rest);
				}
			}
			foreach (KeyValuePair<int, string[]> member in members)
			{
				m_Line = member.Key;
				SetMember(member.Value[0], member.Value[1], member.Value[2], member.Value[3]);
			}
		}

		private Exception Error(string message)
		{
			return new FormatException(Path.GetFileName(m_File) + ":" + m_Line + ": " + message);
		}

		private static string Normalize(string path)
		{
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = parts[i].Trim();
			}
			return string.Join("/", parts);
		}

		private GameObject GetOrCreate(string path)
		{
			path = Normalize(path);
			GameObject go;
			if (m_Paths.TryGetValue(path, out go))
			{
				return go;
			}
			int slash = path.LastIndexOf('/');
			GameObject parent = slash < 0 ? null : GetOrCreate(path.Substring(0, slash));
			string name = slash < 0 ? path : path.Substring(slash + 1);
			if (name.Length == 0)
			{
				throw Error("empty object name in '" + path + "'");
			}
			go = new GameObject(name, m_IsAsset);
			Engine.Register(go);
			if (parent != null)
			{
				go.transform.SetParent(parent.transform, false);
			}
			m_Paths[path] = go;
			m_Created.Add(go);
			return go;
		}

		private void ReadObject(string path, string rest)
		{
			GameObject go = GetOrCreate(path);
			foreach (string token in rest.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = token.IndexOf('=');
				string key = eq < 0 ? token : token.Substring(0, eq);
				string value = eq < 0 ? null : token.Substring(eq + 1);
				if (token == "inactive")
				{
					go.m_ActiveSelf = false;
				}
				else if (key == "tag" && value != null)
				{
					go.tag = value;
				}
				else if (key == "layer" && value != null)
				{
					go.layer = (int)Convert(value, typeof(int));
				}
				else if (key == "pos" && value != null)
				{
					go.transform.localPosition = (Vector3)Convert(value, typeof(Vector3));
				}
				else if (key == "rot" && value != null)
				{
					go.transform.localRotation = (Quaternion)Convert(value, typeof(Quaternion));
				}
				else if (key == "scale" && value != null)
				{
					go.transform.localScale = (Vector3)Convert(value, typeof(Vector3));
				}
				else if (eq >= 0)
				{
					throw Error("unknown option '" + token + "'");
				}
				else
				{
					Type type = ComponentType(token);
					if (type != typeof(Transform))
					{
						Engine.AddComponent(go, type, false);
					}
				}
			}
		}

		private Type ComponentType(string name)
		{
			Type type = FindComponentType(name);
			if (type == null)
			{
				throw Error("no component type '" + name + "'");
			}
			return type;
		}

		// A component type by name (or full name) in any loaded assembly; the game's own (global namespace) first.
		internal static Type FindComponentType(string name)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (s_Types == null || s_AssemblyCount != assemblies.Length)
			{
				s_AssemblyCount = assemblies.Length;
				s_Types = new Dictionary<string, List<Type>>();
				foreach (Assembly a in assemblies)
				{
					Type[] types;
					try
					{
						types = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
						{
							continue;
						}
						foreach (string key in new string[] { t.Name, t.FullName })
						{
							List<Type> list;
							if (!s_Types.TryGetValue(key, out list))
							{
								s_Types[key] = list = new List<Type>();
							}
							if (!list.Contains(t))
							{
								list.Add(t);
							}
						}
					}
				}
			}
			List<Type> found;
			if (!s_Types.TryGetValue(name, out found))
			{
				return null;
			}
			foreach (Type t in found)
			{
				if (t.Namespace == null)
				{
					return t;
				}
			}
			return found[0];
		}

		private void SetMember(string path, string componentName, string memberName, string text)
		{
			GameObject go;
			if (!m_Paths.TryGetValue(Normalize(path), out go))
			{
				throw Error("no object '" + path + "' in this file");
			}
			Type type = ComponentType(componentName);
			Component component = go.GetComponent(type);
			if (component == null)
			{
				throw Error("'" + path + "' has no " + componentName);
			}
			// Any field, public or private, and any writable property can be set, searching the
			// class first and then each base class; Unity's serializer fills only public or
			// [SerializeField] fields and never calls property setters.
			for (Type t = component.GetType(); t != null; t = t.BaseType)
			{
				const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo field = t.GetField(memberName, flags);
				if (field != null)
				{
					field.SetValue(component, Convert(text, field.FieldType));
					return;
				}
				PropertyInfo property = t.GetProperty(memberName, flags);
				if (property != null && property.CanWrite)
				{
					property.SetValue(component, Convert(text, property.PropertyType), null);
					return;
				}
			}
			throw Error(componentName + " has no settable member '" + memberName + "'");
		}

		private object Convert(string text, Type type)
		{
			try
			{
				return ConvertValue(text.Trim(), type);
			}
			catch (FormatException e)
			{
				if (e.Message.StartsWith(Path.GetFileName(m_File) + ":"))
				{
					throw;
				}
				throw Error("'" + text + "' is not a " + type.Name + ": " + e.Message);
			}
			catch (Exception e) when (e is OverflowException || e is ArgumentException || e is InvalidCastException)
			{
				throw Error("'" + text + "' is not a " + type.Name + ": " + e.Message);
			}
		}

		private object ConvertValue(string text, Type type)
		{
			if (text == "null")
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type.IsArray)
			{
				List<string> items = SplitList(text);
				Array array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(ConvertValue(items[i], type.GetElementType()), i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (string item in SplitList(text))
				{
					list.Add(ConvertValue(item, type.GetGenericArguments()[0]));
				}
				return list;
			}
			if (text.StartsWith("@"))
			{
				return Reference(text.Substring(1).Trim(), type);
			}
			if (text.StartsWith("res:"))
			{
				return Asset(text.Substring(4).Trim(), type);
			}
			if (type == typeof(string) || type == typeof(object))
			{
				return text.StartsWith("\"") ? Unquote(text) : text;
			}
			if (type == typeof(bool))
			{
				return bool.Parse(text);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text.Replace('|', ','));
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				if (type == typeof(char))
				{
					return Unquote(text)[0];
				}
				string number = text.TrimEnd('f', 'F');
				return System.Convert.ChangeType(double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
			}
			float[] numbers = Tuple(text);
			if (type == typeof(Quaternion))
			{
				if (numbers.Length == 3)
				{
					return Quaternion.Euler(numbers[0], numbers[1], numbers[2]);
				}
				if (numbers.Length == 4)
				{
					return new Quaternion(numbers[0], numbers[1], numbers[2], numbers[3]);
				}
			}
			// Vectors, colours, rects...: the constructor taking that many numbers.
			foreach (ConstructorInfo ctor in type.GetConstructors())
			{
				ParameterInfo[] ps = ctor.GetParameters();
				if (ps.Length != numbers.Length)
				{
					continue;
				}
				object[] args = new object[ps.Length];
				bool numeric = true;
				for (int i = 0; i < ps.Length && numeric; i++)
				{
					numeric = ps[i].ParameterType.IsPrimitive && ps[i].ParameterType != typeof(bool) && ps[i].ParameterType != typeof(char);
					if (numeric)
					{
						args[i] = System.Convert.ChangeType(numbers[i], ps[i].ParameterType, CultureInfo.InvariantCulture);
					}
				}
				if (numeric)
				{
					return ctor.Invoke(args);
				}
			}
			throw new FormatException("no way to read it");
		}

		private static float[] Tuple(string text)
		{
			text = text.Trim();
			if (text.StartsWith("(") && text.EndsWith(")"))
			{
				text = text.Substring(1, text.Length - 2);
			}
			string[] parts = text.Split(',');
			float[] numbers = new float[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				numbers[i] = float.Parse(parts[i].Trim().TrimEnd('f', 'F'), NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			return numbers;
		}

		// "[a, b, (1,2,3), "x, y"]": the items at the top level.
		private static List<string> SplitList(string text)
		{
			if (!text.StartsWith("[") || !text.EndsWith("]"))
			{
				throw new FormatException("a list is written [a, b, ...]");
			}
			List<string> items = new List<string>();
			string inner = text.Substring(1, text.Length - 2);
			StringBuilder item = new StringBuilder();
			int nesting = 0;
			bool quoted = false;
			for (int i = 0; i < inner.Length; i++)
			{
				char c = inner[i];
				if (quoted)
				{
					item.Append(c);
					if (c == '\\' && i + 1 < inner.Length)
					{
						item.Append(inner[++i]);
					}
					else if (c == '"')
					{
						quoted = false;
					}
					continue;
				}
				if (c == ',' && nesting == 0)
				{
					items.Add(item.ToString().Trim());
					item.Length = 0;
					continue;
				}
				if (c == '"')
				{
					quoted = true;
				}
				else if (c == '(' || c == '[')
				{
					nesting++;
				}
				else if (c == ')' || c == ']')
				{
					nesting--;
				}
				item.Append(c);
			}
			if (item.ToString().Trim().Length > 0 || items.Count > 0)
			{
				items.Add(item.ToString().Trim());
			}
			return items;
		}

		private static string Unquote(string text)
		{
			if (text.Length < 2 || text[0] != text[text.Length - 1] || (text[0] != '"' && text[0] != '\''))
			{
				throw new FormatException("a string is written \"...\"");
			}
			StringBuilder s = new StringBuilder();
			for (int i = 1; i < text.Length - 1; i++)
			{
				char c = text[i];
				if (c != '\\' || i + 1 >= text.Length - 1)
				{
					s.Append(c);
					continue;
				}
				char e = text[++i];
				switch (e)
				{
					case 'n': s.Append('\n'); break;
					case 't': s.Append('\t'); break;
					case 'r': s.Append('\r'); break;
					case '0': s.Append('\0'); break;
					case 'a': s.Append('\a'); break;
					case 'b': s.Append('\b'); break;
					case 'f': s.Append('\f'); break;
					case 'v': s.Append('\v'); break;
					case 'u':
						s.Append((char)int.Parse(text.Substring(i + 1, 4), NumberStyles.HexNumber));
						i += 4;
						break;
					default: s.Append(e); break;
				}
			}
			return s.ToString();
		}

		// "@Path/To/Object": the object of this file, its transform or its component of the member's type.
		private object Reference(string path, Type type)
		{
			GameObject go;
			if (!m_Paths.TryGetValue(Normalize(path), out go))
			{
				throw Error("no object '" + path + "' in this file");
			}
			return Of(go, type, path);
		}

		private object Of(GameObject go, Type type, string what)
		{
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				Component c = go.GetComponent(type);
				if (c == null)
				{
					throw Error("'" + what + "' has no " + type.Name);
				}
				return c;
			}
			throw Error("a " + type.Name + " cannot refer to an object");
		}

		// "res:Name": an asset of Resources (a prefab for GameObject and component members).
		private object Asset(string name, Type type)
		{
			Type wanted = typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type;
			Object asset = Resources.Load(name, wanted);
			if (asset == null)
			{
				throw Error("no resource '" + name + "' for a " + type.Name);
			}
			return asset is GameObject && wanted != type ? Of((GameObject)asset, type, name) : asset;
		}
	}
}
