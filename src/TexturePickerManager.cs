/*
 * Shows a centered immediate-mode window where each terrain level gets one of 138 textures and a
 * brightness from 0 to 100, previewed as 256×256 copies cut from three atlases.
 * GetIndividualTexture maps a texture number to an atlas and a cell origin. CreateTerrainImage
 * fills the plain palette cache from that cell, and RefreshChosenTerrainImage fills the
 * brightness-adjusted per-level cache, each destroying the texture it replaces.
 * DoTexturePickerWindow rebuilds the whole layout on every GUI pass and writes level choices
 * straight into the shared terrain arrays; its closing button triggers a full terrain refresh.
 * Custom slots 128–137 are filled by OpenCustomImageFile, which depends on customImageIndex being
 * set by the matching Pick button.
 */
using System;
using UnityEngine;
using System.IO;

public class TexturePickerManager {
   private Texture2D textureAtlas;
   private Texture2D textureAtlas2;
   private Texture2D[] chosenTerrainImages;
   private Texture2D[] terrainImages;
   /// <summary>
   /// Palette texture number that is highlighted and shown in the large preview; it indexes
   /// terrainImages.
   /// </summary>
   private int selectedCellTexture;
   private Rect windowRect;
   private GameObject texturesButton;
   private bool started;
   [System.NonSerialized]
   public int WINDOW_WIDTH= 690;
   [System.NonSerialized]
   public int WINDOW_HEIGHT= 600;
   /// <summary>
   /// Text-field contents for each level's brightness, kept across GUI passes so partial or invalid
   /// input survives; a null entry is reseeded from the terrain's stored brightness.
   /// </summary>
   private string[] brightnessStrings= new string[Terrain.LEVELS];
   /// <summary>
   /// Scroll positions, one per palette row; BeginScrollView returns the updated position, so each
   /// must be stored back every pass.
   /// </summary>
   private Vector2 spbrown= new Vector2(0, 0);
   private Vector2 spgray= new Vector2(0, 0);
   private Vector2 spgreen= new Vector2(0, 0);
   private Vector2 spother= new Vector2(0, 0);
   private Vector2 spcustom= new Vector2(0, 0);
   /// <summary>
   /// Custom slot (128–137) whose Pick button was clicked last; OpenCustomImageFile reads it and
   /// then sets it to -1.
   /// </summary>
   private int customImageIndex;

   public bool showingGUI= false;

   /// <summary>
   /// Terrain level chosen in the top row; the apply button writes into this level.
   /// </summary>
   private int selectedTopTerrainImage;

   /// <summary>
   /// Styles are built on the first window draw and reused on later passes.
   /// </summary>
   private GUIStyle st;
   private GUIStyle tightLabel;
   private GUIStyle tightButton;

   public TexturePickerManager () {
   }

   /// <summary>
   /// Not called by the engine, because this class is not a component; OnGUI calls it once through
   /// the started flag.
   /// </summary>
   private void Start () {
      texturesButton = UberFind.Find("TerraFormPanelAnchor", "TexturesButton");
      started = true;
   }

   public void OnGUI () {
      if (!started) {
         Start();
      }

      // Recomputed every pass, so the window stays centered after a screen-size change.
      windowRect = new Rect(Screen.width / 2 - WINDOW_WIDTH / 2,
         Screen.height / 2 - WINDOW_HEIGHT / 2, WINDOW_WIDTH,
         WINDOW_HEIGHT);

      GUIUtils.MyWindow(windowRect, DoTexturePickerWindow, "Texture Picker", GameSpace.instance.skin.GetStyle("MyWindow"));
   }

   /// <summary>
   /// Rebuilds every level preview, selects level 0 and its texture, and clears brightnessStrings
   /// so the text fields re-read the stored values; it then unloads assets that are no longer
   /// referenced.
   /// </summary>
   public void RefreshChosenTerrainImages () {
      for (int i = 0; i < Terrain.LEVELS;i++) {
         RefreshChosenTerrainImage(i);
      }
      selectedTopTerrainImage= 0;
      selectedCellTexture= GameSpace.instance.terrain.terrainTextures[
         selectedTopTerrainImage];
      brightnessStrings= new string [Terrain.LEVELS];
      Resources.UnloadUnusedAssets();
   }

   void RefreshChosenTerrainImage(int imageNum) {
      if (chosenTerrainImages == null) {
         chosenTerrainImages= new Texture2D [Terrain.LEVELS];
      }
      int cellTexture= GameSpace.instance.terrain.terrainTextures[
         imageNum];
      float brightness= GameSpace.instance.terrain.terrainBrightness[
         imageNum] / 50f;
      int baseX, baseY;
      Texture2D tex= GetIndividualTexture(cellTexture, out baseX, out baseY);
      Texture2D texi= new Texture2D(256, 256, TextureFormat.ARGB32, 
         true);

      // Pixels come back row by row, so pixel (c, r) sits at c + r * 256.
      Color [] colors= tex.GetPixels(baseX, baseY, 256, 256);
      Color [] colorsi= new Color [256 * 256];
      for (int r= 0; r < 256; r++) {
         for (int c= 0; c < 256; c++) {
            Color color= colors[c + r * 256];
            TerrainImageMaker.ColorTransformPixel(ref color, brightness);
            colorsi[c + r * 256]= color;
         }
      }
      texi.SetPixels(colorsi);
      // texi was created with mipmaps, so Apply(true) regenerates them from the new pixels.
      texi.Apply(true);
      // The previous preview for this level is destroyed before it is replaced; without this, each
      // refresh would leave an orphaned texture.
      if (chosenTerrainImages[imageNum] != null) {
         UnityEngine.Object.Destroy(chosenTerrainImages[imageNum]);
      }
      chosenTerrainImages[imageNum]= texi;
   }


   void CreateTerrainImages () {
      // 138 covers 64 cells in each of the two fixed atlases plus the 10 custom slots.
      for (int i= 0; i < 138; i++) {
         CreateTerrainImage(i);
      }
   }

   /// <summary>
   /// Makes the plain palette copy, without brightness. OpenCustomImageFile also calls it to
   /// rebuild a custom slot after a file is loaded.
   /// </summary>
   void CreateTerrainImage(int cellTexture) {
      if (terrainImages == null) {
         terrainImages= new Texture2D [138];
      }
      int baseX, baseY;
      Texture2D tex= GetIndividualTexture(cellTexture, out baseX, out baseY);
      Color [] colors= tex.GetPixels(baseX, baseY, 256, 256);
      Texture2D texi= new Texture2D(256, 256, TextureFormat.ARGB32, true);
      texi.SetPixels(colors);
      texi.Apply();
      if (terrainImages[cellTexture] != null) {
         UnityEngine.Object.Destroy(terrainImages[cellTexture]);
      }
      terrainImages[cellTexture]= texi;
   }

   /// <summary>
   /// Texture numbers 0–63 and 64–127 each index an 8×8 grid of 256-pixel cells. For example, 70
   /// gives offset 6, so baseX = 1536 and baseY = 0.
   /// </summary>
   Texture2D GetIndividualTexture(int cellTexture, out int baseX, out int baseY) {
      baseX= 0; baseY= 0;
      Texture2D tex = null;
      if (cellTexture < 64) {
         if (textureAtlas == null) {
            textureAtlas= (Texture2D) Resources.Load("atlas-64textures");
         }
         tex= textureAtlas;
         baseX= (cellTexture % 8) * 256;
         baseY= (cellTexture / 8) * 256;
      } else if (cellTexture < 128) {
         if (textureAtlas2 == null) {
            textureAtlas2= (Texture2D) Resources.Load("atlas2-64textures");
         }
         tex = textureAtlas2;
         baseX= ((cellTexture - 64) % 8) * 256;
         baseY= ((cellTexture - 64) / 8) * 256;
      } else if (cellTexture < 138) {
         tex= GameSpace.instance.terrain.terrainImageMaker.textureAtlas3;
         baseX= ((cellTexture - 128) % 4) * 256;
         baseY= ((cellTexture - 128) / 4) * 256;
      }
      // For 138 or above, this returns null with origin (0, 0).
      return tex;
   }

   private void DoTexturePickerWindow (int windowID) {
      if (st == null) {
         st= new GUIStyle(GameSpace.instance.skin.GetStyle("MyButton"));
      }
      if (tightLabel == null) {
         tightLabel= new GUIStyle(GUI.skin.GetStyle("label"));
         tightLabel.alignment= TextAnchor.LowerLeft;
         tightLabel.padding= new RectOffset(0, 0, 0, 0);
      }
      if (tightButton == null) {
         tightButton= new GUIStyle(GameSpace.instance.skin.GetStyle("MyButton"));
         tightButton.margin= new RectOffset(2, 2, 0, 0);
         tightButton.padding= new RectOffset(4, 4, 4, 4);
      }

      GUILayout.Label("Select a terrain level, then select a texture below " +
         "from the palette.\nClick the 'APPLY IMAGE TO TERRAIN' button to " +
         "assign the image to the selected terrain level.\nOnce finished, " +
         "click the 'Close and Apply Changes' button to apply all changes " +
         "to the map.\nThe numbers under each terrain level are brightness. " +
         "0 is dark, 100 is bright, 50 is normal");

      GUILayout.BeginHorizontal();
      for (int i= 0; i < Terrain.LEVELS; i++) {
         GUILayout.BeginVertical();
         GUILayout.Label("Lvl: " + (i+1) , tightLabel);
         Color oldCol= GUI.backgroundColor;
         if (i == selectedTopTerrainImage) {
            GUI.backgroundColor= Color.white;
         } else {
            GUI.backgroundColor= Color.gray;
         }
         // The button has no label; the level's preview is drawn over it afterwards, inset 4
         // pixels using the rect of the button just laid out.
         if (GUILayout.Button(string.Empty, tightButton, GUILayout.Width(64),GUILayout.Height(64))) {
            selectedTopTerrainImage= i;
         }
         // The background color is restored so the tint does not spill onto later controls.
         GUI.backgroundColor= oldCol;
         Rect lastRect= GUILayoutUtility.GetLastRect();
         Rect labelRect= new Rect(lastRect.x + 4,
            lastRect.y + 4,
            56, 56);
         // chosenTerrainImages stays null until a refresh method has run; until then, levels show
         // as empty buttons.
         if (chosenTerrainImages != null) {
            Texture2D img= chosenTerrainImages[i];
            if (img != null) {
               GUI.DrawTexture(labelRect, img);
            }
         }
         GUILayout.BeginHorizontal();
         if (brightnessStrings[i] == null) {
            brightnessStrings[i]= GameSpace.instance.terrain.terrainBrightness[
               i].ToString();
         }
         brightnessStrings[i]= GUILayout.TextField(brightnessStrings[i], GUILayout.Width(30));
         int current= GameSpace.instance.terrain.terrainBrightness[i];
         int result= current;
         // Typing "75" stores 75 and rebuilds that level's preview. Input such as "150" or "abc"
         // stays in the field, but the stored value is unchanged. The result != current check
         // keeps the preview from being rebuilt on every pass.
         bool parsed= Int32.TryParse(brightnessStrings[i], out result);
         if (parsed && result >= 0 && result <= 100 && 
            result != current) {
            GameSpace.instance.terrain.terrainBrightness[i]= result;
            RefreshChosenTerrainImage(i);
         }
         GUILayout.EndHorizontal();
         GUILayout.EndVertical();
      }
      GUILayout.EndHorizontal();

      // Built on the first draw, before the palette rows and the preview box below index
      // terrainImages.
      if (terrainImages == null) {
         CreateTerrainImages();
      }
      GUILayout.BeginHorizontal();
      GUILayout.BeginVertical();

      GUILayout.Label("Texture Palette.  Chose any texture below.", 
         tightLabel);
      spbrown= GUILayout.BeginScrollView(spbrown, GUI.skin.GetStyle("box"),
         GUILayout.Height(56));
      GUILayout.BeginHorizontal();
      //brown
      DoImageButtons(new int [] {0,1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,18,
         30,45,46,56,81,84,98,99,100,101,102,112,113,114,121,122,123,124,
         125,126,127 });
      GUILayout.EndHorizontal();
      GUILayout.EndScrollView();

      spgray= GUILayout.BeginScrollView(spgray, GUI.skin.GetStyle("box"),
         GUILayout.Height(56));
      GUILayout.BeginHorizontal();
      DoImageButtons(new int [] {17,34,35,36,37,38,39,40,41,42,43,44,47,48,49,
         50,52,53,54,55,57,58,59,60,61,63,68,70,73,104,105,106,107,108,109,
         110,111,117,118,119,120 });
      GUILayout.EndHorizontal();
      GUILayout.EndScrollView();

      spgreen= GUILayout.BeginScrollView(spgreen, GUI.skin.GetStyle("box"),
         GUILayout.Height(56));
      GUILayout.BeginHorizontal();
      DoImageButtons(new int [] {19,20,21,22,23,24,25,26,27,28,29,31,32,33,80, 
         88,89,90,91,92,96,97,103,115 });
      GUILayout.EndHorizontal();
      GUILayout.EndScrollView();

      spother= GUILayout.BeginScrollView(spother, GUI.skin.GetStyle("box"),
         GUILayout.Height(56));
      GUILayout.BeginHorizontal();
      DoImageButtons(new int [] {16,
         51,64,65,66,67,69,71,72,74,75,76,77,78,79,
         82,83,85,86,87,93,94,95,116 });
      GUILayout.EndHorizontal();
      GUILayout.EndScrollView();

      GUILayout.Label("Custom Images. Must be 256x256 png files. Click 'Pick' to load image.");
      spcustom= GUILayout.BeginScrollView(spcustom, GUI.skin.GetStyle("box"),
         GUILayout.Height(72));
      GUILayout.BeginHorizontal();
      // Passing true gives each custom slot a Pick button, which is why this scroll view is taller
      // (72 instead of 56).
      DoImageButtons(new int [] {128,129,130,131,132,133,134,135,136,137 }, 
         true);
      GUILayout.EndHorizontal();
      GUILayout.EndScrollView();

      GUILayout.EndVertical(); 
      GUILayout.BeginVertical();
      // Copies the selected level's current texture into the palette selection.
      if (GUILayout.Button("Select current terrain image from above.")) {
         selectedCellTexture= GameSpace.instance.terrain.terrainTextures[
            selectedTopTerrainImage];
      }
      GUILayout.Box(terrainImages[selectedCellTexture], GUILayout.Width(256+8), GUILayout.Height(256+8));
      GUI.contentColor= Color.green;
      // Only changes the selected level's texture number and its preview; the map itself is
      // rebuilt by the close button.
      if (GUILayout.Button("APPLY IMAGE TO TERRAIN")) {
         GameSpace.instance.terrain.terrainTextures[
            selectedTopTerrainImage]= selectedCellTexture;
         RefreshChosenTerrainImage(selectedTopTerrainImage);

      }
      GUI.contentColor= Color.white;

      GUILayout.EndVertical();

      GUILayout.EndHorizontal();


      // Resets the notify panel to the origin, rebuilds all terrain from the edited arrays, and
      // returns the terraform edit mode to TERRAIN.
      if (GUILayout.Button("Close and Apply Changes")) {
         UberFind.Find("TerraformPanel", "TerraformNotifyPanel").transform.localPosition= new Vector3(0,0,0);
         GameSpace.instance.terrain.RefreshAllTerrain();
         GameSpace.instance.commandCenter.terraformCommandCenter.editMode= 
            TerraformCommandCenter.EDIT_MODE.TERRAIN;
      }
   }

   private void DoImageButtons(int[] ids, bool showCustom= false) {
      for (int i= 0; i < ids.Length; i++) {
         DoImageButton(ids[i], showCustom);
      }
   }

   private void DoImageButton(int cellTexture, bool showCustom) {
      // Custom slots stack a centered thumbnail above a Pick button in one column.
      if (showCustom) {
         GUILayout.BeginVertical();
         GUILayout.BeginHorizontal();
         GUILayout.FlexibleSpace();
      }
      Color oldCol= GUI.backgroundColor;
      if (cellTexture == selectedCellTexture) {
         GUI.backgroundColor= Color.white;
      } else {
         GUI.backgroundColor= Color.black;
      }
      if (GUILayout.Button(terrainImages[cellTexture], tightButton,
         GUILayout.Width(32), GUILayout.Height(32))) {
         selectedCellTexture= cellTexture;
      }
      GUI.backgroundColor= oldCol;
      if (showCustom) {
         GUILayout.FlexibleSpace();
         GUILayout.EndHorizontal();
         // This style is built anew on every call and every GUI pass.
         GUIStyle tbs= new GUIStyle(GUI.skin.button);
         tbs.margin= new RectOffset(2, 2, 0, 0);
         tbs.padding= new RectOffset(0,0,0,0);
         tbs.contentOffset= new Vector2(0, 0);
         if (GUILayout.Button("Pick", tbs, GUILayout.Width(32*1.5f))) {
            // The slot is recorded before the file browser opens, because OpenCustomImageFile
            // reads customImageIndex to know which cell to fill.
            customImageIndex= cellTexture;
            UniFileBrowser.use.SetPath(GameSpace.GetWorldEditorDir());
            UniFileBrowser.use.OpenFileWindow(TextureButtonHandlers.OpenFile);
            UniFileBrowser.use.SendWindowCloseMessage(TextureButtonHandlers.FileWindowClosed);
         }
         GUILayout.EndVertical();
      }
   }

   public void OpenCustomImageFile(string fileName) {
      Debug.Log("OpenCustomImageFile: " + customImageIndex + " " + fileName);
      // After a load, customImageIndex is -1, so later calls without a new Pick do nothing.
      if (customImageIndex >= 128 && customImageIndex < 138) {
         try {
            Texture2D tex= null;
            byte[] data= File.ReadAllBytes(fileName);
            if (data != null) {
               // The 2×2 size is a placeholder; LoadImage replaces it with the decoded image's
               // size.
               tex= new Texture2D (2,2,TextureFormat.ARGB32, true);
               if (tex.LoadImage(data)) {
                  // Images of any other size are skipped, but the slot's palette copy is still
                  // rebuilt from the unchanged atlas.
                  if (tex.width == 256 && tex.height == 256) {
                     Color [] colors= tex.GetPixels();
                     // Uses the same 4-per-row cell mapping as GetIndividualTexture.
                     int baseX= ((customImageIndex - 128) % 4) * 256;
                     int baseY= ((customImageIndex - 128) / 4) * 256;
                     GameSpace.instance.terrain.terrainImageMaker.textureAtlas3.SetPixels(baseX, baseY, 256, 256, colors);
                     Resources.UnloadUnusedAssets();
                  }
               }
               // The temporary texture is destroyed whether or not decoding succeeded.
               UnityEngine.Object.Destroy(tex);
            }
         }catch (System.Exception e) {
            // Read and decode exceptions are only logged; the palette rebuild below still runs.
            Debug.Log(e.StackTrace);
         }
         CreateTerrainImage(customImageIndex);
         customImageIndex= -1;
      }
   }

   public void FileWindowCustomImageClosed() {
   }

}
