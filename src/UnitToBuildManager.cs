using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The preview of the unit chosen for building. While visible it follows the cell under the
/// mouse, tinted by whether the unit may be placed there. While the left button is held after a
/// press on the map (multiModeStartPoint set), secondary previews fill the line from the press
/// cell towards the mouse, one footprint apart; CommandCenter builds each legal one on release.
/// </summary>
public class UnitToBuildManager : MonoBehaviour
{
	private static readonly Color LEGAL_COLOR = new Color(0.5f, 1f, 0.5f, 0.6f);
	private static readonly Color ILLEGAL_COLOR = new Color(1f, 0.3f, 0.3f, 0.6f);
	
	[NonSerialized]
	public Vector2 multiModeStartPoint = new Vector2(-1, -1);
	
	[NonSerialized]
	public List<UnitToBuildManager> secondaryUTBMs = new List<UnitToBuildManager>();
	
	private string _unitToBuild = null;
	private bool _visible = false;
	private GameObject image;
	private int unitGameSpaceWidth = 1;
	private int unitGameSpaceHeight = 1;
	private bool secondary = false;
	
	/// <summary>
	/// The resource name of the unit to build, or null. Setting a new name replaces the preview
	/// image and clears the secondary previews.
	/// </summary>
	public string unitToBuild
	{
		get
		{
			return _unitToBuild;
		}
		set
		{
			if(value == _unitToBuild)
			{
				return;
			}
			_unitToBuild = value;
			ClearSecondaries();
			BuildImage();
		}
	}
	
	public bool visible
	{
		get
		{
			return _visible;
		}
		set
		{
			_visible = value;
			if(!_visible)
			{
				ClearSecondaries();
			}
			ShowImage(_visible);
		}
	}
	
	private void BuildImage()
	{
		if(image != null)
		{
			Destroy(image);
			image = null;
		}
		unitGameSpaceWidth = 1;
		unitGameSpaceHeight = 1;
		if(_unitToBuild == null || GameSpace.instance == null || GameSpace.instance.commandCenter == null)
		{
			return;
		}
		int w;
		int h;
		image = GameSpace.instance.commandCenter.CreateUnitImage(_unitToBuild, out w, out h);
		// A unit without a box collider still takes its own cell.
		unitGameSpaceWidth = Math.Max(1, w);
		unitGameSpaceHeight = Math.Max(1, h);
		if(image != null)
		{
			image.transform.parent = transform;
			image.transform.localPosition = Vector3.zero;
			ShowImage(_visible);
		}
	}
	
	private void ShowImage(bool show)
	{
		if(image != null && image.active != show)
		{
			image.SetActiveRecursively(show);
		}
	}
	
	/// <summary>
	/// True when the unit fits at the cell: on the map, on flat terrain at one level, off walls and
	/// terraform marks and clear of other units (GameSpace.IsLegalPosition). An ore mine goes only
	/// on an ore deposit without a mine; landing pads stay out of air exclusion fields. occupied
	/// lists the units whose footprints overlap the unit's there.
	/// </summary>
	public bool IsLegalPosition(int gameSpaceX, int gameSpaceY, out List<UnitManager> occupied)
	{
		occupied = new List<UnitManager>();
		GameSpace gs = GameSpace.instance;
		if(_unitToBuild == null || gs == null)
		{
			return false;
		}
		if(gameSpaceX < 0 || gameSpaceY < 0 || gameSpaceX >= GameSpace.GAMESPACE_WIDTH || gameSpaceY >= GameSpace.GAMESPACE_HEIGHT)
		{
			return false;
		}
		
		OreDepositManager deposit = null;
		GameObject[] units = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject go in units)
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if(um == null || um.destroyed)
			{
				continue;
			}
			if(gs.BoxesOverlap(unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY, um.unitGameSpaceWidth, um.unitGameSpaceHeight, um.gameSpaceX, um.gameSpaceY))
			{
				occupied.Add(um);
			}
			if(um is OreDepositManager && um.gameSpaceX == gameSpaceX && um.gameSpaceY == gameSpaceY)
			{
				deposit = um as OreDepositManager;
			}
		}
		
		if(_unitToBuild == "OreMine")
		{
			if(deposit == null)
			{
				return false;
			}
			foreach(OreMineManager omm in gs.oreMines)
			{
				if(omm.gameSpaceX == gameSpaceX && omm.gameSpaceY == gameSpaceY)
				{
					return false;
				}
			}
			return gs.IsLegalPosition(null, unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY);
		}
		
		if(_unitToBuild == "StrafeDroneLandingPad" || _unitToBuild == "BomberDroneLandingPad" || _unitToBuild == "SupplyDroneLandingPad")
		{
			if(gs.IsSpaceInAE(unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY))
			{
				return false;
			}
		}
		
		return gs.IsLegalPosition(null, unitGameSpaceWidth, unitGameSpaceHeight, gameSpaceX, gameSpaceY);
	}
	
	void Update()
	{
		if(secondary || GameSpace.instance == null)
		{
			return;
		}
		if(!_visible || _unitToBuild == null)
		{
			ClearSecondaries();
			return;
		}
		
		Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		int gameSpaceX = GameSpace.instance.GetGameSpaceX(worldPoint.x);
		int gameSpaceY = GameSpace.instance.GetGameSpaceY(worldPoint.y);
		PlaceAt(gameSpaceX, gameSpaceY);
		
		UpdateSecondaries(gameSpaceX, gameSpaceY);
	}
	
	/// <summary>
	/// Puts the preview on the centre of the cell and tints it by legality there.
	/// </summary>
	private void PlaceAt(int gameSpaceX, int gameSpaceY)
	{
		transform.localPosition = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), transform.localPosition.z);
		if(image != null)
		{
			List<UnitManager> occupied;
			bool legal = IsLegalPosition(gameSpaceX, gameSpaceY, out occupied);
			GameSpace.instance.commandCenter.SetUnitColor(legal ? LEGAL_COLOR : ILLEGAL_COLOR, image);
		}
	}
	
	/// <summary>
	/// Secondary previews go from the press cell towards the mouse cell, one footprint apart, up
	/// to but not onto the footprint at the mouse cell, which is the main preview's.
	/// </summary>
	private void UpdateSecondaries(int gameSpaceX, int gameSpaceY)
	{
		if(multiModeStartPoint.x < 0 || multiModeStartPoint.y < 0)
		{
			ClearSecondaries();
			return;
		}
		
		List<Vector2> cells = new List<Vector2>();
		Vector2 start = multiModeStartPoint;
		Vector2 end = new Vector2(gameSpaceX, gameSpaceY);
		float distance = Vector2.Distance(start, end);
		int spacing = Math.Max(unitGameSpaceWidth, unitGameSpaceHeight);
		if(distance >= spacing)
		{
			Vector2 dir = (end - start) / distance;
			for(int k = 0; k * spacing <= distance - spacing; k++)
			{
				Vector2 p = start + dir * (k * spacing);
				cells.Add(new Vector2(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y)));
			}
		}
		
		while(secondaryUTBMs.Count > cells.Count)
		{
			UnitToBuildManager last = secondaryUTBMs[secondaryUTBMs.Count - 1];
			secondaryUTBMs.RemoveAt(secondaryUTBMs.Count - 1);
			Destroy(last.gameObject);
		}
		while(secondaryUTBMs.Count < cells.Count)
		{
			GameObject go = new GameObject("SecondaryUnitToBuild");
			go.transform.parent = transform.parent;
			UnitToBuildManager utbm = go.AddComponent<UnitToBuildManager>();
			utbm.secondary = true;
			utbm.unitToBuild = _unitToBuild;
			utbm.visible = true;
			secondaryUTBMs.Add(utbm);
		}
		for(int i = 0; i < cells.Count; i++)
		{
			secondaryUTBMs[i].PlaceAt((int)cells[i].x, (int)cells[i].y);
		}
	}
	
	private void ClearSecondaries()
	{
		foreach(UnitToBuildManager utbm in secondaryUTBMs)
		{
			if(utbm != null)
			{
				Destroy(utbm.gameObject);
			}
		}
		secondaryUTBMs.Clear();
	}
}
