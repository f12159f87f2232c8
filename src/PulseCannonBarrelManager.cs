/*
 * Keeps a pulse cannon barrel's target preference, saved as its int value and set back to CREEPER
 * on Reset, and turns the barrel toward a world point.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// The turning barrel of a pulse cannon and what it aims at first.
/// </summary>
public class PulseCannonBarrelManager : MonoBehaviour, IManager
{
	public enum FIRE_PRIORITY
	{
		CREEPER,
		DIGITALIS,
		MIXED
	}
	
	[System.NonSerialized]
	public FIRE_PRIORITY firePriority = FIRE_PRIORITY.CREEPER;
	
	public void AimAt(Vector3 worldPoint)
	{
		Vector3 d = worldPoint - transform.position;
		// Atan2 of the offset gives its angle in the XY plane, so a point straight above turns the
		// barrel to 90 degrees about Z.
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
	}
	
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, "PulseCannonBarrelManager");
		XMLHelper.WriteNode(node, "firePriority", (int)firePriority);
		return node;
	}
	
	public void ReadXML(XmlNode node)
	{
		firePriority = (FIRE_PRIORITY)XMLHelper.ReadIntNode(node, "firePriority");
	}
	
	public void Reset()
	{
		firePriority = FIRE_PRIORITY.CREEPER;
	}
}
