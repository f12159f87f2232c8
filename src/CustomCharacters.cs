using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// The map's own names and portraits for the eight speaker slots of the conversation dialog.
/// A slot without a custom name or portrait (null) shows the built-in one.
/// </summary>
public class CustomCharacters
{
	public const int CHARACTER_COUNT = 8;
	
	private string[] names = new string[CHARACTER_COUNT];
	private Texture2D[] images = new Texture2D[CHARACTER_COUNT];
	
	public string GetCharacterName(int character)
	{
		if(character < 0 || character >= CHARACTER_COUNT)
		{
			return null;
		}
		return names[character];
	}
	
	public Texture2D GetCharacterImage(int character)
	{
		if(character < 0 || character >= CHARACTER_COUNT)
		{
			return null;
		}
		return images[character];
	}
	
	/// <summary>
	/// An empty or null name gives the slot its built-in name back.
	/// </summary>
	public void SetCharacterName(int character, string name)
	{
		if(character >= 0 && character < CHARACTER_COUNT)
		{
			names[character] = string.IsNullOrEmpty(name) ? null : name;
		}
	}
	
	/// <summary>
	/// A null image gives the slot its built-in portrait back; the image replaced is destroyed.
	/// </summary>
	public void SetCharacterImage(int character, Texture2D image)
	{
		if(character < 0 || character >= CHARACTER_COUNT)
		{
			return;
		}
		if(images[character] != null && images[character] != image)
		{
			UnityEngine.Object.Destroy(images[character]);
		}
		images[character] = image;
	}
	
	public XmlNode WriteXML(XmlNode root)
	{
		XmlElement node = XMLHelper.WriteNode(root, "CustomCharacters");
		for(int i = 0; i < CHARACTER_COUNT; i++)
		{
			if(names[i] == null && images[i] == null)
			{
				continue;
			}
			XmlElement character = XMLHelper.WriteNode(node, "Character");
			XMLHelper.WriteNode(character, "Index", i);
			if(names[i] != null)
			{
				XMLHelper.WriteNode(character, "Name", names[i]);
			}
			if(images[i] != null)
			{
				XMLHelper.WriteNode(character, "Image", Convert.ToBase64String(images[i].EncodeToPNG()));
			}
		}
		return node;
	}
	
	public void ReadXML(XmlNode doc)
	{
		for(int i = 0; i < CHARACTER_COUNT; i++)
		{
			SetCharacterName(i, null);
			SetCharacterImage(i, null);
		}
		XmlNode node = doc.SelectSingleNode("/Game/CustomCharacters");
		if(node == null)
		{
			return;
		}
		foreach(XmlNode character in node.SelectNodes("Character"))
		{
			int i = XMLHelper.ReadIntNode(character, "Index");
			if(XMLHelper.NodeExists(character, "Name"))
			{
				SetCharacterName(i, XMLHelper.ReadStringNode(character, "Name"));
			}
			if(XMLHelper.NodeExists(character, "Image"))
			{
				Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				if(tex.LoadImage(Convert.FromBase64String(XMLHelper.ReadStringNode(character, "Image"))))
				{
					SetCharacterImage(i, tex);
				}
			}
		}
	}
}
