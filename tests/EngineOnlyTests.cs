using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The first-commit files that need only the engine, run as a scene runs them.
public class EngineOnlyTests
{
	public EngineOnlyTests()
	{
		Engine.Reset();
	}

	static Camera MainCamera(Vector3 position, float orthographicSize)
	{
		GameObject go = new GameObject("Main Camera");
		go.tag = "MainCamera";
		go.transform.position = position;
		Camera cam = go.AddComponent<Camera>();
		cam.orthographicSize = orthographicSize;
		return cam;
	}

	static void AssertNear(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " but was " + actual);
	}

	[Fact]
	public void BrightColorWalksTheRingAndReadsItBack()
	{
		Color c = BrightColor.GetColor(300);
		Assert.Equal(211, Mathf.RoundToInt(c.r * 255));
		Assert.Equal(1f, c.g);
		Assert.Equal(0f, c.b);
		Assert.Equal(Color.white, BrightColor.GetColor(1536));
		for (int v = 0; v < 1535; v++)
		{
			// At the start of each sector after the first the colour is the previous sector's end.
			int expected = v % 256 == 0 && v > 0 ? v - 1 : v;
			Assert.Equal(expected, BrightColor.GetValue(BrightColor.GetColor(v)));
		}
		// The last hue is red again.
		Assert.Equal(0, BrightColor.GetValue(BrightColor.GetColor(1535)));
		Assert.Equal(1535, BrightColor.GetValue(Color.gray));
	}

	[Fact]
	public void FixedSizedQueueDropsTheOldest()
	{
		FixedSizedQueue<float> queue = new FixedSizedQueue<float>(3);
		for (int i = 1; i <= 5; i++)
		{
			queue.Enqueue(i);
		}
		Assert.Equal(new float[] { 3, 4, 5 }, queue.ToArray());
	}

	[Fact]
	public void BillboardFacesTheCameraAfterAFrame()
	{
		Camera cam = MainCamera(new Vector3(0, 0, -10), 5);
		cam.transform.rotation = Quaternion.Euler(30, 45, 10);
		GameObject board = new GameObject("Board");
		board.transform.position = new Vector3(3, 2, 1);
		board.AddComponent<Billboard>();

		Engine.Frame();

		AssertNear(cam.transform.rotation * Vector3.forward, board.transform.rotation * Vector3.forward);
		AssertNear(cam.transform.rotation * Vector3.up, board.transform.rotation * Vector3.up);
		AssertNear(new Vector3(3, 2, 1), board.transform.position);
	}

	[Fact]
	public void DynamicQuadBuildsItsQuadAndCoversTheScreen()
	{
		Screen.SetResolution(800, 600, false);
		Camera cam = MainCamera(new Vector3(1000, 1000, -10), 300);
		GameObject go = new GameObject("Backdrop");
		DynamicQuad quad = go.AddComponent<DynamicQuad>();
		quad.fullScreen = true;
		quad.width = 5;
		quad.color = Color.red;
		quad.zOffset = -1;

		Engine.Frame();

		Mesh mesh = go.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) }, mesh.vertices);
		Assert.Equal(new[] { 0, 1, 2, 2, 3, 0 }, mesh.triangles);
		Assert.All(mesh.colors, c => Assert.Equal(Color.red, c));
		// One world unit per pixel (300 / (600/2)), with 1000 pixels of overhang.
		AssertNear(new Vector3(1800, 1600, 1), go.transform.localScale);
		// The view's bottom-left corner, at the far plane plus zOffset in front of the camera.
		AssertNear(new Vector3(1000 - 400, 1000 - 300, -10 + 1000 - 1), go.transform.position);
	}

	[Fact]
	public void FullScreenImageBuildsItsQuadForTheScreen()
	{
		Screen.SetResolution(1920, 1080, false);
		MainCamera(new Vector3(50, 60, -10), 540);
		GameObject go = new GameObject("Splash");
		go.AddComponent<MeshFilter>();
		go.AddComponent<FullScreenImage>();

		Engine.Frame();

		Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1920, 0, 0), new Vector3(1920, 1080, 0), new Vector3(0, 1080, 0) }, mesh.vertices);
		// 16:9 trims the 16:10 artwork top and bottom: v runs 0.05..0.95.
		Vector2[] uv = mesh.uv;
		Assert.Equal(0.05f, uv[0].y, 4);
		Assert.Equal(0.95f, uv[2].y, 4);
		Assert.Equal(0f, uv[0].x);
		Assert.Equal(1f, uv[2].x);
		AssertNear(new Vector3(50 - 960, 60 - 540, -9), go.transform.localPosition);
		AssertNear(Vector3.one, go.transform.localScale);

		// A wider screen pads the quad evenly on both sides.
		Screen.SetResolution(2560, 1600, false);
		Engine.Frame();
		mesh = go.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new[] { new Vector3(320, 200, 0), new Vector3(2240, 200, 0), new Vector3(2240, 1400, 0), new Vector3(320, 1400, 0) }, mesh.vertices);
	}

	[Fact]
	public void EditingOverlayLoadsAPngAndSizesAndTintsItsQuad()
	{
		Texture2D source = new Texture2D(64, 32);
		source.SetPixel(5, 7, Color.green);
		string file = Path.Combine(Path.GetTempPath(), "overlay-test-" + System.Guid.NewGuid() + ".png");
		File.WriteAllBytes(file, source.EncodeToPNG());
		try
		{
			GameObject go = new GameObject("Overlay");
			go.SetActive(false);
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshFilter>();
			EditingOverlay overlay = go.AddComponent<EditingOverlay>();
			overlay.material = new Material(Shader.Find("Unlit/Transparent"));
			go.SetActive(true);

			Assert.True(overlay.LoadUnitImage(file));
			overlay.SetAlpha(0.5f);

			Texture2D texture = (Texture2D)overlay.material.mainTexture;
			Assert.Equal(64, texture.width);
			Assert.Equal(32, texture.height);
			Assert.Equal(FilterMode.Point, texture.filterMode);
			Assert.Equal(TextureWrapMode.Clamp, texture.wrapMode);
			Assert.Equal(Color.green, texture.GetPixel(5, 7));
			Mesh mesh = go.GetComponent<MeshFilter>().mesh;
			Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(64, 0, 0), new Vector3(64, 32, 0), new Vector3(0, 32, 0) }, mesh.vertices);
			Assert.All(mesh.colors, c => Assert.Equal(new Color(1, 1, 1, 0.5f), c));
			Assert.Same(overlay.material, go.GetComponent<MeshRenderer>().sharedMaterial);

			Assert.False(overlay.LoadUnitImage(file + ".missing"));
			Assert.Contains(Engine.Log, line => line.Contains(".missing"));
		}
		finally
		{
			File.Delete(file);
		}
	}

	[Fact]
	public void CustomImageManagerSizesAndColoursItsQuad()
	{
		GameObject go = new GameObject("CustomImage");
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		go.AddComponent<MeshFilter>();
		CustomImageManager image = go.AddComponent<CustomImageManager>();
		image.material = new Material(Shader.Find("Unlit/Transparent"));
		image.materialPP = new Material(Shader.Find("Unlit/Transparent"));
		Engine.Frame();

		Mesh mesh = go.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new Vector3(24, 24, 0), mesh.bounds.size);
		image.SetSize(10, 4);
		Assert.Equal(new[] { new Vector3(-5, -2, 0), new Vector3(5, -2, 0), new Vector3(5, 2, 0), new Vector3(-5, 2, 0) }, mesh.vertices);
		Assert.Equal(new Vector3(10, 4, 0), mesh.bounds.size);

		image.SetColor(Color.yellow);
		Assert.Equal(Color.yellow, image.GetColor());
		Assert.Equal(Color.yellow, image.color);
		Assert.All(mesh.colors, c => Assert.Equal(Color.yellow, c));

		image.SetMaterial(true);
		Assert.Same(image.materialPP, renderer.sharedMaterial);
		image.SetMaterial(false);
		Assert.Same(image.material, renderer.sharedMaterial);
	}

	[Fact]
	public void MenuClearButtonSetsTheFlagForOnePass()
	{
		Screen.SetResolution(1024, 768, false);
		new GameObject("Menu").AddComponent<Menu>();
		Engine.Frame();
		Assert.False(Menu.clearCreeper);
		GUI.Control clear = GUI.Drawn.Single(c => c.kind == "Button" && c.text == "Clear");
		Assert.Equal(new Rect(590, 768 - 21, 60, 20), clear.rect);

		GUI.QueueButton("Clear");
		Engine.Frame();
		Assert.True(Menu.clearCreeper);

		Engine.Frame();
		Assert.False(Menu.clearCreeper);
	}

	class WindowHost : MonoBehaviour
	{
		public bool okPressed;

		void OnGUI()
		{
			GUIUtils.MyWindow(new Rect(100, 50, 300, 200), DrawContents, "Settings", GUI.skin.GetStyle("MyWindow"));
		}

		void DrawContents(int id)
		{
			GUILayout.Label("Inside");
			if (GUILayout.Button("OK"))
			{
				okPressed = true;
			}
		}
	}

	[Fact]
	public void GUIUtilsDrawsATitledWindowAroundItsContents()
	{
		WindowHost host = new GameObject("Window").AddComponent<WindowHost>();
		GUI.QueueButton("OK");
		Engine.Frame();

		Assert.True(host.okPressed);
		Assert.Equal(new[] { "Label Settings", "Label Inside", "Button OK" }, GUI.Drawn.Select(c => c.kind + " " + c.text).ToArray());
		Rect title = GUI.Drawn[0].rect;
		Assert.Equal(100f, title.x);
		Assert.Equal(50f, title.y);
		Assert.Equal(300f, title.width);
		foreach (GUI.Control c in GUI.Drawn.Skip(1))
		{
			Assert.True(c.rect.y >= title.yMax && c.rect.x >= 100 && c.rect.xMax <= 400, c.text + " at " + c.rect);
		}
	}
}
