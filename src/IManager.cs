using System.Xml;

/// <summary>
/// A part of a unit that keeps state of its own (a component on the unit's prefab). The save
/// writes each one under the unit's "Managers" element, named by its C# type, and the load hands
/// that element back to the component of the same type.
/// </summary>
public interface IManager
{
	XmlNode WriteXML(XmlNode parent);
	void ReadXML(XmlNode node);
	void Reset();
}
