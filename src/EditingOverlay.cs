/*
 * Shows an image file on a quad whose lower-left corner sits at the local origin, sized in local
 * units to the image's pixel dimensions. Init fetches the renderer and mesh and builds a white
 * unit square. Awake and each setter call Init when the mesh is still unset, so the setters do not
 * depend on Awake having run. LoadUnitImage reads the file's bytes and hands them to SetImage,
 * which replaces the material's texture.
 */
using UnityEngine;
using System.IO;

public class EditingOverlay : MonoBehaviour {

	public Material material;
	private MeshRenderer meshRenderer;
    private Mesh mesh;

	void Awake(){
        if(mesh == null){
			Init ();	
		}
    }

    private void Init(){
        meshRenderer = GetComponent<MeshRenderer>();
        mesh = GetComponent<MeshFilter>().mesh;
        meshRenderer.material = material;
		mesh.vertices = new Vector3[] {
			new Vector3(0, 0, 0),
			new Vector3(1, 0, 0),
			new Vector3(1, 1, 0),
			new Vector3(0, 1, 0)
		};
		
		mesh.uv = new Vector2[] {
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(1, 1),
			new Vector2(0, 1)
		};
		
		mesh.triangles = new int[] {
			0, 1, 2,
			2, 3, 0
		};
		
		mesh.colors = new Color[]{
			Color.white,
			Color.white,
            Color.white,
            Color.white
		};
    }
	
	
	public bool LoadUnitImage(string fileName){	
		try {
			byte[] aBytes = File.ReadAllBytes(fileName);
			SetImage (aBytes);
			return true;
		} catch (System.Exception ex){
			Debug.Log (ex.Message);
			return false; 
        }
	}
	
	
	public void SetSize(float width, float height){
        if(mesh == null){
            Init ();
        }
        mesh.vertices = new Vector3[] {
			new Vector3(0, 0, 0),
			new Vector3(width, 0, 0),
			new Vector3(width, height, 0),
			new Vector3(0, height, 0)
		};
        mesh.RecalculateBounds();
	}

    public void SetAlpha(float alpha)
    {
        if (mesh == null) {
            Init ();
        }
        // All four vertices are tinted white with the given alpha, which replaces any earlier
        // vertex color.
        Color color = new Color(1, 1, 1, alpha);
        mesh.colors = new Color[]{
            color,
            color,
            color,
            color
        };
    }
	
	void SetImage(byte[] data){
        if(mesh == null){
			Init ();
		}

        if(data != null)
        {
            if (material.mainTexture != null)
            {
                // The previous texture is destroyed before the new data is decoded.
                Destroy(material.mainTexture);
                Resources.UnloadUnusedAssets();
            }
			
            // LoadImage replaces the initial 2x2 size with the image's own dimensions. Point
            // filtering and clamping keep the pixels sharp up to the quad's edges.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;
            if (texture.LoadImage(data))
            {
                material.mainTexture = texture;			
                // A 64x32 image gives a quad from (0,0) to (64,32).
                SetSize(texture.width, texture.height);			
            }
            else
            {
                // The old texture is gone already, so the material is left without one.
                Destroy(texture);
                material.mainTexture = null;
            }
        }
	}
}
