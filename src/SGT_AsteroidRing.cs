using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Space Graphics Toolkit/Asteroid Ring")]
public class SGT_AsteroidRing : SGT_Monobehaviour
{
	public enum Distribution
	{
		Uniform,
		Exponential2,
		Bates2
	}

	[SerializeField]
	private string technique;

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

	[SerializeField]
	private int ringRenderQueue = 2450;

	[SerializeField]
	private GameObject ringLightSource;

	[SerializeField]
	private Texture2D asteroidTextureDay;

	[SerializeField]
	private Texture2D asteroidTextureNight;

	[SerializeField]
	private int asteroidTextureTilesX = 1;

	[SerializeField]
	private int asteroidTextureTilesY = 1;

	[SerializeField]
	private Texture2D asteroidTextureHeight;

	[SerializeField]
	private Distribution ringDistribution;

	[SerializeField]
	private int ringAsteroidCount = 1000;

	[SerializeField]
	private float asteroidRadiusMin = 1f;

	[SerializeField]
	private float asteroidRadiusMax = 3f;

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
		SGT_Helper.SetLayer(ring, base.gameObject.layer);
	}

	private void UpdateTechnique()
	{
		string text = "Variant";
		if (shadow)
		{
			text += "Shadow";
		}
		if (spin)
		{
			text += "Spin";
		}

		// The material is also rebuilt when it is missing, for example after it has been
		// destroyed. The new material picks up the current render queue.
		if (technique != text || (!(ringMaterial != null)))
		{
			SGT_Helper.DestroyObject<Material>(ringMaterial);
			technique = text;
			ringMaterial = SGT_Helper.CreateMaterial("Hidden/SGT/AsteroidRing/" + technique);
			ringMaterial.renderQueue = ringRenderQueue;
			ringMeshRenderer.sharedMaterial = ringMaterial;
		}
	}

	private void UpdateShader()
	{
		Vector3 vector = base.transform.position;
		Vector3 position = SGT_Helper.GetPosition(ringLightSource);
		float uniformScale = UniformScale;

		// The light position is handed to the shader in the ring's local space.
		Vector3 v = ring.transform.worldToLocalMatrix.MultiplyPoint(position);
		ringMaterial.SetTexture("dayTexture", asteroidTextureDay);
		ringMaterial.SetTexture("nightTexture", asteroidTextureNight);
		ringMaterial.SetTexture("bumpTexture", asteroidTextureHeight);
		ringMaterial.SetVector("starPositionRaw", SGT_Helper.NewVector4(v, 1f));
		ringMaterial.SetVector("centrePosition", vector);
		ringMaterial.SetFloat("ringHeight", ringHeight);
		if (shadow)
		{
			float num = 0f;
			float num2 = 0f;
			if (shadowUmbraRadius > 0f)
			{
				// The ratio is the umbra's share of the full shadow radius. With umbra 10 and
				// width 10 the ratio is 0.5 and the scale 2, which maps the penumbra band onto
				// 0..1. If the width is zero, the ratio is 1 and the scale is infinite.
				num = shadowUmbraRadius / ShadowPenumbraRadius;
				num2 = 1f / (1f - num);
			}

			// The matrix moves points to the body centre, points the light direction along +Z and
			// divides by the penumbra radius. A shadow edge therefore lands at a length of 1.
			if (ShadowPenumbraRadius > 0f)
			{
				Vector3 from = (vector - position).normalized;
				Quaternion rotation = Quaternion.FromToRotation(from, Vector3.forward);
				Vector3 s = SGT_Helper.NewVector3(1f / (ShadowPenumbraRadius * uniformScale));
				Matrix4x4 lhs = SGT_MatrixHelper.Translation(-vector);
				Matrix4x4 rhs = SGT_MatrixHelper.Rotation(rotation);
				Matrix4x4 rhs2 = SGT_MatrixHelper.Scaling(s);
				Matrix4x4 value = rhs2 * rhs * lhs;
				ringMaterial.SetMatrix("shadowMatrix", value);
			}
			ringMaterial.SetColor("umbraColour", shadowUmbraColour);
			ringMaterial.SetColor("penumbraColour", shadowPenumbraColour);
			ringMaterial.SetFloat("shadowRatio", num);
			ringMaterial.SetFloat("shadowScale", num2);
		}
		if (spin)
		{
			ringMaterial.SetFloat("spinRateMax", spinRateMax);
		}
	}

	private void Generate()
	{
		// The seed makes every regeneration produce the same layout. EndRandomSeed must run after
		// all Random calls so the global random state is restored.
		SGT_Helper.BeginRandomSeed(ringSeed);
		// Each asteroid is one quad: four vertices and two triangles (six indices). Unity's 16-bit
		// index limit caps vertices at 65535, so RingAsteroidCount clamps the count to 16250
		// (65000 vertices).
		int[] array = new int[ringAsteroidCount * 6];
		Vector3[] array2 = new Vector3[ringAsteroidCount * 4];
		Vector3[] array3 = new Vector3[ringAsteroidCount * 4];
		Color[] array4 = new Color[ringAsteroidCount * 4];
		Vector2[] array5 = new Vector2[ringAsteroidCount * 4];
		Vector2[] array6 = new Vector2[ringAsteroidCount * 4];
		// Bounds are set by hand because every vertex sits at the packed orbit value, not its
		// world position. Width covers the outer edge plus the largest asteroid; with defaults (30
		// + 30 + 3) * 2 = 126.
		float num = (ringRadius + ringWidth + asteroidRadiusMax) * 2f;
		Bounds bounds = new Bounds(Vector3.zero, new Vector3(num, asteroidRadiusMax * 2f, num));
		Vector2 v = new Vector2(1f / (float)asteroidTextureTilesX, 1f / (float)asteroidTextureTilesY);
		float num2 = ringRadius + ringWidth;
		for (int i = 0; i < ringAsteroidCount; i++)
		{
			int num3 = i * 6;
			int num4 = i * 4;
			array[num3] = num4;
			array[num3 + 1] = num4 + 1;
			array[num3 + 2] = num4 + 2;
			array[num3 + 3] = num4 + 3;
			array[num3 + 4] = num4 + 2;
			array[num3 + 5] = num4 + 1;
			float num5 = Random.Range(asteroidRadiusMin, asteroidRadiusMax);
			float num6 = num5 / SGT_Helper.InscribedBox;
			// Random.Range with ints excludes the maximum, so the tile indices fall in 0..tiles-1.
			// With 2 x 2 tiles, v is (0.5, 0.5) and a tile's UVs span [0, 0.5] or [0.5, 1].
			float f = (float)Random.Range(0, asteroidTextureTilesX);
			float f2 = (float)Random.Range(0, asteroidTextureTilesY);
			Vector2 vector = new Vector2(v.x * f, v.y * f2);
			Vector2 vector2 = v + vector;
			float angle = Random.Range(-(float)Mathf.PI, (float)Mathf.PI);
			Vector2 vector3 = SGT_Helper.Rotate(Vector2.right * SGT_Helper.InscribedBox, angle);
			Vector2 vector4 = SGT_Helper.Rotate(Vector2.up * SGT_Helper.InscribedBox, angle);
			float num7 = Random.Range(-(float)Mathf.PI, (float)Mathf.PI);
			// This value is 0 at the inner edge and 1 at the outer edge, so Exponential2 gathers
			// asteroids toward the inner edge, and Bates2 gathers them toward the middle.
			float value = GenerateDistance01();
			float num8 = SGT_Helper.Remap(0f, 1f, value, ringRadius, num2);
			// The result is clamped between the inner and outer rates, whichever is the smaller, so
			// deviation cannot push a rate outside that range.
			float z = SGT_Helper.Clamp(Mathf.Lerp(orbitRateInner, orbitRateOuter, value) + Random.Range(-orbitRateDeviation, orbitRateDeviation), Mathf.Min(orbitRateInner, orbitRateOuter), Mathf.Max(orbitRateInner, orbitRateOuter));
			float r = Random.value;
			float g = Random.value;
			// The vertex position is packed data for the shader: x is a start angle in radians, y
			// the orbit distance and z the orbit rate.
			Vector3 vector5 = new Vector3(num7, num8, z);
			// Red and green are per-asteroid random values that the shader reads. Blue is left at
			// zero.
			Color color = new Color(r, g, 0f);
			// uv2 carries the asteroid radius, plus that radius divided by InscribedBox.
			Vector2 vector6 = new Vector2(num5, num6);
			array2[num4] = vector5;
			array2[num4 + 1] = vector5;
			array2[num4 + 2] = vector5;
			array2[num4 + 3] = vector5;
			array4[num4] = color;
			array4[num4 + 1] = color;
			array4[num4 + 2] = color;
			array4[num4 + 3] = color;
			// Normals hold the quad's corner offsets, already rotated by a random angle, so the
			// shader can expand each corner around the packed centre.
			array3[num4] = SGT_Helper.NewVector3(-vector3 + vector4, 0f);
			array3[num4 + 1] = SGT_Helper.NewVector3(vector3 + vector4, 0f);
			array3[num4 + 2] = SGT_Helper.NewVector3(-vector3 - vector4, 0f);
			array3[num4 + 3] = SGT_Helper.NewVector3(vector3 - vector4, 0f);
			array5[num4] = new Vector2(vector.x, vector2.y);
			array5[num4 + 1] = new Vector2(vector2.x, vector2.y);
			array5[num4 + 2] = new Vector2(vector.x, vector.y);
			array5[num4 + 3] = new Vector2(vector2.x, vector.y);
			array6[num4] = vector6;
			array6[num4 + 1] = vector6;
			array6[num4 + 2] = vector6;
			array6[num4 + 3] = vector6;
		}
		SGT_Helper.DestroyObject<Mesh>(ringMesh);
		ringMesh = new Mesh();
		ringMesh.vertices = array2;
		ringMesh.triangles = array;
		ringMesh.normals = array3;
		ringMesh.colors = array4;
		ringMesh.uv = array5;
		ringMesh.uv2 = array6;
		ringMesh.bounds = bounds;
		ringMeshFilter.sharedMesh = ringMesh;
		SGT_Helper.EndRandomSeed();
	}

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
    public void AwakeOriginal()
    {
		ring = SGT_Helper.CreateGameObject("Ring", base.gameObject);
		ringMeshFilter = ring.AddComponent<MeshFilter>();
		ringMeshRenderer = ring.AddComponent<MeshRenderer>();
    }
    /// <summary>
    /// A copied component would otherwise share its mesh and material with the source, so it takes
    /// its own copies and reassigns them.
    /// </summary>
    public void AwakeDuplicate()
    {
		ringMesh = SGT_Helper.CreateMesh(ringMesh);
		ringMaterial = SGT_Helper.CreateMaterial(ringMaterial);
		ringMeshFilter.sharedMesh = ringMesh;
		ringMeshRenderer.sharedMaterial = ringMaterial;
    }

	public void AwakeAgain()
	{
		SGT_Helper.SetRenderQueue(ringMaterial, ringRenderQueue);
	}

	public void Start()
	{
		SGT_LayerBroadcaster.FindAndSet(base.gameObject);
		ringLightSource = SGT_LightSourceBroadcaster.Find(base.gameObject, ringLightSource);
	}
	public void OnEnable()
	{
		SGT_Helper.Enable(ringMeshRenderer);
	}
	public void OnDisable()
	{
		SGT_Helper.Disable(ringMeshRenderer);
	}

	public void Update()
	{
		if (Application.isEditor)
		{
			SGT_Helper.HideWireframe(ringMeshRenderer);
			SGT_Helper.HideGameObject(ring);
		}
		// The mesh is regenerated only when it is flagged or missing. Property setters that affect
		// the layout set this flag.
		if (regenerate || ringMesh == null)
		{
			regenerate = false;
			Generate();
		}
		UpdateLayer();
		UpdateTechnique();
		UpdateShader();
	}

	public void DestroyInstance()
	{
		SGT_Helper.DestroyObject<GameObject>(ring);
		SGT_Helper.DestroyObject<Mesh>(ringMesh);
		SGT_Helper.DestroyObject<Material>(ringMaterial);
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
	public float RingHeight
	{

		get
		{
			return ringHeight;
		}
		set
		{
			// Unlike the other ring settings, height only feeds the shader, so it does not trigger
			// a regeneration.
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
				// Changing the queue here updates the existing material directly. A rebuilt
				// material picks the queue up in UpdateTechnique.
				SGT_Helper.SetRenderQueue(ringMaterial, ringRenderQueue);
			}
		}
	}

    public override Object[] UndoTargets
    {
        get
        {
            // The mesh filter is included because regeneration replaces its shared mesh.
            return new Object[] { this, ringMeshFilter };
        }
    }
}
