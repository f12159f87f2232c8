/*
 * Fits a pixel-sized quad to the screen, and LateUpdate scales and places it so it covers the main
 * orthographic camera's view. SetCoords builds the vertices and UVs, and LateUpdate calls it again
 * whenever the screen size changes. The UVs crop the texture to match the screen's aspect against
 * 16:10 rather than stretching it.
 */
using UnityEngine;

public class FullScreenImage : MonoBehaviour
{
	
	private int lastScreenWidth, lastScreenHeight;
    public bool useAbsoluteZ = false;
    public float absoluteZ = 0;
	
	// Use this for initialization
	void Start ()
	{
		SetCoords();
	}

	void SetCoords()
	{
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		// A new mesh is created only when none is assigned; later calls reuse it and overwrite it.
		if (meshFilter.sharedMesh == null){
			Mesh m = new Mesh();
			m.name = "Mesh";
			meshFilter.sharedMesh = m;
		}	
		Mesh mesh = meshFilter.sharedMesh;
				
		Vector3[] newVertices = new Vector3[4];
		Vector2[] newUV = new Vector2[4];
		int[] newTriangles = new int[6];
		
		int width = Screen.width;
		int height = Screen.height;
		int padLeft = 0;
		int padBottom = 0;
		
		// Beyond 1920x1200 the quad is centered with equal padding instead of filling the screen.
		// At 2560 wide, padLeft is 320 and the quad spans 320 to 2240.
		if(width > 1920){
			int tooWide = width - 1920;
			padLeft = tooWide/2;
			width = 1920;
		}
		
		if(height > 1200){
			int tooTall = height - 1200;
			padBottom = tooTall/2;
			height = 1200;
		}

		newVertices[0] = new Vector3 (padLeft, padBottom, 0);
		newVertices[1] = new Vector3 (Screen.width - padLeft, padBottom, 0);
		newVertices[2] = new Vector3 (Screen.width - padLeft, Screen.height - padBottom, 0);
		newVertices[3] = new Vector3 (padLeft, Screen.height - padBottom, 0);
		
		
		float aspectRatio = (float)width/(float)height;
		// Below 16:10, the UVs trim the sides. At 1280x1024 the calculated width is 1638.4, and
		// uiDiff = 358.4/1638.4/2 ≈ 0.109.
		if(aspectRatio < 1.6f){
			float calculatedWidth = 1.6f * height;
			float diffVal = calculatedWidth - width;
			float uiDiff = diffVal/calculatedWidth/2f;
					
			newUV[0] = new Vector2 (uiDiff, 0);		
			newUV[1] = new Vector2 (1 - uiDiff, 0);		
			newUV[2] = new Vector2 (1 - uiDiff, 1);		
			newUV[3] = new Vector2 (uiDiff, 1);		
		} else {
			// Wider than 16:10, the top and bottom are trimmed instead: at 1920x1080 the
			// calculated height is 1200 and uiDiff is 120/1200/2 = 0.05.
			float calculatedHeight = 0.625f * width;
			float diffVal = calculatedHeight - height;
			float uiDiff = diffVal/calculatedHeight/2f;

			newUV[0] = new Vector2 (0, uiDiff);		
			newUV[1] = new Vector2 (1, uiDiff);		
			newUV[2] = new Vector2 (1, 1 - uiDiff);		
			newUV[3] = new Vector2 (0, 1 - uiDiff);		
		}
		
		newTriangles[0] = 0;
		newTriangles[1] = 3;
		newTriangles[2] = 1;
		newTriangles[3] = 1;
		newTriangles[4] = 3;
		newTriangles[5] = 2;
		
		mesh.vertices = newVertices;
		mesh.uv = newUV;
		mesh.triangles = newTriangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
	}
	
	void LateUpdate ()
	{
		if(lastScreenWidth != Screen.width || lastScreenHeight != Screen.height){
			SetCoords();
		}
		// scalar is world units per pixel, so the pixel-sized mesh scales to the camera view. The
		// position puts the mesh origin at the view's lower-left corner, one unit further along z
		// than the camera unless useAbsoluteZ overrides it.
		float scalar = Camera.main.orthographicSize/(Screen.height/2);
		transform.localPosition = Camera.main.transform.position - new Vector3 (Screen.width/2 * scalar, Screen.height/2 * scalar, -1);
        if (useAbsoluteZ)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, absoluteZ);
        }
		transform.localScale = new Vector3 (scalar, scalar, 1);
	}
}
