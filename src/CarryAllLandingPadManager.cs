using System.Xml;
using UnityEngine;

/// <summary>
/// The pad of a carry-all: it stands on an ore deposit, and SetStart gives the ore deposit its
/// carry-all is sent to (deployedStartGameSpaceX/Y).
/// </summary>
public class CarryAllLandingPadManager : UnitManager
{
	[System.NonSerialized]
	public int deployedStartGameSpaceX = -1;
	[System.NonSerialized]
	public int deployedStartGameSpaceY = -1;
	[System.NonSerialized]
	public Vector2 tempStart = new Vector2(-1, -1);
	
	public void SetStart(int x, int y)
	{
		tempStart = new Vector2(-1, -1);
		if(!GameSpace.instance.IsLegalPosition(this, x, y))
		{
			AudioController.Play("errorBeep");
			return;
		}
		deployedStartGameSpaceX = x;
		deployedStartGameSpaceY = y;
	}
	
	public void SetTempStart(int x, int y)
	{
		tempStart = new Vector2(x, y);
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "deployedX", deployedStartGameSpaceX);
		XMLHelper.WriteNode(node, "deployedY", deployedStartGameSpaceY);
	}
	
	protected override void ReadState(XmlNode node)
	{
		deployedStartGameSpaceX = XMLHelper.ReadIntNode(node, "deployedX");
		deployedStartGameSpaceY = XMLHelper.ReadIntNode(node, "deployedY");
	}
}
