/*
 * Two side-by-side IMGUI windows for managing a player's worlds. The left window creates editable
 * world projects and lists their folders for editing or deletion. The right window lists finalized
 * maps for playing, deleting or uploading. Each window swaps its list for a confirmation or upload
 * panel while the matching pending field (mapToDelete, finalizedMapToDelete, finalizedMapToUpload)
 * is non-null. An upload packs metadata, a JPG preview and the map file into one length-prefixed
 * POST. The response callback sets uploadMapComplete and uploadMapResult, which the right window
 * polls on later GUI passes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.IO;

/// <summary>
/// Plain class with no Unity base type, so the engine never calls Start itself; OnGUI runs it once,
/// guarded by the started flag.
/// </summary>
public class MySectorGUI  {
	
	private const int WINDOW_WIDTH = 380;
	private const int WINDOW_HEIGHT = 500;
	
	private const int FINALIZED_WINDOW_WIDTH = 380;
	private const int FINALIZED_WINDOW_HEIGHT = 500;
	
	/// <summary>
	/// The left window ends 5 px left of screen centre. For example, with Screen.width 1024 the x
	/// position is 512 - 380 - 5 = 127.
	/// </summary>
	private Rect windowRect = new Rect(Screen.width/2 - WINDOW_WIDTH - 5, Screen.height/2 - WINDOW_HEIGHT/2, WINDOW_WIDTH, WINDOW_HEIGHT);
	
	/// <summary>
	/// Placed 10 px right of the left window, so it begins 5 px right of centre. With Screen.width
	/// 1024 the x position is 127 + 390 = 517.
	/// </summary>
	private Rect finalizedWindowRect = new Rect(Screen.width/2 - WINDOW_WIDTH - 5 + WINDOW_WIDTH + 10, Screen.height/2 - WINDOW_HEIGHT/2, WINDOW_WIDTH, WINDOW_HEIGHT);
	
	private bool started = false;
	
	private string mapToDelete;
	
	private string finalizedMapToDelete;
	
	private string finalizedMapToUpload;
	
	private bool uploadLicenseAcceptToggle = false;
	
	private string uploadLicenseText = null;
	
	private Vector2 ulscrollpos = new Vector2();
	
	private GUIStyle listStyle = new GUIStyle();
	
	/// <summary>
	/// Maps a finalized map path to its mission GUID, so the GUID is computed once per path rather
	/// than on every GUI pass.
	/// </summary>
	private Dictionary<string, string> guidCache = new Dictionary<string, string>();
	
	/// <summary>
	/// Upload form fields, seeded when an Upload button is pressed and edited in the upload panel.
	/// </summary>
	string mapName, mapAuthor, mapEmail;
	int mapWidth, mapHeight;
	string mapDesc;
	
	bool uploadingMap = false;
	bool uploadMapComplete = false;
	string uploadMapResult;
	
	string mapUploading;
	
	// Use this for initialization
	void Start () {
	    listStyle.normal.textColor = Color.white; 
        // The same blank 2x2 texture serves as both the hover and on-hover background.
        listStyle.onHover.background = listStyle.hover.background = new Texture2D(2, 2);
        listStyle.padding.left = listStyle.padding.right = listStyle.padding.top = listStyle.padding.bottom = 4;
        started = true;
	}
	
	string createWorldNameText = "UNSET";
	
	/// <summary>
	/// Defaults match the fallback size used when parsing fails in the CREATE handler.
	/// </summary>
	string createWorldWidthText = "128";
	string createWorldHeightText = "84";
	
	private Vector2 scrollPos = Vector2.zero;
	
	private Vector2 finalizedScrollPos = Vector2.zero;
	
	private Vector2 mapDescScrollPos = new Vector2(0, 0);
	
	public void OnGUI() {
		if(!started) {
			Start ();
		}
		GUIUtils.MyWindow(windowRect, DoMySectorEditorWindow, "World Projects", GalManager.instance.skin.GetStyle("MyWindow"));
		
		GUIUtils.MyWindow(finalizedWindowRect, DoFinalizedEditorWindow, "Finalized Worlds", GalManager.instance.skin.GetStyle("MyWindow"));
	}
	
	private void DoMySectorEditorWindow(int windowID) { 	
		GUILayout.BeginVertical("box");
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Name", GUILayout.Width(50));
		createWorldNameText = GUILayout.TextField(createWorldNameText, GUILayout.Width(140));
		
		GUILayout.Space(10);
		
		GUILayout.Label("Size:", GUILayout.Width(30));
		createWorldWidthText = GUILayout.TextField(createWorldWidthText, GUILayout.Width(40));
		GUILayout.Label("X", GUILayout.Width(10));
		createWorldHeightText = GUILayout.TextField(createWorldHeightText, GUILayout.Width(40));
		GUILayout.EndHorizontal();
		
		GUILayout.Label("Each dimension limited to range 20 - 256");
		
		// If either text fails to parse, both dimensions fall back to 128x84. For example, "300" x
		// "abc" gives 128x84, not 256x84. Parsed values are then clamped to 20..256.
		if(GUILayout.Button("CREATE")) {
			int width;
			int height;
			try {
				width = int.Parse(createWorldWidthText);
				height = int.Parse(createWorldHeightText);
			}catch(Exception) {
				width = 128;
				height = 84;
			}
			
			if(width > 256) {
				width = 256;
			}
			if(width < 20) {
				width = 20;
			}
			
			if(height > 256) {
				height = 256;
			}
			if(height < 20) {
				height = 20;
			}
			
			// The clamped values are written back, so the fields show the size that was actually
			// used.
			createWorldWidthText = "" + width;
			createWorldHeightText = "" + height;
			
			string subFolder = FileManager.CreateWorldEditorDirectory(createWorldNameText);
			// When the directory cannot be created (null), nothing else happens. The static
			// GameSpace size must be set before Prep and the level load.
			if(subFolder != null) {
				GameSpace.GAMESPACE_WIDTH = width;
				GameSpace.GAMESPACE_HEIGHT = height;
				GameSpace.Prep(GameSpace.LOAD_TYPE.CREATENEW, null, null, null, subFolder, createWorldNameText);
				Application.LoadLevel("Game");
			}
		}
		
		GUILayout.EndVertical();
	
		scrollPos = GUILayout.BeginScrollView(scrollPos);
		
		// While a deletion is pending, the confirmation replaces the project list.
		if(mapToDelete != null) {
			GUILayout.BeginVertical(GalManager.instance.skin.GetStyle("box") );
			GUILayout.Label ("Confirm Deletion:", GalManager.instance.skin.GetStyle("ConfirmLabel"));
			GUILayout.Label ("Delete this map?");
			GUILayout.Label(mapToDelete);
			
			GUILayout.BeginHorizontal();
			if(GUILayout.Button ("OK")) {
				try {
					// Recursive delete. Failures are only logged, and the pending deletion is
					// cleared whether or not it succeeded.
					System.IO.Directory.Delete(mapToDelete,true);
				}catch(Exception e) {
					Debug.Log (e.Message);
					Debug.Log (e.StackTrace);
				}
				mapToDelete = null;
			}
			if(GUILayout.Button ("Cancel")) {
				mapToDelete = null;
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}else {
			// The directory listing is re-read on every GUI pass, so folders added or removed
			// elsewhere show up without a refresh.
			string[] maps = FileManager.GetWorldEditorDirectories();
			foreach(string map in maps) {
				
				string mapNameOnly = Path.GetFileName(map);
				
				GUILayout.BeginHorizontal("box");
				GUILayout.Label (mapNameOnly, GUILayout.ExpandWidth(true));
				if(GUILayout.Button ("Edit", GUILayout.Width (60))) {
			    	// The path is rebuilt from the base directory and the bare folder name rather
			    	// than using the listed path directly.
			    	string baseMapPath = FileManager.GetWorldEditorBaseDir() + mapNameOnly;
			        GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, FileManager.GetWorldEditorSaveFile(baseMapPath), null, null, baseMapPath, null);
			        Application.LoadLevel("Game");
				}
				if(GUILayout.Button ("Delete", GUILayout.Width(60))) {
					mapToDelete = FileManager.GetWorldEditorBaseDir() + mapNameOnly;
				}
				GUILayout.EndHorizontal();
				
			}
		}
		
		GUILayout.EndScrollView();
	}
	
	private void DoFinalizedEditorWindow(int windowID) {
		finalizedScrollPos = GUILayout.BeginScrollView(finalizedScrollPos);
		
		// Panels take priority in this order: upload progress, delete confirmation, upload form,
		// map list. The progress view stays until the result has arrived and OK is pressed.
		if(uploadingMap) {
			GUILayout.Label("Uploading map.  Please wait...");
			
			if(uploadMapComplete) {
				GUILayout.Label(uploadMapResult);
				if(GUILayout.Button("OK")) {
					uploadingMap = false;
				}
			}
		}else if(finalizedMapToDelete != null){
			GUILayout.BeginVertical(GalManager.instance.skin.GetStyle("box") );
			GUILayout.Label ("Confirm Deletion:", GalManager.instance.skin.GetStyle("ConfirmLabel"));
			GUILayout.Label ("Delete this finalized map?");
			GUILayout.Label(finalizedMapToDelete);
			
			GUILayout.BeginHorizontal();
			if(GUILayout.Button ("OK")) {
				try {
					System.IO.Directory.Delete(finalizedMapToDelete,true);
				}catch(Exception e) {
					Debug.Log (e.Message);
					Debug.Log (e.StackTrace);
				}
				finalizedMapToDelete = null;
			}
			if(GUILayout.Button ("Cancel")) {
				finalizedMapToDelete = null;
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}else if(finalizedMapToUpload != null) {
			GUILayout.BeginVertical(GalManager.instance.skin.GetStyle("box") );
			
			GUILayout.Label ("Upload Map:", GalManager.instance.skin.GetStyle("ConfirmLabel"));
			GUILayout.BeginHorizontal();
			GUILayout.Label ("Map Name:", GUILayout.Width(75));
			// Each field is cut to its limit after every edit (name 64, author 32, email 128,
			// description 512 characters), so pasted text can never exceed it.
			mapName = GUILayout.TextField(mapName);
			if(mapName.Length > 64) {
				mapName = mapName.Substring(0, 64);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label ("Author:", GUILayout.Width(75));
			mapAuthor = GUILayout.TextField(mapAuthor);
			if(mapAuthor.Length > 32) {
				mapAuthor = mapAuthor.Substring(0, 32);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label ("Email:", GUILayout.Width(75));
			mapEmail = GUILayout.TextField(mapEmail);
			if(mapEmail.Length > 128) {
				mapEmail = mapEmail.Substring(0, 128);
			}
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label ("Desc: (" + mapDesc.Length + "/512)", GUILayout.Width(75));
			mapDesc = GUILayout.TextArea(mapDesc, GUILayout.Height(100));
			if(mapDesc.Length > 512) {
				mapDesc = mapDesc.Substring(0, 512);
			}
			GUILayout.EndHorizontal();
			
			// The license text is loaded from Resources once and kept for later passes.
			if(uploadLicenseText == null) {
				TextAsset textAsset = Resources.Load("uploadLicense") as TextAsset;
				uploadLicenseText = textAsset.text;
			}
			
			
			// Once accepted, the license is stored in GameSettings and never shown again.
			if(!GameSettings.onlineLicenseAccepted) {
				ulscrollpos = GUILayout.BeginScrollView(ulscrollpos, GUILayout.Height(100));
					GUILayout.TextArea(uploadLicenseText);
				GUILayout.EndScrollView();
				uploadLicenseAcceptToggle = GUILayout.Toggle(uploadLicenseAcceptToggle, "Accept License Agreement");
			}
			
			GUILayout.BeginHorizontal();
			// OK appears only after the license is accepted, either now or in an earlier session.
			if(uploadLicenseAcceptToggle || GameSettings.onlineLicenseAccepted) {
				if(GUILayout.Button("OK")) {
					try {
						// Author and email are saved so the next upload form is prefilled with
						// them. The form is closed even if saving or starting the upload throws.
						// The uploadingMap flag, set at the start of UploadMap, then switches the
						// window to the progress view.
						GameSettings.mapAuthor = mapAuthor;
						GameSettings.mapEmail = mapEmail;
						GameSettings.onlineLicenseAccepted = true;
						GameSettings.Write();
						UploadMap(finalizedMapToUpload);
					}catch(Exception e) {
						Debug.Log (e.Message);
						Debug.Log (e.StackTrace);
					}
					
					finalizedMapToUpload = null;
				}
			}
			if(GUILayout.Button("Cancel")) {
				finalizedMapToUpload = null;
			}
			GUILayout.EndHorizontal();
			
			GUILayout.EndVertical();
		}else {
			string[] maps = FileManager.GetFinalizedFiles();
			foreach(string map in maps) {
				string mapNameOnly = Path.GetFileName(map);
			
				GUILayout.BeginHorizontal("box");
				GUILayout.Label (mapNameOnly, GUILayout.ExpandWidth(true));
				if(GUILayout.Button ("Play", GUILayout.Width (40))) {
					GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, map, "auto", null, null, null);
			        Application.LoadLevel("Game");
				}
				if(GUILayout.Button ("Delete", GUILayout.Width(50))) {
					// Each finalized map lives in a folder named after the file without its
					// extension, so deletion removes that whole folder.
					finalizedMapToDelete = FileManager.GetFinalizedDir() + Path.GetFileNameWithoutExtension(mapNameOnly);
				}
				
				// An "uploaded" marker file in the map's folder, written by UploadMapCallback,
				// means the map was already sent.
				if(File.Exists(FileManager.GetFinalizedDir() + Path.GetFileNameWithoutExtension(mapNameOnly) + "/uploaded")) {
					GUI.color = Color.green;
					GUILayout.Label ("Uploaded", GUILayout.Width(65));
					// GUI.color persists for later controls, so it is reset to white straight
					// after the label.
					GUI.color = Color.white;
				}else {
					if(!guidCache.ContainsKey(map)) {
						guidCache[map] = SaveGameManager.CalculateMissionGUID(map);
					}
					
					// Uploading is offered only once the mission for this map has been completed.
					// Otherwise a red "Post Score" label is shown.
					if(MissionStats.IsMissionComplete(guidCache[map])) {
						if(GUILayout.Button ("Upload", GUILayout.Width(65))) {
							// Points at the map file inside its own folder. The form fields are
							// then reset, and the previous result is cleared so the progress view
							// starts fresh.
							finalizedMapToUpload = FileManager.GetFinalizedDir() + Path.GetFileNameWithoutExtension(mapNameOnly) + "/" + Path.GetFileName(mapNameOnly);
							mapName = Path.GetFileNameWithoutExtension(mapNameOnly);
							mapAuthor = GameSettings.mapAuthor;
							mapEmail = GameSettings.mapEmail;
							mapWidth = 0;
							mapHeight = 0;
							mapDesc = string.Empty;
							
							uploadMapComplete = false;
							uploadMapResult = string.Empty;
						};			
						
						
					}else {
						GUI.contentColor = Color.red;
						GUILayout.Label ("Post Score", GUILayout.Width(65));
						GUI.contentColor = Color.white;
						
					}
				}
				
				
				
				GUILayout.EndHorizontal();
			}
		}
		
		GUILayout.EndScrollView();
	}
	
	/// <summary>
	/// Restores originalS when s does not parse as an int. Otherwise it replaces an out-of-range
	/// value with the nearest bound and leaves in-range text untouched. For example, with range
	/// 20..256, "300" becomes "256" and "x" becomes originalS.
	/// </summary>
	private void ValidateInt(ref string s, string originalS, int min, int max) {
		int val;
		bool parsed = int.TryParse(s, out val);
		if(!parsed) {
			s = originalS;
			return;
		}
		
		if(val < min) {
			s = "" + min;
		}else if(val > max) {
			s = "" + max;
		}
	}
	
	/// <summary>
	/// The same rule as ValidateInt, applied to text parsed as a float.
	/// </summary>
	private void ValidateFloat(ref string s, string originalS, float min, float max) {
		float val;
		bool parsed = float.TryParse(s, out val);
		if(!parsed) {
			s = originalS;
			return;
		}
		
		if(val < min) {
			s = "" + min;
		}else if(val > max) {
			s = "" + max;
		}
	}
	
	/// <summary>
	/// Clamps a float to min..max in place. The originalS argument is not read.
	/// </summary>
	private void ValidateFloat(ref float s, float originalS, float min, float max) {
		if(s < min) {
			s = min;
		}else if(s > max) {
			s = max;
		}
	}
	
		
	/// <summary>
	/// Prefers a non-empty screenshot.jpg next to the map file. Otherwise it renders a preview from
	/// the parsed map and encodes it as a JPG at quality 85.
	/// </summary>
	private byte[] GetThumbnailData(string mapFile, GameMap map) {
		string mapFilePath = Path.GetDirectoryName(mapFile);
		string screenshotPath = mapFilePath + "/screenshot.jpg";
		
		byte[] data = null;
		
		if(File.Exists(screenshotPath)) {
			data = File.ReadAllBytes(screenshotPath);
		}
		
		//Generate the preview.
		if(data == null || data.Length == 0) {
			Texture2D texture = map.GeneratePreviewTexture(FilterMode.Bilinear);
			JPGEncoder encoder = new JPGEncoder(texture, 85);
			
			data = encoder.GetBytes();
			// The generated texture is destroyed immediately once encoded, since only its bytes
			// are needed.
			UnityEngine.Object.DestroyImmediate(texture);
		}
		
		return data;
	}
	
	private void UploadMap(string mapFile) {
		
		// Set first so the window switches to the progress view even if a later step fails.
		// mapUploading keeps the path for the callback.
		uploadingMap = true;
		mapUploading = mapFile;
		
		try {
		
			Debug.Log ("UploadMap: " + mapFile);
			
			GameMap map = new GameMap();
			byte[] data = File.ReadAllBytes(mapFile);
			// The map file is LZMA-compressed XML. With XmlResolver set to null, Load fetches no
			// external resources.
			byte[] unpacked = SevenZip.Compression.LZMA.SevenZipHelper.Decompress(data);
			MemoryStream stream = new MemoryStream(unpacked);
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.Load(stream);
			stream.Close();
		
			// Width and height are read from the XML for the metadata. ReadXML fills the map
			// object used for a generated preview.
			mapWidth = int.Parse(xml.SelectSingleNode("/Game/Info/Width").InnerText);
			mapHeight = int.Parse(xml.SelectSingleNode("/Game/Info/Height").InnerText);
			
			map.ReadXML(xml);
		
			byte[] previewData = GetThumbnailData(mapFile, map);
		
			string key = FileManager.GetKey();
			// A key outside 7..256 characters ends the upload with "Invalid Game Key" before
			// anything is sent.
			if(key.Length < 7 || key.Length > 256) {
				uploadMapComplete = true;
				uploadMapResult = "Invalid Game Key";
				return;		
			}
		
			// The description is sent as Base64 of its UTF-8 bytes.
			byte[] txt = Encoding.UTF8.GetBytes(mapDesc);
			string encodedMapDesc = Convert.ToBase64String(txt);

			//This strang format should just be: Key MD5, Map MD5, name, uploader, email, width, height, desc
			string metaData = MD5.Hash(key) + "\n" 
				+ MD5.Hash(data) + "\n" //Map MD5
				+ mapName + "\n" 
				+ mapAuthor + "\n"
				+ mapEmail + "\n"
				+ mapWidth + "\n"
				+ mapHeight + "\n"
				//encoded description.  for some reason you cannot post a string with UTF-8 data
				+ encodedMapDesc;
		
			// Each length prefix is a 32-bit little-endian integer. For example, 300 metadata
			// bytes become 2C 01 00 00.
			byte[] metaDataBytes = Encoding.UTF8.GetBytes(metaData);
		
			byte[] metaDataLength = new byte[4];
			metaDataLength[0] = (byte)(metaDataBytes.Length & 0xFF);
			metaDataLength[1] = (byte)((metaDataBytes.Length >> 8) & 0xFF);
			metaDataLength[2] = (byte)((metaDataBytes.Length >> 16) & 0xFF);
			metaDataLength[3] = (byte)((metaDataBytes.Length >> 24) & 0xFF);
		
			byte[] previewDataLength = new byte[4];
			previewDataLength[0] = (byte)(previewData.Length & 0xFF);
			previewDataLength[1] = (byte)((previewData.Length >> 8) & 0xFF);
			previewDataLength[2] = (byte)((previewData.Length >> 16) & 0xFF);
			previewDataLength[3] = (byte)((previewData.Length >> 24) & 0xFF);
		
			// Layout: metadata length, metadata, preview length, preview, then the compressed map
			// bytes. The map has no length prefix and runs to the end of the body. Its MD5 in the
			// metadata is taken over these same compressed bytes.
			byte[] allData = new byte[4 + metaDataBytes.Length + 4 + previewData.Length + data.Length];
			metaDataLength.CopyTo(allData, 0);
			metaDataBytes.CopyTo(allData, 4);
			previewDataLength.CopyTo(allData, 4 + metaDataBytes.Length);
			previewData.CopyTo(allData, 4 + metaDataBytes.Length + 4);
			data.CopyTo(allData, 4 + metaDataBytes.Length + 4 + previewData.Length );
		
			//Time to upload!
		
			WebClient wc = new WebClient();
			wc.Encoding = System.Text.Encoding.UTF8;
			wc.Headers[HttpRequestHeader.ContentType] = "application/octet-stream";
			wc.UploadDataCompleted += new UploadDataCompletedEventHandler(UploadMapCallback);
			wc.UploadDataAsync(new Uri("https://maps.example/creeperworld3/uploadmap.php"), "POST", allData);
			
		}catch(Exception e) {
			uploadMapComplete = true;
			uploadMapResult = "Error: " + e.ToString();
		}
	}
	
	/// <summary>
	/// Marks the upload complete in every case, so the OK button appears.
	/// </summary>
	private void UploadMapCallback(System.Object sender, UploadDataCompletedEventArgs e) {		
		uploadMapComplete = true;
		
		if(e.Error != null) {
			Debug.Log("WWW Error: " + e.Error.Message);
			uploadMapResult =  "Communication Error: " + e.Error.Message;
		}else {
			string withheader = Encoding.ASCII.GetString(e.Result);
			// A reply too short to hold a message is shown as it is.
			if(withheader.StartsWith("0")) {
				uploadMapResult = "Map Successfully Uploaded!";
	
				string file = Path.GetFileName(mapUploading);
				string uploadTrackingFile = FileManager.GetFinalizedDir() + Path.GetFileNameWithoutExtension(file) + "/uploaded";
				File.WriteAllText(uploadTrackingFile, DateTime.Now.Ticks.ToString());
			}else {
				// Any other reply is shown with its first two characters dropped.
				uploadMapResult = withheader.Length > 2 ? withheader.Substring(2) : withheader;
			}
		}
	}
}
