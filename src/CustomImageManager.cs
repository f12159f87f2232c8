/*
 * Builds a two-triangle quad on this object's MeshFilter and exposes setters for its size, vertex
 * color, texture coordinates and which of two materials it renders with. Every setter writes to
 * the mesh fetched in Awake, so Awake must have run first.
 */
using UnityEngine;

public class CustomImageManager : MonoBehaviour {

	public Material material;
	public Material materialPP;
		
	private MeshRenderer meshRenderer;
    private MeshFilter filter;
    private Mesh mesh;
	private Color _color = Color.white;

	public Color color {
		get { return _color; }
	}
	
	private void Awake(){
        meshRenderer = GetComponent<MeshRenderer>();
        filter = GetComponent<MeshFilter>();
        mesh = filter.mesh;
        meshRenderer.sharedMaterial = material;
		// The renderer starts on the plain material, and mm records that, so an early
		// SetMaterial(false) changes nothing.
		mm = 1;
		
		mesh.vertices = new Vector3[] {
			new Vector3(-12, -12, 0),
			new Vector3(12, -12, 0),
			new Vector3(12, 12, 0),
			new Vector3(-12, 12, 0)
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
			color,
			color,
			color,
            color
		};       
    }
	
	
	void Start () {
	
	}
	
	void OnDestroy(){		
		Destroy (mesh);
        Destroy(filter);
	}
	
	public void SetSize(float width, float height){
		// The quad stays centered on the local origin: SetSize(10, 4) puts the corners at (-5,-2)
		// and (5,2). The bounds are then recalculated to match.
		mesh.vertices = new Vector3[] {
			new Vector3(-width/2, -height/2, 0),
			new Vector3(width/2, -height/2, 0),
			new Vector3(width/2, height/2, 0),
			new Vector3(-width/2, height/2, 0)
		};
        mesh.RecalculateBounds();
	}
	
	public void SetColor(Color color){
		_color = color;
		mesh.colors = new Color[]{
			color,
			color,
			color,
            color
		};
	}
	
	public Color GetColor(){
		// This reads the first vertex color from the mesh rather than _color; after SetColor the
		// two agree.
		return mesh.colors[0];
	}
	
	public void SetUVs(Rect uvs){
		// The Rect gives the bottom-left UV and the span, so Rect(0.5, 0, 0.5, 1) maps the quad
		// onto the right half of the texture.
		mesh.uv = new Vector2[] {
			new Vector2(uvs.x, uvs.y),
			new Vector2(uvs.x + uvs.width, uvs.y),
			new Vector2(uvs.x + uvs.width, uvs.y + uvs.height),
			new Vector2(uvs.x, uvs.y + uvs.height)
		};
	}
	int mm;//1,2
	public void SetMaterial(bool pixelPerfect){
		
		// The renderer's material is reassigned only when the requested mode differs from mm.
		if(pixelPerfect){
			if(mm != 2){
				meshRenderer.sharedMaterial = materialPP;
				mm = 2;
			}
		} else {
			if(mm != 1){
				meshRenderer.sharedMaterial = material;
				mm = 1;
			}
		}
	}
}
