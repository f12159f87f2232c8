/*
 * Provides two small scene components. TextureSelectionBox builds a textured unit quad showing one
 * cell of an 8×8 atlas and opens the texture picker panel when pressed. TooltipHandler shows its
 * fixed text when a tooltip is requested.
 */
using UnityEngine;

public class TextureSelectionBox : MonoBehaviour {
   private int _selectedTexture;

   /// <summary>
   /// Setting this remaps the quad's UVs at once, so the mesh created in Awake must already exist.
   /// </summary>
   public int selectedTexture {
      get {
         return _selectedTexture;
      }
      set {
         _selectedTexture = value;
         UpdateUVS();
      }
   }

   private void Awake() {
      CreateMesh();
   }

   public void OnPress(bool isDown) {
      if (isDown) {
         GameSpace.instance.texturePickerPanel.SetActiveRecursively(true);
      }
   }

   /// <summary>
   /// Selects one cell of an 8×8 grid. For example, 10 gives baseX = 0.25 and baseY = 0.125, each
   /// cell spanning 0.125.
   /// </summary>
   private void UpdateUVS() {
      Mesh mesh = ((MeshFilter)gameObject.GetComponent(typeof(MeshFilter))).mesh;
      Vector2[] uvs = new Vector2[4];
      float baseX = (_selectedTexture % 8) * (1.0f / 8.0f);
      float baseY = (_selectedTexture / 8) * (1.0f / 8.0f);
      // The UV order matches CreateMesh's vertex order: bottom-left, bottom-right, top-right,
      // top-left.
      uvs[0] = new Vector2(baseX, baseY);
      uvs[1] = new Vector2(baseX + 1.0f / 8.0f, baseY);
      uvs[2] = new Vector2(baseX + 1.0f / 8.0f, baseY + 1.0f / 8.0f);
      uvs[3] = new Vector2(baseX, baseY + 1.0f / 8.0f);
      mesh.uv = uvs;
   }

   private void CreateMesh() {
      MeshFilter meshFilter = (MeshFilter)transform.gameObject.AddComponent(
         typeof(MeshFilter));
      transform.gameObject.AddComponent(typeof(MeshRenderer));
      Mesh mesh = new Mesh();
      mesh.name = this.name + "Mesh";

      Vector3[] vertices = new Vector3[4];
      Vector2[] uvs = new Vector2[4];
      int[] indices = new int[6];

      vertices[0] = new Vector3(0, 0, 0);
      vertices[1] = new Vector3(1, 0, 0);
      vertices[2] = new Vector3(1, 1, 0);
      vertices[3] = new Vector3(0, 1, 0);

      uvs[0] = new Vector2(0, 0);
      uvs[1] = new Vector2(1, 0);
      uvs[2] = new Vector2(1, 1);
      uvs[3] = new Vector2(0, 1);

      // Two triangles, 0-3-1 and 1-3-2, cover the unit square.
      indices[0] = 0;
      indices[1] = 3;
      indices[2] = 1;
      indices[3] = 1;
      indices[4] = 3;
      indices[5] = 2;

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = indices;
      mesh.RecalculateNormals();
      meshFilter.sharedMesh = mesh;
      mesh.RecalculateBounds();
      // Until selectedTexture is set, the full-range UVs show the whole atlas material.
      GetComponent<Renderer>().material = (Material)Resources.Load(
         "TerrainTextureAtlas");
   }
}

public class TooltipHandler : MonoBehaviour {
   public string text;

   void OnTooltip(bool show) {
      // Only shows the text; nothing here hides it.
      if (show) {
         UITooltip.ShowText(text);
      }
   }
}
