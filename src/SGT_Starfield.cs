/*
 * Builds a procedural star mesh on a child object and keeps that child centred on, and scaled to,
 * an observer camera so the stars read as a distant backdrop. Update rebuilds the mesh whenever
 * the regenerate flag is set or the mesh is missing, then makes sure a material exists, pushes the
 * texture and pulse rate into it, and copies the layer. Each star is a quad whose four vertices
 * all sit at the star centre. Corner offsets, hue values, atlas tile and radius/pulse data ride in
 * normals, colors, uv and uv2 for the shader to expand. Property setters clamp their input and
 * raise regenerate so the next Update applies it.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Space Graphics Toolkit/Starfield")]
public class SGT_Starfield : SGT_Monobehaviour
{
	/// <summary>
	/// The On variants place a star on the surface of a unit shape and the In variants anywhere
	/// inside it. Regenerate then scales the result by starfieldRadius. Dome variants fold y to be
	/// non-negative, and circle variants lie in the XZ plane.
	/// </summary>
	public enum Distribution
	{
		OnSphere,
		OnDome,
		OnCircle,
		OnCube,
		InSphere,
		InDome,
		InCircle,
		InCube
	}
	
	[SerializeField] private GameObject starfield;
	[SerializeField] private MeshFilter starfieldMeshFilter;
	[SerializeField] private MeshRenderer starfieldMeshRenderer;
	[SerializeField] private Material starfieldMaterial;
	/// <summary>
	/// Name of the shader variant the current material was built from; UpdateTechnique compares it
	/// to decide whether the material must be rebuilt.
	/// </summary>
	[SerializeField] private string starfieldTechnique;
	[SerializeField] private Mesh starfieldMesh;
	[SerializeField] private Distribution starfieldDistribution;
	[SerializeField] private int starfieldSeed;
	[SerializeField] private Camera starfieldObserver;
	[SerializeField] private Texture2D starTexture;
	
	/// <summary>
	/// Raised by the setters and cleared by Update right after it calls Regenerate, so several
	/// changes in one frame cost a single rebuild.
	/// </summary>
	[SerializeField] private bool regenerate = true;
	[SerializeField] private float starfieldRadius = 100.0f;
	[SerializeField] private int starfieldStarCount = 1000;
	[SerializeField] private bool starfieldInBackground = true;
	/// <summary>
	/// 1001 is the background value; StarfieldInBackground switches this between 1001 and 3000.
	/// </summary>
	[SerializeField] private int starfieldRenderQueue = 1001;
	/// <summary>
	/// Size of the texture atlas grid; each star picks one cell of it.
	/// </summary>
	[SerializeField] private int starTextureTilesX = 1;
	[SerializeField] private int starTextureTilesY = 1;
	[SerializeField] private float starRadiusMin = 1.0f;
	[SerializeField] private float starRadiusMax = 3.0f;
	/// <summary>
	/// How far a star's radius may swing either side of its base size; Regenerate trims the swing
	/// to stay within starRadiusMin..starRadiusMax.
	/// </summary>
	[SerializeField] private float starPulseRadiusMax = 1.0f;
	[SerializeField] private float starPulseRateMax = 5.0f;
	
	/// <summary>
	/// The technique is always "Variant", so the material is rebuilt only when it is missing or the
	/// stored name differs. The old material is destroyed first and the new one is handed to the
	/// renderer.
	/// </summary>
	private void UpdateTechnique()
	{
		var newTechnique = "Variant";
		
		if (starfieldMaterial == null || starfieldTechnique != newTechnique)
		{
			SGT_Helper.DestroyObject(starfieldMaterial);
			
			starfieldTechnique = newTechnique;
		
			starfieldMaterial = SGT_Helper.CreateMaterial("Hidden/SGT/Starfield/" + starfieldTechnique, starfieldRenderQueue);
			
			starfieldMeshRenderer.sharedMaterial = starfieldMaterial;
		}
	}
	
	/// <summary>
	/// Assumes the material exists, which is why Update calls UpdateTechnique before this.
	/// </summary>
	private void UpdateMaterial()
	{
		starfieldMaterial.SetTexture("starTexture", starTexture);
		starfieldMaterial.SetFloat("starPulseRateMax", starPulseRateMax);
	}
	
	private void UpdateRenderQueue()
	{
		// The render queue can be set before any material has been created, so a null material is
		// skipped here.
		if (starfieldMaterial != null)
		{
			SGT_Helper.SetRenderQueue(starfieldMaterial, starfieldRenderQueue);
		}
	}
	
	private void UpdateLayer()
	{
		SGT_Helper.SetLayer(starfield, gameObject.layer);
	}
	
	private void Regenerate()
	{
		// Seeding makes a given seed always yield the same layout; EndRandomSeed at the end closes
		// this pairing.
		SGT_Helper.BeginRandomSeed(starfieldSeed);
		
		// Four vertices and six indices per star. At the 16250-star cap that gives 65000 vertices,
		// which stays under the 65535-vertex limit of a 16-bit index buffer.
		var positions = new Vector3[starfieldStarCount * 4];
		var indices   = new int[starfieldStarCount * 6];
		var uvs       = new Vector2[starfieldStarCount * 4];
		var params0   = new Vector2[starfieldStarCount * 4];
		var normals   = new Vector3[starfieldStarCount * 4];
		var colors    = new Color[starfieldStarCount * 4];
		var bounds    = new Bounds();
		// Size of one atlas cell in UV space, e.g. 4 by 2 tiles gives (0.25, 0.5).
		var uvMultiplier = new Vector2(1.0f / starTextureTilesX, 1.0f / starTextureTilesY);
		
		for (var i = 0; i < starfieldStarCount; i++)
		{
			var quad = i * 6;
			var vert = i * 4;
			
			// Two triangles, 0-1-2 and 3-2-1, share the edge 1-2 to form the quad.
			indices[quad + 0] = vert + 0;
			indices[quad + 1] = vert + 1;
			indices[quad + 2] = vert + 2;
			indices[quad + 3] = vert + 3;
			indices[quad + 4] = vert + 2;
			indices[quad + 5] = vert + 1;
			
			var newOrigin = GetNewOrigin() * starfieldRadius;
			var newRadius = Random.Range(starRadiusMin, starRadiusMax);
			
			// Example: min 1, max 3, pulse 1, drawn radius 2.5 gives r0 1.5 and r1 3. That yields
			// a base radius of 2.25 and an amplitude of 0.75, so the star swings between 1.5 and
			// 3.
			var r0 = Mathf.Max(newRadius - starPulseRadiusMax, starRadiusMin);
			var r1 = Mathf.Min(newRadius + starPulseRadiusMax, starRadiusMax);
			
			var newRadiusParam = (r0 + r1) * 0.5f;
			var newPulseParam = (r1 - r0) * 0.5f;
			
			var randomHueStart = Random.Range(0.0f, 1.0f);
			var randomHueRange = Random.Range(0.0f, 1.0f);
			
			// The integer Range excludes its upper bound, so cells run 0..tiles-1. For example, 4
			// tiles and cell 2 spans u 0.5 to 0.75.
			var randomCornerU = Random.Range(0, starTextureTilesX);
			var randomCornerV = Random.Range(0, starTextureTilesY);
			var uvCorner      = new Vector2(uvMultiplier.x * randomCornerU, uvMultiplier.y * randomCornerV);
			var uvMax         = uvMultiplier + uvCorner;
			
			// A random roll spins each quad; r and u are the rotated right and up half-extents.
			var roll = Random.Range(-Mathf.PI, Mathf.PI);
			var r = SGT_Helper.Rotate(Vector2.right * SGT_Helper.InscribedBox, roll);
			var u = SGT_Helper.Rotate(Vector2.up    * SGT_Helper.InscribedBox, roll);

			bounds.Encapsulate(newOrigin);
			
			// All four corners share the centre; the shader moves each one outward by its normal.
			positions[vert + 0] = newOrigin;
			positions[vert + 1] = newOrigin;
			positions[vert + 2] = newOrigin;
			positions[vert + 3] = newOrigin;
			
			// The normal's xy carries the corner offset in the order top-left, top-right,
			// bottom-left, bottom-right, matching the uvs below.
			normals[vert + 0] = SGT_Helper.NewVector3(-r + u, 0.0f);
			normals[vert + 1] = SGT_Helper.NewVector3( r + u, 0.0f);
			normals[vert + 2] = SGT_Helper.NewVector3(-r - u, 0.0f);
			normals[vert + 3] = SGT_Helper.NewVector3( r - u, 0.0f);
			
			// Red and green hold hue start and hue range for the shader, not a display colour.
			colors[vert + 0] = new Color(randomHueStart, randomHueRange, 0);
			colors[vert + 1] = new Color(randomHueStart, randomHueRange, 0);
			colors[vert + 2] = new Color(randomHueStart, randomHueRange, 0);
			colors[vert + 3] = new Color(randomHueStart, randomHueRange, 0);
			
			uvs[vert + 0] = new Vector2(uvCorner.x, uvMax.y);
			uvs[vert + 1] = new Vector2(uvMax.x   , uvMax.y);
			uvs[vert + 2] = new Vector2(uvCorner.x, uvCorner.y);
			uvs[vert + 3] = new Vector2(uvMax.x   , uvCorner.y);
			
			// uv2 carries (base radius, pulse amplitude) for every corner of the star.
			params0[vert + 0] = new Vector2(newRadiusParam, newPulseParam);
			params0[vert + 1] = new Vector2(newRadiusParam, newPulseParam);
			params0[vert + 2] = new Vector2(newRadiusParam, newPulseParam);
			params0[vert + 3] = new Vector2(newRadiusParam, newPulseParam);
		}
		
		bounds.Expand(starRadiusMax);
		
		// The previous mesh is destroyed before a new one replaces it.
		SGT_Helper.DestroyObject(starfieldMesh);
		
		starfieldMesh = new Mesh();
		starfieldMesh.vertices  = positions;
		starfieldMesh.triangles = indices;
		starfieldMesh.normals   = normals;
		starfieldMesh.colors    = colors;
		starfieldMesh.uv        = uvs;
		starfieldMesh.uv2       = params0;
		starfieldMesh.bounds    = bounds;
		
		starfieldMeshFilter.sharedMesh = starfieldMesh;
		
		SGT_Helper.EndRandomSeed();
	}
	
	private Vector3 GetNewOrigin()
	{
		var result = Vector3.zero;
		
		switch (starfieldDistribution)
		{
			case Distribution.OnSphere:
			{
				result = Random.onUnitSphere;
			}
			break;
			
			case Distribution.OnDome:
			{
				result = Random.onUnitSphere; result.y = Mathf.Abs(result.y);
			}
			break;
			
			case Distribution.OnCircle:
			{
				// Sin and Cos take radians, and any angle still lands on the unit circle in the XZ
				// plane.
				var rotY = Random.Range(-180.0f, 180.0f);
				
				result.x = Mathf.Sin(rotY);
				result.z = Mathf.Cos(rotY);
			}
			break;
			
			case Distribution.OnCube:
			{
				// Two coordinates are free within the cube and the third is pinned to a face at
				// plus or minus InscribedCube. Range(0, 3) picks which axis is pinned.
				var v0 = Random.Range(-SGT_Helper.InscribedCube, SGT_Helper.InscribedCube);
				var v1 = Random.Range(-SGT_Helper.InscribedCube, SGT_Helper.InscribedCube);
				var v2 = Random.value >= 0.5f ? -SGT_Helper.InscribedCube : SGT_Helper.InscribedCube;
				
				switch (Random.Range(0, 3))
				{
					case 0: result = new Vector3(v2, v0, v1); break;
					case 1: result = new Vector3(v0, v2, v1); break;
					case 2: result = new Vector3(v0, v1, v2); break;
				}
			}
			break;
			
			case Distribution.InSphere:
			{
				result = Random.insideUnitSphere;
			}
			break;
			
			case Distribution.InDome:
			{
				result = Random.insideUnitSphere; result.y = Mathf.Abs(result.y);
			}
			break;
			
			case Distribution.InCircle:
			{
				var circle = Random.insideUnitCircle;
				
				result.x = circle.x;
				result.z = circle.y;
			}
			break;
			
			case Distribution.InCube:
			{
				result.x = Random.Range(-SGT_Helper.InscribedCube, SGT_Helper.InscribedCube);
				result.y = Random.Range(-SGT_Helper.InscribedCube, SGT_Helper.InscribedCube);
				result.z = Random.Range(-SGT_Helper.InscribedCube, SGT_Helper.InscribedCube);
			}
			break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Creates the child object and the mesh components that every other method uses.
	/// </summary>
	public void AwakeOriginal()
	{
		starfield         = SGT_Helper.CreateGameObject("Starfield", gameObject);
		starfieldMeshFilter   = starfield.AddComponent<MeshFilter>();
		starfieldMeshRenderer = starfield.AddComponent<MeshRenderer>();
	}

	/// <summary>
	/// Gives a copy its own mesh and material, so DestroyInstance on one copy does not destroy
	/// assets the other still uses.
	/// </summary>
	public void AwakeDuplicate()
	{
		starfieldMesh     = SGT_Helper.CreateMesh(starfieldMesh);
		starfieldMaterial = SGT_Helper.CreateMaterial(starfieldMaterial);

		starfieldMeshFilter.sharedMesh     = starfieldMesh;
		starfieldMeshRenderer.sharedMaterial = starfieldMaterial;
	}
	
	public void AwakeInstance()
	{
	}
	
	/// <summary>
	/// Reapplies the stored render queue to the existing material.
	/// </summary>
	public void AwakeAgain()
	{
		UpdateRenderQueue();
	}

	public void Start()
	{
		SGT_LayerBroadcaster.FindAndSet(gameObject);
		
		starfieldObserver = SGT_ObserverBroadcaster.Find(gameObject, starfieldObserver);
	}
	
	public void Update()
	{
		// In the editor, the child's wireframe and the child itself are hidden on every frame.
		if (Application.isEditor)
		{
			SGT_Helper.HideWireframe(starfieldMeshRenderer);
			SGT_Helper.HideGameObject(starfield);
		}
		
		// A lost mesh, such as one not kept across serialisation, triggers a rebuild even without
		// the flag.
		if (regenerate || starfieldMesh == null)
		{
			Regenerate();
			
			regenerate = false;
		}
		
		UpdateTechnique();
		UpdateMaterial();
		UpdateLayer();
	}
	
	public void LateUpdate()
	{
		if (starfieldInBackground && starfieldObserver != null)
		{
			if (starfieldRadius != 0.0f)
			{
				// Example: far 1000 and radius 100 give a scale of 10 times 0.9, which is 9. The
				// shell then sits at 900, inside the far plane. A radius of zero is skipped to
				// avoid dividing by it.
				var scale = SGT_Helper.NewVector3(starfieldObserver.far / starfieldRadius) * 0.9f;
			
				// The transform is only written when the value actually changed.
				if (SGT_Helper.Approximately(starfield.transform.localScale, scale) == false)
				{
					starfield.transform.localScale = scale;
				}
			}
			
			// The shell follows the camera, so it never appears to come closer.
			if (SGT_Helper.Approximately(starfield.transform.position, starfieldObserver.transform.position) == false)
			{
				starfield.transform.position = starfieldObserver.transform.position;
			}
		}
	}
	
	public void OnEnable()
	{
		SGT_Helper.Enable(starfieldMeshRenderer);
	}

	public void OnDisable()
	{
		SGT_Helper.Disable(starfieldMeshRenderer);
	}

	public void DestroyInstance()
	{
		SGT_Helper.DestroyObject(starfieldMesh);
		SGT_Helper.DestroyObject(starfieldMaterial);
		SGT_Helper.DestroyGameObject(starfield);
	}
	
	public void ListenObserver(Camera listen)
	{
		starfieldObserver = listen;
	}
	
	public float StarfieldRadius
	{
		set
		{
			if (value != starfieldRadius)
			{
				// Negative radii become 0, and the change check compares the unclamped value.
				starfieldRadius = Mathf.Max(value, 0.0f); regenerate = true;
			}
		}
		
		get
		{
			return starfieldRadius;
		}
	}
	
	public Distribution StarfieldDistribution
	{
		set
		{
			if (value != starfieldDistribution)
			{
				starfieldDistribution = value; regenerate = true;
			}
		}
		
		get
		{
			return starfieldDistribution;
		}
	}
	
	public bool StarfieldInBackground
	{
		set
		{
			if (value != starfieldInBackground)
			{
				starfieldInBackground = value;
				
				// Background stars draw early in queue 1001, and foreground stars draw in 3000.
				// Since LateUpdate stops steering the child in the foreground case, its transform
				// is reset here.
				if (starfieldInBackground == true)
				{
					starfieldRenderQueue = 1001;
				}
				else
				{
					starfieldRenderQueue = 3000;
					starfield.transform.localScale = Vector3.one;
					starfield.transform.localPosition = Vector3.zero;
				}
				
				UpdateRenderQueue();
			}
		}
		
		get
		{
			return starfieldInBackground;
		}
	}
	
	public int StarfieldSeed
	{
		set
		{
			if (value != starfieldSeed)
			{
				starfieldSeed = value; regenerate = true;
			}
		}
		
		get
		{
			return starfieldSeed;
		}
	}
	
	public int StarfieldStarCount
	{
		set
		{
			if (value != starfieldStarCount)
			{
				// Clamped to 1..16250 so the mesh stays within the vertex limit noted in
				// Regenerate.
				starfieldStarCount = Mathf.Clamp(value, 1, 16250); regenerate = true;
			}
		}
		
		get
		{
			return starfieldStarCount;
		}
	}
	
	public int StarfieldRenderQueue
	{
		set
		{
			// Only the material depends on this, so the value is applied at once without a mesh
			// rebuild.
			starfieldRenderQueue = value;
			
			UpdateRenderQueue();
		}
		
		get
		{
			return starfieldRenderQueue;
		}
	}
	
	public Camera StarfieldObserver
	{
		set
		{
			starfieldObserver = value;
		}
		
		get
		{
			return starfieldObserver;
		}
	}
	
	public Texture2D StarTexture
	{
		set
		{
			if (value != starTexture)
			{
				// UpdateMaterial pushes the texture every frame, so no rebuild is flagged here.
				starTexture = value;
			}
		}
		
		get
		{
			return starTexture;
		}
	}
	
	public int StarTextureTilesX
	{
		set
		{
			if (value != starTextureTilesX)
			{
				starTextureTilesX = Mathf.Max(value, 1); regenerate = true;
			}
		}
		
		get
		{
			return starTextureTilesX;
		}
	}
	
	public int StarTextureTilesY
	{
		set
		{
			if (value != starTextureTilesY)
			{
				starTextureTilesY = Mathf.Max(value, 1); regenerate = true;
			}
		}
		
		get
		{
			return starTextureTilesY;
		}
	}
	
	public float StarRadiusMin
	{
		set
		{
			if (value != starRadiusMin)
			{
				starRadiusMin = Mathf.Max(value, 0.0f); regenerate = true;
			}
		}
		
		get
		{
			return starRadiusMin;
		}
	}
	
	public float StarRadiusMax
	{
		set
		{
			if (value != starRadiusMax)
			{
				starRadiusMax = Mathf.Max(value, 0.0f); regenerate = true;
			}
		}
		
		get
		{
			return starRadiusMax;
		}
	}
	
	public float StarPulseRadiusMax
	{
		set
		{
			if (value != starPulseRadiusMax)
			{
				starPulseRadiusMax = Mathf.Max(value, 0.0f); regenerate = true;
			}
		}
		
		get
		{
			return starPulseRadiusMax;
		}
	}
	
	public float StarPulseRateMax
	{
		set
		{
			if (value != starPulseRateMax)
			{
				starPulseRateMax = Mathf.Max(value, 0.0f); regenerate = true;
			}
		}
		
		get
		{
			return starPulseRateMax;
		}
	}
	
	public override Object[] UndoTargets
	{
		get
		{
			// Undo records only this component, not the generated child, mesh or material.
			return new Object[] {this};
		}
	}
}
