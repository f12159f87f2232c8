using System.Xml;
using UnityEngine;

/// <summary>
/// The barrel of a mortar and what its shells are for.
/// </summary>
public class MortarBarrelManager : MonoBehaviour, IManager
{
	public enum FIRE_MODE
	{
		BOTH,
		CREEPER,
		DIGITALIS
	}
	
	[System.NonSerialized]
	public FIRE_MODE fireMode = FIRE_MODE.BOTH;
	
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "MortarBarrelManager");
		XMLHelper.WriteNode(node, "fireMode", (int)fireMode);
		return node;
	}
	
	public void ReadXML(XmlNode node)
	{
		fireMode = (FIRE_MODE)XMLHelper.ReadIntNode(node, "fireMode");
	}
	
	public void Reset()
	{
		fireMode = FIRE_MODE.BOTH;
	}
}
