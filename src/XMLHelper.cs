using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

/// <summary>
/// Writes and reads the child elements that the save files are made of. Numbers use the
/// invariant culture both ways. The Read*Node methods return the type's default (null, 0, false)
/// when the child is absent.
/// </summary>
public class XMLHelper
{
	// ----- writing -----
	
	public static XmlElement WriteNode(XmlNode parent, string name)
	{
		XmlDocument doc = parent as XmlDocument;
		if(doc == null)
		{
			doc = parent.OwnerDocument;
		}
		XmlElement element = doc.CreateElement(name);
		parent.AppendChild(element);
		return element;
	}
	
	public static XmlElement WriteNode(XmlNode parent, string name, string value)
	{
		XmlElement element = WriteNode(parent, name);
		if(value != null)
		{
			element.InnerText = value;
		}
		return element;
	}
	
	public static XmlElement WriteNode(XmlNode parent, string name, int value)
	{
		return WriteNode(parent, name, value.ToString(CultureInfo.InvariantCulture));
	}
	
	public static XmlElement WriteNode(XmlNode parent, string name, bool value)
	{
		return WriteNode(parent, name, value ? "true" : "false");
	}
	
	public static XmlElement WriteNode(XmlNode parent, string name, double value)
	{
		return WriteNode(parent, name, value.ToString("R", CultureInfo.InvariantCulture));
	}
	
	public static XmlElement WriteNode(XmlNode parent, string name, float value)
	{
		return WriteNode(parent, name, value.ToString("R", CultureInfo.InvariantCulture));
	}
	
	/// <summary>
	/// An array is one element holding an "i" child per entry, in order.
	/// </summary>
	public static XmlElement WriteNode(XmlNode parent, string name, string[] values)
	{
		XmlElement element = WriteNode(parent, name);
		if(values != null)
		{
			foreach(string v in values)
			{
				WriteNode(element, "i", v);
			}
		}
		return element;
	}
	
	/// <summary>
	/// A table of strings is one element holding an itemName child per entry, each with a "key" and
	/// a "value" child.
	/// </summary>
	public static XmlElement WriteNode(XmlNode parent, string name, string itemName, Dictionary<string,string> entries)
	{
		XmlElement element = WriteNode(parent, name);
		foreach(KeyValuePair<string,string> kv in entries)
		{
			XmlElement e = WriteNode(element, itemName);
			WriteNode(e, "key", kv.Key);
			WriteNode(e, "value", kv.Value);
		}
		return element;
	}
	
	// ----- reading -----
	
	public static bool NodeExists(XmlNode node, string name)
	{
		return node != null && node.SelectSingleNode(name) != null;
	}
	
	public static string ReadStringNode(XmlNode node, string name)
	{
		XmlNode child = node == null ? null : node.SelectSingleNode(name);
		if(child == null)
		{
			return null;
		}
		return child.InnerText;
	}
	
	public static int ReadIntNode(XmlNode node, string name)
	{
		string s = ReadStringNode(node, name);
		if(s == null)
		{
			return 0;
		}
		return int.Parse(s, CultureInfo.InvariantCulture);
	}
	
	public static bool ReadBoolNode(XmlNode node, string name)
	{
		string s = ReadStringNode(node, name);
		if(s == null)
		{
			return false;
		}
		return bool.Parse(s.Trim());
	}
	
	public static double ReadDoubleNode(XmlNode node, string name)
	{
		string s = ReadStringNode(node, name);
		if(s == null)
		{
			return 0;
		}
		return double.Parse(s, CultureInfo.InvariantCulture);
	}
	
	public static string[] ReadStringArrayNode(XmlNode node, string name)
	{
		XmlNode child = node == null ? null : node.SelectSingleNode(name);
		if(child == null)
		{
			return null;
		}
		XmlNodeList items = child.SelectNodes("i");
		string[] values = new string[items.Count];
		for(int i=0;i<items.Count;i++)
		{
			values[i] = items[i].InnerText;
		}
		return values;
	}
	
	/// <summary>
	/// Reads a grid kept as CSV in the child "name" into dst, a grid of width*height cells indexed
	/// x + y*width. The node's Width and Height children give the size the grid was saved with
	/// (width and height where absent); cells outside either size are skipped, and dst is left as it
	/// is where the child is absent.
	/// </summary>
	public static void ReadIntGridNode(XmlNode node, string name, int[] dst, int width, int height)
	{
		if(!NodeExists(node, name))
		{
			return;
		}
		int w = NodeExists(node, "Width") ? ReadIntNode(node, "Width") : width;
		int h = NodeExists(node, "Height") ? ReadIntNode(node, "Height") : height;
		int[] src = GetIntArrayFromCSV(ReadStringNode(node, name));
		for(int y=0;y<h && y<height;y++)
		{
			for(int x=0;x<w && x<width;x++)
			{
				if(x + y*w < src.Length)
				{
					dst[x + y*width] = src[x + y*w];
				}
			}
		}
	}
	
	/// <summary>
	/// The reverse of WriteNode(parent, name, itemName, entries); an empty table when the child is
	/// absent.
	/// </summary>
	public static Dictionary<string,string> ReadStringTableNode(XmlNode node, string name, string itemName)
	{
		Dictionary<string,string> entries = new Dictionary<string,string>();
		XmlNode child = node == null ? null : node.SelectSingleNode(name);
		if(child == null)
		{
			return entries;
		}
		foreach(XmlNode e in child.SelectNodes(itemName))
		{
			entries[ReadStringNode(e, "key")] = ReadStringNode(e, "value");
		}
		return entries;
	}
	
	// ----- helpers -----
	
	/// <summary>
	/// "1,2,3" for {1,2,3}; an empty array gives "".
	/// </summary>
	public static string GetCSVFromIntArray(int[] values)
	{
		StringBuilder sb = new StringBuilder();
		for(int i=0;i<values.Length;i++)
		{
			if(i > 0)
			{
				sb.Append(',');
			}
			sb.Append(values[i].ToString(CultureInfo.InvariantCulture));
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// The reverse of GetCSVFromIntArray; "" gives an empty array.
	/// </summary>
	public static int[] GetIntArrayFromCSV(string csv)
	{
		if(csv == null || csv.Trim() == string.Empty)
		{
			return new int[0];
		}
		string[] parts = csv.Split(',');
		int[] values = new int[parts.Length];
		for(int i=0;i<parts.Length;i++)
		{
			values[i] = int.Parse(parts[i], CultureInfo.InvariantCulture);
		}
		return values;
	}
}
