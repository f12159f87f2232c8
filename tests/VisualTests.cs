/*
 * Checks the visible parts of several scenes: the menu starfield, the asteroid ring, the
 * background camera and billboard in Gal, the Game scene's backdrop and HUD, the demo-screen
 * artwork, the CRPL message panel and the map editor's texture box. Each test loads its scene and
 * then inspects transforms, meshes, colours, label text and pooled effects. The constructor resets
 * the engine, gives each test a fresh TestHome folder and sets three static flags, because static
 * fields keep their values from one test to the next within the process. Game-scene tests reuse
 * UnitTests.Play, OpenMenu and OpenGal bring up the other scenes, and Drop and Land put command
 * node slot 0 down frame by frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The visual parts, each running in the scene the start loads (Game, Gal, MainMenu behind
// its key check, DemoScreen).
public class VisualTests : IDisposable
{
	public VisualTests()
	{
		Engine.Reset();
		TestHome.Use();
		GalManager.editMode = false;
		SectorManager.suppressWarp = false;
		Menu.clearCreeper = false;
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	private static GameSpace gs
	{
		get { return GameSpace.instance; }
	}

	private static GameObject UI(string name)
	{
		return UberFind.Find("UI Root (2D)", name);
	}

	/// <summary>
	/// Works like UnitTests.Press, but looks the button up by name again on each call.
	/// </summary>
	private static void Press(string name)
	{
		Assert.True(UICamera.Press(UI(name), true), name);
		UICamera.Press(UI(name), false);
		UICamera.Hover(UI(name), false);
		Engine.Frame();
	}

	private static string Text(string name)
	{
		return UI(name).GetComponent<UILabel>().text;
	}

	// Command node slot 0 dropped on cell (10, 15), as the CN button and a map click do.
	private static CommandNodeManager Drop()
	{
		// Unlike UnitTests.Node, this returns after a single frame while the node is still
		// falling, so tests can watch the drop. Land finishes it.
		gs.DeployCommandNode(0, gs.GetWorldX(10), gs.GetWorldY(15));
		Engine.Frame();
		return gs.GetCommandNode(0);
	}

	private static void Land(CommandNodeManager cn)
	{
		// Land counts frames, not ticks, and stops after 300. The assertion then fails if the node
		// is still dropping.
		for (int i = 0; i < 300 && cn.droppingFromOrbit; i++)
		{
			Engine.Frame();
		}
		Assert.False(cn.droppingFromOrbit);
	}

	// The main menu as a valid key would leave it (the check asks for KeyEntry; the test takes that back).
	private static void OpenMenu()
	{
		Engine.LoadScene("MainMenu");
		// The key check has queued a load of KeyEntry. Reflection clears the engine's private
		// s_PendingLevel so that load never happens and the menu stays up.
		Assert.Equal("KeyEntry", Engine.PendingLevel);
		typeof(Engine).GetField("s_PendingLevel", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		GameObject.Find("Main Camera").GetComponent<Camera>().enabled = true;
		MainMenu.resolutionSet = true;
		Engine.Frame();
	}

	private static void OpenGal()
	{
		SectorManager.ID = 1;
		Engine.LoadScene("Gal");
		Engine.Frame();
	}

	private static void AssertNear(Vector3 expected, Vector3 actual)
	{
		// Vectors match when their difference is shorter than 0.01. The message prints both
		// vectors.
		Assert.True((expected - actual).magnitude < 1e-2f, "expected " + expected + " but was " + actual);
	}

	[Fact]
	public void StarfieldFillsTheSkyBehindTheMenu()
	{
		OpenMenu();
		Transform stars = GameObject.Find("Space/Starfield").transform.Find("Starfield");
		Transform background = GameObject.Find("Background Camera").transform;
		// 1000 stars of one quad each, on the background layer, held at 90% of the camera's far plane.
		Assert.Equal(4000, stars.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		Assert.Equal(9, stars.gameObject.layer);
		// The star mesh is placed where the background camera stands.
		AssertNear(background.position, stars.position);
		AssertNear(new Vector3(9f, 9f, 9f), stars.localScale);
	}

	[Fact]
	public void AsteroidRingCirclesBehindTheGalaxy()
	{
		OpenGal();
		Transform ring = GameObject.Find("Space/Asteroid Ring").transform.Find("Ring");
		Mesh mesh = ring.GetComponent<MeshFilter>().sharedMesh;
		// 1000 asteroids, each vertex packing angle, orbit distance (radius 30, width 30) and rate.
		Assert.Equal(4000, mesh.vertices.Length);
		Assert.All(mesh.vertices, v => Assert.InRange(v.y, 30f, 60f));
		// The rate (z) goes from the inner rate to the outer one with the distance.
		Assert.True(mesh.vertices.Select(v => v.z).Distinct().Count() > 100);
		Assert.Equal(9, ring.gameObject.layer);
		Assert.NotNull(ring.GetComponent<MeshRenderer>().sharedMaterial);
	}

	[Fact]
	public void BackgroundCameraFollowsTheGalaxyCameraOverTheSectorMap()
	{
		OpenGal();
		Transform main = Camera.main.transform;
		Transform background = GameObject.Find("Background Camera").transform;
		Vector3 before = main.position;
		Assert.True(UICamera.Click(UI("SectorButton")));
		// Sixty frames after the sector button is clicked, the galaxy camera has moved. The
		// background camera has followed it, and the starfield has followed the background camera.
		Engine.Frames(60);
		Assert.NotEqual(before, main.position);
		AssertNear(main.position, background.position);
		AssertNear(background.position, GameObject.Find("Space/Starfield").transform.Find("Starfield").position);
	}

	[Fact]
	public void BillboardKeepsTheShipFacingTheGalaxyCamera()
	{
		OpenGal();
		Transform ship = GameObject.Find("System/GalShip").transform;
		// After one frame at an arbitrary camera rotation, the ship's forward and up vectors match
		// the camera's, so the ship is turned to the camera's exact orientation.
		Camera.main.transform.rotation = Quaternion.Euler(20f, 0f, 30f);
		Engine.Frame();
		AssertNear(Camera.main.transform.rotation * Vector3.forward, ship.rotation * Vector3.forward);
		AssertNear(Camera.main.transform.rotation * Vector3.up, ship.rotation * Vector3.up);
	}

	[Fact]
	public void BackdropCoversTheMapViewAndLagsBehindThePan()
	{
		UnitTests.Play();
		Transform backdrop = GameObject.Find("Backdrop").transform;
		Camera cam = Camera.main;
		// The orthographic size is half the view's height in world units, so dividing by half the
		// screen height in pixels gives world units per pixel. The backdrop is the screen plus
		// 1000 pixels each way, scaled by that amount.
		float scalar = cam.orthographicSize / (Screen.height / 2);
		AssertNear(new Vector3(scalar * (Screen.width + 1000), scalar * (Screen.height + 1000), 1f), backdrop.localScale);
		// Behind the map, just inside the far plane.
		Assert.Equal(cam.transform.position.z + cam.farClipPlane - 1f, backdrop.position.z, 2);

		Vector3 camBefore = cam.transform.position;
		Vector3 before = backdrop.position;
		// The camera pans by (80, -40), so nine tenths of that is (72, -36).
		cam.transform.position = camBefore + new Vector3(80f, -40f, 0f);
		Engine.Frame();
		// Parallax 0.1: the backdrop moves nine tenths of the camera's pan.
		AssertNear(new Vector3(72f, -36f, 0f), backdrop.position - before);
	}

	[Fact]
	public void ArtworkKeepsItsProportionsOnTheDemoScreen()
	{
		Screen.SetResolution(1280, 720, false);
		Engine.LoadScene("DemoScreen");
		Engine.Frame();
		MeshFilter artwork = GameObject.Find("Artwork").GetComponent<MeshFilter>();
		// 16:9 shows the middle 90% of the 16:10 artwork's height.
		Vector2[] uv = artwork.sharedMesh.uv;
		Assert.Equal(0.05f, uv[0].y, 4);
		Assert.Equal(0.95f, uv[2].y, 4);
		// Vertex 2 sits at the screen's full width and height, so the mesh is laid out in pixels.
		Assert.Equal(new Vector3(1280, 720, 0), artwork.sharedMesh.vertices[2]);

		// 5:4 shows the middle 1280/1638.4 of its width.
		Screen.SetResolution(1280, 1024, false);
		Engine.Frame();
		uv = artwork.sharedMesh.uv;
		// At 1024 high, 16:10 needs 1638.4 wide, and 1280 of that is shown. Each side crops
		// (1638.4 - 1280) / 2 = 179.2, and 179.2 / 1638.4 = 0.109375. The full height is shown.
		Assert.Equal(0.109375f, uv[0].x, 4);
		Assert.Equal(1f - 0.109375f, uv[1].x, 4);
		Assert.Equal(0f, uv[0].y);
	}

	[Fact]
	public void FPSLabelShowsTheTickRateAndTheGameSpeed()
	{
		UnitTests.Play();
		// Sixteen frames let the label redraw. At 2X only the middle figure doubles, from 30 to
		// 60.
		Engine.Frames(16);
		Assert.Equal("30.0 30.0 1X", Text("FixedFPSLabel"));
		Press("2XButton");
		Engine.Frames(16);
		Assert.Equal("30.0 60.0 2X", Text("FixedFPSLabel"));
	}

	[Fact]
	public void ARingPulsesOnTheLandingSpotUntilTheNodeIsDown()
	{
		UnitTests.Play();
		CommandNodeManager cn = Drop();
		// Dropping a node takes exactly one ring from the effect pool. The ring sits on the
		// landing cell at z -1.
		IndicatorRingEffectManager ring = EffectManager.effectPool.GetActiveManagers().OfType<IndicatorRingEffectManager>().Single();
		Assert.Equal(new Vector3(gs.GetWorldX(10), gs.GetWorldY(15), -1f), ring.transform.localPosition);
		float first = ring.transform.localScale.x;
		Engine.Frames(10);
		// Over ten frames the ring grows but stays under scale 2.
		Assert.True(ring.transform.localScale.x > first && ring.transform.localScale.x < 2f);

		Land(cn);
		// Landing hides the ring and returns it to the pool.
		Assert.False(ring.GetComponent<Renderer>().enabled);
		Assert.Empty(EffectManager.effectPool.GetActiveManagers().OfType<IndicatorRingEffectManager>());
	}

	[Fact]
	public void EachCommandNodeHasAHiddenOffscreenArrowWhileItIsOnTheMap()
	{
		UnitTests.Play();
		CommandNodeManager cn = Drop();
		Engine.Frame();
		// Reads the indicator manager's private objsToTrack dictionary, which maps each tracked
		// object to its arrow.
		Dictionary<GameObject, GameObject> arrows = (Dictionary<GameObject, GameObject>)typeof(OffscreenIndicatorManager)
			.GetField("objsToTrack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gs.GetComponent<OffscreenIndicatorManager>());
		GameObject arrow = arrows[cn.gameObject];
		Assert.Equal("IndicatorArrow(Clone)", arrow.name);
		Assert.False(arrow.activeSelf);

		Land(cn);
		cn.AscendToOrbit();
		for (int i = 0; i < 300 && !cn.destroyed; i++)
		{
			Engine.Frame();
		}
		// One more frame after destruction lets the indicator manager remove the node's entry. The
		// arrow is compared with == because Unity's equality reports a destroyed object as null.
		Engine.Frame();
		Assert.Empty(arrows);
		Assert.True(arrow == null);
	}

	[Fact]
	public void CommandNodeInfoPanelShowsItsNodesFigures()
	{
		UnitTests.Play();
		CommandNodeManager cn = Drop();
		Land(cn);
		// Sixty frames leave time for the landed node's panel to show and redraw.
		Engine.Frames(60);
		Transform panel = UI("CN0EnergyBar").transform.Find("CNInfoPanel");
		Assert.True(panel.gameObject.activeInHierarchy);
		// Redrawn every 15 ticks: the stored energy and the production of a lone node, 0.05 a tick.
		Assert.Equal(cn.stats_energyTotalVal.ToString(), panel.Find("EnergyTotal").GetComponent<UILabel>().text);
		Assert.NotEqual("0", panel.Find("EnergyTotal").GetComponent<UILabel>().text);
		Assert.Equal("1.5", panel.Find("EnergyProduction").GetComponent<UILabel>().text);
	}

	[Fact]
	public void CRPLInfoPanelShowsQueuedMessagesOneAfterAnother()
	{
		UnitTests.Play();
		List<int> answers = new List<int>();
		// The message queue is static, so it is emptied before this test's messages are added.
		CRPLInfoPanel.ClearQueuedMessages();
		CRPLInfoPanel.ShowInfoMessage("First", -1, "Go", null, answers.Add);
		CRPLInfoPanel.ShowInfoMessage("Second", -1, "Go", "Stop", answers.Add);
		GameObject panel = UI("CRPLInfoPanel");
		Assert.True(panel.activeSelf);
		Assert.Equal("First", panel.transform.Find("InfoMessage").GetComponent<UILabel>().text);
		// A null cancel text hides the cancel button for that message.
		Assert.False(panel.transform.Find("InfoCancelButton").gameObject.activeSelf);

		// OK answers 0 and brings up the queued second message at once. Cancel answers 1 and
		// closes the panel once the queue is empty.
		Assert.True(UICamera.Press(panel.transform.Find("InfoOKButton").gameObject, true));
		Assert.Equal("Second", panel.transform.Find("InfoMessage").GetComponent<UILabel>().text);
		Assert.Equal("Stop", panel.transform.Find("InfoCancelButton/Label").GetComponent<UILabel>().text);
		Assert.True(UICamera.Press(panel.transform.Find("InfoCancelButton").gameObject, true));
		Assert.Equal(new[] { 0, 1 }, answers.ToArray());
		Assert.False(panel.activeSelf);

		// The close button answers 1; a message without a callback calls none of an earlier one.
		CRPLInfoPanel.ShowInfoMessage("Third", -1, "Go", null, answers.Add);
		CRPLInfoPanel.ShowInfoMessage("Fourth", -1, "Go", null, null);
		Assert.True(UICamera.Press(panel.transform.Find("InfoCloseButton").gameObject, true));
		Assert.True(UICamera.Press(panel.transform.Find("InfoOKButton").gameObject, true));
		Assert.Equal(new[] { 0, 1, 1 }, answers.ToArray());

		// Ticked "don't show again": a queued message with that ID is dropped and the next shows.
		CRPLInfoPanel.ShowInfoMessage("Fifth", 77, "Go", null, null);
		CRPLInfoPanel.ShowInfoMessage("Fifth again", 77, "Go", null, null);
		CRPLInfoPanel.ShowInfoMessage("Sixth", -1, "Go", null, null);
		panel.transform.Find("DontShowAgainCheckbox").GetComponent<UICheckbox>().isChecked = true;
		Assert.True(UICamera.Press(panel.transform.Find("InfoOKButton").gameObject, true));
		Assert.Equal("Sixth", panel.transform.Find("InfoMessage").GetComponent<UILabel>().text);
		// The panel stays open because Sixth is still waiting after the two dropped messages.
		Assert.True(panel.activeSelf);
	}

	[Fact]
	public void MenuClearButtonClearsTheMapsCreeper()
	{
		UnitTests.Play();
		gs.creeperSimulation.AddCreeper(20, 15, 5 * CreeperSimulation.CREEPER_UNIT);
		Engine.Frame();
		// GUI.Drawn lists the immediate-mode controls drawn in the frame, so the menu's Clear
		// button must have been drawn. QueueButton clicks it on a following frame, and two frames
		// are allowed for that.
		Assert.Contains(GUI.Drawn, c => c.kind == "Button" && c.text == "Clear");
		Assert.True(gs.creeperSimulation.creeper.Sum(v => (long)Math.Max(0, v)) > 0);
		GUI.QueueButton("Clear");
		Engine.Frames(2);
		Assert.All(gs.creeperSimulation.creeper, v => Assert.True(v <= 0));
	}

	[Fact]
	public void CommandNodeButtonsTakeTheirEnabledStateFromTheirCollider()
	{
		UnitTests.Play();
		MyUIButton button = UI("BuildButtonCommandNode0").GetComponent<MyUIButton>();
		UIWidget background = UI("BuildButtonCommandNode0").transform.Find("Background").GetComponent<UIWidget>();
		// The button is enabled before the drop and disabled once the node has landed, with
		// DEPLOYED as its time text.
		Assert.True(button.isEnabled);
		Land(Drop());
		Assert.False(button.isEnabled);
		Assert.Equal("DEPLOYED", UI("BuildButtonCommandNode0").transform.Find("TimeLabel").GetComponent<UILabel>().text);
		// The build panel hidden and shown again (the unit panel, then the build panel): a disabled
		// button takes its disabled colour at once.
		gs.displayMode = GameSpace.DISPLAY_MODE.UNIT;
		gs.displayMode = GameSpace.DISPLAY_MODE.BUILD;
		Assert.Equal(Color.grey, background.color);
	}

	[Fact]
	public void OrbitalWeaponButtonsAreCoveredWithoutShots()
	{
		UnitTests.Play();
		GameObject mass = UI("WeaponMassFireButton");
		UIWidget cover = mass.transform.Find("Cover").GetComponent<UIWidget>();
		gs.prospectorArtifactType1Count = 2;
		// With charges, the cover is fully transparent and the count label shows 2. With none, it
		// turns translucent white at 175/255 alpha, and clicks are refused.
		Assert.Equal(new Color(0f, 0f, 0f, 0f), cover.color);
		Assert.Equal("2", mass.transform.Find("Count").GetComponent<UILabel>().text);
		gs.prospectorArtifactType1Count = 0;
		Assert.Equal(new Color(1f, 1f, 1f, 175f / 255f), cover.color);
		Assert.False(UICamera.Click(mass));
	}

	[Fact]
	public void TextureBoxOpensThePickerAndShowsItsTooltip()
	{
		UnitTests.Play();
		Press("EditMapButton");
		GameObject box = UI("TextureSelectionBox");
		// The box's mesh maps the whole texture onto its quad, corner by corner.
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) }, box.GetComponent<MeshFilter>().sharedMesh.uv);

		// Resting the mouse on it for a second shows its tooltip.
		UILabel tip = UI("Tooltip").transform.Find("Label").GetComponent<UILabel>();
		Assert.True(UICamera.Hover(box, true));
		Engine.Frames(10);
		// After ten frames of hovering the tooltip is still invisible. By 35 frames it shows the
		// box's text at full alpha.
		Assert.Equal(0f, tip.color.a);
		Engine.Frames(25);
		Assert.Equal("Terrain textures", tip.text);
		Assert.Equal(1f, tip.color.a);

		Assert.False(gs.texturePickerPanel.activeSelf);
		// Pressing the box opens the texture picker panel.
		Assert.True(UICamera.Press(box, true));
		Assert.True(gs.texturePickerPanel.activeSelf);
	}
}
