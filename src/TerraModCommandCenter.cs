using UnityEngine;

/// <summary>
/// The in-game terraform tool (display mode TERRAMOD). Dragging with the left button marks cells
/// with the level the terps should bring them to; the marks live in terrain.terraformLevels (-1
/// for none) and the marked cells in GameSpace.terraModFireTargets. A plain class driven by
/// CommandCenter.HandleInteraction.
/// </summary>
public class TerraModCommandCenter
{
	/// <summary>
	/// The brush reaches brushSize-1 cells from the centre, so 1 marks a single cell. Set by the
	/// brush size slider (1..5).
	/// </summary>
	public int brushSize = 1;
	
	/// <summary>
	/// The level to mark, 0..9 as the terrain height slider gives it.
	/// </summary>
	public int brushTerrainHeight = 4;
	
	private bool mouseDown = false;
	private Vector2 lastMouseMoveGameSpaceCoords = new Vector2(-1, -1);
	
	public void HandleInteraction()
	{
		Vector3 mousePosition = Input.mousePosition;
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(worldPoint.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(worldPoint.y);
		
		if(InputManager.GetKeyDown("SetBrushToTerrain"))
		{
			SetBrushToTerrain(gameSpaceX, gameSpaceY);
		}
		
		if(Input.GetMouseButtonDown(0) && UICamera.hoveredObject == null && !GameSpace.instance.commandCenter.IsOverMenu(mousePosition.x, mousePosition.y))
		{
			mouseDown = true;
			Mark(gameSpaceX, gameSpaceY);
		}
		if(Input.GetMouseButtonUp(0))
		{
			mouseDown = false;
		}
		
		Vector2 coords = new Vector2(gameSpaceX, gameSpaceY);
		if(coords != lastMouseMoveGameSpaceCoords)
		{
			if(mouseDown)
			{
				Mark(gameSpaceX, gameSpaceY);
			}
			lastMouseMoveGameSpaceCoords = coords;
		}
	}
	
	/// <summary>
	/// Cancel ends a drag in progress; the marks already made stay.
	/// </summary>
	public void OnCancel()
	{
		mouseDown = false;
		lastMouseMoveGameSpaceCoords = new Vector2(-1, -1);
	}
	
	/// <summary>
	/// Takes the level of the cell under the mouse as the brush level and moves the height slider
	/// to it. Void cells (height 500) and cells off the map leave the brush as it is.
	/// </summary>
	private void SetBrushToTerrain(int x, int y)
	{
		if(x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
		{
			return;
		}
		int height = GameSpace.instance.terrain.terrain[x + y * GameSpace.GAMESPACE_WIDTH];
		if(height == Terrain.VOID)
		{
			return;
		}
		brushTerrainHeight = height;
		GameObject slider = UberFind.Find("TerraModPanel", "TerraModHeightSlider");
		if(slider != null)
		{
			// The slider maps 0..1 to levels by (int)(value * 9); the middle of a level's band is
			// set so it reads back as the same level.
			UISlider s = slider.GetComponent<UISlider>();
			string functionName = s.functionName;
			s.functionName = null;
			s.sliderValue = Mathf.Min(1f, (height + 0.5f) / 9f);
			s.functionName = functionName;
		}
	}
	
	/// <summary>
	/// Marks every cell of the brush around (cellX, cellY) with brushTerrainHeight. A cell already
	/// at that height needs no work, so its mark is removed instead. Void cells and cells off the
	/// map are skipped.
	/// </summary>
	private void Mark(int cellX, int cellY)
	{
		Terrain terrain = GameSpace.instance.terrain;
		for(int i = cellX - (brushSize - 1); i < cellX + brushSize; i++)
		{
			for(int j = cellY - (brushSize - 1); j < cellY + brushSize; j++)
			{
				if(i < 0 || j < 0 || i >= GameSpace.GAMESPACE_WIDTH || j >= GameSpace.GAMESPACE_HEIGHT)
				{
					continue;
				}
				int index = i + j * GameSpace.GAMESPACE_WIDTH;
				int height = terrain.terrain[index];
				if(height == Terrain.VOID)
				{
					continue;
				}
				if(height == brushTerrainHeight)
				{
					terrain.terraformLevels[index] = -1;
					GameSpace.instance.terraModFireTargets.Remove(index);
				}
				else
				{
					terrain.terraformLevels[index] = brushTerrainHeight;
					GameSpace.instance.terraModFireTargets.Add(index);
				}
			}
		}
	}
}
