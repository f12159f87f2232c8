/*
 * Builds and maintains a ring of asteroid quads whose vertices store per-asteroid orbit parameters
 * rather than real positions, for the ring material's shader to read. Update rebuilds the mesh
 * when the regenerate flag is set or the mesh is missing, then rebuilds the material when the
 * shader variant changes, and then pushes light, texture, shadow and spin values to it every
 * frame. The setters that change geometry set the regenerate flag, and the values used only by the
 * shader are read fresh on each frame. Generate seeds Unity's random generator from ringSeed, so
 * the same settings give the same ring. Update needs the ring child, filter and renderer that
 * AwakeOriginal creates.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Space Graphics Toolkit/Asteroid Ring")]
public class SGT_AsteroidRing : SGT_Monobehaviour
{
	/// <summary>
	/// Chooses how GenerateDistance01 spreads asteroids across the ring width: Uniform is flat,
	/// Exponential2 squares a uniform value to crowd the inner edge, and Bates2 averages two values
	/// to peak in the middle.
	/// </summary>
	public enum Distribution
	{
		Uniform,
		Exponential2,
		Bates2
	}

	/// <summary>
	/// Name of the shader variant the current material was built from; UpdateTechnique compares
	/// against it to decide whether to rebuild.
	/// </summary>
	[SerializeField]
	private string technique;

	/// <summary>
	/// Set by geometry setters and cleared by Update just before it calls Generate.
	/// </summary>
	[SerializeField]
	private bool regenerate = true;

	[SerializeField]
	protected GameObject ring;

	[SerializeField]
	protected MeshFilter ringMeshFilter;

	[SerializeField]
	protected MeshRenderer ringMeshRenderer;

	[SerializeField]
	protected Material ringMaterial;

	[SerializeField]
	private Mesh ringMesh;

	[SerializeField]
	private int ringSeed;

	[SerializeField]
	private float ringRadius = 30f;

	[SerializeField]
	private float ringWidth = 30f;

	[SerializeField]
	private float ringHeight = 5f;

	/// <summary>
	/// Applied when the material is created, in AwakeAgain and by the RingRenderQueue setter.
	/// </summary>
	[SerializeField]
	private int ringRenderQueue = 2450;

	[SerializeField]
	private GameObject ringLightSource;

	[SerializeField]
	private Texture2D asteroidTextureDay;

	[SerializeField]
	private Texture2D asteroidTextureNight;

	/// <summary>
	/// Atlas grid size; the setters keep it at 1 or more because Generate divides by it.
	/// </summary>
	[SerializeField]
	private int asteroidTextureTilesX = 1;

	[SerializeField]
	private int asteroidTextureTilesY = 1;

	[SerializeField]
	private Texture2D asteroidTextureHeight;

	[SerializeField]
	private Distribution ringDistribution;

	/// <summary>
	/// The setter clamps this to 16250, so the mesh holds at most 65000 vertices, under the 65535
	/// limit of a 16-bit index mesh.
	/// </summary>
	[SerializeField]
	private int ringAsteroidCount = 1000;

	[SerializeField]
	private float asteroidRadiusMin = 1f;

	[SerializeField]
	private float asteroidRadiusMax = 3f;

	/// <summary>
	/// The inner and outer rates are blended by each asteroid's 0..1 distance across the ring.
	/// </summary>
	[SerializeField]
	private float orbitRateInner = 0.2f;

	[SerializeField]
	private float orbitRateOuter = 0.1f;

	[SerializeField]
	private float orbitRateDeviation;

	[SerializeField]
	private bool shadow;

	[SerializeField]
	private float shadowUmbraRadius = 10f;

	[SerializeField]
	private float shadowPenumbraWidth = 10f;

	[SerializeField]
	private Color shadowUmbraColour;

	[SerializeField]
	private Color shadowPenumbraColour;

	[SerializeField]
	private bool spin;

	[SerializeField]
	private float spinRateMax;

	private void UpdateLayer()
	{
		SGT_Helper.SetLayer(ring, gameObject.layer);
	}

	/// <summary>
	/// Builds a name such as "VariantShadowSpin" from the flags, and replaces the material only
	/// when that name changes or the material is missing.
	/// </summary>
	private void UpdateTechnique()
	{
		string newTechnique = "Variant";
		if (shadow)
		{
			newTechnique += "Shadow";
		}
		if (spin)
		{
			newTechnique += "Spin";
		}

		if (technique != newTechnique || ringMaterial == null)
		{
			// The old material is destroyed before the new one is made, so toggling a flag does
			// not leak materials.
			SGT_Helper.DestroyObject(ringMaterial);
			technique = newTechnique;
			ringMaterial = SGT_Helper.CreateMaterial("Hidden/SGT/AsteroidRing/" + technique);
			ringMaterial.renderQueue = ringRenderQueue;
			ringMeshRenderer.sharedMaterial = ringMaterial;
		}
	}

	private void UpdateShader()
	{
		Vector3 centre = transform.position;
		// The light position is moved into the ring's local space so that it matches the local
		// vertex data.
		Vector3 lightPosition = SGT_Helper.GetPosition(ringLightSource);
		float uniformScale = UniformScale;

		Vector3 localLightPosition = ring.transform.worldToLocalMatrix.MultiplyPoint(lightPosition);
		ringMaterial.SetTexture("dayTexture", asteroidTextureDay);
		ringMaterial.SetTexture("nightTexture", asteroidTextureNight);
		ringMaterial.SetTexture("bumpTexture", asteroidTextureHeight);
		ringMaterial.SetVector("starPositionRaw", SGT_Helper.NewVector4(localLightPosition, 1f));
		ringMaterial.SetVector("centrePosition", centre);
		ringMaterial.SetFloat("ringHeight", ringHeight);
		if (shadow)
		{
			float shadowRatio = 0f;
			float shadowScale = 0f;
			// With umbra 10 and width 10 the penumbra radius is 20, so shadowRatio is 0.5 and
			// shadowScale is 2; with umbra 0, both stay 0.
			if (shadowUmbraRadius > 0f)
			{
				shadowRatio = shadowUmbraRadius / ShadowPenumbraRadius;
				shadowScale = 1f / (1f - shadowRatio);
			}

			// This guards the 1 / (radius * scale) division below; the radius is 0 only when the
			// umbra and the width are both 0.
			if (ShadowPenumbraRadius > 0f)
			{
				Vector3 from = (centre - lightPosition).normalized;
				Quaternion rotation = Quaternion.FromToRotation(from, Vector3.forward);
				Vector3 scale = SGT_Helper.NewVector3(1f / (ShadowPenumbraRadius * uniformScale));
				Matrix4x4 translation = SGT_MatrixHelper.Translation(-centre);
				Matrix4x4 rotationMatrix = SGT_MatrixHelper.Rotation(rotation);
				Matrix4x4 scaling = SGT_MatrixHelper.Scaling(scale);
				// Applied right to left: move the centre to the origin, turn the direction away
				// from the light onto +Z, then scale so that the penumbra edge lies at distance 1.
				Matrix4x4 shadowMatrix = scaling * rotationMatrix * translation;
				ringMaterial.SetMatrix("shadowMatrix", shadowMatrix);
			}
			ringMaterial.SetColor("umbraColour", shadowUmbraColour);
			ringMaterial.SetColor("penumbraColour", shadowPenumbraColour);
			ringMaterial.SetFloat("shadowRatio", shadowRatio);
			ringMaterial.SetFloat("shadowScale", shadowScale);
		}
		if (spin)
		{
			ringMaterial.SetFloat("spinRateMax", spinRateMax);
		}
	}

	private void Generate()
	{
		// Paired with EndRandomSeed at the end, so every Random call in between depends only on
		// ringSeed and the settings.
		SGT_Helper.BeginRandomSeed(ringSeed);
		// Each asteroid is one quad: 4 vertices and 6 indices.
		int[] triangles = new int[ringAsteroidCount * 6];
		Vector3[] positions = new Vector3[ringAsteroidCount * 4];
		Vector3[] normals = new Vector3[ringAsteroidCount * 4];
		Color[] colors = new Color[ringAsteroidCount * 4];
		Vector2[] uvs = new Vector2[ringAsteroidCount * 4];
		Vector2[] uv2s = new Vector2[ringAsteroidCount * 4];
		// Bounds are set explicitly because the vertex positions hold orbit data; they cover the
		// outer radius plus the largest asteroid.
		float boundsSize = (ringRadius + ringWidth + asteroidRadiusMax) * 2f;
		Bounds bounds = new Bounds(Vector3.zero, new Vector3(boundsSize, asteroidRadiusMax * 2f, boundsSize));
		Vector2 tileSize = new Vector2(1f / asteroidTextureTilesX, 1f / asteroidTextureTilesY);
		float outerRadius = ringRadius + ringWidth;
		for (int i = 0; i < ringAsteroidCount; i++)
		{
			int triangleIndex = i * 6;
			int vertexIndex = i * 4;
			// Triangles (0,1,2) and (3,2,1) share the 1–2 edge to form the quad.
			triangles[triangleIndex] = vertexIndex;
			triangles[triangleIndex + 1] = vertexIndex + 1;
			triangles[triangleIndex + 2] = vertexIndex + 2;
			triangles[triangleIndex + 3] = vertexIndex + 3;
			triangles[triangleIndex + 4] = vertexIndex + 2;
			triangles[triangleIndex + 5] = vertexIndex + 1;
			float radius = Random.Range(asteroidRadiusMin, asteroidRadiusMax);
			float inscribedRadius = radius / SGT_Helper.InscribedBox;
			// Random.Range with ints excludes the maximum, so the tile indices fall in 0..tiles-1.
			// With 2 x 2 tiles, tileSize is (0.5, 0.5) and a tile's UVs span [0, 0.5] or [0.5, 1].
			float tileX = Random.Range(0, asteroidTextureTilesX);
			float tileY = Random.Range(0, asteroidTextureTilesY);
			Vector2 uvMin = new Vector2(tileSize.x * tileX, tileSize.y * tileY);
			Vector2 uvMax = tileSize + uvMin;
			float angle = Random.Range(-Mathf.PI, Mathf.PI);
			// Random in-plane rotation of the quad; the corner offsets built from these go into
			// the normals.
			Vector2 right = SGT_Helper.Rotate(Vector2.right * SGT_Helper.InscribedBox, angle);
			Vector2 up = SGT_Helper.Rotate(Vector2.up * SGT_Helper.InscribedBox, angle);
			float startAngle = Random.Range(-Mathf.PI, Mathf.PI);
			// A distance01 of 0 gives the inner edge ringRadius, and 1 gives outerRadius.
			float distance01 = GenerateDistance01();
			float orbitDistance = SGT_Helper.Remap(0f, 1f, distance01, ringRadius, outerRadius);
			// The result is clamped between the inner and outer rates, whichever is the smaller, so
			// deviation cannot push a rate outside that range.
			float orbitRate = SGT_Helper.Clamp(Mathf.Lerp(orbitRateInner, orbitRateOuter, distance01) + Random.Range(-orbitRateDeviation, orbitRateDeviation), Mathf.Min(orbitRateInner, orbitRateOuter), Mathf.Max(orbitRateInner, orbitRateOuter));
			float r = Random.value;
			float g = Random.value;
			// x is the start angle, y is the orbit distance and z is the orbit rate; all four
			// corners share it.
			Vector3 packedPosition = new Vector3(startAngle, orbitDistance, orbitRate);
			Color color = new Color(r, g, 0f);
			Vector2 radiusUv = new Vector2(radius, inscribedRadius);
			positions[vertexIndex] = packedPosition;
			positions[vertexIndex + 1] = packedPosition;
			positions[vertexIndex + 2] = packedPosition;
			positions[vertexIndex + 3] = packedPosition;
			colors[vertexIndex] = color;
			colors[vertexIndex + 1] = color;
			colors[vertexIndex + 2] = color;
			colors[vertexIndex + 3] = color;
			// The corner offsets lie in xy with z at 0, and they differ only in the signs of right
			// and up.
			normals[vertexIndex] = SGT_Helper.NewVector3(-right + up, 0f);
			normals[vertexIndex + 1] = SGT_Helper.NewVector3(right + up, 0f);
			normals[vertexIndex + 2] = SGT_Helper.NewVector3(-right - up, 0f);
			normals[vertexIndex + 3] = SGT_Helper.NewVector3(right - up, 0f);
			uvs[vertexIndex] = new Vector2(uvMin.x, uvMax.y);
			uvs[vertexIndex + 1] = new Vector2(uvMax.x, uvMax.y);
			uvs[vertexIndex + 2] = new Vector2(uvMin.x, uvMin.y);
			uvs[vertexIndex + 3] = new Vector2(uvMax.x, uvMin.y);
			// uv2 carries the asteroid radius and its inscribed radius to every corner.
			uv2s[vertexIndex] = radiusUv;
			uv2s[vertexIndex + 1] = radiusUv;
			uv2s[vertexIndex + 2] = radiusUv;
			uv2s[vertexIndex + 3] = radiusUv;
		}
		// The previous mesh is destroyed before the new one is assigned, so regenerating does not
		// leak meshes.
		SGT_Helper.DestroyObject(ringMesh);
		ringMesh = new Mesh();
		ringMesh.vertices = positions;
		ringMesh.triangles = triangles;
		ringMesh.normals = normals;
		ringMesh.colors = colors;
		ringMesh.uv = uvs;
		ringMesh.uv2 = uv2s;
		ringMesh.bounds = bounds;
		ringMeshFilter.sharedMesh = ringMesh;
		SGT_Helper.EndRandomSeed();
	}

	/// <summary>
	/// Returns a value in 0..1; for example, with Exponential2 a draw of 0.5 becomes 0.25.
	/// </summary>
	private float GenerateDistance01()
	{
		float result = 0f;
		switch (ringDistribution)
		{
			case Distribution.Uniform:
				result = Random.value;
				break;
			case Distribution.Exponential2:
				result = Mathf.Pow(Random.value, 2f);
				break;
			case Distribution.Bates2:
				result = (Random.value + Random.value) * 0.5f;
				break;
			default:
				return result;
		}
		return result;
	}
    /// <summary>
    /// Creates the child object, filter and renderer that Generate, UpdateTechnique and
    /// UpdateShader write into.
    /// </summary>
    public void AwakeOriginal()
    {
		ring = SGT_Helper.CreateGameObject("Ring", gameObject);
		ringMeshFilter = ring.AddComponent<MeshFilter>();
		ringMeshRenderer = ring.AddComponent<MeshRenderer>();
    }
    /// <summary>
    /// Gives a copied component its own mesh and material, so that destroying one copy does not
    /// destroy the other's.
    /// </summary>
    public void AwakeDuplicate()
    {
		ringMesh = SGT_Helper.CreateMesh(ringMesh);
		ringMaterial = SGT_Helper.CreateMaterial(ringMaterial);
		ringMeshFilter.sharedMesh = ringMesh;
		ringMeshRenderer.sharedMaterial = ringMaterial;
    }

	/// <summary>
	/// Reapplies the serialized render queue to the existing material.
	/// </summary>
	public void AwakeAgain()
	{
		SGT_Helper.SetRenderQueue(ringMaterial, ringRenderQueue);
	}

	public void Start()
	{
		SGT_LayerBroadcaster.FindAndSet(gameObject);
		// Keeps the current light source if the broadcaster search finds nothing else.
		ringLightSource = SGT_LightSourceBroadcaster.Find(gameObject, ringLightSource);
	}
	public void OnEnable()
	{
		SGT_Helper.Enable(ringMeshRenderer);
	}
	public void OnDisable()
	{
		SGT_Helper.Disable(ringMeshRenderer);
	}

	/// <summary>
	/// The order matters: UpdateTechnique ensures that ringMaterial exists before UpdateShader
	/// writes to it.
	/// </summary>
	public void Update()
	{
		if (Application.isEditor)
		{
			SGT_Helper.HideWireframe(ringMeshRenderer);
			SGT_Helper.HideGameObject(ring);
		}
		if (regenerate || ringMesh == null)
		{
			regenerate = false;
			Generate();
		}
		UpdateLayer();
		UpdateTechnique();
		UpdateShader();
	}

	/// <summary>
	/// Destroys the child object together with the mesh and material this component created.
	/// </summary>
	public void DestroyInstance()
	{
		SGT_Helper.DestroyObject(ring);
		SGT_Helper.DestroyObject(ringMesh);
		SGT_Helper.DestroyObject(ringMaterial);
	}

	public void ListenLightSource(GameObject listen)
	{
		ringLightSource = listen;
	}

	public Texture2D AsteroidTextureDay
	{
		get
		{
			return asteroidTextureDay;
		}
		set
		{
			asteroidTextureDay = value;
		}
	}
	public Texture2D AsteroidTextureNight
	{
		get
		{
			return asteroidTextureNight;
		}
		set
		{
			asteroidTextureNight = value;
		}
	}
	public int AsteroidTextureTilesX
	{
		get
		{
			return asteroidTextureTilesX;
		}
		set
		{
			if (value != asteroidTextureTilesX)
			{
				asteroidTextureTilesX = Mathf.Max(value, 1);
				regenerate = true;
			}
		}
	}
	public int AsteroidTextureTilesY
	{
		get
		{
			return asteroidTextureTilesY;
		}
		set
		{
			if (value != asteroidTextureTilesY)
			{
				asteroidTextureTilesY = Mathf.Max(value, 1);
				regenerate = true;
			}
		}
	}
	public Texture2D AsteroidTextureHeight
	{
		get
		{
			return asteroidTextureHeight;
		}
		set
		{
			asteroidTextureHeight = value;
		}
	}
	public float RingRadius
	{
		get
		{
			return ringRadius;
		}
		set
		{
			if (value != ringRadius)
			{
				ringRadius = Mathf.Max(value, 0f);
				regenerate = true;
			}
		}
	}
	public float RingWidth
	{
		get
		{
			return ringWidth;
		}
		set
		{
			if (value != ringWidth)
			{
				ringWidth = Mathf.Max(value, 0f);
				regenerate = true;
			}
		}
	}
	/// <summary>
	/// No regenerate here, because ringHeight is sent to the shader on every frame.
	/// </summary>
	public float RingHeight
	{

		get
		{
			return ringHeight;
		}
		set
		{
			if (value != ringHeight)
			{
				ringHeight = Mathf.Max(value, 0f);
			}
		}
	}
	public GameObject RingLightSource
	{
		get
		{
			return ringLightSource;
		}
		set
		{
			ringLightSource = value;
		}
	}
	public bool Spin
	{
		get
		{
			return spin;
		}
		set
		{
			spin = value;
		}
	}
	public float SpinRateMax
	{
		get
		{
			return spinRateMax;
		}
		set
		{
			spinRateMax = value;
		}
	}
	public bool Shadow
	{
		get
		{
			return shadow;
		}
		set
		{
			shadow = value;
		}
	}
	/// <summary>
	/// The shadow setters do not regenerate, because UpdateShader reads them on every frame.
	/// </summary>
	public float ShadowUmbraRadius
	{
		get
		{
			return shadowUmbraRadius;
		}
		set
		{
			shadowUmbraRadius = Mathf.Max(value, 0f);
		}
	}
	public float ShadowPenumbraWidth
	{
		get
		{
			return shadowPenumbraWidth;
		}
		set
		{
			shadowPenumbraWidth = Mathf.Max(value, 0f);
		}
	}
	public Color ShadowUmbraColour
	{
		get
		{
			return shadowUmbraColour;
		}
		set
		{
			shadowUmbraColour = value;
		}
	}
	public Color ShadowPenumbraColour
	{
		get
		{
			return shadowPenumbraColour;
		}
		set
		{
			shadowPenumbraColour = value;
		}
	}
    /// <summary>
    /// The outer edge of the shadow: the umbra radius plus the penumbra width.
    /// </summary>
    public float ShadowPenumbraRadius
    {
        get
        {
            return shadowUmbraRadius + shadowPenumbraWidth;
        }
    }
	public Distribution RingDistribution
	{
		get
		{
			return ringDistribution;
		}
		set
		{
			if (value != ringDistribution)
			{
				ringDistribution = value;
				regenerate = true;
			}
		}
	}
	public int RingAsteroidCount
	{
		get
		{
			return ringAsteroidCount;
		}
		set
		{
			if (value != ringAsteroidCount)
			{
				ringAsteroidCount = Mathf.Clamp(value, 0, 16250);
				regenerate = true;
			}
		}
	}
	public float AsteroidRadiusMin
	{
		get
		{
			return asteroidRadiusMin;
		}
		set
		{
			if (value != asteroidRadiusMin)
			{
				asteroidRadiusMin = Mathf.Max(value, 0f);
				regenerate = true;
			}
		}
	}
	public float AsteroidRadiusMax
	{
		get
		{
			return asteroidRadiusMax;
		}
		set
		{
			if (value != asteroidRadiusMax)
			{
				asteroidRadiusMax = Mathf.Max(value, 0f);
				regenerate = true;
			}
		}
	}
	public float OrbitRateInner
	{
		get
		{
			return orbitRateInner;
		}
		set
		{
			if (value != orbitRateInner)
			{
				orbitRateInner = value;
				regenerate = true;
			}
		}
	}
	public float OrbitRateOuter
	{
		get
		{
			return orbitRateOuter;
		}
		set
		{
			if (value != orbitRateOuter)
			{
				orbitRateOuter = value;
				regenerate = true;
			}
		}
	}
	public float OrbitRateDeviation
	{
		get
		{
			return orbitRateDeviation;
		}
		set
		{
			if (value != orbitRateDeviation)
			{
				orbitRateDeviation = Mathf.Max(value, 0f);
				regenerate = true;
			}
		}
	}
	public int RingSeed
	{
        get
        {
            return ringSeed;
        }
        set
        {
            if (value != ringSeed)
            {
                ringSeed = value;
                regenerate = true;
            }
        }
	}
	/// <summary>
	/// Applies the new queue to the existing material at once instead of waiting for a rebuild.
	/// </summary>
	public int RingRenderQueue
	{
		get
		{
			return ringRenderQueue;
		}
		set
		{
			if (value != ringRenderQueue)
			{
				ringRenderQueue = value;
				SGT_Helper.SetRenderQueue(ringMaterial, ringRenderQueue);
			}
		}
	}

    /// <summary>
    /// ringMeshFilter is included because Generate replaces its mesh.
    /// </summary>
    public override Object[] UndoTargets
    {
        get
        {
            return new Object[] { this, ringMeshFilter };
        }
    }
}
