/*
 * Saves and loads game state as XML files: systems and sectors, profile sets such as favorites,
 * several stats stores, and full mission saves. Each saver builds an XmlDocument through the
 * owning object's WriteXML, turns it into bytes, and hands them to WriteData, which can
 * LZMA-compress (SevenZipHelper) and RC4-encrypt before writing. Each loader runs ReadData, which
 * undoes those steps in reverse order, and passes the parsed document to the matching ReadXML.
 * Sector and system paths come from GetSectorDirectory, keyed on SectorManager.ID and
 * SystemManager.instance.GUID. Mission loading recreates units in a fixed sequence of passes
 * before ammo and packets.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using SevenZip.Compression.LZMA;

/// <summary>
/// All members are static and the class declares no fields; the state being saved lives in
/// SystemManager.instance, SectorManager, GameSpace.instance and the stats classes, so those must
/// be set up before any call.
/// </summary>
public class SaveGameManager 
{
	/// <summary>
	/// Serializes the current system through SystemManager.instance.WriteXML and stores it as
	/// system.dat under GetSystemDirectory(), LZMA-compressed but not encrypted.
	/// </summary>
	public static void SaveSystem()
	{
		// Sector ID 0 is never saved, and ID 999 is saved only while GalManager.editMode is true;
		// SaveSector uses the same guard.
		if(SectorManager.ID == 0 || (!GalManager.editMode && SectorManager.ID  == 999) )
		{
			return;
		}
		XmlDocument doc = new XmlDocument();
		SystemManager.instance.WriteXML(doc);
				
		// ToArray copies out exactly the bytes doc.Save wrote, however much spare capacity the
		// stream has.
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteSystemData(SystemManager.instance.GUID, data);
	}
	//-----------------------------------------------------------------------------
	public static void LoadSystem()
	{
		// There is no catch here: when system.dat is missing, ReadData returns null and the
		// MemoryStream constructor throws ArgumentNullException to the caller, so SystemDataExists
		// should be checked first.
		byte[] stateData = ReadSystemData(SystemManager.instance.GUID );		
		MemoryStream stream = new MemoryStream(stateData);		
		XmlDocument doc = new XmlDocument();
		doc.Load(stream);
		
		SystemManager.instance.ReadXML(doc);
	}
	//-----------------------------------------------------------------------------
	public static string GetSystemShipCurrentGalaxyObject()
	{
		// Reads only the cgo value under /System/GalShip from system.dat without touching
		// SystemManager's live state; like LoadSystem it throws if the file is missing.
		byte[] stateData = ReadSystemData(SystemManager.instance.GUID );			
		MemoryStream stream = new MemoryStream(stateData);		
		XmlDocument doc = new XmlDocument();
		doc.Load(stream);
		XmlNode shipNode = doc.SelectSingleNode("/System/GalShip");
		return XMLHelper.ReadStringNode(shipNode, "cgo");
	}
	//-----------------------------------------------------------------------------
	public static string GetSectorCurrentStar()
	{
		try 
		{
			// Any exception, from a missing sector.dat to unparsable XML, makes this return null
			// instead of reaching the caller.
			byte[] stateData = ReadSectorData(SectorManager.ID );			
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			XmlNode sectorNode = doc.SelectSingleNode("/Sector");
			return XMLHelper.ReadStringNode(sectorNode, "cs");
		}
		catch(System.Exception)
		{
			return null;
		}
	}
	//-----------------------------------------------------------------------------
	public static void LoadSystemInternal(string name)
	{
		try
		{
			// Loads a system bundled as a Unity TextAsset under Resources; the asset bytes are
			// plain LZMA data and are not decrypted. If the asset is absent, the as-cast gives
			// null, asset.bytes throws, and the catch only logs the name.
			TextAsset asset = Resources.Load(name) as TextAsset;
			byte[] cData = asset.bytes;
			byte[] stateData = SevenZipHelper.Decompress(cData);
			
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			
			SystemManager.instance.ReadXML(doc);			
		}
		catch(System.Exception)
		{
			Debug.Log("Tried to load internal system data and failed: " + name);
		}		
	}
	//-----------------------------------------------------------------------------
	public static void SaveSector()
	{
		// Mirrors SaveSystem for the sector: the same ID guard, then sector.dat under
		// GetSectorDirectory(SectorManager.ID).
		if(SectorManager.ID == 0 || (!GalManager.editMode && SectorManager.ID  == 999) )
		{
			return;
		}
		XmlDocument doc = new XmlDocument();
		SectorManager.instance.WriteXML(doc);
				
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteSectorData(SectorManager.ID , data);
	}
	//-----------------------------------------------------------------------------
	public static void LoadSector()
	{
		// No catch here, so a missing sector.dat throws from the MemoryStream constructor;
		// SectorDataExists tells whether the file is there.
		byte[] stateData = ReadSectorData(SectorManager.ID);		
		MemoryStream stream = new MemoryStream(stateData);		
		XmlDocument doc = new XmlDocument();
		doc.Load(stream);
		
		SectorManager.instance.ReadXML(doc);
	}
	//-----------------------------------------------------------------------------
	public static void LoadSectorInternal(string name)
	{
		// Same steps as LoadSystemInternal but feeding SectorManager, and without a try, so a
		// missing resource or corrupt data throws to the caller.
		TextAsset asset = Resources.Load(name) as TextAsset;
		byte[] cData = asset.bytes;
		byte[] stateData = SevenZipHelper.Decompress(cData);
		
		MemoryStream stream = new MemoryStream(stateData);		
		XmlDocument doc = new XmlDocument();
		doc.Load(stream);
		
		SectorManager.instance.ReadXML(doc);	
	}
	//-----------------------------------------------------------------------------
	public static void SaveInhibited()
	{
		// Stored compressed and encrypted under a fixed file name in the data directory, so each
		// save replaces the previous one.
		XmlDocument doc = new XmlDocument();
		InhibitedManager.WriteXML(doc);
		
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetDataDir() + "inhibited.dat", true, true);
	}
	//-----------------------------------------------------------------------------
	public static void LoadInhibited()
	{
		try
		{
			// Any failure, including a missing file (ReadData returns null and MemoryStream
			// throws), is swallowed, and InhibitedManager keeps whatever state it had.
			byte[] stateData = ReadData(FileManager.GetDataDir() + "inhibited.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			InhibitedManager.ReadXML(doc);
		}
		catch(System.Exception)
		{
			
		}
	}	
	//-----------------------------------------------------------------------------
	public static void SaveFavorites(HashSet<string> favorites)
	{
		// The set is copied to an array because XMLHelper.WriteNode is given a string array; the
		// order comes from HashSet enumeration and is lost again on load. These profile sets go to
		// the ColonialSpace directory, not the data directory used by the stats files.
		XmlDocument doc = new XmlDocument();		
		XmlElement root = doc.CreateElement("favorites");
		doc.AppendChild(root);		
		string[] aFavorites = new string[favorites.Count];
		favorites.CopyTo(aFavorites);		
		XMLHelper.WriteNode (root, "data", aFavorites);	
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetColonialSpaceDir() + "favorites.dat", true, true);	
	}
	//-----------------------------------------------------------------------------
	public static HashSet<string> LoadFavorites()
	{
		try
		{
			// Always returns a set, never null: a missing or unreadable file, a null array or an
			// empty one all give an empty set. Duplicate strings collapse when the array becomes a
			// HashSet.
			byte[] stateData = ReadData(FileManager.GetColonialSpaceDir() + "favorites.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			XmlNode root = doc.SelectSingleNode("/favorites");
			string[] aFavorites = XMLHelper.ReadStringArrayNode(root, "data");
			if(aFavorites == null || aFavorites.Length == 0)
			{
				return new HashSet<string>();				
			}
			else
			{
				return new HashSet<string>(aFavorites);
			}
		}
		catch(System.Exception)
		{
			return new HashSet<string>();
		}	
	}
	//-----------------------------------------------------------------------------
	public static void SaveHidden(HashSet<string> hidden)
	{
		// Same layout as SaveFavorites with root element hidden, written to hidden.dat.
		XmlDocument doc = new XmlDocument();		
		XmlElement root = doc.CreateElement("hidden");
		doc.AppendChild(root);			
		string[] aHidden = new string[hidden.Count];
		hidden.CopyTo(aHidden);		
		XMLHelper.WriteNode (root, "data", aHidden);	
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetColonialSpaceDir() + "hidden.dat", true, true);	
	}
	//-----------------------------------------------------------------------------
	public static HashSet<string> LoadHidden()
	{
		try
		{
			// Same contract as LoadFavorites for hidden.dat: any failure gives an empty set.
			byte[] stateData = ReadData(FileManager.GetColonialSpaceDir() + "hidden.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			XmlNode root = doc.SelectSingleNode("/hidden");
			string[] aHidden = XMLHelper.ReadStringArrayNode(root, "data");
			if(aHidden == null || aHidden.Length == 0)
			{
				return new HashSet<string>();				
			}
			else
			{
				return new HashSet<string>(aHidden);
			}
		}
		catch(System.Exception)
		{
			return new HashSet<string>();
		}	
	}
	//-----------------------------------------------------------------------------
	public static void SaveReports(HashSet<string> reports)
	{
		// Same layout as SaveFavorites with root element reports, written to reports.dat.
		XmlDocument doc = new XmlDocument();		
		XmlElement root = doc.CreateElement("reports");
		doc.AppendChild(root);	
		string[] aReports = new string[reports.Count];
		reports.CopyTo(aReports);		
		XMLHelper.WriteNode (root, "data", aReports);	
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetColonialSpaceDir() + "reports.dat", true, true);	
	}
	//-----------------------------------------------------------------------------
	public static HashSet<string> LoadReports()
	{
		try
		{
			// Same contract as LoadFavorites for reports.dat: any failure gives an empty set.
			byte[] stateData = ReadData(FileManager.GetColonialSpaceDir() + "reports.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			XmlNode root = doc.SelectSingleNode("/reports");
			string[] aReports = XMLHelper.ReadStringArrayNode(root, "data");
			if(aReports == null || aReports.Length == 0)
			{
				return new HashSet<string>();				
			}
			else
			{
				return new HashSet<string>(aReports);
			}
		}
		catch(System.Exception)
		{
			return new HashSet<string>();
		}	
	}
	//-----------------------------------------------------------------------------
	public static void SaveMissionStats()
	{
		// The stats savers below share one shape: the stats class fills the document, and the
		// bytes go compressed and encrypted to a fixed file in the data directory.
		XmlDocument doc = new XmlDocument();
		MissionStats.WriteXML(doc);
		
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetDataDir() + "missionstats.dat", true, true);		
	}
	//-----------------------------------------------------------------------------
	public static void LoadMissionStats()
	{
		try
		{
			// ReadData returns null when the file cannot be opened; this loader checks for that
			// explicitly, while the other stats loaders rely on the MemoryStream constructor
			// throwing into an empty catch. Errors here are logged by message only.
			byte[] stateData = ReadData(FileManager.GetDataDir() + "missionstats.dat", true, true);
			if(stateData != null)
			{
				MemoryStream stream = new MemoryStream(stateData);		
				XmlDocument doc = new XmlDocument();
				doc.Load(stream);
				MissionStats.ReadXML(doc);
			}
		}
		catch(System.Exception e)
		{
			Debug.Log(e.Message);
		}
	}
	//-----------------------------------------------------------------------------
	public static void SaveSystemStats()
	{
		// Same format as missionstats.dat, stored in systemstats.dat.
		XmlDocument doc = new XmlDocument();
		SystemStats.WriteXML(doc);
		
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetDataDir() + "systemstats.dat", true, true);		
	}
	//-----------------------------------------------------------------------------
	public static void LoadSystemStats()
	{
		try
		{
			// A missing or corrupt file leaves SystemStats as it was, and the empty catch hides
			// the reason.
			byte[] stateData = ReadData(FileManager.GetDataDir() + "systemstats.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			SystemStats.ReadXML(doc);
		}
		catch(System.Exception)
		{
			
		}
	}
	//-----------------------------------------------------------------------------
	public static void SaveArtifactStats()
	{
		XmlDocument doc = new XmlDocument();
		ArtifactStats.WriteXML(doc);
		
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetDataDir() + "artifactstats.dat", true, true);		
	}
	//-----------------------------------------------------------------------------
	public static void LoadArtifactStats()
	{
		try
		{
			// Same pattern as LoadSystemStats for artifactstats.dat; exceptions thrown inside
			// ArtifactStats.ReadXML are swallowed too.
			byte[] stateData = ReadData(FileManager.GetDataDir() + "artifactstats.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			ArtifactStats.ReadXML(doc);
		}
		catch(System.Exception)
		{
			
		}
	}
	//-----------------------------------------------------------------------------
	public static void SaveDMDStats()
	{
		// DMD stats and the DMD name cache are kept in separate files, dmd.dat and
		// dmdnamecache.dat, each loaded on its own.
		XmlDocument doc = new XmlDocument();
		DMDStats.WriteXML(doc);
		
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetDataDir() + "dmd.dat", true, true);		
	}
	//-----------------------------------------------------------------------------
	public static void LoadDMDStats()
	{
		try
		{
			byte[] stateData = ReadData(FileManager.GetDataDir() + "dmd.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			DMDStats.ReadXML(doc);
		}
		catch(System.Exception)
		{
			
		}
	}
	//-----------------------------------------------------------------------------
	public static void SaveDMDNameCache()
	{
		XmlDocument doc = new XmlDocument();
		DMDNameCache.WriteXML(doc);
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, FileManager.GetDataDir() + "dmdnamecache.dat", true, true);		
	}
	//-----------------------------------------------------------------------------
	public static void LoadDMDNameCache()
	{
		try
		{
			// A missing or corrupt dmdnamecache.dat leaves DMDNameCache unchanged.
			byte[] stateData = ReadData(FileManager.GetDataDir() + "dmdnamecache.dat", true, true);
			MemoryStream stream = new MemoryStream(stateData);		
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);		
			DMDNameCache.ReadXML(doc);
		}
		catch(System.Exception)
		{
			
		}
	}
	//-----------------------------------------------------------------------------
	public static bool SystemDataExists()
	{
		try
		{
			// Builds the same path ReadSystemData uses; for example, sector 5 with GUID g gives
			// GetDataDir() + "/sectors/internal/5/g/system.dat". Any exception while building the
			// path, such as SystemManager.instance being null, becomes false.
			string dir = FileManager.GetDataDir() + "/" +GetSystemDirectory();
			return File.Exists(dir + "system.dat");
		}
		catch(System.Exception)
		{
			return false;
		}
	}
	//-----------------------------------------------------------------------------
	public static void WriteSystemData(string GUID, byte[] data)
	{
		try
		{
			// The path comes from the current SectorManager.ID and SystemManager.instance.GUID
			// through GetSystemDirectory(). CreateDirectory does nothing when the folder already
			// exists, and any failure is swallowed, so only WriteData's own logging reports a
			// problem.
			string dir = FileManager.GetDataDir() + "/" +GetSystemDirectory();
			Directory.CreateDirectory(dir);
			WriteData(data, dir + "system.dat", true);
		}
		catch(System.Exception)
		{
		}			
	}
	//-----------------------------------------------------------------------------
	public static byte[] ReadSystemData(string GUID)
	{
		// Returns null when system.dat is absent, but decompression errors propagate to the
		// caller.
		string dir = FileManager.GetDataDir() + "/" + GetSystemDirectory();
		return ReadData(dir + "system.dat", true);
	}
	//-----------------------------------------------------------------------------
	public static string GetSystemDirectory()
	{
		// Uses the current sector and system; the two-argument overload below does the same for
		// explicit values.
		return GetSectorDirectory(SectorManager.ID) + SystemManager.instance.GUID + "/";
	}
	//-----------------------------------------------------------------------------
	public static string GetSystemDirectory(int sectorID, string systemGUID)
	{
		// For example, sector 1234 with GUID g gives sectors/custom1000/1234/g/.
		return GetSectorDirectory(sectorID) + systemGUID + "/";
	}
	//-----------------------------------------------------------------------------
	public static bool SectorDataExists()
	{
		// Unlike SystemDataExists there is no try, and only the sector ID is needed.
		string dir = FileManager.GetDataDir() + "/" + GetSectorDirectory(SectorManager.ID);
		return File.Exists(dir + "sector.dat");
	}
	//-----------------------------------------------------------------------------
	public static void WriteSectorData(int ID, byte[] data)
	{
		// Unlike WriteSystemData there is no catch, so a CreateDirectory failure reaches the
		// caller, while write errors are still logged and dropped inside WriteData.
		string dir = FileManager.GetDataDir() + "/" + GetSectorDirectory(ID);
		Directory.CreateDirectory(dir);
		WriteData(data, dir + "sector.dat", true);
	}
	//-----------------------------------------------------------------------------
	public static byte[] ReadSectorData(int ID)
	{
		string dir = FileManager.GetDataDir() + "/" + GetSectorDirectory(ID);
		// Returns null when sector.dat is missing; corrupt LZMA data throws.
		return ReadData(dir + "sector.dat", true);
	}
	//-----------------------------------------------------------------------------
	private static string GetSectorDirectory(int sectorID)
	{
		// Maps a sector ID to a path relative to the data directory, ending in a slash so callers
		// can append a file name directly.
		string folder;
		// 999 is tested first because it is below 1000 and would otherwise land in internal; it
		// resolves one level above the data directory, as GetDataDir() + "/../MySector/".
		if(sectorID == 999)
		{
			folder = "MySector";
			return @"../" + folder + @"/";
		}
		
		// IDs below 1000, including 0 and negatives, share the internal folder; for example, 5
		// gives sectors/internal/5/.
		if(sectorID < 1000)
		{
			folder = "internal";
		}
		else
		{
			// Integer division buckets IDs by thousands: 2345 / 1000 = 2, times 1000 = 2000,
			// giving sectors/custom2000/2345/. Every ID from 2000 through 2999 lands in
			// custom2000.
			int sectorRange = (sectorID/1000) * 1000;
			folder = "custom" + sectorRange;
		}
		
		return @"sectors/"+ folder + @"/" + sectorID + @"/";
	}
	//-----------------------------------------------------------------------------
	public static string GetDMDDirectory(string hash)
	{
		// Shards by the hash's first character; for example, hash "a3f9" gives GetDataDir() +
		// "sectors/DMD/a/". The hash needs at least one character or Substring throws
		// ArgumentOutOfRangeException.
		string shard = hash.Substring(0, 1);		
		string fullPath = FileManager.GetDataDir()+ "sectors/DMD/" + shard + @"/";
		return fullPath;
	}
	//-----------------------------------------------------------------------------
	public static void PreLoadMission(out int gsw, out int gsh, string dataName)
	{
		// Reads the file raw, without decompression or decryption, because the byte[] overload
		// decompresses the data itself.
		PreLoadMission(out gsw, out gsh, ReadData(dataName, false));
	}
	//-----------------------------------------------------------------------------
	public static void PreLoadMission(out int gsw, out int gsh, byte[] compressedData)
	{
		MemoryStream stream = null;		
		try
		{
			// Reads only Width and Height under /Game/Info, so the map size can be learned without
			// touching any game state.
			stream = new MemoryStream(SevenZipHelper.Decompress(compressedData));			
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);			
			gsw = int.Parse (doc.SelectSingleNode("/Game/Info/Width").InnerText);
			gsh = int.Parse (doc.SelectSingleNode("/Game/Info/Height").InnerText);			
		}
		catch
		{
			// Any failure falls back to 100 by 100: null data, bad LZMA, a missing node whose
			// InnerText access throws, or a value that is not an integer.
			gsw = 100;
			gsh = 100;
		}
		finally
		{
			try
			{
				// A failing Close is swallowed so that it cannot escape the finally block after
				// the out values are set.
				if(stream != null)
				{
					stream.Close();
				}
			}
			catch
			{
			}
		}	
	}

	//-----------------------------------------------------------------------------
	public static void PreLoadMissionWithVersion(out int gsw, out int gsh, out string version, byte[] compressedData)
	{
		MemoryStream stream = null;		
		try
		{
			// Same probe as PreLoadMission plus gameVersion, which SaveMission writes only when
			// includeGUID is false. For a file without that node, the null InnerText access throws
			// and the catch sets all three outputs: width and height to 100 and version to empty.
			stream = new MemoryStream(SevenZipHelper.Decompress(compressedData));			
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);			
			gsw = int.Parse (doc.SelectSingleNode("/Game/Info/Width").InnerText);
			gsh = int.Parse (doc.SelectSingleNode("/Game/Info/Height").InnerText);
			version = doc.SelectSingleNode("/Game/Info/gameVersion").InnerText;
		}
		catch
		{
			gsw = 100;
			gsh = 100;
            version = string.Empty;
		}
		finally
		{
			try
			{
				if(stream != null)
				{
					stream.Close();
				}
			}
			catch
			{
			}
		}	
	}
	//-----------------------------------------------------------------------------
	public static void LoadMission(string fileName, bool calculateGUID = true)
	{
		// Reads the file raw; the byte[] overload handles decompression and the null that ReadData
		// returns for a missing file.
		LoadMission(ReadData (fileName,false), calculateGUID);
	}
	//-----------------------------------------------------------------------------
	public static void LoadMission(byte[] compressedData, bool calculateGUID = true)
	{
		// A null buffer, which ReadData returns for an unreadable file, makes the load do nothing
		// and leaves the current game state as it was.
		if(compressedData == null)
		{
			return;
		}
		// Mission files are LZMA only, not encrypted; a corrupt buffer throws here, before any
		// game state changes.
		MemoryStream stream = new MemoryStream(SevenZipHelper.Decompress(compressedData));		
		
		XmlDocument doc = new XmlDocument();
		doc.Load(stream);

		// All scalar settings live under /Game/Info, and each later section is found by its own
		// path, so the order of the reads below, not the order in the file, decides sequencing.
		XmlNode info = doc.SelectSingleNode("/Game/Info");
		// A non-empty stored GUID is kept. An empty one, or a missing node, is replaced by the MD5
		// of the compressed bytes when calculateGUID is true. With calculateGUID false and no
		// node, GameSpace.instance.GUID keeps its previous value.
		if(XMLHelper.NodeExists(info, "GUID")) 
		{
			GameSpace.instance.GUID = XMLHelper.ReadStringNode(info, "GUID");
			if(calculateGUID)
			{
				if(GameSpace.instance.GUID == null || GameSpace.instance.GUID == string.Empty)
				{
					// Because the hash is taken over the compressed file bytes, the same file
					// always yields the same GUID, matching CalculateMissionGUID(fileName).
					GameSpace.instance.GUID = CalculateMissionGUID(compressedData);
				}
			}
		}
		else
		{
			if(calculateGUID)
			{
				GameSpace.instance.GUID = CalculateMissionGUID(compressedData);
			}
		}

		// dmdCode is static on GameSpace, so it is cleared when the node is absent; otherwise a
		// value from the previously loaded mission would carry over.
		if(XMLHelper.NodeExists(info, "dmdcode")) 
		{
			GameSpace.dmdCode = XMLHelper.ReadStringNode(info, "dmdcode");
		}
		else
		{
			GameSpace.dmdCode =  null;
		}		
		
		GameSpace.instance.updateCount = XMLHelper.ReadIntNode(info, "UpdateCount");
		// The secured values use -1 when the file has none, and SaveMission writes that -1 back as
		// it is.
		if(XMLHelper.NodeExists(info, "SecuredUpdateCount"))
		{
			GameSpace.instance.securedUpdateCount =  XMLHelper.ReadIntNode(info, "SecuredUpdateCount");
		}
		else
		{
			GameSpace.instance.securedUpdateCount = -1;
		}
		
		if(XMLHelper.NodeExists(info, "SecuredScore"))
		{
			GameSpace.instance.securedScore =  XMLHelper.ReadIntNode(info, "SecuredScore");
		}
		else
		{
			GameSpace.instance.securedScore = -1;
		}
		
		GameSpace.instance.loadedGameVersion = XMLHelper.ReadStringNode(info, "gameVersion");
		GameSpace.instance.additionalScore = XMLHelper.ReadIntNode(info, "additionalScore");
		GameSpace.instance.cnTimer0 = XMLHelper.ReadIntNode(info, "cnTimer0");
		GameSpace.instance.cnTimer1 = XMLHelper.ReadIntNode(info, "cnTimer1");
		GameSpace.instance.cnTimer2 = XMLHelper.ReadIntNode(info, "cnTimer2");
		
		GameSpace.instance.totemEnergy = XMLHelper.ReadIntNode(info, "TotemEnergy");
		GameSpace.instance.prospectorArtifactType0Count = XMLHelper.ReadIntNode(info, "Artifact0");
		GameSpace.instance.prospectorArtifactType1Count = XMLHelper.ReadIntNode(info, "Artifact1");
		GameSpace.instance.prospectorArtifactType2Count = XMLHelper.ReadIntNode(info, "Artifact2");

		// The seed is read as a double, and values above Int32.MaxValue are reduced modulo it; for
		// example, 3000000000 % 2147483647 = 852516353. A missing node gives seed 1.
		if(XMLHelper.NodeExists(info, "RandSeed"))
		{
			GameSpace.instance.randSeed = XMLHelper.ReadDoubleNode(info, "RandSeed");
			
			if(GameSpace.instance.randSeed > System.Int32.MaxValue)
			{
				GameSpace.instance.randSeed %= System.Int32.MaxValue;
			}

			if(GameSpace.instance.randSeed == 0)
			{
				GameSpace.instance.randSeed = 1; //Because a random seed of 0 is always the same
			}
		}
		else
		{
			GameSpace.instance.randSeed = 1;
		}
		
		// Defaults differ per flag: BorderVisible becomes true when absent, while completed,
		// failed, keyboardInput, mouseDisabled and zoomControl keep their current values when
		// their nodes are absent.
		if(XMLHelper.NodeExists(info, "BorderVisible"))
		{
			GameSpace.instance.borderVisible = XMLHelper.ReadBoolNode(info, "BorderVisible");
		}
		else
		{
			GameSpace.instance.borderVisible = true;
		}
		
		if(XMLHelper.NodeExists(info, "completed"))
		{
			GameSpace.instance.completed = XMLHelper.ReadBoolNode(info, "completed");
		}
		
		if(XMLHelper.NodeExists(info, "failed"))
		{
			GameSpace.instance.failed = XMLHelper.ReadBoolNode(info, "failed");
		}
		
		// alternateControlMode is read without an existence check; SaveMission always writes it.
		GameSpace.instance.alternateControlMode = XMLHelper.ReadBoolNode(info, "alternateControlMode");
		if(XMLHelper.NodeExists(info, "keyboardInput"))
		{
			GameSpace.instance.keyboardInput = XMLHelper.ReadBoolNode(info, "keyboardInput");
		}
		
		if(XMLHelper.NodeExists(info, "mouseDisabled"))
		{
			GameSpace.instance.commandCenter.mouseDisabled = XMLHelper.ReadBoolNode(info, "mouseDisabled");
		}
		
		if(XMLHelper.NodeExists(info, "zoomControl"))
		{
			GameSpace.instance.zoomControl = XMLHelper.ReadBoolNode(info, "zoomControl");
		}
		
		// Each child element becomes an ArtifactData appended through AddArtifactToApplyOnVictory;
		// this method does not clear the existing list first.
		if(XMLHelper.NodeExists(info, "ArtifactsToApply"))
		{
			XmlNode artifactsToApplyNode = info.SelectSingleNode("ArtifactsToApply");
			foreach(XmlNode node in artifactsToApplyNode.ChildNodes)
			{
				ArtifactStats.ArtifactData data = new ArtifactStats.ArtifactData();
				
				data.ReadXML(node);
				GameSpace.instance.AddArtifactToApplyOnVictory(data);
			}	
		}
		
		// The flags from here through orbitalFireCount pair with SaveMission, which writes each
		// only when it is true or above zero, so an absent node means false or 0 and is reset
		// explicitly.
		if(XMLHelper.NodeExists(info, "reservedState0"))
		{
			GameSpace.instance.reservedState0 = XMLHelper.ReadBoolNode(info, "reservedState0");
		}
		else
		{
			GameSpace.instance.reservedState0 = false;
		}
		
		if(XMLHelper.NodeExists(info, "reservedState1"))
		{
			GameSpace.instance.reservedState1 = XMLHelper.ReadBoolNode(info, "reservedState1");
		}
		else
		{
			GameSpace.instance.reservedState1 = false;
		}
		
		if(XMLHelper.NodeExists(info, "reservedState7"))
		{
			GameSpace.instance.reservedState7 = XMLHelper.ReadBoolNode(info, "reservedState7");
		}
		else
		{
			GameSpace.instance.reservedState7 = false;
		}
		
		if(XMLHelper.NodeExists(info, "reservedState8"))
		{
			GameSpace.instance.reservedState8 = XMLHelper.ReadBoolNode(info, "reservedState8");
		}
		else
		{
			GameSpace.instance.reservedState8 = false;
		}
		
		if(XMLHelper.NodeExists(info, "creditsHiddenRoom1"))
		{
			GameSpace.instance.creditsHiddenRoom1 = XMLHelper.ReadBoolNode(info, "creditsHiddenRoom1");
		}
		else
		{
			GameSpace.instance.creditsHiddenRoom1 = false;	
		}
		
		if(XMLHelper.NodeExists(info, "creditsHiddenRoom2"))
		{
			GameSpace.instance.creditsHiddenRoom2 = XMLHelper.ReadBoolNode(info, "creditsHiddenRoom2");
		}
		else
		{
			GameSpace.instance.creditsHiddenRoom2 = false;	
		}
		
		if(XMLHelper.NodeExists(info, "unitHasBeenDamaged"))
		{
			GameSpace.instance.unitHasBeenDamaged = XMLHelper.ReadBoolNode(info, "unitHasBeenDamaged");
		}
		else
		{
			GameSpace.instance.unitHasBeenDamaged = false;	
		}
		
		if(XMLHelper.NodeExists(info, "cnMoveCount"))
		{
			GameSpace.instance.cnMoveCount = XMLHelper.ReadIntNode(info, "cnMoveCount");
		}
		else
		{
			GameSpace.instance.cnMoveCount = 0;	
		}
		
		if(XMLHelper.NodeExists(info, "orbitalFireCount"))
		{
			GameSpace.instance.orbitalFireCount = XMLHelper.ReadIntNode(info, "orbitalFireCount");
		}
		else
		{
			GameSpace.instance.orbitalFireCount = 0;	
		}
		
		// The remaining sections load in a fixed order: images and characters, messages, terrain,
		// creeper simulation and scripts, a first UnitSettings pass, then units, ammo, packets,
		// digitalis, and finally the full UnitSettings read.
		GameSpace.instance.customImages.ReadXML(doc);
		GameSpace.instance.customCharacters.ReadXML(doc);
		
		XmlNode messages = doc.SelectSingleNode("/Game/Info/Messages");
		if(messages != null)
		{
			// The message dialog is looked up by name in the scene hierarchy, so the UI Root (2D)
			// object with its MessageDialog must exist when a mission with messages is loaded.
			MessageDialogManager messageManager = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
			messageManager.ReadXML(messages);
		}
		
		GameSpace.instance.terrain.ReadXML(doc);
        GameSpace.instance.creeperSimulation.ReadXML(doc);
		GameSpace.instance.scriptManager.ReadXML(doc);		
		
		// UnitSettings is read in two passes that bracket unit, ammo and packet creation.
		UnitSettings.PreTemporaryReadXML(doc);
				
		LoadUnits(doc);
		
		LoadAmmo(doc);
		
		LoadPackets(doc);
		
		GameSpace.instance.digitalis.ReadXML(doc);
		UnitSettings.ReadXML(doc);
	}
	//-----------------------------------------------------------------------------
	public static string CalculateMissionGUID(string fileName)
	{
		// Hashes the file's raw bytes as read, without decompression, so the result equals the
		// GUID LoadMission computes for the same file.
		return CalculateMissionGUID(ReadData(fileName, false));
	}
	//-----------------------------------------------------------------------------
	public static string CalculateMissionGUID(byte[] data)
	{
		// A null buffer gives the literal GUID "empty" instead of null.
		if(data != null)
		{
			return MD5.Hash(data);
		}
		return "empty";
	}
	//-----------------------------------------------------------------------------
	public static bool SaveGameExists(string baseName)
	{
		// Checks five slot files for the base name: the autosave and slots 0 to 3. For base "m"
		// these are m-auto.cw3 and m-0.cw3 through m-3.cw3.
		if( System.IO.File.Exists( baseName + "-auto.cw3") ||
			System.IO.File.Exists( baseName + "-0.cw3") ||
			System.IO.File.Exists( baseName + "-1.cw3") ||
			System.IO.File.Exists( baseName + "-2.cw3") ||
			System.IO.File.Exists( baseName + "-3.cw3"))
		{
			return true;	
		}
		return false;		
	}
	//-----------------------------------------------------------------------------
	public static void SaveMission(string fileName, bool includeGUID = true)
	{
		// Builds the /Game layout that LoadMission reads (UnitSettings, then Info, then the
		// sections) and writes it LZMA-compressed without encryption.
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("Game");
		doc.AppendChild(root);
		
		UnitSettings.WriteXML(root);
		
		XmlElement info = XMLHelper.WriteNode(root, "Info");

		// With includeGUID false the GUID is left out and gameVersion is written instead, so
		// LoadMission derives the GUID from the file's hash when calculateGUID is true.
		if(includeGUID)
		{
			XMLHelper.WriteNode (info, "GUID", GameSpace.instance.GUID);
		}
		
		if(GameSpace.dmdCode != null)
		{
			XMLHelper.WriteNode (info, "dmdcode", GameSpace.dmdCode);
		}
		
		// Only PreLoadMission reads Width and Height back; LoadMission ignores them.
		XMLHelper.WriteNode (info, "Width", GameSpace.GAMESPACE_WIDTH);
		XMLHelper.WriteNode (info, "Height", GameSpace.GAMESPACE_HEIGHT);
		XMLHelper.WriteNode (info, "UpdateCount", GameSpace.instance.updateCount);
		XMLHelper.WriteNode (info, "TotemEnergy", GameSpace.instance.totemEnergy);
		XMLHelper.WriteNode (info, "Artifact0", GameSpace.instance.prospectorArtifactType0Count);
		XMLHelper.WriteNode (info, "Artifact1", GameSpace.instance.prospectorArtifactType1Count);
		XMLHelper.WriteNode (info, "Artifact2", GameSpace.instance.prospectorArtifactType2Count);
		XMLHelper.WriteNode (info, "additionalScore", GameSpace.instance.additionalScore);
		XMLHelper.WriteNode (info, "cnTimer0", GameSpace.instance.cnTimer0);
		XMLHelper.WriteNode (info, "cnTimer1", GameSpace.instance.cnTimer1);
		XMLHelper.WriteNode (info, "cnTimer2", GameSpace.instance.cnTimer2);
		XMLHelper.WriteNode (info, "SecuredUpdateCount", GameSpace.instance.securedUpdateCount);
		XMLHelper.WriteNode (info, "SecuredScore", GameSpace.instance.securedScore);
		
		// randSeed is written as stored; LoadMission applies the modulo and zero checks when it
		// reads it back.
		XMLHelper.WriteNode (info, "RandSeed", GameSpace.instance.randSeed);
		XMLHelper.WriteNode (info, "BorderVisible", GameSpace.instance.borderVisible);

		XMLHelper.WriteNode (info, "completed", GameSpace.instance.completed);
		XMLHelper.WriteNode (info, "failed", GameSpace.instance.failed);
		XMLHelper.WriteNode (info, "alternateControlMode", GameSpace.instance.alternateControlMode);
		
		// These three are written in only one state each (keyboardInput when false, mouseDisabled
		// when true, zoomControl when false), and LoadMission leaves the field unchanged when the
		// node is missing.
		if(!GameSpace.instance.keyboardInput)
		{
			XMLHelper.WriteNode (info, "keyboardInput", GameSpace.instance.keyboardInput);
		}
		
		if(GameSpace.instance.commandCenter.mouseDisabled)
		{
			XMLHelper.WriteNode (info, "mouseDisabled", GameSpace.instance.commandCenter.mouseDisabled);
		}
		
		if(!GameSpace.instance.zoomControl)
		{
			XMLHelper.WriteNode (info, "zoomControl", GameSpace.instance.zoomControl);
		}
		
		if(!includeGUID)
		{
			XMLHelper.WriteNode (info, "gameVersion", "2.12");
		}
		
		// From here down each entry is omitted when false or zero, and LoadMission resets absent
		// ones to false or 0.
		if(GameSpace.instance.reservedState0)
		{
			XMLHelper.WriteNode (info, "reservedState0", GameSpace.instance.reservedState0);
		}
		
		if(GameSpace.instance.reservedState1)
		{
			XMLHelper.WriteNode (info, "reservedState1", GameSpace.instance.reservedState1);
		}
		
		if(GameSpace.instance.reservedState7)
		{
			XMLHelper.WriteNode (info, "reservedState7", GameSpace.instance.reservedState7);
		}
		
		if(GameSpace.instance.reservedState8)
		{
			XMLHelper.WriteNode (info, "reservedState8", GameSpace.instance.reservedState8);
		}
		
		if(GameSpace.instance.creditsHiddenRoom1)
		{
			XMLHelper.WriteNode (info, "creditsHiddenRoom1", GameSpace.instance.creditsHiddenRoom1);
		}
		
		if(GameSpace.instance.creditsHiddenRoom2)
		{
			XMLHelper.WriteNode (info, "creditsHiddenRoom2", GameSpace.instance.creditsHiddenRoom2);
		}
		
		if(GameSpace.instance.unitHasBeenDamaged)
		{
			XMLHelper.WriteNode (info, "unitHasBeenDamaged", GameSpace.instance.unitHasBeenDamaged);
		}
		
		if(GameSpace.instance.cnMoveCount > 0)
		{
			XMLHelper.WriteNode (info, "cnMoveCount", GameSpace.instance.cnMoveCount);
		}
		
		if(GameSpace.instance.orbitalFireCount > 0)
		{
			XMLHelper.WriteNode (info, "orbitalFireCount", GameSpace.instance.orbitalFireCount);
		}
		
		// Each artifact writes its own child under ArtifactsToApply, and LoadMission reads every
		// child back with ArtifactData.ReadXML.
		if(GameSpace.instance.artifactsToApplyOnVictory != null && GameSpace.instance.artifactsToApplyOnVictory.Count > 0)
		{
			XmlElement artifactsToApply = XMLHelper.WriteNode(info, "ArtifactsToApply");
			foreach(ArtifactStats.ArtifactData artifact in GameSpace.instance.artifactsToApplyOnVictory)
			{
				artifact.WriteXML(artifactsToApply);
			}
		}
		
		// Messages are written into Info only when there are any, and LoadMission looks for them
		// at /Game/Info/Messages.
		MessageDialogManager messageManager = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
		if(messageManager.messages.Count > 0)
		{
			messageManager.WriteXML(info);
		}
		
		// The sections are written in a different order than LoadMission reads them; only their
		// element paths matter to the loader.
		GameSpace.instance.customImages.WriteXML(root);
		GameSpace.instance.customCharacters.WriteXML(root);
		SaveUnits(root);
		SaveAmmo(root);
		SavePackets(root);
		GameSpace.instance.terrain.WriteXML(root);
        GameSpace.instance.creeperSimulation.WriteXML(root);
		GameSpace.instance.digitalis.WriteXML(root);
		GameSpace.instance.scriptManager.WriteXML(root);				
		
		// fileName is the full path, and WriteData creates any missing directory.
		MemoryStream stream = new MemoryStream();
		doc.Save(stream);
		byte[] data = stream.ToArray();
		WriteData(data, fileName, true);
	}
	//-----------------------------------------------------------------------------
	public static void WriteData(byte[] data, string dataName, bool compress=true)
	{
		// Encryption is off by default; in this class only the profile sets and stats files pass
		// encrypt as true.
		WriteData(data, dataName, compress, false);
	}
	public static void WriteData(byte[] data, string dataName, bool compress, bool encrypt)
	{
		// Compression runs before encryption, and ReadData undoes them in the reverse order;
		// changing the order on either side makes existing files unreadable.
		byte[] fileData;
		if(compress)
		{
			 fileData = SevenZipHelper.Compress(data);
		}
		else
		{
			fileData = data;
		}

		if(encrypt)
		{
			// The key is a fixed UTF-8 string that ReadData also uses; both must use the same
			// bytes or existing files will not decrypt.
			byte[] outData = RC4.Encrypt(System.Text.Encoding.UTF8.GetBytes("<RC4_KEY>"), fileData);
			fileData = outData;
		}
		
		FileStream stream = null;

		try
		{					
			// Parent directories are created first, and FileMode.Create then replaces any existing
			// file with the same name.
			string directoryName = Path.GetDirectoryName(dataName);
			Directory.CreateDirectory(directoryName);

			stream = new FileStream(dataName, FileMode.Create, FileAccess.Write);			
			stream.Write(fileData, 0, fileData.Length);	
			stream.Close();
			
		}
		catch(System.Exception e)
		{
			// Failures are logged with the path, message and stack trace and then dropped; callers
			// get no signal that nothing was written.
			Debug.Log(dataName);
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
			
			return;
		}
		finally
		{
			if(stream != null)
			{
				// Just to be really sure
				try
				{
					stream.Close();	
				}
				catch
				{
				
				}
			}
		}
	}
	//-----------------------------------------------------------------------------
	public static byte[] ReadData(string dataName, bool compressed=true)
	{
		// The defaults assume compression and no encryption, matching the three-argument
		// WriteData.
		return ReadData(dataName, compressed, false);
	}
	//-----------------------------------------------------------------------------
	public static byte[] ReadData(string dataName, bool compressed, bool encrypted)
	{
		byte[] data = null;

		FileStream stream = null;
		try
		{			
			// Any open or read failure, including a missing file, leaves data null, and the method
			// then returns null after the stream is closed.
			stream = new FileStream(dataName, FileMode.Open, FileAccess.Read);
			
			// The whole file goes into one buffer sized from the stream length.
			data = new byte[stream.Length];
			stream.Read(data, 0, (int)stream.Length);
			stream.Close();
			
		}
		catch(System.Exception)
		{
			
		}
		finally
		{
			if(stream != null)
			{
				// Just to be really sure
				try
				{
					stream.Close();	
				}
				catch
				{
					
				}
			}
		}
		// Decryption and decompression run outside the try, so corrupt content throws to the
		// caller even though a missing file does not.
		if(data != null)
		{
			byte[] stateData = null;
			
			if(encrypted)
			{
				byte[] outData = RC4.Decrypt(System.Text.Encoding.UTF8.GetBytes("<RC4_KEY>"), data);
				data = outData;

			}
		
			if(compressed)
			{
				stateData = SevenZipHelper.Decompress(data);	
			}
			else
			{
				stateData = data;
			}
			
			return stateData;
		}			
		return null;
	}
	//-----------------------------------------------------------------------------
	public static string DataLastWriteTime(string dataName)
	{
		// Returns null for a missing file or any error; otherwise returns the local last-write
		// time formatted by DateTime.ToString() for the current culture.
		if(!DataExists(dataName))
		{
			return null;
		}
		
		try
		{
			System.DateTime dateTime = File.GetLastWriteTime(dataName);
			return dateTime.ToString();
		}
		catch(System.Exception)
		{
			return null;
		}
	}
	//-----------------------------------------------------------------------------
	public static string DataCreationTime(string dataName)
	{
		// Same contract as DataLastWriteTime, but for the file's creation time.
		if(!DataExists(dataName))
		{
			return null;
		}
		
		try
		{
			System.DateTime dateTime = File.GetCreationTime(dataName);
			return dateTime.ToString();
		}
		catch(System.Exception)
		{
			return null;
		}
	}
	//-----------------------------------------------------------------------------
	public static bool DataExists(string dataName)
	{
		return System.IO.File.Exists(dataName);
	}
	//-----------------------------------------------------------------------------
	public static void SaveUnits(XmlNode doc)
	{
		// Only GameObjects tagged UnitTag are saved, skipping those marked doNotPersist or already
		// destroyed.
		XmlElement units = XMLHelper.WriteNode(doc, "Units");
		GameObject[] unitGameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject unit in unitGameObjects)
		{
			UnitManager manager = unit.GetComponent<UnitManager>();
			if(!manager.doNotPersist && !manager.destroyed)
			{
				XmlNode unitNode = manager.WriteXML(units);
				// Sub-managers go under a Managers child of the unit's own element, and
				// LoadUnitsPass reads them back by element name.
				if(manager.managers.Count > 0)
				{
					XmlElement unitManagers = XMLHelper.WriteNode(unitNode, "Managers");
					foreach(IManager managerObject in manager.managers)
					{
						managerObject.WriteXML(unitManagers);
					}
				}
				
			}
		}
		
	}
	//-----------------------------------------------------------------------------
	public static void LoadUnits(XmlNode doc)
	{
		// Units are recreated in four passes over the same Units node; each unit name is handled
		// by exactly one pass, so no saved unit is created twice.
		XmlNode units = doc.SelectSingleNode("/Game/Units");
		
		// Command Nodes should be the first thing we make
		// Command Nodes are used heavily by other units when loading up -- particularly supply drones and proto-tanks
		// When these other units can't find their command node, they immediately delete themselves
		// Since Load Order relys on Unit Order on the Hierarchy, we need to make Command Nodes first.

		LoadUnitsPass(units, new string[] {
			"CommandNode",
			"SupplyDroneLandingPad",
			"AETower",
			"PowerZone",
			}, false);
		
		// skip true inverts the list: this pass creates every unit except the eight named ones, so
		// the drones, Runner and Sniper come after all other units.
		LoadUnitsPass(units, new string[] {"BomberDrone","StrafeDrone","Runner", "Sniper","CommandNode","SupplyDroneLandingPad","AETower","PowerZone"}, true);	
		LoadUnitsPass(units, new string[] {"BomberDrone","StrafeDrone","Runner"}, false);
		LoadUnitsPass(units, new string[] {"Sniper"}, false);
	}
	//-----------------------------------------------------------------------------
	private static void LoadUnitsPass(XmlNode unitsNode, string[] statedUnits, bool skip)
	{
		GameObject go;
		foreach(XmlNode unitNode in unitsNode.ChildNodes)
		{
			// With skip false only names in statedUnits are created, with skip true those names
			// are passed over, and a null list lets every node through.
			if(statedUnits != null)
			{
				if(skip && System.Array.IndexOf(statedUnits, unitNode.Name) >= 0)
				{
					continue;
				}
				else if(!skip && System.Array.IndexOf(statedUnits, unitNode.Name) < 0)
				{
					continue;
				}
			}
			
			// ACRefinery and RoamerNest entries are never recreated from a save, whichever pass is
			// running.
			if(unitNode.Name == "ACRefinery")
			{				
				continue;
			}		
			
			if(unitNode.Name == "RoamerNest")
			{				
				continue;
			}
			
			int dummy1;
			int dummy2;
			
			// Creates the unit at 0,0 through the command center, and ReadXML then applies its
			// saved state; a null result skips the node.
			go = GameSpace.instance.commandCenter.CreateUnit(unitNode.Name, 0 , 0, false, out dummy1, out dummy2, true, true);
			if(go == null)
			{
				continue;
			}
			UnitManager manager = go.GetComponent<UnitManager>();
			manager.ReadXML(unitNode);
			// Keeps the next UID above every loaded one; for example, a loaded unitUID of 41 with
			// currentUID 10 sets currentUID to 42.
			if(manager.unitUID >= UnitManager.currentUID )
			{
				UnitManager.currentUID = manager.unitUID + 1;
			}
			XmlNode managersNode = unitNode.SelectSingleNode("Managers");
			if(managersNode != null)
			{
				foreach(XmlNode managerNode in managersNode.ChildNodes)
				{
					// The element name is resolved as a type name, and the first component of that
					// type on the unit or its children reads the node; when none is found, the
					// node is skipped.
					IManager managerObject = (IManager)go.GetComponentInChildren(System.Type.GetType(managerNode.Name));
					if(managerObject != null)
					{
						managerObject.ReadXML(managerNode);									
					}
				}
			}
		}
		
		
	}
	//-----------------------------------------------------------------------------
	public static void SaveAmmo(XmlNode doc)
	{
		// Only AmmoTag objects that are not yet destroyed are saved.
		XmlElement ammos = XMLHelper.WriteNode(doc, "Ammo");
		GameObject[] ammoObjects = GameObject.FindGameObjectsWithTag("AmmoTag");
		foreach(GameObject ammo in ammoObjects)
		{
			AmmoManager manager = ammo.GetComponent<AmmoManager>();
			if(!manager.destroyed)
			{
				manager.WriteXML(ammos);
			}
		}
		
	}
	//-----------------------------------------------------------------------------
	public static void LoadAmmo(XmlNode doc)
	{
		XmlNode ammos = doc.SelectSingleNode("/Game/Ammo");
		// A null filter loads every child of /Game/Ammo.
		LoadAmmoPass(ammos, null, false);
	}
	//-----------------------------------------------------------------------------
	private static void LoadAmmoPass(XmlNode ammosNode, string[] statedAmmos, bool skip)
	{
		AmmoManager ammo;
		foreach(XmlNode ammoNode in ammosNode.ChildNodes)
		{
			if(statedAmmos != null)
			{
				if(skip && System.Array.IndexOf(statedAmmos, ammoNode.Name) >= 0)
				{
					continue;
				}
				else if(!skip && System.Array.IndexOf(statedAmmos, ammoNode.Name) < 0)
				{
					continue;
				}
			}
			// Each ammo is loaded in its own try, so a bad entry is logged and the rest still
			// load.
			try
			{
				ammo = AmmoManager.GetAmmo(ammoNode.Name);
				ammo.ReadXML(ammoNode);
			}
			catch(System.Exception e)
			{
				Debug.Log("Could not load ammo: " + ammoNode.Name);
				Debug.Log(e.ToString());
			}
			
		}
	}
	//-----------------------------------------------------------------------------
	public static void SavePackets(XmlNode doc)
	{
		// All three pools write into one Packets element, and LoadPackets tells the packets apart
		// by each one's t child, not by pool.
		XmlElement packets = XMLHelper.WriteNode(doc, "Packets");
		
		SavePackets(packets, "Packets");
		SavePackets(packets, "PacketsOre");
		SavePackets(packets, "PacketsAC");		
	}
	//-----------------------------------------------------------------------------
	public static void LoadPackets(XmlNode doc)
	{
		PacketManager packetManager;
		XmlNode packets = doc.SelectSingleNode("/Game/Packets");
		XmlNode type;
		foreach(XmlNode packetNode in packets.ChildNodes)
		{
			// The t child holds the integer value of the PACKET_TYPE; PacketManager.GetPacket
			// supplies a manager of that type, which reads the rest. There is no per-packet catch,
			// so one bad entry stops the whole packet load.
			type = packetNode.SelectSingleNode("t");

			PacketManager.PACKET_TYPE packetType = (PacketManager.PACKET_TYPE)System.Enum.ToObject(typeof(PacketManager.PACKET_TYPE), int.Parse(type.InnerText));			
			packetManager = PacketManager.GetPacket(packetType, null, null);
			packetManager.ReadXML(packetNode);
		}
		
		
	}
	//-----------------------------------------------------------------------------
	private static void SavePackets(XmlNode doc, string packet_type)
	{
		// An unrecognized packet_type leaves packetManagers null and writes nothing.
		PacketManager[] packetManagers = null;
		if(packet_type == "Packets"){
			packetManagers = GameSpace.instance.packetPool.GetActiveManagers();
		}else if(packet_type == "PacketsOre"){
			packetManagers = GameSpace.instance.packetOrePool.GetActiveManagers();
		}else if(packet_type == "PacketsAC"){
			packetManagers = GameSpace.instance.packetACPool.GetActiveManagers();
		}
		if(packetManagers != null){
			foreach(PacketManager packetManager in packetManagers){
				// Destroyed managers that are still in the active list are skipped.
				if(!packetManager.destroyed){
					packetManager.WriteXML(doc);
				}
			}	
		}
	}
	//-----------------------------------------------------------------------------
}
