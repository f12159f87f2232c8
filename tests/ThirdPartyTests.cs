using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's scripts that run on the third-party stand-ins (EZ GUI, NGUI, audio), and the Prelude, Epilogue and DemoScreen scenes.
public class ThirdPartyTests : IDisposable
{
	public ThirdPartyTests()
	{
		Engine.Reset();
		EffectManager.CleanUp();
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	private static void EffectsUpdates(int n)
	{
		for (int i = 0; i < n; i++)
		{
			EffectManager.EffectsUpdate();
		}
	}

	[Fact]
	public void PooledEffectGrowsOverItsZoomInTimeAndReturnsToThePool()
	{
		EffectManager effect = EffectManager.GetEffect("Explosion", new Vector3(1f, 2f, 0f), new Vector3(4f, 4f, 1f), 1f / 30f, 8);
		Engine.Frame();
		Assert.Equal(Vector3.zero, new Vector3(effect.transform.localScale.x, effect.transform.localScale.y, 0f));

		EffectsUpdates(5);
		Assert.Equal(new Vector3(2f, 2f, 1f), effect.transform.localScale);
		EffectsUpdates(4);
		Assert.Equal(new Vector3(4f, 4f, 1f), effect.transform.localScale);
		Assert.Single(EffectManager.effectPool.GetActiveManagers());

		// The 16-frame explosion ends on the 16th tick: the effect hides and goes back to the pool.
		EffectsUpdates(6);
		Assert.True(effect.GetComponent<Renderer>().enabled);
		EffectsUpdates(1);
		Assert.False(effect.GetComponent<Renderer>().enabled);
		Assert.Empty(EffectManager.effectPool.GetActiveManagers());

		EffectManager again = EffectManager.GetEffect("Explosion", Vector3.zero, Vector3.one, 1f / 30f);
		Assert.Same(effect, again);
		Assert.True(again.GetComponent<Renderer>().enabled);
		Assert.Equal(Vector3.one, again.transform.localScale);

		// One without a sprite ends at its abort time.
		EffectManager plain = EffectManager.GetEffect("Explosion", Vector3.zero, Vector3.one, 1f / 30f);
		UnityEngine.Object.DestroyImmediate(plain.GetComponent<PackedSprite>());
		plain.abortTime = 2;
		Engine.Frame();
		EffectsUpdates(3);
		Assert.False(plain.GetComponent<Renderer>().enabled);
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
		// 1280x720 crops 80 of the 800 pixels a 16:10 height would take, 5% a side; 1280x1024
		// crops 358.4 of a 1638.4 width.
		Mesh artwork = GameObject.Find("Artwork").GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(0.05f, artwork.uv[0].y, 4);
		Screen.SetResolution(1280, 1024, false);
		Engine.Frame();
		Assert.Equal(358.4f / 1638.4f / 2f, artwork.uv[0].x, 4);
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
