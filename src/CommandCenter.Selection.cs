/*
 * Gathers every selected, undestroyed unit into one array per kind of order, so the command center
 * can give each group its own move or target command, and finds where the selected movers'
 * formation is centred.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class CommandCenter {
	/// <summary>
	/// Sorts the selected units by the kind of order they take, in the same order of tests as
	/// MoveSelectedUnits. groupStart is the rounded centre of the selected movers, the point the
	/// formation offsets are measured from; it is (-1,-1) when no mover is selected.
	/// </summary>
	private void GetSelectedUnits(
		out Vector2 groupStart
		, out MoveManager[] movingUnits
		, out LandingPadManager[] landingPadUnits
		, out SupplyDroneLandingPadManager[] supplyDroneLandingPadUnits
		, out CarryAllLandingPadManager[] carryAllLandingPadUnits
		, out BerthaManager[] berthaUnits
		, out NumenManager[] numenUnits
		, out ThorManager[] thorUnits
		) {
		List<MoveManager> movers = new List<MoveManager>();
		List<LandingPadManager> pads = new List<LandingPadManager>();
		List<SupplyDroneLandingPadManager> supplyPads = new List<SupplyDroneLandingPadManager>();
		List<CarryAllLandingPadManager> carryAllPads = new List<CarryAllLandingPadManager>();
		List<BerthaManager> berthas = new List<BerthaManager>();
		List<NumenManager> numens = new List<NumenManager>();
		List<ThorManager> thors = new List<ThorManager>();
		
		// Units are found by their UnitTag each call; tagged objects without a UnitManager are
		// skipped.
		GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("UnitTag");
		foreach(GameObject go in gameObjects) {
			UnitManager um = go.GetComponent<UnitManager>();
			if (um == null || !um.selected || um.destroyed) {
				continue;
			}
			// The else-if order decides a unit's list: a unit matching several tests goes only to
			// the first, and one matching none is left out of every array.
			if (um is SupplyDroneLandingPadManager) {
				supplyPads.Add(um as SupplyDroneLandingPadManager);
			}
			else if (um is CarryAllLandingPadManager) {
				carryAllPads.Add(um as CarryAllLandingPadManager);
			}
			else if (um is LandingPadManager) {
				pads.Add(um as LandingPadManager);
			}
			else if (um is BerthaManager) {
				berthas.Add(um as BerthaManager);
			}
			else if (um is NumenManager) {
				numens.Add(um as NumenManager);
			}
			else if (um is ThorManager) {
				thors.Add(um as ThorManager);
			}
			else if (um is MoveManager) {
				movers.Add(um as MoveManager);
			}
		}
		
		// (-1,-1) stays as the sign that no mover is selected.
		groupStart = new Vector2(-1, -1);
		if (movers.Count > 0) {
			int sumX = 0;
			int sumY = 0;
			foreach(MoveManager mm in movers) {
				sumX += mm.gameSpaceX;
				sumY += mm.gameSpaceY;
			}
			// Movers at (2,5), (3,5) and (5,9) sum to (10,19); divided by 3 that is (3.33,6.33),
			// which rounds to (3,6).
			groupStart = new Vector2(Mathf.RoundToInt((float)sumX / movers.Count), Mathf.RoundToInt((float)sumY / movers.Count));
		}
		
		// An empty list gives an empty array, not null, so callers can loop without checks.
		movingUnits = movers.ToArray();
		landingPadUnits = pads.ToArray();
		supplyDroneLandingPadUnits = supplyPads.ToArray();
		carryAllLandingPadUnits = carryAllPads.ToArray();
		berthaUnits = berthas.ToArray();
		numenUnits = numens.ToArray();
		thorUnits = thors.ToArray();
	}
}
