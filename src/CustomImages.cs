using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The map's custom unit images, one per slot (0..IMAGE_COUNT-1), loaded in the editor's
/// custom images tab and used by script towers. They are saved in the map as PNG.
/// </summary>
public class CustomImages
{
	public const int IMAGE_COUNT = 64;
	
	private Texture2D[] images = new Texture2D[IMAGE_COUNT];
	
	/// <summary>
	/// Every slot in order, null where a slot is empty.
	/// </summary>
	public List<Texture2D> GetUnitImages()
	{
		return new List<Texture2D>(images);
	}
	
	public Texture2D GetImage(int slot)
	{
		if(slot < 0 || slot >= IMAGE_COUNT)
		{
			return null;
		}
		return images[slot];
	}
	
	/// <summary>
	/// Puts the image in the slot (null empties it); the image it replaces is destroyed.
	/// </summary>
	public void SetImage(int slot, Texture2D image)
	{
		if(slot < 0 || slot >= IMAGE_COUNT)
		{
			return;
		}
		if(images[slot] != null && images[slot] != image)
		{
			UnityEngine.Object.Destroy(images[slot]);
		}
		images[slot] = image;
	}
	
	public XmlNode WriteXML(XmlNode root)
	{
		XmlElement node = XMLHelper.WriteNode(root, "CustomImages");
		for(int i = 0; i < IMAGE_COUNT; i++)
		{
			if(images[i] != null)
			{
				XmlElement image = XMLHelper.WriteNode(node, "Image");
				XMLHelper.WriteNode(image, "Slot", i);
				XMLHelper.WriteNode(image, "Data", Convert.ToBase64String(images[i].EncodeToPNG()));
			}
		}
		return node;
	}
	
	/// <summary>
	/// Replaces every slot with the images saved in the map; a map without any leaves all empty.
	/// </summary>
	public void ReadXML(XmlNode doc)
	{
		for(int i = 0; i < IMAGE_COUNT; i++)
		{
			SetImage(i, null);
		}
		XmlNode node = doc.SelectSingleNode("/Game/CustomImages");
		if(node == null)
		{
			return;
		}
		foreach(XmlNode image in node.SelectNodes("Image"))
		{
			int slot = XMLHelper.ReadIntNode(image, "Slot");
			Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			if(tex.LoadImage(Convert.FromBase64String(XMLHelper.ReadStringNode(image, "Data"))))
			{
				SetImage(slot, tex);
			}
		}
	}
}
