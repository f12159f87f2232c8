/*
 * Creates a textured, vertex-colored quad at Start and, when fullScreen is set, refits it every
 * frame to cover the main orthographic camera's view at the far clip plane. In full-screen mode
 * the mesh is a unit square, so the per-frame scale alone sets its world size.
 */
using UnityEngine;

public class DynamicQuad : MonoBehaviour {

	public Material material;
	public float width = 1;
	public float height = 1;
	public bool fullScreen = false;
	public float parallax = 0;
	public float zOffset = 0;
	public Color color = Color.white;
	
	void LateUpdate(){
		if(fullScreen){
			float adjAmnt = 1000;			
			// scalar is world units per screen pixel. The quad is sized to the screen plus adjAmnt
			// pixels and then shifted back by half of adjAmnt, so it overhangs each edge by 500
			// pixels' worth.
			float scalar = Camera.main.orthographicSize/(Screen.height/2);
			transform.localScale = new Vector3(scalar*(Screen.width+adjAmnt),scalar*(Screen.height+adjAmnt), 1);
			if(parallax != 0){
				// With parallax, the quad moves by the camera's offset from (1000,1000), times
				// parallax, in the opposite direction.
				Vector3 diff = Camera.main.transform.position - new Vector3(1000,1000,0);
				diff.z = 0;
				transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0,0,Camera.main.farClipPlane + zOffset)) - ( diff * parallax) + new Vector3(-scalar*adjAmnt/2, -scalar*adjAmnt/2,0);
			} else {
				transform.position = Camera.main.ViewportToWorldPoint(new Vector3(0,0,Camera.main.farClipPlane + zOffset)) + new Vector3(-scalar*adjAmnt/2, -scalar*adjAmnt/2,0);
			}
		}
	}
  
	// Use this for initialization
	void Start () {
		gameObject.AddComponent<MeshRenderer>().material = material;

		Mesh mesh = gameObject.AddComponent<MeshFilter>().mesh;
		mesh.Clear();	
		
		if(fullScreen){
			width = 1;
			height = 1;
		}
		
		mesh.vertices = new Vector3[] {
			new Vector3(0, 0, 0),
			new Vector3(width, 0, 0),
			new Vector3(width, height, 0),
			new Vector3(0, height, 0)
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
	

}
