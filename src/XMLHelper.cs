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
