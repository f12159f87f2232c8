using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 3: the game's scripts that run on the third-party stand-ins (SGT, EZ GUI, NGUI, audio), and the Prelude, Epilogue and DemoScreen scenes.
public class Issue3Tests : IDisposable
{
	private readonly string gameRoot;

	public Issue3Tests()
	{
		Engine.Reset();
		gameRoot = Engine.Root;
		EffectManager.CleanUp();
	}

	public void Dispose()
	{
		Engine.Root = gameRoot;
		Engine.Reset();
	}

	// The layouts of these tests live in tests/Issue3Data (Scenes/ and Resources/), found above the test's folder.
	private static void UseTestData()
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, Path.Combine("tests", "Issue3Data"))))
		{
			dir = Path.GetDirectoryName(dir);
		}
		Engine.Root = Path.Combine(dir, Path.Combine("tests", "Issue3Data"));
	}

	private static T Find<T>(string path) where T : Component
	{
		return GameObject.Find(path).GetComponent<T>();
	}

	private static Mesh ChildMesh(string parent, string child)
	{
		return GameObject.Find(parent).transform.Find(child).GetComponent<MeshFilter>().sharedMesh;
	}

	[Fact]
	public void StarfieldMeshFollowsItsSettingsAndSeed()
	{
		UseTestData();
		Engine.LoadScene("Space");
		Engine.Frame();

		Mesh a = ChildMesh("Starfield A", "Starfield");
		Mesh b = ChildMesh("Starfield B", "Starfield");
		// 200 stars, one quad each, every corner on the sphere of radius 50 with a star radius of 1..3.
		Assert.Equal(800, a.vertices.Length);
		Assert.Equal(1200, a.triangles.Length);
		Assert.All(a.vertices, v => Assert.InRange(v.magnitude, 49.99f, 50.01f));
		Assert.All(a.uv2, p => Assert.InRange(p.x, 1f, 3f));
		Assert.Equal(a.vertices, b.vertices);
		Assert.Equal(a.uv2, b.uv2);
	}

	[Fact]
	public void AsteroidRingMeshFollowsItsSettingsAndSeed()
	{
		UseTestData();
		Engine.LoadScene("Space");
		Engine.Frame();

		Mesh a = ChildMesh("Ring A", "Ring");
		Mesh b = ChildMesh("Ring B", "Ring");
		Assert.Equal(1200, a.vertices.Length);
		Assert.Equal(1800, a.triangles.Length);
		// Each vertex packs angle, orbit distance (radius 30, width 30) and orbit rate, which stays
		// between the outer 0.1 and inner 0.2 rates even with a deviation of 0.5.
		Assert.All(a.vertices, v =>
		{
			Assert.InRange(v.x, -Mathf.PI, Mathf.PI);
			Assert.InRange(v.y, 30f, 60f);
			Assert.InRange(v.z, 0.1f, 0.2f);
		});
		Assert.Contains(a.vertices, v => v.z == 0.1f);
		Assert.Contains(a.vertices, v => v.z == 0.2f);
		Assert.All(a.uv2, p => Assert.InRange(p.x, 1f, 3f));
		Assert.Equal(a.vertices, b.vertices);
	}

	[Fact]
	public void BackgroundCameraFollowsTheMainCameraAtItsScale()
	{
		UseTestData();
		Engine.LoadScene("Space");
		Transform main = GameObject.Find("Main Camera").transform;
		Transform background = GameObject.Find("Background Camera").transform;

		main.position = new Vector3(10f, 20f, -10f);
		main.rotation = Quaternion.Euler(0f, 30f, 0f);
		Engine.Frame();

		Assert.Equal(new Vector3(5f, 10f, -5f), background.position);
		Assert.Equal(main.rotation.y, background.rotation.y, 4);
		Assert.Equal(main.rotation.w, background.rotation.w, 4);
	}

	[Fact]
	public void PooledEffectGrowsOverItsZoomInTimeAndReturnsToThePool()
	{
		UseTestData();
		EffectManager effect = EffectManager.GetEffect("TestEffect", new Vector3(1f, 2f, 0f), new Vector3(4f, 4f, 1f), 1f / 30f, 30);
		Engine.Frame();
		Assert.Equal(Vector3.zero, new Vector3(effect.transform.localScale.x, effect.transform.localScale.y, 0f));

		for (int i = 0; i < 16; i++)
		{
			EffectManager.EffectsUpdate();
		}
		Assert.Equal(new Vector3(2f, 2f, 1f), effect.transform.localScale);
		for (int i = 0; i < 15; i++)
		{
			EffectManager.EffectsUpdate();
		}
		Assert.Equal(new Vector3(4f, 4f, 1f), effect.transform.localScale);
		Assert.Single(EffectManager.effectPool.GetActiveManagers());

		// The 40-frame animation ends on the 40th tick: the effect hides and goes back to the pool.
		for (int i = 0; i < 9; i++)
		{
			EffectManager.EffectsUpdate();
		}
		Assert.False(effect.GetComponent<Renderer>().enabled);
		Assert.Empty(EffectManager.effectPool.GetActiveManagers());

		EffectManager again = EffectManager.GetEffect("TestEffect", Vector3.zero, Vector3.one, 1f / 30f);
		Assert.Same(effect, again);
		Assert.True(again.GetComponent<Renderer>().enabled);
		Assert.Equal(Vector3.one, again.transform.localScale);
	}

	[Fact]
	public void IndicatorRingPulsesUntilAborted()
	{
		UseTestData();
		IndicatorRingEffectManager ring = (IndicatorRingEffectManager)EffectManager.GetEffect("TestRing", Vector3.zero, Vector3.one, 1f / 30f);
		Engine.Frame();
		PackedSprite sprite = ring.GetComponent<PackedSprite>();

		// Half way through a 30-tick pulse the ring is at half of twice its size and half faded.
		for (int i = 0; i < 16; i++)
		{
			EffectManager.EffectsUpdate();
		}
		Assert.Equal(new Vector3(1f, 1f, 1f), ring.transform.localScale);
		Assert.Equal(0.5f, sprite.color.a, 3);

		for (int i = 0; i < 15; i++)
		{
			EffectManager.EffectsUpdate();
		}
		Assert.Equal(new Vector3(2f, 2f, 1f), ring.transform.localScale);
		// Then it starts over from nothing, nearly opaque.
		EffectManager.EffectsUpdate();
		Assert.Equal(2f / 30f, ring.transform.localScale.x, 4);
		Assert.Equal(29f / 30f, sprite.color.a, 4);

		ring.Abort();
		Assert.Empty(EffectManager.effectPool.GetActiveManagers());
	}

	[Fact]
	public void DisabledButtonsShowTheirDisabledColours()
	{
		UseTestData();
		Engine.LoadScene("Buttons");
		Engine.Frame();

		// A MyUIButton that starts disabled is grey at once; another turns grey at once when disabled,
		// and back to its own colour when enabled.
		Assert.Equal(Color.grey, Find<UIWidget>("UI Root (2D)/MyButtonOff/Background").color);
		MyUIButton my = Find<MyUIButton>("UI Root (2D)/MyButton");
		UIWidget myBackground = Find<UIWidget>("UI Root (2D)/MyButton/Background");
		my.isEnabled = false;
		Assert.Equal(Color.grey, myBackground.color);
		Assert.False(my.GetComponent<Collider>().enabled);
		my.isEnabled = true;
		Assert.Equal(Color.white, myBackground.color);

		// A covered button, when disabled, lays a white cover at 175/255 over itself and fades to grey.
		CoveredUIButton covered = Find<CoveredUIButton>("UI Root (2D)/CoveredButton");
		covered.isEnabled = false;
		Assert.Equal(new Color(1f, 1f, 1f, 175f / 255f), Find<UIWidget>("UI Root (2D)/CoveredButton/Cover").color);
		Engine.Frames(10);
		Assert.Equal(Color.grey, Find<UIWidget>("UI Root (2D)/CoveredButton/Background").color);
		Assert.False(UICamera.Click(covered.gameObject));

		covered.isEnabled = true;
		Assert.Equal(new Color(0f, 0f, 0f, 0f), Find<UIWidget>("UI Root (2D)/CoveredButton/Cover").color);
	}

	[Fact]
	public void PixelSizeLabelShowsTheScreenResolutionOfTheMapSize()
	{
		UseTestData();
		Engine.LoadScene("Buttons");
		UILabel label = Find<UILabel>("UI Root (2D)/PixelSizeLabel");
		Engine.Frame();
		Assert.Equal("Screen Res: ()", label.text);

		Find<UIInput>("UI Root (2D)/InputWidth").text = "128";
		Find<UIInput>("UI Root (2D)/InputHeight").text = "84";
		Engine.Frame();
		Assert.Equal("Screen Res: (1024x768)", label.text);

		Find<UIInput>("UI Root (2D)/InputHeight").text = "tall";
		Engine.Frame();
		Assert.Equal("Screen Res: ()", label.text);
	}

	private static string[] TranscriptLines()
	{
		return UnityEngine.Object.FindObjectsOfType<TextMesh>().Select(t => t.text).ToArray();
	}

	[Fact]
	public void EpilogueRunsItsTimelineThenShowsContinue()
	{
		Engine.LoadScene("Epilogue");
		GameObject galaxy = GameObject.Find("Galaxy");
		GameObject continueButton = GameObject.Find("UI Root (2D)").transform.Find("Camera/Anchor/Panel/ContinueButton").gameObject;
		Engine.Frame();
		Assert.Equal("Thunder Dreams", AudioController.GetCurrentMusic().audioID);
		Assert.Empty(TranscriptLines());

		// Tick 60 shows the heading, which fades in over 20 ticks.
		Engine.Frames(60);
		Assert.Equal(new[] { "Transcript:  4281999 Part 1 of 2" }, TranscriptLines());
		Engine.Frames(30);
		Assert.Equal(1f, GameObject.Find("PreludeText(Clone)").GetComponent<MeshRenderer>().material.GetColor("_Color").a, 3);

		// By tick 1000 the heading has faded out and gone (held 540 ticks), and the dialogue has begun.
		Engine.Frames(910);
		string[] lines = TranscriptLines();
		Assert.DoesNotContain("Transcript:  4281999 Part 1 of 2", lines);
		Assert.Contains("Newton Mont: \"Council, our team has confirmed your suspicions.\"", lines);
		Assert.False(continueButton.activeSelf);

		// Tick 3150 shows the continue button; the galaxy has drifted 25 * 3150 / 7000 along z.
		Engine.Frames(2150);
		Assert.True(continueButton.activeSelf);
		Assert.Equal(11.25f, galaxy.transform.localPosition.z, 2);
		Assert.Contains("--Transcript Ends--", TranscriptLines());
	}

	[Fact]
	public void SceneButtonsLoadTheScenesTheirHandlersName()
	{
		Engine.LoadScene("DemoScreen");
		Engine.Frame();
		Assert.True(UICamera.Click(GameObject.Find("BuyButton")));
		Assert.Equal(new[] { "http://store.example" }, Application.openedURLs.ToArray());
		UICamera.Click(GameObject.Find("DemoButton"));
		Engine.Frame();
		Assert.Equal(2, Engine.Log.Count(l => l == "Loaded scene DemoScreen"));

		Engine.LoadScene("Prelude");
		Engine.Frame();
		UICamera.Click(GameObject.Find("AwakenButton"));
		Engine.Frame();
		Assert.Equal("Gal", Application.loadedLevelName);

		Engine.LoadScene("Epilogue");
		Engine.Frame();
		UICamera.Click(GameObject.Find("SkipButton"));
		Engine.Frame();
		Assert.Equal("Results", Application.loadedLevelName);
	}
}
