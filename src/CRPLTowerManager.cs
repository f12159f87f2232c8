/*
 * A scripted tower records, in mapCells, each cell of GameSpace.crplTowerMap it marks within its
 * footprint, so unmarking removes exactly those entries. Marking always unmarks first, so Register
 * and Redeploy never leave the tower listed twice. Each tick, before the base update, it adds
 * itself to the victory counter and brings its beamTargets membership in line with its flag.
 * Images are child quads keyed by slot; WriteState saves the flags and each image's transform and
 * colour, and ReadState reads them back and rebuilds the images through SetImage.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A scripted tower placed in the map editor: its scripts (CrplCore) run each tick, and the editor
/// sets what it is: whether it links to the network and asks for packets, whether it counts for
/// victory, whether nullifiers, snipers and beams may hit it, its size and its images (one custom
/// image per slot, as child quads). Its edit handle shows while the map is being edited.
/// </summary>
public class CRPLTowerManager : UnitManager
{
	/// <summary>
	/// go is the child quad, image is the name passed to SetImage, and slot is the key in images.
	/// </summary>
	public class ImageData
	{
		public GameObject go;
		public string image;
		public string slot;
	}
	
	/// <summary>
	/// These flags are set through ReadState rather than by Unity's serialization, so a new tower
	/// starts with all of them false or 0.
	/// </summary>
	[System.NonSerialized]
	public bool REQUEST_PACKETS = false;
	[System.NonSerialized]
	public bool REQUEST_PACKETACS = false;
	[System.NonSerialized]
	public bool createPowerZone = false;
	[System.NonSerialized]
	public bool supportsDigitalis = false;
	[System.NonSerialized]
	public bool countsForVictory = false;
	[System.NonSerialized]
	public bool nullifierDamages = false;
	[System.NonSerialized]
	public bool sniperTarget = false;
	[System.NonSerialized]
	public bool beamTarget = false;
	[System.NonSerialized]
	public int destroyMode = 0;
	
	// the material of the image quads (the prefab sets it)
	public Material imageMaterial;
	
	/// <summary>
	/// One entry per slot: setting a slot again destroys the old quad.
	/// </summary>
	private Dictionary<string,ImageData> images = new Dictionary<string,ImageData>();
	/// <summary>
	/// Indices into crplTowerMap that this tower was added to, kept so UnmarkMap can remove exactly
	/// those.
	/// </summary>
	private List<int> mapCells = new List<int>();
	
	protected override void Register()
	{
		GameSpace.instance.crplTowers.Add(this);
		MarkMap();
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.crplTowers.Remove(this);
		// GameUpdate may have added the tower to beamTargets, so it is taken out here whatever its
		// flag.
		GameSpace.instance.beamTargets.Remove(this);
		UnmarkMap();
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	private void MarkMap()
	{
		UnmarkMap();
		// The footprint runs from -half to +half around the centre. For example, a width of 3
		// gives half 1 and covers 3 cells; a width of 4 gives half 2 and covers 5 cells.
		int halfWidth = unitGameSpaceWidth / 2;
		int halfHeight = unitGameSpaceHeight / 2;
		for(int y = gameSpaceY - halfHeight; y <= gameSpaceY + halfHeight; y++)
		{
			for(int x = gameSpaceX - halfWidth; x <= gameSpaceX + halfWidth; x++)
			{
				// Cells outside the map are neither marked nor recorded, so a tower at the edge
				// marks only its in-map part.
				if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
				{
					// Row-major index: x + y * width.
					int i = x + y * GameSpace.GAMESPACE_WIDTH;
					GameSpace.instance.crplTowerMap[i].Add(this);
					mapCells.Add(i);
				}
			}
		}
	}
	
	private void UnmarkMap()
	{
		foreach(int i in mapCells)
		{
			GameSpace.instance.crplTowerMap[i].Remove(this);
		}
		mapCells.Clear();
	}
	
	/// <summary>After a move or a resize: its cells are taken again where it now stands.</summary>
	public void Redeploy()
	{
		if(createFootprint)
		{
			DeployFootprint();
		}
		MarkMap();
	}
	
	public override bool NeedsPacket()
	{
		// The base condition applies only while the tower is set to request; otherwise it never
		// asks.
		return REQUEST_PACKETS && base.NeedsPacket();
	}
	
	public override bool NeedsPacketAC()
	{
		return REQUEST_PACKETACS && base.NeedsPacketAC();
	}
	
	public override void GameUpdate()
	{
		// Each tick, every tower that counts for victory adds one to GameSpace's counter before
		// the base update.
		if(countsForVictory)
		{
			GameSpace.instance.crplTowerCountsForVictoryCount++;
		}
		// Membership follows the flag each tick, so changing beamTarget takes effect on the next
		// update.
		if(beamTarget)
		{
			GameSpace.instance.beamTargets.Add(this);
		}
		else
		{
			GameSpace.instance.beamTargets.Remove(this);
		}
		base.GameUpdate();
	}
	
	/// <summary>While the game is paused only the edit handle follows the tower's size.</summary>
	public void PausedGameUpdate()
	{
		SetEditHandleScale();
	}
	
	public Dictionary<string,ImageData> GetImages()
	{
		return images;
	}
	
	/// <summary>
	/// Shows the image in the slot (replacing what the slot showed): "Default" or "CustomN" for
	/// the map's custom image N.
	/// </summary>
	public ImageData SetImage(string image, string slot)
	{
		ImageData data;
		// The slot's old quad is destroyed before a new one replaces it.
		if(images.TryGetValue(slot, out data) && data.go != null)
		{
			Object.Destroy(data.go);
		}
		data = new ImageData();
		data.image = image;
		data.slot = slot;
		GameObject go = new GameObject("Image" + slot);
		// inactive until its material is set: the image hands it to the renderer when it wakes
		go.SetActive(false);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		CustomImageManager cim = go.AddComponent<CustomImageManager>();
		cim.material = imageMaterial;
		go.SetActive(true);
		go.transform.parent = transform;
		go.transform.localPosition = new Vector3(0, 0, -0.1f);
		// The quad matches the footprint in world units: cells times CELL_SIZE.
		cim.SetSize(unitGameSpaceWidth * GameSpace.CELL_SIZE, unitGameSpaceHeight * GameSpace.CELL_SIZE);
		// For example, "Custom3" gives Substring(6) = "3" and n = 3. A non-numeric suffix or a
		// missing texture leaves the quad with imageMaterial's own texture.
		if(image != null && image.StartsWith("Custom"))
		{
			int n;
			if(int.TryParse(image.Substring(6), out n))
			{
				Texture2D tex = GameSpace.instance.customImages.GetImage(n);
				if(tex != null)
				{
					go.GetComponent<MeshRenderer>().material.mainTexture = tex;
				}
			}
		}
		data.go = go;
		images[slot] = data;
		return data;
	}
	
	private GameObject GetEditHandle()
	{
		Transform t = transform.Find("EditHandle");
		return t != null ? t.gameObject : null;
	}
	
	public void ShowEditHandle()
	{
		GameObject handle = GetEditHandle();
		if(handle != null)
		{
			handle.SetActive(true);
			SetEditHandleScale();
		}
	}
	
	public void HideEditHandle()
	{
		GameObject handle = GetEditHandle();
		if(handle != null)
		{
			handle.SetActive(false);
		}
	}
	
	public void SetEditHandleScale()
	{
		GameObject handle = GetEditHandle();
		if(handle != null)
		{
			// The handle and the collider both take the footprint size in world units; the
			// collider keeps its depth.
			handle.transform.localScale = new Vector3(unitGameSpaceWidth * GameSpace.CELL_SIZE, unitGameSpaceHeight * GameSpace.CELL_SIZE, 1f);
		}
		BoxCollider bc = GetComponent<BoxCollider>();
		if(bc != null)
		{
			bc.size = new Vector3(unitGameSpaceWidth * GameSpace.CELL_SIZE, unitGameSpaceHeight * GameSpace.CELL_SIZE, bc.size.z);
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		// Written in the same order as ReadState reads them back.
		XMLHelper.WriteNode(node, "CONNECTABLE", CONNECTABLE);
		XMLHelper.WriteNode(node, "REQUEST_PACKETS", REQUEST_PACKETS);
		XMLHelper.WriteNode(node, "REQUEST_PACKETACS", REQUEST_PACKETACS);
		XMLHelper.WriteNode(node, "CAN_REQUEST_AMMO", CAN_REQUEST_AMMO);
		XMLHelper.WriteNode(node, "PACKET_REQUEST_RATE", PACKET_REQUEST_RATE);
		XMLHelper.WriteNode(node, "PACKETAC_REQUEST_RATE", PACKETAC_REQUEST_RATE);
		XMLHelper.WriteNode(node, "MAX_AMMO", MAX_AMMO);
		XMLHelper.WriteNode(node, "MAX_AMMOAC", MAX_AMMOAC);
		XMLHelper.WriteNode(node, "createPowerZone", createPowerZone);
		XMLHelper.WriteNode(node, "supportsDigitalis", supportsDigitalis);
		XMLHelper.WriteNode(node, "countsForVictory", countsForVictory);
		XMLHelper.WriteNode(node, "nullifierDamages", nullifierDamages);
		XMLHelper.WriteNode(node, "sniperTarget", sniperTarget);
		XMLHelper.WriteNode(node, "beamTarget", beamTarget);
		XMLHelper.WriteNode(node, "destroyMode", destroyMode);
		XmlElement imagesNode = XMLHelper.WriteNode(node, "Images");
		foreach(ImageData data in images.Values)
		{
			// An image whose quad has been destroyed is not saved.
			if(data.go == null)
			{
				continue;
			}
			XmlElement imageNode = XMLHelper.WriteNode(imagesNode, "Image");
			XMLHelper.WriteNode(imageNode, "image", data.image);
			XMLHelper.WriteNode(imageNode, "slot", data.slot);
			Transform t = data.go.transform;
			// Numbers are written with the invariant culture, so Floats reads them back the same
			// on any locale; only the z rotation is kept.
			XMLHelper.WriteNode(imageNode, "position", new string[] {F(t.localPosition.x), F(t.localPosition.y), F(t.localPosition.z)});
			XMLHelper.WriteNode(imageNode, "rotation", new string[] {F(t.localRotation.eulerAngles.z)});
			XMLHelper.WriteNode(imageNode, "scale", new string[] {F(t.localScale.x), F(t.localScale.y), F(t.localScale.z)});
			Color c = data.go.GetComponent<CustomImageManager>().GetColor();
			XMLHelper.WriteNode(imageNode, "color", new string[] {F(c.r), F(c.g), F(c.b), F(c.a)});
		}
	}
	
	private static string F(float f)
	{
		return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// A malformed number throws FormatException.
	/// </summary>
	private static float[] Floats(string[] s)
	{
		float[] f = new float[s.Length];
		for(int i = 0; i < s.Length; i++)
		{
			f[i] = float.Parse(s[i], System.Globalization.CultureInfo.InvariantCulture);
		}
		return f;
	}
	
	protected override void ReadState(XmlNode node)
	{
		CONNECTABLE = XMLHelper.ReadBoolNode(node, "CONNECTABLE");
		REQUEST_PACKETS = XMLHelper.ReadBoolNode(node, "REQUEST_PACKETS");
		REQUEST_PACKETACS = XMLHelper.ReadBoolNode(node, "REQUEST_PACKETACS");
		CAN_REQUEST_AMMO = XMLHelper.ReadBoolNode(node, "CAN_REQUEST_AMMO");
		PACKET_REQUEST_RATE = XMLHelper.ReadIntNode(node, "PACKET_REQUEST_RATE");
		PACKETAC_REQUEST_RATE = XMLHelper.ReadIntNode(node, "PACKETAC_REQUEST_RATE");
		MAX_AMMO = (float)XMLHelper.ReadDoubleNode(node, "MAX_AMMO");
		MAX_AMMOAC = (float)XMLHelper.ReadDoubleNode(node, "MAX_AMMOAC");
		createPowerZone = XMLHelper.ReadBoolNode(node, "createPowerZone");
		supportsDigitalis = XMLHelper.ReadBoolNode(node, "supportsDigitalis");
		countsForVictory = XMLHelper.ReadBoolNode(node, "countsForVictory");
		nullifierDamages = XMLHelper.ReadBoolNode(node, "nullifierDamages");
		sniperTarget = XMLHelper.ReadBoolNode(node, "sniperTarget");
		beamTarget = XMLHelper.ReadBoolNode(node, "beamTarget");
		destroyMode = XMLHelper.ReadIntNode(node, "destroyMode");
		// The handle and collider are re-fitted to the tower's current size before the images are
		// rebuilt.
		SetEditHandleScale();
		XmlNode imagesNode = node.SelectSingleNode("Images");
		// With no Images element, no images are restored and any already shown stay.
		if(imagesNode == null)
		{
			return;
		}
		foreach(XmlNode imageNode in imagesNode.SelectNodes("Image"))
		{
			// SetImage builds the quad at its default place and size; the saved transform and
			// colour then overwrite them.
			ImageData data = SetImage(XMLHelper.ReadStringNode(imageNode, "image"), XMLHelper.ReadStringNode(imageNode, "slot"));
			float[] p = Floats(XMLHelper.ReadStringArrayNode(imageNode, "position"));
			float[] r = Floats(XMLHelper.ReadStringArrayNode(imageNode, "rotation"));
			float[] s = Floats(XMLHelper.ReadStringArrayNode(imageNode, "scale"));
			float[] c = Floats(XMLHelper.ReadStringArrayNode(imageNode, "color"));
			// The saved position and scale need three numbers each, and the colour needs four.
			data.go.transform.localPosition = new Vector3(p[0], p[1], p[2]);
			data.go.transform.localRotation = Quaternion.Euler(0, 0, r[0]);
			data.go.transform.localScale = new Vector3(s[0], s[1], s[2]);
			data.go.GetComponent<CustomImageManager>().SetColor(new Color(c[0], c[1], c[2], c[3]));
		}
	}
}
